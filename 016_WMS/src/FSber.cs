/*
 * Abstract base for collection functions. AddControls builds the Sběr form tab, whose box order
 * depends on zbozi_jako_prvni, and three grid tabs with captions taken from parameters, but
 * attaches only the form and scanned tabs. BeforeLoadFunction adds the document and difference
 * tabs only for documents with a source, and shows a notice when everything has been issued.
 * Subclasses supply the item type, the unit type and box visibility through abstract hooks. A
 * scanned goods code is checked against the document items according to kontrola_zbozi. Barcodes
 * read while another tab is showing are routed into the goods box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using BarCodeScanner;
using System.Data;
using Base;

namespace WMS
{
    abstract class FSber : FFunction
    {
        protected FormTabPage TabSber;
        protected GridTabPage TabDoklad;
        protected GridTabPage TabNasnimane;
        protected GridTabPage TabRozdil;
        protected WmsButton BtnOK;

        /// <summary>
        /// These hooks are attached as TabSber event handlers in AddControls.
        /// </summary>
        protected abstract void ShowCheckBox(Object sender, ref FormTabPage.ShowCheckBoxEventArgs e);
        protected abstract void ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e);
        protected abstract string GetTypPolozky();

        protected abstract Globals.TypMerneJednotky GetTypMerneJednotky();
        protected virtual string DocumentTabName
        {
            get { return Base.Message.GetMessage("Položky dokl."); }
        }

        public FSber(FFunction.FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }

        protected override void AddControls()
        {
            TabSber = new FormTabPage(Base.Message.GetMessage("Sběr"), this, GetTypPolozky());
            List<FFunction.WMSTextBoxesEnum> list = new List<FFunction.WMSTextBoxesEnum>();
            // The location box comes before goods when zbozi_jako_prvni is anything but "A".
            // CreatePageControls and OnRetrievedBarCode test the same parameter, so the first box
            // created and the barcode routing follow the same mode.
            if (Params.GetStringValue("zbozi_jako_prvni", "A") != "A") list.Add(FFunction.WMSTextBoxesEnum.umisteni1);
            list.Add(FFunction.WMSTextBoxesEnum.zbozi);
            list.Add(FFunction.WMSTextBoxesEnum.note);
            TabSber.RichBoxOrder = FFunction.NastavPoradiDimenzi(list, this);
            BtnOK = new WmsButton("OK");

            // Parameters zalozka_0, zalozka_1 and zalozka_2 override the captions of grid tabs 0,
            // 1 and 2.
            string tabtext = Params.GetStringValue("zalozka_0", Base.Message.GetMessage("Nasnímané"));
            TabNasnimane = new GridTabPage(tabtext, 0);
            tabtext = Params.GetStringValue("zalozka_1", DocumentTabName);
            TabDoklad = new GridTabPage(tabtext, 1);
            tabtext = Params.GetStringValue("zalozka_2", Base.Message.GetMessage("Rozdíl"));
            TabRozdil = new GridTabPage(tabtext, 2);

            
            this.TabSber.SuspendLayout();
            TabNasnimane.SuspendLayout();
            TabDoklad.SuspendLayout();
            TabRozdil.SuspendLayout();

            this.TabControl.Controls.Add(this.TabSber);
            this.TabControl.Controls.Add(this.TabNasnimane);
            // TabDoklad and TabRozdil are built here but attached in BeforeLoadFunction, and only
            // when the document has a source.
            this.TabSber.Controls.Add(this.BtnOK);

            this.TabSber.ShowTextBox += new FormTabPage.OnShowTextBox(this.ShowTextBox);
            this.TabSber.ShowCheckBox += new FormTabPage.OnShowCheckBox(this.ShowCheckBox);
            this.TabSber.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(this.ProcessBarCodeZbozi);
            this.TabSber.ValidateStateChanged += new FormTabPage.ValidateStateChangedEvent(this.ValidateStateChanged);

            this.BtnOK.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BtnOK.Name = "btnOK";
            this.BtnOK.TabIndex = 1;
            this.BtnOK.Click += new System.EventHandler(this.BtnOK_Click);

            this.TabNasnimane.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(TabNasnimane_DoubleClickEnterKeyDownEvent);
            this.AddEntryButtons(this.TabNasnimane, true);
            this.TabDoklad.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(TabDoklad_DoubleClickEnterKeyDownEvent);



            this.TabSber.ResumeLayout(false);
            TabNasnimane.ResumeLayout(false);
            TabDoklad.ResumeLayout(false);
            TabRozdil.ResumeLayout(false);
        }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            if (DokladSPodkladem)
            {
                this.TabControl.Controls.Add(this.TabDoklad);
                this.TabControl.Controls.Add(this.TabRozdil);

                if (KontrolovatMnozstvi)
                {
                    // When everything has been issued, InfoText covers TabSber with the message
                    // and hides its other controls. Otherwise any earlier message is removed and
                    // the controls are shown again.
                    if (JeVseVydano())
                        InfoText.Show(TabSber, Base.Message.GetMessage("Všechny položky dokladu byly načteny v plném množství."));
                    else
                        InfoText.Close(TabSber);
                }
            }

            int zalozka = VychoziZalozka;
            // The Count check means an index for a tab that was never added, e.g. the document tab
            // without a source, leaves the current selection unchanged.
            if (zalozka >= 0 && (TabControl.TabPages.Count > zalozka) && (TabControl.SelectedIndex != zalozka))
                TabControl.SelectedIndex = zalozka;
        }

        protected virtual void ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            // In location-first mode, a validated location creates the goods box so collection can
            // continue.
            if (arg.Key == FFunction.WMSTextBoxesEnum.umisteni1)
            {
                if (arg.Validated)
                {
                    sender.CreateWMSBox(FFunction.WMSTextBoxesEnum.zbozi);
                }
            }
        }

        protected virtual void ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            // CisloObjektu is zeroed first, so a value that is still 0 or less after GetZboziInfo
            // is treated below as goods not matched to a document item.
            sender.CisloObjektu = 0;
            sender.ResetPolozkyWMS();
            sender.SmazDimenze();
            Globals.TypMerneJednotky typ = GetTypMerneJednotky();
            sender.GetZboziInfo(ref e.Zbozi, e.Zdroj, typ, this.DokladSPodkladem, DokladWMSArgs.DokladWMS, Finfo.Funkce);
            //Z doklad wms se nastavuji defaultni hodnoty

            if (DokladSPodkladem)
            {
                // kontrola_zbozi "K" (the default) rejects unmatched goods. "O" rejects them
                // unless TypKmenKarta is "O" or "V". "U" asks the user and rejects on any answer
                // other than 0. Any other value accepts them. For example, "O" with TypKmenKarta
                // "V" goes straight on to VykresliDimenze.
                string typKontroly = Params.GetStringValue("kontrola_zbozi", "K");
                if (sender.CisloObjektu <= 0)
                {
                    if (typKontroly == "K" || (typKontroly == "O" && sender.ZIA.TypKmenKarta != "O" && sender.ZIA.TypKmenKarta != "V"))
                    {
                        Base.Message.Error("Zboží nebylo dohledáno mezi položkami dokladu.");
                        e.Result = false;
                        return;
                    }
                    else  if (typKontroly == "U")
                    {
                        if (Base.QuestionForm.Show(Base.Message.AnoNe, 0, Base.Message.GetMessage("Zboží nebylo dohledáno mezi položkami dokladu.") + " " + Base.Message.GetMessage("Přejete si přidat novou položku?")) != 0)
                        {
                            e.Result = false;
                            return;
                        }
                    }
                }
            }
            
            // Reached for accepted goods and whenever the document has no source.
            sender.VykresliDimenze();
        }

        protected virtual void TabDoklad_DoubleClickEnterKeyDownEvent(GridTabPage sender, Int32 value)
        {
            // A document row opens only if NactiPolozkuWMSkUlozeni succeeds. The grid is then
            // remembered as the calling tab.
            if (TabSber.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS, GetTypMerneJednotky(), Finfo.Funkce))
            {
                this.VyberTabPage(TabSber);
                this.CallingTabPage = sender;
            }
        }

        protected virtual void TabNasnimane_DoubleClickEnterKeyDownEvent(GridTabPage sender, Int32 value)
        {
            // If the scanned entry cannot be loaded for editing, the form is reset instead of
            // switching tabs.
            if (TabSber.NactiPolozkuWMSkEditaci((Int32)value, Finfo.Funkce))
            {
                this.VyberTabPage(TabSber);
                this.CallingTabPage = sender;
            }
            else
                ResetFormTabPage(TabSber);
        }

        protected virtual void BtnOK_Click(object sender, EventArgs e)
        {
            NewEntryCreate(TabSber, false, FFunction.KontrolaStavuVC.BezKontroly);
        }

        #region VAR. CHARACTERISTIKY

        protected override int VychoziZalozka
        {
            get
            {
                // Adds 1 to the parameter, so the default -1 gives index 0 (the form tab) and 1
                // gives index 2.
                return Params.GetInt32Value("vychozi_zalozka", -1) + 1;
            }
        }


        /// <summary>
        /// Returns true only when the retrieval succeeds and its first cell is 0. A failed
        /// retrieval, or an exception such as an empty result table, returns false.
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

        protected override void CreatePageControls(FormTabPage tabPage)
        {
            // The same zbozi_jako_prvni test as in AddControls decides whether goods or location
            // is the first box created.
            if (Params.GetStringValue("zbozi_jako_prvni", "A") == "A")
                tabPage.CreateWMSBox(WMSTextBoxesEnum.zbozi);
            else
                tabPage.CreateWMSBox(WMSTextBoxesEnum.umisteni1);
        }
        #endregion


        protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
        {
            try
            {
                // Redirects only when the form tab exists, is not the selected tab and has a goods
                // box, and when either goods come first or the location box exists and is
                // validated. For example, in location-first mode with no validated location, the
                // scan goes to the base handler. A scan while the form tab is selected also goes
                // to the base handler.
                if (TabSber != null
                    && TabControl.TabPages[TabControl.SelectedIndex] != TabSber
                    && TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.zbozi)
                    && (Params.GetStringValue("zbozi_jako_prvni", "A") == "A" || (TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.umisteni1) && TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni1].IsValidated)))
                {

                    VyberTabPage(TabSber);
                    TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].SetTextAndValidate(e.BarCode, e.CodeType);
                }
                else
                    base.OnRetrievedBarCode(sender, e);
            }
            catch (Exception exc)
            {
                Globals.CatchEx(exc);
            }
        }
    }
}
