/*
 * Runs a handheld form that moves a quantity of one batch from a source package to a target
 * package in the same warehouse. The user fills four steps in order: source package, target
 * package, batch and quantity, by typing or scanning. ZpracujUdalostBody resolves each value, the
 * select and check helpers store it in private fields, and ReLoadSelectedPage rebuilds the inputs
 * from those fields so each step opens only after the one before it is set. The Přesun button runs
 * _PresunSarze, which books a stock transfer document, records a WMS item and may return a batch
 * label print form.
 */
using System.Collections.Generic;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.LCS.Warehouse;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [System.Serializable]
    public class F22137 : FDoklad
    {
        #region items
        /// <summary>
        /// Three tabs list source, target and already moved content; the row count of TabPresunuto
        /// also decides which closing button is offered.
        /// </summary>
        protected TabPage TabZdroj, TabCil, TabPresunuto;
        /// <summary>
        /// Order shared by both packages; 0 means none is fixed yet, and the first accepted package
        /// fixes it.
        /// </summary>
        private int _zakazka = 0;
        /// <summary>
        /// Ids chosen so far; 0 on any of them means that step is not done, which
        /// ReLoadSelectedPage uses to decide what to enable and fill.
        /// </summary>
        private int _sarzeZdroj = 0;
        private int _baleniZdroj = 0;
        private int _baleniCil = 0;
        /// <summary>
        /// Quantity to move, checked to be positive by _NactiPocet and reset to zero after each
        /// move.
        /// </summary>
        private decimal _pocet = decimal.Zero;
        private Input _inputZdroj, _inputCil, _inputSarze, _inputPocet;
        private Button _btnPresun;
        #endregion items

        #region constructors
        public F22137(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {

        }
        #endregion constructors

        /// <summary>
        /// Builds the header with four inputs and the move button, then three tabs, each with a
        /// browse fed by its own select and the current user data, and ends by calling
        /// ReLoadSelectedPage so inputs and the visible list match the field state.
        /// </summary>
        protected override void Finalizace()
        {
            base.MakePanels(true);

            FuserData();

            Inputs inputs = new Inputs(PositionType.Left, 70);
            Head.AddChildControl(inputs);

            // TriggerInputChanged makes typed text raise input_changed, which ZpracujUdalostBody
            // routes by the input id given here.
            _inputZdroj = new Input("input_zdroj", "Balení - Zdroj") { TriggerInputChanged = true };
            inputs.AddChildControl(_inputZdroj);
            _inputCil = new Input("input_cil", "Balení - Cíl") { TriggerInputChanged = true };
            inputs.AddChildControl(_inputCil);
            _inputSarze = new Input("input_sarze", "Šarže") { TriggerInputChanged = true };
            inputs.AddChildControl(_inputSarze);
            _inputPocet = new Input("input_pocet", "Počet") { TriggerInputChanged = true };
            inputs.AddChildControl(_inputPocet);

            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Right);
            Head.AddChildControl(buttons);
            buttons.AddChildControl(_btnPresun = new Button("BUT_Presun", "Přesun"));

            #region záložka Zdroj
            TabZdroj = new TabPage("TabZdroj", "Zdroj", true);
            TabControl.AddChildControl(TabZdroj);
            WmsBrowse brwZdroj = new WmsBrowse("browse_zdroj", Sklad, "select_0", FuserData())
            {
                EnableSelecting = false,
                EnableSorting = true
            };
            TabZdroj.AddBrowse(brwZdroj);
            // Runs right after the tab is added, so Count - 1 is this tab's index; the same check
            // after each tab selects the one VychoziZalozka names, e.g. 1 selects the target tab.
            if (VychoziZalozka == 0) { TabControl.SelectedIndex = TabControl.Controls.Count - 1; }
            #endregion záložka Zdroj

            #region záložka Cíl
            TabCil = new TabPage("TabCil", "Cíl", true);
            TabControl.AddChildControl(TabCil);
            WmsBrowse brwCil = new WmsBrowse("browse_cil", Sklad, "select_1", FuserData())
            {
                EnableSelecting = false,
                EnableSorting = true
            };
            TabCil.AddBrowse(brwCil);
            if (VychoziZalozka == 1) { TabControl.SelectedIndex = TabControl.Controls.Count - 1; }
            #endregion záložka Cíl

            #region záložka Přesunuto
            TabPresunuto = new TabPage("TabPresunuto", "Přesunuto", true);
            TabControl.AddChildControl(TabPresunuto);
            // Only the moved list allows row selection; the source and target lists allow sorting
            // instead.
            WmsBrowse brwPresunuto = new WmsBrowse("browse_presunuto", Sklad, "select_2", FuserData())
            {
                EnableSelecting = true,
                EnableSorting = false
            };
            TabPresunuto.AddBrowse(brwPresunuto);
            if (VychoziZalozka == 2) { TabControl.SelectedIndex = TabControl.Controls.Count - 1; }
            #endregion záložka Přesunuto

            ReLoadSelectedPage();
        }

        /// <summary>
        /// Rebuilds the inputs from the fields as a cascade: source text is shown when the source
        /// is set, then target, then batch. The quantity block depends on the target being set, not
        /// on the batch, so with source, target and quantity 5 set but batch 0, the batch input is
        /// enabled, the quantity text shows 5 and the button is enabled and focused. Finally
        /// reloads only the visible tab's browse with fresh user data.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            _inputZdroj.Enabled = true;
            _inputCil.Enabled = false;
            _inputSarze.Enabled = false;
            _inputPocet.Enabled = false;
            _btnPresun.Enabled = false;

            // All texts are cleared first so a field reset to 0 shows as empty.
            _inputZdroj.Text = "";
            _inputCil.Text = "";
            _inputSarze.Text = "";
            _inputPocet.Text = "";

            // Focus ends on the last step reached; a scanned code is routed by FocusedObject, so
            // this decides which field the next scan fills.
            FocusedObject = _inputZdroj;
            if (_baleniZdroj > 0)
            {
                _inputZdroj.Text = SqlSelect.GetName(_baleniZdroj);
                _inputCil.Enabled = true;
                FocusedObject = _inputCil;

                if (_baleniCil > 0)
                {
                    _inputCil.Text = SqlSelect.GetName(_baleniCil);
                    _inputSarze.Enabled = true;
                    FocusedObject = _inputSarze;

                    if (_sarzeZdroj > 0)
                    {
                        _inputSarze.Text = SqlSelect.GetReference(_sarzeZdroj);
                        _inputPocet.Enabled = true;
                        FocusedObject = _inputPocet;
                    }

                    if (_pocet > decimal.Zero)
                    {
                        // Shows up to six decimals without trailing zeros in the user's culture,
                        // e.g. 2.500 is shown as 2.5.
                        _inputPocet.Text = _pocet.ToString("0.######", Current.UserCulture());
                        _btnPresun.Enabled = true;
                        FocusedObject = _btnPresun;
                    }
                }
            }

            // The browse gets new user data before loading so its select sees the current packages
            // and order.
            Swift.TabPage tabPage = (Swift.TabPage)TabControl.Controls[TabControl.SelectedIndex];
            tabPage.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());
            tabPage.Browse.LoadData();
        }

        /// <summary>
        /// Adds the chosen packages and order to the base user data; select forms and browses
        /// receive this list, and the :zakazka placeholder in _SelectCil matches the "zakazka" key
        /// set here.
        /// </summary>
        public override KeyValueList FuserData()
        {
            Noris.Srv.KeyValueList userData = base.FuserData();
            userData.Reset("baleni_zdroj", _baleniZdroj);
            userData.Reset("baleni_cil", _baleniCil);
            userData.Reset("zakazka", _zakazka);
            return userData;
        }

        /// <summary>
        /// The form does not look up an existing WMS document.
        /// </summary>
        protected override bool DohledavatWmsDoklad()
        {
            return false;
        }

        /// <summary>
        /// The moved list is reloaded before the base closing dialog is built, so the closing
        /// checks below count current rows.
        /// </summary>
        protected override CloseDialog CloseDialogForm()
        {
            TabPresunuto.Browse.LoadData();
            return base.CloseDialogForm();
        }

        /// <summary>
        /// Storno is offered only while nothing has been moved; ShowUkoncitOnClosing is its exact
        /// complement.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            return TabPresunuto.Browse.DataStore.RowCount() == 0;
        }

        protected override bool ShowUkoncitOnClosing()
        {
            return TabPresunuto.Browse.DataStore.RowCount() > 0;
        }

        #region událost
        /// <summary>
        /// Works in two stages: the switch only captures a raw value for one step, then the code
        /// below resolves the first non-null value in the order source, target, batch, quantity. A
        /// value that resolves to one id is checked and stored; otherwise the select form is
        /// returned as newForm and finished in ZpracujUdalostComeBack under the same flow key.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams
            , ref SwiftForm newForm)
        {
            Audio = "";
            string codeValueZdroj = null;
            string codeValueCil = null;
            string codeValueSarze = null;
            string codeValuePocet = null;
            switch (udalost)
            {
                #region SwiftButtonEvent
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_Presun":
                            // Re-reads the quantity from the input text so the move uses what the
                            // input currently shows.
                            _NactiPocet(_inputPocet.Text);
                            newForm = _PresunSarze();
                            // The form stays open; newForm is the label print form or null, and
                            // only when null does the reload at the end run.
                            closed = false;
                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                #endregion SwiftButtonEvent

                #region SwiftTextBoxChangedEvent
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_zdroj":
                            codeValueZdroj = _inputZdroj.Text;
                            break;

                        case "input_cil":
                            codeValueCil = _inputCil.Text;
                            break;

                        case "input_sarze":
                            codeValueSarze = _inputSarze.Text;
                            break;

                        case "input_pocet":
                            codeValuePocet = _inputPocet.Text;
                            break;
                    }
                    break;
                #endregion SwiftTextBoxChangedEvent

                #region case SwiftEvent.code_scanned:
                case SwiftEvent.code_scanned:
                    {
                        string codeValue = inputParams.GetItemString(0, "code_value", "");
                        string codeType = inputParams.GetItemString(0, "code_type", "");
                        // A scan fills the step whose input has focus; with focus on the button or
                        // elsewhere the user is asked to pick a field.
                        if (FocusedObject == _inputZdroj)
                            codeValueZdroj = codeValue;
                        else if (FocusedObject == _inputCil)
                            codeValueCil = codeValue;
                        else if (FocusedObject == _inputSarze)
                            codeValueSarze = codeValue;
                        else if (FocusedObject == _inputPocet)
                            codeValuePocet = codeValue;
                        else
                            Message.Error("Vyberte pole pro načtení čárového kódu.");
                    }
                    break;
                #endregion case SwiftEvent.code_scanned:

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            if (codeValueZdroj != null)
            {
                // A positive result means the typed or scanned reference matched one package,
                // which is then checked; otherwise the dialog opened by SelectForm is shown.
                int baleni = _SelectZdroj(codeValueZdroj, out SelectForm selectForm);
                if (baleni > 0)
                    _KontrolaZdroje(baleni);
                else
                    newForm = selectForm;
            }
            else if (codeValueCil != null)
            {
                int baleni = _SelectCil(codeValueCil, out SelectForm selectForm);
                if (baleni > 0)
                    _KontrolaCile(baleni);
                else
                    newForm = selectForm;
            }
            else if (codeValueSarze != null)
            {
                int sarze = _SelectSarze(codeValueSarze, out SelectForm selectForm);
                // The batch is stored without checking here; _PresunSarze checks that it lies in
                // the source package with stock.
                if (sarze > 0)
                    _sarzeZdroj = sarze;
                else
                    newForm = selectForm;
            }
            else if (codeValuePocet != null)
            {
                _NactiPocet(codeValuePocet);
            }

            // Skipped when closing or when another form opens; the reload then happens on return.
            if (!closed && newForm == null) ReLoadSelectedPage();
        }

        /// <summary>
        /// Handles returns from the forms opened here, keyed by the flow key given to each form.
        /// Cancelling the source choice clears the source package and batch but keeps the target
        /// and the order; cancelling the target clears only the target. Any other key goes to the
        /// base class.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "TiskStitkuSarze":
                    // Nothing to do after printing; the reload below shows the batch and quantity
                    // already cleared by _PresunSarze.
                    break;

                case "SelectZdroj":
                    {
                        if (!inputParams.GetBoolean("canceled", false))
                        {
                            int zdroj = inputParams.GetInt32("value", 0);
                            // A missing value gives 0, which _KontrolaZdroje then checks like any
                            // package.
                            _KontrolaZdroje(zdroj);

                        }
                        else
                        {
                            _baleniZdroj = 0;
                            _sarzeZdroj = 0;
                        }
                    }
                    break;

                case "SelectCil":
                    {
                        if (!inputParams.GetBoolean("canceled", false))
                        {
                            int cil = inputParams.GetInt32("value", 0);
                            _KontrolaCile(cil);
                        }
                        else
                        {
                            _baleniCil = 0;
                        }
                    }
                    break;

                case "SelectSarze":
                    {
                        if (!inputParams.GetBoolean("canceled", false))
                        {
                            // The returned batch is stored without a check, as when it is typed.
                            _sarzeZdroj = inputParams.GetInt32("value", 0);
                        }
                        else
                        {
                            _sarzeZdroj = 0;
                        }
                    }
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            if (!closed && newForm == null) ReLoadSelectedPage();
        }
        #endregion událost

        #region načtení
        /// <summary>
        /// Converts text to the quantity with Services.ConvertToDecimal; a failed conversion is
        /// reported with the message code and the text, and a value such as 0 or -2 is rejected
        /// before _pocet is set.
        /// </summary>
        private void _NactiPocet(string codeValuePocet)
        {
            decimal? pocet = null;
            try
            {
                pocet = Services.ConvertToDecimal(codeValuePocet);
            }
            catch
            {
                Message.Error("GatWMS023172", codeValuePocet);
            }
            if (pocet.Value <= decimal.Zero) Message.Error("Počet musí být kladné číslo.");
            _pocet = pocet.Value;
        }
        #endregion načtení

        /// <summary>
        /// Adds the order to the context only once one is fixed, on top of what the base class
        /// sets.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            base.NastavKontext(funkce, ref kontext, inputParams);
            if (_zakazka > 0) kontext.Reset(KontextKeys.HT_KEY_ZAKAZKA, _zakazka);
        }

        #region vnitroskladove přemisťování
        /// <summary>
        /// Přemístí množství šarže ze stavu zdrojového rozpadu na cílový rozpad.
        /// Pokud na zdrojovém rozpadu zůstane část šarže, vrátí formulář pro tisk štítku šarže.
        /// </summary>
        /// <returns>formulář na vytištění štítku</returns>
        private SwiftForm _PresunSarze()
        {
            #region zkontroluj balení
            // Moving within one package is rejected.
            if (_baleniZdroj == _baleniCil) Message.Error("Zdrojové a cílové balení se musí lišit.");
            #endregion zkontroluj balení

            #region nalezení zdrojového rozpadu šarže
            // The source side must be exactly one stock row of the source package and batch with
            // positive stock; zero or several rows are reported.
            string sqlZdroj = "select cislo_nonsubjektu, pocet_stav, zdroj, sklad, umisteni\r\nfrom lcs.stav_sk_rozpad"
                + " where uz_id1 = " + Format.ToSql(_baleniZdroj) + " and sarze = " + Format.ToSql(_sarzeZdroj) + " and pocet_stav > 0";
            Datastore dsZdroj = SqlSelect.RetrieveDatastore(sqlZdroj);
            if (dsZdroj.RowCount() == 0) Message.Error("Zdrojové balení (%0) neobsahuje zadanou šarži (%1).", SqlSelect.GetName(_baleniZdroj), SqlSelect.GetReference(_sarzeZdroj));
            if (dsZdroj.RowCount() > 1) Message.Error("Nepodařilo se jednoznačně (%0) dohledat rozpad zadané šarže (%1) v rámci balení (%2).", dsZdroj.RowCount(), SqlSelect.GetReference(_sarzeZdroj), SqlSelect.GetName(_baleniZdroj));
            decimal pocetStav = dsZdroj.GetItemDecimal(0, "pocet_stav", decimal.Zero);
            // The quantity may not exceed that stock row.
            if (pocetStav < _pocet) Message.Error("Zadaný počet (%0) šarže (%1) je větší než počet (%2) na rozpadu balení (%3).", _pocet.ToString("0.######"), SqlSelect.GetReference(_sarzeZdroj), pocetStav.ToString("0.######"), SqlSelect.GetName(_baleniZdroj));
            // A label is needed only when part of the batch stays behind, e.g. stock 10 and move 4
            // leaves 6, so vytiskni is true; moving all 10 gives false.
            bool vytiskni = pocetStav > _pocet;
            int nonsubs = dsZdroj.GetItemInt32(0, "cislo_nonsubjektu");
            int zdroj = dsZdroj.GetItemInt32(0, "zdroj");
            int sklad = dsZdroj.GetItemInt32(0, "sklad");
            int umisteniZdroj = dsZdroj.GetItemInt32(0, "umisteni");
            #endregion nalezení zdrojového rozpadu šarže

            #region nalezení cílového rozpadu šarže
            // Stays 0 when the target package holds no stock, and the source location is then used
            // for the target side.
            int umisteniCil = 0;
            sqlZdroj = "select distinct umisteni, sklad\r\nfrom lcs.stav_sk_rozpad"
                + " where uz_id1 = " + Format.ToSql(_baleniCil) + " and pocet_stav > 0";
            dsZdroj = SqlSelect.RetrieveDatastore(sqlZdroj);
            // A target with stock must sit in one location of the same warehouse as the source
            // row; then its location becomes umisteniCil.
            if (dsZdroj.RowCount() > 1) Message.Error("Nepodařilo se jednoznačně (%0) dohledat rozpad cílového balení (%1).", dsZdroj.RowCount(), SqlSelect.GetName(_baleniCil));
            if (dsZdroj.RowCount() == 1)
            {
                int skladCil = dsZdroj.GetItemInt32(0, "sklad");
                if (skladCil != sklad) Message.Error("Zdrojové (%0) a cílové (%1) balení se nacházejí na různých skladech.", SqlSelect.GetName(_baleniZdroj), SqlSelect.GetName(_baleniCil));
                umisteniCil = dsZdroj.GetItemInt32(0, "umisteni");
            }
            #endregion nalezení cílového rozpadu šarže

            #region vyskladnění a naskladnění
            // The transfer document uses the warehouse's default series and is disposed by the
            // using block.
            int idPsc = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(sklad);
            using (INrsInstance insr = NrsInstance.GetInstance(825, idPsc))
            {
                insr.Reset();
                insr.DataContainer.SetRelation(insr.Master, 0, "sklad", sklad);
                // The source breakdown is copied into the entry and the entry after it, so both
                // sides carry the same stock details before packages and locations are set.
                StavSkRozpadSrv.Rozpad rozpad1 = new StavSkRozpadSrv.Rozpad(nonsubs);

                int polozka1 = insr.NewEntry();
                insr.DataContainer.SetRelation(insr.Entries, polozka1, "zdroj", zdroj);
                rozpad1.NaplnDoPolozky(insr, polozka1);
                rozpad1.NaplnDoPolozky(insr, polozka1 + 1);
                // The unit is read as an attribute of the source row's zdroj and set on the first
                // entry with the quantity.
                int mj = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", AttributeTypes.Entries);
                insr.DataContainer.SetRelation(insr.Entries, polozka1, "mj_special", mj);
                insr.DataContainer.SetItem(insr.Entries, polozka1, "pocet", _pocet);
                // Locations are set only when the target has a known location that differs from
                // the source; otherwise both entries keep what rozpad1 filled.
                if (umisteniCil > 0 && umisteniCil != umisteniZdroj)
                {
                    insr.DataContainer.SetRelation(insr.Entries, polozka1, "umisteni", umisteniZdroj);
                    insr.DataContainer.SetRelation(insr.Entries, polozka1 + 1, "umisteni", umisteniCil);
                }
                // The first entry takes the source package, the entry after it the target package.
                insr.DataContainer.SetRelation(insr.Entries, polozka1, "uz_id1", _baleniZdroj);
                insr.DataContainer.SetRelation(insr.Entries, polozka1 + 1, "uz_id1", _baleniCil);
                // The document must be saved first, because the realization run is initialised
                // with its record number.
                insr.Update();
                using (INrsCowley c = NrsCowley.GetCowley(825, "realizace_dokladu", idPsc, false))
                {
                    c.Initialize(insr.RecordNumber, null);
                    c.Run();
                }
                // Links the new stock document to this form's WMS document.
                SqlSelect.AddDynamicRelation(WmsDoklad, insr.RecordNumber, 22730, RelationSide.Left);
            }
            #endregion vyskladnění a naskladnění

            #region naskladnění šarže na cíle
            // Records the move as a WMS item in state R on this form's WMS document, placing the
            // quantity in the target package at the target location, or at the source location
            // when the target had none.
            using (WmsPolozkaInst insp = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
            {
                insp.Reset();
                insp.DataContainer.SetRelation(insp.Master, 0, "wms_doklad", WmsDoklad);
                insp.SetRozpadIdToPolozka(nonsubs);
                insp.DataContainer.SetRelation(insp.Master, 0, "baleni", _baleniCil);
                insp.DataContainer.SetRelation(insp.Master, 0, "umisteni_2", umisteniCil > 0 ? umisteniCil : umisteniZdroj);
                insp.DataContainer.SetItem(insp.Master, 0, "pocet", _pocet);
                insp.DataContainer.SetItem(insp.Master, 0, "stav", "R");
                insp.Update();
            }
            #endregion naskladnění šarže na cíle

            #region tisk štítku
            // A print form is returned only when stock remains and the sablona_stitek_sarze
            // parameter is positive; its flow key TiskStitkuSarze brings control back to
            // ZpracujUdalostComeBack.
            SwiftForm tisk = null;
            if (vytiskni)
            {
                int sablona = System.Convert.ToInt32(GetParametr("sablona_stitek_sarze", "0"));
                if (sablona > 0)
                {
                    TiskForm tiskForm = new TiskForm(Sklad, Uzivatel, "TiskStitkuSarze", 161, "",
                        sablona, GetParametr("tiskarna_stitek_sarze", ""), "", 1, new Int32Array(new int[] { _sarzeZdroj }), true, false);
                    tisk = tiskForm;
                }
            }
            #endregion tisk štítku

            // Batch and quantity are cleared while both packages and the order stay, so the next
            // batch can be moved between the same packages.
            _sarzeZdroj = 0;
            _pocet = decimal.Zero;

            return tisk;
        }
        #endregion vnitroskladove přemisťování

        #region selectFormy
        /// <summary>
        /// Lists batches with positive stock in the source package, sorted by batch reference. An
        /// empty reference always opens the dialog; the caller treats a positive Value as a direct
        /// match and otherwise shows selectForm.
        /// </summary>
        private int _SelectSarze(string kontextRefer, out SelectForm selectForm)
        {
            string sql = "SELECT DISTINCT sarze.cislo_subjektu, sarze.reference_subjektu AS [Šarže], kks.reference_subjektu AS [Zboží], kks.nazev_subjektu as [Název zboží]"
                + "\r\nFROM lcs.stav_sk_rozpad r"
                + "\r\nJOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = r.sarze"
                + "\r\nJOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = r.zdroj"
                + "\r\nWHERE r.pocet_stav > 0"
                + "\r\nAND r.uz_id1 = " + Format.ToSql(_baleniZdroj)
                + "\r\nORDER BY 2";

            SelectForm.Config cfg = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.Dimension3,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr šarže",
                Code = sql
            };
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectSarze", cfg) { Audio = "Warning" };
            System.Int32 value = selectForm.Value(out string _);
            return value;
        }

        /// <summary>
        /// Lists packages with positive stock in the form's warehouse (the :sklad placeholder),
        /// each with its order, sorted by package name. The inner joins drop stock rows without an
        /// order or a matching package row.
        /// </summary>
        private int _SelectZdroj(string kontextRefer, out SelectForm selectForm)
        {
            string sql = "SELECT DISTINCT wz.cislo_subjektu, wz.nazev_subjektu AS [Balení], z.nazev_subjektu AS [Zakázka]"
                + "\r\nFROM lcs.stav_sk_rozpad r "
                + "\r\nJOIN lcs.wms_zasilka_22 wz ON wz.cislo_subjektu = r.uz_id1"
                + "\r\nJOIN lcs.uda_wms_zasilka_22 uda_wz ON uda_wz.cislo_subjektu = wz.cislo_subjektu"
                + "\r\nJOIN lcs.zakazka z ON z.cislo_subjektu = r.obchodni_pripad"
                + "\r\nWHERE r.pocet_stav > 0"
                + "\r\nAND r.sklad = :sklad"
                + "\r\nORDER BY 2";

            SelectForm.Config cfg = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr Zdrojového balení",
                Code = sql
            };
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectZdroj", cfg) { Audio = "Warning" };
            System.Int32 value = selectForm.Value(out string _);
            return value;
        }

        /// <summary>
        /// Accepts a source package only if its rows with positive pocet_disp have one distinct
        /// warehouse, location and order, the warehouse equals Sklad and the order is nonzero. The
        /// first accepted package fixes _zakazka; later ones must match it, e.g. with _zakazka 0 a
        /// package of order 7 sets 7, and a later package of order 8 is rejected. Only then is
        /// _baleniZdroj set.
        /// </summary>
        private void _KontrolaZdroje(int zdroj)
        {
            string sqlZdroj = "select distinct sklad, umisteni, obchodni_pripad\r\nfrom lcs.stav_sk_rozpad where pocet_disp > 0"
                + "\r\nand uz_id1 = " + Format.ToSql(zdroj);
            Datastore dsZdroj = SqlSelect.RetrieveDatastore(sqlZdroj);
            if (dsZdroj.RowCount() == 0) Message.ErrorWithContext(22351, 0, zdroj, "Zdrojové balení (%0) není stavem.", SqlSelect.GetName(zdroj));
            if (dsZdroj.RowCount() > 1) Message.ErrorWithContext(22351, 0, zdroj, "Zdrojové balení (%0) je stavem na více rozpadech.", SqlSelect.GetName(zdroj));
            if (Sklad != dsZdroj.GetItemInt32(0, "sklad", 0)) Message.ErrorWithContext(22351, 0, zdroj, "Zdrojové balení (%0) se nachází na jiném skladě.", SqlSelect.GetName(zdroj));
            int zakazka = dsZdroj.GetItemInt32(0, "obchodni_pripad", 0);
            if (zakazka == 0) Message.ErrorWithContext(22351, 0, zdroj, "Zdrojové balení (%0) nemá sledovanou zakázku.", SqlSelect.GetName(zdroj));
            if (_zakazka > 0)
            {
                if (zakazka != _zakazka) Message.ErrorWithContext(22351, 0, zdroj, "Zdrojové balení (%0) patří k jiné (%1) než aktuální (%2) zakázce.", SqlSelect.GetName(zdroj), SqlSelect.GetReference(zakazka), SqlSelect.GetReference(_zakazka));
            }
            else
                _zakazka = zakazka;
            _baleniZdroj = zdroj;
        }

        /// <summary>
        /// Lists packages of the current order. The left join keeps packages with no stock rows,
        /// and isnull turns their missing warehouse into :sklad so they pass the filter; packages
        /// with stock must be in the form's warehouse.
        /// </summary>
        private int _SelectCil(string kontextRefer, out SelectForm selectForm)
        {
            string sql = "SELECT DISTINCT wz.cislo_subjektu, wz.nazev_subjektu AS [Balení], z.nazev_subjektu AS [Zakázka]"
                + "\r\nFROM lcs.wms_zasilka_22 wz "
                + "\r\nJOIN lcs.uda_wms_zasilka_22 uda_wz ON uda_wz.cislo_subjektu = wz.cislo_subjektu"
                + "\r\nJOIN lcs.zakazka z ON z.cislo_subjektu = wz.zakazka"
                + "\r\nLEFT OUTER JOIN lcs.stav_sk_rozpad r ON wz.cislo_subjektu = r.uz_id1"
                + "\r\nWHERE z.cislo_subjektu = :zakazka AND isnull(r.sklad, :sklad) = :sklad"
                + "\r\nORDER BY 2";

            SelectForm.Config cfg = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr Cílového balení",
                Code = sql
            };
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectCil", cfg) { Audio = "Warning" };
            System.Int32 value = selectForm.Value(out string _);
            return value;
        }

        /// <summary>
        /// Accepts a target package that is empty or has one distinct stock row with positive
        /// pocet_disp. An empty target takes its order from the package attribute, which may be 0;
        /// a stocked one must have a nonzero order and the form's warehouse. A nonzero target order
        /// must match a fixed _zakazka, e.g. _zakazka 7 with an empty target of order 0 is accepted
        /// and 7 stays; with _zakazka 0 the target's order is adopted, even 0.
        /// </summary>
        private void _KontrolaCile(int cil)
        {
            string sqlZdroj = "select distinct sklad, umisteni, obchodni_pripad\r\nfrom lcs.stav_sk_rozpad where pocet_disp > 0"
                + "\r\nand uz_id1 = " + Format.ToSql(cil);
            Datastore dsZdroj = SqlSelect.RetrieveDatastore(sqlZdroj);
            if (dsZdroj.RowCount() > 1) Message.ErrorWithContext(22351, 0, cil, "Cílové balení (%0) je stavem na více rozpadech.", SqlSelect.GetName(cil));
            int zakazka = 0;
            if (dsZdroj.RowCount() == 0)
            {
                zakazka = SqlSelect.GetAttributeInt32(22351, cil, "zakazka", AttributeTypes.Entries, 0);
            }
            else
            {
                zakazka = dsZdroj.GetItemInt32(0, "obchodni_pripad", 0);
                if (zakazka == 0) Message.ErrorWithContext(22351, 0, cil, "Cílové balení (%0) nemá sledovanou zakázku.", SqlSelect.GetName(cil));
                if (Sklad != dsZdroj.GetItemInt32(0, "sklad", 0)) Message.ErrorWithContext(22351, 0, cil, "Cílové balení (%0) se nachází na jiném skladě.", SqlSelect.GetName(cil));
            }
            if (_zakazka > 0)
            {
                if (zakazka > 0 && zakazka != _zakazka) Message.ErrorWithContext(22351, 0, cil, "Cílové balení (%0) patří k jiné (%1) než aktuální (%2) zakázce.", SqlSelect.GetName(cil), SqlSelect.GetReference(zakazka), SqlSelect.GetReference(_zakazka));
            }
            else
                _zakazka = zakazka;
            _baleniCil = cil;
        }
        #endregion selectFormy
    }
}
