/*
 * Builds a function form with a collection tab, a grid of moved items and a grid of items on the
 * source position, and that last grid is kept only when the document has a fixed source location.
 * AddControls wires the collection tab's events, and tabSber_ShowTextBox decides for each box
 * whether it is shown, read-only and pre-filled from DokladWMSArgs. CreateNewWmsDocument fills the
 * warehouse, source and target locations and allocation into dokladArgs before inserting the WMS
 * document. NewEntryParseVc and NewEntryParsePocet compare entered serial numbers and quantities
 * with stock, refusing in VydejZPozice mode or offering to record the excess. Barcodes scanned
 * while another tab is selected are redirected into the zbozi box of the collection tab.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Collections.Generic;
using Base;
using Message = Base.Message;
using XmlCommunicator;


namespace WMS
{
    /// <summary>
    /// Funkce pro zvolený příjem.
    /// </summary>
    class F22005 : FFunction
    {
        #region atributy a vlastnosti

        private WmsButton _BtnOK;
        /// <summary>
        /// _TabPozice is always constructed in AddControls, but BeforeLoadFunction removes it from
        /// the tab control when there is no fixed source location, so code touching it must not
        /// assume it is visible.
        /// </summary>
        private GridTabPage _TabPresunuto;
        private GridTabPage _TabPozice;
        private FormTabPage _TabSber;

        /// <summary>
        /// True only when Umisteni1 is non-null and greater than zero, so a stored 0 counts the
        /// same as no fixed source location.
        /// </summary>
        private bool _PevnaZdrojovaPozice
        {
            get
            {
                return !DokladWMSArgs.Umisteni1.IsNull && DokladWMSArgs.Umisteni1.Value > 0;    
            }
        }

        #endregion

        #region funkce

        /// <summary>
        /// Creates the three tabs and the OK button and hooks the collection tab events; layout is
        /// suspended on all three pages before controls and handlers are attached and resumed only
        /// at the end.
        /// </summary>
        protected override void AddControls()
        {
            this._BtnOK = new WmsButton("OK");
            this._TabSber = new FormTabPage(Message.GetMessage("Přesun"), this, "T");

            List<WMSTextBoxesEnum> bar_enum = new List<WMSTextBoxesEnum>();
            // The box order begins with umisteni1 only when zbozi_jako_prvni is anything other
            // than A (default A); with N the list is umisteni1, zbozi, note, with A it is just
            // zbozi, note. This must agree with CreatePageControls, which picks the first box by
            // the same parameter.
            if (Params.GetStringValue("zbozi_jako_prvni", "A") != "A")
                bar_enum.Add(WMSTextBoxesEnum.umisteni1);
            bar_enum.Add(WMSTextBoxesEnum.zbozi);
            bar_enum.Add(WMSTextBoxesEnum.note);
            this._TabSber.RichBoxOrder = NastavPoradiDimenzi(bar_enum, this);

            this._TabPresunuto = new GridTabPage(Message.GetMessage("Přesunuté položky"), 0);
            this._TabPozice = new GridTabPage(Message.GetMessage("Na pozici"), 1);
            this._TabSber.SuspendLayout();
            this._TabPresunuto.SuspendLayout();
            this._TabPozice.SuspendLayout();


            this._BtnOK.Dock = DockStyle.Bottom;
            this._BtnOK.TabIndex = 9;
            this._BtnOK.Text = "OK";
            this._BtnOK.Click += new EventHandler(_BtnOK_Click);
            
            // 
            // this.TabControl
            // 
            this.TabControl.Controls.Add(this._TabSber);
            this.TabControl.Controls.Add(this._TabPresunuto);
            TabControl.Controls.Add(this._TabPozice);
            // The OK button is docked at the bottom of the collection tab, so it stays below the
            // boxes created later.
            this._TabSber.Controls.Add(this._BtnOK);

            // 
            // TabSber
            // 
            this._TabSber.Name = "TabSber";

            // 
            // TabSber control event handlers
            //
            this._TabSber.ShowTextBox += new FormTabPage.OnShowTextBox(tabSber_ShowTextBox);
            this._TabSber.ShowCheckBox += new FormTabPage.OnShowCheckBox(this._TabSber_ShowCheckBox);
            this._TabSber.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(FFunction_ProcessBarCodeZbozi);
            this._TabSber.ValidateStateChanged += new FormTabPage.ValidateStateChangedEvent(this._TabSber_ValidateStateChanged);
            this._TabSber.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(this._TabSber_ValidatingRichBoxBefore);
            // Only the position grid reacts to double click or Enter; the moved-items grid gets no
            // such handler here.
            this._TabPozice.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(this._TabPozice_DoubleClickEnterKeyDownEvent);
            this._TabSber.ResumeLayout(false);
            this._TabPresunuto.ResumeLayout(false);
            this._TabPozice.ResumeLayout(false);
        }

        /// <summary>
        /// For umisteni2 the validation gets the function and the goods subject from sender.ZIA as
        /// extra parameters, so the location check is tied to the goods already entered; for sarze,
        /// when zakladat_vc is A, e.Proceed is set to false. Any other key passes through
        /// unchanged.
        /// </summary>
        private void _TabSber_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni2:
                    e.Parametry.AddParameterFunkce(Finfo.Funkce);
                    e.Parametry.AddParameter("kmenova_karta", sender.ZIA.CisloSubjektu);
                    return;
                case WMSTextBoxesEnum.sarze:
                    if (Params.GetStringValue("zakladat_vc", "N") == "A")
                        e.Proceed = false;
                    return;
            }
        }
        #endregion

        public F22005(FunctionInfo fi, Hashtable param)
            : base(fi, param)
        {
        }

        /// <summary>
        /// base.BeforeLoadFunction runs first, then the position tab is either titled with the
        /// fixed location reference or taken out of the tab control, matching _PevnaZdrojovaPozice.
        /// </summary>
        override protected void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();
            if (this._PevnaZdrojovaPozice)
            {
                this._TabPozice.Text = Message.GetMessage("Pozice {0}", DokladWMSArgs.Umisteni1Refer);
            }
            else
            {
                this.TabControl.TabPages.RemoveAt(this.TabControl.TabPages.IndexOf(this._TabPozice));
            }
        }

        /// <summary>
        /// Called for each box key: LoadDefaults fills e.EditMode first, then the switch decides
        /// visibility and may overwrite those defaults. A value already stored on the document
        /// (non-null and above zero) makes the box shown, read-only and pre-filled with value and
        /// reference. Otherwise several boxes are shown only in VydejZPozice mode when the matching
        /// Evidovat setting or rozdelovatVP value asks for it. Keys not handled leave e.ShowBox as
        /// it came in.
        /// </summary>
        private void tabSber_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            this.LoadDefaults(sender, e.Key, ref e.EditMode);

            switch (e.Key)
            {
                #region umisteni1
                case WMSTextBoxesEnum.umisteni1:
                    // umístění provádím vždy
                    e.ShowBox = true;
                    if (!DokladWMSArgs.Umisteni1.IsNull && DokladWMSArgs.Umisteni1.Value > 0)
                    {
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaultText = DokladWMSArgs.Umisteni1Refer;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni1.Value;
                    }
                    else if (Parametry != null && this.Parametry.ContainsKey(HT_POZICE_ODKUD))
                    {
                        e.EditMode.DefaultText = Convert.ToString(this.Parametry[HT_POZICE_ODKUD]);
                        if (!string.IsNullOrEmpty(e.EditMode.DefaultText))
                        {
                            e.EditMode.DefaulSubject = Globals.RetrieveMisto(e.EditMode.DefaultText);
                            e.EditMode.Protekovany = true;
                        }
                    }
                    
                    break;
                #endregion

                #region umisteni2
                case WMSTextBoxesEnum.umisteni2:
                    e.ShowBox = true;
                    // The target location box is always shown, and is read-only only when the
                    // document already carries Umisteni2 above zero.
                    if (!DokladWMSArgs.Umisteni2.IsNull && DokladWMSArgs.Umisteni2.Value > 0)
                    {
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaultText = DokladWMSArgs.Umisteni2Refer;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni2.Value;
                    }
                    break;
                #endregion

                #region utvar
                case WMSTextBoxesEnum.utvar:
                    if (!DokladWMSArgs.Utvar.IsNull && DokladWMSArgs.Utvar.Value > 0) // Útvar v dokladu je už zadaný
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Utvar.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.UtvarRefer;
                    }
                    else
                    {
                        // Example: with no Utvar on the document, VydejZPozice true and
                        // EvidovatUtvar P the box appears; with any other EvidovatUtvar value, or
                        // outside VydejZPozice, it stays hidden.
                        if (this.VydejZPozice && this.EvidovatUtvar == "P") 				// if we are in a "Vydej ze skladu" function and EvidovatUtvar == P, the user is required to enter Utvar
                            e.ShowBox = true;
                    }

                    break;
                #endregion

                #region nakladovy_okruh
                case WMSTextBoxesEnum.nakladovy_okruh:
                    if (!DokladWMSArgs.NakladovyOkruh.IsNull && DokladWMSArgs.NakladovyOkruh.Value > 0) // Náklad. okruh. v dokladu je už zadaný
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.NakladovyOkruh.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.NakladovyOkruhRefer;
                    }
                    else
                    {
                        if (this.VydejZPozice && this.EvidovatNakladovyOkruh == "P") 		// if we are in a "Vydej ze skladu" function and EvidovatNakladovyOkruh == P, the user is required to enter NakladovyOkruh
                            e.ShowBox = true;
                    }

                    break;
                #endregion

                #region zakazka
                case WMSTextBoxesEnum.obchodni_pripad:

                    if (!DokladWMSArgs.Zakazka.IsNull && DokladWMSArgs.Zakazka.Value > 0) // Zakazka v dokladu je už zadaný
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Zakazka.Value;
                        e.EditMode.DefaultText = DokladWMSArgs.ZakazkaRefer;
                    }
                    else
                    {
                        if (this.VydejZPozice && this.EvidovatZakazku == "P") 					// if we are in a "Vydej ze skladu" function and EvidovatZakazku == P, the user is required to enter Zakazka
                            e.ShowBox = true;
                    }

                    // Checked after the branch above, so PovinnaZakazka A on the goods forces the
                    // box to show even outside VydejZPozice mode.
                    if (this._TabSber.ZIA.PovinnaZakazka == "A")
                        e.ShowBox = true;

                    break;
                #endregion

                #region sarze
                case WMSTextBoxesEnum.sarze:
                    // Batch and serial number boxes appear only in VydejZPozice mode and only when
                    // the goods tracks them, that is, when the setting is anything other than N.
                    if (sender.ZIA.SledovatVyrobniSarzi != "N" && this.VydejZPozice)
                        e.ShowBox = true;
                    break;
                #endregion

                #region vyrobni_cislo
                case WMSTextBoxesEnum.vyrobni_cislo:
                    if ( sender.ZIA.SledovatVyrobniCislo != "N" && this.VydejZPozice)
                        e.ShowBox = true;
                    break;
                #endregion

                #region vyrobni_prikaz
                case WMSTextBoxesEnum.vyrobni_prikaz:
                    // With rozdelovatVP B and at least one production order on the document, only
                    // the first entry (index 0) is shown, read-only; further entries are not
                    // offered. With C in VydejZPozice mode the box is shown for manual entry
                    // instead.
                    if (this.Params.GetStringValue("rozdelovatVP", "N") == "B" && // rozdělování mezi výrobní příkazy je nastaveno na B
                        this.DokladWMSArgs.VyrobniPrikazy != null &&             // seznam výr. příkazů není null
                        this.DokladWMSArgs.VyrobniPrikazy.Count > 0)             // seznam výr. příkazů obsahuje alespoň jeden záznam
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.VyrobniPrikazy[0].Value;
                        e.EditMode.DefaultText = DokladWMSArgs.VyrobniPrikazy.Reference(DokladWMSArgs.VyrobniPrikazy[0]);
                    }
                    else
                    {
                        if (this.VydejZPozice && this.Params.GetStringValue("rozdelovatVP", "N") == "C") // if we are in a "Vydej ze skladu" function and rozdelovatVP param == "C", the user is required to enter VyrobniPrikaz
                            e.ShowBox = true;
                    }

                    break;
                #endregion

                #region operace_vp
                case WMSTextBoxesEnum.operace_vp:
                    // Same pattern as the production order box: E with a non-empty Operace_VP list
                    // shows index 0 read-only, and F in VydejZPozice mode asks the user to enter
                    // the operation.
                    if (this.Params.GetStringValue("rozdelovatVP", "N") == "E" && // rozdělování mezi operace je nastaveno na E
                        this.DokladWMSArgs.Operace_VP != null &&                 // seznam výr. příkazů není null
                        this.DokladWMSArgs.Operace_VP.Count > 0)                 // seznam výr. příkazů obsahuje alespoň jeden záznam
                    {
                        e.ShowBox = true;
                        e.EditMode.ReadOnly = true;
                        e.EditMode.DefaulSubject = DokladWMSArgs.Operace_VP[0].Value;
                        e.EditMode.DefaultText = DokladWMSArgs.Operace_VP.Reference(DokladWMSArgs.Operace_VP[0]);
                    }
                    else
                    {
                        if (this.VydejZPozice && this.Params.GetStringValue("rozdelovatVP", "N") == "F") // if we are in a "Vydej ze skladu" function and rozdelovatVP param == "F", the user is required to enter Operace_VP
                            e.ShowBox = true;
                    }

                    break;
                #endregion

                #region ostatni
                // These keys keep whatever LoadDefaults and the caller set, with no extra
                // visibility rule here.
                case WMSTextBoxesEnum.zbozi:
                    break;
                case WMSTextBoxesEnum.note:
                    break;
                case WMSTextBoxesEnum.merna_jednotka:
                    break;
                case WMSTextBoxesEnum.cena_jedn:
                    break;
                case WMSTextBoxesEnum.varianta:
                    break;
                case WMSTextBoxesEnum.podklad:
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// When the location is entered first, validating umisteni1 is what creates the zbozi box;
        /// CreatePageControls only creates the first box of the order.
        /// </summary>
        private void _TabSber_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            if (arg.Key == WMSTextBoxesEnum.umisteni1 && arg.Validated) sender.CreateWMSBox(WMSTextBoxesEnum.zbozi);
        }

        /// <summary>
        /// Only the source location, goods and target location boxes get a check box; every other
        /// key leaves e.ShowCheckBox as it came.
        /// </summary>
        private void _TabSber_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                case WMSTextBoxesEnum.zbozi:
                case WMSTextBoxesEnum.umisteni2:
                    e.ShowCheckBox = true;
                    return;
            }
        }

        void _TabPozice_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            // value is the row value from the position grid; only when NactiPolozkuWMSkUlozeni
            // loads it into the collection tab, in base units, is the user moved there with
            // CallingTabPage set to the grid.
            if (this._TabSber.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS, GetParamMJ(WMS.Globals.TypMerneJednotky.Zakladni), Finfo.Funkce))
            {
                VyberTabPage(this._TabSber);
                CallingTabPage = sender;
            }
        }

        private void _BtnOK_Click(object sender, EventArgs e)
        {
            NewEntryCreate(this._TabSber, false, KontrolaStavuVC.PoNacteniVsech);
        }

        /// <summary>
        /// Zalozeni noveho dokladu
        /// </summary>
        /// <param name="dokladArgs">Struktura se zadanymi hodnotami (hodnoty se vyplni do zaznamu v dokl_wms)</param>
        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            // The warehouse change runs before the locations are chosen, and all steps write into
            // the same dokladArgs that is finally inserted.
            if (BratVsechnySklady) // zmena skladu, pokud funkce bere všechny sklady
            {
                this.ZmenaSkladu(dokladArgs);
            }

            string refer;

            int pozice1 = 0;
            string pozice1Refer = null;
            // The source location comes from a non-empty HT_POZICE_ODKUD in Parametry via the
            // get_umisteni selection, otherwise, with jedna_zdrojova_pozice A, from a position
            // picker; a result of 0 or less leaves Umisteni1 as it was.
            if (Parametry != null && Parametry.Contains(FFunction.HT_POZICE_ODKUD) &&
                !String.IsNullOrEmpty(this.Parametry[FFunction.HT_POZICE_ODKUD].ToString()))
            { // na pozici
                pozice1 = Globals.VyberDokladu("get_umisteni", this.Parametry[FFunction.HT_POZICE_ODKUD].ToString(), null, this, out refer, Message.GetMessage("Výběr pozice"));
                if (pozice1 > 0)
                    dokladArgs.Umisteni1 = pozice1;
            }
            else if (this.Params.GetStringValue("jedna_zdrojova_pozice", "N") == "A")
            {
                pozice1 = WMS.Globals.VyberPozice(Message.GetMessage("Výběr zdrojové pozice"), out pozice1Refer, null);
                if (pozice1 > 0)
                {
                    dokladArgs.Umisteni1 = pozice1;
                    dokladArgs.Umisteni1Refer = pozice1Refer;
                }
            }

            // Only VydejZPozice needs targets: with meziskladovy_prevod A and implicitni_sklad2 N
            // a second warehouse must be picked, and with implicitni_cilova_pozice N a dispatch
            // position. Cancelling either throws FFunctionException before InsertUpdateDokladWMS
            // is reached, so no document is inserted.
            if (this.VydejZPozice)
            {
                if (this.Params.GetStringValue("meziskladovy_prevod", "N").Equals("A") &&
                    this.Params.GetStringValue("implicitni_sklad2", "N").Equals("N"))
                {
                    int sklad2 = WMS.Globals.VyberSkladu2();
                    if (sklad2 > 0)
                        dokladArgs.Sklad2 = sklad2;
                    else throw new FFunctionException("Nebyl vybrán cílový sklad pro Meziskladový přesun.");
                }

                if (this.Params.GetStringValue("implicitni_cilova_pozice", "N") == "N")
                {
                    // pozice1 is reused for the target here; kontrola_cilove_pozice defaults to A,
                    // which passes true to VyberVydejovePozice.
                    bool wantCheckUmisteni = this.Params.GetStringValue("kontrola_cilove_pozice", "A") == "A";
                    pozice1 = WMS.Globals.VyberVydejovePozice(wantCheckUmisteni);
                    if (pozice1 > 0)
                        dokladArgs.Umisteni2 = pozice1;
                    else throw new FFunctionException("Výdejová pozice musí být zadána!");
                }
                
                this.UtvarZakazka2DokladWMS(dokladArgs);
                
                this.RozdelovatMeziVyrobniPrikazy(ref dokladArgs);
            }

            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        protected override void CreatePageControls(FormTabPage tabpage)
        {
            if (Params.GetStringValue("zbozi_jako_prvni", "A") == "A")
                tabpage.CreateWMSBox(WMSTextBoxesEnum.zbozi);
            else
                tabpage.CreateWMSBox(WMSTextBoxesEnum.umisteni1);
        }

        /// <summary>
        /// Serial numbers in stock always go into vyrobniCisla, and vyrobniCislaNavic starts as
        /// ConvertList2Table(null) so both out values are set on every path. Extra numbers are an
        /// error in VydejZPozice mode; otherwise any answer other than 0 to the question returns
        /// false, and only an answer of 0 converts them into vyrobniCislaNavic.
        /// </summary>
        protected override bool NewEntryParseVc(FormTabPage tabSber, string typ, FCreateVC f, out DataTable vyrobniCisla, out DataTable vyrobniCislaNavic)
        {
            vyrobniCisla = ConvertList2Table(f.VyrobniCislaStavem);
            vyrobniCislaNavic = ConvertList2Table(null);
            if (f.VyrobniCislaNavic.Count > 0)
            {
                string msg = Message.GetMessage("Pro výrobní čísla {0} není množství stavem.", string.Join(",", f.VyrobniCislaNavic.ToArray()));
                if (this.VydejZPozice)
                {
                    Message.Error(msg);
                    return false;
                }

                if (QuestionForm.Show(Message.AnoNe, 0, msg + " " + Message.GetMessage("Evidovat jako množství navíc?")) != 0)
                    return false;

                vyrobniCislaNavic = ConvertList2Table(f.VyrobniCislaNavic);
            }
            return true;
        }

        /// <summary>
        /// pocet starts as the full entered quantity and is compared with Stavem from
        /// MnozstviNaRozpadu for the goods, warehouse and item. Example: entered 10, Stavem 7; in
        /// VydejZPozice mode or with evidovat_mnozstvi_navic N this is an error and false is
        /// returned, otherwise an answer of 0 gives pocet_navic 3 and pocet 7. When stock covers
        /// the quantity, pocet_navic stays 0 and pocet_plan stays null.
        /// </summary>
        protected override bool NewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
        {
            polozkaWMS.pocet_navic = new decimal(0);
            polozkaWMS.pocet_plan = SqlDecimal.Null;
            polozkaWMS.pocet = mnozstviZZMJ;

            WMS.Globals.MnozstviRozpad stavZbozi;
            WMS.Globals.Rozpad myRozpad = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu, // zbozi
                                                tabSber.SkladPolozka,                    // sklad
                                                polozkaWMS,                              // polozka wms
                                                tabSber.ZIA                              // ZasobInfoArgs
                                         );
            WMS.Globals.MnozstviNaRozpadu(myRozpad, out stavZbozi);
            if (stavZbozi.Stavem < polozkaWMS.pocet)
            {
                string msg = Message.GetMessage("Pro zboží {0} není zadané množství ({1}) stavem({2}).",
                                                tabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].TextValue,
                                                DecimalOn2Digits(polozkaWMS.pocet) + tabSber.ZIA.MjZakladRefer,
                                                DecimalOn2Digits(stavZbozi.Stavem) + tabSber.ZIA.MjZakladRefer);
                if (this.VydejZPozice || this.Params.GetStringValue("evidovat_mnozstvi_navic", "A") == "N")
                {
                    MessageForm.Open(msg, "Chyba", string.Empty);
                    return false;
                }

                if (QuestionForm.Show(Message.AnoNe, 0, msg + " " +
                    Message.GetMessage("Evidovat rozdíl ({0}) jako množství navíc?",
                    DecimalOn2Digits(polozkaWMS.pocet - stavZbozi.Stavem) + tabSber.ZIA.MjZakladRefer)) != 0)
                    return false;
                polozkaWMS.pocet_navic = polozkaWMS.pocet - stavZbozi.Stavem;
                polozkaWMS.pocet = stavZbozi.Stavem;
            }
            return true;
        }

        /// <summary>
        /// nastaveni parametru pri spusteni skratky
        /// </summary>
        protected override void SetShortCutParams(FFunction.FunctionInfo fi, ref Hashtable par)
        {
            // For NastaveniImplicitnihoUmisteni the target location and goods, both subject value
            // and text, are read from the collection tab boxes; every other shortcut uses the base
            // parameters. Hashtable.Add throws if par already holds one of these keys.
            switch (fi.StdFunkce)
            {
                case WMSFunkce.NastaveniImplicitnihoUmisteni:
                    par.Add("KEY_OS_MISTO2", FFunction.GetSubjectValueFromRichBox(this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni2]));
                    par.Add("KEY_OS_MISTO2_REFER", FFunction.GetTextValueFromRichBox(this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni2]));
                    par.Add("KEY_OS_ZBOZI", FFunction.GetSubjectValueFromRichBox(this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
                    par.Add("KEY_OS_ZBOZI_REFER", FFunction.GetTextValueFromRichBox(this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
                    break;
                default:
                    base.SetShortCutParams(fi, ref par);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when polozek_na_dokladu finds no items on the document; a failed query
        /// is reported through CatchEx and yields false.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            try
            {
                Retrieve pol = new Retrieve("polozek_na_dokladu");
                pol.AddParameter("wms_doklad", this.DokladWMSArgs.DokladWMS);
                DataTable polozky = pol.RetrieveDT();

                return polozky.Rows.Count == 0;
            }
            catch (Exception exc)
            {
                exc.CatchEx();
                return false;
            }
        }

        // když přidal nějaký záznam načtený z čárového kódu na grid
        override protected void OnRetrievedBarCode(object sender, BarCodeScanner.BarCodeReaderEventArgs e)
        {
            try
            {
                // A scan is redirected only when another tab is selected, the zbozi box exists,
                // and either goods come first or umisteni1 is already validated. Scans on the
                // collection tab itself, or before the location is validated in location-first
                // order, go to the base handler.
                if (this._TabSber != null && this.TabControl.TabPages[this.TabControl.SelectedIndex] != this._TabSber &&
                    this._TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.zbozi) &&
                    (this.Params.GetStringValue("zbozi_jako_prvni", "A") == "A" || 
                     (this._TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.umisteni1) &&
                      this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni1].IsValidated)))
                {
                    // The caller is captured before VyberTabPage changes the selected tab, so
                    // CallingTabPage points back to the tab where the scan arrived.
                    WmsTabPage caller = (WmsTabPage)this.TabControl.TabPages[this.TabControl.SelectedIndex];
                    VyberTabPage(this._TabSber);
                    this._TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].SetTextAndValidate(e.BarCode, e.CodeType);
                    this.CallingTabPage = caller;
                }
                else
                    base.OnRetrievedBarCode(sender, e);
            }
            catch (Exception exc)
            {
                exc.CatchEx();
            }
        }
    }
}
