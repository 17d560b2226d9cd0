/*
 * Adjusts a shared data-collection workflow inherited from FSber for receiving goods, mostly by
 * reading configuration parameters through GetParametr (usually defaulting to "N") and the item
 * attributes on the tab's ZIA. TabSber_SetRichBoxEvent decides which input boxes are mandatory,
 * pinnable, confirmed or locked, and RichBoxValidate adds a quantity check against stock read from
 * a datastore. The source-document class number comes from the "podklad" parameter on every
 * access, and it drives document selection, warehouse selection and the automatic loading of the
 * next item after a tab reset. Row selection in the "browse_rozdil" browse loads the chosen item
 * into the collection tab.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Noris.Srv;

using Noris;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    /// <summary>
    /// Prijem externi
    /// </summary>
    public class F22001 : FSber
    {
        public F22001(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, Object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
        {
            // The out flag is false on every path; only the return value varies with the
            // parameter.
            pouzeStavem = false;
            // Batches are looked up unless serial numbers are generated; an unset generovat_vc
            // counts as "N", as in the other reads of it.
            return GetParametr("generovat_vc", "N") != "A";
        }

        #region Validace

        /// <summary>
        /// Validace Swift.RichBoxu
        /// </summary>
        /// <param name="rb">Automaticky validovany RichBox</param>
        /// <param name="tabPage">Zakladaci stranka s vypise, ktera byla zahajena</param>
        /// <param name="dataRow">Vybrany radek</param>
        /// <returns>Pokud je validace BEZchybne vrati TRUE, pokud je validace spatne a mely by probihat finni zpracovatelska pravidla vrati FALSE (validace FAIL). Muze validaci ignorovat</returns>
        protected override bool RichBoxValidate(Swift.RichBox rb, FormTabPage tabPage, DataRow dataRow)
        {
            // The base result is returned unchanged, so the extra check below only reports through
            // Message.Error and never changes the returned value.
            bool result = base.RichBoxValidate(rb, tabPage, dataRow);
            switch (rb.Key)
            {
                case SwiftDimension.MnozstviMj:
                    // The check runs only when kontrola_mnozstvi is "K" and the item's
                    // serial-number tracking is not "N".
                    if (GetParametr("kontrola_mnozstvi", "N") == "K"
                        && tabPage.ZIA.SledovatVyrobniCislo != "N")
                    {
                        // The typed quantity is converted with the item's unit ratio PrepocetMj,
                        // e.g. text "4" with ratio 0.5 gives 2, which is then compared with the
                        // stock.
                        Decimal pol = LCS.Services.ConvertToDecimal(rb.Text) * tabPage.ZIA.PrepocetMj;
                        // Rounding to six decimals removes conversion noise, so 1.0000000001
                        // becomes 1 and is not checked.
                        pol = Decimal.Round(pol, 6);
                        // Only quantities above one unit are compared with the stock figure.
                        if (pol > Decimal.One)
                        {
                            //najdi mnozstvi sarze
                            KeyValueList pars = FuserData();
                            pars.Reset("podklad", Podklad);
                            pars.Reset("wms_polozka", tabPage.PolozkaWms);
                            pars.Reset("zdroj", tabPage.ZIA.CisloSubjektu);
                            KeyValueList res;
                            // The query gets the document, the WMS item and the source subject,
                            // and it must return exactly one row; zero or several rows report an
                            // error that names the document.
                            Datastore dts = GetDataCwl.GetDatastore(Caller.Cowley, "get_mnozstvi_zbozi", pars, null, null, out res);
                            if (dts.RowCount() != 1)
                                Message.Error("GatWMS023015", SqlSelect.GetReference(Podklad));
                            else
                            {
                                // Row 0, column 0 holds the stock quantity; e.g. a converted
                                // quantity of 5 against stock of 3 raises GatWMS022808.
                                Decimal sarz = dts.GetItemDecimal(0, 0, Decimal.Zero);
                                if (pol > sarz)
                                    Message.Error("GatWMS022808");
                            }
                        }
                    }
                    break;
            }
            return result;
        }

        #endregion Validace

        #region Ovladaci prvky

        /// <summary>
        /// Nastavi udalosti Swift.RichBoxu zalozky Sber dat
        /// </summary>
        /// <param name="sender">zakladaci stranka s vypisem, ktera byla zahajena</param>
        /// <param name="rb">Swift.RichBox pro ktery probiha nastaveni</param>
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, Swift.RichBox rb)
        {
            //prescrtneme defaultni nastaveni
            BaseDefaults(sender.ZIA, rb);
            string evCislo;
            // Read once here; the Umisteni1 case reads the same parameter again.
            string pk = GetParametr("pouze_kontrola", "N");
            switch (rb.Key)
            {
                case SwiftDimension.Mnozstvi:
                    rb.PinAble = true;
                    if (pk == "Z") //u prijmu se pouzije pouze pro zjevne chyby (pokazeny kartony)
                    {
                        rb.HasText = true; //je to povinne
                    }
                    break;
                // The four rules run in order and each later one overrides the earlier ones:
                // tracking sets the box mandatory, generated numbers clear it when the supplier
                // gives none, the global flag sets it again, and control-only mode without serial
                // checking clears it last, so that mode wins even over the global flag.
                case SwiftDimension.VyrobniCislo:
                    evCislo = GetParametr("evidovat_vc", "N");
                    if (evCislo == "A" && sender.ZIA.SledovatVyrobniCislo == "V")
                        rb.HasText = true; //je to povinne
                    if (GetParametr("generovat_vc", "N") == "A" && sender.ZIA.VyrobniCisloDodavatel == "N")
                        rb.HasText = false;
                    if (sender.ZIA.PovinneVyrobniCislo == "A") //lze si to vynutit globalni volbou
                        rb.HasText = true; //je to povinne
                    if (pk == "A" && GetParametr("kontrola_vc", "N") == "N")
                        rb.HasText = false;
                    break;
                // Same order as for serial numbers but with no control-only rule, so the global
                // flag PovinneVyrobniSarze always has the final word here.
                case SwiftDimension.Sarze:
                    rb.PinAble = true;
                    evCislo = GetParametr("evidovat_vc", "N");
                    if (evCislo == "A" && sender.ZIA.SledovatVyrobniSarzi == "V")
                        rb.HasText = true; //je to povinne
                    if (GetParametr("generovat_vc", "N") == "A" && sender.ZIA.SarzeDodavatel == "N")
                        rb.HasText = false;
                    if (sender.ZIA.PovinneVyrobniSarze == "A") //lze si to vynutit globalni volbou
                        rb.HasText = true; //je to povinne
                    break;
                case SwiftDimension.Expirace:
                    if (GetParametr("generovat_vc", "N") == "A" && sender.ZIA.SledovatVyrobniSarzi == "A" && sender.ZIA.SarzeSledovatExpiraci == "A")
                            rb.HasText = true; //je to povinne
                    break;
                case SwiftDimension.DatumVyroby:
                    if (GetParametr("generovat_vc", "N") == "A" && TabSber.ZIA.SledovatVyrobniSarzi == "A" && TabSber.ZIA.SarzeSledovatDatumVyroby == "A")
                        rb.HasText = true; //je to povinne
                    break;
                // A preset work centre fills and locks the box; without one the box is mandatory
                // only when EvidovatUtvar is "P". The next two cases follow the same pattern.
                case SwiftDimension.Rozpracovanost:
                    if (Utvar > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = Utvar;
                        rb.Text = SqlSelect.GetReference(Utvar);
                    }
                    else
                        if (EvidovatUtvar == "P")
                            rb.HasText = true;
                    break;
                case SwiftDimension.NakladovyOkruh:
                    if (NakladovyOkruh > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = NakladovyOkruh;
                        rb.Text = SqlSelect.GetReference(NakladovyOkruh);
                    }
                    else
                        if (EvidovatNakladovyOkruh == "P")
                            rb.HasText = true;
                    break;
                // Without a preset order the fallback chain is: EvidovatZakazku "P", then the
                // item's mandatory-order flag, then an order already on the item, which makes the
                // box mandatory and locked but leaves its text to other code.
                case SwiftDimension.Zakazka:
                    if (Zakazka > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = Zakazka;
                        rb.Text = SqlSelect.GetReference(Zakazka);
                    }
                    else
                        if (EvidovatZakazku == "P")
                            rb.HasText = true;
                        else
                            if (sender.ZIA.PovinnaZakazka == "A")
                                rb.HasText = true;
                            else
                                if (sender.ZIA.Zakazka > 0)
                                {
                                    rb.HasText = true;
                                    rb.ReadOnly = true;
                                }
                    break;
                // A preset source subject locks the goods box to it; whether the box is mandatory
                // is not changed here.
                case SwiftDimension.Zbozi:
                    rb.PinAble = true;
                    if (Zdroj > 0)
                    {
                        rb.ReadOnly = true;
                        rb.Text = SqlSelect.GetReference(Zdroj);
                        rb.Subject = Zdroj;
                    }
                    break;
                case SwiftDimension.Umisteni1:
                    rb.PinAble = true;
                    // The location is mandatory when goods are not entered first or when a
                    // location is preset.
                    if (GetParametr("zbozi_jako_prvni", "A") != "A" || Umisteni1 > 0)
                        rb.HasText = true;
                    // Control-only mode clears the requirement and also skips the locking branches
                    // below.
                    if (GetParametr("pouze_kontrola", "N") == "A") //ma se znovu projit pouze jiz jednou sesbirane zbozi
                        rb.HasText = false;
                    else if (Umisteni1 > 0)
                    {
                        rb.ReadOnly = true;
                        rb.Text = SqlSelect.GetReference(Umisteni1);
                        rb.Subject = Umisteni1;
                    }
                    else if (sender.ZIA.Umisteni1Def > 0) //tedy nelze menit
                    {
                        // With a default location, "A" makes the box confirmed everywhere, while
                        // "P" locks it only when the current location equals the default one.
                        string jb = GetParametr("kontrola_pozice", "N");
                        if (jb == "A") //vsude se ma wmsko vnucat skladova pozice
                            rb.Confirmed = true;
                        else if (jb == "P" && sender.ZIA.Umisteni1 == sender.ZIA.Umisteni1Def)
                            rb.ReadOnly = true;
                    }
                    break;
                case SwiftDimension.MJSpecial:
                    if (sender.ZIA.MjSpecial > 0)
                        rb.ReadOnly = true;
                    break;
            }
        }

        #endregion Ovladaci prvky

        #region Udalosti

        /// <summary>
        /// Only the "browse_rozdil" browse is handled here; every other control goes to the base
        /// handler.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic, Datastore inputParams
            , ref SwiftKeyValueList outputParams, ref Swift.SwiftForm newForm)
        {
            bool pocFce = false;
            string res;
            switch (objectId)
            {
                case "browse_rozdil":
                    WmsBrowse wmsBrowse = (WmsBrowse)dic[objectId];
                    // The browse processes the event itself and returns a string; on row selection
                    // a non-empty result is parsed as the item number to load.
                    res = wmsBrowse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Mnozstvi, ref pocFce);
                    switch (udalost)
                    {
                        case SwiftEvent.row_selected:
                            if (!String.IsNullOrEmpty(res))
                            {
                                int selectedRow = Convert.ToInt32(res);
                                // The form returned by loading the item becomes the next form
                                // shown.
                                newForm = NactiPolozkuWmSkUlozeni(TabSber, selectedRow, WmsDoklad, CisloFunkceWms);
                            }
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        #endregion Udalosti

        #region Overrides

        protected override int PodkladClassNumber
        {
            get
            {
                // The "podklad" parameter is parsed on every access, with 210 as default; a
                // non-numeric value makes Convert.ToInt32 throw a FormatException.
                return Convert.ToInt32(GetParametr("podklad", 210.ToString()));
            }
        }

        protected override string GetTypPolozky()
        {
            return "I";
        }

        protected override TypMerneJednotky GetTypMerneJednotky()
        {
            // With a source document the unit type of that input document is used, otherwise the
            // unit type of the person.
            return GetParamMj(DokladSPodkladem ? TypMerneJednotky.VstupniPodklad : TypMerneJednotky.JednotkaOsoby);
        }

        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                case WMSFunkce.NastaveniImplicitnihoUmisteni:
                    // For the default-location function the context gets the current location and
                    // goods, subject and text, from the collection tab's boxes.
                    kontext.Reset(KontextKeys.KEY_OS_MISTO2, TabSber.WmsRichBoxy[SwiftDimension.Umisteni1].KontextSubjekt);
                    kontext.Reset(KontextKeys.KEY_OS_MISTO2_REFER, TabSber.WmsRichBoxy[SwiftDimension.Umisteni1].KontextText);
                    kontext.Reset(KontextKeys.KEY_OS_ZBOZI, TabSber.WmsRichBoxy[SwiftDimension.Zbozi].KontextSubjekt);
                    kontext.Reset(KontextKeys.KEY_OS_ZBOZI_REFER, TabSber.WmsRichBoxy[SwiftDimension.Zbozi].KontextText);
                    break;
                default:
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
            }
        }

        protected override SwiftForm RealizeCheck()
        {
            SwiftForm result = null;
            // When the conditions are not all met, a question form with the combined message is
            // returned and RealizeCheckReturn is not called.
            if (!JeVseSplneno())
                result = new Swift.QuestionForm(Sklad, Uzivatel, Message.GetMessage(Message.GetMessage("GatWMS022583") + " " + Message.GetMessage("GatWMS022642", Title)), "RealizeCheck", false);
            if (result == null)
                result = RealizeCheckReturn();
            return result;
        }

        protected override Boolean VybiratZdrojovouPozici(ref string reference)
        {
            // The source position is offered only when prijmova_pozice is "A".
            return GetParametr("prijmova_pozice", "N") == "A";
        }

        protected override Boolean VybiratZdrojovySklad(ref string reference)
        {
            // The source warehouse is chosen only when no source-document class is set and all
            // warehouses are taken.
            return PodkladClassNumber == 0 && BratVsechnySklady;
        }

        //vstupni podklady, zatim jen pro externi i naskladnovani
        protected override Boolean VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
        {
            // Any class number not listed returns false and leaves the ref arguments as they were
            // passed in.
            bool result = false;
            switch (PodkladClassNumber)
            {
                //multiselecta
                case 211:  //prijemka
                case 213:  //faktura prijata
                case 802:  //objednavky prijate
                case 1188: //vydejka do rozpracovanosti
                    // These classes use a multi-panel selection backed by the "vyber_podkladu"
                    // query.
                    multiPanel = true;
                    sqlCode = "vyber_podkladu";
                    result = true;
                    break;
                case 210: //tovarni list u pb prevodu
                case 479: //kontejner
                    // Single selection without a query code; this includes the default class 210.
                    multiPanel = false;
                    result = true;
                    break;
            }
            return result;
        }

        private Boolean _NactiDalsiPolozku()
        {
            bool result = false;
            // Automatic loading applies only to class 1188, only when a difference tab exists and
            // only when the collection tab has no object and no WMS item loaded.
            if (PodkladClassNumber == 1188 && TabRozdil != null && TabSber.CisloObjektu == 0 && TabSber.PolozkaWms == 0)
            {
                // Going back to page 0 and reloading makes the row count reflect the current list
                // rather than a stale page.
                TabRozdil.Browse.Page = 0;
                TabRozdil.Browse.LoadData();
                // Only a list with exactly one row is loaded automatically, using its first column
                // as the item number; a value of zero or less is ignored.
                if (TabRozdil.Browse.DataStore.RowCount() == 1)
                {
                    int pol = TabRozdil.Browse.DataStore.GetItemInt32(0, 0, 0);
                    if (pol > 0)
                    {
                        NactiPolozkuWmSkUlozeni(TabSber, pol, WmsDoklad, CisloFunkceWms);
                        result = true;
                    }
                }
            }
            return result;
        }

        protected override void ResetFormTabPage(FormTabPage tabpage)
        {
            base.ResetFormTabPage(tabpage);
            // Runs after the base reset so the emptiness checks see the tab's state after the
            // reset; the returned flag is not used.
            _NactiDalsiPolozku();
        }

        protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
        {
            // Generated serial numbers skip the stock-state check; otherwise the base decides.
            if (GetParametr("generovat_vc", "N") == "A")
                return KontrolaStavuVC.BezKontroly;

            return base.NewEntryKontrolaStavuVc(tabPage);
        }

        #endregion Overrides
    }
}
