using System;
using System.Collections.Generic;
using System.Data;
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using System.Drawing;
using Noris.Repo;
using System.Linq;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.WMS {

    /// <summary>
    /// Scanner form function for one issue document. Most of its state lives in the fields below,
    /// and each event handler refreshes that state from the database.
    /// </summary>
    [Serializable]
    public class F22128 : FDoklad
    {
        /// <summary>
        /// Set in Start from the parameter kontrolovat_balici_predpis. Only the value "A", which is
        /// also the default, turns it on. When on, a packing rule that differs from the issue
        /// document's rule is reported on the first pallet and on each later pallet scan.
        /// </summary>
        private bool _kontrolovatBaliciPredpis;
        /// <summary>
        /// Set in _NacteniVydejky from the organization's crossscan value ("A" means on). When off,
        /// only internal pallets are scanned, each item takes its quantity from the pallet, and the
        /// external inputs are never added to the form.
        /// </summary>
        private bool _crossScan;
        /// <summary>
        /// True when the issue document has at least one unflagged KLT-level EDI label. It enables
        /// the KLT tab and inputs, turns a GLT quantity mismatch into a warning instead of an
        /// error, and delays closing a pallet until its KLT labels are paired.
        /// </summary>
        private bool _kltExistuje;
        /// <summary>
        /// True when the combined count of KLT and GLT labels is within the limit_hromadny_tisk
        /// parameter. It selects one batch print at the first item instead of a print per pallet in
        /// _ZalozPolozku.
        /// </summary>
        private bool _hromadnyTiskStitku;
        private int _baliciPredpis;
        /// <summary>
        /// Quantity of the issue document item. It is compared with the sum of pocet_jednotka over
        /// the WMS items to decide whether the document is fully loaded.
        /// </summary>
        private decimal _pocetCelkem;
        /// <summary>
        /// Record number of the WMS item created for the current internal pallet, or 0 when there
        /// is none. It is passed to the browses as wms_polozka through FuserData.
        /// </summary>
        private int _aktivniPolozka;
        /// <summary>
        /// Id of the external GLT EDI label paired with the current pallet. It is 0 until the
        /// external GLT is scanned and is reset to 0 when the pallet is finished.
        /// </summary>
        private int _glt;
        private Label _zboziLabel;
        private Label _pocetLabel;
        private Label _nactenoLabel;
        private Input _gltIntInput;
        private Input _gltExtInput;
        private Input _kltIntInput;
        private Input _kltExtInput;
        private Button _ukoncitBtn;
        private Button _ukoncitDalsiBtn;
        private TabPage _pageTabKlt;
        private TabPage _pageTabGlt;
        private string _zboziText = "";
        /// <summary>
        /// The internal KLT code and its quantity, kept from the internal KLT scan until the
        /// matching external KLT scan consumes them in _SparujKlt. The text is cleared after that
        /// scan.
        /// </summary>
        private string _kltIntText = "";
        private decimal _kltIntPocet = 0;

        #region Inicializace

        public F22128(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
            { }

        protected override bool HledatRozpracovane() => true;

        #endregion Inicializace

        #region StartFunctionality

        /// <summary>
        /// Shows one of two first forms. For a new document it opens the SelectPodklad list built
        /// by _GetSelectPodklad, and the choice comes back through ZpracujUdalostComeBack. For a
        /// document already in progress it calls CreateNewWmsDocument directly.
        /// </summary>
        protected override SwiftForm Start()
        {
            SwiftForm newForm = null;
            _LogWriteInfo("Start");
            // Any parameter value other than "A" disables the packing rule check.
            _kontrolovatBaliciPredpis = "A" == GetParametr("kontrolovat_balici_predpis", "A");
            _LogWriteInfo("Kontrola balicího předpisu je" + (_kontrolovatBaliciPredpis ? "zapnuta." : "vypnuta."));
            if (this.WmsDoklad == 0)
            {
                _LogWriteInfo("Výběr výdejky");
                // UserData carries FuserData, so the wms_polozka key is present even in the
                // selection list.
                var config = new SelectForm.Config(_GetSelectPodklad(), SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr výdejky") { UserData = this.FuserData() };
                newForm = new SelectForm(Sklad, Uzivatel, "SelectPodklad", config);
            }
            else
            {
                _LogWriteInfo("Načtení rozpracovaného dokladu");
                newForm = CreateNewWmsDocument();
            }
            return newForm;
		}

        /// <summary>
        /// For a new document, creates the first WMS item from the pallet chosen in
        /// KontrolaPredpisu and, with cross-scan and batch printing, prints all labels once. For a
        /// resumed document, it reads the issue document again and restores the active item and GLT
        /// from the item that belongs to the current Zasilka.
        /// </summary>
        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            if (newWmsDocument)
            {
                // Zasilka is set from the first pallet scan in KontrolaPredpisu. A null or 0 value
                // means that scan did not happen.
                if (Zasilka is null or 0) _LogError("Nebylo vybráno první balení.");
                else
                {
                    _aktivniPolozka = _ZalozPolozku();
                    if (_crossScan && _hromadnyTiskStitku) _TiskStitkuHromadne();
                }
            }
            else
            {
                _NacteniVydejky();
                // Zasilka ?? 0 keeps the query valid when no pallet is current; in that case it
                // matches no item.
                var dsPolozka = SqlSelect.RetrieveDatastore(
                    $"select cislo_nonsubjektu, baleni from lcs.wms_polozka_22 where wms_doklad = {Format.ToSql(this.WmsDoklad)} and uz_id1 = {Format.ToSql(Zasilka ?? 0)}");
                // Only an exact single match restores the state. With zero or several rows, both
                // values go back to 0, so the form expects the next step from the internal pallet
                // onward.
                if(dsPolozka.RowCount() == 1)
                {
                    _aktivniPolozka = dsPolozka.GetItemInt32(0, "cislo_nonsubjektu");
                    _glt = dsPolozka.GetItemInt32(0, "baleni");
                }
                else
                {
                    _aktivniPolozka = 0;
                    _glt = 0;
                }
            }
            return base.AfterNewWmsDocument(newWmsDocument);
        }

        /// <summary>
        /// Builds the controls once. All four inputs are always created, because ReLoadSelectedPage
        /// sets their text and visibility, but the external and KLT inputs are only placed on the
        /// form with cross-scan. The KLT tab exists only with cross-scan and at least one KLT
        /// label, so _pageTabKlt stays null otherwise.
        /// </summary>
        protected override void Finalizace()
        {
            this.MakePanels(true);
            var userData = this.FuserData();

            _zboziLabel = new Label("zbozi");
            this.Head.AddChildControl(_zboziLabel);
            _pocetLabel = new Label("pocet");
            this.Head.AddChildControl(_pocetLabel);
            _nactenoLabel = new Label("nacteno", "Výdejka je načtena v plném množství.") { TextColor = Color.Red, Bold = true };
            this.Head.AddChildControl(_nactenoLabel);

            var inputs = new Inputs(PositionType.Right, 70);
            this.Head.AddChildControl(inputs);
            // TriggerInputChanged makes manual typing raise input_changed, which
            // ZpracujUdalostBody answers with an error. Only code_scanned events are processed.
            _gltIntInput = new Input("input_glt_int", "Int. GLT") { TriggerInputChanged = true };
            _gltExtInput = new Input("input_glt_ext", "Ext. GLT") { TriggerInputChanged = true };
            _kltIntInput = new Input("input_klt_int", "Int. KLT") { TriggerInputChanged = true };
            _kltExtInput = new Input("input_klt_ext", "Ext. KLT") { TriggerInputChanged = true };
            inputs.AddChildControl(_gltIntInput);
            if (_crossScan)
            {
                inputs.AddChildControl(_gltExtInput);
                inputs.AddChildControl(_kltIntInput);
                inputs.AddChildControl(_kltExtInput);
            }

            var buttons = new Buttons(DirectionType.Horizontal);
            this.Tail.InsertChildControl(buttons);
            _ukoncitBtn = new Button("BUT_ukoncit", Message.GetMessage("GatWMS022709"));
            _ukoncitDalsiBtn = new Button("BUT_ukoncit_dalsi", Message.GetMessage("GatWMS022705"));
            buttons.AddChildControl(_ukoncitBtn);
            buttons.AddChildControl(_ukoncitDalsiBtn);

            _pageTabGlt = new TabPage("Palety", true);
            this.TabControl.AddTabPage(_pageTabGlt);
            // _GetSelectGLT depends on _crossScan, so _NacteniVydejky must have run before this
            // point.
            var browsePalety = new WmsBrowse("browse_2", Sklad, _GetSelectGLT(), userData) { EnableSelecting = false, EnableSorting = false };
            _pageTabGlt.AddBrowse(browsePalety);
            if (_crossScan && _kltExistuje)
            {
                _pageTabKlt = new TabPage("KLT", true);
                this.TabControl.AddTabPage(_pageTabKlt);
                var browseKlt = new WmsBrowse("browse_1", Sklad, _GetSelectKLT(), userData) { EnableSelecting = false, EnableSorting = false };
                _pageTabKlt.AddBrowse(browseKlt);
            }
            this.ReLoadSelectedPage();
        }

        /// <summary>
        /// Recomputes everything shown from the database on each call. It checks for over-loading,
        /// clears all inputs, updates the tab counters, and then shows either the finished layout
        /// with the closing buttons or the scanning layout with one enabled input.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            var nacteno = _GetNacteno();
            // For example, with 100 pieces on the document and 120 already summed over the items,
            // this reports an error.
            if(_pocetCelkem < nacteno) _LogError(
                Message.GetMessage("Celkové množství všech načtených balení (%0) by převýšilo množství na výdejce (%1).", nacteno, _pocetCelkem));
            _zboziLabel.Text = "Zboží: " + _zboziText;
            // The format "0.######" drops trailing zeros, so 48.500 shows as 48.5 while up to six
            // decimals remain visible.
            _pocetLabel.Text = $"Načteno/Celkem: {nacteno:0.######} / {_pocetCelkem:0.######}";
            _gltIntInput.Text = "";
            _gltExtInput.Text = "";
            _kltIntInput.Text = "";
            _kltExtInput.Text = "";
            if (_crossScan)
            {
                // Both counts cover the whole document. GLT counts labels with a pallet relation,
                // and KLT counts labels with an internal pallet set.
                var celkemGlt = _PocetGlt(out var nactenoGlt);
                _pageTabGlt.Label = $"GLT {nactenoGlt:0}/{celkemGlt:0}";
                // tab "klt" must be already added (or displayed)
                if (_kltExistuje)
                {
                    var celkemKlt = _PocetKltCelkem(out var nactenoKlt);
                    _pageTabKlt.Label = $"KLT {nactenoKlt:0}/{celkemKlt:0}";
                }
            }
            // Finished means the item quantities add up to exactly the document quantity and, with
            // cross-scan, no EDI label of the document is left in status R.
            if (_pocetCelkem == nacteno && _CrossScanUkoncen())
            {
                _zboziLabel.TextColor = Color.DarkRed;
                _zboziLabel.Bold = false;
                _pocetLabel.TextColor = Color.Green;
                _pocetLabel.Bold = false;
                _nactenoLabel.Invisible = false;
                _gltIntInput.Invisible = true;
                _gltExtInput.Invisible = true;
                _kltIntInput.Invisible = true;
                _kltExtInput.Invisible = true;
                _ukoncitBtn.Invisible = false;
                _ukoncitDalsiBtn.Invisible = false;
            }
            else
            {
                _zboziLabel.TextColor = Color.DarkRed;
                _zboziLabel.Bold = true;
                _pocetLabel.TextColor = Color.Blue;
                _pocetLabel.Bold = true;
                _nactenoLabel.Invisible = true;
                _gltIntInput.Invisible = false;
                _gltExtInput.Invisible = false;
                _kltIntInput.Invisible = !_kltExistuje;
                _kltExtInput.Invisible = !_kltExistuje;
                _ukoncitBtn.Invisible = true;
                _ukoncitDalsiBtn.Invisible = true;
                // All inputs are disabled first, and then exactly one is enabled by walking the
                // pairing state. With no pallet, the internal GLT input is enabled. With a pallet
                // but no GLT, the external GLT input is enabled. With a GLT and unpaired KLT
                // labels, the internal KLT input is enabled. After an internal KLT code is stored,
                // the external KLT input is enabled.
                _gltIntInput.Enabled = false;
                _gltExtInput.Enabled = false;
                _kltIntInput.Enabled = false;
                _kltExtInput.Enabled = false;
                _gltIntInput.Enabled = true;
                // Zasilka is nullable, so the comparison is false for null as well as for 0.
                if(_crossScan && Zasilka > 0)
                {
                    _gltIntInput.Enabled = false;
                    // The current pallet's reference stays visible in the disabled input while its
                    // external labels are scanned.
                    _gltIntInput.Text = SqlSelect.GetReference((int)Zasilka);
                    _gltExtInput.Enabled = true;
                    if(_glt > 0)
                    {
                        _gltExtInput.Enabled = false;
                        _gltExtInput.Text = SqlSelect.GetReference(_glt);
                        if(_kltExistuje)
                        {
                            int celkemKlt, nactenoKlt;
                            // Here the KLT tab label is replaced with counts limited to the KLT
                            // labels under the current GLT's parent, instead of the document-wide
                            // counts set above.
                            celkemKlt = _PocetKlt(out nactenoKlt);
                            _pageTabKlt.Label = $"KLT {nactenoKlt:0} / {celkemKlt:0}";
                            if(nactenoKlt < celkemKlt)
                            {
                                _kltIntInput.Enabled = true;
                                if (!string.IsNullOrEmpty(_kltIntText))
                                {
                                    _kltIntInput.Enabled = false;
                                    _kltIntInput.Text = _kltIntText;
                                    _kltExtInput.Enabled = true;
                                }
                            }
                        }
                    }
                }
                // Focus goes to the first enabled input in the same order that the scan handler
                // uses as a fallback.
                if (_gltIntInput.Enabled) FocusedObject = _gltIntInput;
                else if(_gltExtInput.Enabled) FocusedObject = _gltExtInput;
                else if(_kltIntInput.Enabled) FocusedObject = _kltIntInput;
                else if(_kltExtInput.Enabled) FocusedObject = _kltExtInput;
            }
            // The selected page's browse gets fresh user data so that its :wms_polozka filter
            // follows the current _aktivniPolozka.
            if (TabControl.Controls[TabControl.SelectedIndex] is TabPage page && page.Browse != null)
                page.Browse.BrowseUserData = new SwiftKeyValueList(this.FuserData());
            base.ReLoadSelectedPage();
        }

        /// <summary>
        /// Adds the active item under wms_polozka to the base data. In _GetSelectKLT a value of 0
        /// means no filter, so the KLT list shows every item of the document.
        /// </summary>
        public override KeyValueList FuserData()
        {
            var data = base.FuserData();
            data.Reset("wms_polozka", _aktivniPolozka);
            return data;
        }

        #endregion StartFunctionality

        #region Header

        public override string Title
        {
            // Prefixes the stored title with the issue document's reference in parentheses.
            get => ($"({SqlSelect.GetReference(this.Podklad)}) {_title}");
            set => _title = value;
        }

        #endregion Header

        #region Footer

        /// <summary>
        /// The _pocetCelkem &gt; 0 test keeps a document with zero quantity and no items from
        /// counting as finished, because 0 == 0 would otherwise pass.
        /// </summary>
        protected override bool ShowUkoncitOnClosing() 
        { 
            return _pocetCelkem > 0 && _pocetCelkem == _GetNacteno() && _CrossScanUkoncen(); 
        }
        protected override bool ShowDalsiOnClosing() => ShowUkoncitOnClosing();
        protected override bool ShowStornoOnClosing() => true;

        #endregion Footer

        #region Events management

        /// <summary>
        /// Handles the body events. Typed input is rejected, scans go to the target input's step,
        /// the two finish buttons close the form, and everything else goes to the base class.
        /// ReLoadSelectedPage runs after every branch so the enabled input matches the new state.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
            Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_glt_ext":
                        case "input_klt_ext":
                        case "input_glt_int":
                        case "input_klt_int":
                            _LogError("Číslo balení musí být načteno z čárového kódu.");
                            break;
                    }
                    break;
                case SwiftEvent.code_scanned:
                    // Both values default to an empty string when the event data lacks them.
                    var code = inputParams.GetItemString(0, "code_value", "");
                    var codeType = inputParams.GetItemString(0, "code_type", "");
                    var id = "";
                    // The focused input decides the target. Only when focus is not on an Input
                    // does the first enabled input take the scan, checked in the same order as in
                    // ReLoadSelectedPage.
                    var focusedInput = this.FocusedObject as Input;
                    if (focusedInput == null)
                    {
                        if (_gltIntInput.Enabled) id = _gltIntInput.ID;
                        else if (_gltExtInput.Enabled) id = _gltExtInput.ID;
                        else if (_kltIntInput.Enabled) id = _kltIntInput.ID;
                        else if (_kltExtInput.Enabled) id = _kltExtInput.ID;
                    }
                    if(focusedInput != null) id = focusedInput.ID;
                    if (!string.IsNullOrEmpty(id))
                    {
                        _LogWriteInfo(Message.GetMessage("Načten čárový kód do objektu '%0'.", id), codeType, code);
                        switch (id)
                        {
                            case "input_glt_int":
                                // Internal pallet scan. Zasilka is saved through UpdateDokladu
                                // before the packing rule check and before _ZalozPolozku, which
                                // reads Zasilka and rejects pallets already handled by this
                                // function.
                                this.Zasilka = _NajdiInterniPaletu(code, out var baliciPredpis);
                                this.UpdateDokladu();
                                if (_kontrolovatBaliciPredpis && baliciPredpis != _baliciPredpis) 
                                    _LogError(Message.GetMessage("Balící předpis načtené palety (%0) neodpovídá předpisu výdejky (%1).", SqlSelect.GetReference(baliciPredpis), SqlSelect.GetReference(_baliciPredpis)));
                                _aktivniPolozka = _ZalozPolozku();
                                TabControl.SelectedIndex = TabControl.Controls.IndexOf(_pageTabGlt);
                                break;
                            case "input_glt_ext":
                                // The external GLT belongs to the current item, so an item must
                                // already exist.
                                if (_aktivniPolozka == 0) _LogError("Není načtena interní paletová jednotka.");
                                _SparujGlt(code);
                                if (_pageTabKlt != null) TabControl.SelectedIndex = TabControl.Controls.IndexOf(_pageTabKlt);
                                // Without KLT labels the pallet is complete once its GLT is
                                // paired. Clearing _glt, _aktivniPolozka and Zasilka returns the
                                // form to the internal pallet input for the next pallet.
                                if (!_kltExistuje)
                                {
                                    _glt = 0;
                                    _aktivniPolozka = 0;
                                    this.Zasilka = 0;
                                    this.UpdateDokladu();
                                    TabControl.SelectedIndex = TabControl.Controls.IndexOf(_pageTabGlt);
                                }
                                break;
                            case "input_klt_int":
                                // Only parses and checks the code. Nothing is written until the
                                // matching external KLT is scanned.
                                _kltIntText = _ParsujInterniKlt(code, out _kltIntPocet);
                                break;
                            case "input_klt_ext":
                                // After pairing, the internal KLT text is cleared, so the next KLT
                                // pair starts from the internal input again.
                                _SparujKlt(code);
                                _kltIntText = "";
                                // celkemKlt is the sum of the EDI label quantities already tied to
                                // this internal pallet, and celkemPP is the pallet's own quantity.
                                // The first may not exceed the second.
                                var celkemKlt = SqlSelect.GetDecimal("select sum(pocet) from lcs.edi_etiketa_22 where interni_paletova_jednotka = " + Format.ToSql(this.Zasilka));
                                var celkemPP = SqlSelect.GetDecimal("select mnozstvi from lcs.paletova_jednotka_22 where cislo_subjektu = " + Format.ToSql(this.Zasilka));
                                if (celkemKlt > celkemPP)  _LogError(Message.GetMessage("Množství načtenách externích KLT (%0) převyšuje množství interní paletové jednotky (%1).", celkemKlt, celkemPP));
                                var celkemKltPaletu = _PocetKlt(out var nactenoKlt);
                                // The pallet closes when all KLT labels under its GLT are paired
                                // or when the paired quantity reaches the pallet quantity. For
                                // example, with a pallet of 60 and KLT labels of 20, the third
                                // pair makes 60 == 60 and closes it. The item then gets
                                // pocet_jednotka = celkemKlt, and the pallet state is cleared.
                                if (nactenoKlt == celkemKltPaletu || celkemPP == celkemKlt)
                                {
                                    using (INrsInstance instance = NrsInstance.GetInstance(22265))
                                    {
                                        instance.Retrieve(_aktivniPolozka);
                                        // Checks that the item being written still belongs to the
                                        // current pallet before its quantity is stored.
                                        if (this.Zasilka != instance.Master.GetItemInt32(0, "uz_id1", 0))
                                            _LogError("Aktuální interní paleta neodpovídá aktivní WMS položce.");
                                        instance.DataContainer.SetItem(instance.Master, 0, "pocet_jednotka", celkemKlt);
                                        instance.Update();
                                    }
                                    _glt = 0;
                                    _aktivniPolozka = 0;
                                    this.Zasilka = 0;
                                    this.UpdateDokladu();
                                    TabControl.SelectedIndex = TabControl.Controls.IndexOf(_pageTabGlt);
                                }
                                break;
                        }
                    }
                    else _LogError("Žádný objekt na formuláři nepodporuje načítání čárového kódu.");
                    break;
                case SwiftEvent.button_clicked:
                    _LogWriteInfo("Stisknuto tlačítko", "ID: " + objectId, null);
                    switch(objectId)
                    {
                        case "BUT_ukoncit":
                        case "BUT_ukoncit_dalsi":
                            // Both buttons close the form and hand the answer to the close dialog.
                            // If Realizace(true) returns no child form, BUT_ukoncit_dalsi resets
                            // and looks for the next document in progress, but only when the WMS
                            // document's Stav attribute is "R".
                            closed = true;
                            var form = this.GetCloseDialog();
                            if (objectId == "BUT_ukoncit_dalsi")
                                form.FlowParams.Reset("answer", "Ukoncit&Dalsi");
                            else
                                form.FlowParams.Reset("answer", "Ukoncit");
                            form.ChildForm = Realizace(true);
                            outputParams.Reset("RealizaceUkonceni", true);
                            if (form.ChildForm != null) newForm = form;
                            else
                            {
                                if(objectId == "BUT_ukoncit_dalsi" 
                                    && "R" == SqlSelect.GetAttributeString(22264, this.WmsDoklad, "Stav", false))
                                {
                                    Reset();
                                    newForm = this.Rozpracovane(HledatDalsiRozpracovane());
                                }
                            }
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                case SwiftEvent.form_closed:
                    _LogWriteInfo("Konec");
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            this.ReLoadSelectedPage();
        }

        /// <summary>
        /// Runs the flow that starts a new document. SelectPodklad picks the issue document and
        /// asks for the first pallet. KontrolaPredpisu checks that pallet's source and packing rule
        /// and then either creates the WMS document or asks DotazZmenaPredpisu. That answer either
        /// changes the rule or asks for the first pallet again. Cancelling in the first two steps
        /// closes the form.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic,
            SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectPodklad":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The order matters. Podklad must be set before the store is switched, the
                        // issue document is read, and form 4913 is printed, because each of these
                        // steps reads Podklad.
                        this.Podklad = inputParams.GetInt32("value", 0);
                        _LogWriteInfo("Vybrána výdejka");
                        ZmenaSkladuPodlePodkladu(Podklad);
                        _NacteniVydejky();
                        _TiskFormulare4913();
                        newForm = new WmsInputForm(Sklad, Uzivatel, "KontrolaPredpisu", "Interní paletová jednotka", "", "První paletová jednotka pro " + SqlSelect.GetReference(this.Podklad), true, false, true, false);
                    }
                    else
                    {
                        _LogWriteInfo("Zrušen výběr výdejky");
                        closed = true;
                    }
                    break;
                case "KontrolaPredpisu":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The lookup uses the value field, while code_type and code_value are only
                        // logged.
                        var value = inputParams.GetString("value", "");
                        var codeType = inputParams.GetString("code_type", "");
                        var code = inputParams.GetString("code_value", "");
                        _LogWriteInfo("Načten čárový kód", codeType, code);
                        this.Zasilka = _NajdiInterniPaletu(value, out var predpisPaletyPrvni);
                        _LogWriteInfo("Dohledána první paletová jednotka", "Paleta ", SqlSelect.GetReference((int)this.Zasilka));

                        // The source of the product on the pallet's packing rule must equal Zdroj,
                        // which _NacteniVydejky took from the issue document.
                        var mainArtQuery = "select ce.source from lcs.constr_element ce join lcs.balici_predpis_22_hlavicka bp on bp.vyrobek = ce.cislo_subjektu where bp.cislo_subjektu = " + Format.ToSql(predpisPaletyPrvni);
                        var sourcePaletyPrvni = SqlSelect.GetInt32(mainArtQuery);
                        if (sourcePaletyPrvni != Zdroj) _LogError(Message.GetMessage("Zdroj '%0' na paletové jednotce se liší od zdroje '%1' na výdejce.", SqlSelect.GetReference(sourcePaletyPrvni), SqlSelect.GetReference(Zdroj)));
                        if (_kontrolovatBaliciPredpis)
                        {
                            if (predpisPaletyPrvni != _baliciPredpis)
                            {
                                _LogWarning(Message.GetMessage("Balící předpis na paletové jednotce se liší od balícího předpisu na výdejce."));
                                // The pallet's rule is kept in FlowValues so the
                                // DotazZmenaPredpisu branch can apply it after the answer.
                                FlowValues.Reset("NovyBaliciPredpis", predpisPaletyPrvni);
                                newForm = new QuestionForm(this.Sklad, this.Uzivatel, "Balící předpis na paletové jednotce se liší od balícího předpisu na výdejce.\r\nChcete provést změnu balícího předpisu na výdejce?"
                                , "DotazZmenaPredpisu", false);
                            }
                            else
                            {
                                _LogWriteInfo("Úspěšná kontrola balícího předpisu.");
                            }
                        }

                        // newForm is still null only when no question was raised, that is, when
                        // the rules match or the check is off.
                        if (newForm == null) newForm = this.CreateNewWmsDocument();
                    }
                    else closed = true;
                    break;
                case "DotazZmenaPredpisu":
                    // Answers other than "yes" and "no" leave newForm unchanged.
                    switch (inputParams["answer"])
                    {
                        case "yes":
                            var noveReseni = FlowValues.GetInt32("NovyBaliciPredpis", 0);
                            if (noveReseni == 0) _LogError("Nebyl předán nový balící předpis.");
                            newForm = _ZmenaBalicihoPredpisu(noveReseni);
                            break;
                        case "no":
                            _LogWarning("Změna balícího předpisu zamítnuta.");
                            newForm = new WmsInputForm(this.Sklad, this.Uzivatel, "KontrolaPredpisu", "Interní paletová jednotka", "", "První paletová jednotka pro " + SqlSelect.GetReference(this.Podklad), true, false, true, false);
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        #endregion Events management

        #region Funkční metody

        /// <summary>
        /// Writes the new packing rule onto the issue document item, runs the two server functions
        /// named below, reads the document again and reprints form 4913. Whether it succeeds or
        /// fails, it returns the first-pallet input form so the pallet is scanned again under the
        /// current rule.
        /// </summary>
        private SwiftForm _ZmenaBalicihoPredpisu(int novyPredpis)
        {
            try
            {
                using (INrsInstance instance = NrsInstance.GetInstance(211))
                {
                    instance.Retrieve(this.Podklad);
                    // Only the first entry row of the issue document receives the new rule, which
                    // matches _NacteniVydejky expecting exactly one item row.
                    instance.DataContainer.SetRelation(instance.Entries, 0, "lcs_uda_sk_polozka_balici_predpis", novyPredpis);
                    instance.Update();
                }
                using (var cowley = NrsCowley.GetCowley(211, "AtekVydejkaObalu", SqlSelect.GetFolderNumber(this.Podklad), true))
                {
                    cowley.Initialize(this.Podklad, Caller.Cowley);
                    cowley.ParamsOK = true;
                    cowley.Run();
                }
                using (var cowley = NrsCowley.GetCowley(211, "AtekGenerateStitkyAsnVydejka", SqlSelect.GetFolderNumber(this.Podklad), true))
                {
                    cowley.Initialize(this.Podklad, Caller.Cowley);
                    cowley.ParamsOK = true;
                    cowley.Run();
                }
                _LogWriteInfo("Byla provedena změna balícího předpisu na výdejce.");
                _NacteniVydejky();
                _TiskFormulare4913();
                _LogInfo("Byla provedena změna balícího předpisu na výdejce. Načtěte znovu první paletovou jednotku.");
            }
            catch(Exception)
            {
                _LogError("Nepodařilo se změnit balící předpis na výdejce.", true);
            }
            return new WmsInputForm(this.Sklad, this.Uzivatel, "KontrolaPredpisu", "Interní paletová jednotka", "", "První paletová jednotka pro " + SqlSelect.GetReference(this.Podklad), true, false, true, false);
        }

        /// <summary>
        /// načte interní paletu a vrátí číslo subjektu
        /// </summary>
        private int _NajdiInterniPaletu(string qrCode, out int baliciPredpis)
        {
            // The code is split on '|' and needs at least four parts. Part 0 is the pallet
            // reference and part 3 is the packing rule reference; any fields in between are
            // ignored. The method returns the pallet's subject number, or 0 when decoding fails.
            var cislo_pp = 0;
            baliciPredpis = 0;
            var parts = qrCode.Split('|');
            if (parts.Length > 3)
            {
                var reference = parts[0];
                var p1 = new DbParameter("@reference", reference);
                var dsPP = SqlSelect.RetrieveDatastore(
@"select pj.cislo_subjektu, pj.typ_stitku
from lcs.paletova_jednotka_22 pj
join lcs.subjekty s on s.cislo_subjektu = pj.cislo_subjektu
where s.reference_subjektu = @reference", p1);
                // The pallet reference must match exactly one pallet, and row 0 is read
                // afterwards.
                if (dsPP.RowCount() != 1) _LogError(Message.GetMessage("Nepodařilo se dohledat právě jednu (ale %0) paletovou jednotku s referencí '%1'.", dsPP.RowCount().ToString(), reference));
                cislo_pp = dsPP.GetItemInt32(0, 0);
                var typ_stitku = dsPP.GetItemString(0, "typ_stitku", "");
                // Only pallets whose typ_stitku is "I" are accepted.
                if (typ_stitku != "I") _LogError(Message.GetMessage("Načtená paletová jednotka (%0) není typu 'Interní'.", reference));
                // With cross-scan, a pallet that already has an EDI label linked through relation
                // 24970, the same relation _SparujGlt creates, is refused.
                if (_crossScan)
                {
                    p1 = new DbParameter("@cs", cislo_pp);
                    const string EdiEtiketa_PaletaRelation = "24970";
                    string sqlEdiEtiketa = $"select top 1 vs.cislo_subjektu \r\nfrom lcs.vztahysubjektu vs \r\nwhere vs.cislo_vztahu = {EdiEtiketa_PaletaRelation} and vs.cislo_vztaz_subjektu = @cs";
                    var cs_klt = SqlSelect.GetInt32(sqlEdiEtiketa, 0, p1);
                    if (cs_klt > 0) _LogError(Message.GetMessage("Načtená paletová jednotka (%0) již má přiřazenou externí EDI etiketu.", reference));
                }
                var predpis = parts[3];
                p1 = new DbParameter("@reference", predpis);
                var dsPB = SqlSelect.RetrieveDatastore(
@"select bp.cislo_subjektu
from lcs.balici_predpis_22_hlavicka bp
join lcs.subjekty s on s.cislo_subjektu = bp.cislo_subjektu
where s.reference_subjektu = @reference", p1);
                // The packing rule reference from part 3 must also match exactly one record, and
                // its number is returned through baliciPredpis.
                if (dsPB.RowCount() != 1) _LogError(Message.GetMessage("Nepodařilo se dohledat právě jeden (ale %0) Balící předpis s referencí '%1'.", dsPB.RowCount().ToString(), predpis));
                baliciPredpis = dsPB.GetItemInt32(0, 0);
            }
            else _LogError(Message.GetMessage("Nepodařilo se dekódovat strukturu čárového kódu interní palety: '%0'.", qrCode));
            return cislo_pp;
        }

        private string _ParsujInterniKlt(string qrCode, out decimal pocet)
        {
            // The internal KLT code must have at least six '|' parts. Part 1 is the quantity and
            // part 5 is the KLT unit code. The unit code must differ from the current pallet's
            // reference, start with it, and not already be stored on any EDI label. For example,
            // with pallet P100, the code P100-1 passes, while P100 and Q1 fail.
            pocet = 0;
            string kltJednotka = "";
            var parts = qrCode.Split('|');
            if (parts.Length > 5)
            {
                var pocetStr = parts[1];
                try
                {
                    // Convert.ToDecimal parses with the current culture, so the decimal separator
                    // in the code must match it.
                    pocet = Convert.ToDecimal(pocetStr);
                }
                catch
                {
                    _LogError(Message.GetMessage("Řetězec '%0' reprezentující množství se nepodařilo se převést na číslo.", pocetStr));
                }
                kltJednotka = parts[5];
                var glt = SqlSelect.GetReference((int)this.Zasilka);
                if (kltJednotka == glt) _LogError(Message.GetMessage("Štítek vnitřního balení (%0) se musí lišit od štítku vnějšího balení.", kltJednotka));
                if (!kltJednotka.StartsWith(glt)) _LogError(Message.GetMessage("Štítek vnitřního balení (%0) neodpovídá štítku vnějšího balení(%1).", kltJednotka, glt));
                var kltRefer = new DbParameter("@kltRefer", kltJednotka);
                const string sqlUzityKlt = "select top 1 cislo_subjektu from lcs.edi_etiketa_22 where interni_balici_jednotka = @kltRefer";
                var cs_klt = SqlSelect.GetInt32(sqlUzityKlt, 0, kltRefer);
                if (cs_klt > 0) _LogError(Message.GetMessage("Interní balicí jednotka (%0) již byla použita.", kltJednotka));
            }
            else _LogError(Message.GetMessage("Nepodařilo se dekódovat strukturu čárového kódu interního štítku vnitřního balení: '%0'.", qrCode));
            return kltJednotka;
        }


        /// <summary>
        /// napáruje glt ediEtiketu na paletovou jednotku
        /// </summary>
        private void _SparujGlt(string qrCode)
        {
            // Pairs an external GLT label with the current pallet. The label is looked up only
            // among EDI labels whose parent is linked to this issue document by relation 24274.
            // Codes starting with "[)>" are matched against the four stored barcode texts, and any
            // other code goes through ParseUnitCode and is matched to the label reference.
            var p1 = new DbParameter("@code", qrCode);
            var p2 = new DbParameter("@vydejka", this.Podklad);
            var dataset = 
@"select e.cislo_subjektu, e.uroven, e.nadrazena, e.pocet
from lcs.edi_etiketa_22 e
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24274 and vs.cislo_vztaz_subjektu = e.nadrazena
where vs.cislo_subjektu = @vydejka
";
            if (qrCode.StartsWith("[)>"))
            {
                dataset +=
@"and @code in (e.barcode1_text, e.barcode2_text, e.barcode3_text, e.barcode4_text)";
            }
            else
            {
                var parsed = ParseUnitCode(qrCode);
                // The parameter value is replaced, so @code carries the parsed reference instead
                // of the raw scan.
                p1.Value = parsed;
                dataset +=
@"and e.reference_subjektu = @code";
            }
            var ds = SqlSelect.RetrieveDatastore(dataset, p1, p2);
            if (ds.RowCount() != 1) _LogError(Message.GetMessage("K výdejce se nepodařilo se dohledat právě jednu (ale %0) EDI jednotku s kódem '%1'.", ds.RowCount().ToString(), qrCode));
            _glt = ds.GetItemInt32(0, 0);
            if (ds.GetItemString(0, "uroven", "") != "P") _LogError("Načtená EDI jednotka není typu 'GLT'.");
            // The label quantity is compared with the pallet's mnozstvi. When KLT labels exist,
            // the KLT quantities already paired under the same parent are subtracted first. For
            // example, a GLT of 100 with 40 already paired matches a pallet of 60.
            var pocet = ds.GetItemDecimal(0, "pocet");
            var pocetVydejky = SqlSelect.GetAttributeDecimal(22481, (int)this.Zasilka, "mnozstvi");
            if (this._kltExistuje)
            {
                var cs_nad = ds.GetItemInt32(0, "nadrazena");
                dataset = "select sum(pocet) from lcs.edi_etiketa_22 e where e.nadrazena = " + Format.ToSql(cs_nad) + " and interni_balici_jednotka is not null";
                var odecist = SqlSelect.GetDecimal(dataset);
                pocet -= odecist;
            }

            if(pocet != pocetVydejky)
            {
                var zprava = Message.GetMessage("Zbývající množství (%0) na externí GLT se liší od množství (%1) na interní paletě.", pocet.ToString("0.######"), pocetVydejky.ToString("0.######"));
                // With KLT labels a mismatch is only a warning, because the item quantity is set
                // later from the paired KLT labels.
                if (_kltExistuje) _LogWarning(zprava);
                else _LogError(zprava);
            }

            // Checks that the active item belongs to the pallet, gives the EDI label relation
            // 24970 to the pallet with status C, and links the item to the label through baleni.
            // Only without KLT labels does the item take the GLT quantity directly.
            using (var instanceWms = NrsInstance.GetInstance(22265))
            {
                instanceWms.Retrieve(_aktivniPolozka);
                if (this.Zasilka != instanceWms.Master.GetItemInt32(0, "uz_id1", 0)) 
                    _LogError("Aktuální interní paleta neodpovídá aktivní WMS položce.");
                using (var instanceEta = NrsInstance.GetInstance(22528))
                {
                    instanceEta.Retrieve(_glt);
                    instanceEta.DataContainer.AddDynamicRelation(24970, (int)this.Zasilka, RelationSide.Left);
                    instanceEta.DataContainer.SetItem(instanceEta.Master, 0, "status_etikety", "C");
                    instanceEta.Update();
                }
                instanceWms.DataContainer.SetRelation(instanceWms.Master, 0, "baleni", _glt);
                if (!_kltExistuje)
                    instanceWms.DataContainer.SetItem(instanceWms.Master, 0, "pocet_jednotka", pocet);
                instanceWms.Update();
            }
        }


        /// <summary>
        /// napáruje klt ediEtiketu na paletovou jednotku
        /// </summary>
        private void _SparujKlt(string qrCode)
        {
            // Pairs an external KLT label with the current pallet and with the internal KLT code
            // from the previous scan. The label is looked up the same way as in _SparujGlt. It
            // must be at KLT level, not yet tied to a pallet, under the same parent as _glt, and
            // equal in quantity to _kltIntPocet.
            if (_glt == 0) _LogError("Nebyla načtena externí GLT paleta.");
            var p1 = new DbParameter("@code", qrCode);
            var p2 = new DbParameter("@vydejka", this.Podklad);
            var dataset = 
@"select e.cislo_subjektu, e.uroven, e.nadrazena, e.interni_paletova_jednotka, pocet
from lcs.edi_etiketa_22 e
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24274 and vs.cislo_vztaz_subjektu = e.nadrazena
where vs.cislo_subjektu = @vydejka
";
            if (qrCode.StartsWith("[)>"))
            {
                dataset +=
@"and @code in (e.barcode1_text, e.barcode2_text, e.barcode3_text, e.barcode4_text)";
            }
            else
            {
                var parsed = ParseUnitCode(qrCode);
                p1.Value = parsed;
                dataset +=
@"and e.reference_subjektu = @code";
            }
            var ds = SqlSelect.RetrieveDatastore(dataset, p1, p2);
            if (ds.RowCount() != 1) _LogError(Message.GetMessage("Nepodařilo se dohledat právě jednu (ale %0) EDI jednotku s kódem '%1'.", ds.RowCount().ToString(), qrCode));
            var idKlt = ds.GetItemInt32(0, 0);
            if (ds.GetItemString(0, "uroven", "") != "K") _LogError("Načtená EDI jednotka není typu 'KLT'.");
            if (ds.GetItemInt32(0, "interni_paletova_jednotka", 0) != 0) _LogError("Načtnená externí KLT již má přiřazenou interní paletu.");
            var cs_nad = ds.GetItemInt32(0, "nadrazena", 0);
            if (cs_nad != SqlSelect.GetInt32("select nadrazena from lcs.edi_etiketa_22 where cislo_subjektu = " + Format.ToSql(_glt)))
                _LogError("Načtený KLT patří k jinému GLT štítku.");
            var pocet = ds.GetItemDecimal(0, "pocet");
            if (pocet != _kltIntPocet)
                _LogError(Message.GetMessage("Množství (%0) na externím KLT se liší od množství (%1) na interním štítku.", pocet.ToString("0.######"), _kltIntPocet.ToString("0.######")));
            using (var instanceEta = NrsInstance.GetInstance(22528))
            {
                instanceEta.Retrieve(idKlt);
                // Stores the pallet, the internal KLT code and status C. _CrossScanUkoncen counts
                // only labels still in status R as open.
                instanceEta.DataContainer.SetRelation(instanceEta.Master, 0, "interni_paletova_jednotka", this.Zasilka);
                instanceEta.DataContainer.SetItem(instanceEta.Master, 0, "interni_balici_jednotka", _kltIntText);
                instanceEta.DataContainer.SetItem(instanceEta.Master, 0, "status_etikety", "C");
                instanceEta.Update();
            }
        }

        /// <summary>
        /// Returns the number of unflagged GLT-level labels under the document's parents, and
        /// through nacteno how many of them have a relation 24970 to a pallet. Distinct counts keep
        /// extra relation rows from inflating either number.
        /// </summary>
        private int _PocetGlt(out int nacteno)
        {
            var p1 = new DbParameter("@cs", this.Podklad);
            var query =
@"SELECT count(distinct e.cislo_subjektu) celkem , count(distinct vs1.cislo_subjektu) nacteno
FROM lcs.vztahysubjektu vs
JOIN lcs.edi_etiketa_22 e ON e.nadrazena = vs.cislo_vztaz_subjektu 
LEFT OUTER JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 24970 and vs1.cislo_subjektu = e.cislo_subjektu
WHERE vs.cislo_vztahu = 24274
AND e.uroven = 'P'
AND isnull(e.flags, '') <> 'X'
AND vs.cislo_subjektu = @cs";
            var ds = SqlSelect.RetrieveDatastore(query, p1);
            nacteno = ds.GetItemInt32(0, 1);
            return ds.GetItemInt32(0, 0);
        }

        /// <summary>
        /// Counts the unflagged KLT labels that share the current GLT's parent, and through nacteno
        /// those already tied to an internal pallet.
        /// </summary>
        private int _PocetKlt(out int nacteno)
        {
            var p1 = new DbParameter("@glt", _glt);
            var query =
@"SELECT count(*) pocet_klt, sum(iif(klt.interni_paletova_jednotka>0, 1, 0)) nacteno_klt
FROM lcs.edi_etiketa_22 klt
JOIN lcs.edi_etiketa_22 glt ON klt.nadrazena = glt.nadrazena
WHERE klt.uroven = 'K'
AND isnull(klt.flags, '') <> 'X'
AND glt.cislo_subjektu = @glt";
            var ds = SqlSelect.RetrieveDatastore(query, p1);
            nacteno = ds.GetItemInt32(0, 1);
            return ds.GetItemInt32(0, 0);
        }

        /// <summary>
        /// Same as _PocetKlt, but over every parent linked to the issue document by relation 24274
        /// instead of a single GLT.
        /// </summary>
        private int _PocetKltCelkem(out int nacteno)
        {
            var p1 = new DbParameter("@cs", this.Podklad);
            var query =
@"SELECT count(*) pocet_klt, sum(iif(klt.interni_paletova_jednotka>0, 1, 0)) nacteno_klt
FROM lcs.vztahysubjektu vs
JOIN lcs.edi_etiketa_22 klt ON klt.nadrazena = vs.cislo_vztaz_subjektu 
WHERE vs.cislo_vztahu = 24274
AND klt.uroven = 'K'
AND isnull(klt.flags, '') <> 'X'
AND vs.cislo_subjektu = @cs";
            var ds = SqlSelect.RetrieveDatastore(query, p1);
            nacteno = ds.GetItemInt32(0, 1);
            return ds.GetItemInt32(0, 0);
        }

        /// <summary>
        /// načte výdejku a ověří
        /// </summary>
        private void _NacteniVydejky()
        {
            // Reads the issue document and its single item, checks its states, and fills the
            // fields that the rest of the flow depends on: _crossScan, _baliciPredpis, Zdroj,
            // _zboziText, _pocetCelkem, _kltExistuje and _hromadnyTiskStitku. It must run before
            // Finalizace and before any item is created.
            var dsVydejka = SqlSelect.RetrieveDatastore(
@"SELECT 
h.stav,
h.uzivatelsky_stav,
p.zdroj,
p.pocet,
kks.reference_subjektu,
kks.nazev_subjektu,
uda_o.crossscan,
uda_p.balici_predpis
FROM lcs.sk_hlavicka h
JOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.uda_sk_polozka uda_p ON uda_p.cislo_objektu = p.cislo_objektu
LEFT OUTER JOIN lcs.uda_organizace uda_o ON uda_o.cislo_subjektu = h.organizace
WHERE h.cislo_subjektu = " + Format.ToSql(this.Podklad));

            // A row count other than one means the document does not have exactly one item, which
            // the single-row reads below assume.
            if (dsVydejka.RowCount() != 1)
                _LogContextError(Message.GetMessage("Výdejka '%0' nemá právě jeden (ale %1) řádek.", SqlSelect.GetReference(this.Podklad), dsVydejka.RowCount().ToString()));
            if ("0" != dsVydejka.GetItemString(0, "stav", ""))
                _LogContextError(Message.GetMessage("Výdejka '%0' není ve stavu 'Zavedeno'.", SqlSelect.GetReference(this.Podklad)));
            _crossScan = "A" == dsVydejka.GetItemString(0, "crossscan", "N");
            if (!_crossScan) _LogWarning("Odběratel nemá nastaven CrossScan.");
            var uzivatelsky_stav = dsVydejka.GetItemString(0, "uzivatelsky_stav", "");
            _baliciPredpis = dsVydejka.GetItemInt32(0, "balici_predpis", 0);
            if (_baliciPredpis == 0) _LogContextError(Message.GetMessage("Na položce výdejky '%0' není zadán balicí předpis.", SqlSelect.GetReference(this.Podklad)));
            // A new document must be in user state "10" and supplies Zdroj. A resumed one must be
            // in state "20" and must still have the source stored on the WMS document.
            if (this.WmsDoklad == 0)
            {
                if (uzivatelsky_stav != "10")
                    _LogContextError(Message.GetMessage("Výdejka '%0' není v uživatelském stavu '%1'.", SqlSelect.GetReference(this.Podklad), EditStyles.GetValuatedAttributeDisplayValue(211, SqlSelect.GetFolderNumber(this.Podklad), "uzivatelsky_stav", "10")));
                Zdroj = dsVydejka.GetItemInt32(0, "zdroj");
            }
            else
            {
                if (uzivatelsky_stav != "20")
                    _LogContextError(Message.GetMessage("Výdejka '%0' není v uživatelském stavu '%1'.", SqlSelect.GetReference(this.Podklad), EditStyles.GetValuatedAttributeDisplayValue(211, SqlSelect.GetFolderNumber(this.Podklad), "uzivatelsky_stav", "20")));
                if (this.Zdroj != dsVydejka.GetItemInt32(0, "zdroj"))
                    _LogContextError(Message.GetMessage("Zdroj na výdejce (%0) neodpovídá zdroji (%1) na rozpracovaném WMS dokladě.", SqlSelect.GetReference(dsVydejka.GetItemInt32(0, "zdroj")), SqlSelect.GetReference(this.Zdroj)));
            }
            _zboziText = dsVydejka.GetItemString(0, "reference_subjektu", "") + " - " + dsVydejka.GetItemString(0, "nazev_subjektu", "");
            _pocetCelkem = dsVydejka.GetItemDecimal(0, "pocet", 0);

            int nacteno;
            int celkemKlt = _PocetKltCelkem(out nacteno);
            _kltExistuje = celkemKlt > 0;
            // For example, with the default limit of 24, a document with 20 KLT and 3 GLT labels
            // (23 in total) gets one batch print. Convert.ToInt32 throws on a non-numeric
            // parameter value.
            int limit = Convert.ToInt32(GetParametr("limit_hromadny_tisk", "24"));
            _hromadnyTiskStitku = celkemKlt + _PocetGlt(out nacteno) <= limit;
            _LogWriteInfo("Proběhlo dohledání a načtení výdejky,");
        }

        /// <summary>
        /// Prints form 4913 for the issue document the number of times set in
        /// pocet_kopii_formular_4913, and a value of 0 turns printing off. The configured printer
        /// is mapped for the current store and must be a server printer. Only the 4913 flag is set
        /// to "A" in the call.
        /// </summary>
        private void _TiskFormulare4913()
        {
            var pocetKopii = Convert.ToInt32(GetParametr("pocet_kopii_formular_4913", "1"));
            if (pocetKopii != 0)
            {
                string tiskarna4913 = GetParametr("tiskarna_formular_4913", "");
                try
                {
                    if (string.IsNullOrEmpty(tiskarna4913)) _LogError("V konfiguraci funkce není zadána tiskárna pro formulář 4913.");
                    tiskarna4913 = WmsGlobals.GetPrinterName(tiskarna4913, this.Sklad);
                    if (string.IsNullOrEmpty(tiskarna4913)) _LogError("Pro aktuálního uživatele a sklad se nepodařilo namapovat WMS tiskárnu pro formulář 4913.");
                    if (!WmsGlobals.IsServerPrinter(tiskarna4913)) _LogError(Message.GetMessage("Tiskárna '%0' pro formulář 4913 není dostupná pro aplikační server.", tiskarna4913));
                    using (var cowley = NrsCowley.GetCowley(211, "AtekPrintVydejkaDoc", SqlSelect.GetFolderNumber(this.Podklad), true))
                    {
                        cowley.Initialize(this.Podklad, Caller.Cowley);
                        cowley.Params.SetItem(0, "server_print", "A");
                        cowley.Params.SetItem(0, "tiskarna_dokumentace", tiskarna4913);
                        cowley.Params.SetItem(0, "preview", "N");
                        cowley.Params.SetItem(0, "print_stitky", "N");
                        cowley.Params.SetItem(0, "print_format", "N");
                        cowley.Params.SetItem(0, "print_a4", "N");
                        cowley.Params.SetItem(0, "print_4912", "N");
                        cowley.Params.SetItem(0, "print_4913", "A");
                        cowley.Params.SetItem(0, "print_4913_copies", pocetKopii);
                        cowley.ParamsOK = true;
                        cowley.Run();
                    }
                }
                catch (Exception)
                {
                    _LogError("Nepodařilo se provést tisk formuláře 4913.");
                }
                // This log line comes after the try/catch, so it runs even when the catch has
                // reported a failure.
                _LogWriteInfo(Message.GetMessage("Proběhl tisk formuláře 4913 na tiskárnu '%0'.", tiskarna4913));
            }
            else _LogWriteInfo("Tisk formuláře 4913 byl deaktivován v konfiguraci WMS funkce.");
        }

        /// <summary>
        /// Prints every label of the issue document in one call, using the configured GLT and KLT
        /// printers. It is reached only from AfterNewWmsDocument, when cross-scan is on and the
        /// label count is within the limit.
        /// </summary>
        private void _TiskStitkuHromadne()
        {
            try
            {
                string priorityTiskarnaGlt = GetParametr("tiskarna_glt", "");
                if (string.IsNullOrEmpty(priorityTiskarnaGlt)) _LogError("V konfiguraci funkce není zadána tiskárna pro GLT štítky.");
                priorityTiskarnaGlt = WmsGlobals.GetPrinterName(priorityTiskarnaGlt, this.Sklad);
                if (string.IsNullOrEmpty(priorityTiskarnaGlt)) _LogError("Pro aktuálního uživatele a sklad se nepodařilo namapovat WMS tiskárnu pro GLT štítky.");
                if (!WmsGlobals.IsServerPrinter(priorityTiskarnaGlt)) _LogError(Message.GetMessage("Tiskárna '%0' pro GLT štítky není dostupná pro aplikační server.", priorityTiskarnaGlt));
                string tiskarnaKlt = GetParametr("tiskarna_klt", "");
                if (string.IsNullOrEmpty(tiskarnaKlt)) _LogError("V konfiguraci funkce není zadána tiskárna pro KLT štítky.");
                tiskarnaKlt = WmsGlobals.GetPrinterName(tiskarnaKlt, this.Sklad);
                if (string.IsNullOrEmpty(tiskarnaKlt)) _LogError("Pro aktuálního uživatele a sklad se nepodařilo namapovat WMS tiskárnu pro KLT štítky.");
                if (!WmsGlobals.IsServerPrinter(tiskarnaKlt)) _LogError(Message.GetMessage("Tiskárna '%0' pro KLT štítky není dostupná pro aplikační server.", tiskarnaKlt));
                var printA4 = GetParametr("print_a4", "N");
                using (var cowley = NrsCowley.GetCowley(211, "AtekPrintVydejkaDoc", SqlSelect.GetFolderNumber(this.Podklad), true))
                {
                    cowley.Initialize(this.Podklad, Caller.Cowley);
                    cowley.Params.SetItem(0, "server_print", "A");
                    cowley.Params.SetItem(0, "tiskarna", priorityTiskarnaGlt);
                    cowley.Params.SetItem(0, "tiskarna_klt", tiskarnaKlt);
                    cowley.Params.SetItem(0, "preview", "N");
                    cowley.Params.SetItem(0, "print_stitky", "A");
                    cowley.Params.SetItem(0, "print_format", "N");
                    cowley.Params.SetItem(0, "print_a4", printA4);
                    cowley.Params.SetItem(0, "print_4912", "N");
                    cowley.Params.SetItem(0, "print_4913", "N");
                    cowley.ParamsOK = true;
                    cowley.Run();
                }
                _LogInfo(Message.GetMessage("Proběhl hromadný tisk štítků pro celou výdejku."));
            }
            catch (Exception)
            {
                _LogError("Nepodařilo se provést hromadný tisk štítků pro celou výdejku.");
            }
        }

        /// <summary>
        /// Prints the labels of one pallet unit: the lowest-numbered pallet unit linked to the
        /// issue document whose unflagged GLT label has no relation 24970 to a pallet yet. It is
        /// called once per created item when batch printing is off.
        /// </summary>
        private void _TiskStitkuJednotlive()
        {
            //nalezení čísla asn
            try
            {
                var pS1 = new DbParameter("@podklad", this.Podklad);
                const string sqlNextAsn =
@"
SELECT TOP 1 pj.cislo_subjektu 
FROM lcs.paletova_jednotka_22 pj
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24274 AND vs.cislo_vztaz_subjektu = pj.cislo_subjektu
JOIN lcs.edi_etiketa_22 e ON e.nadrazena = pj.cislo_subjektu AND e.uroven = 'P' AND isnull(e.flags, '') <> 'X'
LEFT OUTER JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 24970 AND vs1.cislo_subjektu = e.cislo_subjektu
WHERE vs.cislo_subjektu = @podklad 
AND vs1.cislo_vztaz_subjektu IS NULL
ORDER BY pj.cislo_subjektu 
";
                int nextAsn = SqlSelect.GetInt32(sqlNextAsn, 0, pS1);
                if (nextAsn == 0)
                {
                    _LogError(Message.GetMessage("Nedohledala se další volná EDI paleta pro tisk externích štítků."));
                    Message.Error(sqlNextAsn);
                }
                string priorityTiskarnaGlt = GetParametr("tiskarna_glt", "");
                if (string.IsNullOrEmpty(priorityTiskarnaGlt)) _LogError("V konfiguraci funkce není zadána tiskárna pro GLT štítky.");
                priorityTiskarnaGlt = WmsGlobals.GetPrinterName(priorityTiskarnaGlt, this.Sklad);
                if (string.IsNullOrEmpty(priorityTiskarnaGlt)) _LogError("Pro aktuálního uživatele a sklad se nepodařilo namapovat WMS tiskárnu pro GLT štítky.");
                if (!WmsGlobals.IsServerPrinter(priorityTiskarnaGlt)) _LogError(Message.GetMessage("Tiskárna '%0' pro GLT štítky není dostupná pro aplikační server.", priorityTiskarnaGlt));
                string tiskarnaKlt = GetParametr("tiskarna_klt", "");
                if (string.IsNullOrEmpty(tiskarnaKlt)) _LogError("V konfiguraci funkce není zadána tiskárna pro KLT štítky.");
                tiskarnaKlt = WmsGlobals.GetPrinterName(tiskarnaKlt, this.Sklad);
                if (string.IsNullOrEmpty(tiskarnaKlt)) _LogError("Pro aktuálního uživatele a sklad se nepodařilo namapovat WMS tiskárnu pro KLT štítky.");
                if (!WmsGlobals.IsServerPrinter(tiskarnaKlt)) _LogError(Message.GetMessage("Tiskárna '%0' pro KLT štítky není dostupná pro aplikační server.", tiskarnaKlt));
                using (var cowley = NrsCowley.GetCowley(22481, "AtekPrintPaletaVda", SqlSelect.GetFolderNumber(nextAsn), true))
                {
                    cowley.Initialize(nextAsn, Caller.Cowley);
                    cowley.Params.SetItem(0, "tiskarna_glt", priorityTiskarnaGlt);
                    cowley.Params.SetItem(0, "tiskarna_klt", tiskarnaKlt);
                    cowley.ParamsOK = true;
                    cowley.Run();
                }
                _LogInfo(Message.GetMessage("Proběhl tisk štítků pro jednu paletovou jednotku."));
            }
            catch (Exception)
            {
                _LogError("Nepodařilo se provést tisk štítků pro jednu paletovou jednotku.");
            }
        }

        /// <summary>
        /// Creates the WMS item for Zasilka. A pallet already used by any document of standard
        /// function 22128 is refused. The pallet's source must equal Zdroj. The item gets type "O",
        /// the source, the pallet and the production batch found through relation 100131. It
        /// returns the new record number.
        /// </summary>
        private int _ZalozPolozku()
        {
            var newPolozkaId = 0;
            DbParameter p1;
            string query;
            if (Zasilka is null or 0) _LogError("Není načtena interní paleta.");
            else
            {
				p1 = new DbParameter("@cs", Zasilka);
                query =
@"select top 1 p.cislo_nonsubjektu 
from lcs.wms_polozka_22 p
join lcs.wms_doklad_22 d on p.wms_doklad = d.cislo_nonsubjektu
join lcs.wms_funkce_22 f on d.wms_funkce = f.cislo_subjektu
where f.standardni_funkce = 22128 and p.uz_id1 = @cs";
                var otherWmsPosition = SqlSelect.GetInt32(query, 0, p1);
                if (0 < otherWmsPosition) _LogError(Message.GetMessage("Interní paleta '%0' již byla touto funkcí zpracována.", SqlSelect.GetReference((int)Zasilka)));
            }

            p1 = new DbParameter("@cs", Zasilka);
            query =
@"select ce.source zdroj, vs.cislo_subjektu sarze, pj.mnozstvi
from lcs.paletova_jednotka_22 pj
join lcs.balici_predpis_22_hlavicka bp on bp.cislo_subjektu = pj.balici_predpis
join lcs.constr_element ce on ce.cislo_subjektu = bp.vyrobek
left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 100131 and vs.cislo_vztaz_subjektu = pj.vyrobni_prikaz
where pj.cislo_subjektu = @cs";
            var ds = SqlSelect.RetrieveDatastore(query, p1);
            if(ds.RowCount() != 1) _LogError("Nepodařilo se načíst data o interní paletě.");
            var zdroj = ds.GetItemInt32(0, "zdroj");
            if (zdroj != Zdroj) _LogError("Zdroj na paletové jednotce se liší od zdroje na výdejce.");
            using (var instanceP = NrsInstance.GetInstance(22265, 22164))
            {
                instanceP.Reset();
                instanceP.DataContainer.SetRelation(instanceP.Master, 0, "wms_doklad", this.WmsDoklad);
                instanceP.DataContainer.SetItem(instanceP.Master, 0, "typ", "O");
                instanceP.DataContainer.SetRelation(instanceP.Master, 0, "zdroj", zdroj);
                instanceP.DataContainer.SetRelation(instanceP.Master, 0, "uz_id1", Zasilka);
                // With cross-scan the quantity is left empty here and filled later by _SparujGlt
                // or when the pallet's KLT labels are complete, so the pallet counts toward
                // _GetNacteno only once paired.
                if (!_crossScan)
                    instanceP.DataContainer.SetItem(instanceP.Master, 0, "pocet_jednotka", ds.GetItemDecimal(0, "mnozstvi", 0));
                instanceP.DataContainer.SetRelation(instanceP.Master, 0, "vyrobni_sarze_rel", ds.GetItem<int?>(0, "sarze"));
                instanceP.Update();
                newPolozkaId = instanceP.RecordNumber;
            }
            // Per-pallet printing happens right after the item is created, so the next unprinted
            // pallet unit gets its labels.
            if (_crossScan && !_hromadnyTiskStitku) _TiskStitkuJednotlive();
            return newPolozkaId;
        }

        /// <summary>
        /// Returns the sum of the quantities over all items of the WMS document. Items without a
        /// quantity add nothing.
        /// </summary>
        private decimal _GetNacteno()
        {
            var p1 = new DbParameter("@cs", this.WmsDoklad);
            const string sqlSumaPocetJednotka = "select sum(pocet_jednotka) from lcs.wms_polozka_22 where wms_doklad = @cs";
            var nacteno = SqlSelect.GetDecimal(sqlSumaPocetJednotka, 0, p1);
            return nacteno;
        }

        /// <summary>
        /// Without cross-scan this always returns true. With it, the result is true only when no
        /// unflagged EDI label under the document's parents is still in status R.
        /// </summary>
        private bool _CrossScanUkoncen()
        {
            if(_crossScan)
            {
                var p1 = new DbParameter("@cs", this.WmsDoklad);
                var query =
@"SELECT TOP 1 e.cislo_subjektu
FROM lcs.wms_doklad_22 d
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24274 AND vs.cislo_subjektu = d.podklad
JOIN lcs.edi_etiketa_22 e ON e.nadrazena = vs.cislo_vztaz_subjektu
WHERE e.status_etikety = 'R' 
and isnull(e.flags, '') <> 'X'
and d.cislo_nonsubjektu = @cs";
                return 0 == SqlSelect.GetInt32(query, 0, p1);
            }
            else return true;
        }

        #endregion Funkční metody

        #region Selekty

        /// <summary>
        /// The statement below is the default list of issue documents, limited to type '2', state
        /// '0' and user state '10' in the current store. The parameter select_podklad replaces it
        /// when set.
        /// </summary>
        private string _GetSelectPodklad()
        {
            // tvrdý select musí být z důvodů předpřipravenosti do cloudu (rozdílná diakritika)
            string def = 
@"SELECT 
h.cislo_subjektu,
h.reference_subjektu AS 'Reference',
h.nazev_subjektu AS 'Ext. číslo', 
o.nazev_subjektu AS 'Organizace'
FROM lcs.sk_hlavicka h
LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu = h.organizace
WHERE 1=1
AND h.sklad = :sklad
AND h.typ = '2'
AND h.stav = '0'
AND h.uzivatelsky_stav = '10'
ORDER BY 2
";
            return GetParametr("select_podklad", def);
        }

        /// <summary>
        /// With cross-scan, the list has one row per GLT label with the references of the pallets
        /// linked to it, shown green when an item of this document holds one of those pallets and
        /// red otherwise. Without cross-scan, it lists the items newest first, all green.
        /// </summary>
        private string _GetSelectGLT()
        {
            var selectNacteno = "";
            if (_crossScan)
            {
                selectNacteno = @"SELECT e.cislo_subjektu
,min(e.reference_subjektu) AS [Externí GLT]
,min(e.pocet) AS [Množství]
,STRING_AGG(pjs.reference_subjektu, ',') AS [Paletové jednotky]
,iif(sum(p.uz_id1) > 0, '#AAFFAA', '#FFAAAA') AS '_RGB'
FROM lcs.wms_doklad_22 d
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24274 AND vs.cislo_subjektu = d.podklad
JOIN lcs.edi_etiketa_22 e ON e.nadrazena = vs.cislo_vztaz_subjektu
LEFT OUTER JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 24970 AND vs1.cislo_subjektu = e.cislo_subjektu
LEFT OUTER JOIN lcs.wms_polozka_22 p ON p.wms_doklad = d.cislo_nonsubjektu AND p.uz_id1 = vs1.cislo_vztaz_subjektu
LEFT OUTER JOIN lcs.paletova_jednotka_22 pj ON pj.cislo_subjektu = p.uz_id1
LEFT OUTER JOIN lcs.subjekty pjs ON pjs.cislo_subjektu = p.uz_id1
WHERE e.uroven = 'P'
AND isnull(e.flags, '') <> 'X'
AND d.cislo_nonsubjektu = :wms_doklad
GROUP BY e.cislo_subjektu
ORDER BY 2";
            }
            else
            {
                selectNacteno = @"SELECT p.cislo_nonsubjektu, 
p.poradi_1 AS [Ř.],
s.reference_subjektu AS [Paletová jednotka],
pj.mnozstvi AS [Množství],
'#AAFFAA' AS '_RGB'
FROM lcs.wms_polozka_22 p
JOIN lcs.paletova_jednotka_22 pj ON pj.cislo_subjektu = p.uz_id1
JOIN lcs.subjekty s ON s.cislo_subjektu = pj.cislo_subjektu
WHERE p.wms_doklad = :wms_doklad
ORDER BY 2 DESC";
            }
            return selectNacteno;
        }
        /// <summary>
        /// Lists the KLT labels under the same parents as the GLT labels linked to this document's
        /// pallets, marking those without an internal unit red. When :wms_polozka is 0, the iif
        /// condition matches every item of the document.
        /// </summary>
        private string _GetSelectKLT()
        {
            var select = "";
            select = 
@"SELECT
klt.cislo_subjektu,
klt.reference_subjektu AS [Externí KLT],
klt.pocet AS [Množství],
klt.interni_balici_jednotka AS [Interní jednotka],
iif(klt.interni_balici_jednotka is null, '#FFAAAA', '#AAFFAA') AS '_RGB'
FROM lcs.wms_polozka_22 p
JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 24970 AND vs1.cislo_vztaz_subjektu = p.uz_id1
JOIN lcs.edi_etiketa_22 glt ON glt.cislo_subjektu = vs1.cislo_subjektu AND glt.uroven = 'P'	
JOIN lcs.edi_etiketa_22 klt ON klt.nadrazena = glt.nadrazena AND klt.uroven = 'K' AND isnull(klt.flags, '') <> 'X'
WHERE 1=1
AND p.wms_doklad = :wms_doklad
AND p.cislo_nonsubjektu = iif(:wms_polozka=0, p.cislo_nonsubjektu, :wms_polozka)
ORDER BY 1, 5, 4";
            return select;
        }

        #endregion Selekty

        #region Logging

        /// <summary>
        /// Every error and warning is written to the log table first and then raised through
        /// Message. The context variants attach it to the issue document under type 211.
        /// </summary>
        private void _LogError(string message) => _LogError(message, false);
        private void _LogContextError(string message) => _LogError(message, true);
        private void _LogError(string message, bool withContext)
        {
            this._LogWrite("E", message, null, null);
            if (withContext) Message.ErrorWithContext(211, 0, this.Podklad, message); else Message.Error(message);
        }
        private void _LogWarning(string message) => _LogWarning(message, false);
        private void _LogContextWarning(string message) => _LogWarning(message, true);
        private void _LogWarning(string message, bool withContext)
        {
            this._LogWrite("W", message, null, null);
            if (withContext) Message.WarningWithContext(211, 0, this.Podklad, message); else Message.Warning(message);
        }

        /// <summary>
        /// Info messages are shown through Message.Warning with a "WMSINFO:" prefix, after being
        /// logged as level "I".
        /// </summary>
        private void _LogInfo(string message)
        {
            this._LogWriteInfo(message);
            Message.Warning("WMSINFO:" + message);
        }

        private void _LogWriteInfo(string message) => _LogWrite("I", message, null, null);
        private void _LogWriteInfo(string popis, string atribut, string hodnota) => _LogWrite("I", popis, atribut, hodnota);

        /// <summary>
        /// Inserts one log row. A Podklad of 0 or less is stored as null, and the user and level
        /// are always recorded.
        /// </summary>
        private void _LogWrite(string zavaznost, string popis, string atribut, string hodnota)
        {
            int? podklad = null;
            if (this.Podklad > 0) podklad = this.Podklad;
            var doklad = new DbParameter("@doklad", podklad);
            var creator = new DbParameter("@creator", this.Uzivatel);
            var ewi = new DbParameter("@zavaznost", zavaznost);
            var description = new DbParameter("@popis", popis);
            var attribute = new DbParameter("@atribut", atribut);
            var value = new DbParameter("@hodnota", hodnota);
            const string sqlPrirazeniObalu = "INSERT INTO lcs.cross_scan_log_22 (ewi, popis, atribut, hodnota, created_by, doklad) \r\nVALUES (@zavaznost, @popis, @atribut, @hodnota, @creator, @doklad)";
            new SqlSelectObject(DbConnectionType.AdoNetTransaction).ExecuteNonQuery(sqlPrirazeniObalu, doklad, creator, ewi, description, attribute, value);
        }

        #endregion Logging

        #region Static & extension methods

        /// <summary>
        /// Turns a scanned unit code into a label reference. A leading M or S is removed, so M12345
        /// becomes 12345. Codes starting with 1J or 6J are cut to Right(9) and have their leading
        /// zeros trimmed. Any other code is returned unchanged, and M or S is checked first.
        /// </summary>
        public static string ParseUnitCode(string code)
        {
            var value = code;
            if (code.StartsWith("M") || code.StartsWith("S")) value = code.Substring(1);
            else if (code.StartsWith("1J") || code.StartsWith("6J")) value = code.Right(9).TrimStart('0');
            return value;
        }

        #endregion Static methods
    }
}
