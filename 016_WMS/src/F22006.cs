/*
 * Records loading goods from a warehouse position onto a transport device and unloading them from
 * it, on top of the FFunction tab and entry framework. AddControls builds four tabs: a load form,
 * a grid of items at the source position, a grid of items on the device, and an unload form.
 * Double-clicking a grid row prefills the matching form tab. The form tabs raise events that this
 * class answers from DokladWMSArgs, which CreateNewWmsDocument fills with the chosen device and an
 * optional fixed source position before the WMS document is saved. The bulk buttons move
 * everything through a single XML function call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Base;
using Message = Base.Message;
using XmlCommunicator;
using System.Data;
using System.Data.SqlTypes;

namespace WMS
{
    /// <summary>
    /// Naložení a vyložení přepravního zařízení
    /// </summary>
    class F22006 : FFunction
    {
        /// <summary>
        /// Grid of items currently on the transport device; a double-click loads the row into the
        /// unload form.
        /// </summary>
        GridTabPage _TabVozik;
        /// <summary>
        /// Grid of items at the fixed source position; its tab is removed from the TabControl when
        /// no fixed position exists, but the object is still used by the bulk-move checks.
        /// </summary>
        GridTabPage _TabPozice;
        /// <summary>
        /// Load form, created with the letter "N"; the unload form below uses "V", the same letters
        /// NewEntryParseVc and NewEntryParsePocet test.
        /// </summary>
        FormTabPage _TabNaloz;
        FormTabPage _TabVyloz;

        WmsButton _BtnNaloz;
        WmsButton _BtnVyloz;
        WmsButton _BtnVylozVse;
        WmsButton _BtnNalozVse;

        public F22006(FunctionInfo fi, Hashtable ht) : base(fi, ht) { }

        /// <summary>
        /// Pokud je definována pozice jezdí sklad určen, nelze jej nikde měnit
        /// </summary>
        bool _PevnaZdrojovaPozice
        {
            get
            {
                // True only when Umisteni1 holds a positive value; a null or 0 position leaves the
                // source position free to choose on each entry.
                return !DokladWMSArgs.Umisteni1.IsNull && DokladWMSArgs.Umisteni1.Value > 0;
            }
        }
        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();
            // With a fixed position the grid tab is captioned with its reference; otherwise the
            // tab is removed, so only the two form tabs and the device grid remain.
            if (_PevnaZdrojovaPozice)
                _TabPozice.Text = Message.GetMessage("Pozice {0}", DokladWMSArgs.Umisteni1Refer);
            else
                TabControl.TabPages.RemoveAt(TabControl.TabPages.IndexOf(_TabPozice));

            // The load form is the tab shown first.
            VyberTabPage(_TabNaloz);
        }

        protected override void SetFormTitle()
        {
            // The caption is the device reference in parentheses, followed by the function name.
            Text = "(" + DokladWMSArgs.PrepravniZarizeniRefer + ") " + Finfo.Nazev;
        }
        
        #region Funkce
        /// <summary>
        /// Tabs are added in this order: load form, position grid, device grid, unload form. The
        /// unload tab is added to the TabControl only after its handlers and button are wired.
        /// </summary>
        protected override void AddControls()
        {
            #region Tabka Naložit pomocí VC
            TabControl.Controls.Add(_TabNaloz = new FormTabPage(Message.GetMessage("Naložit"), this, "N"));
            _TabNaloz.SuspendLayout();

            // The load form gets no explicit box order; its boxes are created step by step in
            // CreatePageControls and _TabNaloz_ValidateStateChanged.
            _TabNaloz.ShowCheckBox += new FormTabPage.OnShowCheckBox(_TabNaloz_ShowCheckBox);
            _TabNaloz.ShowTextBox += new FormTabPage.OnShowTextBox(_TabNaloz_ShowTextBox);
            _TabNaloz.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(_TabNaloz_ProcessBarCodeZbozi);
            _TabNaloz.ValidateStateChanged += new FormTabPage.ValidateStateChangedEvent(_TabNaloz_ValidateStateChanged);
            
            _BtnNaloz = new WmsButton(Message.GetMessage("Nalož"));
            _BtnNaloz.Click += new EventHandler(_BtnNaloz_Click);
            _TabNaloz.Controls.Add(_BtnNaloz);
            
            _TabNaloz.ResumeLayout(false);
            #endregion

            #region Tabka Na pozici
            _TabPozice = new GridTabPage(Message.GetMessage("Na pozici"), 1);
            TabControl.Controls.Add(_TabPozice);

            _TabPozice.SuspendLayout();

            _TabPozice.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabPozice_DoubleClickEnterKeyDownEvent);

            _BtnNalozVse = new WmsButton(Message.GetMessage("Nalož vše"));
            _BtnNalozVse.Click += new EventHandler(_BtnNalozVse_Click);

            _TabPozice.AddButtons(_BtnNalozVse);

            _TabPozice.ResumeLayout(false);
            #endregion

            #region Tabka Na vozíku
            _TabVozik = new GridTabPage(Message.GetMessage("Na vozíku"), 0);
            TabControl.Controls.Add(_TabVozik);

            _TabVozik.SuspendLayout();

            _TabVozik.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabVozik_DoubleClickEnterKeyDownEvent);

            _BtnVylozVse = new WmsButton(Message.GetMessage("Vylož vše"));
            _BtnVylozVse.Click += new EventHandler(_BtnVylozVse_Click);

            _TabVozik.AddButtons(_BtnVylozVse);

            _TabVozik.ResumeLayout(false);
            #endregion

            #region Tabka Vyložit
            _TabVyloz = new FormTabPage(Message.GetMessage("Vyložit"), this, "V");
            // The unload form orders its goods box before the note box, through
            // NastavPoradiDimenzi.
            List<WMSTextBoxesEnum> list = new List<WMSTextBoxesEnum>();
            list.Add(WMSTextBoxesEnum.zbozi);
            list.Add(WMSTextBoxesEnum.note);
            _TabVyloz.RichBoxOrder = NastavPoradiDimenzi(list, this);

            _TabVyloz.SuspendLayout();

            _TabVyloz.ShowCheckBox += new FormTabPage.OnShowCheckBox(_TabVyloz_ShowCheckBox);
            _TabVyloz.ShowTextBox += new FormTabPage.OnShowTextBox(_TabVyloz_ShowTextBox);
            _TabVyloz.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(_TabVyloz_ProcessBarCodeZbozi);
            _TabVyloz.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(_TabVyloz_ValidatingRichBoxBefore);
            
            _BtnVyloz = new WmsButton(Message.GetMessage("Vylož"));
            _BtnVyloz.Click += new EventHandler(_BtnVyloz_Click);
            _TabVyloz.Controls.Add(_BtnVyloz);
            
            TabControl.Controls.Add(_TabVyloz);
            _TabVyloz.ResumeLayout(false);

            #endregion
        }

        private void _BtnNalozVse_Click(object sender, EventArgs e)
        {
            _HromadnePresuny(HromadnyPresun.nalozeni);
        }

        #region Nalozit

        private void _BtnNaloz_Click(object sender, EventArgs e)
        {
            // Same entry call as the unload button, differing only in the tab passed, so the tab
            // decides which NewEntryParse rules apply.
            NewEntryCreate(_TabNaloz, false, KontrolaStavuVC.PoNacteniVsech);
        }

        void _TabNaloz_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            // Once the source position is confirmed, the goods box is created for the next scan.
            if (arg.Key == WMSTextBoxesEnum.umisteni1 && arg.Validated)
                sender.CreateWMSBox(WMSTextBoxesEnum.zbozi);
        }

        /// <summary>
        /// Požadavek na načtení číslo objektu
        /// </summary>
        void _TabNaloz_ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            // Object number and dimensions are cleared before the goods lookup, so values from an
            // earlier row do not leak into the new scan; dimensions are redrawn afterwards.
            sender.CisloObjektu = 0; //pozice nastavena na jinou pozici
            sender.SmazDimenze();
            sender.GetZboziInfo(ref e.Zbozi, e.Zdroj, GetParamMJ(Globals.TypMerneJednotky.Zakladni), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
            sender.VykresliDimenze();
        }

        /// <summary>
        /// Nastavení parametrů k zobrazení textBoxu a virtuální klávesnice v tabce nastavení
        /// </summary>
        void _TabNaloz_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            // Defaults are loaded first; only the two position keys are overridden, and every
            // other key keeps what LoadDefaults set.
            base.LoadDefaults(sender, e.Key, ref e.EditMode);
            switch (e.Key)
            {
                // The source box is always shown; it is locked and prefilled only when the
                // document has a fixed source position.
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowBox = true;
                    if (_PevnaZdrojovaPozice)
                    {
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaultText = DokladWMSArgs.Umisteni1Refer;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni1.Value;
                    }
                break;
                // When loading, the target is always the document's transport device and cannot be
                // edited.
                case WMSTextBoxesEnum.umisteni2:
                    e.ShowBox = true;
                    e.EditMode.ReadOnly = true;
                    e.EditMode.DefaultText = DokladWMSArgs.PrepravniZarizeniRefer;
                    e.EditMode.DefaulSubject = DokladWMSArgs.PrepravniZarizeni.Value;
                    break;
            }
        }
        #region Checkbox
        void _TabNaloz_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            switch (e.Key)
            {
                // Only the source position gets a checkbox on the load form.
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowCheckBox = true;
                    break;
            }
        }
        #endregion

        #endregion

        #region tabPozice
        void _TabPozice_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            // The tab switches to the load form only when the row was loaded successfully;
            // otherwise the grid stays visible.
            if (_TabNaloz.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS, GetParamMJ(Globals.TypMerneJednotky.Zakladni), Finfo.Funkce))
                VyberTabPage(_TabNaloz);
        }
        #endregion

        #region Vyloz
        /// <summary>
        /// Resolves a scanned goods code against the device contents using "pocet_na_voziku". When
        /// exactly one row returns, a count of 0 or less is an error and the result is cleared. A
        /// count of 1, with the scanned code equal to the source, loads that single breakdown item
        /// by cislo_nonsubjektu and jumps to the first unfilled box. A higher count, for example 3,
        /// only redraws the dimensions so the user can choose among them. Any other row count
        /// leaves Result false.
        /// </summary>
        void _TabVyloz_ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            int zbozi = 0;
            bool result = false;
            sender.SmazDimenze();
            sender.GetZboziInfo(ref e.Zbozi, e.Zdroj, GetParamMJ(Globals.TypMerneJednotky.Zakladni), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
            zbozi = sender.ZIA.CisloSubjektu;

            Retrieve ret = new Retrieve("pocet_na_voziku");
            ret.AddParameter("prepravni_zarizeni", DokladWMSArgs.PrepravniZarizeni);
            ret.AddParameter("zdroj", zbozi);

            DataTable table = ret.RetrieveDT();
            if (table.Rows.Count == 1)
            {
                int pocethRozpadu = Convert.ToInt32(table.Rows[0]["pocet_rozpadu"]);
                if (pocethRozpadu <= 0)
                {
                    Message.Error("Zboží se nenachází na přepravním zařízení.");
                    zbozi = 0;
                    result = false;
                }
                //1 výsledek a zdroj je zbozi
                else if (pocethRozpadu == 1 && e.Zbozi == e.Zdroj)
                {
                    int pozice = Convert.ToInt32(table.Rows[0]["cislo_nonsubjektu"]);
                    sender.NactiPolozkuWMSkUlozeni(pozice, DokladWMSArgs.DokladWMS, GetParamMJ(Globals.TypMerneJednotky.Zakladni), Finfo.Funkce);
                    // The goods number is read again, because loading the item may have replaced
                    // ZIA.
                    zbozi = sender.ZIA.CisloSubjektu;
                    result = true;
                    sender.FocusToFirstNonValid();
                }
                else
                {
                    result = true;
                    sender.VykresliDimenze();
                }
            }
            e.Zbozi = zbozi;
            e.Result = result;
        }

        private void _TabVyloz_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            // When unloading, the source is read-only: it is the item's own position when known
            // (greater than 0), otherwise the device itself.
            base.LoadDefaults(sender, e.Key, ref e.EditMode);
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowBox = true;
                    e.EditMode.ReadOnly = true;
                    if (sender.ZIA.Umisteni1 > 0)
                    {
                        e.EditMode.DefaultText = sender.ZIA.Umisteni1Refer;
                        e.EditMode.DefaulSubject = sender.ZIA.Umisteni1;
                    }
                    else
                    {
                        e.EditMode.DefaultText = DokladWMSArgs.PrepravniZarizeniRefer;
                        e.EditMode.DefaulSubject = DokladWMSArgs.PrepravniZarizeni.Value;
                    }   
                    break;
                // The target is the only position the user picks here; it also gets the only
                // checkbox (see _TabVyloz_ShowCheckBox).
                case WMSTextBoxesEnum.umisteni2:
                    e.ShowBox = true;
                    break;
            }
        }

        #region Checkbox
        void _TabVyloz_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni2:
                    e.ShowCheckBox = true;
                    break;
            }
        }
        #endregion

        #endregion

        #region TabVozik
        void _TabVozik_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            // A device-grid row is loaded into the unload form, which is shown only on success.
            if(_TabVyloz.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS, GetParamMJ(Globals.TypMerneJednotky.Zakladni), Finfo.Funkce))
                VyberTabPage(_TabVyloz);
        }
        #endregion

        /// <summary>
        /// Kontrola výběru cílové pozice. Ziskám cílovou pozici
        /// </summary>
        void _TabVyloz_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            // Target-position validation is limited by the function and by the goods card, so the
            // lookup can offer positions valid for that goods.
            if (e.Key == WMSTextBoxesEnum.umisteni2)
            {
                e.Parametry.AddParameterFunkce(Finfo.Funkce);
                e.Parametry.AddParameter("kmenova_karta", sender.ZIA.CisloSubjektu);
            }
        }

        private void _BtnVyloz_Click(object sender, EventArgs e)
        {
            NewEntryCreate(_TabVyloz, false, KontrolaStavuVC.PoNacteniVsech);
        }

        /// <summary>
        /// Bulk unloading moves the whole device content to one position picked during
        /// _HromadnePresuny.
        /// </summary>
        private void _BtnVylozVse_Click(object sender, EventArgs e)
        {
            _HromadnePresuny(HromadnyPresun.vylozeni);
        }

        #endregion

        /// <summary>
        /// Offers storno on closing only when "polozek_na_dokladu" returns no rows for this
        /// document; a failed query is logged and treated as "has items".
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            using (Base.Trace.TraceScope scope = Base.Others.Trace.CreateScope("ShowStornoOnClosing", this))
            {
                try
                {
                    Retrieve ret = new Retrieve("polozek_na_dokladu");
                    ret.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                    DataTable table = ret.RetrieveDT();
                    return table.Rows.Count == 0;
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, scope);
                    return false;
                }
            }
        }

        /// <summary>
        /// When a document exists and the device still carries goods, the user chooses between
        /// "Přerušit" (0) and "Zpět" (-1). Only -1 cancels closing. Choosing 0 leaves e.Cancel
        /// unchanged but skips base.OnClosing. Any exception here cancels the close after logging.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (DWMSExists)
                {
                    //Ověření, jestli je to možné
                    if (!VolnePrepravniZarizeni())
                    {
                        QuestionForm.Config config = new QuestionForm.Config();
                        config.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);
                        config.Buttons.Add(Message.GetMessage("Přerušit"), 0);
                        config.Buttons.Add(Message.GetMessage("Zpět"), -1);
                        int ikona = QuestionForm.Show(config);

                        switch (ikona)
                        {
                            case -1: e.Cancel = true; break;
                        }
                    }
                    else
                        base.OnClosing(e);
                }
                else
                    base.OnClosing(e);
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex, null);
                e.Cancel = true;
            }
        }
        #region Doklad
        /// <summary>
        /// Builds the document header: an optional warehouse change, then a mandatory device.
        /// Picking no device (0 or less) throws and aborts creation.
        /// </summary>
        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            if (BratVsechnySklady)
            {
                ZmenaSkladu(dokladArgs);
            }

            int prepravniZarizeni = SelectPrepravniZarizeni();
            if (prepravniZarizeni<=0)
                throw new FFunctionException("Nebylo vybráno žádné přepravní zařízení.");
            dokladArgs.PrepravniZarizeni = prepravniZarizeni;

            //jedna zdrojová pozice?
            if (Params.GetStringValue("jedna_zdrojova_pozice", "N") == "A")
            {
                string refer;
                int pozice = Globals.VyberPozice(Message.GetMessage("Výběr zdrojové pozice"), out refer);
                if (pozice > 0)
                {
                    dokladArgs.Umisteni1 = pozice;
                    dokladArgs.Umisteni1Refer = refer;
                }
            }

            // The return value of InsertUpdateDokladWMS is returned as the new document's result.
            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }
        #endregion

        protected override void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entering the unload tab resets its form when no goods box exists or its value is 0,
            // so an unload already in progress survives tab switches.
            int index = TabControl.SelectedIndex;
            if (TabControl.TabPages[index] == _TabVyloz) //tabka vyložit
            {
                //reset formuláře na tabce "Vyložit"
                if(!_TabVyloz.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.zbozi) || _TabVyloz.WMSRichBoxy[WMSTextBoxesEnum.zbozi].SubjectValue == 0)
                    ResetFormTabPage(_TabVyloz);
            }
            base.TabControl_SelectedIndexChanged(sender, e);
        }

        protected override void CreatePageControls(FormTabPage tabpage)
        {
            // The load form starts with just the source position box; the goods box is added once
            // that position validates.
            if (tabpage.Equals(_TabNaloz)) //tabka Naložit
            {
                tabpage.CreateWMSBox(WMSTextBoxesEnum.umisteni1);
                tabpage.FocusToFirst();
            }
            else if (tabpage.Equals(_TabVyloz)) //tabka vyložit
            {
                //Všechno vyložené
                if (VolnePrepravniZarizeni())
                {
                    RichBox no = tabpage.CreateWMSBox(WMSTextBoxesEnum.note);
                    no.ForeColor = System.Drawing.Color.Red;
                    no.NoteValue = Message.GetMessage("Přepravní zařízení je prázdné.");
                }
                else
                {
                    tabpage.CreateWMSBox(WMSTextBoxesEnum.zbozi);
                    tabpage.FocusToFirstNonValid();
                }
            }
        }

        #region Operace
        /// <summary>
        /// Moves every item in one call: device to a chosen position when unloading, fixed source
        /// position to device when loading.
        /// </summary>
        private void _HromadnePresuny(HromadnyPresun typPresunu)
        {
            
            //Nic na přemístění
            if (typPresunu == HromadnyPresun.vylozeni && _TabVozik.PocetRadku <= 0 || 
                typPresunu == HromadnyPresun.nalozeni &&_TabPozice.PocetRadku <= 0)
                return;


            // Only answer 0 proceeds; any other answer ends without changes.
            int ikona = QuestionForm.Show(Message.AnoNe, 0,
                            (typPresunu == HromadnyPresun.vylozeni ? Message.GetMessage("Opravdu přesunout všechny položky z přepravního zařízení?") : 
                            Message.GetMessage("Opravdu naložit všechny položky z pozice {0} na přepravní zařízení?", 
                            DokladWMSArgs.Umisteni1Refer)));
            if (ikona == 0)
            {
                // The move runs without the implicit position ("N") and includes extra quantities
                // ("A"); the warehouse and document go along as user data.
                XMLRunArgs xmlArgs = new XMLRunArgs(22884, 414);
                xmlArgs.Parametry.Add("implicitni_umisteni", "N");
                xmlArgs.Parametry.Add("vcetne_mnozstvi_navic", "A");

                UserDataParams ud = new UserDataParams();
                ud.AddParameter("sklad", Cache.Sklad); //valídní pro wms
                ud.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                xmlArgs.UserData.Add(ud);

                #region Vylozit
                if (typPresunu == HromadnyPresun.vylozeni)
                {
                    string refer;
                    int pozice = Globals.VyberPozice(Message.GetMessage("Výběr cílové pozice"), out refer);
                    //nebyla vyplněna pozice
                    if (pozice <= 0)
                        return;

                    xmlArgs.SubjectID.Add(DokladWMSArgs.PrepravniZarizeni.Value);
                    xmlArgs.Parametry.Add("pozice", pozice);
                }
                #endregion
                else
                {
                    // When loading, the fixed source position is the subject and the device is
                    // passed as the target "pozice".
                    xmlArgs.SubjectID.Add(DokladWMSArgs.Umisteni1.Value);
                    xmlArgs.Parametry.Add("pozice", DokladWMSArgs.PrepravniZarizeni.Value);
                }

                XmlResult xmlResult;

                try
                {
                    // A failed run is only logged; the grid is refreshed regardless, so it shows
                    // whatever the server actually moved.
                    XML.RunFunction(xmlArgs, out xmlResult);
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, null);
                }
                
                //tabka vyloz
                GridTabPage tabKam = typPresunu == HromadnyPresun.vylozeni ? _TabVozik : _TabPozice;

                RefreshTabPage(tabKam);
            }
        }

        private enum HromadnyPresun
        {
            nalozeni,
            vylozeni
        }
        #endregion

        #region Vytváření mínusové příjmky
        /// <summary>
        /// Both out tables are filled before any check, so they are set even when the entry is
        /// rejected.
        /// </summary>
        protected override bool NewEntryParseVc(FormTabPage tabSber, string typ, FCreateVC f, out DataTable vyrobniCisla, out DataTable vyrobniCislaNavic)
        {
            bool result = true;

            vyrobniCisla = ConvertList2Table(f.VyrobniCislaStavem);
            vyrobniCislaNavic = ConvertList2Table(f.VyrobniCislaNavic);

            //existují navíc, naložení
            if (f.VyrobniCislaNavic.Count > 0 && typ == "N")
            {
                if (QuestionForm.Show(Message.AnoNe, 0,
                    Message.GetMessage("Pro výrobní čísla {0} není množství stavem.", string.Join(",", f.VyrobniCislaNavic.ToArray())) + " " +
                    Message.GetMessage("Evidovat jako množství navíc?")) != 0)
                    result = false;
            }

            // When unloading, serial numbers recorded as not on the device always reject the
            // entry.
            if (f.VyrobniCislaNavicNeevidovane.Count > 0 && typ == "V")
            {
                Message.Error("Položky s výrobními čísly: {0} nelze vyložit. Nejsou na přepravním zařízení!", string.Join(",", f.VyrobniCislaNavicNeevidovane.ToArray()));
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Nastavuje i položku navíc
        /// </summary>
        protected override bool NewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
        {
            // Splits the entered quantity into on-stock and extra parts. It starts by treating the
            // whole amount as on-stock with no extra and a null plan, then compares it with the
            // stock on the breakdown from MnozstviNaRozpadu.
            bool result = true;

            polozkaWMS.pocet_navic = 0;
            polozkaWMS.pocet_plan = SqlDecimal.Null;
            polozkaWMS.pocet = mnozstviZZMJ;

            //Většinou se rozpad načítá ve WMSFunkci
            Globals.Rozpad rozpad = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu, tabSber.SkladPolozka, polozkaWMS, tabSber.ZIA);

            Globals.MnozstviRozpad mr;

            Globals.MnozstviNaRozpadu (rozpad, out mr);

            //chybějící množství na pozici
            if (mr.Stavem < polozkaWMS.pocet)
            {
                //evidovat MN je povoleno správcem
                if (polozkaWMS.typ == "N")
                {
                    // When loading, the entry is rejected without asking if the parameter is not
                    // "A" (default "A"). Otherwise the user is asked, and any answer other than 0
                    // rejects it. The || short-circuits, so the question appears only when extras
                    // are allowed.
                    if (Params.GetStringValue("evidovat_mnozstvi_navic","A") != "A" ||
                        QuestionForm.Show(Message.AnoNe, 0,
                        Message.GetMessage("U zboží {0} zadané množství ({1}) není stavem({2})", tabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].TextValue,
                        FFunction.DecimalOn2Digits(polozkaWMS.pocet) + tabSber.ZIA.MjZakladRefer, FFunction.DecimalOn2Digits(mr.Stavem) + tabSber.ZIA.MjZakladRefer) + " " +
                        Message.GetMessage("Evidovat rozdíl ({0}) jako množství navíc?", FFunction.DecimalOn2Digits(polozkaWMS.pocet - mr.Stavem) + tabSber.ZIA.MjZakladRefer)) != 0)
                        result = false;
                }
                else
                {
                    if (polozkaWMS.typ == "V")
                    {
                        // When unloading, extra quantity counts too; for example, stock 7 and
                        // extra 5 allow up to 12.
                        decimal st = mr.Stavem + mr.Navic;
                        //chyba
                        if (st < polozkaWMS.pocet)
                        {
                            Message.Error("Nelze vyložit větší množství než je množství na přepravním zařízení.");
                            result = false;
                        }
                    }
                }
                if (result)
                {
                    // An accepted shortfall is split: an entry of 10 with stock 7 becomes pocet 7
                    // and pocet_navic 3. Types other than "N" and "V" are split the same way
                    // without any check.
                    polozkaWMS.pocet_navic = polozkaWMS.pocet - mr.Stavem;
                    polozkaWMS.pocet = mr.Stavem;
                }
            }
        
            return result;
        }
        #endregion
    }
}
