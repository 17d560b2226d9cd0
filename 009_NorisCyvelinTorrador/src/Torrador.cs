/*
 * Attaches three extensions to WMS host functions: one fills a scanned goods record with package,
 * batch, location and quantity; one splits a scanned barcode into dimensions; one acts around the
 * realization of a WMS document. Each class receives its host in Register, keeps it only through a
 * weak reference and subscribes its handlers, so nothing runs until Register has been called. In
 * the goods handler the WMS function's reference string picks the branch, and the shared helper
 * _NaplnDimenze returns the stock breakdown and a quantity through out parameters that the
 * branches then use. The document handlers close and realize the source document, and they issue
 * follow-up documents through further host actions.
 */
using System;
using System.Linq;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.Srv;
using Swift;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Funkční rozšíření pro <see cref="FunkceZboziInfo"/>.
    /// </summary>
    public class GetZboziInfoFuncExt : IFunctionExtender
    {
        /// <summary>
        /// Holds the host passed to Register without keeping it alive; _Cwl reads it back and
        /// yields null before Register has run or after the host has been collected.
        /// </summary>
        private WeakReference __Cwl = null;

        /// <summary>
        /// Reference na Cwl funkční rozšíření pro <see cref="FunkceZboziInfo"/> vlastněné funkcí.
        /// </summary>
        GetZboziInfoCwl _Cwl { get { return (__Cwl == null || !__Cwl.IsAlive) ? null : __Cwl.Target as GetZboziInfoCwl; } }

        /// <summary>
        /// Registrace funkčního rozšíření.
        /// </summary>
        /// <param name="sender">Cwl, která je volaná.</param>
        /// <param name="e">Parametry tázání.</param>
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The wrapper has to be set first because both subscriptions reach the host through
            // _Cwl.
            __Cwl = new WeakReference(sender);
            _Cwl.GetZboziInfoEvent += _Cwl_GetZboziInfoEvent;
            _Cwl.SkladPolozkaEvent += _Cwl_SkladPolozkaEvent;
        }

        /// <summary>
        /// Upraví do proměnné <paramref name="skladPolozka"/> informaci z aktuální záložky "Zboží".
        /// </summary>
        /// <param name="sender">Adresář sklad</param>
        /// <param name="skladPolozka">proměnná typu int, která bude na výstupu obsahovat cislo skladové položky příjmu</param>
        /// <param name="e">Parametry zdroje.</param>
        private void _Cwl_SkladPolozkaEvent(object sender, ref int skladPolozka, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            // The function number is turned into its reference string. Only
            // rp_prijem_vedlejsich_produktu changes skladPolozka; for every other function the
            // value stays as the caller passed it.
            int wmsFunkce = e.FunkceWms;
            string logPars = SqlSelect.GetReference(wmsFunkce);
            switch (logPars)
            {
                case "rp_prijem_vedlejsich_produktu":
                    // Goods numbers of 0 or below leave skladPolozka untouched.
                    if (e.Zbozi > 0)
                    {
                        // A result of 0 means the goods have no default warehouse: an error with
                        // context number 343 is reported for the goods reference, and 0 is still
                        // written out.
                        int sklPol = WmsGlobals.GetImplicitniSklad(e.Zbozi);
                        if (sklPol == 0)
                            Message.ErrorWithContext(343, 0, e.Zbozi, "Kmenová karta '%0' nemá definován implicitní sklad.", SqlSelect.GetReference(e.Zbozi));
                        skladPolozka = sklPol;
                    }
                    break;
            }
        }

        /// <summary>
        /// Upraví do info zboží informaci z aktuální záložky "Zboží".
        /// </summary>
        /// <param name="sender">Adresář záložky zboží</param>
        /// <param name="e">Parametry záložky zboží.</param>
        private void _Cwl_GetZboziInfoEvent(object sender, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            // done keeps the dimensions from being filled twice. _NaplnDimenze returns true on
            // every path, so once the first switch has called it, the call in the second switch is
            // skipped. rozpadStavuSkladu and doplnitPocetMJ hold its out results for the steps
            // after it.
            bool done = false;
            decimal? doplnitPocetMJ = null;
            Rozpad rozpadStavuSkladu = default(Rozpad);
            string funkceRef = SqlSelect.GetReference(e.FunkceWms);
            switch (funkceRef)
            {
                case "rp_prijem_vedlejsich_produktu":
                    // Package uniqueness is enforced here but stock state is not checked. The
                    // default location is looked up separately, and only a positive number
                    // overwrites umisteni1 and its reference.
                    if (!done) done = _NaplnDimenze(e, true, false, out rozpadStavuSkladu, out doplnitPocetMJ);
                    var implUmisteni = WmsGlobals.GetImplicitniUmisteniZbozi(e.Sklad, e.Zbozi);
                    if (implUmisteni > 0)
                    {
                        e.ZboziInfo["umisteni1"] = implUmisteni;
                        e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(implUmisteni);
                    }
                    
                    break;
                case "rp_meziskladovy_prijem":
                    // The same fill as the receipt above is followed by deriving the quantity
                    // still missing from the source document (Podklad).
                    if (!done) done = _NaplnDimenze(e, true, false, out rozpadStavuSkladu, out doplnitPocetMJ);
                    // dopočítání počtu v případě načtení dodacího listu
                    var skPolozky = "select sum(p.pocet) from lcs.sk_polozka p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                    // When a package is known, both sums are narrowed to it, so the difference
                    // applies to that package alone.
                    if (rozpadStavuSkladu.UzId1.HasValue) skPolozky = skPolozky + " and p.uz_id1 = " + Format.ToSql(rozpadStavuSkladu.UzId1.Value);
                    var wmsPolozky = "select sum(p.pocet) from lcs.wms_polozka_22 p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.wms_doklad = " + Format.ToSql(e.DokladWms);
                    if (rozpadStavuSkladu.UzId1.HasValue) wmsPolozky = wmsPolozky + " and p.uz_id1 = " + Format.ToSql(rozpadStavuSkladu.UzId1.Value);
                    decimal skPocet = SqlSelect.GetDecimal(skPolozky, 0);
                    decimal wmsPocet = SqlSelect.GetDecimal(wmsPolozky, 0);
                    // Both sums default to 0 when the query returns nothing, and the third
                    // argument 1 is the default divisor. Example: 120 on the source document, 40
                    // already on this WMS document and prepocet_mj 10 give (120 - 40) / 10 = 8.
                    decimal pocetJednotka = (skPocet - wmsPocet) / Datastore.GetItemDecimal(e.ZboziInfo, "prepocet_mj", 1);
                    // Only a positive remainder is offered, so a fully or over-loaded document
                    // leaves the fields as they were. pocet_jednotka itself is filled only for
                    // goods with sledovat_uz_id1 "A".
                    if (pocetJednotka > 0)
                    {
                        e.ZboziInfo["pocet_jednotka_def"] = pocetJednotka;
                        if (e.ZboziInfo["sledovat_uz_id1"].ToString() == "A") e.ZboziInfo["pocet_jednotka"] = pocetJednotka;
                    }
                    break;
                case "rp_zaskladneni_mat":
                case "rp_zaskladneni_hv":
                case "rp_preskladneni":
                    // Stocking and restocking check package uniqueness and also require the
                    // package to be in stock on the current warehouse.
                    if (!done) done = _NaplnDimenze(e, true, true, out rozpadStavuSkladu, out doplnitPocetMJ);
                    //Dolož pozici
                    if (rozpadStavuSkladu.Umisteni.HasValue)
                    {
                        // The package's stock location becomes umisteni1. When a place was scanned
                        // (Misto > 0) and differs from that location, a warning is reported.
                        e.ZboziInfo["umisteni1"] = rozpadStavuSkladu.Umisteni.Value;
                        e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(rozpadStavuSkladu.Umisteni.Value);
                        if (e.Misto > 0 && e.Misto != rozpadStavuSkladu.Umisteni.Value) { Message.Warning("Balení se nenachází na příjmové pozici."); }
                    }

                    // doplnitPocetMJ is the stock of the single matching breakdown row, or else
                    // the package's own quantity. Example: 50 with prepocet_mj 5 gives 10, written
                    // to pocet_jednotka for tracked packages and to the default field otherwise.
                    if (doplnitPocetMJ.HasValue)
                    {
                        decimal pocet = doplnitPocetMJ.Value / Datastore.GetItemDecimal(e.ZboziInfo, "prepocet_mj", 1);
                        if (e.ZboziInfo["sledovat_uz_id1"].ToString() == "A") e.ZboziInfo["pocet_jednotka"] = pocet;
                        else e.ZboziInfo["pocet_jednotka_def"] = pocet;
                    }

                    // For tracked packages, the attribute stav_uvolneni of the package record
                    // (class 22351) is read. Its display value is then appended on a new line to
                    // zdroj_nazev, and a null name becomes an empty string first.
                    if (e.ZboziInfo["sledovat_uz_id1"].ToString() == "A" && rozpadStavuSkladu.UzId1 > 0)
                    {
                        string stavUvolneni = SqlSelect.GetAttributeString(22351, rozpadStavuSkladu.UzId1.Value, "stav_uvolneni", AttributeTypes.AtUT, "");
                        e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"]?.ToString() + "\r\n" + Srv.Globals.GetValuaceAtributu(22351, 22300, "lcs.uda_wms_zasilka_22.stav_uvolneni", stavUvolneni);
                    }
                    break;
                case "rp_vychystani":
                case "rp_vychystani_scrapu":
                case "rp_vychystani_expedice":
                case "rp_meziskladovy_prevod":
                    // For rp_vychystani_expedice, a source of any class other than 22351 is
                    // reported as an error before the fill.
                    if (funkceRef == "rp_vychystani_expedice" && e.TridaZdroj != 22351) Message.Error("Zboží je nutné načíst skrze balení.");
                    if (!done) done = _NaplnDimenze(e, true, true, out rozpadStavuSkladu, out doplnitPocetMJ);
                    if (rozpadStavuSkladu.Umisteni.HasValue)
                    {
                        e.ZboziInfo["umisteni1"] = rozpadStavuSkladu.Umisteni.Value;
                        e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(rozpadStavuSkladu.Umisteni.Value);
                    }
                    // Tracked packages take the package quantity. Otherwise, when a source
                    // document is present, the remainder is computed as in rp_meziskladovy_prijem
                    // but without narrowing to a package.
                    if (doplnitPocetMJ.HasValue && e.ZboziInfo["sledovat_uz_id1"].ToString() == "A")
                    {
                        decimal pocet = doplnitPocetMJ.Value / Datastore.GetItemDecimal(e.ZboziInfo, "prepocet_mj", 1);
                        e.ZboziInfo["pocet_jednotka"] = pocet;
                    }
                    else if (e.Podklad > 0)
                    {
                        //dolož požadovanou hodnotu v celotovarním bloku, která se počítá se podkladu
                        var doplneni = "select sum(p.pocet) from lcs.sk_polozka p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                        // skPocet and wmsPocet are the variables declared in the
                        // rp_meziskladovy_prijem case; the whole switch is one scope, so they are
                        // reused here.
                        skPocet = SqlSelect.GetDecimal(doplneni, 0);
                        doplneni = "select sum(p.pocet) from lcs.wms_polozka_22 p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.wms_doklad = " + Format.ToSql(e.DokladWms);
                        wmsPocet = SqlSelect.GetDecimal(doplneni, 0);
                        decimal pocet = skPocet - wmsPocet;
                        // The check on the remainder comes before the division, e.g. 30 - 30 = 0
                        // writes nothing.
                        if (pocet > 0) e.ZboziInfo["pocet_jednotka_def"] = pocet / Datastore.GetItemDecimal(e.ZboziInfo, "prepocet_mj", 1);
                        
                    }

                    if (e.ZboziInfo["sledovat_uz_id1"].ToString() == "A" && rozpadStavuSkladu.UzId1 > 0)
                    {
                        string stavUvolneni = SqlSelect.GetAttributeString(22351, rozpadStavuSkladu.UzId1.Value, "stav_uvolneni", AttributeTypes.AtUT, "");
                        e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"]?.ToString() + "\r\n" + Srv.Globals.GetValuaceAtributu(22351, 22300, "lcs.uda_wms_zasilka_22.stav_uvolneni", stavUvolneni);
                    }
                    break;
                case "rp_kontrola_pozice":
                    // The fill runs only when no existing WMS item is being edited (PolozkaWms 0),
                    // and without the stock-state check. The quantity goes only to the default
                    // field, and only for tracked packages.
                    if (e.PolozkaWms == 0)
                    {
                        if (!done) done = _NaplnDimenze(e, true, false, out rozpadStavuSkladu, out doplnitPocetMJ);
                        if (doplnitPocetMJ.HasValue && e.ZboziInfo["sledovat_uz_id1"].ToString() == "A")
                        {
                            decimal pocet = doplnitPocetMJ.Value / Datastore.GetItemDecimal(e.ZboziInfo, "prepocet_mj", 1);
                            e.ZboziInfo["pocet_jednotka_def"] = pocet;
                        }
                    }
                    break;
                default: break;
            }

            // Both cases here were already handled by the first switch, which set done to true.
            // This pass therefore reuses the out values from that first call.
            switch (funkceRef)
            {
                case "rp_vychystani":
                case "rp_vychystani_expedice":

                    if (!done) done = _NaplnDimenze(e, true, true, out rozpadStavuSkladu, out doplnitPocetMJ);
                    // The check always runs for rp_vychystani_expedice. For rp_vychystani it runs
                    // only when the attribute kontrola_zbozi_pri_vychystani of e.Sklad, read under
                    // class 151, is "A"; a missing attribute counts as "N".
                    if (funkceRef == "rp_vychystani_expedice" || SqlSelect.GetAttributeString(151, e.Sklad, "kontrola_zbozi_pri_vychystani", AttributeTypes.AtUT, "N") == "A")
                    {
                        // Looks for any item of the source document with these goods, narrowed by
                        // package and batch when known. A result of 0 reports that the scanned
                        // goods are not among the document's items.
                        var sel = "select top 1 cislo_objektu from lcs.sk_polozka p where p.zdroj = " + Format.ToSql(e.Zbozi) + " and p.cislo_subjektu = " + Format.ToSql(e.Podklad);
                        if (rozpadStavuSkladu.UzId1.HasValue) sel = sel + " and p.uz_id1 = " + Format.ToSql(rozpadStavuSkladu.UzId1.Value);
                        if (rozpadStavuSkladu.VyrobniSarzeRel.HasValue) sel = sel + " and p.vyrobni_cislo = " + Format.ToSql(rozpadStavuSkladu.VyrobniSarzeRel.Value);
                        if (SqlSelect.GetInt32(sel, 0) == 0) { Message.Error("Načtená položka se nedohledala mezi položkami výdejky."); }
                    }

                    break;
            }
            
        }

        /// <summary>
        /// Naplní dimenze zboží, sarže a výroba podle passeru na základě vstupních parametrů
        /// </summary>
        private bool _NaplnDimenze(GetZboziInfoCwl.GetZboziInfoArgs e, bool unikatniBaleni, bool kontrolaStavuBaleni, out Rozpad rozpadStavuSkladu, out decimal? pocet)
        {
            //sledují se objekty?
            bool uzl = e.ZboziInfo["sledovat_uz_id1"].ToString() == "A";
            //sleduje se sarže / šarže?
            bool sarze = e.ZboziInfo["sledovat_sarze"].ToString() == "A";

            // uzId1 or idSarze comes from the scanned source depending on its class. pocetMJ is
            // the package's own quantity, and pocetStav is the stock of a single matching
            // breakdown row.
            int? uzId1 = null;
            int? idSarze = null;
            decimal? pocetMJ = null;
            decimal? pocetStav = null;
            // rozpad starts with the requested goods and warehouse; the steps below add package,
            // batch and location.
            Rozpad rozpad = new Rozpad(e.Zbozi, e.Sklad);
            // A source of class 22351 supplies the package number, its pocet_jednotka and its
            // sarze attribute. Class 161 supplies the batch number directly, and any other class
            // supplies neither.
            if (e.TridaZdroj == 22351)
            {
                uzId1 = e.Zdroj;
                pocetMJ = SqlSelect.GetAttributeDecimal(22351, e.Zdroj, "pocet_jednotka");
                rozpad.VyrobniSarzeRel = SqlSelect.GetAttribute<int?>(22351, e.Zdroj, "sarze");
            }
            else if (e.TridaZdroj == 161) idSarze = e.Zdroj;

            Datastore ds;
            // Only breakdown rows with positive stock are read; the branches below append their
            // conditions.
            string select = "select cislo_nonsubjektu, sklad, zdroj, umisteni, sarze, pocet_stav from lcs.stav_sk_rozpad where pocet_stav > 0";
            if (uzl)
            {
                // Goods with tracked packages must be scanned as a package; without a package
                // number an error names the goods reference and name.
                if (!uzId1.HasValue) Message.Error("Zboží %0 (%1) je nutné načíst skrze balení.", SqlSelect.GetReference(e.Zbozi), SqlSelect.GetName(e.Zbozi));
                rozpad.UzId1 = uzId1;
                if (unikatniBaleni)
                {
                    // Any other item of this WMS document with the same package counts as a
                    // duplicate. The item being edited (PolozkaWms > 0) is excluded, so saving it
                    // again does not report itself.
                    var wmsSel = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(e.DokladWms) + " and uz_id1=" + Format.ToSql(e.Zdroj);
                    if (e.PolozkaWms > 0) wmsSel = wmsSel + " and cislo_nonsubjektu <> " + Format.ToSql(e.PolozkaWms);
                    if (SqlSelect.GetInt32(wmsSel, 0) > 0) { Message.Error("Zadané balení již bylo jednou načteno."); }
                }
                select = select + " and uz_id1 = " + Format.ToSql(e.Zdroj);
                ds = SqlSelect.RetrieveDatastore(select);
                // Only exactly one stock row fills warehouse, location, batch and stock quantity.
                // With zero or several rows, rozpad keeps the requested warehouse and nothing else
                // is set.
                if (ds.RowCount() == 1)
                {
                    rozpad.Sklad = ds.GetItemInt32(0, "sklad");
                    rozpad.Umisteni = ds.GetItem<int?>(0, "umisteni");
                    rozpad.VyrobniSarzeRel = ds.GetItem<int?>(0, "sarze");
                    pocetStav = ds.GetItemDecimal(0, "pocet_stav");
                }

                // When the check is on, zero rows, more than one row, or a stock row on a
                // different warehouse are each reported. With zero rows Sklad is still the
                // requested one, so only the first message applies.
                if (kontrolaStavuBaleni)
                {
                    if (ds.RowCount() == 0) Message.Error("Zadané balení není stavem.");
                    if (ds.RowCount() > 1) Message.Error("Zadané balení je stavem na více (%0) rozpadech.", ds.RowCount());
                    if (rozpad.Sklad != e.Sklad) Message.Error("Zadané balení se nachází na jiném (%0) než je aktuální (%1) sklad.", SqlSelect.GetReference(rozpad.Sklad), SqlSelect.GetReference(e.Sklad));
                }
            }
            else
            {
                // Batch-tracked goods filter by batch. A scanned batch (class 161) takes
                // precedence, then the package's batch attribute; having neither reports an error.
                // Goods without batch tracking filter by goods number instead.
                if (sarze)
                {
                    if (!idSarze.HasValue)
                    {
                        if (rozpad.VyrobniSarzeRel.HasValue) idSarze = rozpad.VyrobniSarzeRel.Value;
                        else Message.Error("Zboží %0 (%1) je nutné načíst skrze interní číslo šarže.", SqlSelect.GetReference(e.Zbozi), SqlSelect.GetName(e.Zbozi));
                    }
                    else rozpad.VyrobniSarzeRel = idSarze;
                    select = select + " and sarze = " + Format.ToSql(idSarze) + " ";
                }
                else
                {
                    select = select + " and zdroj = " + Format.ToSql(e.Zbozi);
                }

                // The query is always limited to the requested warehouse, and also to the scanned
                // place when it is positive.
                select = select + " and sklad = " + Format.ToSql(e.Sklad);
                if (e.Misto > 0) select = select + " and umisteni = " + Format.ToSql(e.Misto);
                ds = SqlSelect.RetrieveDatastore(select);
                    // A single row gives both location and stock quantity.
                    if (ds.RowCount() == 1)
                    {
                        rozpad.Umisteni = ds.GetItem<int?>(0, "umisteni");
                        pocetStav = ds.GetItemDecimal(0, "pocet_stav");
                    }
                    else if (ds.RowCount() > 1)
                    {
                        // With several rows, the location is kept only when all rows share it; for
                        // example, two batches on one place set it, while rows on two places leave
                        // it empty. No stock quantity is set in this case.
                        if (ds.DefaultView.ToTable(true, "umisteni").Rows.Count == 1) rozpad.Umisteni = ds.GetItem<int?>(0, "umisteni");
                    }
     
            }

            // The package and batch found are written back to the goods record together with their
            // references.
            if (rozpad.UzId1.HasValue)
            {
                e.ZboziInfo["uz_id1"] = rozpad.UzId1.Value;
                e.ZboziInfo["uz_id1_refer"] = SqlSelect.GetReference(rozpad.UzId1.Value);
            }

            if (rozpad.VyrobniSarzeRel.HasValue)
            {
                e.ZboziInfo["sarze"] = rozpad.VyrobniSarzeRel.Value;
                e.ZboziInfo["sarze_refer"] = SqlSelect.GetReference(rozpad.VyrobniSarzeRel.Value);
            }

            rozpadStavuSkladu = rozpad;
            // Stock quantity takes precedence over the package quantity; the result is null when
            // neither was found.
            pocet = pocetStav ?? pocetMJ;
            return true;
        }
    }

    /// <summary>
    /// Funkční rozšíření pro <see cref="FunkceParsovaniCarovehoKodu"/>.
    /// </summary>
    public class ParsovaniCarovehoKoduFuncExt : IFunctionExtender
    {
        /// <summary>
        /// Same weak holding of the host as in the goods extension above.
        /// </summary>
        private WeakReference __Cwl = null;

        /// <summary>
        /// Reference na Cwl funkční rozšíření pro <see cref="FunkceParsovaniCarovehoKodu"/> vlastněné funkcí.
        /// </summary>
        ParsovaniCarovehoKoduCwl _Cwl { get { return (__Cwl == null || !__Cwl.IsAlive) ? null : __Cwl.Target as ParsovaniCarovehoKoduCwl; } }

        /// <summary>
        /// Registrace funkčního rozšíření.
        /// </summary>
        /// <param name="sender">Cwl, která je volaná.</param>
        /// <param name="e">Parametry tázání.</param>
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The wrapper is set first because the subscription goes through _Cwl.
            __Cwl = new WeakReference(sender);
            _Cwl.BeforeBarCodeParseEvent += _Cwl_BeforeBarCodeParseEvent;
        }

        /// <summary>
        /// Předparsuje si čárový kód a dle vyhodnocení dosadí data na místo NchCode nebo ukončí zpracování další části. 
        /// </summary>
        /// <param name="sender">Cwl, která je volaná.</param>
        /// <param name="e">Parametry tázání.</param>
        private void _Cwl_BeforeBarCodeParseEvent(object sender, ParsovaniCarovehoKoduCwl.BeforeBarCodeParseArgs e)
        {
            // A tab character separates the parts of a multi-part code.
            char odelovac = '\u0009';
            string codeToParse = e.BarCode;
            // ContinueParse is cleared at the start whatever the code turns out to be; results are
            // returned only through BarCodeParts.
            e.ContinueParse = false;
            string prefix = "";
            string hodnota = "";
            // Multi-part code: each part's first character is the prefix and the rest is the
            // value. Example: "B123<tab>P456" sets Batch and BatchRel to "123" and Product to
            // "456". Parts of one character or less, and unknown prefixes, are skipped, and SSCC
            // and CodePart are not set in this branch.
            if (codeToParse.Contains(odelovac))
            {
                var codeparts = codeToParse.Split(odelovac);
                foreach (var part in codeparts)
                {
                    if (part.Length > 1)
                    {
                        prefix = part.Substring(0, 1);
                        hodnota = part.Substring(1);
                        switch (prefix)
                        {
                            case "B":
                                e.BarCodeParts[SwiftDimension.Batch] = hodnota;
                                e.BarCodeParts[SwiftDimension.BatchRel] = hodnota;
                                break;
                            case "P":
                                e.BarCodeParts[SwiftDimension.Product] = hodnota;
                                break;
                            case "S":
                                e.BarCodeParts[SwiftDimension.ProductionNumber] = hodnota;
                                break;
                            default:
                                break;
                        }
                    }
                }
                }
                else
                {
                // Single code: the first character selects the dimensions. Every known prefix sets
                // SSCC and the requested e.CodePart to the value; for example, "S789" also sets
                // ProductionNumber to "789".
                prefix = codeToParse.Substring(0, 1);
                hodnota = codeToParse.Substring(1);
                    
                switch (prefix)
                {
                    case "B":
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        e.BarCodeParts[SwiftDimension.Batch] = hodnota;
                        e.BarCodeParts[SwiftDimension.BatchRel] = hodnota;
                        break;
                    case "P":
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        e.BarCodeParts[SwiftDimension.Product] = hodnota;
                        break;
                    case "S":
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        e.BarCodeParts[SwiftDimension.ProductionNumber] = hodnota;
                        break;
                    case "U":
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        break;
                    case "K":
                        // Only a "K" code of exactly 11 characters loses the last character of its
                        // value: "K1234567890" yields "123456789". Codes of other lengths keep the
                        // whole value.
                        if (codeToParse.Length == 11) { hodnota = hodnota.Substring(0, hodnota.Length - 1); }
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        e.BarCodeParts[SwiftDimension.Batch] = hodnota;
                        e.BarCodeParts[SwiftDimension.BatchRel] = hodnota;
                        break;
                    case "C":
                        e.BarCodeParts[SwiftDimension.SSCC] = hodnota;
                        e.BarCodeParts[e.CodePart] = hodnota;
                        break;
                    default:
                        break;
                }
            }

            // An ExecutivePart that is missing or blank is taken from Batch, otherwise from
            // ProductionNumber. When both are blank it stays as it was.
            if (!e.BarCodeParts.ContainsKey(SwiftDimension.ExecutivePart) || string.IsNullOrWhiteSpace(e.BarCodeParts[SwiftDimension.ExecutivePart]))
            {
                if (e.BarCodeParts.ContainsKey(SwiftDimension.Batch) && !string.IsNullOrWhiteSpace(e.BarCodeParts[SwiftDimension.Batch])) e.BarCodeParts[SwiftDimension.ExecutivePart] = e.BarCodeParts[SwiftDimension.Batch];
                else if (e.BarCodeParts.ContainsKey(SwiftDimension.ProductionNumber) && !string.IsNullOrWhiteSpace(e.BarCodeParts[SwiftDimension.ProductionNumber])) e.BarCodeParts[SwiftDimension.ExecutivePart] = e.BarCodeParts[SwiftDimension.ProductionNumber];
            }
        }
    }

    /// <summary>
    /// Ověření integrity vystavené návazné převodky na výdejku.
    /// </summary>
    class RealizaceDokladuWmsFuncExt : IFunctionExtender
    {
        /// <summary>
        /// Same weak holding of the host as in the extensions above.
        /// </summary>
        private WeakReference __Cwl = null;

        /// <summary>
        /// Reference na Cwl funkční rozšíření pro <see cref="FunkceRealizaceDokladuWms"/> vlastněné funkcí.
        /// </summary>
        RealizaceDokladuCwl _Cwl { get { return (__Cwl == null || !__Cwl.IsAlive) ? null : __Cwl.Target as RealizaceDokladuCwl; } }

        /// <summary>
        /// Registrace funkčního rozšíření.
        /// </summary>
        /// <param name="sender">Cwl, která je volaná.</param>
        /// <param name="e">Parametry tázání.</param>
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // Three host events are subscribed; each handler reads the function number from the
            // WMS document's master row.
            __Cwl = new WeakReference(sender);
            _Cwl.UpdateBeforeDocumentEvent += _Cwl_UpdateBeforeDocumentEvent;
            _Cwl.CheckBeforeRunEvent += _Cwl_CheckBeforeRunEvent;
            _Cwl.UpdateAfterDocumentEvent += _Cwl_UpdateAfterDocumentEvent;
        }

        /// <summary>
        /// Reakce na provedení dokladu WMS.
        /// </summary>
        private void _Cwl_UpdateAfterDocumentEvent(object sender, RealizaceDokladuCwl.UpdateAfterDocumentEventArgs e)
        {
            // The function number comes from the first master row, with 0 as the default. Its
            // reference string selects which source documents get a follow-up document.
            int wmsFce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce", 0);
            WMSFunkce funkce = (WMSFunkce) WMS.Stores.WmsFunkce.GetInfo(wmsFce).BaseFce;
            string logPars = SqlSelect.GetReference(wmsFce);
            switch (logPars)
            {
                case "rp_expedice":
                    // For rp_expedice, the document numbers come from the host's UserData under
                    // "realizovane_vydejky"; when the key is absent, nothing is issued.
                    if (!_Cwl.UserData.ContainsKey("realizovane_vydejky")) return;
                    Int32Array vydejky = _Cwl.UserData.GetValue<Int32Array>("realizovane_vydejky", null);
                    foreach (int vydejka in vydejky) _VystavPrevodku(vydejka);
                    return;
                case "rp_vychystani":
                case "rp_vychystani_expedice":
                // The picking functions issue the follow-up for their own source document, taken
                // from the master's podklad.
                case "rp_vychystani_scrapu": int cisloSk = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0); _VystavPrevodku(cisloSk); return;
                default: return;
            }
        }
        private void _VystavPrevodku(int vydejka)
        {
            // The follow-up is issued only for a header with stav '1' and a positive sklad2; a
            // missing header gives 0 and is skipped.
            var sel = "select h.sklad2 \r\nfrom lcs.sk_hlavicka h\r\nwhere stav = '1'\r\nand h.cislo_subjektu = " + Format.ToSql(vydejka);
            if (SqlSelect.GetInt32(sel, 0) > 0)
            {
                Int32Array polozky;
                // All items of the document are collected; a document without items runs no
                // action.
                SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(vydejka), out polozky);
                if (polozky.Count > 0)
                {
                    // The action vystav_navaznou_prj of class 211 runs in the document's own
                    // folder with the collected items. using disposes it after Run, even when Run
                    // throws.
                    using (INrsCowley cwl = Noris.Srv.NrsCowley.GetCowley(211, "vystav_navaznou_prj", SqlSelect.GetFolderNumber(vydejka)))
                    {
                        cwl.Initialize(polozky, this);
                        cwl.ParamsOK = true;
                        cwl.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Reakce na spuštěním Cwl na provedení dokladu WMS.
        /// </summary>
        private void _Cwl_CheckBeforeRunEvent(object sender, RealizaceDokladuCwl.CheckBeforeRunEventArgs e)
        {

            int wmsFce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce", 0);
            WMSFunkce funkce = (WMSFunkce) WMS.Stores.WmsFunkce.GetInfo(wmsFce).BaseFce;
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);
           
            string logPars = SqlSelect.GetReference(wmsFce);
        }
        /// <summary>
        /// Reakce na provedení dokladu WMS.
        /// </summary>
        private void _Cwl_UpdateBeforeDocumentEvent(object sender, RealizaceDokladuCwl.UpdateBeforeDocumentEventArgs e)
        {
            // The source document is closed only when the count below is zero, and only for the
            // two picking functions.
            int wmsFce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce", 0);
            WMSFunkce funkce = (WMSFunkce) WMS.Stores.WmsFunkce.GetInfo(wmsFce).BaseFce;
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);
            string logPars = SqlSelect.GetReference(wmsFce);
            switch (logPars)
            {
                case "rp_vychystani":
                case "rp_vychystani_expedice":
                    //je natučítáno zboží do vydejek
                    string sel = @"SELECT count(p.cislo_objektu)
FROM lcs.wms_doklad_22 d
JOIN lcs.sk_polozka p ON p.cislo_subjektu=d.podklad
JOIN lcs.kmenova_karta_skladu k ON k.cislo_subjektu=p.zdroj and k.typ_kmen_karta not in ('U','S')
LEFT OUTER JOIN LCS.objektsubjekt os ON os.cislo_vztahu = 23578 and os.cislo_objektu = p.cislo_objektu and os.cislo_dokladu = p.cislo_subjektu
WHERE d.cislo_nonsubjektu = " + Format.ToSql(e.WmsDoklad.RecordNumber) + @"
AND os.cislo_subjektu is null
";
                    // Zero means every item of the source document whose stock card type is
                    // neither U nor S has a record in relation 23578.
                    if (SqlSelect.GetInt32(sel, 0) == 0)
                    {
                        // The source document is loaded as a class 211 record and its user state
                        // is set to "40".
                        using (INrsInstance naklad = Noris.Srv.NrsInstance.GetInstance(211))
                        {
                            naklad.Retrieve(podklad);
                            naklad.DataContainer.SetItem(naklad.Master, 0, "uzivatelsky_stav", "40");
                            // Rows are deleted from the end so that each deletion does not shift
                            // the rows still to be visited. Example: with rows 0–3 and zero
                            // quantities on rows 1 and 3, row 3 is removed first and row 1 keeps
                            // its index.
                            for (int i = naklad.Entries.RowCount()-1;i >= 0 ;i--)
                            {
                                if (naklad.Entries.GetItemDecimal(i, "pocet", 0) <= 0) naklad.DeleteEntry(i);
                            }
                            // The document is saved before realization, so realization runs on the
                            // cleaned document.
                            naklad.Update();
                            // Only rp_vychystani realizes the document, and only when its stav is
                            // not "1".
                            if (logPars == "rp_vychystani" && naklad.Master.GetItemString(0, "stav", "") != "1")
                            {
                                using (INrsCowley cwl = Noris.Srv.NrsCowley.GetCowley(211, "realizuj", naklad.FolderNumber))
                                {
                                    // The WMS flag is put into UserData before Initialize; the
                                    // record number and this host are passed as its inputs.
                                    cwl.UserData.Add("WMS", true);
                                    cwl.Initialize(naklad.RecordNumber, _Cwl);
                                    cwl.ParamsOK = true;
                                    cwl.Run();
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
