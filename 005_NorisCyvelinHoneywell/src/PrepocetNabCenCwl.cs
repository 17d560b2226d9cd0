/*
 * Recalculates offer prices (lcs.nabidkova_cena) of stock cards from the selected price-list items
 * for the date in the zadane_datum parameter, which is pre-filled by Globals.GetDate() and must
 * not be empty. Each selected record is processed in its own transaction. PrepocetNabCen reads the
 * item and its header, then loads the header's formula, coefficients and exchange rates, which are
 * cached while consecutive rows share a header. It optionally adds duty, transport and other
 * costs, converts units, and writes the evaluated formula into the offer price of the target price
 * level. prepocet_nab_cen2 runs one level-1 pass with the extra costs switched off;
 * prepocet_nab_cen4 switches them on and runs level 1, then level 2.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Repo;

namespace Noris.Cyvelin.Honeywell
{
    public class PrepocetNabCenCwl : NrsCowley
    {
        /// <summary>
        /// Progress is sized for one step per selected record; prepocet_nab_cen4 resizes it because
        /// it makes two passes.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if (!Info.IsEntryFunction) { Message.Error("Funkce je chybně zavedena v repozitory - musí být označena jako položková."); }
            this.Progress.Init(0, RecordNumbers.Count);
        }

        protected override void SetParams(SetParamsEventArgs e)
        {
            // The date filters price-list item validity in the full query and picks the exchange
            // rate in force on that day.
            this.Params.SetItem(0, "zadane_datum", Noris.LCS.Base.Globals.GetDate()); 
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (this.Params.IsNull(0, "zadane_datum"))
            {
                Message.Error("Datum musí být zadáno!");
            }
        }

        /// <summary>
        /// These switches are read by PrepocetNabCen; when false, the other-costs, transport and
        /// duty terms of the price formula are forced to zero. They keep their last value between
        /// calls, so each entry point sets all three before calling it.
        /// </summary>
        private bool _PocitatOstatniNaklady;
        private bool _PocitatDopravu;
        private bool _PocitatSazbuCla;

        public void prepocet_nab_cen4()
        {
            // There are two passes over the same records, so the total is doubled; each pass
            // advances progress by one per record.
            Progress.Init(0, 2 * RecordNumbers.Count);
            _PocitatOstatniNaklady = true;
            _PocitatDopravu = true;
            _PocitatSazbuCla = true;
            // The two levels differ in which base price level column and which coefficient
            // relation (22245 or 22740) are read; each pass writes into the offer price of the
            // level its formula names.
            PrepocetNabCen(1);
            PrepocetNabCen(2);
        }

        public void prepocet_nab_cen2()
        {
            // With all three flags off, only the converted price times the coefficients remains;
            // duty, transport and other costs contribute zero.
            _PocitatOstatniNaklady = false;
            _PocitatDopravu = false;
            _PocitatSazbuCla = false;
            PrepocetNabCen(1);
        }

        /// <summary>
        /// uroven selects the base price level column and the coefficient set; any value other than
        /// 1 or 2 produces an error message when the formula is loaded. The number of updated rows
        /// is reported at the end.
        /// </summary>
        public void PrepocetNabCen(int uroven)
        {
            decimal jmonosnik;
            jmonosnik = 0.0m;
            decimal kurz;
            decimal kurz_1up;
            decimal kurz_2up;
            kurz = 1;
            kurz_1up = 1;
            kurz_2up = 1;
            string sql = "";
            string l_kod_meny;
            string rR;
            string vzorec_ceny = "";
            string typ_aktualizovane_ceny = "";
            int cenova_uroven = 0;
            int act_cenik = 0;
            int rse_cislo_radky = 0;
            int pocet;
            int z_mj;

            DateTime? act_day = this.Params.GetItem<DateTime?>(0, "zadane_datum");
            Datastore ds_vzorec, ds_koeficienty, ds_nabcena;

            
            // Indexes 1 to 5 hold koef1 to koef5; index 0 is not used. The coefficients, formula,
            // price level and rates persist across loop iterations and are reloaded only when the
            // header (act_cenik) changes, so rows of the same price list reuse them.
            decimal[] koef = new decimal[6];
            int cislo_hlavicky = 0;
            int cislo_zdroje;
            pocet = 0;
            int row = 0;
            // row is advanced by hand, at the end of each iteration or just before continue when
            // no unit conversion exists; the finally block runs in both cases.
            while (row < RecordNumbers.Count)
            {
                try
                {
                    this.Progress.DoProgressRelative(1);

                    // Each record gets its own transaction, ended in finally; SetComplete is
                    // reached only by a row that was fully processed.
                    Noris.Srv.DbTransaction.Current.Begin();
                    switch (Action)
                    {
                        case "prepocet_nab_cen2":
                            // The simple variant reads the item with no filter on state, validity
                            // date, unit or supplier.
                            sql = "select cp.cislo_subjektu, cp.cislo_radky, cp.zdroj, cp.merna_jednotka, cp.cena, cp.koncova_cena_jedn, uk.ostatni_naklady, uk.doprava, hlav.kod_meny " +
                              "from lcs.cenik_polozka cp " +
                              "join lcs.cenik_hlavicka hlav on cp.cislo_subjektu = hlav.cislo_subjektu " +
                              "left outer join lcs.uda_kmen uk on uk.cislo_subjektu=cp.zdroj " +
                              "where cp.cislo_objektu=" + RecordNumbers[row];
                            break;
                        
                        case  "prepocet_nab_cen4":
                            // The full variant keeps an item only if all of these hold: it is
                            // active; its header has usage type 1; it is valid on the date; and
                            // its unit matches the card's supplier unit, or base unit if that is
                            // empty. The header must also be linked to the card's current supplier
                            // by relation 2861. Finally, the header currency (system currency when
                            // blank) must equal the supplier's currency from relation 22260, or
                            // the system currency if the supplier has none.
                            sql = "select cp.cislo_subjektu, cp.cislo_radky, cp.zdroj, cp.merna_jednotka, cp.cena, cp.koncova_cena_jedn, uk.ostatni_naklady, uk.doprava, hlav.kod_meny " +
                              "from lcs.cenik_polozka cp " +
                              "join lcs.cenik_hlavicka hlav on cp.cislo_subjektu = hlav.cislo_subjektu " +
                              "left outer join lcs.uda_kmen uk on uk.cislo_subjektu=cp.zdroj " +
                              "left outer join lcs.kmenova_karta_skladu k on k.cislo_subjektu = cp.zdroj " +
                              "left outer join lcs.system_config sc on 1 = 1 " +
                              "where cp.cislo_objektu= " + RecordNumbers[row] +
                              " and cp.stav = 'A' and hlav.typ_vyuziti_ceniku = '1'";
                            if (act_day != null)
                                sql = sql + " and " + Format.ToSql(act_day) + " between cp.datum_od and cp.datum_do";
                            sql = sql + " and cp.merna_jednotka = isnull(k.merna_jednotka_dodavatel,k.merna_jednotka)" +
                                " and exists " +
                                  " (select * from lcs.vztahysubjektu v where v.cislo_vztahu = 2861" +
                                  " and v.cislo_subjektu = cp.cislo_subjektu and v.cislo_vztaz_subjektu = k.aktualni_dodavatel)" +
                                " and (case when isnull(hlav.kod_meny,'') = '' then sc.kod_meny else hlav.kod_meny end = isnull((select s.reference_subjektu from lcs.subjekty s join lcs.vztahysubjektu v on v.cislo_vztahu = 22260" +
                                " and v.cislo_vztaz_subjektu = s.cislo_subjektu where v.cislo_subjektu = k.aktualni_dodavatel),sc.kod_meny))"; 
                            break;
                    }

                    Datastore re_cenik = VD.VD.SqlSelect_CreateDatastore(sql);

                    re_cenik.Retrieve();

                    // Only the first returned row is used; when nothing is returned, the record is
                    // left untouched and not counted.
                    if (re_cenik.RowCount() > 0)
                    {
                        cislo_zdroje = re_cenik.GetItemInt32(0, "zdroj", 0);
                        int merna_jednotka = re_cenik.GetItemInt32(0, "merna_jednotka", 0);
                        decimal cena_z_pol_cen_vychozi = re_cenik.GetItemDecimal(0, "cena", 0.0m);

                        decimal cena_z_pol_cen_druha = re_cenik.GetItemDecimal(0, "koncova_cena_jedn", 0.0m);
                        decimal ostatnintkls = re_cenik.GetItemDecimal(0, "ostatni_naklady", 0.0m);
                        if (!_PocitatOstatniNaklady)
                            ostatnintkls = 0.0m;
                        decimal doprava = re_cenik.GetItemDecimal(0, "doprava", 0.0m);
                        if (!_PocitatDopravu)
                            doprava = 0.0m;
                        rse_cislo_radky = re_cenik.GetItemInt32(0, "cislo_radky");

                        // Header-level data is reloaded only when this item's header differs from
                        // the previous one; act_cenik starts at 0 in every call, so the first row
                        // always loads.
                        if ((cislo_hlavicky = re_cenik.GetItemInt32(0, "cislo_subjektu")) != act_cenik)
                        {
                            // The chosen column is aliased to vychozi_cenova_uroven, so the read
                            // below is the same for both levels.
                            sql = "select v.pocetni_vyraz, v.typ_aktualizovane_ceny,";
                            switch (uroven)
                            {
                                case 1:
                                  sql = sql + 
                                   " v.vychozi_cenova_uroven vychozi_cenova_uroven" ;
                                    break;
                                case 2:
                                  sql = sql + 
                                     " v.druha_vychozi_cen_uroven vychozi_cenova_uroven";
                                    break;
                                default:
                                    Message.Error("Nepodporovaná výchozí cenová úroveň: %0", uroven); 
                                    break;
                            }
                            sql = sql + 
                                " from lcs.nc_vzorec v join lcs.vztahysubjektu vs " +
                                  "on vs.cislo_vztaz_subjektu =v.cislo_subjektu " +
                                     "and vs.cislo_vztahu=22244" + 
                                     " and vs.cislo_subjektu=" + Format.ToSql (cislo_hlavicky);

                            ds_vzorec = VD.VD.SqlSelect_CreateDatastore(sql);
                            // Exactly one formula must be linked to the header through relation
                            // 22244.
                            if (ds_vzorec.Retrieve() != 1) 
                                { Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, cislo_hlavicky, "Nepodařilo se načíst právě jeden vzorec z DV 22244 na hlavičce záznamu."); }
                            vzorec_ceny = ds_vzorec.GetItemString(0, "pocetni_vyraz");
                            typ_aktualizovane_ceny = ds_vzorec.GetItemString(0, "typ_aktualizovane_ceny");
                            cenova_uroven = ds_vzorec.GetItemInt32(0, "vychozi_cenova_uroven");

                            int dv_koef = uroven == 1 ? 22245 : 22740;

                            // A missing or zero koef1 or koef2 becomes 1, a neutral multiplier,
                            // while koef3 to koef5 become 0, neutral addends, matching their roles
                            // in the price formula below.
                            sql = "select case when isnull(koef1,0) = 0 then 1 else koef1 end koef1, " +
                               "case when isnull(koef2,0) = 0 then 1 else koef2 end koef2, " +
                               "case when isnull(koef3,0) = 0 then 0 else koef3 end koef3, " +
                               "case when isnull(koef4,0) = 0 then 0 else koef4 end koef4, " +
                               "case when isnull(koef5,0) = 0 then 0 else koef5 end koef5 " +
                               "from lcs.koeficient k join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu = k.cislo_subjektu " +
                                  "and vs.cislo_vztahu=" + Noris.Srv.Format.ToSql (dv_koef) + 
                                  " and vs.cislo_subjektu=" + Noris.Srv.Format.ToSql (cislo_hlavicky);
                            ds_koeficienty = VD.VD.SqlSelect_CreateDatastore(sql);
                            if (ds_koeficienty.Retrieve() != 1)
                            {
                                Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, cislo_hlavicky,"Nepodařilo se načíst koeficienty úrovně %0 ze třídy koeficientů navázané na hlavičce záznamu v DV %1",uroven,dv_koef);
                            }
                            koef[1] = ds_koeficienty.GetItemDecimal(0, "koef1");
                            koef[2] = ds_koeficienty.GetItemDecimal(0, "koef2");
                            koef[3] = ds_koeficienty.GetItemDecimal(0, "koef3");
                            koef[4] = ds_koeficienty.GetItemDecimal(0, "koef4");
                            koef[5] = ds_koeficienty.GetItemDecimal(0, "koef5");
                            act_cenik = cislo_hlavicky;

                            // kurz is the rate of the header currency per one currency unit (kurz
                            // / pocet_meny); an empty code means the local currency with rate 1.
                            l_kod_meny = re_cenik.GetItemString(0, "kod_meny", "");
                            if (l_kod_meny == "")
                            {
                                kurz = 1;
                            }
                            else
                            {
                                // Takes the latest 'PK' rate valid on or before the date, with no
                                // date limit if none is given, and 1 when no rate exists.
                                string rR_CURS = 
                                    "select top 1 k.kurz/k.pocet_meny from lcs.kurzovy_listek k " +
                                        "where k.kod_kurzu = 'PK' and k.kod_meny = " + Format.ToSql(l_kod_meny);
                                if (act_day != null)
                                    rR_CURS = rR_CURS + " and datediff(day,k.platnost_od," + Format.ToSql (act_day) + ") >= 0";
                                rR_CURS = rR_CURS + " order by k.platnost_od desc";
                                kurz = Noris.Srv.SqlSelect.GetDecimal(rR_CURS, decimal.One);
                            }

                            rR = "select kod_meny from lcs.cenova_uroven where cislo_subjektu = " + Noris.Srv.Format.ToSql (cenova_uroven);
                            string kod_cen_up = Noris.Srv.SqlSelect.GetString(rR, "");
                            // kurz_1up is the rate of the target price level's currency: an equal
                            // code reuses kurz, and an empty code means rate 1.
                            if (kod_cen_up == l_kod_meny)
                                kurz_1up = kurz;
                            else
                            {
                                if (kod_cen_up == "")
                                    kurz_1up = 1;
                                else
                                {
                                    string rR_CURS = 
                                        "select top 1 k.kurz/k.pocet_meny from lcs.kurzovy_listek k " +
                                            "where k.kod_kurzu = 'PK' and k.kod_meny = " + Format.ToSql(kod_cen_up);
                                    if (act_day != null)
                                        rR_CURS = rR_CURS + " and datediff(day,k.platnost_od," + Format.ToSql (act_day) + ") >= 0";
                                    rR_CURS = rR_CURS + " order by k.platnost_od desc";
                                    kurz_1up = Noris.Srv.SqlSelect.GetDecimal(rR_CURS, decimal.One);
                                }
                            }
                            // This ratio converts a price in the list currency into the level
                            // currency. Example: a list currency with rate 25 and a level in local
                            // currency (rate 1) give 25, so a list price of 10 becomes 250.
                            kurz_2up = kurz / kurz_1up;

                        }
                        // jmonosnik is a duty percentage. It is 0 when duty is switched off or the
                        // supplier's country is an EU member; otherwise it is the contractual rate
                        // from the customs tariff of the card's customs group, or 0 when none is
                        // found.
                        if (_PocitatSazbuCla)
                        {
                            //A: zjistím, zda je země aktuálního dodavatele členem EU - pak se clo nepočítá
                            rR = "select top 1 z.clenska_zeme_eu " +
                                     "from lcs.kmenova_karta_skladu k join lcs.organizace org on org.cislo_subjektu = k.aktualni_dodavatel " +
                                     "join lcs.zeme z on z.cislo_subjektu = org.zeme where k.cislo_subjektu = " + Noris.Srv.Format.ToSql(cislo_zdroje);
                            if ("A" == Noris.Srv.SqlSelect.GetString(rR, ""))
                            {
                                jmonosnik = 0.0m;
                            }
                            else
                            {
                                //B: Vyhledám celní sazebník a sazbu cla
                                rR = "select isnull(csa.smluvni_sazba_cla,0)\t" +
                                     "from lcs.kmenova_karta_skladu k " +
                                     " left outer join lcs.celni_skupina csk on k.celni_identifikace=csk.cislo_subjektu " +
                                     " left outer join lcs.celni_sazebnik csa on csk.celni_sazebnik=csa.cislo_subjektu " +
                                     " where k.cislo_subjektu = " + Noris.Srv.Format.ToSql(cislo_zdroje);

                                jmonosnik = Noris.Srv.SqlSelect.GetDecimal(rR, 0.0m);
                            }
                        }
                        else
                            jmonosnik = 0.0m;

                        z_mj = 0;


                        decimal me_act;
                        me_act = 0.0m;
                       
                        // The offer price to update belongs to the same stock card and the target
                        // price level, and its unit is the target unit z_mj.
                        sql = "select nc.cislo_subjektu, nc.merna_jednotka from lcs.nabidkova_cena nc where nc.zdroj = " + Noris.Srv.Format.ToSql(cislo_zdroje) +
                                " and nc.cenova_uroven=" + Noris.Srv.Format.ToSql(cenova_uroven);

                        ds_nabcena = VD.VD.SqlSelect_CreateDatastore( sql);

                        // Anything other than exactly one match produces an error message instead
                        // of reading the unit.
                        if (ds_nabcena.Retrieve() == 1)
                           z_mj = ds_nabcena.GetItemInt32(0,"merna_jednotka",0);
                        else 
                            Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, act_cenik,"Nepodařilo se jednoznačně dohledat cenovou úroveň pro řádek %0.",rse_cislo_radky);
                        // me_act is how many target units make one price-list unit, so dividing by
                        // it gives the price per target unit. Example: a box of 10 pieces with
                        // prepocet 10 and a price of 50 per box gives 5 per piece. If no direct
                        // definition exists, the inverse of the opposite definition is used.
                        if (z_mj != merna_jednotka)
                        {
                            
                            sql = "select prepocet from lcs.merna_jednotka " +
                                           " where cislo_subjektu = " + Noris.Srv.Format.ToSql(merna_jednotka) +
                                           " and zakladni_jednotka = " + Noris.Srv.Format.ToSql(z_mj);
                            me_act = Noris.Srv.SqlSelect.GetDecimal(sql, 0.0m);
                            if (me_act == 0.0m)
                            {
                                sql = "select 1/prepocet from lcs.merna_jednotka " +
                                           " where cislo_subjektu = " + Noris.Srv.Format.ToSql(z_mj) +
                                           " and zakladni_jednotka = " + Noris.Srv.Format.ToSql(merna_jednotka) +
                                           " and isnull(prepocet,0) <> 0";
                                 me_act = Noris.Srv.SqlSelect.GetDecimal(sql, 0.0m);
                            }
                            // With no conversion in either direction, the row is skipped without
                            // SetComplete and is not counted.
                            if (me_act == 0.0m) {
                                row++;
                                continue;
                            }
                        }
                        else
                             me_act = 1.0m;

                        //E: výpočet ceny z ceníku přes kurz, koeficienty, clo, dopravu a přepočet MJ
                        decimal cena = (cena_z_pol_cen_vychozi * kurz_2up * (koef[1] * koef[2] + koef[3] * koef[4] + jmonosnik / 100.0m + doprava / 100.0m) + koef[5] + ostatnintkls) / me_act;
                        //F: dosadím cenu do vzorce a přepíšu příslušné pole dle typu aktualizace
                        string vzorec_cen_act = vzorec_ceny.Replace("vychozi_cena", cena.ToString(CultureInfo.InvariantCulture));
                        vzorec_cen_act = vzorec_cen_act.Replace("vychozi_druha_cena", cena_z_pol_cen_druha.ToString(CultureInfo.InvariantCulture));
                        sql = "update lcs.nabidkova_cena set ";
                        // Type "1" writes into nova_cena; any other value overwrites cena.
                        if (typ_aktualizovane_ceny == "1")
                            sql += "nova_cena=";
                        else
                            sql += "cena=";
                        sql = sql + vzorec_cen_act +
                            " where cislo_subjektu= " + ds_nabcena.GetItemInt32(0, "cislo_subjektu");
                        Noris.Srv.SqlSelect.TouchRecord(ds_nabcena.GetItemInt32(0, "cislo_subjektu"));
                        Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
                        DbTransaction.Current.SetComplete();
                        pocet++;
                    }
                }
                catch (NrsException)
                {
                    // On an NrsException, the row is reported as a warning and the loop continues
                    // with the next record; inside a nested transaction the exception is rethrown
                    // to the caller instead.
                    Message.WarningWithContext(this.ClassNumber, this.FolderNumber, act_cenik, "Došlo k chybě při aktualizaci nabídkové ceny úrovně %0 pro řádek %1.", 
                        uroven,rse_cislo_radky);
                    if (Noris.Srv.DbTransaction.Current.IsNested) { throw; }
                }
                finally
                {
                    DbTransaction.Current.End();
                }
                row++;
            }
            // pocet counts only rows whose update ran, while the second number is the count of all
            // selected records.
            Message.Info("Přepočteno %0 položek z %1 vybraných pro cenovou úroveň %2.",pocet,RecordNumbers.Count,uroven);
        }

    }
}
