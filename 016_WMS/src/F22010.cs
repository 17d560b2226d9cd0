/*
 * Drives a handheld warehouse screen that works through a planned movement document one item at a
 * time: it moves goods either directly between positions, or via a transport device as a load step
 * and then an unload step. The `prepravni_zarizeni` parameter decides which tabs AddControls
 * builds. Opening a form tab, switching tabs, and the Nenalezeno/Uvolnit buttons all end in
 * `_NactiDalsiPolozku`, which asks an XML function for the next plan item and loads it into the
 * tab. The plan grid tab refreshes, edits or picks items, and `_Starter` carries the item picked
 * there into later requests. Creating the document, realizing it and closing the form add
 * configuration-driven prompts about target warehouse, positions, device, source documents and
 * shipments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using Base;
using Message = Base.Message;
using XmlCommunicator;
namespace WMS
{
	//SD004
    internal class F22010 : FFunction
    {
				//VYP-VST
        //Plánovací tlačítka
        ControlPanel _TlacitkaPresun;
        /// <summary>
        /// Only one of the two button panels is created, depending on whether the transport-device
        /// mode is on, so the other field stays null.
        /// </summary>
        ControlPanel _TlacitkaNaloz;

        #region Layout

        /// <summary>
        /// The tab fields are filled by AddControls; in either mode the fields for the other mode
        /// stay null, and several methods test for null or compare a tab against them to work out
        /// which step a page performs.
        /// </summary>
        FormTabPage _TabNaloz;
        FormTabPage _TabVyloz;
        FormTabPage _TabPresun;
        GridTabPage _TabPlanView;
        GridTabPage _TabVozik;

        #region - button Controls -

        private WmsButton _BtnPresun;
        private WmsButton _BtnAktualizuj;
        private WmsButton _BtnEdituj;
        private WmsButton _BtnNaloz;
        private WmsButton _BtnVyloz;

        //L03    
        private WmsButton _BtnNenalezeno;
        /// <summary>
        /// Both this button and Nenalezeno are created once and placed on whichever single button
        /// panel the current mode builds.
        /// </summary>
        private WmsButton _BtnUvolniMnozstvi;

        #endregion

        #endregion

        #region HelpFunctions

        /// <summary>
        /// Reads the source-document class from the PAR_PODKLAD parameter and falls back to the
        /// ns211 class. CreateNewWmsDocument and ConfigRozpracovane treat a result of 0 as no
        /// source document.
        /// </summary>
        protected override int PodkladClassNumber
        {
            get { return Params.GetInt32Value(PAR_PODKLAD, (int)DataObjectType.ns211); }
        }

        /// <summary>
        /// Starts at 0. After an item is successfully picked on the plan tab into the move tab, it
        /// holds that plan item. Every later ordinary load request sends it as the "starter"
        /// user-data parameter.
        /// </summary>
        int _Starter = 0;

        #endregion

        /// <summary>
        /// Builds nothing here: the controls are created when the base class calls AddControls.
        /// </summary>
        public F22010(FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }
        /// <summary>
        /// Doplní ruční nestandardní záložky.
        /// </summary>
        void _GenerujZalozky() {
            // Only indexes 2 and 3 are checked, so at most two extra grid tabs can appear, each
            // named by the parameter "zalozka_2" or "zalozka_3". An empty or missing name skips
            // that index.
            for (int i = 2; i < 4; i++)
            {
                string NazevZalozky = Params.GetStringValue("zalozka_" + i.ToString(), String.Empty);
                if (!String.IsNullOrEmpty(NazevZalozky))
                {
                    GridTabPage TabNonstd = new GridTabPage(NazevZalozky, i);
                    TabControl.TabPages.Add(TabNonstd);
                }
            }
        }

        /// <summary>
        /// Adds tabs in a fixed order. It adds either Naložit, Přepr.zař. and Vyložit, or just
        /// Přesun, then the plan grid, then any extra tabs. Each page is wrapped in
        /// SuspendLayout/ResumeLayout so its children are laid out in one pass.
        /// </summary>
        protected override void AddControls()
        {
            #region Layout

            // L03
            _BtnNenalezeno = new WmsButton(Message.GetMessage("Nenalezeno"));
            _BtnNenalezeno.Click += new EventHandler(_BtnNenalezeno_Click);
            _BtnUvolniMnozstvi = new WmsButton(Message.GetMessage("Uvolnit"));
            _BtnUvolniMnozstvi.Click += new EventHandler(_BtnUvolniMnozstvi_Click);

            List<WMSTextBoxesEnum> BoxOrder = new List<WMSTextBoxesEnum>();
            // "A" selects the two-step mode, in which goods are loaded onto a transport device and
            // later unloaded from it. Any other value builds the single move tab.
            if (Params.GetStringValue("prepravni_zarizeni", "N") == "A")
            {
                // Naložení
                _TabNaloz = new FormTabPage(Message.GetMessage("Naložit"),
                                         this, "N", false);
                _TabNaloz.SuspendLayout();
                TabControl.Controls.Add(_TabNaloz);
                _TabNaloz.ShowTextBox += new FormTabPage.OnShowTextBox(_ShowTextBox);

                //Tlačítka
                _TlacitkaNaloz = new ControlPanel();
                _TlacitkaNaloz.SuspendLayout();
                _TabNaloz.Controls.Add(_TlacitkaNaloz);
                _BtnNaloz = new WmsButton(Message.GetMessage("Nalož"));
                _BtnNaloz.Click += new EventHandler(_BtnNaloz_Click);
                // The load panel reuses the same Nenalezeno and Uvolnit buttons that the move
                // panel would get in the other mode.
                _TlacitkaNaloz.AddControls(_BtnNaloz, _BtnNenalezeno, _BtnUvolniMnozstvi); //L03  
                _TlacitkaNaloz.ResumeLayout(false);
                _TabNaloz.ResumeLayout(false);

                // Přepravní zařízení
                _TabVozik = new GridTabPage(Message.GetMessage("Přepr.zař."), 1);
                _TabVozik.SuspendLayout();
                TabControl.Controls.Add(_TabVozik);
                _TabVozik.ResumeLayout(false);

                // Vyložení
                _TabVyloz = new FormTabPage(Message.GetMessage("Vyložit"),
                                         this, "V", false);
                _TabVyloz.SuspendLayout();
                TabControl.Controls.Add(_TabVyloz);
                _TabVyloz.ShowTextBox += new FormTabPage.OnShowTextBox(_ShowTextBox);
                _TabVyloz.ShowCheckBox += new FormTabPage.OnShowCheckBox(_VylozPresun_ShowCheckBox);
                // Výstupní pozice
                BoxOrder.Add(WMSTextBoxesEnum.umisteni2);
                // The unload tab asks only for the output position (umisteni2); the goods come
                // from the transport device, which NewEntryUmisteni1 supplies.
                _TabVyloz.RichBoxOrder = NastavPoradiDimenzi(BoxOrder, this);
                //Dalsi Tlačítka
                _BtnVyloz = new WmsButton(Message.GetMessage("Vylož"));
                _BtnVyloz.Click += new EventHandler(_BtnVyloz_Click);
                _TabVyloz.Controls.Add(_BtnVyloz);
                _TabVyloz.ResumeLayout(false);
                // On form load, `_LoadSVozikem` decides whether to start on the load tab or the
                // unload tab.
                Load += new EventHandler(_LoadSVozikem);
            }
            else
            {

                // Přesun
                _TabPresun = new FormTabPage(Message.GetMessage("Přesun"),
                                         this, "T", false);
                _TabPresun.SuspendLayout();
                TabControl.Controls.Add(_TabPresun);
                _TabPresun.ShowTextBox += new FormTabPage.OnShowTextBox(_ShowTextBox);
                _TabPresun.ShowCheckBox += new FormTabPage.OnShowCheckBox(_VylozPresun_ShowCheckBox);
                // Only the move tab handles goods barcodes and skips batch validation; the load
                // and unload tabs do not register these handlers.
                _TabPresun.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(_ProcessBarCodeZbozi);
                _TabPresun.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(_ValidatingRichBoxBefore);
                // Vstupní pozice
                if (Params.GetStringValue("zbozi_jako_prvni", "N") != "A")
                    BoxOrder.Add(WMSTextBoxesEnum.umisteni1);
                BoxOrder.Add(WMSTextBoxesEnum.zbozi);
                BoxOrder.Add(WMSTextBoxesEnum.note);

                // The move tab's box order is source position, goods, note; the position box is
                // left out when "zbozi_jako_prvni" is "A".
                _TabPresun.RichBoxOrder = NastavPoradiDimenzi(BoxOrder, this);
                //Tlačítka
                _TlacitkaPresun = new ControlPanel();
                _TlacitkaPresun.SuspendLayout();
                _TabPresun.Controls.Add(_TlacitkaPresun);
                _BtnPresun = new WmsButton(Message.GetMessage("Přesun"));
                _BtnPresun.Click += new EventHandler(_BtnPresun_Click);
                _TlacitkaPresun.AddControls(_BtnPresun, _BtnNenalezeno, _BtnUvolniMnozstvi); //L03 

                _TlacitkaPresun.ResumeLayout(false);
                _TabPresun.ResumeLayout(false);
            }


            // Plán
            _TabPlanView = new GridTabPage(Message.GetMessage("Plán"), 0);
            _TabPlanView.SuspendLayout();
            TabControl.Controls.Add(_TabPlanView);
            // Double-click or Enter on a plan row passes the row value to
            // `_TabPlanView_DoubleClickEnterKeyDownEvent`, which loads that plan item into the
            // move tab.
            _TabPlanView.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabPlanView_DoubleClickEnterKeyDownEvent);
            //Tlačítka
            _BtnEdituj = new WmsButton(Message.GetMessage("Edituj"));
            _BtnEdituj.Click += new EventHandler(_BtnEdituj_Click);
            _BtnAktualizuj = new WmsButton(Message.GetMessage("Aktualizuj"));
            _BtnAktualizuj.Click += new EventHandler(_BtnAktualizuj_Click);
            _TabPlanView.AddButtons(_BtnAktualizuj, _BtnEdituj);


            _TabPlanView.ResumeLayout(false);


            // Nonstandardní záložky
            _GenerujZalozky();

            #endregion
        }

        /// <summary>
        /// Resolves a scanned goods code into goods info, writes the resolved subject number back
        /// into e.Zbozi, then pre-fills the tab's other boxes from that info. e.Result ends false
        /// as soon as one box rejects its value.
        /// </summary>
        private void _ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            // Uses the source position already entered on the tab, so goods lookup is tied to the
            // current position.
            int VystupniPozice = sender.WMSRichBoxy[WMSTextBoxesEnum.umisteni1].SubjectValue;
            Globals.ZboziInfoArgs zboziInfoArgs;
            DataTable DU;
            // The goods info comes back in zboziInfoArgs; it feeds both e.Zbozi and the defaults
            // below. The DU table output is not used further here.
            Globals.GetZboziInfo(e.Zbozi, e.Zdroj, 0, Globals.TypMerneJednotky.Zakladni,
                out zboziInfoArgs, sender.TypPolozky, Finfo.Funkce, 0, String.Empty, DokladWMSArgs.DokladWMS,
                sender.SkladPolozka, VystupniPozice, out DU);
            // The caller receives the internal goods subject number instead of the scanned text.
            e.Zbozi = zboziInfoArgs.CisloSubjektu;
            e.Result = true;

            // naplneni edit boxu
            foreach (WMSTextBoxesEnum key in sender.WMSRichBoxy.Keys)
            {
                // BaseDefaults fills a fresh EditMode per box; only boxes whose default text is
                // non-empty are touched.
                EditMode emode = new EditMode();
                this.BaseDefaults(zboziInfoArgs, key, ref emode);
                if (!String.IsNullOrEmpty(emode.EditText) ||
                   (key == WMSTextBoxesEnum.pocet_jednotka &&
                   Others.ConvertToDecimal(emode.EditText, 0) > 0))
                {
                    // pri neuspesne validaci se hodnoty vrati do puvodniho stavu
                    if (key != WMSTextBoxesEnum.zbozi)
                    {
                        // Values and validation state are captured before overwriting, so a failed
                        // validation can return the box exactly as it was.
                        RichBoxValues rb = sender.WMSRichBoxy[key].GetRichBoxValues();
                        bool isValidated = sender.WMSRichBoxy[key].IsValidated;

                        // The goods box itself is skipped, since its value is already being set
                        // through e.Zbozi.
                        if (!sender.WMSRichBoxy[key].SetTextAndValidate(emode.EditText))
                        {
                            // restore
                            sender.WMSRichBoxy[key].SetRichBoxValues(rb, isValidated);
                            e.Result = false;
                            // Stops at the first rejected box; boxes already filled earlier in the
                            // loop keep their new values.
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Registered only on the move tab; for the batch box it sets Proceed to false, and every
        /// other key is left unchanged.
        /// </summary>
        private void _ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            WMSTextBoxesEnum key = e.Key;
            switch (key)
            {
                case FFunction.WMSTextBoxesEnum.sarze:
                    e.Proceed = false;
                    break;
            }
        }

        /// <summary>
        /// Applies the shared plan defaults first, then decides per box whether it is shown and
        /// whether it is locked. Keys not listed keep whatever LoadDefaults set.
        /// </summary>
        private void _ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            LoadDefaults(sender, e.Key, ref e.EditMode);
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    // The source position is hidden on the unload tab, where the source is always
                    // the transport device.
                    e.ShowBox = !sender.Equals(_TabVyloz);
                    break;
                case WMSTextBoxesEnum.umisteni2:
                    // When the document already has an output position, or is based on a source
                    // document, the target box is read-only and not confirmed.
                    if ((!DokladWMSArgs.Umisteni2.IsNull && DokladWMSArgs.Umisteni2.Value > 0) || DokladSPodkladem)
                    {
                        e.EditMode.Potvrzovany = false;
                        e.EditMode.ReadOnly = true;
                    }
                    // The target position is hidden on the load tab, where the target is always
                    // the transport device.
                    e.ShowBox = !sender.Equals(_TabNaloz);
                    break;
                case WMSTextBoxesEnum.utvar:
                    // A unit fixed on the document is shown read-only with the document's value
                    // and text. Otherwise it is shown only when issuing from a position and unit
                    // tracking is "P". The cost-circuit and contract cases below follow the same
                    // pattern.
                    if (!DokladWMSArgs.Utvar.IsNull && DokladWMSArgs.Utvar.Value > 0)
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Utvar.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.UtvarRefer;
                    }
                    else
                        if (VydejZPozice && EvidovatUtvar == "P")
                            e.ShowBox = true;
                    break;
                case WMSTextBoxesEnum.nakladovy_okruh:
                    if (!DokladWMSArgs.NakladovyOkruh.IsNull && DokladWMSArgs.NakladovyOkruh.Value > 0)
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.NakladovyOkruh.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.NakladovyOkruhRefer;
                    }
                    else
                        if (VydejZPozice && EvidovatNakladovyOkruh == "P")
                            e.ShowBox = true;
                    break;
                case WMSTextBoxesEnum.obchodni_pripad:
                    if (!DokladWMSArgs.Zakazka.IsNull && DokladWMSArgs.Zakazka.Value > 0)
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Zakazka.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.ZakazkaRefer;
                    }
                    else if (VydejZPozice && EvidovatZakazku == "P")
                        e.ShowBox = true;

                    // A goods item that requires a contract always shows the contract box, even
                    // when the document gives none.
                    if (sender.ZIA.PovinnaZakazka == "A")
                        e.ShowBox = true;
                    break;
                case WMSTextBoxesEnum.sarze:
                    // Batch and serial number boxes appear only when the goods track them
                    // (anything but "N") and issue is from a position.
                    if (sender.ZIA.SledovatVyrobniSarzi != "N" && VydejZPozice)
                        e.ShowBox = true;
                    break;
                case WMSTextBoxesEnum.vyrobni_cislo:
                    if (sender.ZIA.SledovatVyrobniCislo != "N" && VydejZPozice)
                        e.ShowBox = true;
                    break;
            }

        }

        /// <summary>
        /// Computes two flags and hands them to BasePlanDefaults. Dimenze is true when
        /// "planovat_podle_dimenze" is "U", and is forced true for the batch box of goods with FIFO
        /// batches. Potvrzovat is true only when "potvrzovat_planovane_hodnoty" equals "N"; the
        /// default "A" gives false.
        /// </summary>
        protected override void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key, ref EditMode mode)
        {
            bool Dimenze = Params.GetStringValue("planovat_podle_dimenze", "C") == "U";
            if (key == WMSTextBoxesEnum.sarze && tabPage.ZIA.FifoSarze == "A") Dimenze = true;
            bool Potvrzovat = Params.GetStringValue("potvrzovat_planovane_hodnoty", "A") == "N";
            BasePlanDefaults(tabPage.ZIA, key, ref mode, Dimenze, Potvrzovat);
        }

        /// <summary>
        /// Registered on the unload and move tabs; it turns on the check box for the source and
        /// target position boxes and leaves every other key unchanged.
        /// </summary>
        void _VylozPresun_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                case WMSTextBoxesEnum.umisteni2:
                    {
                        e.ShowCheckBox = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Prefers the load step: only when no item can be loaded there does it try the unload tab,
        /// and it switches to that tab only if an item was found. If neither step has an item, the
        /// selected tab does not change.
        /// </summary>
        void _LoadSVozikem(object sender, EventArgs e)
        {
            if (!_NactiDalsiPolozku(_TabNaloz))
            {
                if (_NactiDalsiPolozku(_TabVyloz))
                {
                    VyberTabPage(_TabVyloz);
                }
            }
        }


        /// <summary>
        /// Does nothing in transport-device mode, because the move tab does not exist there; value
        /// is the plan item of the chosen row.
        /// </summary>
        void _TabPlanView_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            if (TabControl.TabPages.Contains(_TabPresun))
            {
                _NactiDalsiPolozku(_TabPresun, value);
                _TabPresun.FocusToFirst();
            }
        }

        #region -- event handlers --

        //L03
        void _BtnUvolniMnozstvi_Click(object sender, EventArgs e)
        {
            // The question defaults to button 0 (Yes); any other answer leaves the item untouched.
            if (QuestionForm.Show(Message.AnoNe, 0, 
                Message.GetMessage("Uvolnit položku z plánu?")) == 0) // 0 == ANO // 1 == NE
            {
                try
                {
                    int AktualniTab = TabControl.SelectedIndex;
                    // The exact type is compared, so a tab of a type derived from FormTabPage, or
                    // a grid tab, is ignored.
                    if (TabControl.TabPages[AktualniTab].GetType() == typeof(FormTabPage))
                    {
                        // Reference na tab
                        FormTabPage AktualniTabPage = (FormTabPage)TabControl.TabPages[AktualniTab];
                        XmlResult xmlResult;
                        // Runs function 22629 on the tab's current WMS item to release it from the
                        // plan. The XML result is not checked before the tab is reset.
                        XML.RunFunction(new XMLRunArgs(22629, (int)DataObjectType.ns22265) { FolderID = (int)DataObjectType.ns22164, SubjectID = { AktualniTabPage.PolozkaWMS } }, out xmlResult);
                        AktualniTabPage.ResetPolozkyWMS();
                        // After the reset the tab's item is 0, so `_DalsiPolozka` fetches the next
                        // one.
                        _DalsiPolozka();
                    }
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                }
            }
        }

        //L03
        void _BtnNenalezeno_Click(object sender, EventArgs e)
        {
            if (QuestionForm.Show(Message.AnoNe, 0, 
                Message.GetMessage("Uložit položku jako nenalezenou?")) == 0) // 0 == ANO // 1 == NE
            {
                try
                {
                    int AktualniTab = TabControl.SelectedIndex;
                    if (TabControl.TabPages[AktualniTab].GetType() == typeof(FormTabPage))
                    {
                        // Reference na tab
                        FormTabPage AktualniTabPage = (FormTabPage)TabControl.TabPages[AktualniTab];
                        XmlResult xmlResult;
                        // Same flow as the release button, but calls function 22628 to record the
                        // item as not found.
                        XML.RunFunction(new XMLRunArgs(22628, (int)DataObjectType.ns22265) { FolderID = (int)DataObjectType.ns22164, SubjectID = { AktualniTabPage.PolozkaWMS } }, out xmlResult);
                        AktualniTabPage.ResetPolozkyWMS();
                        _DalsiPolozka();
                    }
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                }
            }
        }


        void _BtnAktualizuj_Click(object sender, EventArgs e)
        {
            _AktualizujPlan();
        }

        void _BtnEdituj_Click(object sender, EventArgs e)
        {
            _EditujPolozkuPlanu();
        }
        void _BtnPresun_Click(object sender, EventArgs e)
        {
            // Each of the three action buttons creates an entry from its own tab through the base
            // NewEntryCreate. The typ letter given to the tab ("T", "V" or "N") is what
            // NewEntryUmisteni1/2 later switch on.
            NewEntryCreate(_TabPresun, false, KontrolaStavuVC.JeStavem);
        }

        void _BtnVyloz_Click(object sender, EventArgs e)
        {
            NewEntryCreate(_TabVyloz, false, KontrolaStavuVC.JeStavem);
        }
        void _BtnNaloz_Click(object sender, EventArgs e)
        {
            NewEntryCreate(_TabNaloz, false, KontrolaStavuVC.JeStavem);
        }

        #endregion

        #region PlanView
        /// <summary>
        /// Asks function 22585 to update the plan of the current document; the grid is reloaded
        /// only when the call reports success.
        /// </summary>
        private void _AktualizujPlan()
        {
            try
            {
                XmlResult xmlResult;
                bool result = XML.RunFunction(new XMLRunArgs(22585, (int)
                    DataObjectType.ns22264) { SubjectID = { DokladWMSArgs.DokladWMS } }, out xmlResult);

                if (result)
                    RefreshTabPage(_TabPlanView);
            }
            catch (Exception Ex)
            {
                Globals.CatchEx(Ex);
            }

        }


        /// <summary>
        /// Opens the modal item editor for the selected plan row; a value of 0 or less means no row
        /// is selected, and then nothing happens.
        /// </summary>
        private void _EditujPolozkuPlanu()
        {
            try
            {
                int PolozkaKEdit = _TabPlanView.CurrentValue;
                if (PolozkaKEdit > 0)
                {
                    FunctionInfo FuncInfo = new FunctionInfo();
                    FuncInfo.Funkce = 0;
                    FuncInfo.StdFunkce = WMSFunkce.None;
                    FuncInfo.Nazev = "Editace položky";

                    Hashtable Par = new Hashtable();
                    Par.Add("KEY_OS_WMS_POLOZKA", PolozkaKEdit);
                    // The editor is told not to search in process documents.
                    Par.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);

                    using (FEditWmsEntry fe = new FEditWmsEntry(FuncInfo, Par))
                    {
                        fe.ShowDialog();
                    }

                    // After editing, any item loaded on the load or move tab may be stale, so
                    // those tabs are cleared; null checks cover the tab that this mode never
                    // created.
                    if (_TabNaloz != null)
                        _TabNaloz.ResetPolozkyWMS();

                    if (_TabPresun != null)
                        _TabPresun.ResetPolozkyWMS();
                    RefreshTabPage(_TabPlanView);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }
        #endregion

        #region NactiPolozku

        /// <summary>
        /// Loads a new item only when the selected tab is a form tab with no item (PolozkaWMS 0); a
        /// tab that already holds an item keeps it. Returns true only if a new item was loaded.
        /// </summary>
        private bool _DalsiPolozka()
        {
            bool Result = false;
            int CurrentTab = TabControl.SelectedIndex;
            if (TabControl.TabPages[CurrentTab].GetType() == typeof(FormTabPage))
            {
                FormTabPage tabSber = (FormTabPage)TabControl.TabPages[CurrentTab];
                if (tabSber.PolozkaWMS == 0)
                    Result = _NactiDalsiPolozku(tabSber);
                // Focus moves to the first box even when no new item was loaded.
                tabSber.FocusToFirst();
            }
            return Result;
        }

        /// <summary>
        /// Ordinary request for the next item of the document, without a chosen plan item.
        /// </summary>
        private bool _NactiDalsiPolozku(FormTabPage tabPage)
        {
            return _NactiDalsiPolozku(tabPage, 0);
        }

        /// <summary>
        /// Builds one XML request, runs it, and loads the returned item into the tab. A positive
        /// nonsubjekt means a specific plan item picked on the plan tab; 0 means the next item of
        /// the whole document. Returns false on any failure, on an XML error state, or when nothing
        /// came back.
        /// </summary>
        private bool _NactiDalsiPolozku(FormTabPage tabPage, int nonsubjekt)
        {
            bool ok = false;
            try
            {
                // Stejné pro VC LZ, VZ
                XMLRunArgs rqArgs = new XMLRunArgs();
                // The function depends on the tab: 22588 for load, 22589 for unload, and 22590 for
                // the move tab or any other form tab.
                rqArgs.FunctionID = tabPage.Equals(_TabNaloz) ? 22588 :
                    (tabPage.Equals(_TabVyloz) ? 22589 :
                    22590);
                rqArgs.ClassID = (int)DataObjectType.ns22264;
                int Subjekt = DokladWMSArgs.DokladWMS;
                // A picked plan item replaces both function and class with 22627 on ns22265, and
                // sends the item instead of the document.
                if (nonsubjekt > 0)
                {
                    rqArgs.FunctionID = 22627;
                    rqArgs.ClassID = (int)DataObjectType.ns22265;
                    Subjekt = nonsubjekt;
                }
                else
                {
                    // Only ordinary requests send the remembered starter item.
                    UserDataParams udp = new UserDataParams();
                    udp.AddParameter("starter", _Starter);
                    rqArgs.UserData.Add(udp);
                }
                rqArgs.SubjectID.Add(Subjekt);
                // Warnings are suppressed here because the message is shown below in the tab's
                // info text or a warning box.
                rqArgs.SupressWarningMsg = true;
                XmlResult result;

                if (XML.RunFunction(rqArgs, out result))
                {
                    // Clears the tab's object number before the result is read, so a failed load
                    // does not leave an old number behind.
                    int cislo = tabPage.CisloObjektu = 0;
                    if (result.ResultedRecords.Count > 0)
                    {
                        // Only the first returned record is used; it is the WMS item to load.
                        cislo = Convert.ToInt32(result.ResultedRecords[0]);
                        if (nonsubjekt > 0)
                        {
                            // Je to načtení z tabu plan - nejprve normálním načtením!
                            ok = tabPage.NactiPolozkuWMSkEditaci(cislo,
                                GetParamMJ(Globals.TypMerneJednotky.Zakladni), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
                            // `_Starter` is updated only when loading into the move tab succeeded,
                            // so a failed pick keeps the previous starter.
                            if (ok && tabPage.Equals(_TabPresun))
                            {
                                _Starter = nonsubjekt;
                                VyberTabPage(_TabPresun);
                            }
                        }
                        else
                            ok = tabPage.NactiPolozkuWMSkEditaci(cislo,
                                GetParamMJ(Globals.TypMerneJednotky.Zakladni), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
                    }
                    // An XML error state overrides a successful load.
                    if (result.State == XmlResult.AuditlogState.XmlErrorState)
                        ok = false;
                    // A message is shown only when loading failed. For a plan pick it appears as a
                    // warning dialog; for an ordinary request the tab is emptied and the message
                    // is shown in the tab. A successful load closes any earlier info text.
                    if (!string.IsNullOrEmpty(result.Messages.message) && !ok)
                    {
                        if (nonsubjekt > 0)
                            Message.DetailWarning(result.Messages.message, result.Messages.Detail);
                        else
                        {
                            tabPage.ResetPolozkyWMS();
                            InfoText.Show(tabPage, result.Messages.message);
                        }
                    }
                    else
                        if (ok)
                            InfoText.Close(tabPage);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
                ok = false;
            }
            return ok;
        }
        #endregion


        #region controle creation

        protected override void CreatePageControls(FormTabPage tabpage)
        {
            // Opening a form tab immediately requests its next item.
            _DalsiPolozka();
        }

        #endregion

        /// <summary>
        /// Rejects zero or negative quantities and points the user to Nenalezeno or Uvolnit. A
        /// quantity above the planned amount needs confirmation; for example, plan 5 and entry 7
        /// shows the OK/Cancel question, and any answer other than OK (0) rejects it.
        /// </summary>
        protected override bool CheckMnozstvi(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS,
            decimal mnozstvi)
        {
            if (mnozstvi <= 0)
            {
                Message.Error("Nelze zadat nulové množství. Použijte tlačítko Nenalezeno nebo Uvolnit.");
                return false;

            }
            if (mnozstvi > tabSber.ZIA.PocetPlan)
                if (QuestionForm.Show(Message.OKCancel, 0,
                           Message.GetMessage("Zadané množství je vyšší než plánované.")) != 0) // 0 == OK // 1 == Storno
                    return false;
            return true;
        }

        #region Close

        /// <summary>
        /// Storno is offered only when the "pocet_realizovano_presunuto" query succeeds, its first
        /// cell is 0, and "povolit_storno" is "A" in any letter case. A failed query or an
        /// exception gives false.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            using (Base.Trace.TraceScope traceScope = Others.Trace.CreateScope("ShowStornoOnClosing", this))
            {
                try
                {
                    Retrieve data = new Retrieve("pocet_realizovano_presunuto");
                    data.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);

                    DataTable dt;
                    if (data.RetrieveDT(out dt))
                        return Convert.ToInt32(dt.Rows[0][0]) == 0 && Params.GetStringValue("povolit_storno", "N").ToUpper().Equals("A");
                    return false;
                }
                catch (Exception ex) { Globals.CatchEx(ex, traceScope); return false; }
            }
        }

        /// <summary>
        /// Adds the "Nové balení" button, with return value 1, only when a packaging class is
        /// configured and the document is not fully picked. CloseMenuOnClick handles that value.
        /// </summary>
        protected override void CloseMenuAddItems(ref QuestionForm.MenuButtons menuButtons)
        {
            if (Params.GetInt32Value("trida_baleni", 0) > 0
                && !_JeVseVychystano())
                menuButtons.Add(Message.GetMessage("Nové balení"), 1);
        }


        /// <summary>
        /// Returns true without closing when the user declines, when closing is not configured or
        /// the document has no shipment; returns false when the close failed.
        /// </summary>
        private bool _UzavriZasilku(int tridaBaleni)
        {
            // Starts as true, so without closing parameters or without a shipment the caller
            // continues.
            bool ok = true;
            if (Params.GetInt32Value("parametry_uzavreni_baleni", 0) > 0
                && !DokladWMSArgs.Zasilka.IsNull)
            {
                // When "povinne_uzavreni_zasilky" is "A" the shipment is closed without asking.
                if (Params.GetStringValue("povinne_uzavreni_zasilky", "N") == "A" ||
                    QuestionForm.Show(Message.AnoNe, 0,
                    Message.GetMessage("Uzavřít zásilku {0}?", DokladWMSArgs.ZasilkaRefer)) == 0) // 0 == ANO // 1 == NE
                {
                    try
                    {
                        ok = UzavreniZasilky(DokladWMSArgs.Zasilka.Value, tridaBaleni, false);
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex, null, "Nepodařilo se uzavřít zásilku.");
                        ok = false;
                    }
                }
                else ok = true;
            }
            return ok;
        }

        /// <summary>
        /// Only value 1 does anything here. It closes the current shipment, optionally lets the
        /// user pick another, then runs function 23087 to attach the document to it. Any failed
        /// step leaves pokracovat false. The last line copies pokracovat into zavritFormular, so
        /// both flags end equal.
        /// </summary>
        protected override void CloseMenuOnClick(int return_value, ref bool zavritFormular, ref bool pokracovat)
        {
            switch (return_value)
            {
                // Uzavřít a nové balení
                case 1:
                    {
                        zavritFormular = true;
                        pokracovat = true;
                        int tridaBaleni = Params.GetInt32Value("trida_baleni", 0);
                        if (tridaBaleni > 0)
                        {
                            pokracovat = _UzavriZasilku(tridaBaleni);
                            int novaZasilka = 0;
                            if (pokracovat)
                            {
                                // "N" skips choosing a new shipment; "C" passes true to the
                                // chooser; "A" makes a choice mandatory, and choosing nothing (0
                                // or less) stops the action.
                                string vyberZasilek = Params.GetStringValue("vyber_zasilek", "C");
                                if (vyberZasilek != "N")
                                {
                                    switch (tridaBaleni)
                                    {
                                        // Which chooser opens depends on the packaging class; for
                                        // any other class novaZasilka stays 0.
                                        case (int)DataObjectType.ns445:
                                            novaZasilka = Globals.VyberTransportnibaleni(0, "V", vyberZasilek == "C");
                                            break;
                                        case (int)DataObjectType.ns22351:
                                            novaZasilka = Globals.VyberZasilky(0, 0, vyberZasilek == "C");
                                            break;
                                    }
                                    if (novaZasilka <= 0 && vyberZasilek == "A")
                                        pokracovat = false;
                                }
                            }

                            if (pokracovat)
                            {
                                // Without a chosen shipment the function runs without "zasilka"
                                // and "nova_zasilka"; with one, it sends nova_zasilka "N" plus the
                                // shipment number.
                                XMLRunArgs xmlArgs = new XMLRunArgs(23087, (int)DataObjectType.ns22264);
                                xmlArgs.SubjectID.Add(DokladWMSArgs.DokladWMS);
                                if (novaZasilka > 0)
                                {
                                    xmlArgs.Parametry.Add("nova_zasilka", "N");
                                    xmlArgs.Parametry.Add("zasilka", novaZasilka);
                                }
                                xmlArgs.Parametry.Add("navazovat_baleni", "A");
                                xmlArgs.Parametry.Add("navazovat_podrizena_baleni", "A");
                                XmlResult xmlResult;
                                try
                                {
                                    // On success the document arguments are reloaded so they show
                                    // the new shipment.
                                    if (XML.RunFunction(xmlArgs, out xmlResult)) DokladWMSArgs.Refresh();
                                    else pokracovat = false;
                                }
                                catch (Exception ex)
                                {
                                    Globals.CatchEx(ex, null, "Nepodařilo se navázat novou zásilku.");
                                    pokracovat = false;
                                }
                            }
                        }
                        break;
                    }
            }
            // For a value other than 1, pokracovat is whatever the caller passed in, so both flags
            // keep that value.
            zavritFormular = pokracovat;

        }

        /// <summary>
        /// Shows the custom close dialog when the transport device is still occupied, or when
        /// "kontrola_vychystani" is "A" and picking is incomplete. Because &amp;&amp; binds tighter
        /// than ||, each condition is checked as a whole. Otherwise the base closing runs.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {

                if (!DokladWMSArgs.PrepravniZarizeni.IsNull && DokladWMSArgs.PrepravniZarizeni > 0 && !VolnePrepravniZarizeni()
                    || Params.GetStringValue("kontrola_vychystani", "N").ToUpper().Equals("A") && !_JeVseVychystano())
                {
                    bool pokracovat = false;
                    // The dialog repeats until a choice sets pokracovat, for example after a
                    // failed delete or a failed new-packaging attempt.
                    while (!pokracovat)
                    {
                        // Dialog pro uzavření
                        QuestionForm.Config config = new QuestionForm.Config();

                        config.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);

                        // Přerušit
                        config.Buttons.Add(Message.GetMessage("Přerušit"), (int)QuestionForm.DialogResultExt.Cancel);
                        // Derived menu items, such as the new-packaging button with value 1, are
                        // inserted between Přerušit and Stornovat.
                        CloseMenuAddItems(ref config.Buttons);

                        // Stornovat - lze pokud 
                        // množství realizované a přesunuté je 0
                        // a je nastaven parametr 'povolit_storno'
                        if (ShowStornoOnClosing())
                        {
                            // Storno is offered only when nothing has been realized or moved yet
                            // and storno is allowed.
                            config.Buttons.Add(Message.GetMessage("Stornovat"), (int)QuestionForm.DialogResultExt.Storno);
                        }

                        // Zpět
                        config.Buttons.Add(Message.GetMessage("Zpět"), (int)QuestionForm.DialogResultExt.Zpet);

                        int result = QuestionForm.Show(config);

                        switch (result)
                        {
                            // Přerušit
                            case ((int)QuestionForm.DialogResultExt.Cancel):
                                // Přerušit closes the form without further action.
                                pokracovat = true;
                                e.Cancel = false;
                                break;

                            // Stornovat ⇒ smazání dokladu
                            case ((int)QuestionForm.DialogResultExt.Storno):
                                // If deleting the document fails, the loop shows the dialog again;
                                // if it succeeds, the form closes.
                                pokracovat = DeleteDokladWMS();
                                e.Cancel = false;
                                break;

                            // Zpět 
                            case ((int)QuestionForm.DialogResultExt.Zpet):
                                // Zpět ends the loop but cancels the close, so the user goes back
                                // to work.
                                pokracovat = true;
                                e.Cancel = true;
                                break;

                            // Ostatní, funkce kontroluje pokračování a přes referenci stav, zda zavřít formulář
                            default:
                                bool zavritFormular = false;
                                // As in FFunction.OnClosing, the handler's first argument ends
                                // the loop and its second becomes e.Cancel, so after a new
                                // packaging the form stays open with the new shipment.
                                CloseMenuOnClick(result, ref pokracovat, ref zavritFormular);
                                e.Cancel = zavritFormular;
                                break;
                        }

                    }
                }
                else
                {
                    // Normálni zavření
                    base.OnClosing(e);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
                // Any exception during closing keeps the form open.
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Returns true only when the document has a source document and the "kontrola_vychystani"
        /// query returns no rows. A document without a source document always counts as not fully
        /// picked.
        /// </summary>
        private bool _JeVseVychystano()
        {
            bool result = false;
            if (DokladWMSArgs.Podklad > 0)
            {
                Retrieve data = new Retrieve("kontrola_vychystani");
                data.AddParameter(PAR_PODKLAD, DokladWMSArgs.Podklad);
                DataTable dt = data.RetrieveDT();
                result = dt.Rows.Count == 0;
            }
            return result;
        }



        #endregion

        #region realize

        /// <summary>
        /// Runs before realization. If the "nepresunuto_plan" count is non-zero, the user must
        /// confirm with OK (0), after which function 22614 releases the unfinished plan items. The
        /// call's result becomes the return value, and Cancel returns false. A failed query or a
        /// zero count returns true.
        /// </summary>
        protected override bool RealizeCheck()
        {
            bool ok = true;
            Retrieve data = new Retrieve("nepresunuto_plan");
            data.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
            DataTable dt;
            if (data.RetrieveDT(out dt) && Convert.ToInt32(dt.Rows[0][0]) != 0)
                if (QuestionForm.Show(Message.OKCancel, 0,
                           Message.GetMessage("Existují nesplněné položky plánu, které budou uvolněny.")) != 0) // 0 == OK // 1 == Storno
                    ok = false;
                else
                {
                    XmlResult xmlResult;
                    ok = XML.RunFunction(new XMLRunArgs(22614, (int)DataObjectType.ns22264) { FolderID = (int)DataObjectType.ns22163, SubjectID = { DokladWMSArgs.DokladWMS } }, out xmlResult);
                }
            return ok;
        }

        /// <summary>
        /// When a packaging class is configured, the shipment must close, or the user must decline
        /// closing, before realization continues.
        /// </summary>
        protected override bool RealizeBefore()
        {
            bool ok = true;
            int tridaBaleni = Params.GetInt32Value("trida_baleni", 0);

            if (tridaBaleni > 0)
                ok = _UzavriZasilku(tridaBaleni);
            return ok;
        }

        #endregion

        #region ShortCuting

        /// <summary>
        /// Fills the parameters for shortcut functions opened from this screen; other shortcuts use
        /// the base behaviour.
        /// </summary>
        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            switch (fi.StdFunkce)
            {
                case WMSFunkce.InfoZbozi:
                case WMSFunkce.InfoPozice:
                    // Info screens take their context from the selected form tab. On a grid tab
                    // they fall back to the move tab when the document has no transport device.
                    // Otherwise an empty reference is passed.
                    if (TabControl.TabPages[TabControl.SelectedIndex].GetType() == typeof(FormTabPage))
                    {
                        FormTabPage tabpage = ((FormTabPage)(TabControl.TabPages[TabControl.SelectedIndex]));
                        InfoFunctionParams(tabpage, fi.StdFunkce, ref par);
                    }
                    else if (DokladWMSArgs.PrepravniZarizeni.IsNull && TabControl.TabPages.Contains(_TabPresun))
                    {
                        InfoFunctionParams(_TabPresun, fi.StdFunkce, ref par);
                    }
                    else 
                        par.Add(HT_KEY_REFERENCE, String.Empty);
                    break;
                case WMSFunkce.PresunRucni:
                    par.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);
                    // Manual move is pre-filled with the document's output position as its source.
                    if (!DokladWMSArgs.Umisteni2.IsNull && DokladWMSArgs.Umisteni2.Value > 0)
                    {
                        par.Add(HT_POZICE_ODKUD, DokladWMSArgs.Umisteni2Refer);
                    }
                    break;
                case WMSFunkce.BaleniVydejky:
                    // Packaging is given the source document and shipment only when a packaging
                    // class is configured; null values are not added.
                    if (Params.GetInt32Value("trida_baleni", 0) > 0)
                    {
                        par.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);
                        if (!DokladWMSArgs.Podklad.IsNull)
                            par.Add(HT_KEY_PODKLAD, DokladWMSArgs.Podklad.Value);
                        if (!DokladWMSArgs.Zasilka.IsNull)
                            par.Add(HT_KEY_ZASILKA, DokladWMSArgs.Zasilka.Value);
                    }
                    break;
                default:
                    base.SetShortCutParams(fi, ref par);
                    break;
            }
        }

        #endregion

        #region misc

        /// <summary>
        /// A grid tab reloads its data when selected. Any other tab goes through `_DalsiPolozka`,
        /// which loads an item only into a form tab without one.
        /// </summary>
        protected override void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            int CurrentTab = TabControl.SelectedIndex;
            if (TabControl.TabPages[CurrentTab].GetType() == typeof(GridTabPage))
            {
                RefreshTabPage((GridTabPage)TabControl.TabPages[CurrentTab]);
            }
            else
                _DalsiPolozka();
        }

        protected override void ConfigRozpracovane(ref FSelect.Config config)
        {
            // With a source-document class configured, the in-progress document list also offers
            // the postpone option.
            config.Buttons = PodkladClassNumber != 0 ? FSelect.ButtonsEnum.ZalUvolnitOdlozit :
                                                    FSelect.ButtonsEnum.ZalUvolnit;
        }


        /// <summary>
        /// Collects everything a new document needs through a series of dialogs, each controlled by
        /// a parameter, then saves it through InsertUpdateDokladWMS and returns its number.
        /// Cancelling or leaving out a required value throws, so no document is created. A
        /// PodkladClassNumber of 0 always throws.
        /// </summary>
        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            if (PodkladClassNumber != 0)
            {
                // ZMSV: P  Meziskladový přesun: možnost volby cílového skladu
                if (Params.GetStringValue("meziskladovy_prevod", "N") == "A"
                    && Params.GetStringValue("implicitni_sklad2", "N") == "N")
                {
                    // The target warehouse is asked for only for inter-warehouse transfers without
                    // an implicit target warehouse; no choice aborts creation.
                    int sklad2 = Globals.VyberSkladu2();
                    if (sklad2 > 0)
                        dokladArgs.Sklad2 = sklad2;
                    else
                        throw new FFunctionException("Nebyl vybrán cílový sklad pro Meziskladový přesun.");
                }
                // výstupní pozice a přepravní zařízení
                if (Params.GetStringValue("implicitni_cilova_pozice", "N") == "N")
                {
                    // The output position prompt is skipped when "implicitni_cilova_pozice" is
                    // set. Whether the chosen position is checked follows
                    // "kontrola_cilove_pozice", which defaults to checking.
                    bool kontrola = Params.GetStringValue("kontrola_cilove_pozice", "A") == "A";
                    int pozice = Globals.VyberVydejovePozice(kontrola);
                    if (pozice > 0)
                        dokladArgs.Umisteni2 = pozice;
                    else
                        throw new FFunctionException("Výdejová pozice musí být zadána!");
                }
                int vozik = 0;
                // In transport-device mode a device must be chosen; it becomes the target of
                // loading and the source of unloading.
                if (Params.GetStringValue("prepravni_zarizeni", "N") == "A")
                {
                    vozik = SelectPrepravniZarizeni();
                    if (vozik > 0)
                        dokladArgs.PrepravniZarizeni = vozik;
                    else
                        throw new FFunctionException("Funkce vyžaduje přepravní zařízení!");
                }
                if (VydejZPozice)
                    UtvarZakazka2DokladWMS(dokladArgs);

                // Date-from and date-to prompts apply only to the standard-movement class. An
                // empty or unparsable date throws. Cancelling the input throws FSilentException,
                // which aborts without a message.
                if (PodkladClassNumber == (Int32)DataObjectType.ns_2) // Standardní pohyb
                {
                    if (Params.GetStringValue("zadavat_datum_od", "N") == "A")
                    {
                        using (InputForm msg = new InputForm(Message.GetMessage("Datum Od"), String.Empty))
                        {
                            if (msg.ShowDialog() == DialogResult.OK)
                            {
                                SqlDateTime od = Others.ConvertToDateTime(msg.Value);
                                if (od.IsNull)
                                    throw new FFunctionException("'Datum Od' musí být zadáno.");
                                else
                                    dokladArgs.DatumOd = od;
                            }
                            else throw new FSilentException();

                        }
                    }
                    if (Params.GetStringValue("zadavat_datum_do", "N") == "A")
                    {
                        using (InputForm msg = new InputForm(Message.GetMessage("Datum Do"), String.Empty))
                        {
                            if (msg.ShowDialog() == DialogResult.OK)
                            {
                                SqlDateTime Do = Others.ConvertToDateTime(msg.Value);
                                if (Do.IsNull)
                                    throw new FFunctionException("'Datum Do' musí být zadáno.");
                                else
                                    dokladArgs.DatumDo = Do;
                            }
                            else throw new FSilentException();
                        }
                    }

                }
                // The two single-source classes pick one source document and may switch warehouse
                // to it. They also offer optional goods and location group choices, where a
                // parameter of 0 leaves the group empty. Any other positive class picks several
                // source documents.
                if (PodkladClassNumber == (Int32)DataObjectType.ns211 ||
                    PodkladClassNumber == (Int32)DataObjectType.ns_214)
                {
                    VyberPodklad2DokladWMS(ref dokladArgs);

                    if (BratVsechnySklady)
                        ZmenaSkladuPodlePodkladu(dokladArgs.Podklad.Value);

                    int skupina_zbozi_vyraz = Params.GetInt32Value("skupina_zbozi_vyraz", 0);
                    // VyberSkupinuZboziMisto is handed the expression from the parameter, the
                    // chosen source document and the dialog title.
                    dokladArgs.SkupinaZbozi = skupina_zbozi_vyraz > 0 ?
                        VyberSkupinuZboziMisto(
                        skupina_zbozi_vyraz,
                        dokladArgs.Podklad.Value, Message.GetMessage("Výběr skupiny zboží")) : String.Empty;
                    int skupina_umisteni_vyraz = Params.GetInt32Value("skupina_umisteni_vyraz", 0);
                    dokladArgs.SkupinaUmisteni = skupina_umisteni_vyraz > 0 ?
                        VyberSkupinuZboziMisto(
                        skupina_umisteni_vyraz,
                        dokladArgs.Podklad.Value, Message.GetMessage("Výběr skupiny umístění")) : String.Empty;


                    dokladArgs.Kontext = "zahajeni_vychystani";
                }
                else if (PodkladClassNumber > 0)
                {
                    VyberPodklady2DokladWMS(ref dokladArgs);
                    dokladArgs.Kontext = "zahajeni_vychystani";
                }

                // The shipment choice here follows the same "vyber_zasilek" rules as in
                // CloseMenuOnClick. When it is "A", creation aborts silently if nothing is chosen.
                int tridaBaleni = Params.GetInt32Value("trida_baleni", 0);
                string vyberZasilek = Params.GetStringValue("vyber_zasilek", "C");
                if (tridaBaleni > 0)
                {
                    if (vyberZasilek != "N")
                    {
                        int novaZasilka = 0;
                        switch (tridaBaleni)
                        {
                            case (int)DataObjectType.ns445:
                                novaZasilka = Globals.VyberTransportnibaleni(0, "V", vyberZasilek == "C");
                                break;
                            case (int)DataObjectType.ns22351:
                                novaZasilka = Globals.VyberZasilky(0, 0, vyberZasilek == "C");
                                break;
                        }
                        if (novaZasilka > 0)
                            dokladArgs.Zasilka = novaZasilka;
                        else
                            if (vyberZasilek == "A")
                                throw new FSilentException();
                    }
                }

                // Returns the number of the saved document.
                return Globals.InsertUpdateDokladWMS(dokladArgs);
            }

            throw new FFunctionException("Neexistují žádné rozpracované doklady pro tuto funkci.");
        }

        /// <summary>
        /// Chooses the source position of a new entry by step type: load ("N") and move ("T") take
        /// the position entered on the tab, while unload ("V") takes the document's transport
        /// device. Any other type gives 0.
        /// </summary>
        protected override int NewEntryUmisteni1(FormTabPage tabSber, string typ)
        {
            int umisteni1 = 0;
            switch (typ)
            {
                case "N":
                case "T":
                    // Naložení, Přesun
                    umisteni1 = ((FormTabPage)tabSber).umisteni1;
                    break;

                case "V":
                    // Vyložení
                    umisteni1 = DokladWMSArgs.PrepravniZarizeni.Value;
                    break;
            }

            return umisteni1;
        }

        /// <summary>
        /// Mirrors NewEntryUmisteni1: load puts goods onto the transport device, while unload and
        /// move take the target entered on the tab. Any other type gives 0.
        /// </summary>
        protected override int NewEntryUmisteni2(FormTabPage tabSber, string typ)
        {
            int umisteni2 = 0;
            switch (typ)
            {
                case "N":
                    // Naložení
                    umisteni2 = DokladWMSArgs.PrepravniZarizeni.Value;
                    break;

                case "V":
                case "T":
                    umisteni2 = ((FormTabPage)tabSber).umisteni2;
                    break;
            }

            return umisteni2;
        }

        /// <summary>
        /// Splits the entered quantity between stock and extra, then checks it against what is
        /// available. It returns false when the user refuses the split or an unload asks for more
        /// than the device holds.
        /// </summary>
        protected override bool NewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
        {
            // VP: P Možnost zadávat v plánu více než je stav
            polozkaWMS.pocet_navic = 0;
            // Clears the planned quantity and any earlier extra, so the check starts from the
            // entered base-unit amount alone.
            polozkaWMS.pocet_plan = SqlDecimal.Null;
            polozkaWMS.pocet = mnozstviZZMJ;

            Globals.Rozpad rozpad = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu,
                    tabSber.SkladPolozka, polozkaWMS, tabSber.ZIA);
            Globals.MnozstviRozpad mnozstvi;

            // MnozstviNaRozpadu reports the quantities for this goods, warehouse and item, among
            // them the stock (Stavem) and the extra (Navic) used below.
            Globals.MnozstviNaRozpadu(rozpad, out mnozstvi);

            // Only loading offers the split; for example, entering 10 with 7 in stock asks whether
            // to record 3 as extra.
            if (mnozstvi.Stavem < polozkaWMS.pocet &&
                polozkaWMS.typ == "N")
            {
                string[] Tlacitka = Message.AnoNe;
                int Tlacitko = 0; // 0 == ANO // 1 == NE
                string Klic = "Pro zboží {0} není zadané množství ({1}) stavem({2}).";
                string Podtrzeno = " ";
                string Otazka = "Evidovat rozdíl ({0}) jako množství navíc?";

                if (QuestionForm.Show(Tlacitka, Tlacitko,
                    Message.GetMessage(Klic, tabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].TextValue,
                    FFunction.DecimalOn2Digits(polozkaWMS.pocet).ToString(), FFunction.DecimalOn2Digits(mnozstvi.Stavem).ToString() + tabSber.ZIA.MjZakladRefer) + Podtrzeno +
                    Message.GetMessage(Otazka, FFunction.DecimalOn2Digits(polozkaWMS.pocet - mnozstvi.Stavem).ToString() + tabSber.ZIA.MjZakladRefer)) != 0)
                    return false;

                // After confirmation the entry keeps the stock part in pocet and the rest as
                // extra: 10 entered with 7 in stock gives pocet 7 and pocet_navic 3.
                polozkaWMS.pocet_navic = polozkaWMS.pocet - mnozstvi.Stavem;
                polozkaWMS.pocet = mnozstvi.Stavem;
            }

            if (polozkaWMS.typ == "V")
            {
                // Unloading may take stock plus extra from the device; for example, 5 in stock and
                // 2 extra allow at most 7, so entering 8 is rejected.
                decimal RozdilMnozstvi = mnozstvi.Stavem + mnozstvi.Navic;
                if (RozdilMnozstvi < polozkaWMS.pocet)
                {
                    Message.Error("Nelze vyložit větší množství než je množství na přepravním zařízení.");
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
