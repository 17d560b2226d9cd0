/*
 * Runs the receiving-goods collection screen on top of FSber, hooking extra handlers to the
 * collection tab, the difference grid and the OK button. Field visibility and edit modes are
 * decided per field from function parameters, the loaded item's info (ZIA) and the WMS document's
 * args. Entered quantities can be checked against the remaining quantity fetched from the server.
 * When the source-document class is 1188 and nothing is loaded, the single remaining difference
 * row is loaded automatically when the collection tab is shown or built. Creating a WMS document
 * picks source documents, copies cost unit and job data, then inserts it.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using Base;
using Base.Trace;

using BarCodeScanner;

using XmlCommunicator;


namespace WMS {

	/// <summary>
	/// Funkce pro příjem zboží dle objednávky a dle nabídky.
	/// </summary>
	internal class F22001 : FSber{


    #region Constructor

    public F22001(FunctionInfo fi, Hashtable ht): base(fi, ht){
    }

    /// <summary>
    /// Calls base.AddControls first, then subscribes the pre-validation, OK-button auto-confirm and
    /// difference-grid pick handlers on TabSber, BtnOK and TabRozdil.
    /// </summary>
    protected override void AddControls() {
      base.AddControls();

      TabSber.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(this.ValidatingRichBoxBefore);
      ((Control)this.BtnOK).GotFocus += new System.EventHandler(this._BtnOK_GotFocus);
      TabRozdil.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(this._TabRozdil_DoubleClickEnterKeyDownEvent);
    }

    #endregion

    #region Event methods

    /// <summary>
    /// Selecting the collection tab first tries to auto-load the next item; the base handling runs
    /// only when nothing was loaded, so a successful auto-load replaces the base tab-change
    /// behaviour for that switch.
    /// </summary>
    protected override void TabControl_SelectedIndexChanged(object sender, System.EventArgs e) {

      int newIndex = TabControl.SelectedIndex;
      if (TabControl.TabPages[newIndex] == TabSber) {
        if (!this._NactiDalsiPolozku()) {
          base.TabControl_SelectedIndexChanged(sender, e);
        }
      } else {
        base.TabControl_SelectedIndexChanged(sender, e);
      }
    }

    /// <summary>
    /// Runs before a collection-page rich box validates its text: e.Proceed = false skips the box's
    /// own validation, e.Success = false rejects the entered value.
    /// </summary>
    protected void ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e) {
      switch (e.Key) {
        case WMSTextBoxesEnum.sarze:
          // With generated batch numbers (default "N" here), batch validation is skipped entirely.
          if (Params.GetStringValue("generovat_vc", "N") == "A") {
            e.Proceed = false;
          }
          break;
        case WMSTextBoxesEnum.pocet_jednotka:
          // The quantity check applies only when quantity control is on and the item tracks serial
          // numbers in some mode (SledovatVyrobniCislo other than "N").
          if (KontrolovatMnozstvi && sender.ZIA.SledovatVyrobniCislo != "N") {
            // Converts the entered count into base units with the item's conversion factor, e.g. 3
            // entered with PrepocetMj 12 gives 36.
            decimal MJ = Base.Others.ConvertToDecimal(sender.WMSRichBoxy[e.Key].TextValue) * sender.ZIA.PrepocetMj; ;
            // Quantities of one base unit or less are not checked against the server.
            if (MJ > 1) {
              try {
                // Asks the server for the quantity still left to collect for this WMS document,
                // source document, WMS item and goods subject; the first cell of the first row is
                // taken as that amount.
                Retrieve zdrojMnozstvi = new Retrieve("get_mnozstvi_zbozi");
                zdrojMnozstvi.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                zdrojMnozstvi.AddParameter(PAR_PODKLAD, DokladWMSArgs.Podklad);
                zdrojMnozstvi.AddParameter("wms_polozka", sender.PolozkaWMS);
                zdrojMnozstvi.AddParameter("zdroj", sender.ZIA.CisloSubjektu);

                DataTable dt;

                // If the retrieve reports failure, no comparison is made and the value is
                // accepted.
                if (zdrojMnozstvi.RetrieveDT(out dt)) {
                  decimal Mnostzi = Convert.ToDecimal(dt.Rows[0][0]);
                  // Example: 36 against a remaining 30 shows the error and rejects; 30 against 30
                  // passes.
                  if (MJ > Mnostzi) {
                    Base.Message.Error("Zadané množství je vyšší než jaké zbývá k načtení.");
                    e.Success = false;
                  }
                }
              } catch (Exception ex) {
                // Any exception during the retrieve or conversion is reported and the value is
                // rejected.
                Globals.CatchEx(ex);
                e.Success = false;
              }
            }
          }
          break;
      }
    }
    #endregion

    #region Override methods

    /// <summary>
    /// Offers a checkbox on the batch, both location fields and the goods field; for other keys
    /// e.ShowCheckBox keeps its incoming value.
    /// </summary>
    protected override void ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e) {
      switch (e.Key) {
        case WMSTextBoxesEnum.sarze:
        case WMSTextBoxesEnum.umisteni1:
        case WMSTextBoxesEnum.umisteni2:
        case WMSTextBoxesEnum.zbozi:
          e.ShowCheckBox = true;
          break;
      }
    }

    protected override void ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e) {
      // LoadDefaults seeds the edit mode first; the cases below only adjust ShowBox and EditMode,
      // and keys with a bare break keep what LoadDefaults set.
      this.LoadDefaults(sender, e.Key, ref e.EditMode);

      switch (e.Key) {
        case WMSTextBoxesEnum.cena_jedn:
          break;
        case WMSTextBoxesEnum.datum_vyroby:
          // The production-date field appears only with generated batch numbers and an item that
          // tracks batches together with their production date.
          if (Params.GetStringValue("generovat_vc", "N") == "A" &&
              TabSber.ZIA.SledovatVyrobniSarzi == "A" && TabSber.ZIA.SarzeSledovatDatumVyroby == "A") {
            e.ShowBox = true;
          }
          break;
        case WMSTextBoxesEnum.exspirace:
          if (Params.GetStringValue("generovat_vc", "N") == "A" &&
              TabSber.ZIA.SledovatVyrobniSarzi == "A" && TabSber.ZIA.SarzeSledovatExpiraci == "A") {
            e.ShowBox = true;
          }
          break;
        case WMSTextBoxesEnum.jakost:
          break;
        case WMSTextBoxesEnum.merna_jednotka:
          if (sender.ZIA.MJSpecial > 0) {
            e.EditMode.Protekovany = true;
          }
          break;
        case WMSTextBoxesEnum.note:
          break;
        case WMSTextBoxesEnum.obchodni_pripad:
          // Precedence: a job already on the WMS document wins and is shown read-only with its
          // reference; otherwise the field shows when jobs are recorded with "P" or the item
          // requires one; otherwise an item job is shown read-only.
          if (!DokladWMSArgs.Zakazka.IsNull && DokladWMSArgs.Zakazka.Value > 0) {
            e.ShowBox = true;
            e.EditMode.ReadOnly = true;
            e.EditMode.DefaulSubject = DokladWMSArgs.Zakazka.Value;
            e.EditMode.DefaultText = DokladWMSArgs.ZakazkaRefer;
          } else if (EvidovatZakazku == "P") {
            e.ShowBox = true;
          } else if (TabSber.ZIA.PovinnaZakazka == "A") {
            e.ShowBox = true;
          } else if (TabSber.ZIA.Zakazka > 0) {
            e.ShowBox = true;
            e.EditMode.ReadOnly = true;
          }
          break;

        case WMSTextBoxesEnum.operace_vp:
          break;
        case WMSTextBoxesEnum.nakladovy_okruh:
          // Same precedence as the job field: the document's cost unit is locked in, otherwise the
          // field is shown only when EvidovatNakladovyOkruh is "P".
          if (!DokladWMSArgs.NakladovyOkruh.IsNull && DokladWMSArgs.NakladovyOkruh.Value > 0) {
            e.ShowBox = true;
            e.EditMode.ReadOnly = true;
            e.EditMode.DefaulSubject = DokladWMSArgs.NakladovyOkruh.Value;
            e.EditMode.DefaultText = DokladWMSArgs.NakladovyOkruhRefer;
          } else if (EvidovatNakladovyOkruh == "P") {
            e.ShowBox = true;
          }
          break;
        case WMSTextBoxesEnum.pocet_jednotka:
          break;
        case WMSTextBoxesEnum.podklad:
          break;
        case WMSTextBoxesEnum.sarze:
          // Each later check overrides the earlier ones, so a mandatory batch always shows; e.g.
          // evidovat_vc "A", generovat_vc "A", SarzeDodavatel "A" first shows, then hides, and
          // PovinneVyrobniSarze "A" shows it again.
          if (Params.GetStringValue("evidovat_vc", "N") == "A" &&
              TabSber.ZIA.SledovatVyrobniSarzi != "V") {
            e.ShowBox = true;
          }
          if (Params.GetStringValue("generovat_vc", "N") == "A" && TabSber.ZIA.SarzeDodavatel != "N") {
            e.ShowBox = false;
          }
          if (TabSber.ZIA.PovinneVyrobniSarze == "A") {
            e.ShowBox = true;
          }
          // Lets Enter be pressed on an empty batch box without triggering validation.
          e.EditMode.ValidateEmptyTextOnEnter = false;
          break;
        case WMSTextBoxesEnum.umisteni1:
          // Shown when goods are not scanned first, but "pouze_kontrola" hides it regardless.
          // Otherwise a location on the document is locked in, or, with an item default location,
          // it needs confirmation under position control or is set Protekovany when the item has
          // Umisteni1.
          if (Params.GetStringValue("zbozi_jako_prvni", "A") != "A") {
            e.ShowBox = true;
          }
          if (Params.GetStringValue("pouze_kontrola", "N") == "A") {
            e.ShowBox = false;
          } else if (!DokladWMSArgs.Umisteni1.IsNull && 0 < DokladWMSArgs.Umisteni1.Value) {
            e.EditMode.ReadOnly = true;
            e.EditMode.DefaultText = DokladWMSArgs.Umisteni1Refer;
            e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni1.Value;
          } else if (sender.ZIA.UmisteniDef > 0) {
            if (KontrolaPozice) {
              e.EditMode.Potvrzovany = true;
            } else {
              e.EditMode.Protekovany = sender.ZIA.Umisteni1 > 0;
            }
          }

          break;
        case WMSTextBoxesEnum.umisteni2:
          break;
        case WMSTextBoxesEnum.utvar:
          if (!DokladWMSArgs.Utvar.IsNull && DokladWMSArgs.Utvar.Value > 0) {
            e.ShowBox = true;
            e.EditMode.ReadOnly = true;
            e.EditMode.DefaulSubject = DokladWMSArgs.Utvar.Value;
            e.EditMode.DefaultText = DokladWMSArgs.UtvarRefer;
          } else if (EvidovatUtvar == "P") {
            e.ShowBox = true;
          }
          break;
        case WMSTextBoxesEnum.varianta:
          break;
        case WMSTextBoxesEnum.vyrobni_cislo:
          // Same override order as the batch field, plus a final rule: control-only mode with
          // serial-number control enabled hides the field even when it is mandatory.
          if (Params.GetStringValue("evidovat_vc", "N") == "A" && TabSber.ZIA.SledovatVyrobniCislo != "V") {
            e.ShowBox = true;
          }
          if (Params.GetStringValue("generovat_vc", "N") == "A" && TabSber.ZIA.VyrobniCisloDodavatel != "N") {
            e.ShowBox = false;
          }
          if (TabSber.ZIA.PovinneVyrobniCislo == "A") {
            e.ShowBox = true;
          }
          if (Params.GetStringValue("pouze_kontrola", "N") == "A" && Params.GetStringValue("kontrola_vc", "N") != "N") {
            e.ShowBox = false;
          }
          e.EditMode.ValidateEmptyTextOnEnter = false;
          break;
        case WMSTextBoxesEnum.vyrobni_prikaz:
          break;
        case WMSTextBoxesEnum.zbozi:
          // A goods source on the WMS document is prefilled and locked, so only that goods subject
          // can be collected.
          if (!DokladWMSArgs.Zdroj.IsNull && DokladWMSArgs.Zdroj > 0) {
            e.EditMode.ReadOnly = true;
            e.EditMode.DefaultText = DokladWMSArgs.ZdrojRefer;
            e.EditMode.DefaulSubject = DokladWMSArgs.Zdroj.Value;
          }
          break;
      }
    }

    #endregion


    #region Event methods

    /// <summary>
    /// The grid value is a WMS item number; a positive value is loaded into the collection tab with
    /// the sales or stock unit depending on whether the document has a source document, and the tab
    /// switches only if loading succeeded.
    /// </summary>
    private void _TabRozdil_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value) {
      if (value > 0) {
        if (TabSber.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS,
                                            this.GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Prodejni : Globals.TypMerneJednotky.Skladova),
                                            Finfo.Funkce)) {
          this.VyberTabPage(TabSber);
        }
      }
    }

    /// <summary>
    /// Auto-confirm creates the entry when OK gets focus; the flag is cleared during creation so
    /// focus returning to OK cannot start a second entry, and finally restores it even if creation
    /// throws.
    /// </summary>
    private void _BtnOK_GotFocus(object sender, System.EventArgs e) {
      if (Params.GetStringValue("auto_confirm", "N") == "A" && AutoConfirmEnabled) {
        try {
          AutoConfirmEnabled = false;

          Globals.Beep();
          this.NewEntryCreate(TabSber, false, FFunction.KontrolaStavuVC.BezKontroly);
        } finally {
          AutoConfirmEnabled = true;
        }
      }
    }



    #endregion


    protected override int PodkladClassNumber {
      // Falls back to 210 when the parameter is not set.
      get { return Params.GetInt32Value(FFunction.PAR_PODKLAD, 210); }
    }

    protected override string GetTypPolozky() {
      return "I";
    }

    protected override Globals.TypMerneJednotky GetTypMerneJednotky() {
      // The unit type depends on whether the document has a source document, the same rule used
      // when loading items from the grid.
      return this.GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Prodejni : Globals.TypMerneJednotky.Skladova);
    }

    protected override void CreatePageControls(FormTabPage tabPage) {
      // When an item was auto-loaded, base page construction is skipped; otherwise the base
      // controls are built and a goods source on the document is processed as if its code had been
      // scanned.
      bool hotovo = this._NactiDalsiPolozku();
      if (!hotovo) {
        base.CreatePageControls(tabPage);
        if (!DokladWMSArgs.Zdroj.IsNull && DokladWMSArgs.Zdroj > 0) {
          FormTabPage.ProcessBarCodeZboziEventArgs eventArgs = new FormTabPage.ProcessBarCodeZboziEventArgs(true, DokladWMSArgs.Zdroj.Value, DokladWMSArgs.Zdroj.Value);
          ProcessBarCodeZbozi(tabPage, ref eventArgs);
        }
      }
    }

    protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par) {
      switch (fi.StdFunkce) {
        // Passes the current location and goods (subject and text) under the KEY_OS_* keys that
        // F22034 reads to preselect its location and goods.
        case WMSFunkce.NastaveniImplicitnihoUmisteni:
          par.Add("KEY_OS_MISTO1", GetSubjectValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni1]));
          par.Add("KEY_OS_MISTO1_REFER", GetTextValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.umisteni1]));
          par.Add("KEY_OS_ZBOZI", GetSubjectValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
          par.Add("KEY_OS_ZBOZI_REFER", GetTextValueFromRichBox(TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi]));
          break;
        default:
          base.SetShortCutParams(fi, ref par);
          break;
      }
    }


    protected override bool RealizeCheck() {
      // Finishing is blocked only when a difference exists and the user does not choose the first
      // answer (Yes, index 0).
      if (!JeVseVydano()) {
        if (QuestionForm.Show(Base.Message.AnoNe, 0,
                          Base.Message.GetMessage("Nalezen rozdíl mezi načtenými položkami a položkami dokladu!") +
                          " " +
                          Base.Message.GetMessage("Opravdu ukončit {0}?",Finfo.Nazev)) != 0) {
          return false;
        }
      }
      return true;
    }


    protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs) {
      // With class 0 and all warehouses allowed, the warehouse is changed before sources are
      // picked; the return value is whatever InsertUpdateDokladWMS gives for the filled args.
      if (PodkladClassNumber == 0) {
        if (BratVsechnySklady) {
          ZmenaSkladu(dokladArgs);
        }
      }
      this.VyberPodkladu(dokladArgs);
      this.UtvarZakazka2DokladWMS(dokladArgs);

      return Globals.InsertUpdateDokladWMS(dokladArgs);
    }

    protected virtual void VyberPodkladu(Globals.DokladWMSArgs dokladArgs) {
      // Classes 211, 213, 802 and 1188 pick several source documents, 479 and 210 pick one and may
      // switch warehouse to match it; any other class, including 0, picks none.
      switch (this.PodkladClassNumber) {
        case 211:
        case 213:
        case 802:
        case 1188:
          this.VyberPodklady2DokladWMS(ref dokladArgs);
          break;
        case 479:
        case 210:
          this.VyberPodklad2DokladWMS(ref dokladArgs);
          if (BratVsechnySklady) {
            ZmenaSkladuPodlePodkladu(dokladArgs.Podklad.Value);
          }
          break;
      }
    }

    private bool _NactiDalsiPolozku() {

      bool hotovo = false;

      // Only for class 1188 with no object and no WMS item loaded: refreshes the difference grid
      // and, if exactly one row remains, loads it; returns true only when an item was actually
      // loaded.
      if (this.PodkladClassNumber == 1188 && TabSber.CisloObjektu == 0 && TabSber.PolozkaWMS == 0) {
        RefreshTabPage(TabRozdil);
        if (TabRozdil.PocetRadku == 1) {
          TabRozdil.FocusToFirst();
          int value = TabRozdil.CurrentValue;
          if (value > 0) {
            TabSber.NactiPolozkuWMSkUlozeni(value, DokladWMSArgs.DokladWMS,
                                            this.GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Prodejni : Globals.TypMerneJednotky.Skladova),
                                            Finfo.Funkce);
            hotovo = true;
          }
        }
      }

      return hotovo;
    }
  }
}
