/*
 * Drives a handheld-scanner form that records scrap movements for one scrap order (the Zakazka
 * record in lcs.zakazka_scrap_22), in one of two modes set by the "druh_pohybu" parameter. Start
 * picks the Zakazka, and AfterNewWmsDocument loads its supplier, product order and operation.
 * Finalizace builds the controls once. After every event, ReLoadSelectedPage rebuilds visibility
 * and focus from the private fields, so those fields hold the whole wizard state. In issue mode a
 * cage is scanned and validated, and OK issues its whole stock to the product order. In receipt
 * mode packaging, goods, cage label and weight are entered. OK then adjusts or creates product
 * orders, posts receipts and issues, creates a consignment and writes a WMS item row.
 */
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Globals = Noris.LCS.Base.Globals;
using Noris.Repo;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22138 : FDoklad
    {
        /// <summary>
        /// Record number of the cage (wms_zasilka_22) picked in issue mode; 0 means none yet.
        /// ReLoadSelectedPage validates and displays it whenever it is positive, and _SaveData
        /// resets it to 0 after posting.
        /// </summary>
        int _klec = 0;
        /// <summary>
        /// Goods card picked in receipt mode. It is sent to select forms as "zbozi" and is kept
        /// after a save, so the next cage can reuse it.
        /// </summary>
        int _zbozi = 0;
        /// <summary>
        /// product_order record number read by _NactiZakazku as "vyrobni_prikaz". Issue mode posts
        /// the cage stock against it; receipt mode reads the scrap operation from it and relates
        /// the receipt of the kfp card to it.
        /// </summary>
        int _vp = 0;
        /// <summary>
        /// Standard operation of the Zakazka. It filters which cages are accepted (_KontrolaKlece)
        /// and which goods are offered (:operace in the default goods query).
        /// </summary>
        int _operace = 0;
        /// <summary>
        /// Packaging card picked in receipt mode. It is written as primarni_obal of the
        /// consignment, and the goods step appears only once it is positive.
        /// </summary>
        int _obal = 0;
        /// <summary>
        /// Weight entered in receipt mode. Zero means not entered yet; _NactiHmotnost stores only
        /// positive values, and _SaveData resets it to zero after posting.
        /// </summary>
        decimal _hmotnost = Decimal.Zero;
        /// <summary>
        /// Mode flag: true for issue (cage scanning), false for receipt (packaging, goods, cage,
        /// weight). Start sets it before any other method uses it.
        /// </summary>
        bool _vydej = true;

        //Labels
        Label _operaceLabel = new Label(System.Drawing.Color.DarkRed, true);
        Label _dodavatelLabel = new Label(System.Drawing.Color.DarkRed);
        Label _zboziLabel = new Label(System.Drawing.Color.DarkGreen);
        Label _obalLabel = new Label(System.Drawing.Color.Blue, true);

        //Inputs
        Input _klecInput = new Input("input_klec", "Číslo klece") { TriggerInputChanged = true };
        Input _zboziInput = new Input("input_zbozi", "Zboží") { ClearButton = true, TriggerInputChanged = true };
        Input _obalInput = new Input("input_obal", "Obal") { ClearButton = true, TriggerInputChanged = true };
        Input _hmotnostInput = new Input("input_hmotnost", "Hmotnost") { ClearButton = true, TriggerInputChanged = true };

        /// <summary>
        /// Show the reference, name and current quantity of the validated cage; they are only made
        /// visible in issue mode.
        /// </summary>
        Label _klecZboziRefer = new Label(System.Drawing.Color.Blue, true);
        Label _klecZboziNazev = new Label(System.Drawing.Color.Blue);
        Label _klecPocet = new Label(System.Drawing.Color.DarkGreen, true);

        /// <summary>
        /// Enabled only by ReLoadSelectedPage, and only once every value the current mode needs is
        /// present.
        /// </summary>
        Button _btnOK = new Button("BUT_OK", "OK");

        TabPage _nactenoTabPage = new TabPage("Načteno", true);

        public F22138(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext) { }

        protected override bool HledatRozpracovane() => true;

        /// <summary>
        /// Builds the key-value list passed as UserData to every select form and to the browse.
        /// Each key is set only when its value is positive, so unset state adds nothing. The
        /// :dodavatel and :operace placeholders in the default select queries match the "dodavatel"
        /// and "operace" keys set here.
        /// </summary>
        public override KeyValueList FuserData()
        {
            KeyValueList kvl = base.FuserData();

            if (Zakazka > 0)
                kvl.Reset("zakazka", Zakazka);

            if (Organizace > 0)
                kvl.Reset("dodavatel", Organizace);

            if (_zbozi > 0)
                kvl.Reset("zbozi", _zbozi);

            if (_vp > 0)
                kvl.Reset("vyrobni_prikaz", _vp);

            if (_operace > 0)
                kvl.Reset("operace", _operace);

            return kvl;
        }

        /// <summary>
        /// For a new document (WmsDoklad 0), the Zakazka is chosen first. If the select form gives
        /// no direct result, that form is returned to be shown, and the flow continues in
        /// ZpracujUdalostComeBack under "SelectZakazka", which calls BeforeNewWmsDocument itself.
        /// Otherwise BeforeNewWmsDocument runs here.
        /// </summary>
        protected override SwiftForm Start()
        {
            SwiftForm newForm = null;

            // The default "V" means issue mode unless the parameter holds some other value; any
            // other value gives receipt mode.
            _vydej = GetParametr("druh_pohybu", "V") == "V";

            // V pripade noveho dokladu => nejdrive vyber zakazky
            if (WmsDoklad == 0)
            {
                int selectedOrder = _SelectZakazka(out SelectForm selectForm);

                if (selectedOrder == 0)
                    newForm = selectForm;
                else
                    Zakazka = selectedOrder;
            }

            if (newForm == null)
                newForm = BeforeNewWmsDocument();

            return newForm;
        }

        /// <summary>
        /// Loads supplier, product order and operation from the Zakazka before the base
        /// implementation continues, so Organizace, _vp and _operace are filled before the labels
        /// and FuserData use them.
        /// </summary>
        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            _NactiZakazku();

            return base.AfterNewWmsDocument(newWmsDocument);
        }

        /// <summary>
        /// Builds the control tree once for the current mode; visibility, texts and focus are left
        /// to ReLoadSelectedPage, which is called at the end.
        /// </summary>
        protected override void Finalizace()
        {
            // Captured here for the browse, so the browse gets whatever FuserData holds now.
            // Usually that is Zakazka, supplier, _vp and _operace; _zbozi is normally still 0.
            KeyValueList kvl = FuserData();

            MakePanels(true);
            _operaceLabel.Text = "Operace " + SqlSelect.GetName(_operace);
            _dodavatelLabel.Text = SqlSelect.GetName(Organizace);
            Head.AddChildControl(_operaceLabel);
            Head.AddChildControl(_dodavatelLabel);

            // Receipt mode puts the packaging input and then the goods input first, each followed
            // by its label, since these steps come before the cage.
            if (!_vydej)
            {


                Inputs obalInputs = new Inputs(PositionType.OneSelected, 60);
                Head.AddChildControl(obalInputs);
                obalInputs.AddChildControl(_obalInput);
                Head.AddChildControl(_obalLabel);

                Inputs zboziInputs = new Inputs(PositionType.OneSelected, 60);
                Head.AddChildControl(zboziInputs);
                zboziInputs.AddChildControl(_zboziInput);
                Head.AddChildControl(_zboziLabel);
            }
            Inputs klecInputs = new Inputs(PositionType.OneSelected, 60);
            Head.AddChildControl(klecInputs);
            klecInputs.AddChildControl(_klecInput);

            // Issue mode shows the cage information labels under the cage input. Receipt mode
            // instead puts the weight input into the same group as the cage input, because weight
            // is the step after the cage label.
            if (_vydej)
            {
                Head.AddChildControl(_klecZboziRefer);
                Head.AddChildControl(_klecZboziNazev);
                Head.AddChildControl(_klecPocet);
            }
            else
                klecInputs.AddChildControl(_hmotnostInput);

            Buttons buttons = new Buttons();
            Head.AddChildControl(buttons);
            buttons.AddChildControl(_btnOK);

            // The browse lists what has been loaded for this document, with selection and sorting
            // switched off.
            WmsBrowse wmsScrapoveKartyBrowse = new WmsBrowse("browse_0", Sklad, "select_0", kvl)
            { EnableSelecting = false, EnableSorting = false };

            _nactenoTabPage.AddBrowse(wmsScrapoveKartyBrowse);
            TabControl.AddTabPage(_nactenoTabPage);

            GenerujInfoZalozky(4, 6);

            // Sets the initial visibility, texts and focus for the state loaded so far.
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Hides and clears every step, then reveals steps one at a time while the state fields
        /// allow. Each revealed step overwrites FocusedObject, so focus ends on the first missing
        /// value, and a scan is routed to it. The OK button is enabled only at the last step.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // _klecInput.Text is not cleared in this common part. In receipt mode the cage label
            // lives only in that text, so clearing it here would lose the scanned cage at every
            // refresh.
            _klecInput.Invisible = true;
            _zboziInput.Text = "";
            _zboziInput.Invisible = true;
            _obalInput.Text = "";
            _obalInput.Invisible = true;
            _hmotnostInput.Text = "";
            _hmotnostInput.Invisible = true;

            _klecZboziRefer.Text = "";
            _klecZboziRefer.Invisible = true;
            _klecZboziNazev.Text = "";
            _klecZboziNazev.Invisible = true;
            _klecPocet.Text = "";
            _klecPocet.Invisible = true;

            _zboziLabel.Text = "Zboží";
            _zboziLabel.Invisible = true;
            _obalLabel.Text = "Obal";
            _obalLabel.Invisible = true;

            _btnOK.Enabled = false;

            if (_vydej)
            {
                // In issue mode the text is cleared and refilled from the database, because _klec
                // is the real state there.
                _klecInput.Text = "";
                _klecInput.Invisible = false;

                FocusedObject = _klecInput;

                if (_klec > 0)
                {
                    // The cage is revalidated on every reload, not only when it is scanned, so a
                    // cage whose stock, supplier or location no longer fits is reported at the
                    // next refresh.
                    Datastore dtKlec = _KontrolaKlece(_klec);

                    _klecInput.Text = dtKlec.GetItemString(0, "klec_refer", "");

                    _klecZboziRefer.Text = dtKlec.GetItemString(0, "zdroj_refer", "");
                    _klecZboziRefer.Invisible = false;
                    _klecZboziNazev.Text = dtKlec.GetItemString(0, "zdroj_nazev", "");
                    _klecZboziNazev.Invisible = false;
                    // Quantity shows up to six decimals without trailing zeros; for example
                    // 12.5000 shows as "Množství: 12.5" followed by the unit reference, and 3
                    // shows as "3".
                    _klecPocet.Text = "Množství: " + dtKlec.GetItemDecimal(0, "pocet_stav", Decimal.Zero).ToString("0.######") + " " + dtKlec.GetItemString(0, "mj_refer");
                    _klecPocet.Invisible = false;

                    _btnOK.Enabled = true;

                    FocusedObject = _btnOK;
                }

            }
            else
            {
                // Receipt steps in order: packaging, then goods, then cage label, then weight.
                // Each one is shown only when the previous one is filled.
                _obalInput.Invisible = false;
                FocusedObject = _obalInput;

                if (_obal > 0)
                {
                    SqlSelect.GetRefName(_obal, out string refer, out string nazev);

                    _obalInput.Text = refer;
                    _obalLabel.Text = nazev;
                    _obalLabel.Invisible = false;

                    _zboziInput.Invisible = false;
                    FocusedObject = _zboziInput;

                    if (_zbozi > 0)
                    {
                        _zboziLabel.Invisible = false;

                        SqlSelect.GetRefName(_zbozi, out string referZbozi, out string nazevZbozi);

                        _zboziInput.Text = referZbozi;
                        _zboziLabel.Text = nazevZbozi;

                        // Collects the comma-joined references of filled scrap areas
                        // (stav_zaplneni 2). These belong to the warehouse's relation 107217
                        // record and to the goods, or to its sloucena_polozka when set. The
                        // coalesce test keeps rows whose dodavatel is empty or equals Organizace;
                        // for example, with Organizace 5, a row with null dodavatel gives 5 = 5
                        // and is kept, and a row with dodavatel 7 gives 7 ≠ 5 and is dropped.
                        string sqlScrapPlochy = $@"select (select STRING_AGG(reference_subjektu, ', ') 
  from lcs.plocha_scrapu_22 
  where expozitura = vs1.cislo_vztaz_subjektu 
  and aktualni_polozka = isnull(ukks.sloucena_polozka, kks.cislo_subjektu) 
  and stav_zaplneni = 2
  and coalesce(dodavatel,{Format.ToSql(Organizace)}, 0)=isnull({Format.ToSql(Organizace)}, 0)) plochy
from lcs.kmenova_karta_skladu kks
join lcs.sk_sklad sklad on 1 = 1
left outer join lcs.uda_kmenova_karta_skladu ukks ON ukks.cislo_subjektu = kks.cislo_subjektu
left outer join lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = sklad.cislo_subjektu
where kks.cislo_subjektu = {Format.ToSql(_zbozi)}
and sklad.cislo_subjektu = {Format.ToSql(Sklad)}";

                        // Defaults to an empty string when nothing is found, and then no area line
                        // is added to the goods label.
                        string scrapPlochy = SqlSelect.GetString(sqlScrapPlochy, "");

                        if (!String.IsNullOrEmpty(scrapPlochy))
                            _zboziLabel.Text += "\r\nPlochy scrapu: " + scrapPlochy;

                        _klecInput.Invisible = false;
                        FocusedObject = _klecInput;

                        // The weight step appears only after a cage label has been entered, since
                        // the label becomes the consignment reference on save.
                        if (!String.IsNullOrEmpty(_klecInput.Text))
                        {
                            _hmotnostInput.Invisible = false;
                            FocusedObject = _hmotnostInput;

                            // Only a positive stored weight counts as entered; it is shown with up
                            // to six decimals and enables OK.
                            if (_hmotnost > Decimal.Zero)
                            {
                                _hmotnostInput.Text = _hmotnost.ToString("0.######");

                                _btnOK.Enabled = true;

                                FocusedObject = _btnOK;
                            }
                        }
                    }
                }
            }

            // Runs after all controls have their final texts and visibility.
            BaseReLoadSelectedPage();
        }

        /// <summary>
        /// "Ukončit" is offered only when at least one wms_polozka_22 row exists for this document.
        /// The storno check below runs the same query with the opposite result, so exactly one of
        /// the two is offered.
        /// </summary>
        protected override bool ShowUkoncitOnClosing()
        {
            int showUkonc = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = "
                + Format.ToSql(WmsDoklad), 0);

            return showUkonc != 0;
        }

        protected override bool ShowStornoOnClosing()
        {
            int showStorno = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = "
                + Format.ToSql(WmsDoklad), 0);

            return showStorno == 0;
        }

        /// <summary>
        /// The title is the stored text followed by the reference of the current Zakazka.
        /// </summary>
        public override string Title
        {
            get
            {
                return _title + ": " + SqlSelect.GetReference(Zakazka);
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Works in three phases. First, the event is turned into at most one pending value; typed
        /// changes and barcode scans both feed the same four variables. Next, that value is
        /// resolved into state, possibly by returning a select form. Last, the page reloads unless
        /// the form closed or another form is to be shown.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
            Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            string scannedKlecLabel = null;
            string scannedObalLabel = null;
            string scannedZboziLabel = null;
            string scannedHmotnostLabel = null;

            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_OK":

                            // In receipt mode the weight is parsed again from the input when OK is
                            // pressed, so the saved value matches the text on screen even if it
                            // was edited without a separate change event.
                            if (!_vydej)
                            {
                                if (String.IsNullOrWhiteSpace(_hmotnostInput.Text))
                                    Message.Error("Množství musí být zadáno.");

                                _NactiHmotnost(_hmotnostInput.Text);
                            }
                                

                            // Both modes save here; _SaveData resets the per-cage state, and the
                            // reload at the end of the method shows the next empty step.
                            _SaveData();
                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                // Only the new text is recorded here; lookups and validation happen after the
                // switch, shared with scanned codes.
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_klec":
                            scannedKlecLabel = _klecInput.Text;
                            break;

                        case "input_obal":
                            scannedObalLabel = _obalInput.Text;
                            break;

                        case "input_zbozi":
                            scannedZboziLabel = _zboziInput.Text;
                            break;

                        case "input_hmotnost":
                            scannedHmotnostLabel = _hmotnostInput.Text;
                            break;
                    }
                    break;

                // Event BarCodeRead
                case SwiftEvent.code_scanned:

                    // The scan is applied to whichever input has focus. Because ReLoadSelectedPage
                    // focuses the first missing step, consecutive scans fill the steps in order.
                    String codeValue = inputParams.GetItemString(0, "code_value", "");
                    String codeType = inputParams.GetItemString(0, "code_type", "");

                    if (FocusedObject == _klecInput)
                    {
                        // Cage labels must start with "K"; this is checked before the code part is
                        // extracted.
                        if (!codeValue.StartsWith("K"))
                            Message.Error("Čárový kód štítku musí začínat znakem 'K'.");

                        scannedKlecLabel = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, SwiftDimension.StitekKlec, Sklad);
                    }
                    else if(FocusedObject == _obalInput)
                        scannedObalLabel = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, SwiftDimension.BoxStuffLoad, Sklad);
                    else if (FocusedObject == _zboziInput)
                        scannedZboziLabel = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, SwiftDimension.BoxStuffLoad, Sklad);
                    else if (FocusedObject == _hmotnostInput)
                        scannedHmotnostLabel = codeValue;
                    else
                        Message.Error("Vyberte pole pro načtení čárového kódu.");

                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            // At most one pending value is set per event, so the else-if chain handles exactly
            // that value.
            if (scannedKlecLabel != null)
            {
                if (_vydej)
                {
                    // A positive result is taken as the chosen cage. Otherwise the select form
                    // becomes the next form, and the choice comes back through "SelectKlec".
                    int showSelectKlec = _SelectKlec(scannedKlecLabel, out SelectForm selectKlecForm);

                    if (showSelectKlec > 0)
                        _klec = showSelectKlec;
                    else
                        newForm = selectKlecForm;
                }
                else
                {
                    // In receipt mode the label is not looked up as an existing record. It is
                    // passed to F22136.KontrolaStitkuProScrap and kept as text, and _SaveData
                    // later uses it as the new consignment's reference.
                    F22136.KontrolaStitkuProScrap(scannedKlecLabel);

                    _klecInput.Text = scannedKlecLabel;
                }
            }
            else if (scannedObalLabel != null)
            {
                // Same pattern as the cage: a positive result is stored, otherwise the select form
                // is shown and its answer arrives under "SelectObal".
                int showSelectObal = _SelectObal(scannedObalLabel, out SelectForm selectObalForm);

                if (showSelectObal > 0)
                    _obal = showSelectObal;
                else
                    newForm = selectObalForm;
            }
            else if (scannedZboziLabel != null)
            {
                int showSelectZbozi = _SelectZbozi(scannedZboziLabel, out SelectForm selectZboziForm);

                if (showSelectZbozi > 0)
                    _zbozi = showSelectZbozi;
                else
                    newForm = selectZboziForm;

            }
            else if (scannedHmotnostLabel != null)
            {
                // An input cleared to empty falls back to the placeholder text when one is set. A
                // blank value after that leaves the stored weight unchanged.
                if (scannedHmotnostLabel == "" && _hmotnostInput.Placeholder != "")
                    scannedHmotnostLabel = _hmotnostInput.Placeholder;

                if (!String.IsNullOrWhiteSpace(scannedHmotnostLabel))
                    _NactiHmotnost(scannedHmotnostLabel);
            }

            // The page is refreshed only when this form stays in front; otherwise the returned
            // form or the close takes over.
            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>
        /// Receives the result of a select form under the flow key given to its constructor
        /// ("SelectZakazka", "SelectKlec" and so on). Unknown keys go to the base handler, and the
        /// page reloads as in ZpracujUdalostBody.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                // Obchodni pripad
                case "SelectZakazka":

                    // A cancelled order selection closes the whole form, since no work is possible
                    // without a Zakazka. A chosen one continues document creation the same way
                    // Start does.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Zakazka = inputParams.GetInt32("value", 0);

                        newForm = BeforeNewWmsDocument();
                    }
                    else
                        closed = true;
                    break;

                // Klec
                case "SelectKlec":

                    // A cancelled cage selection leaves the current _klec unchanged.
                    if (!inputParams.GetBoolean("canceled", false))
                        _klec = inputParams.GetInt32("value", 0);

                    break;

                // Obal
                case "SelectObal":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _obal = inputParams.GetInt32("value", 0);
                    }

                    break;

                // Zboží
                case "SelectZbozi":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _zbozi = inputParams.GetInt32("value", 0);
                    }

                    break;

                // Výrobní příkaz
                case "SelectOperace":

                    if (inputParams.GetBoolean("canceled", false))
                    {
                        _zbozi = 0;
                    }
                    else
                    {
                        _vp = inputParams.GetInt32("value", 0);
                    }

                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>
        /// Converts the text with Services.ConvertToDecimal. A conversion failure is reported with
        /// the "GatWMS023172" message key and the entered text, and a zero or negative result is
        /// reported as an error. Only a value that passes both checks reaches _hmotnost.
        /// </summary>
        void _NactiHmotnost(String hmotnostCode)
        {
            decimal? hmotnost = null;

            try
            {
                hmotnost = Services.ConvertToDecimal(hmotnostCode);
            }
            catch 
            {
                Message.Error("GatWMS023172", hmotnostCode);
            }

            if (hmotnost.Value <= Decimal.Zero)
                Message.Error("Hmotnost musí být kladné číslo.");

            _hmotnost = hmotnost.Value;
        }

        private void _NactiZakazku()
        {
            // Finds the product order of the Zakazka: its source is the configured
            // karta_fiktivniho_polotovaru, its order_relation is the Zakazka, and one of its
            // operations has the Zakazka's standardni_operace. The same row also yields the
            // supplier and that operation.
            string sql = "select z.dodavatel, z.standardni_operace, po.cislo_subjektu vyrobni_prikaz\r\n" +
                "from lcs.zakazka_scrap_22 z\r\n" +
                "join lcs.zakazka_scrap_22_config c on c.cislo_poradace = z.cislo_poradace\r\n" +
                "join (lcs.product_order po join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu)\r\n" +
                "  on po.source = c.karta_fiktivniho_polotovaru and po.order_relation = z.cislo_subjektu and poo.standard_mfr_operation = z.standardni_operace\r\n" +
                "where z.cislo_subjektu = " + Format.ToSql(Zakazka);

            Datastore data = SqlSelect.RetrieveDatastore(sql);

            // Exactly one matching product order is required; both none and several are reported
            // with the count found.
            if (data.RowCount() != 1)
                Message.ErrorWithContext(22659, 0, Zakazka, "K zakázce '%0' se nepodařilo dohledat právě jeden (ale %1) VP na výdej scrapu.", SqlSelect.GetReference(Zakazka), data.RowCount());

            Organizace = data.GetItemInt32(0, "dodavatel");
            _vp = data.GetItemInt32(0, "vyrobni_prikaz");
            _operace = data.GetItemInt32(0, "standardni_operace");
        }

        /// <summary>
        /// Validates a cage for issue mode and returns its single stock row for display. The cage
        /// must have exactly one stav_sk_rozpad row with positive stock, linked through uz_id1, and
        /// belong to Organizace. Its source must be related to _operace, and its stock must be held
        /// at the same relation 107217 record as the current warehouse.
        /// </summary>
        Datastore _KontrolaKlece(int klec)
        {
            DbParameter paramKlec = new DbParameter("klec", klec);
            DbParameter paramOperace = new DbParameter("operace", _operace);

            // The cage and operation go in as parameters. The operace column is non-null only when
            // relation 24922 links the cage's source to the current operation, which the check
            // further down relies on.
            string sql = @"
select wz.reference_subjektu klec_refer
,zdroj.reference_subjektu zdroj_refer
,zdroj.nazev_subjektu zdroj_nazev
,obal.reference_subjektu obal_refer
,obal.nazev_subjektu obal_nazev
,r.pocet_stav
,mj.reference_subjektu mj_refer
,wz.dodavatel
,vs1.cislo_vztaz_subjektu expozitura
,vs2.cislo_vztaz_subjektu operace
from lcs.wms_zasilka_22 wz
join lcs.stav_sk_rozpad r on r.uz_id1 = wz.cislo_subjektu
join lcs.stav_sk ss on ss.cislo_nonsubjektu = r.stav_skladu
join lcs.kmenova_karta_skladu zdroj on zdroj.cislo_subjektu = wz.zdroj
left outer join lcs.kmenova_karta_skladu obal on obal.cislo_subjektu = wz.primarni_obal
left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = ss.merna_jednotka
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = r.sklad
left outer join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 24922 and vs2.cislo_subjektu = wz.zdroj and vs2.cislo_vztaz_subjektu = @operace
where r.pocet_stav > 0 
and wz.cislo_subjektu = @klec";

            Datastore dtKlec = SqlSelect.RetrieveDatastore(sql, paramKlec, paramOperace);

            if (dtKlec.RowCount() == 0)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec '%0' není stavem na rozpadech.", SqlSelect.GetReference(klec));

            if (dtKlec.RowCount() > 1)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec '%0' je stavem na více rozpadech.", SqlSelect.GetReference(klec));

            if (dtKlec.GetItemInt32(0, "dodavatel", 0) != Organizace)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec '%0' nepatří dodavateli '%1'.", SqlSelect.GetReference(klec), SqlSelect.GetName(Organizace));

            // A zero operace means the left join found no relation 24922 between the cage's source
            // and _operace.
            if (dtKlec.GetItemInt32(0, "operace", 0) == 0)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec '%0' není určena pro operaci '%1'.", SqlSelect.GetReference(klec), SqlSelect.GetName(_operace));

            Int32Array expoziturySkladu;
            // The warehouse must have exactly one relation 107217 record, and it must equal the
            // record of the warehouse where the cage's stock is held.
            if (SqlSelect.GetRecordsForRelation(107217, Sklad, RelationSide.RightIsMaster, out expoziturySkladu) != 1 || dtKlec.GetItemInt32(0, "expozitura", 0) != expoziturySkladu[0])
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec '%0' se nachází na skladě jiné expozitury '%1'.", SqlSelect.GetReference(klec), SqlSelect.GetReference(expoziturySkladu[0]));

            return dtKlec;
        }

        /// <summary>
        /// Posts the current step. Common checks on the Zakazka come first, then one of two
        /// postings. Issue mode issues the whole stock of _klec against _vp and writes a WMS item
        /// of type "O". Receipt mode raises or creates product orders, receives and issues the kfp
        /// card, creates the consignment, realizes the operation, ties the resulting receipt to the
        /// consignment and writes a WMS item of type "I".
        /// </summary>
        protected void _SaveData()
        { 
            string sql;
            Datastore data;

            // Reads the Zakazka status, warehouse, configured product-order folder and fictive
            // semi-product card, plus the warehouse's department, all of which the postings below
            // need.
            sql = @"select z.stav_zakazky
,z.sklad
,c.poradac_vyrobnich_prikazu
,c.karta_fiktivniho_polotovaru
,s.utvar
from lcs.zakazka_scrap_22 z
join lcs.zakazka_scrap_22_config c on c.cislo_poradace = z.cislo_poradace
join lcs.sk_sklad s on s.cislo_subjektu = z.sklad
where z.cislo_subjektu = " + Format.ToSql(Zakazka);

            data = SqlSelect.RetrieveDatastore(sql);

            if (data.RowCount() == 0)
                Message.Error("Nepodařilo se načíst údaje zakázky.");

            int porVp = data.GetItemInt32(0, "poradac_vyrobnich_prikazu", 0);
            if (porVp == 0)
                Message.ErrorWithContext(22659, SqlSelect.GetFolderNumber(Zakazka), Zakazka, "V konfiguraci pořadače zakázek není vyplněn pořadač výrobních příkazů.");

            int kfp = data.GetItemInt32(0, "karta_fiktivniho_polotovaru", 0);
            if (kfp == 0)
                Message.ErrorWithContext(22659, SqlSelect.GetFolderNumber(Zakazka), Zakazka, "V konfiguraci pořadače zakázek není vyplněna karta fiktivního polotovaru.");

            int sklad = data.GetItemInt32(0, "sklad", 0);
            int utvar = data.GetItemInt32(0, "utvar", 0);
            if (utvar == 0)
                Message.ErrorWithContext(151, 0, sklad, "Sklad zakázky nemá vyplněn útvar.");

            // A missing status defaults to "P", so only a Zakazka explicitly in status "A" passes.
            string stavZakazky = data.GetItemString(0, "stav_zakazky", "P");
            if (stavZakazky != "A")
                Message.ErrorWithContext(22659, SqlSelect.GetFolderNumber(Zakazka), Zakazka, "Zakázka '%0' není aktivní.", SqlSelect.GetReference(Zakazka));

            if (_vydej)
            {
                // Prvni krok: prijem scrap materialu na sklad
                {
                    // The cage's stock row is read again at save time instead of reusing what the
                    // reload displayed, and the same one-row rule as in _KontrolaKlece is applied.
                    sql = @"select r.cislo_nonsubjektu
,r.zdroj
,r.sklad
,r.pocet_stav
from lcs.wms_zasilka_22 wz
join lcs.stav_sk_rozpad r on r.uz_id1 = wz.cislo_subjektu
where r.pocet_stav > 0 and r.uz_id1 = " + Format.ToSql(_klec);

                    data = SqlSelect.RetrieveDatastore(sql);
                    if (data.RowCount() == 0)
                        Message.ErrorWithContext(22351, 0, _klec, "Načtená klec '%0' není stavem na rozpadech.", SqlSelect.GetReference(_klec));

                    if (data.RowCount() > 1)
                        Message.ErrorWithContext(22351, 0, _klec, "Načtená klec '%0' je stavem na více rozpadech.", SqlSelect.GetReference(_klec));

                    int zdroj = data.GetItemInt32(0, "zdroj", 0);
                    int operace = _operace;

                    int rozpad = data.GetItemInt32(0, "cislo_nonsubjektu", 0);
                    int sklSrc = data.GetItemInt32(0, "sklad", 0);
                    decimal pocetSrc = data.GetItemDecimal(0, "pocet_stav", Decimal.Zero);
                    int vp = _vp;
                    int vpOper = 0;

                    // Looks for the operation of _vp with the Zakazka's operation; its number goes
                    // to the WMS item as operace_vp.
                    sql = @"select top 1 po.cislo_subjektu
,po.status
,po.qty
,poo.cislo_nonsubjektu poo
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu and poo.standard_mfr_operation = " + Format.ToSql(operace) + @"
where po.cislo_subjektu = " + Format.ToSql(vp);

                    data = SqlSelect.RetrieveDatastore(sql);

                    if (data.RowCount() > 0)
                    {
                        vpOper = data.GetItemInt32(0, "poo", 0);

                        String stav = data.GetItemString(0, "status", "P");
                        // The product order must be in status "N" or "J" to take the issue.
                        if (stav != "N" && stav != "J")
                            Message.ErrorWithContext(1188, 0, vp, "Výrobní příkaz '%0' není v stavu 'N' nebo 'J', ale '%1'", SqlSelect.GetReference(vp), stav);
                    }
                    else
                        Message.ErrorWithContext(1188, 0, vp, "K výrobnímu příkazu se nepodařilo dohledat vhodnou operaci.", SqlSelect.GetReference(vp));

                    // The order quantity is raised when the already realised structure quantity
                    // plus this cage would exceed it. For example, qty 50, qtyReal 40 and a cage
                    // of 15 gives 50 < 55, so ChngQtyPO sets qty to 55.
                    sql = "select sum(qty_real) from lcs.product_order_structure where product_order = " + Format.ToSql(vp);
                    decimal qtyReal = SqlSelect.GetDecimal(sql);
                    decimal qty = data.GetItemDecimal(0, "qty", Decimal.Zero);
                    if (qty < (qtyReal + pocetSrc))
                    {
                        using (NrsCowley co = (NrsCowley)NrsCowley.GetCowley(1188, "ChngQtyPO", SqlSelect.GetFolderNumber(vp), true))
                        {
                            co.Initialize(vp);

                            co.DataContainer.SetItem(co.Params, 0, "qty", qtyReal + pocetSrc);

                            co.ParamsOK = true;

                            co.Run();
                        }
                    }

                    // The issue document goes into the folder stored in the source warehouse's
                    // "por_vyd" attribute; 0 means none is set and is reported.
                    int okCisFol = SqlSelect.GetAttributeInt32(151, sklSrc, "por_vyd", Classes.AttributeTypes.Num, 0);
                    if (okCisFol == 0)
                        Message.ErrorWithContext(151, 0, sklSrc, "Sklad '%0' nemá definován výchozí pořadač výdejek.", SqlSelect.GetReference(sklSrc));

                    using (WhdInst woc = (WhdInst)NrsInstance.GetInstance(211, okCisFol))
                    {
                        woc.Reset();

                        woc.DataContainer.SetItem(woc.Master, 0, "datum", Globals.GetDate());
                        woc.DataContainer.SetRelation(woc.Master, 0, "sklad", sklSrc);

                        // The breakdown properties and the breakdown row are copied into both the
                        // document entry and the WMS item, so both refer to the same tracked
                        // stock.
                        StavSkRozpadSrv.VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(zdroj, sklSrc);
                        StavSkRozpadSrv.Rozpad roz = new StavSkRozpadSrv.Rozpad(rozpad);

                        // A single entry issues the whole stock of the cage, pocet_stav, against
                        // the Zakazka, with relation 9377 to the product order.
                        int urd = woc.NewEntry();
                        woc.DataContainer.SetRelation(woc.Entries, urd, "sklad", sklSrc);
                        woc.DataContainer.SetRelation(woc.Entries, urd, "zdroj", zdroj);
                        woc.DataContainer.SetRelation(woc.Entries, urd, "jednotka", WmsGlobals.GetMjZaklad(zdroj, sklSrc));
                        woc.DataContainer.SetRelation(woc.Entries, urd, "obchodni_pripad", Zakazka);
                        woc.DataContainer.SetItem(woc.Entries, urd, "pocet_jednotka", pocetSrc);
                        roz.NaplnDoPolozkySledovane(woc, urd, vlastnosti);
                        woc.EntriesRelations.AddRelation(9377, vp, urd);

                        woc.RecalcMasterFromEntries();

                        woc.MasterRelations.AddRelation(9899, vp, RelationSide.RightIsMaster);
                        woc.MasterRelations.AddRelation(23008, WmsDoklad, RelationSide.RightIsFollower);

                        // The document is stored before "realizuj" runs, because the action is
                        // initialised with its record number; the "WMS" user-data flag is passed
                        // to the action.
                        woc.Update();

                        using (INrsCowley co = NrsCowley.GetCowley(211, "realizuj", woc.FolderNumber, true))
                        {
                            co.UserData.Add("WMS", true);
                            co.Initialize(woc.RecordNumber);
                            co.ParamsOK = true;
                            co.Run();
                        }

                        // Records the movement in the WMS item list of this document, type "O",
                        // state "R". podklad_polozka points to the first sk_polozka object of the
                        // issue document.
                        using (WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
                        {
                            polozka.Reset();

                            polozka.DataContainer.SetRelation(polozka.Master, 0, "wms_doklad", WmsDoklad);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "sklad", sklSrc);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "zdroj", zdroj);
                            polozka.SetRozpadToPolozka(roz, vlastnosti);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "obchodni_pripad", Zakazka);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "vyrobni_prikaz", vp);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "operace_vp", vpOper);

                            polozka.DataContainer.SetItem(polozka.Master, 0, "typ", "O");
                            polozka.DataContainer.SetItem(polozka.Master, 0, "pocet_jednotka", pocetSrc);
                            polozka.DataContainer.SetItem(polozka.Master, 0, "podklad_polozka",
                                SqlSelect.GetInt32("select top 1 cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(woc.RecordNumber)));
                            polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");

                            polozka.Update();
                        }
                    }
                    // Clearing the cage makes the next reload ask for a new cage scan.
                    _klec = 0;
                }
            }
            else
            {
                // Druhy krok: dohledani VP na operaci, kde se odvadi dany scrap material (nebo jeho vytvoreni => pokud takovy VP neexistuje)
                {
                    // Reads the first operation of _vp and how much of it remains (qty minus
                    // qty_real minus qty_reject); that operation is the scrap operation used
                    // below.
                    sql = @"select top 1 poo.standard_mfr_operation
,po.qty
,po.qty - po.qty_real - po.qty_reject zbyva
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
where po.cislo_subjektu = " + Format.ToSql(_vp);

                    data = SqlSelect.RetrieveDatastore(sql);

                    int operaceScrap = data.GetItemInt32(0, "standard_mfr_operation", 0);
                    decimal zbyva = data.GetItemDecimal(0, "zbyva", Decimal.Zero);


                    // The order is raised by exactly the shortfall. For example, qty 100, qty_real
                    // 90, qty_reject 5 gives 5 remaining; a weight of 12 sets qty to 100 + 12 − 5
                    // = 107, leaving 12.
                    if (zbyva < _hmotnost)
                    {
                        decimal qty = data.GetItemDecimal(0, "qty", Decimal.Zero);
                        decimal nova_qty = qty + _hmotnost - zbyva;
                        using (NrsCowley co = (NrsCowley)NrsCowley.GetCowley(1188, "ChngQtyPO", SqlSelect.GetFolderNumber(_vp), true))
                        {
                            co.Initialize(_vp);

                            co.DataContainer.SetItem(co.Params, 0, "qty", nova_qty);

                            co.ParamsOK = true;

                            co.Run();
                        }
                    }

                    int vpZbozi = 0;
                    int vpOperZbozi = 0;

                    // Looks for an existing product order of this Zakazka for the chosen goods
                    // with the scrap operation; with several, the highest record number wins.
                    sql = @"select top 1 po.cislo_subjektu
,po.status
,poo.cislo_nonsubjektu poo
,po.qty
,po.qty - po.qty_real - po.qty_reject zbyva
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
where po.order_relation = " + Format.ToSql(Zakazka) + " and poo.standard_mfr_operation = " + Format.ToSql(operaceScrap) + " and po.source = " + Format.ToSql(_zbozi) + @"
order by po.cislo_subjektu desc";

                    data = SqlSelect.RetrieveDatastore(sql);

                    if (data.RowCount() > 0)
                    {
                        vpZbozi = data.GetItemInt32(0, "cislo_subjektu", 0);
                        vpOperZbozi = data.GetItemInt32(0, "poo", 0);

                        String stav = data.GetItemString(0, "status", "P");
                        if (stav != "N" && stav != "J")
                            Message.ErrorWithContext(1188, 0, vpZbozi, "Dohledaný výrobní příkaz '%0' není v stavu 'N' nebo 'J', ale '%1'", SqlSelect.GetReference(vpZbozi), stav);

                        zbyva = data.GetItemDecimal(0, "zbyva", Decimal.Zero);
                        // The same shortfall rule as above raises the quantity of the order that
                        // was found.
                        if (zbyva < _hmotnost)
                        {
                            decimal qty = data.GetItemDecimal(0, "qty", Decimal.Zero);
                            decimal nova_qty = qty + _hmotnost - zbyva;
                            using (NrsCowley co = (NrsCowley)NrsCowley.GetCowley(1188, "ChngQtyPO", SqlSelect.GetFolderNumber(vpZbozi), true))
                            {
                                co.Initialize(vpZbozi);

                                co.DataContainer.SetItem(co.Params, 0, "qty", nova_qty);

                                co.ParamsOK = true;

                                co.Run();
                            }
                        }
                    }
                    else
                    {
                        // Without a matching order, a new one is created in the configured folder.
                        // It is planned for the current day, with quantity equal to the weight,
                        // for the goods, Zakazka, warehouse and department.
                        using (INrsInstance ordi = NrsInstance.GetInstance(1188, porVp))
                        {
                            ordi.Reset();
                            DateTime date = Globals.GetDate().Date;

                            ordi.DataContainer.SetItem(ordi.Master, 0, "date_start_plan", date);
                            // The plan runs from midnight to one minute before the next midnight,
                            // for example 00:00 to 23:59 of the same day.
                            ordi.DataContainer.SetItem(ordi.Master, 0, "date_end_plan", date.AddDays(1).AddMinutes(-1));
                            ordi.DataContainer.SetItem(ordi.Master, 0, "qty", _hmotnost);
                            ordi.DataContainer.SetRelation(ordi.Master, 0, "source", _zbozi);
                            ordi.DataContainer.SetRelation(ordi.Master, 0, "order_relation", Zakazka);
                            ordi.DataContainer.SetRelation(ordi.Master, 0, "stock", sklad);
                            ordi.DataContainer.SetRelation(ordi.Master, 0, "department", utvar);

                            ordi.Update();
                            vpZbozi = ordi.RecordNumber;
                        }

                        // Vytvori se operace VP
                        using (INrsInstance oInst = NrsInstance.GetInstance(1190, Classes.GetClassFirstFolder(1190)))
                        {
                            // The new order gets the scrap operation as its only operation created
                            // here. Its record number is kept for the WMS item and the realisation
                            // below, and the order is then run through "PORelease".
                            oInst.Reset();
                            oInst.DataContainer.SetRelation(oInst.Master, 0, "product_order", vpZbozi);
                            oInst.DataContainer.SetRelation(oInst.Master, 0, "standard_mfr_operation", operaceScrap);
                            oInst.Update();
                            vpOperZbozi = oInst.RecordNumber;
                        }

                        using (INrsCowley co = NrsCowley.GetCowley(1188, "PORelease", Classes.GetClassFirstFolder(1188), true))
                        {
                            co.Initialize(vpZbozi);
                            co.ParamsOK = true;
                            co.Run();
                        }
                    }

                    // Prijem na sklad hotoveho vyrobku
                    {
                        // Receives the weight of the kfp card into the Zakazka's warehouse, in the
                        // folder from its "por_prj" attribute, related to _vp through relation
                        // 9280 and realised at once.
                        int okPrijem = SqlSelect.GetAttributeInt32(151, sklad, "por_prj", Classes.AttributeTypes.Num, 0);
                        if (okPrijem == 0)
                            Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá definován výchozí pořadač příjemek.", SqlSelect.GetReference(sklad));

                        using (WhdInst wic = (WhdInst)NrsInstance.GetInstance(210, okPrijem))
                        {
                            wic.Reset();

                            wic.DataContainer.SetItem(wic.Master, 0, "datum", Globals.GetDate());
                            wic.DataContainer.SetRelation(wic.Master, 0, "sklad", sklad);

                            int prj = wic.NewEntry();
                            wic.DataContainer.SetRelation(wic.Entries, prj, "sklad", sklad);
                            wic.DataContainer.SetRelation(wic.Entries, prj, "zdroj", kfp);
                            wic.DataContainer.SetRelation(wic.Entries, prj, "jednotka", WmsGlobals.GetMjZaklad(kfp, sklad));
                            wic.DataContainer.SetRelation(wic.Entries, prj, "obchodni_pripad", Zakazka);
                            wic.DataContainer.SetItem(wic.Entries, prj, "pocet_jednotka", _hmotnost);
                            wic.EntriesRelations.AddRelation(9280, _vp, prj);

                            wic.RecalcMasterFromEntries();
                            wic.MasterRelations.AddRelation(100046, _vp, RelationSide.RightIsMaster);

                            wic.Update();

                            using (INrsCowley wco = NrsCowley.GetCowley(210, "realizuj", wic.FolderNumber, true))
                            {
                                wco.UserData.Add("WMS", true);
                                wco.Initialize(wic.RecordNumber);
                                wco.ParamsOK = true;
                                wco.Run();
                            }
                        }
                    }

                    // Prijem scrapu - vydej z VP, kde je scrapova operace
                    {
                        // Issues the same weight of the kfp card from the same warehouse to the
                        // goods order vpZbozi, with relation 9377, in the folder from "por_vyd",
                        // and realises it.
                        int okVydej = SqlSelect.GetAttributeInt32(151, sklad, "por_vyd", Classes.AttributeTypes.Num, 0);
                        if (okVydej == 0)
                            Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá definován výchozí pořadač výdejek.", SqlSelect.GetReference(sklad));

                        using (WhdInst woc = (WhdInst)NrsInstance.GetInstance(211, okVydej))
                        {
                            woc.Reset();

                            woc.DataContainer.SetItem(woc.Master, 0, "datum", Globals.GetDate());
                            woc.DataContainer.SetRelation(woc.Master, 0, "sklad", sklad);

                            int urd = woc.NewEntry();
                            woc.DataContainer.SetRelation(woc.Entries, urd, "sklad", sklad);
                            woc.DataContainer.SetRelation(woc.Entries, urd, "zdroj", kfp);
                            woc.DataContainer.SetRelation(woc.Entries, urd, "jednotka", WmsGlobals.GetMjZaklad(kfp, sklad));
                            woc.DataContainer.SetRelation(woc.Entries, urd, "obchodni_pripad", Zakazka);
                            woc.DataContainer.SetItem(woc.Entries, urd, "pocet_jednotka", _hmotnost);
                            woc.EntriesRelations.AddRelation(9377, vpZbozi, urd);

                            woc.RecalcMasterFromEntries();
                            woc.MasterRelations.AddRelation(9899, vpZbozi, RelationSide.RightIsMaster);

                            woc.Update();

                            using (INrsCowley co = NrsCowley.GetCowley(211, "realizuj", woc.FolderNumber, true))
                            {
                                co.UserData.Add("WMS", true);
                                co.Initialize(woc.RecordNumber);
                                co.ParamsOK = true;
                                co.Run();
                            }
                        }
                    }

                    // Vytvoreni zasilky
                    using (INrsInstance wz = NrsInstance.GetInstance(22351, 22300))
                    {
                        wz.Reset();

                        // The consignment takes the supplier, packaging and goods, stav_zasilky
                        // 20, and the scanned cage label as its reference.
                        wz.DataContainer.SetRelation(wz.Master, 0, "dodavatel", Organizace);
                        wz.DataContainer.SetRelation(wz.Master, 0, "primarni_obal", _obal);
                        wz.DataContainer.SetRelation(wz.Master, 0, "zdroj", _zbozi);
                        wz.DataContainer.SetItem(wz.Master, 0, "stav_zasilky", 20);
                        wz.Reference = _klecInput.Text;

                        wz.Update();

                        int urd;
                        using (INrsInstance oukvd = NrsInstance.GetInstance(1232, Classes.GetClassFirstFolder(1232)))
                        {
                            // Creates a record on the goods order's operation with the weight as
                            // qty_real_omu and runs "Realization" on it. The receipt that this
                            // creates is then found below.
                            oukvd.Reset();

                            oukvd.DataContainer.SetRelation(oukvd.Master, 0, "product_order_operation", vpOperZbozi);
                            oukvd.DataContainer.SetItem(oukvd.Master, 0, "qty_real_omu", _hmotnost);
                            oukvd.DataContainer.SetItem(oukvd.Master, 0, "wage_type", 'S');
                            oukvd.DataContainer.SetItem(oukvd.Master, 0, "basic_hours_tariff", 0);

                            oukvd.Update();

                            using (INrsCowley co = NrsCowley.GetCowley(1232, "Realization", 0, true))
                            {
                                co.Initialize(oukvd.RecordNumber);
                                co.ParamsOK = true;
                                co.Run();
                            }

                            // The receipt entry is found through relation 100575 to the record
                            // just realised; 0 means no receipt was created and is reported.
                            sql = @"select distinct skp.cislo_subjektu from lcs.sk_polozka skp 
join lcs.objektsubjekt os on skp.cislo_objektu = os.cislo_objektu and os.cislo_vztahu = 100575
where os.cislo_subjektu = " + Format.ToSql(oukvd.RecordNumber);

                            urd = SqlSelect.GetInt32(sql);

                            if (urd == 0)
                                Message.ErrorWithContext(210, 0, urd, "Odvedením operace nevznikla příjemka.");

                            // Every entry of that receipt gets uz_id1 set to the new consignment
                            // before the receipt is realised. The issue-mode queries look up this
                            // same consignment number in stav_sk_rozpad.uz_id1.
                            using (WhdInst wic = (WhdInst)NrsInstance.GetInstance(210))
                            {
                                wic.Retrieve(urd);

                                for (int i = 0; i < wic.Entries.RowCount(); i++)
                                    wic.DataContainer.SetRelation(wic.Entries, i, "uz_id1", wz.RecordNumber);

                                wic.Update();
                            }
                        }

                        using (INrsCowley co = NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(urd), true))
                        {
                            co.UserData.Add("WMS", true);
                            co.Initialize(urd);
                            co.ParamsOK = true;
                            co.Run();
                        }

                        // Zaznam o zapojeni o WMS pohybu
                        using (WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
                        {
                            // Records the movement as a WMS item of type "I", state "R", tied to
                            // the consignment, the goods order and its operation. podklad_polozka
                            // points to the first sk_polozka object of the receipt.
                            polozka.Reset();

                            polozka.DataContainer.SetRelation(polozka.Master, 0, "wms_doklad", WmsDoklad);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "sklad", sklad);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "zdroj", _zbozi);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "uz_id1", wz.RecordNumber);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "obchodni_pripad", Zakazka);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "vyrobni_prikaz", vpZbozi);
                            polozka.DataContainer.SetRelation(polozka.Master, 0, "operace_vp", vpOperZbozi);

                            polozka.DataContainer.SetItem(polozka.Master, 0, "typ", "I");
                            polozka.DataContainer.SetItem(polozka.Master, 0, "pocet_jednotka", _hmotnost);
                            polozka.DataContainer.SetItem(polozka.Master, 0, "podklad_polozka",
                                SqlSelect.GetInt32("select top 1 cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(urd)));
                            polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");

                            polozka.Update();
                        }
                    }
                    // Only the cage label and weight are cleared; packaging and goods stay, so the
                    // next cage of the same goods needs only those two steps.
                    _klecInput.Text = "";
                    _hmotnost = Decimal.Zero;
                }
            }

        }

        /// <summary>
        /// The "select_zakazka" parameter can replace the default query. The default lists active
        /// Zakazka records of the warehouse (:sklad) with operation, supplier and plan date. The
        /// dialog is forced by AlwaysShowDialog, and the form is returned through selectForm in
        /// every case for Start to show when needed.
        /// </summary>
        protected int _SelectZakazka(out SelectForm selectForm)
        {
            string code = GetParametr("select_zakazka", "");

            if (String.IsNullOrEmpty(code))
            {
                code = @"SELECT z.cislo_subjektu
,s.reference_subjektu AS [Zakázka]
,oper.nazev_subjektu AS [Operace]
,dod.nazev_subjektu AS [Dodavatel]
,z.datum_plan AS [Plán]
FROM lcs.zakazka_scrap_22 z
JOIN lcs.subjekty s ON s.cislo_subjektu = z.cislo_subjektu
JOIN lcs.standard_mfr_operations oper ON oper.cislo_subjektu = z.standardni_operace
JOIN lcs.organizace dod ON dod.cislo_subjektu = z.dodavatel
WHERE z.stav_zakazky = 'A'
AND z.sklad = :sklad
ORDER BY 2
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config
            {
                AlwaysShowDialog = true,
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.Zakazka,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr zakázky"),
                Code = code
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectZakazka", config) { Audio = "Warning" };

            return selectForm.Value(out string value);
        }

        /// <summary>
        /// With a scanned reference the dialog is not forced, so the select form can resolve the
        /// label directly, and a positive Value is the cage. With an empty reference the dialog is
        /// always shown. The default query lists all wms_zasilka_22 records with their goods.
        /// </summary>
        protected int _SelectKlec(string kontextRefer, out SelectForm selectForm)
        {
            string code = GetParametr("select_klec", "");

            if (String.IsNullOrEmpty(code))
            {
                code = @"SELECT wz.cislo_subjektu 
,wz.reference_subjektu AS [Číslo klece]
,zdroj.reference_subjektu AS [Zboží]
,zdroj.nazev_subjektu AS [Název zboží]
FROM lcs.wms_zasilka_22 wz
JOIN lcs.kmenova_karta_skladu zdroj ON zdroj.cislo_subjektu = wz.zdroj
ORDER BY 2
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.StitekKlec,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr klece"),
                Code = code
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectKlec", config) { Audio = "Warning" };

            return selectForm.Value(out string value);
        }

        /// <summary>
        /// The default query offers packaging cards of type "O" or "V" linked to the supplier
        /// (:dodavatel) by relation 24850, and marks type "V" with "X" in the Vratný column. Scan
        /// handling is the same as for the cage.
        /// </summary>
        protected int _SelectObal(string kontextRefer, out SelectForm selectForm)
        {
            string code = GetParametr("select_obal", "");

            if (String.IsNullOrEmpty(code))
            {
                code = @"SELECT DISTINCT kks.cislo_subjektu,
kks.reference_subjektu AS [Obal],
kks.nazev_subjektu AS [Název],
iif(kks.typ_kmen_karta = 'V', 'X', '') AS [Vratný]
FROM lcs.kmenova_karta_skladu kks
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24850 AND vs.cislo_vztaz_subjektu = kks.cislo_subjektu AND vs.cislo_subjektu = :dodavatel
WHERE kks.typ_kmen_karta in ('O', 'V')
ORDER BY 2
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.BoxStuffLoad,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr obalu"),
                Code = code
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectObal", config) { Audio = "Warning" };

            return selectForm.Value(out string value);
        }

        /// <summary>
        /// The default query offers goods cards linked to the supplier by relation 24850 that have
        /// a vyrobni_sazba_scrapu_22 row for the Zakazka's operation (:operace). Scan handling is
        /// the same as for packaging.
        /// </summary>
        protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
        {
            string code = GetParametr("select_zbozi", "");

            if (String.IsNullOrEmpty(code))
            {
                code = @"SELECT DISTINCT kks.cislo_subjektu,
kks.reference_subjektu AS [Zboží],
kks.nazev_subjektu AS [Název]
FROM lcs.kmenova_karta_skladu kks
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24850 AND vs.cislo_vztaz_subjektu = kks.cislo_subjektu AND vs.cislo_subjektu = :dodavatel
JOIN lcs.vyrobni_sazba_scrapu_22 vss ON vss.vyrobek = kks.cislo_subjektu
WHERE vss.standardni_operace = :operace
ORDER BY 2
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.BoxStuffLoad,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr zboží"),
                Code = code
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", config) { Audio = "Warning" };

            return selectForm.Value(out string value);
        }
    }
}
