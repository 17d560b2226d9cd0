/*
 * Fills goods information for one item shown by a WMS or stock function. Register hooks the
 * handler to GetZboziInfoCwl's GetZboziInfoEvent. The handler first adjusts the unit count and
 * name by the standard WMS function, then branches on the function's reference. That branch writes
 * defaults into e.ZboziInfo: suggested quantity, default and source positions, and text appended
 * to zdroj_nazev, often with a warning. Quantities are summed by SQL in the primary unit and
 * divided by prepocet_mj (default 1) to give a count in the item's unit. The static
 * GetImplicitniUmisteni looks up the single default position of goods in a warehouse and is used
 * by the manual put-away branch.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS;


namespace Noris.Cyvelin.BribeRex
{
    //----------------------------------------------------------------------
    public class GetZboziInfoFuncExt : IFunctionExtender
    {
        private GetZboziInfoCwl _Cwl;

        //----------------------------------------------------------------------
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The "as" cast gives null for any other sender type, so the next line needs this
            // extender to be registered only on GetZboziInfoCwl.
            _Cwl = sender as GetZboziInfoCwl;
            _Cwl.GetZboziInfoEvent += _Cwl_GetZboziInfoEvent;
        }

        //----------------------------------------------------------------------
        private void _Cwl_GetZboziInfoEvent(object sender, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            string sql;
            // These sums are reused by the packing and receipt branches and each holds a quantity
            // in the primary unit.
            decimal avail, avail2, availWms;   
            switch (e.FunkceWMSStandard)
            {
                case WMSFunkce.VytvoreniPoptavky:          // 22027
                    // Only records of class 343 are handled here. pocet_jednotka is set to 1
                    // first, so an empty or non-numeric baleni leaves a count of 1. Example:
                    // baleni "12" appends "Balenie: 12" to the name and sets the count to 12,
                    // while baleni "box" appends the text but keeps 1.
                    if (SqlSelect.GetClassNumber(e.Zbozi) == 343)
                    {
                        string baleni = SqlSelect.GetAttributeString(343, e.Zbozi, "baleni", false).Trim();
                        e.ZboziInfo.SetItem<int>("pocet_jednotka", 1);

                        if (!string.IsNullOrWhiteSpace(baleni))
                        {
                            e.ZboziInfo["zdroj_nazev"] += Environment.NewLine + "Balenie: " + baleni;
                            if (Decimal.TryParse(baleni, out decimal mnozstvi))
                                e.ZboziInfo.SetItem<decimal>("pocet_jednotka", mnozstvi);
                        }
                    }
                    break;

                // Receipt and issue get no changes at this level; only the reference-based switch
                // below applies to them.
                case WMSFunkce.PrijemZbozi:   // 22001
                    break;

                case WMSFunkce.VydejZbozi:       // 22002
                    break;
            }

            // This second switch runs after the first and keys on the function's reference rather
            // than its standard type, so both can change the same record.
            switch (SqlSelect.GetReference(e.FunkceWMS))
            {
                case "cwh_baleni":              // nazev funkce v aplikaci Podsystem WMS -> Výdej zboží
                    // avail is the quantity of this goods on source document lines that have no
                    // relation-22432 link. avail2 below is the linked part, so avail + avail2 is
                    // the whole source quantity.
                    sql = "select sum(p.pocet) \r\n" + 
                          "from lcs.sk_polozka p \r\n" +
                          "left outer join lcs.objektsubjekt os on os.cislo_vztahu = 22432 and os.cislo_objektu = p.cislo_objektu\r\n" +
                          "where os.cislo_objektu is null and p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                    avail = SqlSelect.GetDecimal(sql);             // tu je množství v primárni jednotce

                    sql = "select sum(p.pocet) \r\n" +
                          "from lcs.sk_polozka p \r\n" +
                          "join lcs.objektsubjekt os on os.cislo_vztahu = 22432 and os.cislo_objektu = p.cislo_objektu\r\n" +
                          "where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                    avail2 = SqlSelect.GetDecimal(sql);             // tu je množství v primárni jednotce

                    // availWms is what is already recorded for this goods on the WMS document.
                    sql = "select sum(p.pocet) from lcs.wms_polozka_22 p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.wms_doklad = " + Format.ToSql(e.DokladWMS);
                    availWms = SqlSelect.GetDecimal(sql);             // tu je množství v primárni jednotce

                    // z vydaných rezervací se odečte to, co je vidět na podkladu
                    sql = "select sum(rp.pocet)\r\n" +
                          "from lcs.sk_hlavicka r\r\n" +
                          "join lcs.sk_polozka rp on rp.cislo_subjektu = r.cislo_subjektu\r\n" +
                          "where r.uzivatelsky_stav in ('45', '60', '70')\r\n" +
                          "and rp.cislo_objektu in (select pohyb_polozka from lcs.sk_polozka where cislo_subjektu =  " + Format.ToSql(e.Podklad) + " and zdroj =  " + Format.ToSql(e.Zbozi) + ")";
                    // rezervace sums reservation lines in user states 45, 60 or 70 that the source
                    // lines point to through pohyb_polozka.
                    decimal rezervace = SqlSelect.GetDecimal(sql);  // tu je také v primární jednotce
                    // Warns when the reservations cover less than the whole source quantity.
                    if (rezervace < avail + avail2)
                        Message.Warning("Některé rezervace dosud nebyly vychystány. Z požadovaného množství %0 je možné zabalit pouze %1.", (avail - availWms).ToString(), (rezervace - avail2 - availWms).ToString());

                    // The suggested count is what the reservations hold beyond the linked and
                    // already recorded quantity. Example: rezervace 10, avail2 2, availWms 3 and
                    // prepocet_mj 5 give (10-2-3)/5 = 1. When rezervace is not larger, no default
                    // is written.
                    if (rezervace > avail2 + availWms)
                    {
                        e.ZboziInfo["pocet_jednotka_def"] = (rezervace - avail2 - availWms) / e.ZboziInfo.GetItemDecimal("prepocet_mj", 1);
                    }

                    // A positive default position fills both the default and the first position
                    // fields; otherwise those fields are left as they were.
                    int umisteni1 = WmsGlobals.GetImplicitniUmisteni(e.Sklad, e.Zbozi);
                    if (umisteni1 > 0)
                    {
                        e.ZboziInfo["umisteni_def"] = umisteni1;
                        e.ZboziInfo["umisteni_refer_def"] = SqlSelect.GetReference(umisteni1);

                        e.ZboziInfo["umisteni1"] = umisteni1;
                        e.ZboziInfo["umisteni1_refer"] = e.ZboziInfo["umisteni_refer_def"];
                    }
                    break;

                case "cwh_prijem_zbozi_cat":    // nazev funkce v aplikaci Podsystem WMS -> Příjem zboží - CAT

                    // Unlike packing, the whole source quantity counts here. Example: avail 20,
                    // availWms 8 and prepocet_mj 4 give a default of 3.
                    sql = "select sum(p.pocet) from lcs.sk_polozka p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                    avail = SqlSelect.GetDecimal (sql);             // tu je množství v primárni jednotce

                    sql = "select sum(p.pocet) from lcs.wms_polozka_22 p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.wms_doklad = " + Format.ToSql(e.DokladWMS);
                    availWms = SqlSelect.GetDecimal(sql);             // tu je množství v primárni jednotce

                    if (avail > availWms)
                    {
                        e.ZboziInfo["pocet_jednotka_def"] = (avail - availWms) / e.ZboziInfo.GetItemDecimal("prepocet_mj", 1);
                    }
                    // Follows each source line to its movement line through pohyb_polozka/pohyb,
                    // then to the fulfilment link, the reservation and the place related to it by
                    // relation 11076. Handled quantities are summed per place, and rows without a
                    // place are labelled 'NEZADÁNO'.
                    sql = "select isnull(m.reference_subjektu, 'NEZADÁNO') exped, sum(vv.vyrizeno) vyrizeno\r\n" +
                                    "from lcs.sk_polozka ps\r\n" +
                                    "join lcs.sk_polozka pp on pp.cislo_objektu = ps.pohyb_polozka and pp.cislo_subjektu = ps.pohyb\r\n" +
                                    "join lcs.ino_poptavka_vyrizeni_vazba vv on vv.prijemka=pp.cislo_subjektu and vv.prijemka_polozka = pp.cislo_objektu\r\n" +
                                    "left outer join lcs.vztahysubjektu vs on cislo_vztahu = 11076 and vs.cislo_subjektu = vv.rezervace\r\n" +
                                    "left outer join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu\r\n" +
                                    "where ps.cislo_subjektu = " + Format.ToSql(e.Podklad) + " and ps.zdroj = " + Format.ToSql(e.Zbozi) +
                                    "\r\ngroup by m.reference_subjektu\r\norder by 1";
                    Datastore dsr = SqlSelect.RetrieveDatastore(sql);
                    // Each group becomes a line "place : quantity unit" in the user culture; the
                    // lines are appended to the name and shown in a warning with the total. With
                    // no rows, nothing is added and no warning is raised.
                    if (dsr.RowCount() > 0)
                    {
                        string przn = "";
                        for (int i = 0; i < dsr.RowCount(); i++)
                        {
                            przn += "\r\n" + dsr.GetItemString(i, "exped") + " : " + dsr.GetItemDecimal(i, "vyrizeno").ToString("0.######", Current.UserCulture()) 
                                + " " + e.ZboziInfo["merna_jednotka_refer"].ToString();
                        }
                        e.ZboziInfo["zdroj_nazev"] += przn;
                        Message.Warning("Z celového počtu %0 je zboží rezervováno pro následující expediční pozize: %1", avail.ToString("0.######", Current.UserCulture()), przn);
                    };
                    break;
                case "cwh_zaskladneni_rucni":    // nazev funkce v aplikaci Podsystem WMS -> Zaskladnění rucní zboží - CAT
                    
                    // When the goods' default position equals the warehouse-wide default position,
                    // it is treated as no default (0).
                    var umisteni2_def = GetImplicitniUmisteni(e.Sklad, e.Zbozi);
                    if (umisteni2_def == WmsGlobals.GetImplicitniUmisteni(e.Sklad)) // "A1"
                        umisteni2_def = 0;

                    // With no default, the umisteni2 default fields stay unset and only a warning
                    // is shown.
                    if (umisteni2_def == 0) // neexistuje implicitní pozice na aktuálním skladě pro zboží
                        Message.Warning("Zboží '%0' nemá na aktuálním skladě '%1' přiřazeno implicitní pozici. Zadaná Pozice 2 bude nastavena jako implicitní.",
                                SqlSelect.GetReference(e.Zbozi),
                                SqlSelect.GetReference(e.Sklad));
                    else
                    {
                        // nastav na UI implicitní pozici
                        e.ZboziInfo["umisteni2_def"] = umisteni2_def;
                        e.ZboziInfo["umisteni2_refer_def"] = SqlSelect.GetReference(umisteni2_def);
                    };

                    // Sums available stock per position in this warehouse, excluding the default
                    // position; with no default, the filter excludes position 0.
                    sql = "SELECT rozpad.umisteni, sum(rozpad.pocet_disp) pocet_disp\r\n" +
                            "FROM lcs.stav_sk_rozpad rozpad\r\n" +
                            "WHERE rozpad.sklad=" + Format.ToSql(e.Sklad) +
                            " and rozpad.zdroj=" + Format.ToSql(e.Zbozi) +
                            " and rozpad.pocet_disp > 0" +
                            " and rozpad.umisteni <> " + Format.ToSql(umisteni2_def) + "\r\n" +
                            "GROUP BY rozpad.umisteni";
                    Datastore dsstock = SqlSelect.RetrieveDatastore(sql);
                    // With stock on several positions, no first position is chosen; the warning
                    // lists each position with its quantity for the user to pick from.
                    if (dsstock.RowCount() > 1)  // dataset obsahuje stav skladu na více pozicích ( a později red_button zobrazuje current record )
                    {
                        string exped = "";
                        for (int i = 0; i < dsstock.RowCount(); i++)
                        {
                            exped += "\r\n" + SqlSelect.GetReference(dsstock.GetItemInt32(i, "umisteni")) + ": " + dsstock.GetItemDecimal(i, "pocet_disp").ToString("0.0#####");
                        }
                        Message.Warning("Zboží '%0' se na aktuálním skladě '%1' nachází na více pozicích:%2\r\nZadejte pozici, ze které zaskladňujete.", SqlSelect.GetReference(e.Zbozi), SqlSelect.GetReference(e.Sklad), exped);
                    }
                    else if (dsstock.RowCount() == 1)
                    {
                        // With stock on exactly one other position, that position becomes position
                        // 1 and its whole available quantity becomes the default count. Example:
                        // 12 available and prepocet_mj 6 give 2.
                        umisteni1 = dsstock.GetItemInt32(0, "umisteni");
                        decimal emptyspace = dsstock.GetItemDecimal(0, "pocet_disp", 0);

                        e.ZboziInfo["umisteni1"] = umisteni1;
                        e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(umisteni1);
                        e.ZboziInfo["pocet_jednotka_def"] = emptyspace / e.ZboziInfo.GetItemDecimal("prepocet_mj", 1);
                    } else
                    {
                        // With no stock elsewhere, the default position, if any, also serves as
                        // position 1.
                        if (umisteni2_def > 0)
                        {
                            e.ZboziInfo["umisteni1"] = umisteni2_def;
                            e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(umisteni2_def);
                        }
                    }

                    // References of places linked to the goods through relation 11072 are added in
                    // brackets to the default-position text, on their own when that text is empty
                    // and after a space otherwise.
                    if (0 < SqlSelect.GetStringArray("select m.reference_subjektu from lcs.misto m join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu = m.cislo_subjektu and cislo_vztahu = 11072 and vs.cislo_subjektu = " + Format.ToSql(e.Zbozi), out StringArray duvod ))
                    {
                        if (e.ZboziInfo["umisteni2_refer_def"].ToString() == "")
                            e.ZboziInfo["umisteni2_refer_def"] = "("+ duvod.ToString(", ") + ")";
                        else
                            e.ZboziInfo["umisteni2_refer_def"] += " (" + duvod.ToString(", ") + ")";
                    }

                    break;
                case "0000003":  // příjem zboží
                case "0000013":  // kontrola
                case "sk_prijem_tovaru_noncat":   // nazev funkce v aplikaci Podsystem SK -> Non-CAT > Příjem 
                case "sk_kontrola_tovaru_cat":   // nazev funkce v aplikaci Podsystem SK -> Kontrola > CAT
                    // Runs only when a source line is given and describes it from the first
                    // matching row: line number, business case and quantity with its unit.
                    if (e.CisloObjektu > 0)
                    {
                        sql = "select top 1 obchodni_pripad, cislo_radky, pocet_jednotka, mj.reference_subjektu jednotka_refer \r\n" +
                              "from lcs.sk_polozka sp \r\n" +
                              "left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = sp.jednotka\r\n" +
                              "where sp.cislo_objektu = " + Format.ToSql(e.CisloObjektu);
                        DataRow dr = SqlSelect.RetrieveDataRow(sql);
                        if (dr != null)
                        {
                            String zdrojInfo = "r." + dr.GetItemInt32("cislo_radky", 0).ToString() + ":";
                            int opc = dr.GetItemInt32("obchodni_pripad", 0);
                            if (opc > 0) zdrojInfo += " " + SqlSelect.GetReference(opc);
                            zdrojInfo += " Mn:" + dr.GetItemDecimal("pocet_jednotka", 0).ToString("0.######", Current.UserCulture()) + " " + dr.GetItemString("jednotka_refer");
                            if (!string.IsNullOrEmpty(zdrojInfo))
                            {
                                e.ZboziInfo["zdroj_nazev"] += " (" + zdrojInfo + ")";
                                // The source line's quantity becomes the suggested count, and a
                                // null quantity gives 1.
                                e.ZboziInfo.SetItem<decimal>("pocet_jednotka", dr.GetItemDecimal("pocet_jednotka", 1) );
                            } else
                            {
                                e.ZboziInfo.SetItem<int>("pocet_jednotka", 1);
                            }
                        }
                    };
                    break;

                case "0000015":  // příjem zboží - CAT mobil
                case "sk_vydaj_tovaru_z_vydajky":
                    // Builds the same source-line text as the receipt branch, but leaves the
                    // suggested count unchanged.
                    if (e.CisloObjektu > 0)
                    {
                        sql = "select top 1 obchodni_pripad, cislo_radky, pocet_jednotka, mj.reference_subjektu jednotka_refer \r\n" +
                              "from lcs.sk_polozka sp \r\n" +
                              "left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = sp.jednotka\r\n" +
                              "where sp.cislo_objektu = " + Format.ToSql(e.CisloObjektu);
                        DataRow dr = SqlSelect.RetrieveDataRow(sql);
                        if (dr != null)
                        {
                            String zdrojInfo = "r." + dr.GetItemInt32("cislo_radky", 0).ToString() + ":";
                            int opc = dr.GetItemInt32("obchodni_pripad", 0);
                            if (opc > 0) zdrojInfo += " " + SqlSelect.GetReference(opc);
                            zdrojInfo += " Mn:" + dr.GetItemDecimal("pocet_jednotka", 0).ToString("0.######", Current.UserCulture()) + " " + dr.GetItemString("jednotka_refer");
                            if (!string.IsNullOrEmpty(zdrojInfo))
                            {
                                e.ZboziInfo["zdroj_nazev"] += " (" + zdrojInfo + ")";
                            }
                        }
                    };
                    break;
            }
        }

        //----------------------------------------------------------------------
        public static int GetImplicitniUmisteni(int sklad, int zdroj)
        {
            int umisteni2 = 0;
            // Reads positions linked to the stock card through relation 2803. The condition on
            // m.sklad keeps only places in the given warehouse and drops cards with no link.
            string sql = "select vs.cislo_vztaz_subjektu pozice from lcs.kmenova_karta_skladu kks\r\n" +
                        "left outer join (lcs.vztahysubjektu vs join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu and vs.cislo_vztahu=2803 )\r\n" +
                        "on vs.cislo_subjektu=kks.cislo_subjektu where kks.cislo_subjektu = " + Format.ToSql(zdroj) + " and m.sklad = " + Format.ToSql(sklad);
            Datastore ds = SqlSelect.CreateDatastore(sql);
            int ret = ds.Retrieve();

            // Two or more matches raise an error that names the goods, the warehouse and the
            // count. Exactly one match returns its position, and no match returns 0.
            if (ret > 1)
                Message.ErrorWithContext(151, 0, sklad, "Pro kemnovou kartu %0 (%1) se na aktuálním skladě (%2) nepoadřilo jednoznačně (%3) dohledat implicitní umístění.", SqlSelect.GetReference(zdroj), SqlSelect.GetName(zdroj), SqlSelect.GetReference(sklad), ret.ToString());
            else if (ret == 1)
                umisteni2 = ds.GetItemInt32(0, "pozice", 0);
            return umisteni2;
        }
    }
}
