/*
 * Creates or extends vydejka records for the selected employment records. One query returns one
 * row per record and matching kmenova karta. Each row carries the employee (zam), the employee
 * card, the latest known size variant, a kind from 1 to 3 derived from the employee's own company,
 * and the latest matching vydejka whose stav is not 1. The rows are grouped by zam and
 * druh_vydejka, and VytvoreniVydejky runs once per group. Each call either reopens the found
 * vydejka and merges items into it, or starts a new one and adds one item per row, then saves it.
 */
using JetBrains.Annotations;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.Srv;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static Noris.Srv.DsGroupVisitor;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Kód CWL: generovani_narok_pom_do_vydejek
    /// </summary>
    [CWlKod(CWlDbCommands.GenerovaniNarokuDoVydejekKod, CWlDbCommandsGener.GenerovaniNarokuDoVydejekGener, CWlDbCommands.CwlTridaPracPomVydej, 0)]
    [UsedImplicitly]
    public class GenerovaniNarokuDoVydejekCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
        }

        public void GenerovaniVydejek()
        {
            // The same parameter object is interpolated into the IN list and passed to
            // RetrieveDatastore, so the selected record numbers are bound there.
            DbParameter recordNumbers = new DbParameter("records", RecordNumbers);

            // The inner select joins each employment record to every kmenova karta whose
            // skupina_oopp equals its katalog_prac_pom, so one record can yield several rows. zam
            // falls back to pp.zamestnanec when no karta_zam row matches. velikost is the variant
            // from the newest typ '2' header for the same zam and card. druh_vydejka is 1 for a
            // null or 85501 company, 2 for 85505, and 3 otherwise. existujici_vydejka looks for
            // the newest header with the folder and movement kind that belong to that kind.
            var sql = $@"select *,
            (select top 1 sp.varianta_zbozi from lcs.sk_polozka sp
            join lcs.sk_hlavicka sh on sh.cislo_subjektu=sp.cislo_subjektu 
            where sh.typ='2' and sh.organizace2=sel.zam and sp.zdroj=sel.kmenova_karta and sp.varianta_zbozi is not null
            order by sh.datum desc) as velikost,
            iif(sel.organizace_vlastni is null or sel.organizace_vlastni=85501,/*10469*/1,iif(sel.organizace_vlastni=85505,/*10475*/2,/*null*/3))druh_vydejka,
			(select top 1 sh.cislo_subjektu from lcs.sk_hlavicka sh
			join lcs.uda_sk_hlavicka ush on ush.cislo_subjektu=sh.cislo_subjektu
			where /*sh.organizace2=sel.zam*/ush.karta_zam=sel.karta_zam and sh.cislo_poradace = iif(sel.organizace_vlastni=85505/*2*/,10475,10469/*1-3*/)
			and sh.druh_sk_pohyb=iif(sel.organizace_vlastni is null or sel.organizace_vlastni=85501 or sel.organizace_vlastni=85505,21396/*1-2*/,21353/*3*/)
			and sh.stav <> 1 order by sh.datum desc)as existujici_vydejka
            from(
            select pp.cislo_subjektu,pp.katalog_prac_pom, upp.zbyva,
            isnull((select uzivatel from lcs.karta_zam kz where kz.cislo_subjektu=pp.zamestnanec),pp.zamestnanec)as zam,
            pp.zamestnanec as karta_zam,
            isnull((select company_id from lcs.karta_zam kz where kz.cislo_subjektu=pp.zamestnanec),
            (select top 1 company_id from lcs.karta_zam kz where kz.uzivatel=pp.zamestnanec and kz.cislo_poradace=505))as organizace_vlastni,
            ukks.cislo_subjektu as kmenova_karta
            from lcs.prac_pom pp
            join lcs.uda_prac_pom upp on upp.cislo_subjektu=pp.cislo_subjektu
            join lcs.uda_kmenova_karta_skladu ukks on ukks.skupina_oopp=pp.katalog_prac_pom
            where pp.cislo_subjektu in ({recordNumbers}) /*and upp.zbyva>0*/
            )sel
            order by sel.zam,druh_vydejka";

            // The ORDER BY on zam and druh_vydejka keeps rows with equal grouping columns next to
            // each other, which is what the visitor below groups on.
            var view = SqlSelect.RetrieveDatastore(sql, recordNumbers);

            // The handler receives StartGroup and EndGroup, which are inclusive row indexes into
            // the view.
            var group = new DsGroupVisitor(view, new DsGroupEventHandler(VytvoreniVydejky), "zam,druh_vydejka");
            group.Grouping();
        }

        public void VytvoreniVydejky(DsGroupEventArgs e)
        {
            // Each group gets its own class 211 instance, which is disposed after the single
            // Update at the end.
            using (var instVydejka = NrsInstance.GetInstance(211))
            {
                // The existing vydejka number comes only from the group's first row, and a value
                // of 0 means none was found.
                var existingVydejka = Datastore.GetRelation(e.View[e.StartGroup].Row, "existujici_vydejka");
                for (int i = 0, pos = e.StartGroup; pos <= e.EndGroup; pos++, i++)
                {
                    // The header is set only once per group. A group shares zam and druh_vydejka,
                    // and existujici_vydejka is taken from the group's first row.
                    if (i == 0)
                    {
                        if (existingVydejka != 0)
                        {
                            instVydejka.Retrieve(existingVydejka);
                        }
                        else
                        {
                            var druh = Datastore.GetItem<int>(e.View[pos].Row, "druh_vydejka");
                            // These choices match the conditions in the SQL. For example, kind 1
                            // gives folder 10469 and movement 21396, kind 2 gives 10475 and 21396,
                            // and kind 3 gives 10469 and 21353.
                            var cisloPoradace = druh == 1 || druh == 3 ? 10469 : 10475;
                            var druhPohybu = druh == 1 || druh == 2 ? 21396 : 21353;
                            instVydejka.SetFolder(cisloPoradace);
                            // Reset runs after SetFolder, and all the header relations below are
                            // written to master row 0 of the reset instance.
                            instVydejka.Reset();
                            var zam = Datastore.GetRelation(e.View[pos].Row, "zam");
                            var karta_zam = Datastore.GetRelation(e.View[pos].Row, "karta_zam");
                            // A relation whose value is 0 is treated as missing, so the related
                            // field is left unset.
                            if (karta_zam != 0)
                            {
                                instVydejka.DataContainer.SetRelation(instVydejka.Master, 0, "lcs_uda_sk_hlavicka_karta_zam", karta_zam);
                            }
                            if (zam != 0)
                            {
                                instVydejka.DataContainer.SetRelation(instVydejka.Master, 0, "organizace2", zam);
                                if (karta_zam != 0)
                                {
                                    // The company organizace is looked up only when both zam and
                                    // the employee card are known.
                                    DbParameter karta_zamPar = new DbParameter("karta_zam", karta_zam);
                                    string sqlOrg = $@"select top 1 o.cislo_subjektu 
                                    from lcs.karta_zam kz 
                                    join lcs.organizace o on o.own_company=kz.company_id
                                    where kz.cislo_subjektu={karta_zamPar} and kz.cislo_poradace=505 and kz.aktivni='A'";
                                    // This returns the organizace whose own_company equals the
                                    // card's company_id, limited to an active card in folder 505.
                                    // With no match it yields the default 0, and organizace then
                                    // stays unset.
                                    var org = SqlSelect.GetValue<int>(sqlOrg, 0, karta_zamPar);
                                    if (org != 0)
                                    {
                                        instVydejka.DataContainer.SetRelation(instVydejka.Master, 0, "organizace", org);
                                    }
                                }
                            }
                            // The movement kind is written only on a new header, so a reopened
                            // vydejka keeps its own.
                            instVydejka.DataContainer.SetRelation(instVydejka.Master, 0, "druh_sk_pohyb", druhPohybu);
                        }
                    }
                    // Items are merged only into a reopened vydejka. The first entry with the same
                    // zdroj gets pocet_jednotka raised by 1, and its variant is replaced when
                    // velikost is not 0. For example, an existing entry for card 500 with quantity
                    // 2 and two group rows for card 500 end with quantity 4.
                    if (existingVydejka != 0)
                    {
                        var kmenovaKarta = Datastore.GetRelation(e.View[pos].Row, "kmenova_karta");
                        var velikost = Datastore.GetRelation(e.View[pos].Row, "velikost");

                        var polozkaFound = false;
                        for (int j = 0; j < instVydejka.Entries.RowCount(); j++)
                        {
                            if (instVydejka.Entries.GetRelation(j, "zdroj") == kmenovaKarta)
                            {
                                var existingPocet = instVydejka.Entries.GetItem<decimal>(j, "pocet_jednotka");
                                instVydejka.DataContainer.SetItem(instVydejka.Entries, j, "pocet_jednotka", existingPocet + 1);
                                if (velikost != 0)
                                {
                                    instVydejka.DataContainer.SetRelation(instVydejka.Entries, j, "varianta_zbozi", velikost);
                                }
                                polozkaFound = true;
                                break;
                            }
                        }

                        // When no existing entry matches, a new entry is added with quantity 1.
                        if (!polozkaFound)
                        {
                            VytvoreniPolozkyNaVydejce(instVydejka, kmenovaKarta, velikost);
                        }
                    }
                    else
                    {
                        // On a new vydejka every row adds its own entry, even when two rows have
                        // the same card.
                        var kmenovaKarta = Datastore.GetRelation(e.View[pos].Row, "kmenova_karta");
                        var velikost = Datastore.GetRelation(e.View[pos].Row, "velikost");
                        VytvoreniPolozkyNaVydejce(instVydejka, kmenovaKarta, velikost);
                    }
                }
                instVydejka.Update();
            }
        }

        /// <summary>
        /// Rows with no kmenova karta (0) add nothing. Otherwise one entry is created with quantity
        /// 1, and its variant is set only when velikost is not 0.
        /// </summary>
        public void VytvoreniPolozkyNaVydejce(INrsInstance instVydejka, int kmenovaKarta, int velikost)
        {
            if (kmenovaKarta != 0)
            {
                var polozka = instVydejka.NewEntry();
                instVydejka.DataContainer.SetRelation(instVydejka.Entries, polozka, "zdroj", kmenovaKarta);
                if (velikost != 0) instVydejka.DataContainer.SetRelation(instVydejka.Entries, polozka, "varianta_zbozi", velikost);
                instVydejka.DataContainer.SetItem(instVydejka.Entries, polozka, "pocet_jednotka", 1);
            }
        }
    }
}
