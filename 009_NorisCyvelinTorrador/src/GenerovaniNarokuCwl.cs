/*
 * Generates entitlement records for the catalog items in RecordNumbers and then updates how much
 * of each has been issued. The first query pairs each active selected item with its linked
 * employees, dates each pair, and leaves out pairs that already have an open record or employees
 * who have left. Each result row becomes a new record saved through one shared instance. The
 * second query sums issue documents within each record's date range, and records whose sum exceeds
 * the stored issued count are updated.
 */
using System;
using System.Linq;
using System.Data;
using Noris.Cyvelin.Srv;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>Generování nároku</summary>
    public class GenerovaniNarokuCwl : NrsCowley
    {
        /// <summary>Inicializační metoda</summary>
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
        }

        /// <summary>Nastav - nároky pracovních pomůcek</summary>
        public void GenerovaniNaroku()
        {
            
            // One parameter carries all selected record numbers and is reused in every IN clause.
            var rec = new Noris.Srv.DbParameter("records", RecordNumbers);

            // Employees come either from one direct relation or from a two-relation chain to
            // employee cards in one folder. Pairs are skipped when a record exists with stav '0'
            // and narok above vydano, or when the employment end date has passed, with an empty
            // end date treated as far in the future. datum_od is the first day of the month after
            // adding 10 days to the latest expected replacement, so a replacement on the 25th
            // starts the next month; when no earlier record exists, it is the first day of the
            // employment start month. datum_do is the month end of the latest replacement plus
            // perioda months minus 10 days, or else the last day of the employment start year.
            string sql = $@"select sku.cislo_subjektu as skupina_oopp,sku.perioda,sku.narok,zam.zamestnanec,
            isnull((select dateadd(month, datediff(month, 0,dateadd(day,10,max(datum_predpokl_vymeny))), 0) from lcs.prac_pom pp where pp.zamestnanec=zam.zamestnanec and pp.katalog_prac_pom=sku.cislo_subjektu),
            (select dateadd(month, datediff(month, 0, kz.datum_vzniku_pp), 0) from lcs.karta_zam kz where cislo_subjektu=zam.zamestnanec)
            )as datum_od,
            cast(isnull(eomonth(dateadd(day,-10,dateadd(month,sku.perioda,(select max(datum_predpokl_vymeny) from lcs.prac_pom pp where pp.zamestnanec=zam.zamestnanec and pp.katalog_prac_pom=sku.cislo_subjektu)))),
            (select dateadd(year, datediff(year, 0, kz.datum_vzniku_pp) + 1, -1) from lcs.karta_zam kz where cislo_subjektu=zam.zamestnanec)
            )as datetime)as datum_do
            from
            (select kpp.*,ukpp.aktivni,ukpp.narok from lcs.kat_prac_pom kpp
            join lcs.uda_kat_prac_pom ukpp on ukpp.cislo_subjektu=kpp.cislo_subjektu
            where kpp.cislo_subjektu in ({rec}) and ukpp.aktivni='A')sku
            join 
            (select vs.cislo_subjektu,vs.cislo_vztaz_subjektu as zamestnanec from lcs.vztahysubjektu vs where vs.cislo_vztahu=10013 and vs.cislo_subjektu in ({rec})
            union
            select vs.cislo_subjektu,kz.cislo_subjektu/*vs2.cislo_subjektu*/ from lcs.vztahysubjektu vs 
            join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=6340 and vs2.cislo_vztaz_subjektu=vs.cislo_vztaz_subjektu
            join lcs.karta_zam kz on kz.uzivatel=vs2.cislo_subjektu
            join lcs.subjekty s on s.cislo_subjektu=kz.cislo_subjektu and s.cislo_poradace=505
            where vs.cislo_vztahu=3219 and vs.cislo_subjektu in ({rec}))zam
            on sku.cislo_subjektu=zam.cislo_subjektu
            where 
            (select count(*) from lcs.prac_pom pp 
            join lcs.uda_prac_pom upp on upp.cislo_subjektu=pp.cislo_subjektu
            where pp.zamestnanec=zam.zamestnanec and pp.katalog_prac_pom=sku.cislo_subjektu and upp.stav='0' and upp.narok>upp.vydano)=0
			and (select isnull(kz.datum_ukonceni_pp,'9999-01-01') from lcs.karta_zam kz where cislo_subjektu=zam.zamestnanec) > getdate()";

            Noris.Srv.Datastore ds = Noris.Srv.SqlSelect.RetrieveDatastore(sql, rec);

            // One instance serves both loops; Reset and Retrieve switch which record it holds.
            using (var inst = Noris.Srv.NrsInstance.GetInstance(543, 574))
            {
                foreach (DataRow dr in ds.Rows)
                {
                    int skupina_oopp = Noris.Srv.Datastore.GetRelation(dr, "skupina_oopp");
                    int perioda = Noris.Srv.Datastore.GetItem<int>(dr, "perioda");
                    int narok = Noris.Srv.Datastore.GetItem<int>(dr, "narok");
                    int zamestnanec = Noris.Srv.Datastore.GetRelation(dr, "zamestnanec");
                    DateTime datum_od = Noris.Srv.Datastore.GetItem<DateTime>(dr, "datum_od");
                    DateTime datum_do = Noris.Srv.Datastore.GetItem<DateTime>(dr, "datum_do");

                    // Clears the previous row's values so that each row is saved as a new record.
                    inst.Reset();

                    inst.DataContainer.SetRelation(inst.Master, 0, "zamestnanec", zamestnanec);
                    inst.DataContainer.SetRelation(inst.Master, 0, "katalog_prac_pom", skupina_oopp);
                    inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_perioda", perioda);
                    inst.DataContainer.SetItem(inst.Master, 0, "datum_prijeti", datum_od);
                    inst.DataContainer.SetItem(inst.Master, 0, "datum_predpokl_vymeny", datum_do);
                    inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_narok", narok);

                    // Sets the state that the first query treats as open, with vydano 0 and zbyva
                    // equal to narok, so running again does not duplicate the pair while the
                    // record stays open.
                    inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_stav", "0");

                    inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_vydano", 0);
                    inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_zbyva", narok);

                    inst.Update();

                }

                // For each record of the selected items, adds up the quantities on issue documents
                // for the same employee card, counting only stock cards of the record's group and
                // documents dated within the record's date range. The sum is rounded up, and only
                // records whose sum exceeds vydano are returned.
                sql = $@"select sel.cislo_subjektu as prac_pomucka,sel.karta_zam,sel.narok,sel.vydano,sel.zamestnanec,sel.sum_vydejky from(
                select pp.cislo_subjektu,pp.zamestnanec as karta_zam,upp.narok,upp.vydano,pp.datum_prijeti,pp.datum_predpokl_vymeny,
                (select uzivatel from lcs.karta_zam where cislo_subjektu=pp.zamestnanec)zamestnanec,
                (select ceiling(sum(sp.pocet_jednotka)) from lcs.sk_hlavicka sh
				join lcs.uda_sk_hlavicka ush on ush.cislo_subjektu=sh.cislo_subjektu
                join lcs.sk_polozka sp on sp.cislo_subjektu=sh.cislo_subjektu
                where ush.karta_zam=pp.zamestnanec
                and sp.zdroj in (select cislo_subjektu from lcs.uda_kmenova_karta_skladu where skupina_oopp=pp.katalog_prac_pom) and sh.datum >= pp.datum_prijeti and sh.datum <= pp.datum_predpokl_vymeny) sum_vydejky
                from lcs.prac_pom pp 
                join lcs.uda_prac_pom upp on upp.cislo_subjektu=pp.cislo_subjektu
                where pp.katalog_prac_pom in ({rec}) /*and upp.vydano<upp.narok and upp.stav='0'*//*Nárok*/)sel
                where sel.sum_vydejky>sel.vydano";

                ds = Noris.Srv.SqlSelect.RetrieveDatastore(sql, rec);

                foreach (DataRow dr in ds.Rows)
                {
                    int prac_pomucka = Noris.Srv.Datastore.GetRelation(dr, "prac_pomucka");

                    // An empty sum is read as 0.
                    int sum_vydejky = Noris.Srv.Datastore.GetItem<int>(dr, "sum_vydejky", 0);

                    inst.Retrieve(prac_pomucka);

                    var vydano = inst.Master.GetItem<int>(0, "lcs_uda_prac_pom_vydano", 0);
                    var narok = inst.Master.GetItem<int>(0, "lcs_uda_prac_pom_narok", 0);
                    var stav = inst.Master.GetItem<string>(0, "lcs_uda_prac_pom_stav");
                    var datumPredplatneho = inst.Master.GetItem<DateTime>(0, "datum_predpokl_vymeny");

                    // Compares again with the stored value and updates only when an expected
                    // replacement date is set and both the sum and narok are positive.
                    if (vydano < sum_vydejky)
                    {
                        if (inst.Master.GetItem<DateTime?>(0, "datum_predpokl_vymeny").HasValue && sum_vydejky > 0 && narok>0)
                        {
                            inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_prac_pom_vydano", sum_vydejky);
                            inst.Update();
                        }
                    }
                }
            }
        }
    }
}
