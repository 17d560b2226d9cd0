/*
 * Runs a goods-collection form with a collection page of boxes, a grid of scanned entries and a
 * document-items grid that only subclasses put on screen. Goods come in either by scanning on the
 * collection page or by picking a row in the document-items grid; both routes load the goods
 * through _ProcessZbozi. Pressing OK checks the boxes and fetches open underlying items through
 * the retrieve named by GetPairingCode. It then spreads the quantity over them automatically or in
 * a manual pairing dialog, creates the entry with NewEntryCreate, may print labels and loads the
 * next item. Expiry and production date boxes fill each other from ext_durability. When a new
 * document is created, _OrganizaceDoslaPosta keeps every chosen incoming-mail record on one
 * organization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using Base;
using Message = Base.Message;
using XmlCommunicator;

namespace WMS
{
    internal class F22106 : FFunction
    {
        /// <summary>
        /// Collection page holding the rich boxes; ZIA and ExtInfo on it hold the loaded goods data
        /// that most handlers below read.
        /// </summary>
        protected FormTabPage TabSber;
        private GridTabPage _TabNasnimane;
        /// <summary>
        /// Created for every form, but shown only when an override of AddTabDoklad adds it to the
        /// tab control.
        /// </summary>
        protected GridTabPage TabDoklad;
        private WmsButton _BtnOK;
        

        /// <summary>
        /// Organization of the first incoming-mail record chosen in VyberDoslePosty; 0 means none
        /// chosen yet, so the next pick sets it.
        /// </summary>
        protected int _OrganizaceDoslaPosta = 0;        

        public F22106(FFunction.FunctionInfo fi, Hashtable param): base(fi, param){}

        /// <summary>
        /// Builds the three tabs, the OK button and the event wiring; layout is suspended for the
        /// whole build and resumed at the end.
        /// </summary>
        protected override void AddControls()
        {
            TabSber = new FormTabPage(Message.GetMessage("Sběr"), this, "I");
            List<WMSTextBoxesEnum> order = new List<WMSTextBoxesEnum>();
            order.Add(WMSTextBoxesEnum.zbozi);
            order.Add(WMSTextBoxesEnum.note);
            // NastavPoradiDimenzi returns the order for the dimension boxes, which are placed
            // after zbozi and note.
            order = FFunction.NastavPoradiDimenzi(order, this);
            // pocet_jednotka is removed and added again so it appears once and is always the last
            // box, whatever position NastavPoradiDimenzi gave it.
            if (order.Contains(WMSTextBoxesEnum.pocet_jednotka)) order.Remove(WMSTextBoxesEnum.pocet_jednotka);
            order.Add(WMSTextBoxesEnum.pocet_jednotka);
            TabSber.RichBoxOrder = order;            
            TabSber.SuspendLayout();

            _TabNasnimane = new GridTabPage(Message.GetMessage("Nasnímané"), 0);
            _TabNasnimane.SuspendLayout();

            TabDoklad = new GridTabPage(Message.GetMessage("Položky dokl."), 1);
            TabDoklad.SuspendLayout();

            TabControl.Controls.Add(TabSber);
            TabControl.Controls.Add(_TabNasnimane);
            // Empty in this class, so here only the collection and scanned tabs are shown,
            // although the grid's event is still wired below.
            AddTabDoklad();

            _BtnOK = new WmsButton("OK");
            _BtnOK.Dock = DockStyle.Bottom;
            _BtnOK.Click += new EventHandler(_BtnOK_Click);
            TabSber.Controls.Add(_BtnOK);

            TabSber.ProcessBarCodeZbozi += new FormTabPage.OnProcessBarCodeZbozi(_TabSber_ProcessBarCodeZbozi);
            TabSber.ShowTextBox += new FormTabPage.OnShowTextBox(_TabSber_ShowTextBox);
            TabSber.ShowCheckBox += new FormTabPage.OnShowCheckBox(_TabSber_ShowCheckBox);
            TabSber.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(TabSber_ValidatingRichBoxBefore);
            TabSber.ValidateStateChanged += new FormTabPage.ValidateStateChangedEvent(_TabSber_ValidateStateChanged);

            _TabNasnimane.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabNasnimane_DoubleClickEnterKeyDownEvent);
            AddEntryButtons(_TabNasnimane, true);

            TabDoklad.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabDoklad_DoubleClickEnterKeyDownEvent);


            TabSber.ResumeLayout(false);
            _TabNasnimane.ResumeLayout(false);
            TabDoklad.ResumeLayout(false);
        }

        protected virtual void AddTabDoklad()
        {
        }
        


        /// <summary>
        /// After the base load, NactiDalsiPolozku may prefill the page, and focus then goes to the
        /// first box that is not yet valid.
        /// </summary>
        protected override void LoadNewFormAfter()
        {
            base.LoadNewFormAfter();            
            NactiDalsiPolozku();
            TabSber.FocusToFirstNonValid();
        }

        /// <summary>
        /// Keeps expiry and production date consistent using the ext_durability day count; a count
        /// of 0 or less turns both branches off.
        /// </summary>
        private void _TabSber_ValidateStateChanged(FormTabPage sender, FormTabPage.ValidateStateArgs arg)
        {
            switch (arg.Key)
            {
                case WMSTextBoxesEnum.exspirace:
                    int dnu_trvanlivosti = Others.ConvertToInt(sender.ExtInfo["ext_durability"], 0);
                    // A production date is filled only when its box exists and is empty, so a date
                    // the user typed is never overwritten.
                    if (arg.Validated && sender.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.datum_vyroby) && string.IsNullOrEmpty(sender.WMSRichBoxy[WMSTextBoxesEnum.datum_vyroby].TextValue) && dnu_trvanlivosti > 0)
                    {
                        SqlDateTime exsp = Others.ConvertToDateTime(sender.WMSRichBoxy[WMSTextBoxesEnum.exspirace].TextValue);
                        // Example: with ext_durability 30, the production date becomes the expiry
                        // date minus 30 days, written in d.M.yyyy and validated at once.
                        sender.WMSRichBoxy[WMSTextBoxesEnum.datum_vyroby].SetTextAndValidate(((DateTime)exsp).AddDays(-dnu_trvanlivosti).ToString("d.M.yyyy"));
                    }
                    break;
                case WMSTextBoxesEnum.datum_vyroby:
                    dnu_trvanlivosti = Others.ConvertToInt(sender.ExtInfo["ext_durability"], 0);
                    // Unlike the branch above, expiry is also overwritten when its box is
                    // read-only, so a read-only expiry always follows the production date.
                    if (arg.Validated && sender.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.exspirace) && ((sender.WMSRichBoxy[WMSTextBoxesEnum.exspirace].EditMode & RichBoxEditMode.ReadOnly) > 0 || string.IsNullOrEmpty(sender.WMSRichBoxy[WMSTextBoxesEnum.exspirace].TextValue)) && dnu_trvanlivosti > 0)
                    {
                        SqlDateTime vyroba = Others.ConvertToDateTime(sender.WMSRichBoxy[WMSTextBoxesEnum.datum_vyroby].TextValue);
                        sender.WMSRichBoxy[WMSTextBoxesEnum.exspirace].SetTextAndValidate(((DateTime)vyroba).AddDays(dnu_trvanlivosti).ToString("d.M.yyyy"));
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Runs before a box is validated; overrides call it first and then check e.Success.
        /// </summary>
        protected virtual void TabSber_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {          
            switch (e.Key)
            {                
                case WMSTextBoxesEnum.datum_vyroby:
                    // An empty production date defaults to today, in the same d.M.yyyy format used
                    // by the cross-fill above.
                    if (string.IsNullOrEmpty(sender.WMSRichBoxy[WMSTextBoxesEnum.datum_vyroby].TextValue))
                    {
                        DateTime dat_vyroby = DateTime.Now;
                        sender.WMSRichBoxy[WMSTextBoxesEnum.datum_vyroby].TextValue = dat_vyroby.ToString("d.M.yyyy");
                    }                       
                    break;
                case WMSTextBoxesEnum.sarze:
                    // A batch is looked up only when batch tracking is A and ext_batch_generation
                    // is N; the zdroj parameter restricts the lookup to the current goods subject.
                    if (sender.ZIA.SledovatVyrobniSarzi == "A" && sender.ExtInfo["ext_batch_generation"].ToString() == "N")
                    {
                        e.Parametry.AddParameter("zdroj", sender.ZIA.CisloSubjektu);
                        string mbarcod;
                        int sarze = Globals.VyberDokladu("sarze", sender.WMSRichBoxy[WMSTextBoxesEnum.sarze].TextValue, e.Parametry, this, out mbarcod);
                        // A positive id replaces the typed text with the returned barcode and
                        // becomes the box's subject; 0 or less fails validation.
                        if (sarze > 0)
                        {
                            sender.WMSRichBoxy[WMSTextBoxesEnum.sarze].TextValue = mbarcod;
                            e.Subject = sarze;
                        }
                        else e.Success = false;                        
                    }                       
                    // Proceed is cleared for every sarze validation, including when the lookup
                    // above did not run.
                    e.Proceed = false;
                    break;
            }
        }

        /// <summary>
        /// LoadDefaults runs first, and the cases below then adjust its result per box.
        /// </summary>
        private void _TabSber_ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            LoadDefaults(sender, e.Key, ref e.EditMode);
            switch (e.Key)
            {
                case WMSTextBoxesEnum.zbozi:
                    e.EditMode.ValidateEmptyTextOnEnter = true;
                    break;

                case WMSTextBoxesEnum.note:
                    // The note box is coloured red when ext_kk_in_red is A and is prefilled with
                    // ext_info.
                    if (sender.ExtInfo["ext_kk_in_red"].ToString() == "A") e.EditMode.NoteColor = Color.Red;
                    e.EditMode.DefaultText = sender.ExtInfo["ext_info"].ToString();
                    break;

                case WMSTextBoxesEnum.umisteni1:
                    e.ShowBox = false;
                    break;

                case WMSTextBoxesEnum.sarze:                      
                       // The batch box is shown only with batch tracking A and either batch
                       // generation N or ext_lot A.
                       if (sender.ZIA.SledovatVyrobniSarzi == "A" && (sender.ExtInfo["ext_batch_generation"].ToString() == "N" || sender.ExtInfo["ext_lot"].ToString() == "A")) e.ShowBox = true;
                       else e.ShowBox = false;
                       // With batch generation A the box is labelled Lot and may be left empty on
                       // Enter.
                       if (sender.ExtInfo["ext_batch_generation"].ToString() == "A") {
                           e.EditMode.DefaultLabelValue = "Lot";
                           e.EditMode.ValidateEmptyTextOnEnter = false;
                       }                      
                    break;

                case WMSTextBoxesEnum.exspirace:
                    // These two boxes are forced visible only with batch tracking and generation;
                    // otherwise ShowBox keeps whatever LoadDefaults set.
                    if ((sender.ZIA.SledovatVyrobniSarzi == "A") && (sender.ExtInfo["ext_batch_generation"].ToString() == "A")) e.ShowBox = true;
                    // A read-only expiry is then filled from the production date by
                    // _TabSber_ValidateStateChanged.
                    if (sender.ExtInfo["ext_expiration"].ToString() != "A") e.EditMode.ReadOnly = true;
                    break;

                case WMSTextBoxesEnum.datum_vyroby:
                    if ((sender.ZIA.SledovatVyrobniSarzi == "A") && (sender.ExtInfo["ext_batch_generation"].ToString() == "A")) e.ShowBox = true;                    
                    e.EditMode.ValidateEmptyTextOnEnter = true; 
                    break;

                case WMSTextBoxesEnum.vyrobni_cislo:
                    // Later assignments win: PovinneVyrobniCislo A shows the box even when the
                    // generovat_vc rule above hid it.
                    if (Params.GetStringValue("evidovat_vc", "N") == "A" && TabSber.ZIA.SledovatVyrobniCislo == "V") e.ShowBox = true;
                    if (Params.GetStringValue("generovat_vc", "N") == "A" && TabSber.ZIA.VyrobniCisloDodavatel == "N") e.ShowBox = false;
                    if (TabSber.ZIA.PovinneVyrobniCislo == "A") e.ShowBox = true;
                    e.EditMode.ValidateEmptyTextOnEnter = false;
                    break;
                    
            }

        }

        /// <summary>
        /// Check boxes are never shown on the collection page.
        /// </summary>
        private void _TabSber_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            e.ShowCheckBox = false;
        }

        /// <summary>
        /// Clears the dimension boxes, then redraws them only if the goods pass _ProcessZbozi; the
        /// assignment inside the if also stores that outcome in e.Result.
        /// </summary>
        private void _TabSber_ProcessBarCodeZbozi(object sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {            
            (sender as FormTabPage).SmazDimenze();
            if (e.Result = _ProcessZbozi((FormTabPage)sender, ref e.Zbozi, e.Zdroj, 0)) (sender as FormTabPage).VykresliDimenze();
        }

        /// <summary>
        /// Loads the goods into sender and then runs the part-number check; zbozi is passed by
        /// reference so GetZboziInfo can update it. The scan path passes cisloObjektu 0, and the
        /// grid path passes the selected row value with zbozi 0.
        /// </summary>
        protected bool _ProcessZbozi(FormTabPage sender, ref int zbozi, int zdroj, int cisloObjektu)
        {
            DataTable extInfo;
            // The unit type depends on DokladSPodkladem: Podkladu for documents with an underlying
            // document, Mt otherwise.
            sender.GetZboziInfo(ref zbozi, zdroj, cisloObjektu, GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Podkladu : Globals.TypMerneJednotky.Mt), false, DokladWMSArgs.DokladWMS, Finfo.Funkce, Cache.Sklad, out extInfo);

            string pnKontrola = sender.ExtInfo["ext_part_number"].ToString();
            // ext_part_number N turns the check off; any other value is passed to SelectPartNumber
            // as the check mode.
            if (pnKontrola != "N")
            {
                string note = sender.ZIA.Reference + "\r\n" + sender.ExtInfo["ext_info"].ToString();
                if (!FValidPartNumber.SelectPartNumber(zbozi, pnKontrola, note))
                {
                    Message.Error("Zboží neprošlo řetězcovou kontrolou PartNumberu.");
                    return false;
                }
            }            

            return true;
        }

        /// <summary>
        /// Handles a double click or Enter on a document-items row: the boxes are cleared and the
        /// goods are loaded from the row's object number. On success the boxes are drawn and the
        /// collection tab is selected; on failure or exception the tab is reset.
        /// </summary>
        protected void _TabDoklad_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {
            int zbozi = 0;
            try
            {
                TabSber.SmazWMSBoxy();

                if (_ProcessZbozi(TabSber, ref zbozi, 0, value))
                {
                    TabSber.VykresliWMSBoxy(0);
                    VyberTabPage(TabSber);                    
                }
                else ResetFormTabPage(TabSber);

                
                
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
                ResetFormTabPage(TabSber);

            }
        }

        /// <summary>
        /// Double click or Enter on the scanned grid does nothing.
        /// </summary>
        private void _TabNasnimane_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
        {

        }

        /// <summary>
        /// Name of the retrieve that returns open items to pair against; F22107 returns its own
        /// name.
        /// </summary>
        protected virtual string GetPairingCode()
        {
            return "mt_parovani_objednavek";
        }
        
        /// <summary>
        /// Hook called after form load and after each successful OK; empty here.
        /// </summary>
        protected virtual void NactiDalsiPolozku()
        {
             
        }

        /// <summary>
        /// Each failure is raised as an exception that reaches Globals.CatchEx, and focus always
        /// returns to the first invalid box.
        /// </summary>
        private void _BtnOK_Click(object sender, EventArgs e)
        {
            string errMsg = "";
            try
            {
                if (!TabSber.ZkontrolujHodnotyWMS(out errMsg))
                {
                    throw new FFunctionException(errMsg);
                }

                Retrieve retrieve = new Retrieve(GetPairingCode());
                retrieve.AddParameter("zdroj", TabSber.ZIA.CisloSubjektu);
                retrieve.AddParameter("organizace", DokladWMSArgs.Organizace.Value);
                retrieve.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                // Goods without a batch box are paired with sarze 0.
                int sarze = 0;
                if (TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.sarze))
                    sarze = TabSber.WMSRichBoxy[WMSTextBoxesEnum.sarze].SubjectValue;
                retrieve.AddParameter("sarze", sarze);

                DataTable dt = retrieve.RetrieveDT();

                // Without at least one open row there is nothing to pair, which also keeps the
                // access to dt.Rows[0] below in range.
                if (dt.Rows.Count == 0)
                    throw new FFunctionException("Nepodařilo se dohledat nesplněnou položku.");

                // Quantity in base units: 3 entered with PrepocetMj 12 gives 36. The second
                // argument, 0, is passed as the fallback for text that does not convert.
                Decimal pocetTrans = Others.ConvertToDecimal(TabSber.WMSRichBoxy[WMSTextBoxesEnum.pocet_jednotka].TextValue, 0) * TabSber.ZIA.PrepocetMj;

                // dt is passed by reference; the loop below reads the navrh column of each row
                // after this step.
                FRucniParovani.VychoziParovani(ref dt, pocetTrans);

                // The dialog is skipped only for a single row whose zbyva equals pocetTrans, such
                // as one row with zbyva 36 for 36 units, and only when vzdy_rucne_parovat is not
                // A.
                if (dt.Rows.Count > 1 || pocetTrans != Others.ConvertToDecimal(dt.Rows[0]["zbyva"]) || Params.GetStringValue("vzdy_rucne_parovat", "N") == "A")
                    RucniParovani(ref dt);


                // One row per paired underlying item, passed to NewEntryCreate.
                DataTable underlyingItems = new DataTable("underlyingItems");
                underlyingItems.Columns.Add("podklad_polozka", typeof(int));
                underlyingItems.Columns.Add("pocet", typeof(decimal));
                underlyingItems.Columns.Add("pocet_navic", typeof(decimal));

                foreach (DataRow row in dt.Rows)
                {
                    decimal navrh = Others.ConvertToDecimal(row["navrh"], 0);
                    // Rows with navrh 0 or less get no quantity and are left out.
                    if (navrh > 0)
                    {
                        // Quantity above zbyva: navrh 40 against zbyva 36 gives 4, and a negative
                        // result is stored as 0.
                        decimal pocet_navic = navrh - Others.ConvertToDecimal(row["zbyva"], 0);
                        DataRow underRow = underlyingItems.NewRow();
                        underRow["podklad_polozka"] = row["cislo_objektu"];
                        underRow["pocet"] = row["navrh"];
                        underRow["pocet_navic"] = pocet_navic > 0 ? pocet_navic : 0;
                        underlyingItems.Rows.Add(underRow);
                    }
                }
                               
                // The first id in the result is used for automatic label printing.
                ArrayList prijemky = NewEntryCreate(TabSber, false, KontrolaStavuVC.BezKontroly, underlyingItems);

                if (prijemky.Count > 0 && TabSber.ExtInfo["ext_auto_print"].ToString() == "A")
                {
                    using (FTiskStitkuMT ftiskStitkuMT = new FTiskStitkuMT(false, true, Convert.ToInt32(prijemky[0]), Params))
                    {
                        ftiskStitkuMT.Tisk();
                    }
                }
                NactiDalsiPolozku();

            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
            finally
            {
                TabSber.FocusToFirstNonValid();
            }
        }

        /// <summary>
        /// Opens the manual pairing dialog on dt, labelling whichever known columns are present.
        /// </summary>
        protected virtual void RucniParovani(ref DataTable dt)
        {
            // The dialog gets the quantity in base units, the same value used for the
            // automatic pairing.
            decimal pocetTrans = Convert.ToDecimal(TabSber.WMSRichBoxy[WMSTextBoxesEnum.pocet_jednotka].TextValue) * TabSber.ZIA.PrepocetMj;
            DataColumnCollection cols = dt.Columns;
            if (cols.Contains("reference_subjektu"))
            {
                dt.Columns["reference_subjektu"].Caption = Message.GetMessage("Objednávka");
            }
            if (cols.Contains("zbyva_obj"))
            {
                dt.Columns["zbyva_obj"].Caption = Message.GetMessage("Zbývá obj.");
            }
            if (cols.Contains("zbyva"))
            {
                dt.Columns["zbyva"].Caption = Message.GetMessage("Zbývá");
            }
            if (cols.Contains("navrh"))
            {
                dt.Columns["navrh"].Caption = Message.GetMessage("Návrh");
            }

            using (FRucniParovani ffunction = new FRucniParovani(dt, pocetTrans))
            {
                // If the dialog returns false, FSilentException is thrown, and _BtnOK_Click stops
                // before any entry is created.
                if (!ffunction.ProvedRucniParovani(ref dt))
                    throw new FSilentException();
            }
        }

        /// <summary>
        /// Prints labels for the current row of the scanned grid, and only when a row is selected.
        /// </summary>
        protected override void PrintEntry(object sender, EventArgs e)
        {
            if (_TabNasnimane.SelectedValues.Count > 0)
            {
                using (FTiskStitkuMT frm = new FTiskStitkuMT(false, true, _TabNasnimane.CurrentValue, Params))
                {
                    frm.Tisk();                    
                }
            }                                
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        /// <summary>
        /// Optionally picks a supplier as the document's organization, then incoming mail, and
        /// finally saves the document and returns the result of InsertUpdateDokladWMS.
        /// </summary>
        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            int dodavatelSablona = Params.GetInt32Value("dodavatel_sablona_poradac", 0);
            // The supplier dialog is offered only when dodavatel_sablona_poradac is positive; a
            // choice of 0 or less leaves Organizace unchanged.
            if (dodavatelSablona > 0)
            {
                FSelect.Config selConfig = new FSelect.Config("dodavatel");
                selConfig.Nadpis = Message.GetMessage("Výběr dodavatele");
                selConfig.Reference = "";
                selConfig.AllowBarCodeRead = true;
                selConfig.Buttons = FSelect.ButtonsEnum.OkStorno;

                using (FSelect select = new FSelect(selConfig))
                {
                    int dodavatel = select.GetIntValue;
                    if (dodavatel > 0)
                        dokladArgs.Organizace = dodavatel;
                }
            }

            // vyber dosle posty
            VyberDoslePosty(dokladArgs);

            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        /// <summary>
        /// Lets the user choose incoming-mail records, whose ids are added as DoslePosty relations
        /// on dokladArgs. The organization is reset first, so each call starts a new selection.
        /// </summary>
        protected void VyberDoslePosty(Globals.DokladWMSArgs dokladArgs)
        {
            _OrganizaceDoslaPosta = 0;
            int dosla_posta_sablona = Params.GetInt32Value("dosla_posta_sablona_poradac", 0);
            if (dosla_posta_sablona > 0)
            {
                FMultiSelect.FCreateConfig selConfig = new FMultiSelect.FCreateConfig(this.Finfo, "dosla_posta");
                selConfig.Nadpis = Message.GetMessage("Výběr došlé pošty");                    
                using (FMultiSelect select = new FMultiSelect(selConfig))
                {
                    select.OnItemSelectBefore += new FMultiSelect.OnItemSelectedHandler(_SelectMulti_OnItemSelectBefore);
                    select.OnItemSelectAfter += new FMultiSelect.OnItemSelectedHandler(_SelectMulti_OnItemSelectAfter);
                    List<SqlInt32> relations = new List<SqlInt32>();
                    System.Collections.ArrayList docs = select.GetDocuments();
                    foreach (object obj in docs)
                        relations.Add((SqlInt32)System.Convert.ToInt32(obj));
                    dokladArgs.DoslePosty.AddRelations(relations);
                } 
            }
        }

        /// <summary>
        /// When a removal leaves SourceItems empty, the organization is cleared so the next pick
        /// can set a new one.
        /// </summary>
        private void _SelectMulti_OnItemSelectAfter(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
        {

            if (e.MoveDirection == FMultiSelect.MoveDirection.Remove && e.SourceItems.Count == 0)
            {
                _OrganizaceDoslaPosta = 0;
            }
        }

        /// <summary>
        /// Allows one record per move. On each add it looks up the record's organization with
        /// dosla_posta_cislo_organizace, and rowOrg stays 0 when no row comes back.
        /// </summary>
        void _SelectMulti_OnItemSelectBefore(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
        {
            if (e.Count > 1)
            {
                e.MoveItem = false;
                Message.Error(Message.GetMessage("Nelze vybírat více záznamů najednou."));
            }
            else if (e.MoveDirection == FMultiSelect.MoveDirection.Add)
            {
                int rowOrg = 0;
                Retrieve ret = new Retrieve("dosla_posta_cislo_organizace");
                ret.AddParameter("cislo_subjektu", e.RowToMove[0]);
                DataTable dt = ret.RetrieveDT();
                if(dt.Rows.Count > 0)
                {
                    rowOrg = Convert.ToInt32(dt.Rows[0]["cislo_organizace"]);
                }

                // pokud je prvni , polozky toto cislo organizace
                if (_OrganizaceDoslaPosta == 0)
                {
                    _OrganizaceDoslaPosta = rowOrg;
                }
                else
                {
                    // pokud je vybrano v jinem organizaci vyhodi error
                    if (_OrganizaceDoslaPosta != rowOrg)
                    {
                        Message.Error(Message.GetMessage("Vybrané záznamy musí mít shodnou organizaci."));
                        e.MoveItem = false;
                    }
                }
             }
        }

        /// <summary>
        /// For MtKontrolaVykresu it passes the goods subject, the goods text and the organization;
        /// every other function uses the base parameters.
        /// </summary>
        protected override void SetShortCutParams(FFunction.FunctionInfo fi, ref Hashtable par)
        {
            WMSFunkce funkce = fi.StdFunkce;
            if (funkce == WMSFunkce.MtKontrolaVykresu)
            {
                par.Add("KEY_OS_ZBOZI", FFunction.GetSubjectValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
                par.Add("KEY_OS_ZBOZI_REFER", FFunction.GetTextValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
                par.Add(HT_KEY_ORGANIZACE, DokladWMSArgs.Organizace.Value);
            }
            else
                base.SetShortCutParams(fi, ref par);
        }
    }
}
