/*
 * Drives a collection document with item type "I" that is preceded by a chain of optional dialogs.
 * Start runs VyberDodavatele, then VyberDoslePosty, then VyberPrijemky. A dialog step is skipped
 * when a document already exists or its folder parameter is not positive. Each comeback stores its
 * result (Organizace, DoslePosty, OrganizaceDoslaPosta, PodkladoveDoklady) before moving on, and a
 * cancel closes the form. During entry, rich boxes are shown or hidden from item flags, and the
 * Registrace1 and Registrace2 dates are derived from each other by the item's durability. A
 * part-number check and manual order pairing may interrupt saving, and labels can be printed after
 * saving or from a selected browse row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Noris.Srv;
using Globals = Noris.LCS.Base.Globals;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Základní funkce modulu příjmu a převodu zboží
    /// </summary>
    [Serializable]
    public class F22106 : FSber
    {
        /// <summary>
        /// Organizace vybrané došlé pošty
        /// </summary>
        protected int OrganizaceDoslaPosta;

        #region Konstruktory
        /// <summary>
        /// Konstruktor pro předávání parametrů formu
        /// </summary>
        public F22106(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
        #endregion // Konstuktory

        #region Hlavní formulář
        /// <summary>
        /// vraci typ polozky
        /// </summary>
        /// <returns></returns>
        protected override string GetTypPolozky()
        {
            // Fixed item type "I" for every item of this form.
            return "I";
        }

        /// <summary>
        /// The document tab and, below, the difference tab are both hidden on this form.
        /// </summary>
        protected override bool ShowTabDoklad()
        {
            return false;
        }

        protected override bool ShowTabRozdil()
        {
            return false;
        }

        protected override TypMerneJednotky GetTypMerneJednotky()
        {
            // Documents with a source use the purchase unit of measure and others use the stock
            // unit; that choice is passed to GetParamMj.
            return GetParamMj(this.DokladSPodkladem ? TypMerneJednotky.Nakup : TypMerneJednotky.Skladova);
        }
        #endregion

        #region Start
        /// <summary>
        /// Kontroluje správce nastavení parametrů a
        /// činnosti potřebné k vytvoření dokladu a to 
        /// zjištění nastavení podrobných param.
        /// </summary>
        protected override SwiftForm Start()
        {
            // Starts the dialog chain; each step calls the next one when it has nothing to show.
            return VyberDodavatele();
        }
        #endregion // Start
        /// <summary>
        /// Opens the supplier selection only for a new document (WmsDoklad &lt;= 0) when
        /// dodavatel_sablona_poradac is positive; otherwise falls through to VyberDoslePosty. The
        /// chosen supplier arrives in ZpracujUdalostComeBack under "VyberDodavatele".
        /// </summary>
        protected SwiftForm VyberDodavatele()
        {
            SwiftForm form = null;
            int panelVyberuDodavatelePoradac = System.Convert.ToInt32(GetParametr("dodavatel_sablona_poradac", "0"));
            if (this.WmsDoklad <= 0 && panelVyberuDodavatelePoradac > 0)
            {
                SelectForm.Config config = new SelectForm.Config("dodavatel", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022738"));
                config.UserData = this.FuserData();
                form = new SelectForm(this.Sklad, this.Uzivatel, "VyberDodavatele", config);
            }
            if (form == null)
                form = VyberDoslePosty();
            return form;
        }

        /// <summary>
        /// Uses the same gating with dosla_posta_sablona_poradac. The dialog takes its template
        /// from dosla_posta_sablona and that folder, and allows several panels, row filtering and
        /// bar-code input.
        /// </summary>
        protected SwiftForm VyberDoslePosty()
        {
            SwiftForm form = null;
            //zasilaní objednavek od dodavatele
            //nastaveni sablony a poradace pro zadavani dosle posty
            int panelPoradac = System.Convert.ToInt32(GetParametr("dosla_posta_sablona_poradac", "0"));
            if (this.WmsDoklad <= 0 && panelPoradac > 0)
            {
                //parametr sablona
                int panelSablona = System.Convert.ToInt32(GetParametr("dosla_posta_sablona", "0"));
                SelectForm.Config config = new SelectForm.Config
                {
                    Nadpis = Message.GetMessage("GatWMS022740"),
                    Template = panelSablona,
                    Folder = panelPoradac,
                    MultiPanel = true,
                    RowFilter = true,
                    AllowBarCodeRead = true,
                    Buttons = SelectForm.ButtonsEnum.OkStorno,
                    UserData = FuserData(),
                    AlwaysShowDialog = true,
                };

                // SelectDoslePosty additionally requires all chosen documents to share one
                // organization and returns it as OrganizaceDoslaPosta.
                form = new SelectDoslePosty(Sklad, Uzivatel, "VyberDoslePosty", config);
            }
            else
            {
				form = VyberPrijemky();
            }
            return form;
        }

        /// <summary>
        /// Virtual last step, which here creates the document directly. A form opened under flow
        /// key VyberPrijemky is also handled in ZpracujUdalostComeBack.
        /// </summary>
        protected virtual SwiftForm VyberPrijemky()
        {
            return BeforeNewWmsDocument();
        }

        #region Kance
        /// <summary>
        /// Postup tisku po ulozeni
        /// </summary>
        protected override SwiftForm TiskPolozkyPoUlozeni(FormTabPage tabPage, Int32Array polozky)
        {
            SwiftForm form = null;
            // Prints only when the item's ext_auto_print flag is "A"; polozky must then hold at
            // least one id, because the first one is stored in FlowValues under "wmsPolozka".
            if (tabPage.ExtInfo.GetItemString(0, "ext_auto_print", "N") == "A")
            {
                this.FlowValues.Reset("wmsPolozka", polozky[0]);
                // Copies, template and printer come from form parameters, defaulting to 1, 0 and
                // empty.
                var kopie = System.Convert.ToInt32(GetParametr("pocet_kopii_wms_polozka", "1"));
                var sablona = System.Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
                var tiskarna = GetParametr("tiskarna_wms_polozka", "");
                // Opened under flow key TiskPolozkyPoUlozeni, whose comeback also ends in
                // NactiDalsiPolozku, so the printing and non-printing paths converge.
                form = new FTiskStitkuMT(this.Sklad, this.Uzivatel, "TiskPolozkyPoUlozeni", sablona, tiskarna, kopie, polozky, false, true);
            }

            if (form == null)
                form = NactiDalsiPolozku();

            return form;
        }

        /// <summary>
        /// Hook for the step after saving and printing; returning null opens no further form.
        /// </summary>
        protected virtual SwiftForm NactiDalsiPolozku()
        {
            return null;
        }
        #endregion //Konec metody


        #region events
        #region Událost Body dokladu
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic,
            Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (objectId)
            {
                case "browse_nasnimane":
                    {
                        // The browse handles the event itself and returns the affected ids as one
                        // '~'-separated string, so "12~15" becomes [12, 15] and an empty result
                        // gives an empty list.
                        WmsBrowse browse = (WmsBrowse)dic[objectId];
                        bool create_line = false;
                        string values = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Cislo, ref create_line);
                        Int32Array polozky = new Int32Array();
                        if (!string.IsNullOrEmpty(values))
                        {
                            foreach (var item in values.Split('~'))
                                polozky.Add(Convert.ToInt32(item));
                        }

                        #region Double Click
                        switch (udalost)
                        {
                            // Selecting a row with at least one id opens label printing for those
                            // items under flow key TiskWmsPolozkyPrehled. That key has no case of
                            // its own in ZpracujUdalostComeBack, so its return goes to the base.
                            case SwiftEvent.row_selected:
                                {
                                    if (polozky.Count > 0)
                                    {
                                        var kopie = System.Convert.ToInt32(GetParametr("pocet_kopii_wms_polozka", "1"));
                                        var sablona = System.Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
                                        var tiskarna = GetParametr("tiskarna_wms_polozka", "");
                                        newForm = new FTiskStitkuMT(this.Sklad, this.Uzivatel, "TiskWmsPolozkyPrehled", sablona, tiskarna, kopie, polozky);
                                    }
                                    break;
                                }
                            #endregion

                            #region base metody
                            default:
                                // Other browse events still reach the base after the browse's own
                                // handling.
                                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                                break;
                                #endregion
                        }
                        break;
                    }
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

        }
        #endregion // Událost ZpracujUdalostBody

        #region Událost ZpracujUdalostComeBack
        protected override void ZpracujUdalostComeBack(string flowKey, ref Boolean closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberDodavatele":
                    {
                        if (!inputParams.GetBoolean("canceled"))
                        {
                            // The supplier chosen in the first dialog becomes Organizace, which
                            // pairing and context setup use later.
                            this.Organizace = inputParams.GetInt32("value", 0);
                            newForm = VyberDoslePosty();
                        }
                        else
                            closed = true;
                        break;
                    }
                case "VyberDoslePosty":
                    {
                        if (!inputParams.GetBoolean("canceled"))
                        {
							this.DoslePosty = inputParams.Get("values", null) as Int32Array;
                            // Read without a default; SelectDoslePosty writes this key after every
                            // event.
                            this.OrganizaceDoslaPosta = inputParams.GetInt32("OrganizaceDoslaPosta");
                            newForm = VyberPrijemky();
                        }
                        else
                            closed = true;
                        break;
                    }
                case "VyberPrijemky":
                    {
                        if (!inputParams.GetBoolean("canceled"))
                        {
                            this.PodkladoveDoklady = inputParams.Get("values", null) as Int32Array;
                            // Organizace is then overwritten from the header of the first source
                            // document, so PodkladoveDoklady must hold at least one id.
                            this.Organizace = SqlSelect.GetInt32("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = " + this.PodkladoveDoklady[0].ToSql(), 0);
                            newForm = BeforeNewWmsDocument();
                        }
                        else
                            closed = true;
                        break;
                    }
                case "FValidPartNumber":
                    {
                        // A missing result counts as "ok"; only "ko" shows the warning and resets
                        // the collection tab.
                        if (inputParams.GetString("result", "ok") == "ko")
                        {
                            Message.Warning("GatWMS022820");
                            this.ResetFormTabPage(this.TabSber);
                        }
                        break;
                    }
                case "RucniParovani":
                    {
                        if (!inputParams.GetBoolean("canceled"))
                        {
                            // Expects the tab page being saved in FlowValues under "FormTabPage".
                            // The pairing chosen in the dialog replaces the underlying items, and
                            // the base save step is called directly so pairing is not offered
                            // again.
                            FormTabPage tabPage = (FormTabPage)this.FlowValues["FormTabPage"];
                            SwiftDataStore ds = (SwiftDataStore)inputParams["datastore"];
                            this._SetUnderlyingItems(tabPage, ds);
                            newForm = base.NewEntryCreateStop(tabPage);
                        }
                        break;
                    }
                case "TiskPolozkyPoUlozeni":
                    newForm = NactiDalsiPolozku();
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
        #endregion // Událost ZpracujUdalostComeBack
        #endregion  // Událost events

        #region Validace RichBoxu
        public override SwiftForm RichBoxValidating(RichBox rb, FormTabPage page, string codeValue, string codeType)
        {
            switch (rb.Key)
            {
                case SwiftDimension.Registrace2:
                {
                    // An empty Registrace2 box with no code type is filled with today's date in
                    // d.M.yyyy form and marked SetFromCode before the base validates it; because
                    // Registrace2 validates empty text on enter, leaving it blank defaults it to
                    // today.
                    if (string.IsNullOrEmpty(codeValue) && string.IsNullOrEmpty(codeType))
                    {
                        codeValue = Globals.GetDate().ToString("d.M.yyyy");
                        codeType = "SetFromCode";
                    }
                    break;
                }
            }
            return base.RichBoxValidating(rb, page, codeValue, codeType);
        }
        #endregion

        #region  Události RichBoxů

        /// <summary>
        /// Při opuštění RichBoxu
        /// </summary>
        public override void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            // The base runs first, so IsValidated reflects the current value.
            base.ValidateStateChanged(rb, tabPage, codeType);

            Int32 ext_durability;

            switch (rb.Key)
            {
                case SwiftDimension.Registrace1:
                {
                    if (rb.IsValidated)
                    {
                        // When durability is above 0 and Registrace2 exists but is blank, a
                        // parsable date here fills Registrace2 with that date minus the
                        // durability; durability 30 gives a date 30 days earlier. Unparsable text
                        // fills nothing.
                        ext_durability = tabPage.ExtInfo.GetItemInt32(0, "ext_durability", 0);
                        if (ext_durability > 0 && tabPage.RichBoxExists(SwiftDimension.Registrace2))
                        {
                            if (string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.Registrace2].Text))
                            {
                                DateTime? datum = Services.ConvertToDateTime(rb.Text);
                                if (datum.HasValue)
                                {
                                    RichBox rbRd2 = tabPage.WmsRichBoxy[SwiftDimension.Registrace2];
                                    SetTextAndValidate(rbRd2, tabPage, datum.Value.AddDays(-ext_durability).ToString("d.M.yyyy"));
                                }
                            }
                        }
                    }
                    break;
                }
                case SwiftDimension.Registrace2:
                {
                    if (rb.IsValidated)
                    {
                        // Mirror case, where Registrace1 gets the date plus the durability. Each
                        // branch fills only a blank counterpart, so a pair the user typed is never
                        // overwritten.
                        ext_durability = tabPage.ExtInfo.GetItemInt32(0, "ext_durability", 0);
                        if (ext_durability > 0 && tabPage.RichBoxExists(SwiftDimension.Registrace1))
                        {
                            if (string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.Registrace1].Text))
                            {
                                DateTime? datum = Services.ConvertToDateTime(rb.Text);
                                if (datum.HasValue)
                                {
                                    RichBox rbRd1 = tabPage.WmsRichBoxy[SwiftDimension.Registrace1];
                                    SetTextAndValidate(rbRd1, tabPage, datum.Value.AddDays(ext_durability).ToString("d.M.yyyy"));
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }
        #endregion

        #region události Webu
        protected override SwiftForm ValidateAfter(RichBox rb, FormTabPage page)
        {
            string ext_part_number;
            string formp;
            SwiftForm form = null;
            // For a validated Kod box whose item has ext_part_number other than "N", opens
            // FValidPartNumber with the subject, that number, and the reference plus ext_info on
            // two lines. A validated Kod with "N" returns null without the base; every other box
            // goes to the base.
            if (rb.Key == SwiftDimension.Kod && rb.IsValidated)
            {
                ext_part_number = page.ExtInfo.GetItemString(0, "ext_part_number", "N");
                if (ext_part_number != "N")
                {
                    formp = String.Format("{0}\r\n{1}", page.ZIA.Reference,
                        page.ExtInfo.GetItemString(0, "ext_info", ""));
                    form = new FValidPartNumber(this.Sklad, this.Uzivatel, "FValidPartNumber", rb.Subject,
                        ext_part_number, formp);
                }
            }
            else
                form = base.ValidateAfter(rb, page);
            return form;
        }
      
        protected override bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
        {
            // Batches are looked up only when the item tracks production batches and batches are
            // not generated; pouzeStavem is always true.
            pouzeStavem = true;
            return tabPage.ZIA.SledovatVyrobniSarzi == "A" && tabPage.ExtInfo.GetItemString(0, "ext_batch_generation") == "N";
        }
        #endregion

        #region Inicializace RichBoxů
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            // Base defaults are applied first, and the cases below only adjust them.
            this.BaseDefaults(sender.ZIA, rb);

            rb.PinAble = false;
            switch (rb.Key)
            {
                case SwiftDimension.Kod:
                {
                    // Kod is validated even when left empty on enter.
                    rb.ValidateEmptyTextOnEnter = true;
                    break;
                }
                case SwiftDimension.Poznamka:
                {
                    // The note shows ext_info, in red when ext_kk_in_red is "A".
                    if (sender.ExtInfo.GetItemString(0, "ext_kk_in_red") == "A")
                        rb.NoteColor = Color.Red;
                    rb.Note = sender.ExtInfo.GetItemString(0, "ext_info");
                    break;
                }
                case SwiftDimension.Mnozstvi:
                {
                    // HasText false removes the text input for quantity.
                    rb.HasText = false;
                    break;
                }
                case SwiftDimension.Sarze:
                {
                    //Pokud se eviduji výrobní sarze a (NE generování šarže nebo lot A)
                    if (sender.ZIA.SledovatVyrobniSarzi == "A" && (sender.ExtInfo.GetItemString(0, "ext_batch_generation") == "N" || sender.ExtInfo.GetItemString(0, "ext_lot") == "A"))
                        rb.HasText = true;
                    else
                        rb.HasText = false;

                    // With generated batches the box is relabelled Lot and may be left empty.
                    if (sender.ExtInfo.GetItemString(0, "ext_batch_generation") == "A")
                    {
                        rb.Label = "Lot";
                        rb.ValidateEmptyTextOnEnter = false;
                    }
                    break;
                }
                case SwiftDimension.Registrace1:
                {
                    //pokud se eviduji sarže && expirace
                    if (sender.ZIA.SledovatVyrobniSarzi == "A" && sender.ExtInfo.GetItemString(0, "ext_batch_generation") == "A")
                        rb.HasText = true;
                    if (sender.ExtInfo.GetItemString(0, "ext_expiration") != "A")
                        rb.ReadOnly = true;
                    break;
                }
                case SwiftDimension.Registrace2:
                {
                    if (sender.ZIA.SledovatVyrobniSarzi == "A" && sender.ExtInfo.GetItemString(0, "ext_batch_generation") == "A")
                        rb.HasText = true;
                    // Empty text is validated on enter, so RichBoxValidating can default the box
                    // to today.
                    rb.ValidateEmptyTextOnEnter = true;
                    break;
                }
                case SwiftDimension.Sarze2:
                {
                    //Přetížená vlastnost HasText. Pokud se evidují výrobní čísla a je nastaven param 
                    if (this.GetParametr("evidovat_vc", "N") == "A" && sender.ZIA.SledovatVyrobniCislo == "V")
                        rb.HasText = true;

                    //Přetížená vlastnost HasText. Pokud je nastaven param pro automatické generování výrobních 
                    //čísel schovám je. Výrobní čísla se generují až pocitem zápisu
                    if (this.GetParametr("generovat_vc", "N") == "A" && sender.ZIA.VyrobniCisloDodavatel == "N")
                        rb.HasText = false;

                    // Checked last, so a mandatory serial number is shown even when the
                    // generovat_vc rule above hid it. Example: evidovat_vc "A", generovat_vc "A",
                    // supplier flag "N" and mandatory "A" end with the box shown.
                    if (sender.ZIA.PovinneVyrobniCislo == "A")
                        rb.HasText = true;

                    // Empty serial-number text is not validated on enter.
                    rb.ValidateEmptyTextOnEnter = false;
                    break;
                }
            }
        }
        #endregion

        #region Spárování
        /// <summary>
        /// Metoda vrací název dataSetu pro párování
        /// </summary>
        /// <returns></returns>
        protected virtual string GetPairingCode()
        {
            // Data set that NewEntryRucniParovani queries for pairing candidates.
            return "mt_parovani_objednavek";
        }

        protected override SwiftForm NewEntryCreateStop(FormTabPage tabPage)
        {
            // Manual pairing runs before the base save step; a null form means pairing was settled
            // automatically, and the base then continues.
            SwiftForm form = NewEntryRucniParovani(tabPage);
            if (form == null)
                form = base.NewEntryCreateStop(tabPage);
            return form;
        }

        protected virtual SwiftForm NewEntryRucniParovani(FormTabPage tabPage)
        {
            SwiftForm form = null;
            var userData = this.FuserData();
            // Query parameters are the item subject as zdroj, the form's Organizace, and the Sarze
            // box subject, or 0 when that box is absent.
            userData.Reset("zdroj", tabPage.ZIA.CisloSubjektu);
            userData.Reset("organizace", this.Organizace);
            int sarze = 0;
            RichBox rbSarze;
            if (tabPage.WmsRichBoxy.TryGetValue(SwiftDimension.Sarze, out rbSarze))
                sarze = rbSarze.Subject;
            userData.Reset("sarze", sarze);
            KeyValueList vystup;
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, GetPairingCode(), userData, null, null, out vystup);
            // A query with no candidates raises GatWMS022616.
            if (ds.RowCount() == 0)
            {
                Message.Error("GatWMS022616");
            }
            // The dialog receives the candidates and the entered quantity, which is 0 when none
            // was entered.
            var frp = new FRucniParovani(this.Sklad, this.Uzivatel, ds, tabPage.PocetJednotka.GetValueOrDefault());
            // Pairing is applied automatically only for exactly one candidate whose CelkMn equals
            // PuvMn, and only when vzdy_rucne_parovat is not "A"; any other case returns the
            // dialog to the user.
            if ((frp.DataStore.RowCount() == 1 && frp.CelkMn == frp.PuvMn) && GetParametr("vzdy_rucne_parovat", "N") != "A")
                _SetUnderlyingItems(tabPage, frp.DataStore);
            else
                form = frp;
            return form;
        }

        private void _SetUnderlyingItems(FormTabPage tabPage, SwiftDataStore ds)
        {
            // Replaces the underlying items entirely and skips rows whose navrh is 0 or less, so
            // navrh values 5, 0, 2 yield two entries keyed by cislo_objektu.
            tabPage.UnderlyingItems.Clear();
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                decimal navrh = ds.GetItemDecimal(i, "navrh");
                if (navrh > decimal.Zero)
                    tabPage.UnderlyingItems.Add(ds.GetItemInt32(i, "cislo_objektu"), new ItemPocet(navrh));
            }
        }
        #endregion

        /// <summary>
        /// Metoda určí zda se dá form ukoncit pres esc pouze zavřením
        /// </summary>
        /// <returns></returns>
        protected override Boolean ShowStornoOnClosing()
        {
            return true;
        }

        #region Prace s kontextem

        /// <summary>
        /// Tato metoda je volaná před otevřením dalšího formu. Paramter funkce určuje, kam bude další metoda
        /// odkazovat. Plnění datového kontextu je vhodné provádět pouze pro šablony, nikoli již pro předem dané 
        /// ovládací prvky v daném formulář.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                #region Validace výkresu
                case WMSFunkce.MtKontrolaVykresu:
                {
                    // For the drawing check, the context gets the Kod box's subject and text and
                    // the organization; other functions use the base.
                    kontext.Reset(KontextKeys.KEY_OS_ZBOZI, this.TabSber.WmsRichBoxy[SwiftDimension.Kod].KontextSubjekt);
                    kontext.Reset(KontextKeys.KEY_OS_ZBOZI_REFER, this.TabSber.WmsRichBoxy[SwiftDimension.Kod].KontextText);
                    kontext.Reset(KontextKeys.HT_KEY_ORGANIZACE, this.Organizace);
                    break;
                }
                #endregion

                default:
                {
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
                }
            }
        }
        #endregion // Prace s kontextem

        /// <summary>
        /// Element z nového formu pro podkladové doklady s kontrolou Doslé pošty
        /// </summary>
        [Serializable]
        private class SelectDoslePosty : Noris.Cyvelin.WMS.SelectForm
        {
            /// <summary>
            /// Organization shared by the selected DoslePosty, where 0 means not fixed yet; it is
            /// kept between events of this dialog.
            /// </summary>
            private int _organizaceDoslaPosta;

            /// <summary>
            /// Element z nového formu pro podkladové doklady s kontrolou Doslé pošty
            /// </summary>
            /// <param name="sklad">ID skladu předané uživatelem</param>
            /// <param name="uzivatel">ID uživatele předané uživatelem</param>
            /// <param name="flowKey">Flowkey</param>
            /// <param name="config">Nastavení</param>
            public SelectDoslePosty(int sklad, int uzivatel, string flowKey, Noris.Cyvelin.WMS.SelectForm.Config config)
                : base(sklad, uzivatel, flowKey, config)
            {
            }

            protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
            {
                //naplnim datastore podkladu
                this.Selected.LoadData();
                int currentRows = this.Selected.DataStore.RowCount();

                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                int codeRows = this.Selected.DataStore.RowCount();

                //je-li nula radku, nastavim na defaultni hodnotu
                if (currentRows > 0 && codeRows == 0)
                    this._organizaceDoslaPosta = 0;

                //pokud pribylo vice nez jeden radek
                if (codeRows - currentRows > 1)
                    Message.Error(Message.GetMessage("GatWMS022611"));

                // Growth is treated as an addition, so the organization of the last id in "values"
                // is looked up. The first addition fixes _organizaceDoslaPosta, and a later one
                // with a different organization raises GatWMS022789. Going from 1 to 2 rows with
                // values [40, 41] looks up 41. Adding several rows at once raises GatWMS022611,
                // and emptying the selection resets the organization to 0.
                if (codeRows > currentRows)
                {
                    Int32Array intValues = outputParams["values"] as Int32Array;
                    var cisloObjektu = intValues[intValues.Count - 1];
                    KeyValueList userParams = this.FuserData();
                    userParams.Reset("cislo_subjektu", cisloObjektu);

                    KeyValueList vystup;
                    var dataTable = GetDataCwl.GetDatastore(Caller.Cowley, "dosla_posta_cislo_organizace", userParams, null, null, out vystup);
                    int organizace = dataTable.GetItemInt32(0, "cislo_organizace", 0);
                    if (this._organizaceDoslaPosta == 0)
                        this._organizaceDoslaPosta = organizace;
                    else
                    {
                        if (this._organizaceDoslaPosta != organizace)
                            Message.Error(Message.GetMessage("GatWMS022789"));
                    }
                }
                // Written after every event, so the value is present whenever the dialog returns
                // to the VyberDoslePosty comeback.
                outputParams.Reset("OrganizaceDoslaPosta", this._organizaceDoslaPosta);
            }
        }
    }
}
