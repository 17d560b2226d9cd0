/*
 * Runs a warehouse move over planned WMS items. At start it offers a selection of source documents
 * unless a WMS document already exists. Finalizace then builds three tabs: an entry tab with
 * dimension boxes and Presun/Nenalezeno/Uvolnit buttons, a plan-view browse, and a browse of
 * scanned items. _NactiDalsiPolozku calls a server procedure to fetch the next planned item and
 * loads it into the entry tab. Barcode scans and button clicks are handled in ZpracujUdalostBody,
 * and dialog answers in ZpracujUdalostComeBack, with FlowValues carrying the tab, box, code and
 * item id between the two. On closing, RealizeCheck asks before releasing items that were not
 * moved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Noris.Srv;
using Swift;
using Noris.Repo;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// FDoklad form for this move. The control fields are created in Finalizace and are used later
	/// by the event handlers. _starter is shared between _NactiDalsiPolozku and the document-wide
	/// procedure.
	/// </summary>
	[Serializable()]
	public class F22109 : FDoklad
	{
		/// <summary>
		/// Entry tab. Its PolozkaWms is the loaded planned item, and 0 means none is loaded, which
		/// makes ReLoadSelectedPage fetch the next one.
		/// </summary>
		private FormTabPage _tabPresun;
		private TabPage _tabPlanView;
		/// <summary>
		/// Disabled whenever a new item is loaded and enabled again only by FocusNext once every
		/// box is done.
		/// </summary>
		private Button _btnPresun;
		/// <summary>
		/// Always created, because _NactiDalsiPolozku sets its Enabled state, but only shown when
		/// the permission check in Finalizace passes.
		/// </summary>
		private Button _btnNenalezeno;
		private Button _btnUvolnit;
		/// <summary>
		/// Zero until a plan-view row loads an item. After that it holds that row's id and is sent
		/// as "starter" to the PresunPlanuWms procedure on each later reset.
		/// </summary>
		private int _starter;

		public F22109(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{

		}

		protected override SwiftForm Start()
		{
			return VyberVydejky();
		}

		/// <summary>
		/// Shows the document selection dialog only when no WMS document exists yet (WmsDoklad
		/// &lt;= 0) and a template folder is configured. Otherwise it goes straight to
		/// BeforeNewWmsDocument. The chosen documents come back under flow key "VyberVydejky" in
		/// ZpracujUdalostComeBack.
		/// </summary>
		protected SwiftForm VyberVydejky()
		{
			SwiftForm newForm = null;

			// A folder of "0", which is also the default, skips the dialog. A non-numeric
			// parameter makes Convert.ToInt32 throw a FormatException.
			int folder = System.Convert.ToInt32(GetParametr("vydejky_sablona_poradac", "0"));
			if (WmsDoklad <= 0 && folder > 0)
			{
				var template = Convert.ToInt32(GetParametr("vydejky_sablona", "0"));
                // MultiPanel is true when pouze_jeden_doklad is "N" or missing, so several
                // documents may be picked unless the parameter holds any other value.
                var config = new SelectForm.Config
                {
                    Nadpis = Message.GetMessage("GatWMS022772"),
                    Template = template,
                    Folder = folder,
                    MultiPanel = GetParametr("pouze_jeden_doklad", "N") == "N",
                    RowFilter = true,
                    AllowBarCodeRead = true,
                    Buttons = SelectForm.ButtonsEnum.OkStorno,
                    UserData = FuserData(),
                    AlwaysShowDialog = true
                };
                // SelectVydejky adds a check that all picked documents share one organization.
                newForm = new SelectVydejky(Sklad, Uzivatel, "VyberVydejky", config);
			}
			else
			{
				newForm = BeforeNewWmsDocument();
			}
			return newForm;
		}

		/// <summary>
		/// Builds the tabs in order: entry tab, plan view, then scanned items. The SelectedIndex =
		/// Count - 1 lines select the tab that was just added, so each of them must stay directly
		/// after its own AddChildControl.
		/// </summary>
		protected override void Finalizace()
		{
			MakePanels(true);

			_tabPresun = new FormTabPage(Message.GetMessage("GatWMS022689"), this, "O", false);
			// Every dimension box created on the entry tab gets its defaults from
			// _TabPresun_SetRichBoxEvent.
			_tabPresun.SetRichBoxEvent += new FormTabPage.OnShowTextBox(_TabPresun_SetRichBoxEvent);
			TabControl.AddChildControl(_tabPresun);

			var order = new List<SwiftDimension>();
			order.Add(SwiftDimension.PaletaCislo);
			order.Add(SwiftDimension.Zbozi);
			order.Add(SwiftDimension.Poznamka);
			order.Add(SwiftDimension.VyrCislo);
			order.Add(SwiftDimension.Sarze);
			order.Add(SwiftDimension.Umisteni1);
			// The configured ordering may reorder or extend the list. The next two lines then move
			// PocetEvidence to the end, so the quantity box is always entered last. For example,
			// [Paleta, PocetEvidence, Zbozi] becomes [Paleta, Zbozi, PocetEvidence].
			order = FFunction.NastavPoradiDimenzi(order, this);
			if (order.Contains(SwiftDimension.PocetEvidence)) order.Remove(SwiftDimension.PocetEvidence);
            order.Add(SwiftDimension.PocetEvidence);
            _tabPresun.RichBoxOrder = order;

			var _buttons1 = new Buttons(DirectionType.Horizontal, DockType.Bottom);
			_btnPresun = new Swift.Button("BUT_Presun", Message.GetMessage("GatWMS023036"));
			_buttons1.AddChildControl(_btnPresun);
            _btnNenalezeno = new Swift.Button("BUT_Nenalezeno", Message.GetMessage("GatWMS000109"));
			if (Repo.Permissions.IsPermission(22265, 22164, Config.Permissions.RunRestricted, 22628)) _buttons1.AddChildControl(_btnNenalezeno);
			_btnUvolnit = new Swift.Button("BUT_Uvolnit", Message.GetMessage("GatWMS022714"));
			_buttons1.AddChildControl(_btnUvolnit);
			_tabPresun.AddChildControl(_buttons1);

			_tabPlanView = new TabPage("TabPlanView", Message.GetMessage("GatWMS000025"), true);
			TabControl.AddChildControl(_tabPlanView);
            // Plan-view browse. Selecting a row raises row_selected, which loads that plan item
            // into the entry tab in ZpracujUdalostBody.
            var browsePlanView = new WmsBrowse("browse_planview", Sklad, "select_0", FuserData());
            browsePlanView.EnableSelecting = true;
            browsePlanView.EnableSorting = false;
            browsePlanView.ButtonCustom = false;
			_tabPlanView.AddBrowse(browsePlanView);

			if (VychoziZalozka == 0) TabControl.SelectedIndex = TabControl.Controls.Count - 1; // seznam zboží ve výdejkách

			var TabPage1 = new TabPage(Message.GetMessage("GatWMS022588"), true);
            TabPage1.AddBrowse(new WmsBrowse("browse_nasnimane", Sklad, "select_1", FuserData()));
            TabPage1.Browse.EnableSelecting = true;
			TabPage1.Browse.EnableSorting = false;
			TabPage1.Browse.ButtonDelete = false;
            // The custom button prints labels for selected rows. It is offered only when a label
            // template is configured and prehled_wms_polozka is "A" or missing.
            if (!string.IsNullOrEmpty(GetParametr("sablona_wms_polozka", "")) && GetParametr("prehled_wms_polozka", "A") == "A")
            {
                TabPage1.Browse.ButtonCustom = true;
                TabPage1.Browse.ButtonCustomLabel = Message.GetMessage("GatWMS022700");
            }
			TabControl.AddChildControl(TabPage1);

			if (VychoziZalozka == 1) TabControl.SelectedIndex = TabControl.Controls.Count - 1; // přehled naskenovaných výdejek

            // CallingTabPage must point at the selected tab before ReLoadSelectedPage loads its
            // data.
            CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
			ReLoadSelectedPage();
		}

		/// <summary>
		/// Fills each new entry-tab box from the item info in tabPage.ZIA. bezKontrolyDimenzi is
		/// true when bez_kontroly_dimenzi is "N" or missing. In that case location, dates, and the
		/// boxes whose item flag is "A" start out Confirmed. Dimensions without a case here keep
		/// whatever defaults the box already has.
		/// </summary>
		private void _TabPresun_SetRichBoxEvent(FormTabPage tabPage, RichBox rb)
		{
			rb.PinAble = false;

			bool bezKontrolyDimenzi = GetParametr("bez_kontroly_dimenzi", "N") == "N";
			SwiftDimension s = rb.Key;

			decimal pocetPlan;

			switch (s)
			{
				case SwiftDimension.PaletaCislo:
					// The pallet box accepts text only when the item's extra info flags ext_pallet
					// as "A". It is prefilled with ZIA.String1 and always left unconfirmed.
					rb.HasText = tabPage.ExtInfo.GetItemString(0, "ext_pallet", "") == "A";
					rb.Text = tabPage.ZIA.String1;
					rb.Confirmed = false;
					rb.Label = "Paleta";
					break;
				case SwiftDimension.Poznamka:
					if (tabPage.ExtInfo != null)
					{
						// Only this case checks ExtInfo for null. The note turns green when
						// ext_kk_in_green is "A".
						if (tabPage.ExtInfo.GetItemString(0, "ext_kk_in_green", "") == "A") rb.NoteColor = Color.Green;
						rb.Note = tabPage.ExtInfo.GetItemString(0, "ext_info", "");
					}
					break;
				case SwiftDimension.Zbozi:
					rb.HasText = true;
					rb.DefaultText = tabPage.ZIA.Reference;
					rb.DefaultSubject = tabPage.ZIA.CisloSubjektu;
					rb.Confirmed = true;
					break;
				case SwiftDimension.Umisteni1:

					rb.HasText = true;
					rb.DefaultText = tabPage.ZIA.Umisteni1Refer;
					rb.DefaultSubject = tabPage.ZIA.Umisteni1;
					rb.Label = Message.GetMessage("GatWMS000104");
					rb.Confirmed = bezKontrolyDimenzi;
					break;
				case SwiftDimension.Sarze:

					// Batch entry is offered unless the item's batch-tracking flag is "N". Serial
					// numbers at 166 use the same rule.
					rb.HasText = tabPage.ZIA.SledovatVyrobniSarzi != "N";
					rb.DefaultText = tabPage.ZIA.SarzeRefer;
					rb.DefaultSubject = tabPage.ZIA.Sarze;
					rb.Confirmed = bezKontrolyDimenzi;
					break;
				case SwiftDimension.VyrCislo:

					rb.HasText = tabPage.ZIA.SledovatVyrobniCislo != "N";
					rb.DefaultText = tabPage.ZIA.VyrobniCisloRefer;
					rb.DefaultSubject = tabPage.ZIA.VyrobniCislo;

					// A serial number is preconfirmed only when both the setting allows it and the
					// item requires a serial number ("A").
					rb.Confirmed = (bezKontrolyDimenzi && (tabPage.ZIA.PovinneVyrobniCislo == "A"));
					break;
				case SwiftDimension.PocetEvidence:
                    if (GetParametr("rychle_potvrzovani_mnozstvi", "N") == "A") rb.QuickConfirm = true;
					// Plan quantity is kept in base units and shown in evidence units. For
					// example, PocetPlan 24 with PrepocetMj 12 gives a default of 2. A PrepocetMj
					// of 0 throws DivideByZeroException here.
					pocetPlan = tabPage.ZIA.PocetPlan / tabPage.ZIA.PrepocetMj;
					rb.DefaultText = Services.DecimalOn2Digits(pocetPlan);
					rb.DefaultSubject = 0;
					rb.Confirmed = false;
					break;
				case SwiftDimension.CenaZaJednotku:

					rb.DefaultText = Services.DecimalOn2Digits(tabPage.ZIA.CenaJednotka);
					rb.DefaultSubject = 0;
					rb.Confirmed = (tabPage.ZIA.PovinnaCenaZaJednotku == "A") & bezKontrolyDimenzi;
					break;
				case SwiftDimension.PouzitDo:

					if (tabPage.ZIA.Expirace.HasValue)
					{
						// Dates are shown as day.month.year without leading zeros. Without a value
						// the box keeps its own defaults.
						rb.DefaultText = tabPage.ZIA.Expirace.Value.ToString("d.M.yyyy");
						rb.DefaultSubject = 0;
						rb.Confirmed = bezKontrolyDimenzi;
					}
					break;
				case SwiftDimension.Vyrobeno:

					if (tabPage.ZIA.DatumVyroby.HasValue)
					{
						rb.DefaultText = tabPage.ZIA.DatumVyroby.Value.ToString("d.M.yyyy");
						rb.DefaultSubject = 0;
						rb.Confirmed = bezKontrolyDimenzi;
					}
					break;
				case SwiftDimension.JakostZbozi:
					rb.DefaultText = tabPage.ZIA.JakostRefer;
					rb.DefaultSubject = tabPage.ZIA.Jakost;
					rb.Confirmed = ((tabPage.ZIA.PovinnaJakost == "A") & bezKontrolyDimenzi);
					break;
				case SwiftDimension.Uzivatelskeid1:
					rb.DefaultText = tabPage.ZIA.UzId1Refer;
					rb.DefaultSubject = tabPage.ZIA.UzId1;
					rb.Confirmed = (tabPage.ZIA.PovinneUzId1 == "A") & bezKontrolyDimenzi;
					break;
				case SwiftDimension.Uzivatelskeid2:
					rb.DefaultText = tabPage.ZIA.UzId2Refer;
					rb.DefaultSubject = 0;
					rb.Confirmed = (tabPage.ZIA.PovinneUzId2 == "A") & bezKontrolyDimenzi;
					break;
				case SwiftDimension.VariantaZbozi:
					rb.DefaultText = tabPage.ZIA.VariantaRefer;
					rb.DefaultSubject = tabPage.ZIA.Varianta;
					rb.Confirmed = ((tabPage.ZIA.PovinnaVarianta == "A") & bezKontrolyDimenzi);
					break;
				case SwiftDimension.Zakazka:
					rb.DefaultText = tabPage.ZIA.ZakazkaRefer;
					rb.DefaultSubject = tabPage.ZIA.Zakazka;
					rb.Confirmed = (tabPage.ZIA.PovinnaZakazka == "A") & bezKontrolyDimenzi;
					break;
			}
		}

        /// <summary>
        /// After the goods code is scanned, reloads the item info for that goods at the current
        /// location and writes the resolved goods number back through zbozi. It then refills every
        /// other editable, text-bearing box from fresh defaults.
        /// </summary>
        protected override void ProcessBarCodeZbozi(FormTabPage formTabPage, ref int zbozi, int zdroj, int objekt)
        {
            int umisteni1 = formTabPage.RichBoxExists(SwiftDimension.Umisteni1) ? formTabPage.WmsRichBoxy[SwiftDimension.Umisteni1].Subject : 0;
            // The pallet text is captured before the refill loop, which may overwrite that box. It
            // is re-applied at the end.
            string paletaCislo = formTabPage.RichBoxExists(SwiftDimension.PaletaCislo) ? formTabPage.WmsRichBoxy[SwiftDimension.PaletaCislo].Text : "";

            ZboziInfoArgs ZIA;
            Datastore ds;
            FormTabPage.GetZboziInfo(zbozi, zdroj, 0, TypMerneJednotky.Zakladni, out ZIA, formTabPage.TypPolozky, CisloFunkceWms, 0, "N", WmsDoklad, formTabPage.SkladPolozka, umisteni1, out ds);

            zbozi = ZIA.CisloSubjektu; // shodně se skenem
            foreach (SwiftDimension key in formTabPage.WmsRichBoxy.Keys)
            {
                RichBox rb = formTabPage.WmsRichBoxy[key];
                if (key != SwiftDimension.Zbozi && key != SwiftDimension.Umisteni1 && rb.HasText && !rb.ReadOnly)
                {
                    // Defaults are computed on a copy, so a box is changed only when the copy
                    // validates.
                    RichBox r = new RichBox(rb);
                    BaseDefaults(ZIA, r);
                    if (r.IsValidated)
                    {
                        // A quantity default of 0 or less is not written. For example, a default
                        // of "0" leaves the quantity the user already typed.
                        if (r.Key != SwiftDimension.PocetEvidence || Services.ConvertToDecimal(r.Text) > 0)
                        {
                            rb.Text = r.Text;
                            rb.Subject = r.Subject;
                            SetTextAndValidate(rb, formTabPage, rb.Text);
                        }
                    }
                }
            }
            if(!string.IsNullOrEmpty(paletaCislo)) SetTextAndValidate(formTabPage.WmsRichBoxy[SwiftDimension.PaletaCislo], formTabPage, paletaCislo);
        }

		/// <summary>
		/// Runs the base validation first. For the pallet box it then reports GatWMS022805 when a
		/// non-blank text is not an integer. For example, "12A" is reported, while "" and "120"
		/// pass.
		/// </summary>
		protected override bool RichBoxValidate(RichBox rb, FormTabPage tabPage, DataRow dataRow)
		{
			bool pokracuj = base.RichBoxValidate(rb, tabPage, dataRow);

			string s;
            switch (rb.Key)
			{
				case SwiftDimension.PaletaCislo:
					s = rb.Text;
					// When a data row is supplied, its column 1 is checked instead of the typed
					// text.
					if (dataRow != null) s = Datastore.GetItemString(dataRow, 1); //aby to fungovalo i v cteciku
					int palOutNum;
					if (!string.IsNullOrWhiteSpace(s) && !int.TryParse(s, out palOutNum)) Message.Error("GatWMS022805");
					break;
				default: // nic kontrolovat není potřeba
					break;
			}

			return pokracuj;
		}

		/// <summary>
		/// A reset always uses nonsubjekt 0, so the next item comes from the document-wide
		/// PresunPlanuWms procedure.
		/// </summary>
		protected override void ResetFormTabPage(FormTabPage tabPage)
		{
			_NactiDalsiPolozku(tabPage, 0);
		}

		/// <summary>
		/// With nonsubjekt &gt; 0, runs PresunPolozkyPlanu for that one plan item. Otherwise it
		/// runs PresunPlanuWms for the whole document. Only the first returned id is loaded. When
		/// nothing is returned, the tab shows a single red note box instead of dimension boxes.
		/// </summary>
		private void _NactiDalsiPolozku(FormTabPage tabPage, int nonsubjekt)
		{
			CallingTabPage = null;
			Int32Array resultSet;
			Datastore dsOut;

			if (nonsubjekt > 0)
			{
				using (var cwl = NrsCowley.GetCowley(22265, "PresunPolozkyPlanu", 22164))
				{
					cwl.Initialize(nonsubjekt, Caller.Cowley);
					cwl.ParamsOK = true;
					cwl.Run();
					resultSet = cwl.ResultSet;
					dsOut = cwl.OutputParams;
				}
			}
			else
			{
                using (var cwl = NrsCowley.GetCowley(22264, "PresunPlanuWms", 22163))
				{
					// allDoneWarning is passed as false to this procedure.
					cwl.UserData.Add("starter", _starter);
					cwl.UserData.Add("allDoneWarning", false);
					cwl.Initialize(WmsDoklad, Caller.Cowley);
					cwl.ParamsOK = true;
					cwl.Run();
					resultSet = cwl.ResultSet;
					dsOut = cwl.OutputParams;
				}
			}

			// The previous item and its boxes are cleared first, so an empty result leaves only
			// the note box.
			tabPage.ResetPolozkyWms();
			tabPage.SmazWmsBoxy();
			int wmsPolozka = 0;
			// All three buttons start disabled. Nenalezeno and Uvolnit are enabled only when an
			// item is loaded, and Presun only through FocusNext.
			_btnPresun.Enabled = false;
			_btnUvolnit.Enabled = false;
			_btnNenalezeno.Enabled = false;
			if (resultSet.Count > 0)
			{
				wmsPolozka = ((Int32Array)resultSet)[0];
				NactiPolozkuWmSkEditaci(tabPage, wmsPolozka, GetTypMerneJednotky(), false, WmsDoklad, CisloFunkceWms);
                _btnUvolnit.Enabled = true;
                _btnNenalezeno.Enabled = true;
                // Only a plan-view pick remembers its id in _starter and switches to the entry
                // tab. A reset keeps the previous _starter.
                if (nonsubjekt > 0)
				{
					_starter = nonsubjekt;
					VyberTabPage(tabPage);
				}
			}
			else
			{
				RichBox newRb = tabPage.CreateWmsBox(SwiftDimension.Poznamka);
				newRb.NoteColor = Color.Red;
                newRb.Note = Message.GetMessage("GatWMS022084");
				newRb.HasNote = true;
				newRb.HasText = false;
			}
		}

		/// <summary>
		/// Converts the typed quantity to base units: Pocet = PocetJednotka * PrepocetMj, so 2 with
		/// factor 12 gives 24. It reports an error when the result is 0 or less, or when the stock
		/// found by MnozstviNaRozpadu is lower. For example, Pocet 24 against Stavem 20 is reported
		/// with both amounts and the base unit. Finally it hands over to NewEntryCreateStop.
		/// </summary>
		protected override SwiftForm NewEntryParsePocet(FormTabPage tabPage)
		{
			SwiftForm newForm = null;

			// Any extra quantity from an earlier entry is reset.
			tabPage.PocetNavic = 0;
			tabPage.PocetJednotka = Services.ConvertToDecimal(tabPage.WmsRichBoxy[SwiftDimension.PocetEvidence].Text);
            tabPage.Pocet = tabPage.PocetJednotka * tabPage.ZIA.PrepocetMj;

			if (tabPage.Pocet <= 0) Message.Error("GatWMS022610");

			// kontrola dostatku
			var rozpad = new Rozpad(tabPage);
			MnozstviRozpad rpd;
			Services.MnozstviNaRozpadu(Caller.Cowley, rozpad, out rpd);
			if (rpd.Stavem < tabPage.Pocet)
                Message.Error("GatWMS023018", tabPage.WmsRichBoxy[SwiftDimension.Zbozi].Text, Services.DecimalOn2Digits(tabPage.Pocet) + tabPage.ZIA.MjZakladRefer, Services.DecimalOn2Digits(rpd.Stavem) + tabPage.ZIA.MjZakladRefer);
			// newForm is still null at this point, so NewEntryCreateStop supplies the result.
			if (newForm == null) newForm = NewEntryCreateStop(tabPage);
			return newForm as SwiftForm;

		}

		/// <summary>
		/// Cancel is offered only when povolit_storno is "A" or missing and the
		/// pocet_realizovano_presunuto query returns no row or a first value of 0.
		/// </summary>
		protected override bool ShowStornoOnClosing()
		{
			bool showStorno = false;
			if (GetParametr("povolit_storno", "A") == "A")
			{
				Datastore dsI;
				KeyValueList dsIOut;
				dsI = GetDataCwl.GetDatastore(Caller.Cowley, "pocet_realizovano_presunuto",FuserData(), null, null, out dsIOut);
				if (dsI.RowCount() == 0 || dsI.GetItemInt32(0, 0) == 0) showStorno = true;
			}
			return showStorno;
		}

		protected override bool ShowDalsiOnClosing()
		{
			return false;
		}

		/// <summary>
		/// Continues the RealizeCheck question. Any answer not marked canceled runs the
		/// UvolneniPlanovanychPolozek procedure on the document and then RealizeCheckReturn. A
		/// cancel leaves everything as it is.
		/// </summary>
		protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			closed = true;

			switch (flowKey)
			{
				case "RealizeCheck":

					if (inputParams.GetBoolean("canceled", false)) { closed = true; break; }
					using (var cwl = NrsCowley.GetCowley(22264, "UvolneniPlanovanychPolozek", 22163))
					{
						cwl.Initialize(WmsDoklad, Caller.Cowley);
						cwl.ParamsOK = true;
						cwl.Run();
					}
					newForm = RealizeCheckReturn();

					break;
				default:
                    base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		/// <summary>
		/// Requires exactly one row from nepresunuto_plan and otherwise reports an error naming the
		/// source document. A positive first value opens a question whose answer returns through
		/// CloseDialog_ComeBackEvent. A value of 0 goes straight to RealizeCheckReturn.
		/// </summary>
		protected override SwiftForm RealizeCheck()
		{
			SwiftForm newForm = null;

			Datastore ds;
			KeyValueList dsOut;
			ds = GetDataCwl.GetDatastore(Caller.Cowley, "nepresunuto_plan", FuserData(), null, null, out dsOut);

            if (ds.RowCount() != 1) Message.Error("GatWMS023015", SqlSelect.GetReference(Podklad));
            else if (ds.GetItemInt32(0, 0, 0) > 0)
				newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022530"), "RealizeCheck", true);

			if (newForm == null) newForm = RealizeCheckReturn();

			return newForm as SwiftForm;
		}

		/// <summary>
		/// Reloads the browse on the selected tab and moves focus to it if focus sits on another
		/// tab. On the entry tab, it loads the next item when none is loaded, and otherwise focuses
		/// the first box that is not valid.
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			TabPage tp = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
			if (tp != null)
				if (tp.Browse != null)
				{
					tp.Browse.LoadData();
					// This line and the entry-tab check below both guard on the focus being on
					// another page of this tab control.
					if (TabControl.ContainsControl(FocusedObject) && !tp.ContainsControl(FocusedObject)) FocusedObject = tp.Browse;
				}
			if (TabControl.Controls[TabControl.SelectedIndex] == _tabPresun)
			{
                if (_tabPresun.PolozkaWms == 0) ResetFormTabPage(_tabPresun);
				else if (TabControl.ContainsControl(FocusedObject) && !_tabPresun.ContainsControl(FocusedObject)) FocusToFirstNonValid(_tabPresun);
			}
		}

        /// <summary>
        /// Prints labels right after saving only when the item's extra info has ext_auto_print "A".
        /// Otherwise it opens OnlineInventura. Both paths use the first saved item, so polozky must
        /// not be empty.
        /// </summary>
        protected override SwiftForm TiskPolozkyPoUlozeni(FormTabPage tabPage, Int32Array polozky)
        {
            SwiftForm newForm = null;
            if (tabPage.ExtInfo.GetItemString(0, "ext_auto_print", "N") == "A")
            {
                FlowValues.Reset("wmsPolozka", polozky[0]);
                int pocetKopii = System.Convert.ToInt32(GetParametr("pocet_kopii_wms_polozka", "1"));
                int sablona = System.Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
                string tiskarna = GetParametr("tiskarna_wms_polozka", "");
                newForm = new FTiskStitkuMT(Sklad, Uzivatel, "TiskPolozkyPoUlozeni", sablona, tiskarna, pocetKopii, polozky, true, false);
            }
            if (newForm == null) newForm = OnlineInventura(polozky[0]);

            return newForm;
        }

		/// <summary>
		/// Routes events by object: the scanned-items browse, the plan-view browse, and otherwise
		/// scans and button clicks.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (objectId)
			{
                case "browse_nasnimane":
                    var browse = dic[objectId] as WmsBrowse;
                    bool handled = false;
                    // The browse returns the chosen row ids joined by '~'. For example, "15~27"
                    // becomes [15, 27].
                    string rowIds = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.NoDimension, ref handled);
                    var wmsPolozky = new Int32Array();
                    if (!string.IsNullOrEmpty(rowIds))
                    {
                        var parts = rowIds.Split('~');
                        foreach (string part in parts)
                        {
                            wmsPolozky.Add(Convert.ToInt32(part));
                        }
                    }
                    switch (udalost)
                    {
                        // With no selected rows, the custom button does nothing.
                        case SwiftEvent.row_customed:
                            if (wmsPolozky.Count > 0)
                            {
                                int pocetKopii = System.Convert.ToInt32(GetParametr("pocet_kopii_wms_polozka", "1"));
                                int sablona = System.Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
                                string tiskarna = GetParametr("tiskarna_wms_polozka", "");
                                newForm = new FTiskStitkuMT(Sklad, Uzivatel, "TiskWmsPolozkyPrehled", sablona, tiskarna, pocetKopii, wmsPolozky, true, false);
                            }
                            break;
                        default:
				            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
					break;
                case "browse_planview":
                    var bpv = dic[objectId] as WmsBrowse;
                    bool handledHere = false;
                    // For row_selected this is a single plan item id, which loads only that item
                    // into the entry tab. Other events on this browse are not passed to the base
                    // class.
                    string planIds = bpv.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.NoDimension, ref handledHere);
                    switch (udalost)
                    {
                        case SwiftEvent.row_selected:
                            int starter;
                            if (!string.IsNullOrEmpty(planIds))
                            {
                                starter = Convert.ToInt32(planIds);
                                _NactiDalsiPolozku(_tabPresun, starter);
                            }
                            break;
                    }
                    break;
				default:
					switch (udalost)
					{
						case SwiftEvent.code_scanned:

							// A scan is handled here only on an entry tab with a focused box.
							// Without a focused box a warning is shown. A tab of another type goes
							// to the base class.
							FormTabPage pg = TabControl.Controls[TabControl.SelectedIndex] as FormTabPage;
							if (pg != null)
							{

								RichBox rb = FocusedObject as RichBox;
								if (rb != null)
								{

									string kod_cti = inputParams.GetItemString(0, "code_value", "");
									string kod_typ = inputParams.GetItemString(0, "code_type", "");

									// Stored for the "GetZbozi" continuation in
									// ZpracujUdalostComeBack, in case a selection dialog
									// interrupts the flow.
									FlowValues.Reset("FormTabPage", pg);
									FlowValues.Reset("WmsRichBox", rb);

									if (rb.Key == SwiftDimension.Zbozi)
									{
										string pomoc = kod_cti;

										// With a known code type, only the goods part of the
										// barcode is used for the lookup.
										if (!string.IsNullOrEmpty(kod_typ))
										{

											DataTable pomoc1 = ParsovaniCarovehoKoduCwl.GetCodeParts(kod_typ, kod_cti, rb.Key, Sklad, Caller.Cowley).DefaultView.ToTable();
											pomoc = ParsovaniCarovehoKoduCwl.FindCodePart(rb.Key, pomoc1, true);
										}

										// Pokud nenajde zboží, zkusí najít plánovaný doklad, ze kterého zboží načte plán
										FlowValues.Reset("NovyPlan", true);
										// The raw code and type are kept so the goods box can be
										// validated again after a plan switch.
										FlowValues.Reset("CodeValue", kod_cti);
										FlowValues.Reset("CodeType", kod_typ);
										SelectForm frmOut;
										DataRow drOut = FDoklad.GetZbozi(Sklad, Uzivatel, "GetZbozi", pomoc, FuserData(), out frmOut);
										// No dialog means the goods were found directly. A dialog
										// is returned as newForm, and the flow continues under
										// "GetZbozi".
										if (frmOut == null)
										{
											int zdroj = (int)drOut[0];
											// When the scanned goods differ from the loaded item's
											// goods, it looks for a plan by that source. Exactly
											// one hit loads that plan item, restores the pallet
											// text and validates the scan on the new goods box.
											// Zero or several hits validate the scan on the
											// current item.
											if (zdroj != rb.DefaultSubject)
											{
												KeyValueList lc = FuserData();
												lc.Reset("zdroj", zdroj);
												var dsI = GetDataCwl.GetDatastore(Caller.Cowley, "mt_najdi_plan_dle_zdroje", lc, null, null, out lc);
												if (dsI.RowCount() == 1)
												{
                                                    string paletaCislo = pg.RichBoxExists(SwiftDimension.PaletaCislo) ? pg.WmsRichBoxy[SwiftDimension.PaletaCislo].Text : "";
													_NactiDalsiPolozku(pg, dsI.GetItemInt32(0, 0));
                                                    if(!string.IsNullOrEmpty(paletaCislo)) SetTextAndValidate(pg.WmsRichBoxy[SwiftDimension.PaletaCislo], pg, paletaCislo);
													newForm = RichBoxValidating(pg.WmsRichBoxy[SwiftDimension.Zbozi], pg, kod_cti, kod_typ);
												}
												else newForm = RichBoxValidating(rb, pg, kod_cti, kod_typ);
											}
											else newForm = RichBoxValidating(rb, pg, kod_cti, kod_typ);
										}
										else
										{
											newForm = frmOut;
										}
									}
									else newForm = RichBoxValidating(rb, pg, kod_cti, kod_typ);
								}
								else Message.Warning("GatWMS023302");
							}
							else base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
							break;
						case SwiftEvent.button_clicked:

							switch (objectId)
							{
								case "BUT_Presun":
									// Presun starts saving the entry tab. Nenalezeno and Uvolnit
									// store the item id and ask for confirmation, which returns
									// through ZpracujUdalostComeBack.
									newForm = NewEntryCreateStart(_tabPresun);
									break;
								case "BUT_Nenalezeno":
									FlowValues.Reset("wmsPolozka", _tabPresun.PolozkaWms);
									newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022710"), "Nenalezeno", false);
									break;
								case "BUT_Uvolnit":
									FlowValues.Reset("wmsPolozka", _tabPresun.PolozkaWms);
									newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022713"), "Uvolnit", false);
									break;
								default:
									base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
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

		/// <summary>
		/// Continues dialogs by flow key. Several branches rely on FlowValues stored when the
		/// dialog was opened in ZpracujUdalostBody.
		/// </summary>
		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			object val;

			switch (flowKey)
			{
				case "GetZbozi":

					// A chosen row is handled here only when the NovyPlan flag was set during a
					// scan. It then repeats the plan-by-source switch from the direct scan path.
					// All other outcomes go to the base class.
					if (!inputParams.GetBoolean("canceled", false) && inputParams.TryGetValue("datarow", out val))
					{
						if (FlowValues.ContainsKey("NovyPlan"))
						{
							FormTabPage formTabPage = (FormTabPage)FlowValues["FormTabPage"];
							RichBox rb = (RichBox)FlowValues["WmsRichBox"];

							DataRow dr = (DataRow)val;
							int zdroj = (int)dr[0];
							if (zdroj != rb.DefaultSubject)
							{
								KeyValueList lc = FuserData();
								lc.Reset("zdroj", zdroj);
								var ds = GetDataCwl.GetDatastore(Caller.Cowley, "mt_najdi_plan_dle_zdroje",lc,null,null,out lc);
								if (ds.RowCount() == 1)
								{
                                    string paletaCislo = formTabPage.RichBoxExists(SwiftDimension.PaletaCislo) ? formTabPage.WmsRichBoxy[SwiftDimension.PaletaCislo].Text : "";
									_NactiDalsiPolozku(formTabPage, ds.GetItemInt32(0, 0));
                                    if (!string.IsNullOrEmpty(paletaCislo)) SetTextAndValidate(formTabPage.WmsRichBoxy[SwiftDimension.PaletaCislo], formTabPage, paletaCislo);
									string kod_cti = FlowValues["CodeValue"].ToString();
									string kod_typ = FlowValues["CodeType"].ToString();
									newForm = RichBoxValidating(formTabPage.WmsRichBoxy[SwiftDimension.Zbozi], formTabPage, kod_cti, kod_typ);

								}
								else base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
							}
							else base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
						}
						else base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					}

					break;
				case "Nenalezeno":

					// Only "yes" runs the Nenalezeno procedure on the stored item and then loads
					// the next item. Any other answer changes nothing.
					switch (inputParams["answer"] as string)
					{
						case "yes":

							int wmsPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
							using (var cwl = NrsCowley.GetCowley(22265, "Nenalezeno", 22164))
							{
								cwl.Initialize(wmsPolozka, Caller.Cowley);
								cwl.ParamsOK = true;
								cwl.Run();
							}
                            ResetFormTabPage(_tabPresun);
							break;
						case "no":
						case "cancel":
						default:
							break;
					}
					break;
				case "Uvolnit":
					// Same pattern as Nenalezeno, but runs UvolnitPlanMnozstvi.
					switch (inputParams["answer"] as string)
					{
						case "yes":

							int wmsPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
							using (var cwl = NrsCowley.GetCowley(22265, "UvolnitPlanMnozstvi", 22164))
							{
								cwl.Initialize(wmsPolozka, Caller.Cowley);
								cwl.ParamsOK = true;
								cwl.Run();
							}

                            ResetFormTabPage(_tabPresun);
							break;
						case "no":
						case "cancel":
						default:
							break;
					}
					break;
                case "VyberVydejky":
                    // Cancelling the document selection closes the form.
                    if (inputParams.GetBoolean("canceled", false)) { closed = true; break; }
                    PodkladoveDoklady = (Int32Array)inputParams.Get("values", null);
                    // The organization is taken from the header of the first chosen document.
                    // SelectVydejky already requires every pick to share it.
                    Organizace = SqlSelect.GetInt32("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = " + Format.ToSql(PodkladoveDoklady[0]));
                    newForm = BeforeNewWmsDocument();
                    break;
                case "TiskWmsPolozkyPrehled":
                    // Nothing follows the label print from the overview browse.
                    break;
                default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		/// <summary>
		/// focused true disables Presun. false enables it and moves focus onto it, so the user can
		/// confirm the move.
		/// </summary>
		protected override void FocusNext(FormTabPage page, bool focused)
		{
			// prejde na tlacitko
			if (focused) _btnPresun.Enabled = false;
			else
			{
				_btnPresun.Enabled = true;
				FocusedObject = _btnPresun;
			}
		}

		protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
		{

			// Serial-tracking flag "V" only requires the serial number to exist. Every other flag
			// requires it to be in stock.
			if (tabPage.ZIA.SledovatVyrobniCislo == "V") return KontrolaStavuVC.Existuje;
			return KontrolaStavuVC.JeStavem;

		}

        /// <summary>
        /// Document picker that, in multi-panel mode, allows one added document per event and
        /// requires all picked documents to share one organization.
        /// </summary>
        [Serializable()]
        class SelectVydejky : SelectForm
        {
            /// <summary>
            /// 0 means no organization is fixed yet. It is reset when the selection becomes empty.
            /// </summary>
            private int _organizaceVydejka = 0;

            public SelectVydejky(int sklad, int uzivatel, string flowKey, Config config)
                : base(sklad, uzivatel, flowKey, config)
            {

            }

            /// <summary>
            /// Compares the selected-row count before (p1) and after (p2) the base handling. Adding
            /// more than one row at once is reported. For the first pick (0 to 1), the organization
            /// of values[0] is remembered. For a later pick, a different organization is reported.
            /// </summary>
            protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
            {
                if(MultiPanel) 
                {
                    Selected.LoadData();
                    int p1 = Selected.DataStore.RowCount();
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    int p2 = Selected.DataStore.RowCount();
                    if (p1 > 0 && p2 == 0) _organizaceVydejka = 0;
                    if (p2 - p1 > 1) Message.Error(Message.GetMessage("GatWMS022611"));
                    if (p2 > p1)
                    {
                        Int32Array values = outputParams["values"] as Int32Array;
                        int org = SqlSelect.GetInt32("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = " + Format.ToSql(values[0]));
                        if (_organizaceVydejka == 0 && p2 == 1) _organizaceVydejka = org;
                        else if (_organizaceVydejka != org) Message.Error(Message.GetMessage("GatWMS022789"));
                    }
                }
                else base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
            }
        }
	}
}
