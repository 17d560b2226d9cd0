/*
 * Creates a WMS document from one or more chosen issue documents, then runs a collection screen
 * where plan items are loaded one at a time, scanned, checked and confirmed. CreateNewWmsDocument
 * opens a single or multi selection dialog. While the user picks, the organization of the first
 * chosen document is kept in _Organizace, and the ad hoc filter handler uses it to narrow the list
 * to that organization. AddControls builds a collection form tab and two grid tabs. The form tab
 * gets its items through _NactiDalsiPolozku, which runs server functions and fills the form; the
 * OK, Nenalezeno and Uvolnit buttons and tab switching feed back into it. On closing,
 * ShowStornoOnClosing and RealizeCheck query the server for how much of the plan has been done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using BarCodeScanner;
using XmlCommunicator;
using Base;
using Message = Base.Message;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;

namespace WMS
{
  class F22109 : FFunction
  {
    /// <summary>
    /// Collection form tab. It is created in AddControls and is used by the barcode, button and
    /// plan handlers, so those handlers expect AddControls to have run first.
    /// </summary>
    protected FormTabPage _TabSber;
    /// <summary>
    /// Grid tab listing the plan; double-clicking a row or pressing Enter on it loads that plan
    /// item into _TabSber.
    /// </summary>
    protected GridTabPage _TabPlan;

    // Used for temporary filter
    protected int _Organizace = 0;

    public F22109(FFunction.FunctionInfo fi, Hashtable param)
      : base(fi, param)
    {

    }

    #region FFunction implementation

    /// <summary>
    /// Builds the list of source documents from a selection dialog, attaches them to the new WMS
    /// document, copies the organization when one was found, and returns whatever
    /// Globals.InsertUpdateDokladWMS returns. If nothing is chosen, the list stays empty and the
    /// document is still created.
    /// </summary>
    protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
    {
      List<SqlInt32> selectedItems = new List<SqlInt32>();

      // Otevreni tabulky vydejek, ve ktere bude moznost nastavit vice vyberu z tabulky
      FMultiSelect.FCreateConfig fConfig = new FMultiSelect.FCreateConfig(base.Finfo, "vydejky");
      fConfig.Nadpis = Message.GetMessage("Výběr výdejky");

      // Parameter value "A" switches to a single-pick dialog with OK/Cancel buttons. Any other
      // value, including the default "N", uses the multi-select dialog.
      if (Params.GetStringValue("pouze_jeden_doklad", "N") == "A")
      {
        // The multi-select configuration can be assigned to an FSelect.Config here, so both
        // dialogs are built from the same "vydejky" settings and title.
        FSelect.Config config = fConfig;
        config.Buttons = FSelect.ButtonsEnum.OkStorno;
        
        using (FSelect selectVydejka = new FSelect(config))
        {
          // Nastaveni ad hoc filtru
          selectVydejka.OnAdHocFilter +=
            new WMS.FSelect.AdHocFilterHandler(selectMulti_OnAdHocFilter);

          // Only a positive value counts as a chosen document. Zero or a negative value leaves
          // selectedItems empty and _Organizace unchanged.
          int vydejka = selectVydejka.GetIntValue;
          if (vydejka > 0)
          {
            selectedItems.Add(vydejka);

            // Looks up the organization of the chosen document so that it can be copied to
            // dokladArgs below.
            Retrieve RecordOrg = new Retrieve("sk_doklad_organizace");
            RecordOrg.AddParameter("cislo_subjektu", (int)vydejka);
            DataTable dtOrg = RecordOrg.RetrieveDT();

            if (dtOrg.Rows.Count > 0)
            {
              // If the value cannot be converted, the default 0 means no organization is applied
              // at the end of the method.
              _Organizace = Others.ConvertToInt(dtOrg.Rows[0]["organizace"], 0);
            }
          }
        }
      }
      else
      {
        // In multi-select mode, the three handlers below work together. The before-handler allows
        // only one row per move, the after-handler sets or clears _Organizace, and the ad hoc
        // filter handler turns _Organizace into a list filter.
        using (FMultiSelect selectMulti = new FMultiSelect(fConfig))
        {
          // Nastaveni ad hoc filtru
          selectMulti.OnAdHocFilter +=
           new WMS.FSelect.AdHocFilterHandler(selectMulti_OnAdHocFilter);

          selectMulti.OnItemSelectAfter +=
            new FMultiSelect.OnItemSelectedHandler(selectMulti_OnItemSelectAfter);

          selectMulti.OnItemSelectBefore +=
            new FMultiSelect.OnItemSelectedHandler(selectMulti_OnItemSelectBefore);

          // GetDocuments returns the chosen ids as an untyped list; each entry is converted to int
          // and added as an SqlInt32.
          ArrayList tmpSelectedItems = selectMulti.GetDocuments();

          // Prekopirovani ArrayList do hodnot pouzivanych v DokladWMSArgs
          foreach (object obj in tmpSelectedItems)
            selectedItems.Add(Convert.ToInt32(obj));

        }

      }

      // Prirazeni hodnot s rodicovskeho primo nadrazeneho objektu
      dokladArgs.PodkladoveDoklady.AddRelations(selectedItems);
      // Only a positive organization overrides dokladArgs.Organizace. A value of 0 (none found) or
      // -1 (lookup value not convertible) leaves the argument as it came in.
      if (_Organizace > 0)
        dokladArgs.Organizace = _Organizace;

      return Globals.InsertUpdateDokladWMS(dokladArgs);
    }

    /// <summary>
    /// Cancels any move of more than one row at once and shows an error. As a result, each addition
    /// reaches selectMulti_OnItemSelectAfter as a single row.
    /// </summary>
    private void selectMulti_OnItemSelectBefore(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
    {
      if (e.Count > 1)
      {
        e.MoveItem = false;
        Message.Error(Message.GetMessage("Nelze vybírat více záznamů najednou."));
      }
    }

    /// <summary>
    /// Keeps _Organizace in line with the selection. When a removal leaves SourceItems empty, the
    /// organization is cleared. When an addition leaves SourceItems with exactly one entry, the
    /// organization is read from the moved row. Example: adding a first row (count 1) triggers the
    /// lookup; adding a second row (count 2) keeps the organization found for the first.
    /// </summary>
    private void selectMulti_OnItemSelectAfter(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
    {
      if (e.MoveDirection == FMultiSelect.MoveDirection.Remove
        && e.SourceItems.Count == 0)
      {
        _Organizace = 0;
      }

      if (e.MoveDirection == FMultiSelect.MoveDirection.Add)
      {
        if (e.SourceItems.Count == 1)
        {
          Retrieve RecordOrg = new Retrieve("sk_doklad_organizace");
          RecordOrg.AddParameter("cislo_subjektu", e.RowToMove[0]);
          DataTable dtOrg = RecordOrg.RetrieveDT();

          if (dtOrg.Rows.Count > 0)
          {
            // The default here is -1, not 0. A row whose organization cannot be converted
            // therefore leaves _Organizace nonzero, and the filter handler then sets no filter
            // instead of filtering by organization.
            this._Organizace = Base.Others.ConvertToInt(dtOrg.Rows[0]["organizace"], -1);
          }
        }
      }
    }
    #endregion

    // Přidat dodatečný filtr podle zadaného doklad
    private void selectMulti_OnAdHocFilter(FSelect slctSender)
    {
      // Pokud je nastavena organizace, nastavit jeji filtr 
      if (this._Organizace != 0)
      {
        // The filter is built on the folder id taken from the parameter vydejky_sablona_poradac,
        // which defaults to 0.
        XmlCommunicator.AdHocFilter newFilter = new XmlCommunicator.AdHocFilter((int)Params.GetInt32Value("vydejky_sablona_poradac", 0), 211);

        // Filtr na organizaci na prohlizecich pohybech zbozi (1467)
        if (this._Organizace != -1)
        {
          newFilter.NewRelation(1, 12, 1467, XmlCommunicator.RelationSide.Master);
          // Keeps only rows whose related subject number equals the stored organization.
          newFilter.AddFilterAttribute(1, 12, XmlCommunicator.AHRowType.Base, "cislo_subjektu", XmlCommunicator.AHOperator.OpEqual, _Organizace, null);
        }
        else
        {
          // With -1, no filter is set, so the full list is shown.
          newFilter = null;
        }

        slctSender.AdHocFilter = newFilter;
      }
      else
      {
        // Once the selection has been emptied, _Organizace is 0 and any earlier filter is removed.
        slctSender.AdHocFilter = null;
      }
    }

    /// <summary>
    /// Adds the tabs in this order: Sběr form tab, Plán grid, Nasnímané grid. Other handlers check
    /// the selected tab's exact type, so a form tab and grid tabs are treated differently.
    /// </summary>
    protected override void AddControls()
    {
      WmsButton btnnenalazeno = new WmsButton(Message.GetMessage("Nenalezeno"));
      btnnenalazeno.Click += new EventHandler(_BtnNenalezeno_Click);

      WmsButton btnuvolnimnozstvi = new WmsButton(Message.GetMessage("Uvolnit"));
      btnuvolnimnozstvi.Click += new EventHandler(_BtnUvolniMnozstvi_Click);

      WmsButton btnok = new WmsButton(Message.GetMessage("OK"));
      btnok.Click += new EventHandler(_BtnOK_Click);

      _TabSber = new FormTabPage(Message.GetMessage("Sběr"), this, "O", false);
      _TabSber.SuspendLayout();
      TabControl.Controls.Add(_TabSber);
      _TabSber.ShowTextBox += new FormTabPage.OnShowTextBox(_TabSberShowTextBox);
      _TabSber.ShowCheckBox += new FormTabPage.OnShowCheckBox(_TabSber_ShowCheckBox);
      _TabSber.ProcessBarCodeZbozi +=new FormTabPage.OnProcessBarCodeZbozi(_TabSberProcessBarCodeZbozi);
      _TabSber.ValidatingRichBoxBefore += new FormTabPage.ValidatingEvent(TabSber_ValidatingRichBoxBefore);

      // Order in which the input boxes are shown on the collection tab.
      List<WMSTextBoxesEnum> rbs = new List<WMSTextBoxesEnum>();
      rbs.Add(WMSTextBoxesEnum.string_1);
      rbs.Add(WMSTextBoxesEnum.zbozi);
      rbs.Add(WMSTextBoxesEnum.note);
      rbs.Add(WMSTextBoxesEnum.vyrobni_cislo);
      rbs.Add(WMSTextBoxesEnum.sarze);
      rbs.Add(WMSTextBoxesEnum.umisteni1);
      // NastavPoradiDimenzi can rework the list. The quantity box is then removed if present and
      // appended again, so it always ends up last.
      rbs = NastavPoradiDimenzi(rbs,this);
      if (rbs.Contains(WMSTextBoxesEnum.pocet_jednotka)) rbs.Remove(WMSTextBoxesEnum.pocet_jednotka);
      rbs.Add(WMSTextBoxesEnum.pocet_jednotka);
      _TabSber.RichBoxOrder = rbs;

      ControlPanel controlPanel = new ControlPanel();
      controlPanel.SuspendLayout();
      _TabSber.Controls.Add(controlPanel);

      controlPanel.AddControls(btnok, btnnenalazeno, btnuvolnimnozstvi);

      controlPanel.ResumeLayout(false);
      _TabSber.ResumeLayout(false);

      _TabPlan = new GridTabPage(Message.GetMessage("Plán"), 0);
      _TabPlan.SuspendLayout();
      // A double click or Enter on a plan row passes that row's value to
      // _TabPlanView_DoubleClickEnterKeyDownEvent.
      _TabPlan.DoubleClickEnterKeyDownEvent +=new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabPlanView_DoubleClickEnterKeyDownEvent);

      TabControl.Controls.Add(_TabPlan);
      _TabPlan.ResumeLayout(false);

      GridTabPage _TabNasnimane = new GridTabPage(Message.GetMessage("Nasnímané"), 1);
      _TabNasnimane.SuspendLayout();
      TabControl.Controls.Add(_TabNasnimane);
      AddEntryButtons(_TabNasnimane, false);
      _TabNasnimane.ResumeLayout(false);
    }

    /// <summary>
    /// Resolves the scanned goods with Globals.GetZboziInfo and puts the goods subject number back
    /// into e.Zbozi. It then presets every other box for which BaseDefaults gives a non-empty text.
    /// The goods box itself is skipped. If any box fails validation, that box gets back its earlier
    /// content and validity, e.Result becomes false, and the loop stops, so later boxes are left
    /// untouched.
    /// </summary>
    void _TabSberProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
    {
      Globals.GetZboziInfo(e.Zbozi, e.Zdroj, 0, Globals.TypMerneJednotky.Zakladni, out Globals.ZboziInfoArgs zinfo,
        sender.TypPolozky, Finfo.Funkce, 0, "", DokladWMSArgs.DokladWMS, Cache.Sklad, 0, out DataTable RecordJednotky);
      e.Zbozi = zinfo.CisloSubjektu;
      e.Result = true;

      foreach (WMSTextBoxesEnum key in sender.WMSRichBoxy.Keys)
      {
        EditMode mode = new EditMode();
        BaseDefaults(zinfo, key, ref mode);
        if (!string.IsNullOrEmpty(mode.EditText) ||
          (
            key == WMSTextBoxesEnum.pocet_jednotka && Others.ConvertToDecimal(mode.EditText, 0) > 0
          )
         )
        {
          if (key != WMSTextBoxesEnum.zbozi)
          {
            // Snapshot of the box's values and validity, so a failed SetTextAndValidate can be
            // undone.
            var rbv = sender.WMSRichBoxy[key].GetRichBoxValues();
            var wasValid = sender.WMSRichBoxy[key].IsValidated;
            if (!sender.WMSRichBoxy[key].SetTextAndValidate(mode.EditText))
            {
              sender.WMSRichBoxy[key].SetRichBoxValues(rbv, wasValid);
              e.Result = false;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds plan switching on top of the base barcode handling. It applies only when the collection
    /// tab is selected and the goods box has focus. If the scan resolves to goods other than the
    /// current ones, and this document has exactly one plan for them, that plan item is loaded
    /// first. Zero or several plans leave the current item in place. Every path ends in
    /// base.OnRetrievedBarCode, and any exception is passed to Globals.CatchEx.
    /// </summary>
    protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
    {
      try
      {
        if (TabControl.TabPages[TabControl.SelectedIndex] == _TabSber
        && _TabSber.FocusedKey == WMSTextBoxesEnum.zbozi)
        {
          string refer;
          string info;
          int zbozi;
          UserDataParams parametry = new UserDataParams();
          parametry.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
          parametry.AddParameter("sklad", Cache.Sklad);
          // Resolves the barcode to a goods subject, with the current WMS document and warehouse
          // passed as extra parameters.
          Globals.GetZdroj(e.BarCode, e.CodeType, this, out zbozi, out refer, out info, parametry);

          // Pokud není načteno stejné zboží, jako je v richboxu, hledat plán pro dané zboží
          if (zbozi != _TabSber.WMSRichBoxy[WMSTextBoxesEnum.zbozi].SubjectValue)
          {
            Retrieve RecordPlan = new Retrieve("mt_najdi_plan_dle_zdroje");
            RecordPlan.AddParameter("zdroj", zbozi);
            RecordPlan.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);

            DataTable dtPlan = RecordPlan.RetrieveDT();
            //kdyz mam jeden plan tak kód zbozi prevezmu jako výchozí
            if (dtPlan.Rows.Count == 1)
            {
              // The first column of the single row is the plan id. It is passed to
              // _NactiDalsiPolozku as nonsubjekt, which selects the plan-specific server function.
              int planWms = Convert.ToInt32(dtPlan.Rows[0][0]);

              // alespo0n provizorní značka do řetězce1, nebude to pak přemazáno.
              string string1 = "";
              // The string_1 text is saved before the load and written back afterwards, so
              // whatever was typed there survives the switch to the other plan item.
              if(_TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.string_1))
                string1 = _TabSber.WMSRichBoxy[WMSTextBoxesEnum.string_1].TextValue;

              _NactiDalsiPolozku(_TabSber, planWms);

              if (_TabSber.WMSRichBoxy.ContainsKey(WMSTextBoxesEnum.string_1))
                _TabSber.WMSRichBoxy[WMSTextBoxesEnum.string_1].SetTextAndValidate(string1);

              // Focus is put back on the goods box before the base handler processes the same
              // scan.
              _TabSber.FocusedKey = WMSTextBoxesEnum.zbozi;
            }

            base.OnRetrievedBarCode(sender, e);
          }
          else
          {
            base.OnRetrievedBarCode(sender, e);
          }
        }
        else
        {
          base.OnRetrievedBarCode(sender, e);
        }
      }
      catch (Exception ex)
      {
        Globals.CatchEx(ex);
      }
    }

    /// <summary>
    /// Applies LoadDefaults first, then adjusts per box. The note box turns green when
    /// ext_kk_in_green is "A" and shows ext_info. The string_1 box appears only when ext_pallet is
    /// "A". The batch and serial number boxes are forced visible unless the item's tracking flag is
    /// "N"; with "N", ShowBox keeps its incoming value. The quantity box auto-confirms when
    /// rychle_potvrzovani_mnozstvi is "A".
    /// </summary>
    private void _TabSberShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
    {
      this.LoadDefaults(sender, e.Key, ref e.EditMode);

      switch (e.Key)
      {
        case WMSTextBoxesEnum.note:
          if (sender.ExtInfo["ext_kk_in_green"].ToString() == "A")
            e.EditMode.NoteColor = Color.Green;
          e.EditMode.DefaultText = sender.ExtInfo["ext_info"].ToString();
          break;
        //vyjimka kvuli nezavisle zobrazeni sarze na sberu ktere nehlida zadne workflow v sql - kvuli nemoznosti prohodit tridu formu na string1
        case WMSTextBoxesEnum.string_1:
          if (sender.ExtInfo["ext_pallet"].ToString() == "A")
            e.ShowBox = true;
          else
            e.ShowBox = false;
          break;
        case WMSTextBoxesEnum.sarze:
          if (sender.ZIA.SledovatVyrobniSarzi != "N")
            e.ShowBox = true;
          break;
        case WMSTextBoxesEnum.vyrobni_cislo:
          if (sender.ZIA.SledovatVyrobniCislo != "N")
            e.ShowBox = true;
          break;
        case WMSTextBoxesEnum.pocet_jednotka:
          if (this.Params.GetStringValue("rychle_potvrzovani_mnozstvi", "N") == "A")
            e.EditMode.AutoConfirm = true;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Nacte z tabulky subjektu informace do ovladacich prvku ve vstupnim formulari
    /// </summary>
    /// <param name="key">zkratka ovladaciho prvku</param>
    /// <param name="mode">edit mod s danymi parametry</param>
    protected override void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key, ref EditMode mode)
    {
      // Fills the edit mode of one box from the loaded item (ZIA). For dimension boxes,
      // Potvrzovany is true only while bez_kontroly_dimenzi is "N" (the default), and most of them
      // also need the item's matching mandatory flag to be "A". Any "A" in bez_kontroly_dimenzi
      // turns confirmation off for all of these boxes.
      switch (key)
      {
        case WMSTextBoxesEnum.string_1:
          mode.EditText = tabPage.ZIA.String1;
          mode.Potvrzovany = false;
          mode.DefaultLabelValue = "Paleta";
          break;
        case WMSTextBoxesEnum.zbozi:
          mode.DefaultText = tabPage.ZIA.Reference;
          mode.DefaulSubject = tabPage.ZIA.CisloSubjektu;
          mode.Potvrzovany = true;
          break;
        case WMSTextBoxesEnum.umisteni1:
          mode.DefaultText = tabPage.ZIA.Umisteni1Refer;
          mode.DefaulSubject = tabPage.ZIA.Umisteni1;
          mode.DefaultLabelValue = Message.GetMessage("Místo");
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N";
          break;
        case WMSTextBoxesEnum.sarze:
          mode.DefaultText = tabPage.ZIA.SarzeRefer;
          mode.DefaulSubject = tabPage.ZIA.Sarze;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N";
          break;
        case WMSTextBoxesEnum.pocet_jednotka:
          // Planned quantity in the item's unit. Example: PocetPlan 24 and PrepocetMj 6 give 4,
          // which is shown through DecimalOn2Digits. A PrepocetMj of 0 makes the decimal division
          // throw DivideByZeroException.
          decimal mjR = tabPage.ZIA.PocetPlan / tabPage.ZIA.PrepocetMj;
          mode.DefaultText = DecimalOn2Digits(mjR);
          mode.DefaulSubject = 0;
          mode.Potvrzovany = false;
          break;
        case WMSTextBoxesEnum.vyrobni_cislo:
          mode.DefaultText = tabPage.ZIA.VyrobniCisloRefer;
          mode.DefaulSubject = tabPage.ZIA.VyrobniCislo;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N"
            && tabPage.ZIA.PovinneVyrobniCislo == "A";
          break;
        case WMSTextBoxesEnum.cena_jedn:
          mode.DefaultText = DecimalOn2Digits(tabPage.ZIA.CenaJednotka);
          mode.DefaulSubject = 0;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" 
            && tabPage.ZIA.PovinnaCenaZaJednotku == "A";
          break;
        case WMSTextBoxesEnum.exspirace:
          // The text is set only for a non-null date, formatted as day.month.year without leading
          // zeros. The box needs confirmation only when a date exists.
          if (!tabPage.ZIA.Expirace.IsNull)
          {
            mode.DefaultText = tabPage.ZIA.Expirace.Value.ToString("d.M.yyyy");
            mode.DefaulSubject = 0;
          }
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" 
            && !tabPage.ZIA.Expirace.IsNull;
          break;
        case WMSTextBoxesEnum.datum_vyroby:
          if (!tabPage.ZIA.DatumVyroby.IsNull)
          {
            mode.DefaultText = tabPage.ZIA.DatumVyroby.Value.ToString("d.M.yyyy");
            mode.DefaulSubject = 0;
          }
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" 
            && !tabPage.ZIA.DatumVyroby.IsNull;
          
          break;
        case WMSTextBoxesEnum.jakost:
          mode.DefaultText = tabPage.ZIA.JakostRefer;
          mode.DefaulSubject = tabPage.ZIA.Jakost;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N"
            && tabPage.ZIA.PovinnaJakost == "A";
          break;
        case WMSTextBoxesEnum.uz_id1:
          mode.DefaultText = tabPage.ZIA.UzID1Refer;
          mode.DefaulSubject = tabPage.ZIA.UzID1;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" && tabPage.ZIA.PovinneUzId1 == "A";
          break;
        case WMSTextBoxesEnum.uz_id2:
          mode.DefaultText = tabPage.ZIA.UzID2Refer;
          mode.DefaulSubject = 0;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" && tabPage.ZIA.PovinneUzId2 == "A";
          break;
        case WMSTextBoxesEnum.varianta:
          mode.DefaultText = tabPage.ZIA.VariantaRefer;
          mode.DefaulSubject = tabPage.ZIA.Varianta;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" && tabPage.ZIA.PovinnaVarianta == "A";
          break;
        case WMSTextBoxesEnum.obchodni_pripad:
          mode.DefaultText = tabPage.ZIA.ZakazkaRefer;
          mode.DefaulSubject = tabPage.ZIA.Zakazka;
          mode.Potvrzovany = Params.GetStringValue("bez_kontroly_dimenzi", "N") == "N" && tabPage.ZIA.PovinnaZakazka == "A";
          break;
        case WMSTextBoxesEnum.note:
          // The note gets the item name only. Its confirmation flag is left as it came in.
          mode.DefaultText = tabPage.ZIA.Nazev;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// The check box is always hidden on the collection tab.
    /// </summary>
    private void _TabSber_ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
    {
      e.ShowCheckBox = false;
    }

    /// <summary>
    /// Adds extra checks before a box is validated. For the batch box, the goods subject is added
    /// to the parameters and Globals.VyberDokladu picks a batch matching the typed text. A positive
    /// id replaces the text with the chosen batch and sets it as the subject; otherwise validation
    /// fails. Proceed is cleared in both cases. For string_1, the text must pass
    /// Others.KontrolaStrToInt, or an error is shown and validation fails.
    /// </summary>
    protected virtual void TabSber_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
    {
      switch (e.Key)
      {
        case WMSTextBoxesEnum.sarze:
          e.Parametry.AddParameter("zdroj", sender.ZIA.CisloSubjektu);
          int intSarze  = Globals.VyberDokladu("sarze", sender.WMSRichBoxy[WMSTextBoxesEnum.sarze].TextValue, e.Parametry, this, out string sarze);
          if (intSarze > 0)
          {
            sender.WMSRichBoxy[WMSTextBoxesEnum.sarze].TextValue = sarze;
            e.Subject = intSarze;
          }
          else
            e.Success = false;

          e.Proceed = false;
          break;  
        case WMSTextBoxesEnum.string_1:
          if (!Others.KontrolaStrToInt(sender.WMSRichBoxy[e.Key].TextValue))
          {
            Message.Error("Zadaná hodnota není platné číslo.");
            e.Success = false;
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// value is the plan id of the chosen row. Passing it as nonsubjekt loads that specific item,
    /// and on success _NactiDalsiPolozku also switches to _TabSber. Focus then moves to the first
    /// box.
    /// </summary>
    private void _TabPlanView_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
    {
      if (TabControl.TabPages.Contains(_TabSber))
      {
        _NactiDalsiPolozku(_TabSber, value);
        _TabSber.FocusToFirst();
      }
    }

    /// <summary>
    /// After a Yes answer (index 0), runs the release server function for the item currently loaded
    /// on the selected form tab. It then clears the form and loads the next item. The GetType check
    /// matches FormTabPage exactly, so from a grid tab nothing happens. Errors go to
    /// Globals.CatchEx.
    /// </summary>
    private void _BtnUvolniMnozstvi_Click(object sender, EventArgs e)
    {
      if (QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Uvolnit položku z plánu?")) == 0)
      {
        try
        {
          int selectedIndex = TabControl.SelectedIndex;
          if (TabControl.TabPages[selectedIndex].GetType() == typeof(FormTabPage))
          {
            FormTabPage tabPage = (FormTabPage)TabControl.TabPages[selectedIndex];
            XML.RunFunction(new XMLRunArgs(22629, 22265) { FolderID = 22164, SubjectID = { tabPage.PolozkaWMS } }, out XmlCommunicator.XmlResult xmlResult);
            tabPage.ResetPolozkyWMS();
            _DalsiPolozka();
          }
        }
        catch (Exception ex)
        {
          Globals.CatchEx(ex);
        }
      }
    }

    /// <summary>
    /// Same flow as the Uvolnit button, but it runs the server function that marks the current item
    /// as not found.
    /// </summary>
    private void _BtnNenalezeno_Click(object sender, EventArgs e)
    {
      if (QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Uložit položku jako nenalezenou?")) == 0)
      {
        try
        {
          int selectedIndex = TabControl.SelectedIndex;
          if (TabControl.TabPages[selectedIndex].GetType() == typeof(FormTabPage))
          {
            FormTabPage tabPage = (FormTabPage)TabControl.TabPages[selectedIndex];
            XML.RunFunction(new XMLRunArgs(22628, 22265) { FolderID = 22164, SubjectID = { tabPage.PolozkaWMS } }, out XmlCommunicator.XmlResult xmlResult);
            tabPage.ResetPolozkyWMS();
            _DalsiPolozka();
          }
        }
        catch (Exception ex)
        {
          Globals.CatchEx(ex);
        }
      }
    }

    /// <summary>
    /// Saves the collection form as a new entry. When at least one entry is returned and
    /// ext_auto_print is "A", a label is printed for the first returned id. Focus then moves to the
    /// first box that is not valid, whether or not the save succeeded.
    /// </summary>
    private void _BtnOK_Click(object sender, EventArgs e)
    {
      bool autoPrint = _TabSber.ExtInfo["ext_auto_print"].ToString() == "A";
      ArrayList al = base.NewEntryCreate(_TabSber, false, KontrolaStavuVC.JeStavem);

      if (al.Count > 0 && autoPrint)
      {
        using (FTiskStitkuMT fTisk = new FTiskStitkuMT(true, false, Convert.ToInt32(al[0]), Params))
        {
          fTisk.Tisk();
        }
      }

      _TabSber.FocusToFirstNonValid();
    }

    /// <summary>
    /// Nacte dalsi polozku z editovatelneho planu.
    /// </summary>
    private bool _DalsiPolozka()
    {
      // Loads a new item only when the selected tab is a form tab with no item loaded (PolozkaWMS
      // 0). An item already being edited is kept. The result is false for grid tabs and for tabs
      // that already hold an item.
      bool result = false;
      int selectedIndex = TabControl.SelectedIndex;
      if (TabControl.TabPages[selectedIndex].GetType() == typeof(FormTabPage))
      {
        FormTabPage tabPage = (FormTabPage)TabControl.TabPages[selectedIndex];
        if (tabPage.PolozkaWMS == 0)
          result = _NactiDalsiPolozku(tabPage);
        tabPage.FocusToFirstNonValid();
      }
      return result;
    }

    private bool _NactiDalsiPolozku(FormTabPage tabPage)
    {
      return _NactiDalsiPolozku(tabPage, 0);
    }

    /// <summary>
    /// Nacte dalsi polozku na zaklade id planu zaslaneho do funkce.
    /// </summary>
    /// <param name="tabPage">FormTabPage.</param>
    /// <param name="nonsubjekt">Subjekt, jehoz stav se ma bit nalezen, typicky pro SNTL zbozi.</param>
    /// <returns>True = dalsi polozka, false = nenalezena dalsi polozka.</returns>
    private bool _NactiDalsiPolozku(FormTabPage tabPage, int nonsubjekt)
    {
      // With nonsubjekt 0, it asks the server for the next item of the whole document (the
      // document id is the subject). With a positive nonsubjekt, it asks for the item of that
      // specific plan. The returned object number is loaded into the tab. The result is true only
      // if loading succeeded and the server state was not Warning. Any exception gives false.
      bool result = false;
      try
      {

        XMLRunArgs runArgs = new XMLRunArgs();
        runArgs.FunctionID = 22590;
        runArgs.ClassID = 22264;
        int parametr = DokladWMSArgs.DokladWMS;
        if (nonsubjekt > 0)
        {
          runArgs.FunctionID = 22627;
          runArgs.ClassID = 22265;
          parametr = nonsubjekt;
        }
        runArgs.SubjectID.Add(parametr);
        runArgs.SupressWarningMsg = true;

        XML.RunFunction(runArgs, out XmlCommunicator.XmlResult xmlResult);
        // STATE is the outcome of the call itself and State is its audit-log state. Only OK and
        // Warning audit states load anything; any other state leaves the result false.
        if (xmlResult.STATE == XmlCommunicator.XmlResult.ResultState.OK)
        {
          switch (xmlResult.State)
          {
            case XmlResult.AuditlogState.OK:
            case XmlResult.AuditlogState.Warning:
              // Resets the tab's object number to 0 before any result is read, so a failed load
              // does not leave the previous number in place.
              int cisloObjektu = tabPage.CisloObjektu = 0;

              if (xmlResult.ResultedRecords.Count > 0)
              {
                string result1 = xmlResult.ResultedRecords[0].ToString();
                if (!string.IsNullOrEmpty(result1))
                {
                  cisloObjektu = Others.ConvertToInt(result1, 0);
                  if (cisloObjektu > 0)
                  {
                    result = tabPage.NactiPolozkuWMSkEditaci(cisloObjektu, GetParamMJ(Globals.TypMerneJednotky.Zakladni), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
                    if (nonsubjekt > 0 && result != false && tabPage.Equals(_TabSber))
                    {
                      VyberTabPage(_TabSber);
                    }
                  }
                }
              }

              // A warning forces false even if an item was loaded, so the message branch below
              // still shows the server's message.
              if (xmlResult.State == XmlResult.AuditlogState.Warning)
                result = false;

              break;
          }

          // On failure with a message, a plan-specific request shows a warning dialog and leaves
          // the form as it is. A document-wide request clears the form and shows the message as
          // info text on the collection tab.
          if (!string.IsNullOrEmpty(xmlResult.Messages.message) && result == false)
          {
            if (nonsubjekt > 0)
              Message.DetailWarning(xmlResult.Messages.message, xmlResult.Messages.Detail);
            else
            {
              tabPage.ResetPolozkyWMS();
              InfoText.Show(_TabSber, xmlResult.Messages.message);
            }
          }
          else if (result == true )
          {
            InfoText.Close(_TabSber);
          }
        }
      }
      catch (Exception ex)
      {
        Globals.CatchEx(ex);
        result = false;
      }
      return result;
    }

    /// <summary>
    /// Po zalozeni TabPage vyvola nacteni dalsi polozky k editaci
    /// </summary>
    /// <param name="tabpage">FormTabPage</param>
    protected override void CreatePageControls(FormTabPage tabpage)
    {
      // Loads the first free item as soon as the form tab exists.
      _DalsiPolozka();
    }

    /// <summary>
    /// Rejects zero or negative quantities and points the user to the Nenalezeno or Uvolnit buttons
    /// instead.
    /// </summary>
    protected override bool CheckMnozstvi(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS, decimal mnozstvi)
    {
      if (mnozstvi <= 0)
      {
        Message.Error("Nelze zadat nulové množství. Použijte tlačítko Nenalezeno nebo Uvolnit.");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Zjistí zda je možné doklad WMS zrušit v rámci nabídky uložit
    /// </summary>
    protected override bool ShowStornoOnClosing()
    {
      // Offers cancelling the document only when the server count for the document is 0. A failed
      // query, or any exception such as an empty result table, gives false, and the exception is
      // passed to Globals.CatchEx.
      try
      {
        Retrieve exec = new Retrieve("pocet_realizovano_presunuto");
        exec.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
        if (exec.RetrieveDT(out DataTable dtPlan))
          return (Convert.ToInt32(dtPlan.Rows[0][0]) == 0);
        else
          return false;
      }
      catch (Exception ex)
      {
        Globals.CatchEx(ex);
        return false;
      }
    }

    /// <summary>
    /// Vola se pri ulozeni dokladu k provedeni pripadnych dalsich kontrol.
    /// </summary>    
    protected override bool RealizeCheck()
    {
      // When the server reports unfinished plan items, asks OK/Cancel. Any answer other than OK
      // (index 0) stops the save. On OK, the release server function runs for the whole document
      // and its return value becomes the result. A failed query or a count of 0 lets the save go
      // on with true.
      bool result = true;
      Retrieve exec = new Retrieve("nepresunuto_plan");
      exec.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);

      if (exec.RetrieveDT(out DataTable RecordPlanyNepresunute) &&
          Convert.ToInt32(RecordPlanyNepresunute.Rows[0][0]) != 0)
      {
        if (QuestionForm.Show(Message.OKCancel, 0, Message.GetMessage("Existují nesplněné položky plánu, které budou uvolněny.")) != 0)
        {
          return false;
        }

        result = XML.RunFunction(new XMLRunArgs(22614, 22264) { FolderID = 22163, SubjectID = { DokladWMSArgs.DokladWMS } }, out XmlCommunicator.XmlResult xmlResultUvolni);
      }
      return result;
    }

    protected override void TabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Switching to a grid tab refreshes it. Switching to any other tab tries to load the next
      // item if the form is empty.
      int selectedIndex = TabControl.SelectedIndex;
      if (TabControl.TabPages[selectedIndex].GetType() == typeof(GridTabPage))
      {
        this.RefreshTabPage((GridTabPage)TabControl.TabPages[selectedIndex]);
      }
      else
      {
        _DalsiPolozka();
      }
    }

    /// <summary>
    /// Testuje, zda (v případě zapnutí parametru) množství v jedné MJ 
    /// není vyšší než množství skutečného stavu umístění
    /// </summary>
    /// <param name="mnozstviZZMJ">Množství v základní měrné jednotce</param>
    /// <param name="polozkaWMS">Údaje položky WMS</param>
    protected override bool NewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
    {
      // Resets extra quantity to 0 and planned quantity to null, and stores the quantity in the
      // base unit. It then compares that quantity with the stock found by
      // Globals.MnozstviNaRozpadu. Example: entering 10 when Stavem is 8 shows the error with 10
      // and 8 plus the base unit and returns false.
      polozkaWMS.pocet_navic = 0;
      polozkaWMS.pocet_plan = SqlDecimal.Null;
      polozkaWMS.pocet = mnozstviZZMJ;
      Globals.Rozpad rozpad = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu, tabSber.SkladPolozka, polozkaWMS, tabSber.ZIA);
      
      Globals.MnozstviNaRozpadu(rozpad, out Globals.MnozstviRozpad mnozstviR);
      if (!(mnozstviR.Stavem >= polozkaWMS.pocet))
      {
        Message.Error("Pro zboží {0} není zadané množství ({1}) stavem({2}).",
            tabSber.ZIA.Reference,
            DecimalOn2Digits(polozkaWMS.pocet) + tabSber.ZIA.MjZakladRefer,
            DecimalOn2Digits(mnozstviR.Stavem) + tabSber.ZIA.MjZakladRefer);
        return false;
      }
      return true;
    }


    /// <summary>
    /// Prints a label only when the button sits on a grid tab that has a selected row; the label is
    /// for the grid's current value. Buttons on a form tab do nothing here.
    /// </summary>
    protected override void PrintEntry(object sender, EventArgs e)
    {
      //sender je jakýkoli button (Na zobrazených polozkách nebo Tisk), ale Parent je vzdy panel umisteny na vrcholu TabuPage 
      //jehoz parent je pak buď GridTabPage nebo FormTabPage
      Control grandParent = ((Control)sender).Parent.Parent;
      if (grandParent.GetType() == typeof(GridTabPage))
      {
        GridTabPage gridTabPage = (GridTabPage)grandParent;
        if (gridTabPage.SelectedValues.Count > 0)
        {
          using (FTiskStitkuMT fTisk = new FTiskStitkuMT(true, false, gridTabPage.CurrentValue, Params))
          {
            fTisk.Tisk();
          }
        }
      }
    }
  }
}
