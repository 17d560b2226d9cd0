/*
 * Drives a WMS handheld function that moves planned quantities, one plan item at a time, on top of
 * the document behaviour inherited from FDoklad. Finalizace builds a move tab, with its rich boxes
 * and the Presun, Nenalezeno and Uvolnit buttons, and a plan tab holding a browse and optional
 * replanning buttons. The next item to move is loaded by _NactiDalsiPolozku through server
 * functions started with NrsCowley.GetCowley and Run. ZpracujUdalostBody handles clicks and browse
 * events, usually by opening a question or select form, and ZpracujUdalostComeBack finishes the
 * work when that form returns, reading the chosen item back from FlowValues["wmsPolozka"]. The
 * overrides for closing, realizing and shipment handling are driven mostly by GetParametr values
 * and PodkladClassNumber. Finalizace must run before any handler, because the handlers use the tab
 * and button fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using SqlSelect = Noris.Srv.SqlSelect;


namespace Noris.Cyvelin.WMS 
{	
	/// <summary>
  /// Presun planovaneho mnozstvi presuzovacimi dokladami (WMS)
  /// </summary>
	[Serializable]
	public class F22010:FDoklad
	{ 
		#region Constructor
		
		/// <summary>
		/// Konstruktor F22010
		/// </summary>
		/// <param name="cislo">Číslo funkce</param>
		/// <param name="sklad">Sklad</param>
		/// <param name="uzivatel">Uživatel</param>
		/// <param name="modul">Číslo modulu</param>
		/// <param name="kontext">Kontext</param>
		public F22010(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, Object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
		{
    }

		#endregion
		
		
	  #region Deklarovani tagu tabPages

    /// <summary>
    /// Class and folder numbers passed to NrsCowley.GetCowley and NrsInstance.GetInstance: the
    /// Doklad pair selects document-level functions run on WmsDoklad, and the Polozka pair selects
    /// functions run on a single plan item.
    /// </summary>
    private const int TridaWmsDoklad = 22264;
    private const int SlozkaWmsDoklad = 22163;
    private const int TridaWmsPolozka = 22265;
    private const int SlozkaWmsPolozka = 22164;

    /// <summary>
    /// Set in Finalizace and used without null checks by the event, context and reload methods, so
    /// those methods assume Finalizace has already run.
    /// </summary>
    private FormTabPage _tabPresun;
    private TabPage _tabPlanView;
    /// <summary>
    /// The enabled state of these buttons is reset on every item load in _NactiDalsiPolozku; Presun
    /// is enabled afterwards only by FocusNext.
    /// </summary>
    private Button _btnPresun;
    private Button _btnNenalezeno;
    private Button _btnUvolnit;

    /// <summary>
    /// Item number last chosen from the plan browse. It starts at 0, is set when a chosen item
    /// loads, and is sent as "starter" to PresunPlanuWms on every later default load.
    /// </summary>
    private int _starter;

	  #endregion



    #region Property

    /// <summary>
    /// Class terminu pozadavku, pro ktery se má planovat.
    /// </summary>
    protected override int PodkladClassNumber
    {
      // Reads parameter "podklad" with default "211". Convert.ToInt32 throws if the parameter is
      // not numeric. Many overrides below branch on this value being 0, -2 or one of the listed
      // numbers.
      get { return Convert.ToInt32(GetParametr("podklad", "211")); }
    }

    #endregion


  
    #region Finalizace
    /// <summary>
    /// Provede se před zobrazením webové stránky
    /// </summary>
    protected override void Finalizace()
    {
      // Base panels are built first, so the tabs added here come after them in
      // TabControl.Controls. The index choice further down relies on that order.
      base.MakePanels(true);

      _tabPresun = new FormTabPage(Message.GetMessage("GatWMS022675") /*"Presun"*/, this, "T", false);
      // The handler is attached before RichBoxOrder is set, so each box created for the order goes
      // through _TabPresun_SetRichBoxEvent.
      _tabPresun.SetRichBoxEvent += _TabPresun_SetRichBoxEvent;
      TabControl.AddChildControl(_tabPresun);

      List<SwiftDimension> richBoxyOrder = new List<SwiftDimension>();
      // PolA comes first unless zbozi_jako_prvni is "A" and Umisteni1 is not positive. Example:
      // parameter "A" with Umisteni1 = 0 gives the order PolB, PolC; parameter "N" gives PolA,
      // PolB, PolC.
      if (GetParametr("zbozi_jako_prvni", "N") != "A" || Umisteni1 > 0)
      { // Najprve misto, potom zbozi
        richBoxyOrder.Add(SwiftDimension.PolA);
      }
      richBoxyOrder.Add(SwiftDimension.PolB); // Omezeni vyberu zbozi
      richBoxyOrder.Add(SwiftDimension.PolC); // Druha pozice
      _tabPresun.RichBoxOrder = FFunction.NastavPoradiDimenzi(richBoxyOrder, this);

      // The button ids here are matched by the button_clicked cases in ZpracujUdalostBody.
      Buttons butsNew = new Buttons(DirectionType.Horizontal, DockType.Bottom);
      _btnPresun = new Button("BUT_Presun", Message.GetMessage("GatWMS022675") /*"Presun"*/);
      butsNew.AddChildControl(_btnPresun);
      _btnNenalezeno = new Button("BUT_Nenalezeno", Message.GetMessage("GatWMS000109") /*"Nenalezeno"*/);
      butsNew.AddChildControl(_btnNenalezeno);
      _btnUvolnit = new Button("BUT_Uvolnit", Message.GetMessage("GatWMS022714") /*"Uvolnit"*/);
      butsNew.AddChildControl(_btnUvolnit);
      _tabPresun.AddChildControl(butsNew);

      _tabPlanView = new TabPage("TabPlanView", Message.GetMessage("GatWMS000025") /*"Plán"*/, true);
      TabControl.AddChildControl(_tabPlanView);
      // The id "browse_planview" is matched in ZpracujUdalostBody. The custom row button raises
      // row_customed, whose value is used there as the item to load.
      WmsBrowse browse = new WmsBrowse("browse_planview", Sklad, "select_0", FuserData())
      {
        EnableSelecting = true,
        EnableSorting = false,
        ButtonCustom = true,
        ButtonCustomLabel = Message.GetMessage("GatWMS022527")
      };
      _tabPlanView.AddBrowse(browse);

      // At this point _tabPlanView is the last control, so a default tab of 0 opens the plan view
      // first.
      if (VychoziZalozka == 0)
        TabControl.SelectedIndex = TabControl.Controls.Count - 1;

      Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Bottom);
      // Doplanovat needs a podklad. Preplanovat also appears when zapocitavat_zbozi_na_pozici is
      // "A". The container is added only if at least one button was added.
      if (Podklad > 0)
        buttons.AddChildControl(new Button("BUT_Doplanovat", Message.GetMessage("GatWMS022503")));
      if (Podklad > 0 || GetParametr("zapocitavat_zbozi_na_pozici", "N") == "A")
        buttons.AddChildControl(new Button("BUT_Preplanovat", Message.GetMessage("GatWMS023350")));
      if (buttons.Controls.Count > 0)
        _tabPlanView.AddChildControl(buttons);

      GenerujInfoZalozky(2, 3);

      // ReLoadSelectedPage uses the selected page to decide between loading the first move item
      // and loading browse data.
      CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
      ReLoadSelectedPage();
    }
    #endregion


    #region Dimenze RichBoxu

    /// <summary>
    /// Nastaví hodnoty pro danou dimenzi.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="rb"></param>
    private void _TabPresun_SetRichBoxEvent(FormTabPage sender, RichBox rb)
    {
      // Called for each rich box of the move tab. Replanning by dimension is on when
      // planovat_podle_dimenze is "U", and also for the batch box PolD when the goods use FIFO
      // batches. neMnestPlan is true only for parameter value "N". BasePlanDefaults runs before
      // the switch, so settings made in the switch override what it set.
      bool preplanovatPodleDimenze = GetParametr("planovat_podle_dimenze", "C") == "U"; // plánování podle místa
      if (rb.Key == SwiftDimension.PolD && sender.ZIA.FifoSarze == "A")
        preplanovatPodleDimenze = true;

      bool neMnestPlan = GetParametr("potvrzovat_planovane_hodnoty", "A") == "N";

      BasePlanDefaults(sender.ZIA, rb, preplanovatPodleDimenze, neMnestPlan);

      switch (rb.Key)
      {
        case SwiftDimension.PolA:
          rb.PinAble = true;
          rb.HasText = true;
          break;

        case SwiftDimension.PolU:
          rb.HasText = true;
          rb.PinAble = true;
          // A preset Umisteni2 fixes the box to that reference. A document with podklad makes the
          // box read-only without filling it, so its text comes from elsewhere.
          if (Umisteni2 > 0)
          {
            rb.ReadOnly = true;
            rb.Confirmed = false;
            rb.Text = SqlSelect.GetReference(Umisteni2);
            rb.Subject = Umisteni2;
          }
          if (DokladSPodkladem)
          {
            rb.ReadOnly = true;
            rb.Confirmed = false;
          }
          break;

        case SwiftDimension.PolI: // Utvar
          // PolI, PolJ and PolH share one pattern: a preset value is shown read-only with its
          // reference; otherwise the box takes input only when issuing from a position with
          // evidence mode "P". PolH also takes input when the goods require a zakazka.
          if (Utvar > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = Utvar;
            rb.Text = SqlSelect.GetReference(Utvar);
          }
          else if (VydejZPozice && EvidovatUtvar == "P")
            rb.HasText = true;
          break;

        case SwiftDimension.PolJ: // Nakladovy okruh
          if (NakladovyOkruh > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = NakladovyOkruh;
            rb.Text = SqlSelect.GetReference(NakladovyOkruh);
          }
          else if (VydejZPozice && EvidovatNakladovyOkruh == "P")
            rb.HasText = true;
          break;

        case SwiftDimension.PolH: // Zakazka
          if (Zakazka > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = Zakazka;
            rb.Text = SqlSelect.GetReference(Zakazka);
          }
          else if (VydejZPozice && EvidovatZakazku == "P")
            rb.HasText = true;
          else if (sender.ZIA.PovinnaZakazka == "A")
            rb.HasText = true;
          break;

        case SwiftDimension.PolD: // Sarze
          // Batch and serial number boxes take input only when issuing from a position and the
          // goods track them, meaning the tracking flag is anything other than "N".
          if (VydejZPozice && sender.ZIA.SledovatVyrobniSarzi != "N")
            rb.HasText = true;
          break;

        case SwiftDimension.PolE: // Cislo VC
          if (VydejZPozice && sender.ZIA.SledovatVyrobniCislo != "N")
            rb.HasText = true;
          break;
        case SwiftDimension.PolM: // VC z VP
          // With rozdelovatVP "B" and at least one order, the box is fixed to the first one. With
          // "C" the box takes input. Any other value leaves it without text. PolN follows the same
          // rule with "E" and "F".
          if (GetParametr("rozdelovatVP", "N") == "B" && VyrobniPrikazy != null && VyrobniPrikazy.Count > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = VyrobniPrikazy[0];
            rb.Text = SqlSelect.GetReference(VyrobniPrikazy[0]);
          }
          else if (GetParametr("rozdelovatVP", "N") == "C")
          {
            rb.HasText = true;
          }
          break;
        case SwiftDimension.PolN:  // Operace
          if (GetParametr("rozdelovatVP", "N") == "E" && OperaceVP != null && OperaceVP.Count > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = OperaceVP[0];
            rb.Text = SqlSelect.GetReference(OperaceVP[0]);
          }
          else if (GetParametr("rozdelovatVP", "N") == "F")
          {
            rb.HasText = true;
          }
          break;

        // These boxes keep only what BasePlanDefaults set.
        default: // PolB, PolC a ostatni dimenze
          break;
      }
    }

    #endregion



    #region Doklad - zahájení
    /// <summary>
    /// Doplní se implicitní hodnoty polí
    /// </summary>
    /// <param name="formTabPage">Záložka</param>
    /// <param name="zbozi">Číslo zboží</param>
    /// <param name="zdroj">Zdroj</param>
    /// <param name="objekt">Vnitrozavodni objekt</param>
    protected override void ProcessBarCodeZbozi(FormTabPage formTabPage, ref int zbozi, int zdroj, int objekt)
    {
      // The position scanned in PolA, or 0 without that box, limits the goods lookup. The ref
      // parameter zbozi is then replaced by the subject number the lookup resolved.
      int pozicePresunu = formTabPage.RichBoxExists(SwiftDimension.PolA) ? formTabPage.WmsRichBoxy[SwiftDimension.PolA].Subject : 0;
      ZboziInfoArgs argumenty;
      Datastore ds;
      FormTabPage.GetZboziInfo(zbozi, zdroj, 0, TypMerneJednotky.Zakladni, out argumenty,
        formTabPage.TypPolozky, CisloFunkceWms, -1 * formTabPage.PolozkaWms, "N", WmsDoklad,
        formTabPage.SkladPolozka, pozicePresunu, out ds);
      zbozi = argumenty.CisloSubjektu;

      // Fills defaults into every editable text box except the position and goods boxes. Defaults
      // are computed on a copy, and only a validated copy is written back to the live box.
      foreach (SwiftDimension dimenze in formTabPage.WmsRichBoxy.Keys)
      {
        RichBox rb = formTabPage.WmsRichBoxy[dimenze];
        if (rb.HasText && rb.ReadOnly == false && !(dimenze == SwiftDimension.PolA || dimenze == SwiftDimension.PolB))
        {
          RichBox richBox = new RichBox(rb);
          BaseDefaults(argumenty, richBox);
          if (richBox.IsValidated)
          {
            // A quantity default that converts to 0 or less is skipped, so the quantity box keeps
            // its current value instead of being overwritten with zero.
            if (richBox.Key == SwiftDimension.PolX && Services.ConvertToDecimal(richBox.Text, 0m) <= 0) 
              continue;

            rb.Text = richBox.Text;
            rb.Subject = richBox.Subject;
            // Writing Text and Subject alone does not validate the live box, so validation is run
            // again through SetTextAndValidate.
            SetTextAndValidate(rb, formTabPage, rb.Text);              
          }
        }
      }
    }
    #endregion


    #region Base overrides


    /// <summary>
    /// Batch lookup is turned off for this function, and the out flag is always false.
    /// </summary>
    protected override bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
    {
      pouzeStavem = false;
      return false;
    }

    /// <summary>
    /// With preplanovat true, planned items are released first, so AktualizacePlanuWms then
    /// rebuilds the plan rather than only adding to it. Called with false by BUT_Doplanovat and
    /// with true by BUT_Preplanovat. Afterwards the move tab loads a fresh item and the selected
    /// page reloads.
    /// </summary>
    private void _AktualizujPlan(bool preplanovat)
    {
      if (preplanovat)
      {
        using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsDoklad, "UvolneniPlanovanychPolozek", SlozkaWmsDoklad, true))
        {
          ksp.Initialize(WmsDoklad, Swift.Caller.Cowley);
          ksp.ParamsOK = true;
          ksp.Run();
        }
      }

      using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsDoklad, "AktualizacePlanuWms", SlozkaWmsDoklad, true))
      {
        // The flag is passed in the function's UserData before Initialize, as the other calls in
        // this class also do.
        ksp.UserData.Add("CalledFromWmsClient", true);
        ksp.Initialize(WmsDoklad, Swift.Caller.Cowley);
        ksp.ParamsOK = true;
        ksp.Run();
      }

      ResetFormTabPage(_tabPresun);
      ReLoadSelectedPage();
    }

    /// <summary>
    /// Reset means loading with nonsubjekt 0, so the server-side PresunPlanuWms picks the next
    /// item.
    /// </summary>
    protected override void ResetFormTabPage(FormTabPage tabPage)
    {
      _NactiDalsiPolozku(tabPage, 0);
    }

    /// <summary>
    /// With nonsubjekt &gt; 0, the item-level PresunPolozkyPlanu runs for that item. Otherwise the
    /// document-level PresunPlanuWms runs with _starter. Only the first id of the result set is
    /// loaded. An empty result shows a red note in a PolC box instead of an item.
    /// </summary>
    private void _NactiDalsiPolozku(FormTabPage tabPage, int nonsubjekt)
    {
      //aby se nezakladaly plany znovu ...
      CallingTabPage = null;

      Datastore pData;
      Int32Array rs;

      if (nonsubjekt > 0)
      {
        using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsPolozka, "PresunPolozkyPlanu", SlozkaWmsPolozka, true))
        {
          ksp.Initialize(nonsubjekt, Caller.Cowley);
          ksp.ParamsOK = true;
          ksp.Run();
          rs = ksp.ResultSet;
          pData = ksp.OutputParams;
        }
      }
      else
      {
        using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsDoklad, "PresunPlanuWms", SlozkaWmsDoklad, true))
        {
          ksp.UserData.Add("starter", _starter);
          ksp.UserData.Add("allDoneWarning", false);
          ksp.Initialize(WmsDoklad, Caller.Cowley);
          ksp.ParamsOK = true;
          ksp.Run();
          rs = ksp.ResultSet;
          pData = ksp.OutputParams;
        }
      }

      // Items and boxes are cleared before loading, on the empty path too, so values from the
      // previous item never remain.
      tabPage.ResetPolozkyWms();
      tabPage.SmazWmsBoxy();

      int polozka = 0;
      // prvni tab page = presun
      _btnPresun.Enabled = false;
      _btnUvolnit.Enabled = false;
      _btnNenalezeno.Enabled = false;
      if (rs.Count > 0)
      {
        polozka = rs[0];
        NactiPolozkuWmSkEditaci(tabPage, polozka, GetTypMerneJednotky(), false, WmsDoklad,
          CisloFunkceWms);
        _btnUvolnit.Enabled = true;
        _btnNenalezeno.Enabled = true;
        if (nonsubjekt > 0)
        {
          // An item chosen from the browse becomes the starter for later default loads, and the
          // view switches to the move tab.
          _starter = nonsubjekt;
          VyberTabPage(tabPage);
        }
      }
      else
      {
        RichBox rb = tabPage.CreateWmsBox(SwiftDimension.PolC);
        rb.NoteColor = Color.Red;
        rb.Note = Message.GetMessage("GatWMS022084"); //Nevydany TP neni !!!
        rb.HasNote = true;
        rb.HasText = false;
      }
    }

    protected override SwiftForm NewEntryParsePocet(FormTabPage tabPage)
    {
      SwiftForm form = null;

      // The count is the PolX text times the unit conversion, rounded to 6 places. Example: "2.5"
      // × 12 = 30. If 30 exceeds a planned 24, the NewEntryParsePocet question is shown; otherwise
      // NewEntryCreateStop runs. Text that converts to 0 leads to the error message.
      tabPage.PocetNavic = 0.0m;
      tabPage.PocetJednotka = Services.ConvertToDecimal(tabPage.WmsRichBoxy[SwiftDimension.PolX].Text, 0.0m);
      tabPage.Pocet = tabPage.PocetJednotka * tabPage.ZIA.PrepocetMj;
      // Pocet is nullable. If it is null, both comparisons below are false under C# lifted
      // operators, so neither the error nor the question is raised.
      if (tabPage.Pocet != null)
        tabPage.Pocet = decimal.Round(tabPage.Pocet.Value, 6);

		  if (tabPage.Pocet <= 0)		//Pocet nesmi byt 0
        Message.Error("GatWMS022610");		//Přesouváte prázdnou pozici! Položka nemůže být uložena!

		  if (tabPage.Pocet > tabPage.ZIA.PocetPlan)
        form =
          new QuestionForm(Sklad, Uzivatel,
            Message.GetMessage("GatWMS022809", tabPage.Pocet.ToString(), tabPage.Pocet), "NewEntryParsePocet", true);

      if (form == null)
        form = NewEntryCreateStop(tabPage);
      return form;
    }

    protected override bool ShowStornoOnClosing()
    {
      bool stornovat = false;

      // Storno is offered only when povolit_storno is "A" and nothing has been realized yet,
      // meaning the query returns no rows or 0 in its first cell.
      if (GetParametr("povolit_storno", "N") == "A")
      {
        KeyValueList kvl = FuserData();
        Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "pocet_realizovano_presunuto", kvl, null, null, out kvl);
        if (ds.RowCount() == 0 || ds.GetItemInt32(0, 0) == 0)
          stornovat = true;
      }

      return stornovat;
    }

    protected override bool ShowUkoncitOnClosing()
    {
      // The || short-circuits, so the picking query runs only when kontrola_vychystani is not "N".
      return GetParametr("kontrola_vychystani", "N") == "N" || _JeVseVychystano();
    }

    protected override bool ShowDalsiOnClosing()
    {
      return false;
    }

    protected override FFunction.CloseDialog CloseDialogForm()
    {
      FFunction.CloseDialog formData = base.CloseDialogForm();
      // The extra NoveBaleni choice appears only with a packaging class set and picking not
      // complete. It is handled below as BUT_NoveBaleni in the click handler and as the answer
      // "NoveBaleni" in the UzavreniFunkce come-back.
      if (Convert.ToInt32(GetParametr("trida_baleni", "0")) > 0 && !_JeVseVychystano())
      {
        formData.AddButton(Message.GetMessage("GatWMS022631"), "NoveBaleni");
      }

      return formData;
    }

    protected override void CloseDialog_ButtonClickedEvent(ref bool closed, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
    {
      switch (objectId)
      {
        case "BUT_NoveBaleni":
          newForm = _UzavritZasilku(false);
          break;

        default:
          base.CloseDialog_ButtonClickedEvent(ref closed, objectId, dic, inputParams, ref outputParams, ref newForm);
          break;
      }
    }

    protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      // closed starts true. Only cancelled dialogs set it back to false, so every other path,
      // including unrecognised answers, closes the function.
      closed = true;
      switch (flowKey)
      {
        case "RealizeCheck":
          if (inputParams.GetBoolean("canceled", false))
          {
            closed = false;
            break;
          }
          // After the user confirms realizing with items not yet moved, those planned items are
          // released before RealizeCheckReturn continues.
          using (INrsCowley ksp2 = NrsCowley.GetCowley(TridaWmsDoklad, "UvolneniPlanovanychPolozek", SlozkaWmsDoklad, true))
          {
            ksp2.Initialize(WmsDoklad, Caller.Cowley);
            ksp2.ParamsOK = true;
            ksp2.Run();
          }

          newForm = RealizeCheckReturn();
          break;

        case "UzavreniZasilky":
          // The "answer" key is read with the dictionary indexer, so the returning dialog must
          // supply it. Only "yes" and "ok" lead anywhere.
          switch (((Dictionary<string, object>)inputParams)["answer"] as string)
          {
            case "yes":
            case "ok":
              // The realizace flag was stored by _UzavritZasilku. When InfoUzavreniZasilky returns
              // no form, the realize flow continues straight away.
              bool realizce = FlowValues.GetBoolean("realizace", false);
              newForm = InfoUzavreniZasilky(Zasilka.Value, WmsDoklad);
              if (realizce && newForm == null)
                newForm = RealizeBeforeReturn();
              break;
          }
          break;

        case "GetZasilkaInfo":
          if (inputParams.GetBoolean("canceled", false))
          {
            closed = false;
            break;
          }

          // Missing state or template values default to 0 before the shipment is closed with the
          // packaging class from trida_baleni.
          int stav = inputParams.GetInt32("StavZasilky", 0);
          int sablona = inputParams.GetInt32("SablonaStitku", 0);
          UzavreniZasilky(Zasilka.Value, Convert.ToInt32(GetParametr("trida_baleni", "0")), sablona, stav, true,
            WmsDoklad);
          bool realizace = FlowValues.GetBoolean("realizace", false);
          if (realizace)
            newForm = RealizeBeforeReturn();

          break;

        default:
          base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }

    }

    /// <summary>
    /// Returns a form only when a packaging class is set, a positive Zasilka exists and
    /// parametry_uzavreni_baleni is positive. Otherwise it returns null and callers fall through to
    /// their default form. The realizace flag is kept in FlowValues for the UzavreniZasilky
    /// come-back.
    /// </summary>
    private SwiftForm _UzavritZasilku(bool realizace)
    {
      SwiftForm sf = null;
      if (Convert.ToInt32(GetParametr("trida_baleni", "0")) > 0)
      {
        if (Zasilka.HasValue && Zasilka.Value > 0 && Convert.ToInt32(GetParametr("parametry_uzavreni_baleni", "0")) > 0)
        {
          FlowValues.Reset("realizace", realizace);

          // With mandatory closing the info form is shown directly; otherwise the user is asked
          // first, and the answer returns as "UzavreniZasilky".
          if (GetParametr("povinne_uzavreni_zasilky", "N") == "A")
            sf = InfoUzavreniZasilky(Zasilka.Value, WmsDoklad);
          else
            sf = new QuestionForm(Sklad, Uzivatel,
              Message.GetMessage("GatWMS023026", SqlSelect.GetReference(Zasilka.Value)), "UzavreniZasilky", false);
        }
      }

      return sf;
    }
    /// <summary>
    /// Without a podklad everything counts as picked. With one, picking is complete only when the
    /// kontrola_vychystani query returns no rows.
    /// </summary>
    private bool _JeVseVychystano()
    {
      bool bOK = true;

      if (DokladSPodkladem)
      {
        KeyValueList kvl = FuserData();
        Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "kontrola_vychystani", kvl, null, null, out kvl);
        bOK = ds.RowCount()==0;  
      }

      return bOK;
    }
    /// <summary>
    /// The nepresunuto_plan query must return exactly one row; any other count raises an error that
    /// names the podklad. A positive first cell asks the RealizeCheck question, which is answered
    /// in CloseDialog_ComeBackEvent. With no question, RealizeCheckReturn runs at once.
    /// </summary>
    protected override SwiftForm RealizeCheck()
    {
      SwiftForm form = null;

      KeyValueList kvl = FuserData();
      Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "nepresunuto_plan", kvl, null, null, out kvl);

      if (ds.RowCount() != 1)
        Message.Error("GatWMS023015", SqlSelect.GetReference(Podklad));
      else if (ds.GetItemInt32(0, 0, 0) > 0)
        form = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022530"), "RealizeCheck", true);

      if (form == null)
        form = RealizeCheckReturn();

      return form;
    }

    protected override SwiftForm RealizeBefore()
    {
      SwiftForm form = null;

      // Passing true makes the shipment-closing come-back go on to RealizeBeforeReturn after the
      // shipment is closed.
      form = _UzavritZasilku(true);

      if (form == null)
        form = RealizeBeforeReturn();

      return form;
    }

    protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, Object> kontext, Datastore inputParams)
    {
      switch (funkce)
      {
        case WMSFunkce.InfoZbozi:
        case WMSFunkce.InfoPozice:
       	  InfoFunctionParams(funkce, ref kontext, inputParams);
          break;

        // A manual move started from here never offers documents already in progress. It receives
        // the source position from the PolU box when that box exists.
        case WMSFunkce.PresunRucni:
          kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
          
          if (_tabPresun.RichBoxExists(SwiftDimension.PolU)) {
            kontext.Reset(KontextKeys.HT_POZICE_ODKUD, _tabPresun.WmsRichBoxy[SwiftDimension.PolU].KontextText);	 
          }

          break;

        case WMSFunkce.BaleniVydejky:
          // The packaging function gets context only with a packaging class set. The podklad and
          // shipment are passed only when they exist.
          if (Convert.ToInt32(GetParametr("trida_baleni", "0")) > 0)
          {
            kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
            if (DokladSPodkladem) kontext.Reset(KontextKeys.HT_KEY_PODKLAD, Podklad);
            if (Zasilka.HasValue && Zasilka.Value > 0) kontext.Reset(KontextKeys.HT_KEY_ZASILKA, Zasilka);
          }

          break;

        default:
          base.NastavKontext(funkce, ref kontext, inputParams);
          break;
      }
    }

    protected override void ReLoadSelectedPage()
    {
      // On the move tab, an empty tab loads an item. Otherwise, if focus sits on another tab's
      // control, it moves to the first invalid box. Other tabs refresh their info or reload their
      // browse, and focus moves to the browse.
      if (TabControl.Controls[TabControl.SelectedIndex] == _tabPresun)
      {
        if (_tabPresun.PolozkaWms == 0)
          ResetFormTabPage(_tabPresun);
        else if (TabControl.ContainsControl(FocusedObject) && !_tabPresun.ContainsControl(FocusedObject))
          FocusToFirstNonValid(_tabPresun, null);
      }
      else
      {
        InfoTabPage infoTabPage = TabControl.Controls[TabControl.SelectedIndex] as InfoTabPage;
        if (infoTabPage != null)
        {
          RefreshInfoPage(infoTabPage);
        }
        else
        {
          TabPage tabpage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
          if (tabpage != null)
          {
            if (tabpage.Browse != null)
            {
              if (tabpage.Refreshable)
                tabpage.Browse.LoadData();
              if (TabControl.ContainsControl(FocusedObject) && !(tabpage.ContainsControl(FocusedObject)))
                FocusedObject = tabpage.Browse;
            }
          }
        }
      }
    }
   
    protected override void ConfigRozpracovane(ref SelectForm.Config config)
    {
      // The "new" choice in the in-progress selection is offered only when a podklad class is set.
      config.Buttons = (PodkladClassNumber == 0 ? SelectForm.ButtonsEnum.OkStorno : SelectForm.ButtonsEnum.OkNovyStorno);
    }

    protected override bool VybiratZdrojovySklad(ref string reference)
    {
      // This function never asks for a source warehouse.
      return false;
    }

    protected override bool VybiratCilovySklad(ref string reference)
    {
      // A target warehouse is asked for only with a podklad class, an inter-warehouse transfer and
      // no implicit second warehouse.
      return PodkladClassNumber != 0 && GetParametr("meziskladovy_prevod", "N") == "A" &&
             GetParametr("implicitni_sklad2", "N") == "N";
    }

    protected override bool VybiratCilovouPozici(ref string reference)
    {
      return PodkladClassNumber != 0 && GetParametr("implicitni_cilova_pozice", "N") == "N";
    }

    protected override bool VybiratUtvar(ref string reference)
    {
      // Utvar, nakladovy okruh and zakazka are asked for only when the base agrees, a podklad
      // class is set and the issue is from a position.
      return base.VybiratUtvar(ref reference) && PodkladClassNumber != 0 && VydejZPozice;
    }

    protected override bool VybiratNakladovyOkruh(ref string reference)
    {
      return base.VybiratNakladovyOkruh(ref reference) && PodkladClassNumber != 0 && VydejZPozice;
    }

    protected override bool VybiratZakazku(ref string reference)
    {
      return base.VybiratZakazku(ref reference) && PodkladClassNumber != 0 && VydejZPozice;
    }

    protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool bZobrazit = false;

      // The first group of class numbers uses a multi-panel selection with SQL "vyber_podkladu".
      // 211, which is the parameter default, and -214 use a single panel. Any other value,
      // including 0, shows no selection and leaves multiPanel and sqlCode as the caller passed
      // them.
      switch (PodkladClassNumber)
      {
        case 212:
        case 214:
        case 1188:
        case 1190:
        case 22393:
          multiPanel = true;
          sqlCode = "vyber_podkladu";
          bZobrazit = true;
          break;

        case 211:
        case -214:
          multiPanel = false;
          bZobrazit = true;
          break;
      }

      return bZobrazit;
    }

    protected override bool ZadavatDatumOd()
    {
      // Date limits are entered only for class -2 and only when their own parameter is "A".
      return (PodkladClassNumber == -2 && GetParametr("zadavat_datum_od", "N") == "A");
    }

    protected override bool ZadavatDatumDo()
    {
      return (PodkladClassNumber == -2 && GetParametr("zadavat_datum_do", "N") == "A");
    }

    protected override bool VybiratTransportniBaleni(ref string reference, out int prijemce, out string typBaleni, out bool nove)
    {
      bool vyber = false;
      prijemce = 0;
      typBaleni = "V";
      nove = false;

      // Selection is offered only for a nonzero podklad class, with vyber_zasilek not "N" and
      // trida_baleni equal to 445. The default "C" also allows creating new packaging. prijemce is
      // always 0 and typBaleni always "V".
      int typZasilky = Convert.ToInt32(GetParametr("trida_baleni", "0"));
      if (PodkladClassNumber != 0)
      {
        string vybirat = GetParametr("vyber_zasilek", "C");
        if (vybirat != "N" && typZasilky == 445)
        {
          vyber = true;
          nove = vybirat == "C";
        }
      }

      return vyber;
    }

    protected override bool VybiratZasilku(ref string reference, out int prijemce, out int druhPrepravy, out bool nove)
    {
      bool vyber = false;
      prijemce = 0;
      druhPrepravy = 0;
      nove = false;

      // Same rule as VybiratTransportniBaleni, but it requires trida_baleni 22351. Because both
      // read the same parameter, at most one of the two can return true.
      int typZasilky = Convert.ToInt32(GetParametr("trida_baleni", "0"));
      if (PodkladClassNumber != 0)
      {
        string vybirat = GetParametr("vyber_zasilek", "C");
        if (vybirat != "N" && typZasilky == 22351)
        {
          vyber = true;
          nove = vybirat == "C";
        }
      }

      return vyber;
    }
    
    protected override SwiftForm BeforeNewWmsDocument()
    {
      // Every podklad class except 0 and -2 starts the document in the "zahajeni_vychystani"
      // context.
      if (PodkladClassNumber != 0 && PodkladClassNumber != -2)
        Kontext = "zahajeni_vychystani";

      return base.BeforeNewWmsDocument();
    }

    #endregion


    #region Zpracování událostí
    /// <summary>
    /// Zpracuje uživatelské událostí
    /// </summary>
    /// <param name="closed">Příznak ukončení webové stránky</param>
    /// <param name="udalost">Událost</param>
    /// <param name="objectId">Klíč objektu</param>
    /// <param name="dic">Data objektů</param>
    /// <param name="inputParams">Vstupní parametry</param>
    /// <param name="outputParams">Výstupní parametry</param>
    /// <param name="newForm">Další web</param>
    protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
    {
      switch (objectId)
      {
        case "browse_planview":
          WmsBrowse browse = (WmsBrowse) dic[objectId];
          bool isAde;
          // The browse parses the event and returns the row value as a string. Events other than
          // the two handled below are ignored here.
          string value = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PolN, out isAde);
          switch (udalost)
          {
            case SwiftEvent.row_customed:
              if (!String.IsNullOrEmpty(value))
              {
                // The custom row button loads that plan item onto the move tab and makes it the
                // new starter.
                int starter = Convert.ToInt32(value);
                _NactiDalsiPolozku(_tabPresun, starter);
              }
              break;
            case SwiftEvent.input_changed:
              if (!String.IsNullOrEmpty(value))
              {
                // An edited row stores its item in FlowValues and opens a position selection. The
                // result returns as "VyberPlanovanePozice".
                SelectForm.Config config = new SelectForm.Config("get_umisteni", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS023027")) {UserData = FuserData()};
                int polozka = Convert.ToInt32(value);
                FlowValues.Reset("wmsPolozka", polozka);
                newForm =  new SelectForm(Sklad, Uzivatel, "VyberPlanovanePozice", config);
              }
              break;
          }

          break;

        default:
          switch (udalost)
          {
            case SwiftEvent.button_clicked:

              switch (objectId)
              {
                case "BUT_Presun":
                  newForm = NewEntryCreateStart(_tabPresun);
                  break;

                case "BUT_Doplanovat":
                  _AktualizujPlan(false);
                  break;

                case "BUT_Preplanovat":
                  _AktualizujPlan(true);
                  break;

                case "BUT_Nenalezeno":
                  // The current item is stored before the question, because the come-back reads it
                  // from FlowValues["wmsPolozka"] rather than from the tab.
                  FlowValues.Reset("wmsPolozka", _tabPresun.PolozkaWms);
                  newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022710"), "Nenalezeno", false);
                  break;

                case "BUT_Uvolnit":
                  FlowValues.Reset("wmsPolozka", _tabPresun.PolozkaWms);
                  newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022713"), "Uvolnit", false);
                  break;

                default:
                  base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams,
                    ref newForm);
                  break;
              }
              break;

            default:
              base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
              break;
          }

          break;
      }
    }

    private SwiftForm _VyberTransportnihoBaleniNove()
    {
      // Shows the tr_baleni selection with the packaging type in its user data, and adds a
      // recipient only when it is positive. When no selection applies, it falls through to
      // shipment selection.
      SwiftForm sf = null;

      string value = "";
      int prijemce;
      string typBaleni;
      bool nove;

      if (VybiratTransportniBaleni(ref value, out prijemce, out typBaleni, out nove))
      {
        SelectForm.Config config = new SelectForm.Config("tr_baleni",
          nove ? SelectForm.ButtonsEnum.OkNovyStorno : SelectForm.ButtonsEnum.OkStorno,
          true, true, true, Message.GetMessage("GatWMS022769")); // Zadejte prepravni balik
        config.UserData = FuserData();
        config.UserData.Reset("typ_baleni", typBaleni);
        if (prijemce>0)
          config.UserData.Reset("prijemce", prijemce);
        config.Reference = value;
        sf = new SelectForm(Sklad, Uzivatel, "VyberTransportnihoBaleniNove", config);
      }

      if (sf == null)
        sf = _VyberZasilkyNove();

      return sf;
    }

    private SwiftForm _VyberZasilkyNove()
    {
      SwiftForm sf = null;

      string value = "";
      int prijemce, druhPrepravy;
      bool nove;

      // When no shipment selection applies, a new shipment is linked immediately and null is
      // returned.
      if (VybiratZasilku(ref value, out prijemce, out druhPrepravy, out nove))
      {
        SelectForm.Config config = new SelectForm.Config("wms_zasilka",
          nove ? SelectForm.ButtonsEnum.OkNovyStorno : SelectForm.ButtonsEnum.OkStorno,
          true, true, true, Message.GetMessage("GatWMS023028")); // Zadejte zasilku
        config.UserData = FuserData();
        if (prijemce>0)
          config.UserData.Reset("prijemce", prijemce);
        if (druhPrepravy>0)
          config.UserData.Reset("druh_prepravy", druhPrepravy);
        config.Reference = value;
        sf = new SelectForm(Sklad, Uzivatel, "VyberZasilkyNove", config);
      }

      if (sf == null)
        _NavazatZasilku(0);

      return sf;
    }

    /// <summary>
    /// A positive zasilka links that existing shipment. 0 asks the server to create a new one. Both
    /// cases link packaging and subordinate packaging. The document is then retrieved again so that
    /// local state shows the link.
    /// </summary>
    private void _NavazatZasilku(int zasilka)
    {
      using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsDoklad, "NavazatZasilku", SlozkaWmsDoklad, true))
      {
        ksp.Initialize(new Int32Array(new int[] {WmsDoklad}), Caller.Cowley);
        if (zasilka > 0)
        {
          ksp.Params.SetItem<string>(0, "nova_zasilka", "N");
          ksp.Params.SetItem<int>(0, "zasilka", zasilka);
        }
        else
          ksp.Params.SetItem<string>(0, "nova_zasilka", "A");

        ksp.Params.SetItem<string>(0, "navazovat_baleni", "A");
        ksp.Params.SetItem<string>(0, "navazovat_podrizena_baleni", "A");

        ksp.ParamsOK = true;
        ksp.Run();
      }

      using (WmsDokladInst doklad = (WmsDokladInst)NrsInstance.GetInstance(TridaWmsDoklad, SlozkaWmsDoklad))
      {
        doklad.Retrieve(WmsDoklad);
        RefreshWmsDoklad(doklad);
      }
    }

    /// <summary>
    /// Zpracuje uživatelskou událost s vracení z formuláře
    /// </summary>
    /// <param name="flowKey">Klíč návazného objektu</param>
    /// <param name="closed">Příznak ukončení webové stránky</param>
    /// <param name="dic">Data objektů</param>
    /// <param name="inputParams">Vstupní parametry</param>
    /// <param name="newForm">Další web</param>
    protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      switch (flowKey)
      {
        case "VyberPlanovanePozice":
          if (inputParams.GetBoolean("canceled", false))
            break;

          // The picked position gets the item's full planned quantity through EditacePolozkyWms.
          int pozice = inputParams.GetInt32("value", 0);
          int polozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
          decimal pocetPlan = SqlSelect.GetAttributeDecimal(TridaWmsPolozka, polozka, "pocet_plan", AttributeTypes.ptMoney, 0);
          using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsPolozka, "EditacePolozkyWms", SlozkaWmsPolozka, true))
          {
            ksp.Initialize(polozka, Caller.Cowley);
            ksp.Params.SetItem<decimal>(0, "mnozstvi", pocetPlan);
            ksp.Params.SetItem<int>(0, "pozice", pozice);
            ksp.ParamsOK = true;
            ksp.Run();
          }

          // When the item shown on the move tab no longer exists, for example after the edit, the
          // edited item is loaded instead. The query's default of 0 counts as missing. The browse
          // always reloads afterwards.
          if (SqlSelect.GetInt32("select cislo_nonsubjektu from lcs.wms_polozka_22 where cislo_nonsubjektu = " + Format.ToSql(_tabPresun.PolozkaWms), 0) == 0)
            _NactiDalsiPolozku(_tabPresun, polozka);

          _tabPlanView.Browse.LoadData();


          break;

        case "VyberTransportnihoBaleniNove":
          if (!inputParams.GetBoolean("canceled", false))
          {
            int cislo = 0;
            // The "new" answer leaves cislo at 0, which makes _NavazatZasilku create a shipment.
            // Shipment selection then follows. A cancel closes the function.
            if (!inputParams.GetBoolean("new", false))
            {
              cislo = inputParams.GetInt32("value", 0);
            }
            _NavazatZasilku(cislo);
            newForm = _VyberZasilkyNove();
          }
          else
            closed = true;
          break;

        case "VyberZasilkyNove":
          if (!inputParams.GetBoolean("canceled", false))
          {
            int cislo = 0;
            if (!inputParams.GetBoolean("new", false))
            {
              cislo = inputParams.GetInt32("value", 0);
            }
            _NavazatZasilku(cislo);
          }
          else
            closed = true;
          break;
        case "UzavreniFunkce":
          if (inputParams.GetString("answer", "") == "NoveBaleni")
          {
            // NoveBaleni clears the current shipment and starts packaging selection again. Any
            // other answer goes to the base handler.
            Zasilka = null;
            NovaZasilka = true;
            newForm = _VyberTransportnihoBaleniNove();
          }
          else
            base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;

        case "Nenalezeno":
          switch (((Dictionary<string, object>)inputParams)["answer"] as string)
          {
            // Only "yes" marks the stored item as not found and loads the next item. "no" and
            // "cancel" change nothing.
            case "yes":
              int nenalezenaPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
              using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsPolozka, "Nenalezeno", SlozkaWmsPolozka, true))
              {
                ksp.Initialize(nenalezenaPolozka, Caller.Cowley);
                ksp.ParamsOK = true;
                ksp.Run();
              }

              ResetFormTabPage(_tabPresun);
              break;

            case "no":
            case "cancel":
              break;
          }

          break;

        case "Uvolnit":
          switch (((Dictionary<string, object>)inputParams)["answer"] as string)
          {
            // Only "yes" releases the stored item's planned quantity and loads the next item.
            case "yes":
              int uvolnenaPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
              using (INrsCowley ksp = NrsCowley.GetCowley(TridaWmsPolozka, "UvolnitPlanMnozstvi", SlozkaWmsPolozka, true))
              {
                ksp.Initialize(uvolnenaPolozka, Caller.Cowley);
                ksp.ParamsOK = true;
                ksp.Run();
              }

              ResetFormTabPage(_tabPresun);
              break;

            case "no":
            case "cancel":
              break;
          }

          break;

        default:
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }
    }
    #endregion
    
    protected override void FocusNext(FormTabPage page, bool focused)
    {
      // When focus has been placed on a box, Presun stays disabled. Otherwise Presun is enabled
      // and focused, which is the only place in this class that enables it.
      if (focused) _btnPresun.Enabled = false;
      else
      {
        _btnPresun.Enabled = true;
        FocusedObject = _btnPresun;
      }
    }
	  protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
    {
      if (tabPage.ZIA.SledovatVyrobniCislo == "V" &&
          GetParametr("zakladat_vc", "N") == "A")
        return KontrolaStavuVC.BezKontroly; //vyroba v rezimu po stavech a zakladani VC v Pc budu ignorovat vazby na VC

	    // Without the zakladat_vc exception, tracking mode "V" requires the serial number to
	    // exist, and every other mode checks it against the stock.
	    if (tabPage.ZIA.SledovatVyrobniCislo == "V")
		    return KontrolaStavuVC.Existuje;

	    return KontrolaStavuVC.JeStavem;
    }
  }
}
