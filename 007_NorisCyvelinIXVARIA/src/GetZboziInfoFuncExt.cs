/*
 * Fills and checks the goods-information row that GetZboziInfoCwl shows on the IXVARIA terminal
 * functions. Register attaches two handlers: SkladPolozkaEvent takes the warehouse from the
 * scanned place, and GetZboziInfoEvent completes e.ZboziInfo. For receiving and the two picking
 * standard functions, that handler first loads variant, user identifiers, quality, place and
 * quantity from the batch's stock breakdown through NactiRozpad, keeping the breakdown number in
 * rs. It then branches on the WMS function reference for receiving, issue picking, putaway and
 * quality change; the putaway and quality-change branches read rs. NactiRozpad is public and
 * static and writes only into the DataRow it receives.
 */
using System;
using System.Text;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;
using System.Data;

namespace Noris.Cyvelin.IXVARIA
{
    public class GetZboziInfoFuncExt : IFunctionExtender
    {
        private GetZboziInfoCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as GetZboziInfoCwl;
            _Cwl.GetZboziInfoEvent += _Cwl_GetZboziInfoEvent;
            _Cwl.SkladPolozkaEvent += _Cwl_SkladPolozkaEvent;

        }

        /// <summary>
        /// skladPolozka is passed by ref and stays unchanged when the function reference is not
        /// listed or no place was given.
        /// </summary>
        private void _Cwl_SkladPolozkaEvent(object sender, ref int skladPolozka, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            int funkce = e.FunkceWMS;
            string refer = SqlSelect.GetReference(funkce);
            switch (refer)
            {
                case "IXVARIA_informace_o_zbozi":
                case "IXVARIA_informace_o_pozici":
                case "IXVARIA_inventura_pozice":
                case "IXVARIA_inventura_zbozi":
                case "IXVARIA_prijem_zbozi":
                case "IXVARIA_zaskladneni":
                case "IXVARIA_rucni_presun_zbozi":
                case "IXVARIA_zmena_jakosti":
                case "IXVARIA_vychystani_vydejky":
                case "IXVARIA_expedice":
                    if (e.Misto > 0)
                    {
                        // The warehouse is read as the "sklad" attribute of the class 414 record
                        // identified by e.Misto.
                        skladPolozka = SqlSelect.GetAttributeInt32(414, e.Misto, "sklad", AttributeTypes.Int);
                    }
                    break;
                default:
                    break;
            }
        }

        private void _Cwl_GetZboziInfoEvent(object sender, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            // rs receives the breakdown record number from NactiRozpad. It stays 0 unless the
            // standard function is one of the three below and a batch is present; the
            // quality-change branch treats 0 as an error.
            int rs = 0;
            // Načtení varianty, uz, jakosti ze šarže
            switch (e.FunkceWMSStandard)
            {
                case WMSFunkce.PrijemZbozi:     // 22005
                case WMSFunkce.VychystaniVydejky:   // 22017
                case WMSFunkce.VychystaniPresunka:  // 22018
                    // Without a batch in the row, this block is skipped and nothing is loaded from
                    // a breakdown.
                    int sarze = e.ZboziInfo.GetItemInt32("sarze", 0);
                    if (sarze > 0)
                    {
                        // Only receiving turns several breakdowns or a different warehouse into
                        // errors; picking gets a warning for several breakdowns. Afterwards,
                        // because && binds tighter than ||, pocet_jednotka is copied from
                        // pocet_jednotka_def either when picking found no breakdown, or when the
                        // goods' povolit_castecny_vydej is "N" (also the default when the
                        // attribute is missing).
                        rs = NactiRozpad(e.ZboziInfo, e.Sklad, sarze, e.FunkceWMSStandard == WMSFunkce.PrijemZbozi);

                        // Pokud nebyl nalezen žádný rozpad, nastavím standardní pocet_jednotka,
                        // jinak nastavuji v NactiRozpad
                        if (rs <= 0 && e.FunkceWMSStandard != WMSFunkce.PrijemZbozi || "N"==SqlSelect.GetAttributeString(343, e.Zbozi, "povolit_castecny_vydej", AttributeTypes.Char, "N")) e.ZboziInfo["pocet_jednotka"] = e.ZboziInfo["pocet_jednotka_def"];
                    }
                    break;
            }

            // Načtení jakosti dostupných podle funkce
            var funkce = e.FunkceWMS;
            // This switch uses the function's own reference, not its standard function, so it
            // applies only to the IXVARIA functions.
            switch (SqlSelect.GetReference(funkce))
            {
                case "IXVARIA_prijem_zbozi":
                    bool bSledovatJakost = (e.ZboziInfo["sledovat_jakost"].ToString() == "A");
                    if (bSledovatJakost)
                    {
                        const string selJakost = "select cislo_subjektu from lcs.norma where reference_subjektu = 'ST'";
                        Int32Array jakost = new Int32Array();

                        // Exactly one norma with reference ST must exist to serve as the default
                        // quality. For any other count, an error is reported with that count.
                        int jakostCount = SqlSelect.GetInt32Array(selJakost, ref jakost);

                        if(jakostCount == 1)
                        {
                            e.ZboziInfo["jakost"] = jakost[0];
                            e.ZboziInfo["jakost_refer"] = SqlSelect.GetReference(jakost[0]);
                        }
                        else
                        {
                            Message.Error(@"Nepodařilo se jednoznačně dohledat (nalezeno %0) záznam pro standardní jakost (ST).",
                                jakostCount.ToString());
                        }
                    }

                    // The receiving batch must sit on exactly one item of the source document
                    // e.Podklad; zero or several matches are reported against the batch.
                    var sarzePrijem = e.ZboziInfo.GetItemInt32("sarze", 0);
                    if (sarzePrijem > 0)
                    {
                        var selPolozka = $"select cislo_objektu, uz_id1, uz_id2, varianta_zbozi, jakost, pocet_jednotka from lcs.sk_polozka where vyrobni_cislo = {Format.ToSql(sarzePrijem)} and cislo_subjektu = {Format.ToSql(e.Podklad)}";
                        var polozka = SqlSelect.RetrieveDatastore(selPolozka);
                        var polozkaCount = polozka.RowCount();
                        if (polozkaCount == 0) Message.ErrorWithContext(0, 0, sarzePrijem, "Načtená šarže se nedohledala mezi položkami dokladu.");
                        else if (polozkaCount > 1) Message.ErrorWithContext(0, 0, sarzePrijem, "Načtená šarže se nachází na více položkách dokladu.");
                        else
                        {
                            // A positive stock on the batch's breakdown means the batch was
                            // already received, which is reported as an error; 0m is the fallback
                            // when no row is found.
                            var stavRozpad = SqlSelect.GetDecimal($"select pocet_stav from lcs.stav_sk_rozpad where sarze = {Format.ToSql(sarzePrijem)}", 0m);
                            if (stavRozpad > 0) Message.ErrorWithContext(0, 0, sarzePrijem, "Načtá šarže je již stavem na rozpadech.");

                            var uzId1 = polozka.GetItemInt32(0, "uz_id1", 0);
                            // Each identifier from the document item is copied only when it is set
                            // and the goods track that dimension ("A").
                            if (uzId1 > 0 && e.ZboziInfo["sledovat_uz_id1"].ToString() == "A")
                            {
                                e.ZboziInfo["uz_id1"] = uzId1;
                                e.ZboziInfo["uz_id1_refer"] = SqlSelect.GetReference(uzId1);
                            }
                            var uzId2 = polozka.GetItemString(0, "uz_id2");
                            if (!string.IsNullOrEmpty(uzId2) && e.ZboziInfo["sledovat_uz_id2"].ToString() == "A")
                            {
                                e.ZboziInfo["uz_id2"] = uzId2;
                            }
                            var variantaPolozka = polozka.GetItemInt32(0, "varianta_zbozi", 0);
                            if (variantaPolozka > 0 && e.ZboziInfo["sledovat_varianta_zbozi"].ToString() == "A")
                            {
                                e.ZboziInfo["varianta"] = variantaPolozka;
                                e.ZboziInfo["varianta_refer"] = SqlSelect.GetReference(variantaPolozka);
                            }
                            // A quality on the document item replaces the ST default set above.
                            if (bSledovatJakost)
                            {
                                var jakostPolozka = polozka.GetItemInt32(0, "jakost", 0);
                                if (jakostPolozka > 0)
                                {
                                    e.ZboziInfo["jakost"] = jakostPolozka;
                                    e.ZboziInfo["jakost_refer"] = SqlSelect.GetReference(jakostPolozka);
                                }
                            }
                            // The item's quantity becomes the default count that later steps
                            // compare against.
                            e.ZboziInfo["pocet_jednotka_def"] = polozka.GetItemDecimal(0, "pocet_jednotka", 0m);
                        }
                    }

                    break;
                case "IXVARIA_vychystani_vydejky":
                    bool bSledovatSarze = false;
                    // For a source of class 161, the batch-tracking flag is not consulted, so no
                    // error is raised.
                    if (e.TridaZdroj != 161)
                    {
                        bSledovatSarze = e.ZboziInfo["sledovat_sarze"].ToString() == "A";
                    }

                    if (bSledovatSarze) Message.Error("Zboží musí být zadáno přes šarži.");

                    var sarze2 = e.ZboziInfo.GetItemInt32("sarze", 0);
                    if (sarze2 > 0) {
                        // forceError is true here, so several breakdowns or another warehouse are
                        // errors. rs2 of 0 means no breakdown with positive stock, reported as not
                        // in stock. NactiRozpad has also refreshed pocet_jednotka_def, which is
                        // read below.
                        var rs2 = NactiRozpad(e.ZboziInfo, e.Sklad, sarze2, true);
                        if(!(rs2 > 0)) Message.ErrorWithContext(0, 0, sarze2, "Zadaná šarže není skladem.");

                        var selectionSql = $"select pocet_jednotka from lcs.sk_polozka where vyrobni_cislo = {Format.ToSql(sarze2)} and cislo_subjektu = {Format.ToSql(e.Podklad)}";
                        var polozkaSarze = SqlSelect.RetrieveDatastore(selectionSql);
                        var number = polozkaSarze.RowCount();
                        if (number == 0) Message.ErrorWithContext(0, 0, sarze2, "Načtená šarže se nedohledala mezi položkami dokladu.");
                        else if (number > 1) Message.ErrorWithContext(0, 0, sarze2, "Načtená šarže se nachází na více položkách dokladu.");
                        else
                        {
                            var pocetRozpad = e.ZboziInfo.GetItemDecimal("pocet_jednotka_def");
                            var pocetPolozka = polozkaSarze.GetItemDecimal(0, "pocet_jednotka");
                            // Example: with 5 on the breakdown, a document quantity of 7 is an
                            // error, and 5 copies the default into pocet_jednotka. A quantity of 3
                            // is an error if partial issue is not allowed; otherwise string_1 is
                            // enabled, the default becomes 3, and the user is told to enter a new
                            // batch.
                            if(pocetPolozka > pocetRozpad) Message.Error("Počet na dokladu je větší než počet na rozpadu.");
                            else if(pocetPolozka < pocetRozpad) {
                                if ("N"==SqlSelect.GetAttributeString(343, e.Zbozi, "povolit_castecny_vydej", AttributeTypes.Char, "N")) Message.ErrorWithContext(0, 0, e.Zbozi, "Počet na dokladu (%0) je menší než počet na rozpadu (%1) a zboží nemá povoleno částečný výdej.", pocetPolozka.ToString(), pocetRozpad.ToString());
                                else{
                                    e.ZboziInfo["sledovat_string_1"] = "A";
                                    e.ZboziInfo["pocet_jednotka_def"] = pocetPolozka;
                                    Message.Warning(@"Pro částečný výdej %0 %1 je třeba zadat novou šarži.", pocetPolozka.ToString(), e.ZboziInfo["merna_jednotka_refer"].ToString());
                                }
                            }
                            else e.ZboziInfo["pocet_jednotka"] = e.ZboziInfo["pocet_jednotka_def"];
                        }
                    }

                    break;
                case "IXVARIA_zaskladneni":
                    // obchodni_pripad may already have been written into the row by NactiRozpad
                    // above.
                    var obchodniPripad = e.ZboziInfo.GetItemInt32("obchodni_pripad", 0);
                    if (obchodniPripad > 0)
                    {
                        const string selReservedZone = @"select top 1 z.cislo_subjektu from lcs.wms_zona_22 z join lcs.vztahysubjektu vs on vs.cislo_subjektu = z.cislo_subjektu and vs.cislo_vztahu = 24293 where vs.cislo_vztaz_subjektu = {0}"; // A_WMS_ZONA  24293    zonakzbozi

                        // The first zone linked to the business case through relation 24293 is
                        // shown as the suggested target place while the place value itself is
                        // reset to 0.
                        int umisteni = SqlSelect.GetInt32(string.Format(selReservedZone, Format.ToSql(obchodniPripad)), 0);
                        if (umisteni > 0)
                        {
                            e.ZboziInfo["umisteni2_def"] = 0;
                            e.ZboziInfo["umisteni2_refer_def"] = SqlSelect.GetReference(umisteni);
                        }
                    }

                    // The database function receives goods, warehouse, business case and breakdown
                    // number, each 0 when unknown; a non-blank answer is appended to zdroj_nazev
                    // on a new line.
                    var doporuceneUmisteni = SqlSelect.GetString(@"select lcs.nf_wms_zaskladneni_info(" + Format.ToSql(e.Zbozi) + @", " + Format.ToSql(e.Sklad) + @", " + Format.ToSql(obchodniPripad) + @", " + Format.ToSql(rs) + @")");
                    if(!string.IsNullOrWhiteSpace(doporuceneUmisteni)) e.ZboziInfo["zdroj_nazev"] += "\r\n" + doporuceneUmisteni;

                    break;

                case "IXVARIA_zmena_jakosti":

                    // Quality change needs a source of class 161 and a breakdown found earlier
                    // through rs.
                    if(e.TridaZdroj != 161) Message.Error("Zboží musí být zadáno přes šarži.");
                    if(rs <= 0) Message.Error("Pro zadanou šarži nebyl nalezen rozpad.");
                    e.ZboziInfo["sledovat_string_1"] = "A";
                    // The target place is set to the source place, so only the quality changes.
                    e.ZboziInfo["umisteni2"] = e.ZboziInfo["umisteni1"];
                    e.ZboziInfo["umisteni2_refer"] = e.ZboziInfo["umisteni1_refer"];
                    if (string.IsNullOrWhiteSpace(e.ZboziInfo["jakost_refer"].ToString())) Message.Error("Zboží nemá nastaveno jakost.");
                    // string_1_def shows the allowed target quality: BL can become PO, ST can
                    // become BL or PO, and PO cannot be changed here; any other value is an error.
                    switch(e.ZboziInfo["jakost_refer"].ToString()) {
                        case "PO":
                            Message.Error("Jakost 'PO' nelze v terminálu změnit.");
                            break;
                        case "BL":
                            e.ZboziInfo["string_1_def"] = "PO";
                            break;
                        case "ST":
                            e.ZboziInfo["string_1_def"] = "BL nebo PO";
                            break;
                        default: 
                            Message.Error("Zboží má nastaveno nedodporovanou jakost '%0'.", e.ZboziInfo["jakost_refer"].ToString());
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads the breakdown rows of a batch that have positive stock and returns the single
        /// row's cislo_nonsubjektu, or 0 when there are none or several. forceError makes several
        /// rows and a warehouse mismatch errors instead of a warning and no check.
        /// </summary>
        public static int NactiRozpad(DataRow dr, int sklad, int sarze, bool forceError)
        {
            int umisteni = 0;
            string selSarzeNaRozpadu =    @"SELECT rozpad.cislo_nonsubjektu, rozpad.sklad, rozpad.pocet_stav, rozpad.varianta_zbozi, rozpad.umisteni, rozpad.uz_id1, rozpad.uz_id2, rozpad.jakost, rozpad.obchodni_pripad
FROM lcs.stav_sk_rozpad rozpad
WHERE rozpad.pocet_stav > 0 and rozpad.sarze = " + Format.ToSql(sarze);
            var ds = VD.VD.SqlSelect_CreateDatastore(selSarzeNaRozpadu);
            // status is the number of rows retrieved and drives all branches below.
            var status = ds.Retrieve(ds);
            if(status > 1)
            {
                if (forceError) Message.ErrorWithContext(0, 0, sarze, @"Šarže '%0' se nachází na více (%1) nenulových rozpadech stavu skladu.", SqlSelect.GetReference(sarze), status.ToString());
                else Message.WarningWithContext(0, 0, sarze, @"Šarže '%0' se nachází na více (%1) nenulových rozpadech stavu skladu.", SqlSelect.GetReference(sarze), status.ToString());
            }

            // The row is changed only when exactly one breakdown is found; null columns leave the
            // existing row values in place.
            if (status == 1)
            {
                umisteni = ds.GetItemInt32(0, "cislo_nonsubjektu");

                if (sklad != ds.GetItemInt32(0, "sklad") && forceError) Message.ErrorWithContext(0, 0, sarze, @"Šarže '%0' se nachází na jiném (%1) než je akuální (%2) sklad.", SqlSelect.GetReference(sarze), SqlSelect.GetReference(ds.GetItemInt32(0, "sklad")), SqlSelect.GetReference(sklad));


                if (!ds.IsNull(0, "obchodni_pripad"))
                {
                    var obchodni_pripad = ds.GetItemInt32(0, "obchodni_pripad");
                    dr["obchodni_pripad"] = obchodni_pripad;
                    dr["obchodni_pripad_refer"] = SqlSelect.GetReference(obchodni_pripad);
                }
                if (!ds.IsNull(0, "varianta_zbozi"))
                {
                    var varianta = ds.GetItemInt32(0, "varianta_zbozi");
                    dr["varianta"] = varianta;
                    dr["varianta_refer"] = SqlSelect.GetReference(varianta);
                }
                if (!ds.IsNull(0, "umisteni"))
                {
                    var umis = ds.GetItemInt32(0, "umisteni");
                    dr["umisteni1"] = umis;
                    dr["umisteni1_refer"] = SqlSelect.GetReference(umis);
                }
                if (!ds.IsNull(0, "jakost"))
                {
                    var jakost = ds.GetItemInt32(0, "jakost");
                    dr["jakost"] = jakost;
                    dr["jakost_refer"] = SqlSelect.GetReference(jakost);
                }
                if (!ds.IsNull(0, "uz_id1"))
                {
                    var uz1 = ds.GetItemInt32(0, "uz_id1");
                    dr["uz_id1"] = uz1;
                    dr["uz_id1_refer"] = SqlSelect.GetReference(uz1);
                }
                if (!ds.IsNull(0, "uz_id2"))
                {
                    dr["uz_id2"] = ds.GetItemString(0, "uz_id2");
                }

                // Pokud originalni pocet_jednotky_def neodpovídal pocet_stav z rozapdu, pokusím se to přepočítat do jednotek ("pro pokrývku")
                var pocetStav = ds.GetItemDecimal(0, "pocet_stav");
                // The stock is converted to units by prepocet_mj, which defaults to 1: pocet_stav
                // 24 with prepocet_mj 12 gives pocet_jednotka_def 2.
                dr["pocet_jednotka_def"] = pocetStav / dr.GetItemDecimal("prepocet_mj", 1);
            }

            return umisteni;
        }
    }
}
