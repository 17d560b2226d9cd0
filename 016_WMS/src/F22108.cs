/*
 * A collection function with a Sběr form tab and a Nasnímané grid tab, and no document or
 * difference tabs. Scanning goods clears the dimensions and loads the goods info. When the goods
 * track batches ("A"), note and batch boxes are created. Batch validation looks the batch up
 * through VyberDokladu, then reloads the goods info with the chosen batch as source and redraws
 * the dimensions. OK checks the entered values and creates the entry, reporting any failure
 * through CatchEx.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using Base;
using BarCodeScanner;
using System.Data;

namespace WMS
{
    class F22108 : FFunction
    {
        private FormTabPage _TabSber;
        private GridTabPage _TabNasnimane;
        private WmsButton _BtnOK;

        public F22108(FunctionInfo fi, Hashtable param)
            : base(fi, param)
        {
            
        }

        #region PULBIC VIRTUAL

        protected override void AddControls()
        {
            _TabSber = new FormTabPage(Base.Message.GetMessage("Sběr"), this, "I");

            // The list starts with goods and note; NastavPoradiDimenzi then works out the order of
            // the remaining boxes.
            List<FFunction.WMSTextBoxesEnum> bufor = new List<WMSTextBoxesEnum>();
            bufor.Add(WMSTextBoxesEnum.zbozi);
            bufor.Add(WMSTextBoxesEnum.note);
            bufor = NastavPoradiDimenzi(bufor, this);

            // Removing and re-adding quantity and location puts them last whatever position
            // NastavPoradiDimenzi gave them, e.g. zbozi, note, sarze, pocet_jednotka, umisteni1.
            if (bufor.Contains(WMSTextBoxesEnum.pocet_jednotka))
                bufor.Remove(WMSTextBoxesEnum.pocet_jednotka);
            if (bufor.Contains(WMSTextBoxesEnum.umisteni1))
                bufor.Remove(WMSTextBoxesEnum.umisteni1);
            bufor.Add(WMSTextBoxesEnum.pocet_jednotka);
            bufor.Add(WMSTextBoxesEnum.umisteni1);
            _TabSber.RichBoxOrder = bufor;
            // Layout stays suspended on both tabs until all controls and handlers are attached,
            // and is resumed at the end.
            this._TabSber.SuspendLayout();


            _TabNasnimane = new GridTabPage(Base.Message.GetMessage("Nasnímané"), 0);
            _TabNasnimane.SuspendLayout();

            this.TabControl.Controls.Add(this._TabSber);
            this.TabControl.Controls.Add(this._TabNasnimane);

            _BtnOK = new WmsButton("OK");
            _BtnOK.Dock = DockStyle.Bottom;
            _BtnOK.Click += this._BtnOK_Click;
            this._TabSber.Controls.Add(_BtnOK);

            _TabSber.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(_TabSber_ProcessBarCodeZbozi);
            _TabSber.ShowTextBox += new FormTabPage.OnShowTextBox(_TabSber_ShowTextBox);
            _TabSber.ShowCheckBox += new FormTabPage.OnShowCheckBox(_TabSber_ShowCheckBox);
            _TabSber.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(_TabSber_ValidatingRichBoxBefore);
            _TabSber.ValidateStateChanged += new FormTabPage.ValidateStateChangedEvent(_TabSber_ValidateStateChanged);
            AddEntryButtons(_TabNasnimane, false);
            this._TabSber.ResumeLayout(false);
            _TabNasnimane.ResumeLayout(false);
        }
 
        #endregion

        #region PRIVATE EVENTS

        private void _TabSber_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            if (arg.Key == FFunction.WMSTextBoxesEnum.sarze)
            {
                if (arg.Validated)
                {
                    int zbozi = 0;
                    // The subject is read before SmazDimenzeZa runs. It is then passed as the
                    // source, with zbozi starting at 0 by ref, so the goods info is looked up from
                    // the chosen batch.
                    int zdroj = sender.WMSRichBoxy[FFunction.WMSTextBoxesEnum.sarze].SubjectValue; //potrebujeme promennou, protoze se v dalsich pouzitich vynuluje
                    sender.SmazDimenzeZa(FFunction.WMSTextBoxesEnum.sarze);
                    DataTable tabDozu;
                    // The unit type is Dokladova when the document has a source and Skladova
                    // otherwise.
                    sender.GetZboziInfo(ref zbozi, zdroj, 0, GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Dokladova : Globals.TypMerneJednotky.Skladova), false, DokladWMSArgs.DokladWMS, Finfo.Funkce, sender.SkladPolozka, out tabDozu);
                    sender.VykresliDimenze();
                }
            }
        }

        /// <summary>
        /// Handles batch validation itself. The goods subject number is passed as zdroj. A positive
        /// result writes the chosen text back into the box and becomes e.Subject. Zero or a
        /// negative result sets Success to false. Proceed is set to false for the batch key
        /// whatever the result.
        /// </summary>
        private void _TabSber_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            if (e.Key == FFunction.WMSTextBoxesEnum.sarze)
            {
                string text;
                e.Parametry.AddParameter("zdroj", sender.ZIA.CisloSubjektu);
                int result = Globals.VyberDokladu("sarze", sender.WMSRichBoxy[FFunction.WMSTextBoxesEnum.sarze].TextValue, e.Parametry, this, out text);
                if (result > 0)
                {
                    sender.WMSRichBoxy[FFunction.WMSTextBoxesEnum.sarze].TextValue = text;
                    e.Subject = result;
                }
                else
                    e.Success = false;
                e.Proceed = false;
            }
        }

        private void _TabSber_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            // Defaults are loaded first, so the read-only settings in the switch below win over
            // anything LoadDefaults set for expiry and production date.
            LoadDefaults(sender, e.Key, ref e.EditMode);

            switch (e.Key)
            {
                case FFunction.WMSTextBoxesEnum.zbozi:
                    break;
                case FFunction.WMSTextBoxesEnum.note:
                    break;
                case FFunction.WMSTextBoxesEnum.exspirace:
                    e.EditMode.ReadOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.datum_vyroby:
                    e.EditMode.ReadOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.pocet_jednotka:
                    // Auto-confirm of the quantity is enabled only when
                    // rychle_potvrzovani_mnozstvi is "A"; the default "N" leaves it off.
                    if (Params.GetStringValue("rychle_potvrzovani_mnozstvi", "N") == "A")
                        e.EditMode.AutoConfirm = true;
                    break;
            }
        }

        void _TabSber_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            // The checkbox is hidden for every key.
            e.ShowCheckBox = false;
        }


        private void _TabSber_ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            sender.SmazDimenze();
            // The assignment inside the condition stores _ProcessZbozi's result in e.Result. That
            // result is always true, so this branch always runs.
            if (e.Result = _ProcessZbozi(sender, ref e.Zbozi, e.Zdroj, 0))
            {
                // With batch tracking "A", the note and batch boxes are created instead of drawing
                // the dimensions now. The dimensions are drawn later, once the batch validates in
                // _TabSber_ValidateStateChanged.
                if (sender.ZIA.SledovatVyrobniSarzi == "A")
                {
                    sender.CreateWMSBox(FFunction.WMSTextBoxesEnum.note);
                    sender.CreateWMSBox(FFunction.WMSTextBoxesEnum.sarze);
                }
                else
                    sender.VykresliDimenze();
            }
        }

        /// <summary>
        /// Always returns true whatever GetZboziInfo did; its only caller passes 0 as cisloObjektu.
        /// </summary>
        private bool _ProcessZbozi(FormTabPage sender, ref int zbozi, int zdroj, int cisloObjektu)
        {
            DataTable tabDozu;
            sender.GetZboziInfo(ref zbozi, zdroj, cisloObjektu, GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Dokladova : Globals.TypMerneJednotky.Skladova), false, DokladWMSArgs.DokladWMS, Finfo.Funkce, sender.SkladPolozka, out tabDozu);
            
            return true;
        }

        private void _BtnOK_Click(object sender, EventArgs e)
        {
            try
            {
                string text;
                // A failed value check is thrown as FFunctionException, so the message goes to
                // CatchEx and no entry is created.
                if (!_TabSber.ZkontrolujHodnotyWMS(out text))
                {
                    throw new FFunctionException(text);
                }
                ArrayList Docs = NewEntryCreate(_TabSber, false, FFunction.KontrolaStavuVC.BezKontroly);
            }
            catch (Exception exc)
            {
                Globals.CatchEx(exc);
            }
        }

        #endregion

        #region VAR. CHARACTERISTIKY

        /// <summary>
        /// Returns true only when the retrieval succeeds and the first cell of the first row equals
        /// 0. A failed retrieval returns false. An empty table makes Rows[0] throw, which the catch
        /// also turns into false.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            try
            {
                Retrieve retRozdil = new Retrieve("pocet_realizovano_presunuto");
                retRozdil.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                DataTable tabRozdil;
                if (retRozdil.RetrieveDT(out tabRozdil))
                    return (Convert.ToInt32(tabRozdil.Rows[0][0]) == 0);

                return false;
            }
            catch (Exception exc)
            {
                Globals.CatchEx(exc);
                return false;
            }
        }

        /// <summary>
        /// Inserts the document directly, without the source-selection step used in F22009.
        /// </summary>
        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }
        #endregion

        #region PROTECTED OVERRIDE
        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            base.SetShortCutParams(fi, ref par);
        }

        /// <summary>
        /// Base defaults are applied first, then the location label is replaced with the "Místo"
        /// message.
        /// </summary>
        protected override void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key, ref EditMode mode)
        {
            base.LoadDefaults(tabPage, key, ref mode);

            switch (key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    mode.DefaultLabelValue = Base.Message.GetMessage("Místo");
                    break;
            }
        }
        #endregion
    }
}
