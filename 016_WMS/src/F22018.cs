/*
 * Drives a collection form that walks the items of a WMS document one at a time, with a form tab
 * for scanning, a grid of scanned entries and a grid of the plan. _DalsiPolozka asks the server
 * for the next item, passing a starting item number, and _ShowValues loads the returned item into
 * the collection tab through NactiPolozkuWMSkEditaci. The OK button saves the tab through
 * NewEntryCreate, and NewEntryInsert stamps every entry with state "R". The Nenalezeno button
 * sends the current item to a server function and then moves on. Selecting the form tab again
 * re-runs _DalsiPolozka, and closing asks for confirmation unless a server count for the document
 * is zero.
 */
using System;
using System.ComponentModel;
using Base;
using Message = Base.Message;
using XmlCommunicator;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlTypes;
using WMS;

namespace WMS
{
    class F22018 : FFunction
    {
        /// <summary>
        /// Collection tab; its PolozkaWMS holds the item being worked on, and 0 there means no item
        /// is loaded, which is the only state in which _DalsiPolozka fetches a new one.
        /// </summary>
        private FormTabPage _TabSber;
        private GridTabPage _TabNasnimane;
        private GridTabPage _TabInvPlan;

        private WmsButton _BtnOK;
        /// <summary>
        /// Visible only while the location box umisteni1 is validated; it is hidden again each time
        /// a new item is requested.
        /// </summary>
        private WmsButton _BtnNenalezeno;

        private ControlPanel _PanelTlacitka;

        public F22018(FunctionInfo fi, Hashtable ht) : base(fi, ht)
        {
        }

        protected override void AddControls()
        {
            _PanelTlacitka = new ControlPanel();

            _TabSber = new FormTabPage(Message.GetMessage("Sběr"), this, "Q");
            _BtnOK = new WmsButton("OK");
            _BtnNenalezeno = new WmsButton(Message.GetMessage("Nenalezeno"));

            _TabNasnimane = new GridTabPage(Message.GetMessage("Nasnímané"), 0);
            _TabInvPlan = new GridTabPage(Message.GetMessage("Plán"), 1);

            // Layout of all three pages stays suspended while the pages, buttons and handlers are
            // attached, and is resumed at the end of this method.
            _TabSber.SuspendLayout();
            _TabNasnimane.SuspendLayout();
            _TabInvPlan.SuspendLayout();

            // Pages are added in the order the user sees them: collection, scanned, plan.
            TabControl.Controls.Add(_TabSber);
            TabControl.Controls.Add(_TabNasnimane);
            TabControl.Controls.Add(_TabInvPlan);

            _TabSber.Controls.Add(_PanelTlacitka);
            // _TabSber
            _TabSber.ShowTextBox += _TabSber_ShowTextBox;
            // These collection tab events route box visibility, barcode lookup, validation state
            // and pre-validation to the handlers below.
            _TabSber.ShowCheckBox += _TabSber_ShowCheckBox;
            _TabSber.ProcessBarCodeZbozi += _TabSber_ProcessBarCodeZbozi;
            _TabSber.ValidateStateChanged += _TabSber_ValidateStateChanged;
            _TabSber.ValidatingRichBoxBefore += _ValidatingRichBoxBefore;

            // _TabInvPlan
            _TabInvPlan.DoubleClickEnterKeyDownEvent += _TabInvPlan_DoubleClickEnterKeyDownEvent;

            // _BtnOK
            this._BtnOK.Name = "btnOK";
            this._BtnOK.TabIndex = 0;
            this._BtnOK.Click += new System.EventHandler(this._BtnOK_Click);

            // _BtnNenalezeno
            this._BtnNenalezeno.Click += new System.EventHandler(this._BtnNenalezeno_Click);

            // _TabNasnimane
            _TabNasnimane.DoubleClickEnterKeyDownEvent += _TabNasnimane_DoubleClickEnterKeyDownEvent;

            // Panel tlačítka
            _PanelTlacitka.AddControls(_BtnOK, _BtnNenalezeno);

            _TabSber.ResumeLayout(false);
            _TabSber.ResumeLayout(false);
            _TabNasnimane.ResumeLayout(false);
            _TabInvPlan.ResumeLayout(false);
        }

        //===================================================================//
        // NASTAVENÍ NA ZÁKLADĚ CONFIGURACE WMS

        protected override void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key, ref EditMode mode)
        {
            // The local flag is passed as true in the fourth position and false goes in the fifth;
            // both go straight to BasePlanDefaults together with the item info kept in the tab's
            // ZIA.
            bool SkutecneMnozstvi = true;
            this.BasePlanDefaults(tabPage.ZIA, key, ref mode, SkutecneMnozstvi, false);
        }

        //===================================================================//
        // název: _TabSber_ShowTextBox

        private void _TabSber_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            // Defaults are loaded for every key before the switch, so each box gets its edit mode
            // even when this handler does not force it visible.
            this.LoadDefaults(sender, e.Key, ref e.EditMode);

            // Only the first location box is forced visible; for any other key ShowBox keeps the
            // value it arrived with.
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowBox = true;
                    break;
                default:
                    return;
            }
        }

        //===================================================================//
        // název: _TabSber_ShowCheckBox

        private void _TabSber_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            // Only umisteni1 gets a check box; it is ticked automatically once that box validates.
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowCheckBox = true;
                    break;
                default:
                    return;
            }
        }

        //===================================================================//
        // název: _TabSber_ProcessBarCodeZbozi

        private void _TabSber_ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            // Resolves the scanned goods in the base unit, writes the resolved subject number back
            // into e.Zbozi, then prefills the other rich boxes of the tab from BaseDefaults.
            FunctionInfo fi = this.Finfo;
            Globals.ZboziInfoArgs zia;
            Globals.GetZboziInfo(e.Zbozi, e.Zdroj, Globals.TypMerneJednotky.Zakladni, out zia, sender.TypPolozky, fi.Funkce);
            e.Zbozi = zia.CisloSubjektu;
            foreach (WMSTextBoxesEnum key in sender.WMSRichBoxy.Keys)
            {
                EditMode mode = new EditMode();
                this.BaseDefaults(zia, key, ref mode);
                // A box is filled only when BaseDefaults produced text for it; for pocet_jednotka
                // a text such as "3" converts to 3, which is above 0, so it passes as well.
                if (!String.IsNullOrEmpty(mode.EditText) || (key == WMSTextBoxesEnum.pocet_jednotka && Others.ConvertToDecimal(mode.EditText, 0m) > 0m))
                {
                    // The goods box is skipped because e.Zbozi already carries the resolved value
                    // back to the tab.
                    if (key != WMSTextBoxesEnum.zbozi)
                    {
                        sender.WMSRichBoxy[key].SetTextAndValidate(mode.EditText);
                    }
                }
            }
        }

        //===================================================================//
        // název: _TabSber_ValidateStateChanged

        private void _TabSber_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            // Only changes of umisteni1 matter here: a validated location ticks its check box and
            // offers Nenalezeno, and an unvalidated one hides the button.
            switch (arg.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    if (arg.Validated)
                    {
                        sender.WMSRichBoxy[WMSTextBoxesEnum.umisteni1].CheckBoxState = CheckState.Checked;
                        _BtnNenalezeno.Visible = true;
                    }
                    else
                    {
                        _BtnNenalezeno.Visible = false;
                    }
                    break;
            }
        }

        //===================================================================//
        // název: _ValidatingRichBoxBefore

        private void _ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            // Validation of the batch box sarze is stopped by setting Proceed to false; all other
            // keys pass through unchanged.
            switch (e.Key)
            {
                case WMSTextBoxesEnum.sarze:
                    e.Proceed = false;
                    break;
                default:
                    return;
            }
        }

        //===================================================================//
        // název: _TabNasnimane_DoubleClickEnterKeyDownEvent

        private void _TabNasnimane_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            try
            {
                // Double-click or Enter on a scanned row loads that entry in edit mode and
                // switches to the collection tab only if loading succeeded; otherwise the grid
                // stays selected.
                if (this._ShowValues(value, true))
                {
                    VyberTabPage(_TabSber);
                    return;
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        //===================================================================//
        // název: _TabInvPlan_DoubleClickEnterKeyDownEvent

        private void _TabInvPlan_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
    		// Clearing the current item first makes PolozkaWMS 0, which _DalsiPolozka needs before
    		// it fetches; the chosen plan row value is passed as the starting point.
    		_TabSber.ResetPolozkyWMS();
            this._DalsiPolozka(_TabSber, value);
            VyberTabPage(_TabSber);
        }

        private void _BtnNenalezeno_Click(object sender, EventArgs e)
        {
            // Runs only with an item loaded and only when the user picks answer index 0 of the
            // yes/no question.
            if (this._TabSber.PolozkaWMS > 0 && QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Uložit položku jako nenalezenou?")) == 0)
            {
                try
                {
                    // The item number is kept here so it can still serve as the starting point
                    // after the tab is reset.
                    int nonsubjekt = _TabSber.PolozkaWMS;
                    XmlResult result;
    				// Only an exception from this call stops the reset and the advance to the next
    				// item below.
    				XML.RunFunction(new XMLRunArgs(22628, 22265) {
    					FolderID = 22164,
    					SubjectID = { nonsubjekt }
    				}, out result);
    				_TabSber.ResetPolozkyWMS();
                    this._DalsiPolozka(_TabSber, nonsubjekt);
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                }
            }
        }

        private void _BtnOK_Click(object sender, EventArgs e)
        {
            // Saves the collection tab as a new entry with KontrolaStavuVC.BezKontroly;
            // NewEntryInsert below sets the entry state before the base insert runs.
            this.NewEntryCreate(_TabSber, false, KontrolaStavuVC.BezKontroly);
        }

        /// <summary>
        /// Fetches and loads the next document item for a form tab. It returns false when the tab
        /// is not exactly a FormTabPage, when it already holds an item, when the server call fails
        /// or reports ugNotOK, or when no record loads.
        /// </summary>
        private bool _DalsiPolozka(System.Windows.Forms.TabPage tabPage, int nonsubjekt)
        {
            bool result = false;

            // The type comparison is exact, so a subclass of FormTabPage is treated as no form at
            // all.
            if (tabPage.GetType() == typeof(FormTabPage))
            {
                FormTabPage form = (FormTabPage)tabPage;
                // An item already on the tab is kept: nothing is fetched and only focus moves.
                if (form.PolozkaWMS == 0)
                {
                    try
                    {
                        _BtnNenalezeno.Visible = false;
                        XMLRunArgs args = new XMLRunArgs(22599, 22264);
                        // Server warnings are suppressed; messages are instead shown below through
                        // InfoText, and only when no item was loaded.
                        args.SupressWarningMsg = true;
                        args.SubjectID.Add(this.DokladWMSArgs.DokladWMS);

                        UserDataParams Parametry = new UserDataParams();
                        // The starter parameter passes the item to continue from; page creation
                        // passes 0.
                        Parametry.AddParameter("starter", nonsubjekt);
                        args.UserData.Add(Parametry);

                        XmlResult xr;
                        result = XML.RunFunction(args, out xr);

                        if (result)
                        {
                            // Only the first returned record is used, converted to an item number
                            // with 0 as fallback, and _ShowValues rejects 0, so a bad value yields
                            // false.
                            if (xr.ResultedRecords.Count > 0) //načíst hodnoty
                            {
                                try
                                {
                                    result = this._ShowValues(Others.ConvertToInt(xr.ResultedRecords[0], 0));
                                }
                                catch
                                {
                                    result = false;
                                }
                            }
                            // A ugNotOK audit state overrides a successful load.
                            if (xr.State == XmlResult.AuditlogState.ugNotOK) { result = false; }
                            // A message is shown only on failure; on success any earlier info text
                            // on the tab is closed.
                            if (!String.IsNullOrEmpty(xr.Messages.message) && !result) InfoText.Show(_TabSber, xr.Messages.message);
                            else if (result) InfoText.Close(_TabSber);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex);
                    }
                }

                // Focus returns to the first field whether or not an item was fetched.
                form.FocusToFirst();
            }
            return result;
        }

        private bool _ShowValues(int nonsubjekt)
        {
            // Loads an item in view mode, with editace false.
            return this._ShowValues(nonsubjekt, false);
        }

        /// <summary>
        /// For the given wms_polozka the ZIA will be retrieved, later used for stock search (sber).
        /// </summary>
        /// <param name="nonsubjekt">wms_polozka</param>
        private bool _ShowValues(int nonsubjekt, bool editace)
        {
            bool result = true;

            // Item number 0 means nothing to load, so it is rejected without calling the tab.
            if (nonsubjekt == 0)
                return false;

            // Quantities are loaded in the document unit, unlike the base unit used when goods are
            // scanned.
            result = _TabSber.NactiPolozkuWMSkEditaci(nonsubjekt, Globals.TypMerneJednotky.Dokladova, editace, DokladWMSArgs.DokladWMS, this.Finfo.Funkce);
            return result;
        }

        protected override void CreatePageControls(FormTabPage tabpage)
        {
            // On page creation the tab holds no item yet, so the next item is requested with
            // starter 0.
            this._DalsiPolozka(_TabSber, 0);
        }

        //===================================================================//
        // název: SetShortCutParams

        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            // Shortcuts to InfoZbozi and InfoPozice get no parameters from this form; every other
            // function gets the base parameters.
            switch (fi.StdFunkce)
            {
                case WMSFunkce.InfoZbozi:
                case WMSFunkce.InfoPozice:
                    break;
                default:
                    base.SetShortCutParams(fi, ref par);
                    break;
            }
        }

        //===================================================================//
        // název: OnClosing
        // popis: Upozornění na neuložené položky.

        protected override void OnClosing(CancelEventArgs e)
        {
            // Without a document nothing here runs, and base.OnClosing is not called either.
            if (DWMSExists)
            {
                Boolean zavritFormular = false;

                try
                {
                    Retrieve data = new Retrieve("polozky_zavedeno");
                    data.AddParameter("wms_doklad", this.DokladWMSArgs.DokladWMS);
    				DataTable dt;
    				// The form closes without a question only when the first cell of the query
    				// result is 0; a failed retrieve leaves zavritFormular false, so the question
    				// is asked.
    				if (data.RetrieveDT(out dt)) zavritFormular = (Convert.ToInt32(dt.Rows[0][0]) == 0);
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                    // An error cancels the close, and because zavritFormular stays false the
                    // question below is still shown.
                    e.Cancel = true;
                }

                if (zavritFormular)
                    base.OnClosing(e);
                else
                {
                    try
                    {
                        QuestionForm.Config qc = new QuestionForm.Config();
                        qc.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);
                        qc.Buttons.Add(Message.GetMessage("Přerušit"), 0);
                        qc.Buttons.Add(Message.GetMessage("Zpět"), -1);
                        var close = QuestionForm.Show(qc);
                        // Answer 0 (Přerušit) leaves e.Cancel as it is so the close goes on; -1
                        // (Zpět) cancels it.
                        switch (close)
                        {
                            case -1:
                                e.Cancel = true;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex);
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        protected override void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = TabControl.SelectedIndex;
            System.Windows.Forms.TabPage page = TabControl.TabPages[index];
            // Grid tabs are refreshed when selected; the form tab instead tries to fetch the next
            // item, which only happens when it holds none.
            if (page.GetType() == typeof(GridTabPage))
            {
                RefreshTabPage((GridTabPage)page);
            }
            else
                if (TabControl.TabPages[index].GetType() == typeof(FormTabPage))
                {
                    FormTabPage form = (FormTabPage)page;
                    this._DalsiPolozka(page, form.PolozkaWMS);
                }
        }

        protected override void ConfigRozpracovane(ref FSelect.Config config)
        {
            // The list of documents in progress offers OK and Cancel and is not forced to open.
            config.Buttons = FSelect.ButtonsEnum.OkStorno;
            config.AlwaysShowDialog = false;
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            // This form cannot create documents; the exception is thrown every time, so work goes
            // on only in existing documents.
            throw new FFunctionException("Neexistují žádné rozpracované doklady pro tuto funkci.");
        }

    	protected override ArrayList NewEntryInsert(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS, DataTable serialNumbers, DataTable underlyingItems, ref string messApl, ref string messSys, bool kumulovatPolozky)
    	{
    		// Every entry inserted by this form gets state "R" before the base insert runs.
    		polozkaWMS.stav = "R";
    		return base.NewEntryInsert(tabSber, polozkaWMS, serialNumbers, underlyingItems, ref messApl, ref messSys, kumulovatPolozky);
    	}
    }
}
