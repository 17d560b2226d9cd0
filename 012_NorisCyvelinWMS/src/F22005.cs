/*
 * Drives a stock-issue screen that first asks for a location and/or goods and then records entries
 * against the current document. Finalizace builds the controls once: a collecting tab of rich
 * boxes, an OK button, a browse of moved items, an optional browse of the preset location, and
 * info tabs. It then resets the collecting tab and loads the selected page. Rich boxes are shaped
 * per dimension by _TabSber_SetRichBoxEvent. The Vybirat* overrides decide which follow-up choices
 * are offered, and most of them require VydejZPozice. ZpracujUdalostBody routes events, and the
 * NewEntry* overrides check serial numbers and quantity against stock at the resolved location.
 */
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Výdej dle položek dokladu
    /// </summary>
    [Serializable]
    public class F22005 : FDoklad
    {
        /// <summary>
        /// Created disabled in Finalizace. FocusNext enables it and gives it focus when called with
        /// focused false, and disables it when called with focused true.
        /// </summary>
        private Button _btnOk;
        /// <summary>
        /// Set in Finalizace. FocusNext, NastavKontext and the scan and OK handling all read it, so
        /// Finalizace must run before any of them.
        /// </summary>
        private FormTabPage _tabSber;
        /// <summary>
        /// Its ID "TabPresunuto" is one of the tab IDs whose scans ZpracujUdalostBody redirects
        /// into the goods box.
        /// </summary>
        private TabPage _tabPresunuto;
        /// <summary>
        /// Created only when Umisteni1 is positive. It holds the "browse_pozice" browse.
        /// </summary>
        private TabPage _tabPozice;

        /// <summary>
        /// All arguments go straight to the base. No controls exist until Finalizace runs.
        /// </summary>
        public F22005(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// Appends a looked-up message text and the object's reference for each of Umisteni1 and
        /// Umisteni2 that is positive. For example, with only Umisteni2 set, only the second suffix
        /// is added.
        /// </summary>
        public override string Title
        {
            get
            {
                string totoCeOtevrit = _title;
                if (Umisteni1 > 0)
                    totoCeOtevrit += Message.GetMessage("GatWMS023362") + SqlSelect.GetReference(Umisteni1);
                if (Umisteni2 > 0)
                    totoCeOtevrit += Message.GetMessage("GatWMS023363") + SqlSelect.GetReference(Umisteni2);
                return totoCeOtevrit;
            }
            // Only the bare title is stored. The suffixes are rebuilt on every get, so they follow
            // the current Umisteni values and are never stored twice.
            set => _title = value;
        }

        /// <summary>
        /// Shapes each box of the collecting tab. A preset positive value locks its box read-only
        /// and fills Subject and Text with that value's reference. Without a preset, most boxes are
        /// shown only in VydejZPozice mode when a matching flag or parameter allows it.
        /// </summary>
        private void _TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            // Base defaults are applied first, so the per-dimension settings below override them.
            BaseDefaults(sender.ZIA, rb);
            switch (rb.Key)
            {
                case SwiftDimension.Zbozi:
                    rb.PinAble = true;
                    break;
                case SwiftDimension.Umisteni1:
                    // When ZIA.SledovatUmisteni is empty, the value comes from attribute 151
                    // "sledovat_umisteni" read for Sklad instead. Either way, the box shows only
                    // for the value "R".
                    if (string.IsNullOrEmpty(sender.ZIA.SledovatUmisteni))
                        rb.HasText = "R" == SqlSelect.GetAttributeString(151, Sklad, "sledovat_umisteni");
                    else
                        rb.HasText = "R" == sender.ZIA.SledovatUmisteni;
                    rb.PinAble = true;
                    // A preset location forces the box visible even if the "R" check hid it. The
                    // text prefers ZIA.Umisteni1Refer and falls back to a reference lookup when
                    // that is empty.
                    if (Umisteni1 > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = Umisteni1;
                        rb.Text = string.IsNullOrEmpty(sender.ZIA.Umisteni1Refer) ? SqlSelect.GetReference(Umisteni1) : sender.ZIA.Umisteni1Refer;
                    }
                    break;
                // Always shown and pinnable. It is locked only when Umisteni2 is preset, with the
                // same text fallback as Umisteni1.
                case SwiftDimension.Umisteni2:
                    rb.HasText = true;
                    rb.PinAble = true;
                    if (Umisteni2 > 0)
                    {
                        rb.ReadOnly = true;
                        rb.Subject = Umisteni2;
                        rb.Text = string.IsNullOrEmpty(sender.ZIA.Umisteni2Refer) ? SqlSelect.GetReference(Umisteni2) : sender.ZIA.Umisteni2Refer;
                    }
                    break;
                // With Utvar 0 and either VydejZPozice false or EvidovatUtvar not "P", neither
                // branch runs and the box keeps its base defaults.
                case SwiftDimension.Utvar:
                    if (Utvar > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = Utvar;
                        rb.Text = SqlSelect.GetReference(Utvar);
                    }
                    else if (VydejZPozice && EvidovatUtvar == "P")
                        rb.HasText = true;
                    break;
                // Same pattern as Utvar, for NakladovyOkruh and EvidovatNakladovyOkruh.
                case SwiftDimension.LinkedObject:
                    if (NakladovyOkruh > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = NakladovyOkruh;
                        rb.Text = SqlSelect.GetReference(NakladovyOkruh);
                    }
                    else if (VydejZPozice && EvidovatNakladovyOkruh == "P")
                        rb.HasText = true;
                    break;
                // Same pattern as Utvar, plus one more fallback: ZIA.PovinnaZakazka "A" shows the
                // box even outside VydejZPozice mode.
                case SwiftDimension.Zakazka:
                    if (Zakazka > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = Zakazka;
                        rb.Text = SqlSelect.GetReference(Zakazka);
                    }
                    else if (VydejZPozice && EvidovatZakazku == "P")
                        rb.HasText = true;
                    else if (sender.ZIA.PovinnaZakazka == "A")
                        rb.HasText = true;
                    break;
                // Both conditions are needed: tracking must not be "N" and VydejZPozice must be
                // set. The serial-number case below follows the same rule.
                case SwiftDimension.VyrobniSarze:
                    if (sender.ZIA.SledovatVyrobniSarzi != "N" && VydejZPozice)
                        rb.HasText = true;
                    break;
                case SwiftDimension.VyrobniCislo:
                    if (sender.ZIA.SledovatVyrobniCislo != "N" && VydejZPozice)
                        rb.HasText = true;
                    break;
                // rozdelovatVP "B" with at least one order locks the box to the first order. "C"
                // in VydejZPozice mode shows it empty. "B" with a null or empty list falls through
                // to the "C" test and usually leaves the box as it is.
                case SwiftDimension.Reserve12:
                    if (GetParametr("rozdelovatVP", "N") == "B" && VyrobniPrikazy is not null && VyrobniPrikazy.Count > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = VyrobniPrikazy[0];
                        rb.Text = SqlSelect.GetReference(VyrobniPrikazy[0]);
                    }
                    else if (VydejZPozice && GetParametr("rozdelovatVP", "N") == "C")
                    {
                        rb.HasText = true;
                    }

                    break;
                // Mirrors Reserve12 for operations: "E" locks the box to OperaceVP[0], and "F"
                // shows it empty in VydejZPozice mode.
                case SwiftDimension.Reserve13:
                    if (GetParametr("rozdelovatVP", "N") == "E" && OperaceVP is not null && OperaceVP.Count > 0)
                    {
                        rb.HasText = true;
                        rb.ReadOnly = true;
                        rb.Subject = OperaceVP[0];
                        rb.Text = SqlSelect.GetReference(OperaceVP[0]);
                    }
                    else if (VydejZPozice && GetParametr("rozdelovatVP", "N") == "F")
                    {
                        rb.HasText = true;
                    }

                    break;
                // These dimensions keep only the base defaults.
                case SwiftDimension.BezPouziti:
                    break;
                case SwiftDimension.Sarze:
                    break;
                case SwiftDimension.Mj:
                    break;
                case SwiftDimension.Vyrobce:
                    break;
                case SwiftDimension.OsobaPrijemce:
                    break;
            }
        }

        /// <summary>
        /// Order matters here. The rich-box handler is attached before ResetFormTabPage creates any
        /// box, every tab exists before ReLoadSelectedPage runs, and CallingTabPage is taken from
        /// the final selection.
        /// </summary>
        protected override void Finalizace()
        {
            MakePanels(true);
            _tabSber = new FormTabPage(Message.GetMessage("GatWMS022675"), this, "T", true);
            // Subscribing before any box is created ensures every box passes through
            // _TabSber_SetRichBoxEvent.
            _tabSber.SetRichBoxEvent += _TabSber_SetRichBoxEvent;
            TabControl.AddChildControl(_tabSber);
            List<SwiftDimension> richboxy = new();
            // Umisteni1 is put first unless "zbozi_jako_prvni" is "A" (the default) and no
            // location is preset. With defaults and Umisteni1 0, the list is Zbozi, BezPouziti.
            // FFunction.NastavPoradiDimenzi then produces the final order.
            if (GetParametr("zbozi_jako_prvni", "A") != "A" || Umisteni1 > 0) richboxy.Add(SwiftDimension.Umisteni1);
            richboxy.Add(SwiftDimension.Zbozi);
            richboxy.Add(SwiftDimension.BezPouziti);
            _tabSber.RichBoxOrder = FFunction.NastavPoradiDimenzi(richboxy, this);

            Buttons butt_ok = new(DirectionType.Horizontal, DockType.Top);
            _tabSber.AddChildControl(butt_ok);
            _btnOk = new Button("BUT_OK", "OK") { Enabled = false };
            butt_ok.AddChildControl(_btnOk);

            _tabPresunuto = new TabPage("TabPresunuto", Message.GetMessage("GatWMS022676"), true);
            TabControl.AddChildControl(_tabPresunuto);

            // The browse starts with no selecting or sorting. Selecting and a custom button are
            // turned on only when "sablona_wms_polozka" is non-empty and "prehled_wms_polozka" is
            // "A". The button arrives as row_customed in ZpracujUdalostBody.
            WmsBrowse browsePresunuto = new("browse_presunuto", Sklad, "select_0", FuserData()) { EnableSelecting = false, EnableSorting = false };
            if (!string.IsNullOrEmpty(GetParametr("sablona_wms_polozka", "")) && GetParametr("prehled_wms_polozka", "A") == "A")
            {
                browsePresunuto.ButtonCustom = true;
                browsePresunuto.ButtonCustomLabel = Message.GetMessage("GatWMS022700");
                browsePresunuto.EnableSelecting = true;
            }
            _tabPresunuto.AddBrowse(browsePresunuto);
            // Count - 1 is the tab just added. So VychoziZalozka 0 selects the moved-items tab,
            // and 1 selects the position tab, but only if that tab was created.
            if (VychoziZalozka == 0) TabControl.SelectedIndex = TabControl.Controls.Count - 1;

            if (Umisteni1 > 0)
            {
                _tabPozice = new TabPage("TabPozice", Message.GetMessage("GatWMS023016") + SqlSelect.GetReference(Umisteni1), true);
                TabControl.AddChildControl(_tabPozice);
                // Closing this browse with a row chosen loads that storage entry into the
                // collecting tab (see "browse_pozice" in ZpracujUdalostBody).
                WmsBrowse browsePozice = new("browse_pozice", Sklad, "select_1", FuserData()) { EnableSelecting = true, EnableSorting = true };
                _tabPozice.AddBrowse(browsePozice);
                if (VychoziZalozka == 1) TabControl.SelectedIndex = TabControl.Controls.Count - 1;
            }

            //--------------------------------------------- načtení položek------------------------------
            ResetFormTabPage(_tabSber);
            // The scan handling recognises tab IDs TabInfo_4 to TabInfo_6, matching these
            // arguments.
            GenerujInfoZalozky(4, 6);

            // The "as" cast yields null if the selected control is not a TabPage.
            CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Creates the first box of RichBoxOrder, and also the second when a location is preset.
        /// Otherwise the goods box appears only after Umisteni1 validates (see
        /// ValidateStateChanged). Focus then moves to the first box that is not valid.
        /// </summary>
        protected override void ResetFormTabPage(FormTabPage tabpage)
        {
            tabpage.ResetPolozkyWms();
            tabpage.SmazWmsBoxy();
            tabpage.CreateWmsBox(tabpage.RichBoxOrder[0]);
            if (Umisteni1 > 0)
                tabpage.CreateWmsBox(tabpage.RichBoxOrder[1]);
            FocusToFirstNonValid(tabpage, null);
        }

        /// <summary>
        /// pouzeStavem is true only for batch tracking "A". The return value is true only when
        /// "zakladat_vc" is "N", its default.
        /// </summary>
        protected override bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
        {
            pouzeStavem = tabPage.ZIA.SledovatVyrobniSarzi == "A";
            return GetParametr("zakladat_vc", "N") == "N";
        }

        /// <summary>
        /// Any incoming reference is replaced by the context value HT_POZICE_ODKUD. Selection is
        /// offered when that value is non-empty or when "jedna_zdrojova_pozice" is "A".
        /// </summary>
        protected override bool VybiratZdrojovouPozici(ref string reference)
        {
            var ret = false;
            reference = InfoKontext.Get<string>(KontextKeys.HT_POZICE_ODKUD);
            if (!string.IsNullOrEmpty(reference) || GetParametr("jedna_zdrojova_pozice", "N") == "A")
                ret = true;
            return ret;
        }

        /// <summary>
        /// Offered only in VydejZPozice mode with "meziskladovy_prevod" "A" and "implicitni_sklad2"
        /// "N". The reference is left unchanged.
        /// </summary>
        protected override bool VybiratCilovySklad(ref string reference)
        {
            return VydejZPozice && GetParametr("meziskladovy_prevod", "N") == "A" && GetParametr("implicitni_sklad2", "N") == "N";
        }

        /// <summary>
        /// Offered only in VydejZPozice mode when no implicit target position is configured
        /// ("implicitni_cilova_pozice" "N").
        /// </summary>
        protected override bool VybiratCilovouPozici(ref string reference)
        {
            return VydejZPozice && GetParametr("implicitni_cilova_pozice", "N") == "N";
        }

        /// <summary>
        /// The base check runs first and always executes, even outside VydejZPozice mode.
        /// VybiratUtvar and VybiratZakazku below behave the same way.
        /// </summary>
        protected override bool VybiratNakladovyOkruh(ref string reference)
        {
            return base.VybiratNakladovyOkruh(ref reference) && VydejZPozice;
        }

        protected override bool VybiratUtvar(ref string reference)
        {
            return base.VybiratUtvar(ref reference) && VydejZPozice;
        }

        protected override bool VybiratZakazku(ref string reference)
        {
            return base.VybiratZakazku(ref reference) && VydejZPozice;
        }

        /// <summary>
        /// Offered for rozdelovatVP "A" or "B". "B" also locks the Reserve12 box to the first
        /// order.
        /// </summary>
        protected override bool VybiratVyrobniPrikazy(ref string reference)
        {
            return VydejZPozice && (GetParametr("rozdelovatVP", "N") == "A" || GetParametr("rozdelovatVP", "N") == "B");
        }

        /// <summary>
        /// Offered for rozdelovatVP "D" or "E". "E" also locks the Reserve13 box to the first
        /// operation.
        /// </summary>
        protected override bool VybiratOperace(ref string reference)
        {
            return VydejZPozice && (GetParametr("rozdelovatVP", "N") == "D" || GetParametr("rozdelovatVP", "N") == "E");
        }

        /// <summary>
        /// Unlike the three overrides above, VydejZPozice is tested first, so the base is not
        /// called at all when it is false.
        /// </summary>
        protected override bool VybiratOsobuPrijemce(ref string reference)
        {
            return VydejZPozice && base.VybiratOsobuPrijemce(ref reference);
        }

        /// <summary>
        /// Handles the position browse, scans made on tabs other than the collecting one, the OK
        /// button, and the custom row action of the moved-items browse. Every other event goes to
        /// the base.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
            Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams,
            ref SwiftForm newForm)
        {
            bool multi_select = default;
            switch (objectId)
            {
                case "browse_pozice":
                    {
                        var browse1 = (WmsBrowse)dic[objectId];
                        // For form_closed, a non-empty returned line is converted with
                        // Convert.ToInt32, which throws on non-numeric text, and loaded via
                        // NactiPolozkuWmSkUlozeni. This object never reaches the base handler.
                        var browse1Line = browse1.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.vyr_sarze_neaktivni, ref multi_select);

                        switch (udalost)
                        {
                            case SwiftEvent.form_closed:
                                if (!string.IsNullOrEmpty(browse1Line))
                                {
                                    var raw = Convert.ToInt32(browse1Line);
                                    newForm = NactiPolozkuWmSkUlozeni(_tabSber, raw, WmsDoklad, CisloFunkceWms);
                                }

                                break;
                        }
                    }
                    break;
                default:
                    switch (udalost)
                    {
                        case SwiftEvent.code_scanned:
                            {
                                // Scans on the listed tabs go into the goods box of the collecting
                                // tab. If that box does not exist yet, the scan is dropped. A scan
                                // on any other tab is handled by the base.
                                var koncovaZalozka = (TabPage)TabControl.Controls[TabControl.SelectedIndex];
                                switch (koncovaZalozka.ID)
                                {
                                    case "TabPresunuto":
                                    case "TabPozice":
                                    case "TabInfo_4":
                                    case "TabInfo_5":
                                    case "TabInfo_6":
                                        if (_tabSber.RichBoxExists(SwiftDimension.Zbozi))
                                        {
                                            string code_value = inputParams.GetItemString(0, "code_value");
                                            string code_type = inputParams.GetItemString(0, "code_type");

                                            var richBox = _tabSber.WmsRichBoxy[SwiftDimension.Zbozi];

                                            // Both flow values are pointed at the collecting tab
                                            // and its goods box before RichBoxValidating runs on
                                            // the scanned value and type.
                                            FlowValues.Reset("FormTabPage", _tabSber);
                                            FlowValues.Reset("WmsRichBox", richBox);

                                            newForm = RichBoxValidating(richBox, _tabSber, code_value, code_type);
                                        }

                                        break;
                                    default:
                                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                                        break;
                                }

                                break;
                            }
                        case SwiftEvent.button_clicked:
                            switch (objectId)
                            {
                                case "BUT_OK":
                                    // Entry creation always starts from the collecting tab.
                                    newForm = NewEntryCreateStart(_tabSber);
                                    break;
                                default:
                                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                                    break;
                            }
                            break;
                        case SwiftEvent.row_customed:
                            switch (objectId)
                            {
                                case "browse_presunuto":
                                    {
                                        var browse1 = (WmsBrowse)dic[objectId];
                                        // Selected row values arrive '~'-separated; for example,
                                        // "12~15" becomes [12, 15]. An empty line gives no values,
                                        // and then no print form is created.
                                        var browse1Line = browse1.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.vyr_sarze_neaktivni, ref multi_select);
                                        var impValues = new Int32Array();
                                        if (!string.IsNullOrEmpty(browse1Line))
                                        {
                                            string[] values = browse1Line.Split('~');
                                            foreach (var value in values)
                                                impValues.Add(Convert.ToInt32(value));
                                        }
                                        if (impValues.Count > 0)
                                        {
                                            newForm = TiskPolozky("TiskWmsPolozkyPrehled", impValues, 1);
                                        }
                                    }
                                    break;
                                default:
                                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                                    break;
                            }
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Called with focused true, it disables OK. Otherwise it enables OK and makes it the
        /// focused object.
        /// </summary>
        protected override void FocusNext(FormTabPage page, bool focused)
        {
            if (focused)
                _btnOk.Enabled = false;
            else
            {
                _btnOk.Enabled = true;
                FocusedObject = _btnOk;
            }
        }
        /// <summary>
        /// For NastaveniImplicitnihoUmisteni, it copies the subject and text of the Umisteni2 and
        /// Zbozi boxes into the context, each only if that box exists. Other functions go to the
        /// base.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                case Cyvelin.WMS.WMSFunkce.NastaveniImplicitnihoUmisteni:
                    if (_tabSber.RichBoxExists(SwiftDimension.Umisteni2))
                    {
                        kontext.Reset(KontextKeys.KEY_OS_MISTO2, _tabSber.WmsRichBoxy[SwiftDimension.Umisteni2].KontextSubjekt);
                        kontext.Reset(KontextKeys.KEY_OS_MISTO2_REFER, _tabSber.WmsRichBoxy[SwiftDimension.Umisteni2].KontextText);
                    }
                    if (_tabSber.RichBoxExists(SwiftDimension.Zbozi))
                    {
                        kontext.Reset(KontextKeys.KEY_OS_ZBOZI, _tabSber.WmsRichBoxy[SwiftDimension.Zbozi].KontextSubjekt);
                        kontext.Reset(KontextKeys.KEY_OS_ZBOZI_REFER, _tabSber.WmsRichBoxy[SwiftDimension.Zbozi].KontextText);
                    }

                    break;
                default:
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
            }
        }

        /// <summary>
        /// The "polozek_na_dokladu" query is run with FuserData. Closing asks about storno only
        /// when it returns no rows.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            var ps = FuserData();
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "polozek_na_dokladu", ps, null, null, out var _);
            return ds.RowCount() == 0;
        }

        /// <summary>
        /// Without a preset location, this is how the goods box appears: base handling runs first,
        /// then a validated Umisteni1 box creates Zbozi.
        /// </summary>
        public override void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            base.ValidateStateChanged(rb, tabPage, codeType);
            if (rb.Key == SwiftDimension.Umisteni1 && rb.IsValidated)
                tabPage.CreateWmsBox(SwiftDimension.Zbozi);
        }

        /// <summary>
        /// When the location from Rozpad is positive and has class number 414, each serial number
        /// is checked against stock there. Serials with positive Stavem go to VyrobniCisla and the
        /// rest to VyrobniCislaNavic. At any other location, every serial goes to VyrobniCisla.
        /// </summary>
        protected override SwiftForm NewEntryVyrobniCisla(FormTabPage tabPage)
        {
            SwiftForm messageForm = null;
            _NewEntryVyrobniCislaBase(tabPage);
            // Both lists are recreated on each call, so entries from an earlier run do not carry
            // over.
            tabPage.VyrobniCislaNavic = new StringArray();
            tabPage.VyrobniCisla = new StringArray();
            var rozpad = new Rozpad(tabPage);
            bool vyrCisloZDokladu = rozpad.Umisteni is not null && rozpad.Umisteni.Value > 0 && SqlSelect.GetClassNumber(rozpad.Umisteni.Value)==414;
            foreach (var vc in tabPage.VyrobniCislaAll)
            {
                if (vyrCisloZDokladu)
                {
                    // One Rozpad is reused, and its VyrobniCislo is overwritten on each pass
                    // before the stock query.
                    rozpad.VyrobniCislo = vc;
                    Services.MnozstviNaRozpadu(Caller.Cowley, rozpad, out var mn);
                    if (mn.Stavem > 0)
                        tabPage.VyrobniCisla.Add(vc);
                    else
                        tabPage.VyrobniCislaNavic.Add(vc);
                }
                else
                {
                    tabPage.VyrobniCisla.Add(vc);
                }
            }


            // In VydejZPozice mode, or when "evidovat_mnozstvi_navic" is "N", an error is shown
            // and messageForm stays null, so NewEntryCreateStop runs. Otherwise a question form is
            // returned and NewEntryCreateStop is skipped.
            if (tabPage.VyrobniCislaNavic.Count > 0)
            {
                var vcMess = Message.GetMessage("GatWMS023017", tabPage.VyrobniCislaNavic.ToString(", "));
                if (VydejZPozice || GetParametr("evidovat_mnozstvi_navic", "A")=="N")
                    Message.Error(vcMess);
                else
                    messageForm = new QuestionForm(Sklad, Uzivatel, vcMess + " " + Message.GetMessage("GatWMS022528"), "NewEntryVyrobniCisla", true);
            }

            messageForm ??= NewEntryCreateStop(tabPage);
            return messageForm;
        }

        /// <summary>
        /// In VydejZPozice mode, tracking "V" with "zakladat_vc" "A" means no check, "V" alone
        /// means the serial must exist, and any other value means it must be in stock. Outside the
        /// mode, the base decides.
        /// </summary>
        protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
        {
            if (VydejZPozice)
            {
                if (tabPage.ZIA.SledovatVyrobniCislo == "V" && GetParametr("zakladat_vc", "N") == "A")
                    return KontrolaStavuVC.BezKontroly;
                else if (tabPage.ZIA.SledovatVyrobniCislo == "V")
                    return KontrolaStavuVC.Existuje;
                else
                    return KontrolaStavuVC.JeStavem;
            }
            return base.NewEntryKontrolaStavuVc(tabPage);
        }

        /// <summary>
        /// Pocet is the typed count times ZIA.PrepocetMj. At a location with class number 414 and
        /// too little stock, the excess moves to PocetNavic. For example, 5 units with PrepocetMj 2
        /// gives Pocet 10; with Stavem 6, PocetNavic becomes 4, Pocet 6 and PocetJednotka 3.
        /// </summary>
        protected override SwiftForm NewEntryParsePocet(FormTabPage tabPage)
        {
            SwiftForm messageForm = null;
            tabPage.PocetJednotka = Services.ConvertToDecimal(tabPage.WmsRichBoxy[SwiftDimension.Pocet].Text);
            tabPage.Pocet = tabPage.PocetJednotka * tabPage.ZIA.PrepocetMj;
            tabPage.PocetNavic = 0;
            var rozpad=new Rozpad(tabPage);
            if (rozpad.Umisteni is not null && rozpad.Umisteni.Value > 0 && SqlSelect.GetClassNumber(rozpad.Umisteni.Value) == 414)
            {
                Services.MnozstviNaRozpadu(Caller.Cowley, rozpad, out var mn);
                if (mn.Stavem < tabPage.Pocet)
                {
                    var poc = Message.GetMessage("GatWMS023018", tabPage.WmsRichBoxy[SwiftDimension.Zbozi].Text, Services.DecimalOn2Digits(tabPage.Pocet) + tabPage.ZIA.MjZakladRefer, Services.DecimalOn2Digits(mn.Stavem) + tabPage.ZIA.MjZakladRefer);
                    if (VydejZPozice || GetParametr("evidovat_mnozstvi_navic", "A") == "N")
                        Message.Error(poc);
                    else
                        messageForm = new QuestionForm(Sklad, Uzivatel, poc + " " + Message.GetMessage("GatWMS022529", Services.DecimalOn2Digits(tabPage.Pocet - mn.Stavem) + tabPage.ZIA.MjZakladRefer), "NewEntryParsePocet", true);
                    // The cap applies whether an error was shown or a question returned. A
                    // returned question form skips NewEntryCreateStop.
                    tabPage.PocetNavic = tabPage.Pocet - mn.Stavem;
                    tabPage.Pocet = mn.Stavem;
                    tabPage.PocetJednotka = tabPage.Pocet / tabPage.ZIA.PrepocetMj;
                }
            }

            messageForm ??= NewEntryCreateStop(tabPage);
            return messageForm;
        }
    }
}
