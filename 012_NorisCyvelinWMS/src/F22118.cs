/*
 * Two scanner forms for receiving goods into a WMS document, both built on FDoklad. Each scan or
 * typed code is reduced to an item code by ParsovaniCarovehoKoduCwl.GetCodePart and resolved
 * through _SelectZbozi, either at once or through a selection form whose answer returns under
 * "SelectZbozi". _ZalozPolozku then adds a line with quantity 1, and ReLoadSelectedPage shows that
 * line in the header. Editing "pocet" writes the quantity back to the current line, whose key each
 * class keeps in _polozka. F22118 also ties its document to another open document through relation
 * 24716, which is written on creation, removed on cancel and re-read on every reload; F22117
 * checks each line's location against Umisteni1.
 */
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;


namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// kumulovaná příjemka
	/// </summary>
	[Serializable()] 
	public class F22118 : FDoklad
	{
		int _kumulovanydoklad = 0; // klic kumulovaneho dokladu
		/// <summary>
		/// Key of the line shown in the header (cislo_nonsubjektu of wms_polozka_22); 0 means no
		/// line is selected, and ReLoadSelectedPage then leaves the header labels empty and the
		/// quantity input hidden.
		/// </summary>
		int _polozka = 0;
		Input _inputBox;
		TabPage _page0;
		TabPage _page1;
		TabPage _page2;

		Label _radek;
		Label _zbozi;
		Label _nazev;
		Input _pocet;

		/// <summary>
		/// Set by ReLoadSelectedPage when the paired line reports pocet_navic above zero; _Reload
		/// then turns it into the warning sound.
		/// </summary>
		bool _prebytek;

		public F22118(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
		{

		}

		//!!! nemazat!!! V derivátech se musí povolit, aby se uložil rozpracovaný doklad:
		protected override bool HledatRozpracovane()
		{
			return false;
		}

		/// <summary>
		/// Both keys are cleared first, so a reused form starts with no line and no link. When the
		/// user has no open document for this function and the parameter slepa_kontrola is "N" (its
		/// default), a selection of documents in state 'Z' is offered. Those documents come from
		/// warehouses the user may use and from functions with standardni_funkce 22120, and the
		/// answer returns under "select_kumulovany_doklad". When an open document exists, its link
		/// is recovered from relation 24716 instead.
		/// </summary>
		protected override SwiftForm Start()
		{
			SwiftForm newForm = null;
			_kumulovanydoklad = 0;
			_polozka = 0;
			_NajdiWmsDklad();
			if (WmsDoklad == 0)
			{
				if (GetParametr("slepa_kontrola", "N") == "N")
				{
					string selSql =
					@"SELECT 
d.cislo_nonsubjektu, sklad.reference_subjektu AS 'Sklad', d.datum_vzniku AS 'Datum'
FROM lcs.wms_doklad_22 d
JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu = d.wms_funkce
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) s ON s.cislo_subjektu = d.sklad
JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = d.sklad
WHERE d.stav = 'Z' and f.standardni_funkce = 22120
ORDER BY 2, 3
";
					var cfg = new SelectForm.Config(selSql, SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr kumulovaného dokladu") { UserData = FuserData() };
					newForm = new SelectForm(Sklad, Uzivatel, "select_kumulovany_doklad", cfg);
				}
			}
			else
			{
				Int32Array related;
				if (SqlSelect.GetRecordsForRelation(24716, WmsDoklad, RelationSide.Right, out related) > 0)
					_kumulovanydoklad = related[0];
			}
			// Reached when a document was found, or when slepa_kontrola is not "N", which skips
			// the selection entirely.
			if (newForm == null)
				newForm = base.Start();
			return newForm;
		}

		/// <summary>
		/// Builds the header (scan box, line, goods and name labels, quantity input) and three
		/// browses: only "Načteno" allows row selection, which feeds row_selected. "Zbývá" and
		/// "Navíc" are added here but removed again by ReLoadSelectedPage when no link exists.
		/// </summary>
		protected override void Finalizace()
		{
			MakePanels(true);
			var userData = FuserData();

			Inputs firstPageHead = new Inputs(PositionType.Left);
			// zadání obj
			_inputBox = new Input("input_box");
			_inputBox.TriggerInputChanged = true;
			_inputBox.ClearButton = true;
			_inputBox.SelectAll = false;
			firstPageHead.AddChildControl(_inputBox);

			Head.AddChildControl(firstPageHead);


			_radek = new Label("radek", "");
			_radek.TextColor = Color.Blue;
			_radek.Bold = true;
			Head.AddChildControl(_radek);
			_zbozi = new Label("zbozi", "Zboží");
			_zbozi.TextColor = Color.DarkRed;
			_zbozi.Bold = true;
			Head.AddChildControl(_zbozi);
			_nazev = new Label("nazev", "Název");
			_nazev.TextColor = Color.DarkRed;
			Head.AddChildControl(_nazev);

			Inputs head2 = new Inputs(PositionType.Top, 30);

			_pocet = new Input("pocet", "Počet");
			_pocet.LabelColor = Color.DarkGreen;
			_pocet.TriggerInputChanged = true;
			head2.AddChildControl(_pocet);
			Head.AddChildControl(head2);

			_page0 = new TabPage("Načteno", true);
			WmsBrowse browse = new WmsBrowse("browse_0", Sklad, "select_0", userData)
			{
				EnableSelecting = true,
				EnableSorting = false
			};

			_page0.AddBrowse(browse);
			TabControl.AddTabPage(_page0);
			_page1 = new TabPage("Zbývá", true);
			WmsBrowse browse1 = new WmsBrowse("browse_1", Sklad, "select_1", userData)
			{
				EnableSelecting = false,
				EnableSorting = true
			};
				
			_page1.AddBrowse(browse1);
			TabControl.AddTabPage(_page1);
			_page2 = new TabPage("Navíc", true);
			WmsBrowse browse2 = new WmsBrowse("browse_2", Sklad, "select_2", userData)
			{ 
				EnableSelecting = false, 
				EnableSorting = true 
			};

			_page2.AddBrowse(browse2);
			TabControl.AddTabPage(_page2);

			// focus na počátek:
			FocusedObject = _inputBox;
			ReLoadSelectedPage();
		}

		/// <summary>
		/// The link row stores the accumulated document as cislo_subjektu and this WMS document as
		/// cislo_vztaz_subjektu. Start and ReLoadSelectedPage read it back by calling
		/// GetRecordsForRelation(24716, WmsDoklad, RelationSide.Right).
		/// </summary>
		protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
		{
			if (newWmsDocument)
			{
				// vytvoření vztahu na kumulovaný doklad
				if (_kumulovanydoklad > 0)
				{
					string sql = "insert into lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(24716, " + Format.ToSql(_kumulovanydoklad) + ", " + Format.ToSql(WmsDoklad) + ")";
					SqlSelect.ExecuteNonQuery(sql);
				}
			}
			return base.AfterNewWmsDocument(newWmsDocument);
		}

		// když se stornuje, tak musím zrušit vztah aby se mohl znovu vyvolat
		protected override void UzavreniFunkce(ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			if (inputParams ["answer"].ToString() == "Stornovat")
			{
				string sql = "delete lcs.vztahysubjektu where cislo_vztahu = 24716 and cislo_vztaz_subjektu = " + Format.ToSql(WmsDoklad);
				SqlSelect.ExecuteNonQuery(sql);
			}
			base.UzavreniFunkce(ref closed, dic, inputParams, ref newForm);
			// Runs after base handling, and only when that handling produced no form of its own
			// and a link exists, so the follow-up function receives the accumulated document as
			// its context document.
			if (inputParams["answer"].ToString() == "Ukoncit" && newForm == null && _kumulovanydoklad > 0)
			{
				// výpočet navazné funkce řízený parametrem navazna_funkce
				int navFunkce = Convert.ToInt32(GetParametr("navazna_funkce", "0"));
				// A missing parameter yields "0", so no follow-up runs; when it does run, its
				// return comes back under "NavaznaFunkce", which closes this form.
				if (navFunkce > 0) // je nějaká navazná funkce, spustíme ji
				{
					Dictionary<KontextKeys, object> ctx = new Dictionary<KontextKeys, object>();
					ctx.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
					ctx.Reset(KontextKeys.HT_KEY_DOKLAD_WMS, _kumulovanydoklad);
					newForm = FModul.RunWmsFunction(navFunkce, Sklad, Uzivatel, Modul, ctx, "NavaznaFunkce");
				}
			}
		}

		#region Reload
		/// <summary>
		/// Wraps ReLoadSelectedPage with the surplus warning; the reload resets Audio, so the sound
		/// has to be set afterwards or it would be cleared.
		/// </summary>
		void _Reload()
		{
			ReLoadSelectedPage();
			if (_prebytek)
				Audio = "Warning";
		}

		/// <summary>
		/// Resets the header first so that a failed lookup or a missing line leaves nothing stale
		/// on screen.
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			// nastavím prázdno
			_radek.Text = "";
			_zbozi.Text = "";
			_nazev.Text = "";
			_pocet.Invisible = true;
			_prebytek = false;
			Audio = "";
			if (_polozka > 0)
			{
				// The line is joined through relation 22683 to a paired line pp, which supplies
				// the remaining and surplus counts; the left joins keep the row even when no pair
				// exists.
				string sql = @"select p.poradi_1, zbozi.reference_subjektu zbozi_refer, zbozi.nazev_subjektu zbozi_nazev, p.pocet, mj.reference_subjektu mj_refer, pp.pocet_nenalezeno, pp.pocet_navic
from lcs.wms_polozka_22 p 
left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 22683 and vs.cislo_vztaz_subjektu = p.cislo_nonsubjektu
left outer join lcs.wms_polozka_22 pp on pp.cislo_nonsubjektu = vs.cislo_subjektu
join lcs.kmenova_karta_skladu zbozi on zbozi.cislo_subjektu = p.zdroj
left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = p.merna_jednotka
where p.cislo_nonsubjektu = " + Format.ToSql(_polozka);
				var ds = SqlSelect.RetrieveDatastore(sql);
				// Exactly one row is expected for a line key; any other count is reported as an
				// error with the query attached.
				if (ds.RowCount() == 1)
				{
					decimal pocetNenalezeno = ds.GetItemDecimal(0, "pocet_nenalezeno", 0);
					decimal pocetNavic = ds.GetItemDecimal(0, "pocet_navic", 0);
					_radek.Text = "Řádek: " + ds.GetItemInt32(0, "poradi_1").ToString();
					if (_kumulovanydoklad > 0)
						_radek.Text += "   Zbývá: " + pocetNenalezeno.ToString("0.######") + "   Navíc: " + pocetNavic.ToString("0.######");
					// Colour order matters: blue by default, green when nothing remains, and red
					// when there is surplus, which overrides green. For example, nenalezeno 0 and
					// navic 2 gives green and then red, and _prebytek becomes true.
					_radek.TextColor = Color.Blue;
					if (pocetNenalezeno == Decimal.Zero)
						_radek.TextColor = Color.Green;
					if (pocetNavic > Decimal.Zero)
					{
						_radek.TextColor = Color.Red;
						_prebytek = true;
					}
					_zbozi.Text = ds.GetItemString(0, "zbozi_refer");
					_nazev.Text = ds.GetItemString(0, "zbozi_nazev");
					_pocet.Invisible = false;
					// The "0.######" format drops trailing zeros and keeps up to six decimals, so
					// 2.500 is shown as "2.5" and 3 as "3".
					_pocet.Text = ds.GetItemDecimal(0, "pocet").ToString("0.######");
					_pocet.Label = "Množství (" + ds.GetItemString(0, "mj_refer") + ")";
					FocusedObject = _pocet;
				}
				else
					Message.ErrorWithContext(22265, 0, _polozka, "GatWMS023326", sql);
			}
			// The link is re-read on every reload, so a link removed by cancellation or created
			// later shows or hides the "Zbývá" and "Navíc" tabs at once; the base reload runs
			// after the tab set is settled.
			Int32Array related;
			if (SqlSelect.GetRecordsForRelation(24716, WmsDoklad, RelationSide.Right, out related) > 0)
			{
				_kumulovanydoklad = related[0];
				TabControl.AddTabPage(_page1);
				TabControl.AddTabPage(_page2);
			}
			else
			{
				_kumulovanydoklad = 0;
				TabControl.RemoveTabPage(_page2);
				TabControl.RemoveTabPage(_page1);
			}
			base.ReLoadSelectedPage();
		}
		#endregion

		/// <summary>
		/// Appends the document's creation time from attribute datum_vzniku, formatted as
		/// day.month.year hours:minutes.
		/// </summary>
		public override string Title
		{
			get
			{
				return _title + ": " + SqlSelect.GetAttributeDateTime(22264, WmsDoklad, "datum_vzniku", AttributeTypes.Master).ToString("dd.MM.yyyy HH:mm");
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// Finishing is offered only when at least one line of the document has a quantity above
		/// zero.
		/// </summary>
		protected override bool ShowUkoncitOnClosing()
		{
			return SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where pocet > 0 and wms_doklad = " + Format.ToSql(WmsDoklad)) > 0;
		}

		/// <summary>
		/// Uses the same query with the opposite test, so cancelling is offered when no line has a
		/// positive quantity.
		/// </summary>
		protected override bool ShowStornoOnClosing()
		{
			return SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where pocet > 0 and wms_doklad = " + Format.ToSql(WmsDoklad)) == 0;
		}

		/// <summary>
		/// Row selection and quantity edits act directly. A typed or scanned code is first stored
		/// in kontextRefer and then handled by the shared tail below, so both sources resolve goods
		/// the same way.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			string kontextRefer = "";
			string gtinNazevPole = "";
			bool isMarkChanged = false;
			switch (udalost)
			{
				case SwiftEvent.row_selected: 
					var browse = (WmsBrowse)dic[objectId];
					string selectedDoklad = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Row, ref isMarkChanged);
					if (!string.IsNullOrEmpty(selectedDoklad))
					{
						// A selected key that does not convert becomes 0, which the reload treats
						// as no line.
						_polozka = Services.ConvertToInt(selectedDoklad, 0);
						_Reload();
					}
					break;

				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_box":
							kontextRefer = _inputBox.Text;
							break;
						case "pocet":
							decimal pocet = 0;
							try
							{
								pocet = Services.ConvertToDecimal(_pocet.Text);
							}
							catch
							{
								Message.Error("GatWMS023057", _pocet.Text);
							}
							// A value that fails to parse or is negative ends the event with an error
							// (Message.Error throws), so it is not written to the line.
							if (pocet < Decimal.Zero)
								Message.Error("GatWMS023239");
							// Loads the current line, overwrites only pocet_jednotka and saves it;
							// the reload then shows the stored quantity and the updated remaining
							// and surplus counts.
							using (var wmsPolozka = NrsInstance.GetInstance(22265, 22164))
							{
								wmsPolozka.Retrieve(_polozka);
								wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet_jednotka", pocet);
								wmsPolozka.Update();
							}
							_Reload();
							break;
					}
					break;
				case SwiftEvent.code_scanned:
					// The code type is kept only for scans; typed input passes an empty type to
					// GetCodePart.
					kontextRefer = inputParams.GetItemString(0, "code_value", "");
					gtinNazevPole = inputParams.GetItemString(0, "code_type", "");
					_inputBox.Text = kontextRefer;
					break;

				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;

			}
			// A resolved goods key adds a new line at once. Otherwise the selection form is
			// returned, and its answer arrives in ZpracujUdalostComeBack under "SelectZbozi".
			if (!string.IsNullOrEmpty(kontextRefer))
			{
				string kontextReletedGtin = "";
				kontextReletedGtin = ParsovaniCarovehoKoduCwl.GetCodePart(gtinNazevPole, kontextRefer, SwiftDimension.Item, Sklad, Caller.Cowley);
				int repoId = _SelectZbozi(kontextReletedGtin, out SelectForm sForm);
				if (repoId > 0)
				{
					_polozka = _ZalozPolozku(repoId);
					_Reload();
				}
				else
					newForm = sForm;
			}
		}

		/// <summary>
		/// Handles the answers of forms this class opened; other keys fall through to the base
		/// class.
		/// </summary>
		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "select_kumulovany_doklad":
					// Cancelling the document choice closes the whole form, because the form has
					// no meaning without a document to accumulate to.
					if (inputParams.GetBoolean("canceled"))
					{
						closed = true;
						return;
					}
					else
					{
						// The chosen key is kept so that AfterNewWmsDocument can write the link
						// once base.Start creates the document.
						_kumulovanydoklad = inputParams.GetInt32("value");
						newForm = base.Start();
						return;
					}
				case "SelectZbozi":
					if (!inputParams.GetBoolean("canceled"))
					{
						int zdroj = inputParams.GetInt32("value");
						_polozka = _ZalozPolozku(zdroj);
						_Reload();
					}
					return;
				case "NavaznaFunkce":
					closed = true;
					return;
			}
			base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
		}

		/// <summary>
		/// Looks for the user's document in state 'Z' for this WMS function; WmsDoklad is set only
		/// when one is found, otherwise its current value is kept.
		/// </summary>
		protected void _NajdiWmsDklad()
		{
			string sql = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22 where stav = 'Z' and wms_funkce = " + Format.ToSql(CisloFunkceWms) +
				" and operator = " + Format.ToSql(Uzivatel);
			int wmsDoklad = SqlSelect.GetInt32(sql);
			if (wmsDoklad > 0)
				WmsDoklad = wmsDoklad;
		}

		/// <summary>
		/// Creates a new line of type "K" with quantity 1 and returns its record number, which
		/// callers store as _polozka. Each call adds a separate line, so scanning the same goods
		/// twice gives two lines.
		/// </summary>
		protected int _ZalozPolozku(int zdroj)
		{
			using (var wmsPol = NrsInstance.GetInstance(22265, 22164))
			{
				wmsPol.Reset();
				wmsPol.DataContainer.SetRelation(wmsPol.Master, 0, "wms_doklad", WmsDoklad);
				wmsPol.DataContainer.SetItem(wmsPol.Master, 0, "typ", "K");
				wmsPol.DataContainer.SetRelation(wmsPol.Master, 0, "zdroj", zdroj);
				wmsPol.DataContainer.SetItem(wmsPol.Master, 0, "pocet_jednotka", 1);
				wmsPol.Update();
				return wmsPol.RecordNumber;
			}
		}

		/// <summary>
		/// With an empty reference the dialog is always shown; otherwise the returned value is a
		/// goods key when the reference resolves directly. Callers treat a value above 0 as
		/// resolved and otherwise show selectForm, whose warning sound signals the unresolved code.
		/// </summary>
		protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
		{
			selectForm = null;
			var cfg = new SelectForm.Config
			{
				Reference = kontextRefer,
				AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
				RowFilter = true,
				AllowBarCodeRead = true,
				Dimension = SwiftDimension.Item,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = Message.GetMessage("GatWMS022782"),
				Code = "get_zbozi_zdroj",
			};
			selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", cfg) { Audio = "Warning" };
			return selectForm.Value(out string value);
		}

	}

	/// <summary>
	/// příjem skladnice
	/// </summary>
	[Serializable()] 
	public class F22117 : FDoklad
	{
		/// <summary>
		/// The three tabs show scanned lines, positions and differences; TabRozdil also feeds
		/// RealizeCheck and RealizeBefore.
		/// </summary>
		protected TabPage TabNasnimane;
		protected TabPage TabPozice;
		protected TabPage TabRozdil;
		/// <summary>
		/// Key of the line shown in the header; 0 means none is selected.
		/// </summary>
		int _polozka = 0;
		Input _inputBox;
		Label _radek;
		Label _zbozi;
		Label _nazev;
		Input _pocet;

		public F22117(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
		{

		}

		/// <summary>
		/// Metoda vracející obsah obrazovky. Obsah se vrací prvně.
		/// </summary>
		protected override void Finalizace()
		{
			MakePanels(true);
			var userData = FuserData();

			Inputs firstPageHead = new Inputs(PositionType.Left);
			// zadání obj
			_inputBox = new Input("input_box");
			_inputBox.TriggerInputChanged = true;
			_inputBox.ClearButton = true; 
			_inputBox.SelectAll = false;
			firstPageHead.AddChildControl(_inputBox);

			Head.AddChildControl(firstPageHead);

			_radek = new Label("radek", "");
			_radek.TextColor = Color.Blue;
			_radek.Bold = true;
			Head.AddChildControl(_radek);
			_zbozi = new Label("zbozi", "Zboží");
			_zbozi.TextColor = Color.DarkRed;
			Head.AddChildControl(_zbozi);
			_nazev = new Label("nazev", "Název");
			_nazev.TextColor = Color.DarkRed;
			Head.AddChildControl(_nazev);

			Inputs head2 = new Inputs(PositionType.Top, 30);

			_pocet = new Input("pocet", "Počet");
			_pocet.LabelColor = Color.DarkGreen;
			_pocet.TriggerInputChanged = true;
			head2.AddChildControl(_pocet);
			Head.AddChildControl(head2);

			// Tab titles come from message codes; only the scanned-lines browse allows row
			// selection, which drives row_selected.
			TabNasnimane = new TabPage("TabNasnimane", Message.GetMessage("GatWMS022588"), true);
			TabControl.AddChildControl(TabNasnimane);
			WmsBrowse browse = new WmsBrowse("browse_nasnimane", Sklad, "select_0", FuserData())
																{ EnableSelecting = true, EnableSorting = false };
			TabNasnimane.AddBrowse(browse);

			TabPozice = new TabPage("TabPozice", Message.GetMessage("GatWMS022576"), true);
			TabControl.AddChildControl(TabPozice);
			WmsBrowse browse1 = new WmsBrowse("browse_pozice", Sklad, "select_1", FuserData())
																{ EnableSelecting = false, EnableSorting = true };
			TabPozice.AddBrowse(browse1);

			TabRozdil = new TabPage("TabRozdil", Message.GetMessage("GatWMS000019"), true);
			TabControl.AddChildControl(TabRozdil);
			WmsBrowse browse2 = new WmsBrowse("browse_rozdil", Sklad, "select_2", FuserData())
																{ EnableSelecting = false, EnableSorting = true };
			TabRozdil.AddBrowse(browse2);

			// focus na počátek:
			FocusedObject = _inputBox;
			TabControl.SelectedIndex = TabControl.Controls.IndexOf(TabNasnimane);
			// When an existing document is reopened and already holds lines, a warning is shown
			// and the scanned tab stays selected.
			if (!NewWmsDocument)
			{
				TabNasnimane.Browse.LoadData();
				if (TabNasnimane.Browse.DataStore.RowCount() > 0)
				{
					Message.Warning("GatWMS023023");
					TabControl.SelectedIndex = TabControl.Controls.IndexOf(TabNasnimane);
				}
			}
			ReLoadSelectedPage();
		}

		/// <summary>
		/// Unlike F22118, the base reload runs first and the header is filled afterwards. A line is
		/// shown when the query returns any row.
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			base.ReLoadSelectedPage();
			_radek.Text = "";
			_zbozi.Text = "";
			_nazev.Text = "";
			_pocet.Invisible = true;
			if (_polozka > 0)
			{
				
				string sql = @"select poradi_1, zbozi.reference_subjektu zbozi_refer, zbozi.nazev_subjektu zbozi_nazev, misto.reference_subjektu misto_refer, p.pocet, mj.reference_subjektu mj_refer, misto.cislo_subjektu misto
            from lcs.wms_polozka_22 p 
            left outer join lcs.kmenova_karta_skladu zbozi on zbozi.cislo_subjektu = p.zdroj
            left outer join lcs.subjekty misto on misto.cislo_subjektu = p.umisteni_2
            left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = p.merna_jednotka
            where p.cislo_nonsubjektu = " + Format.ToSql(_polozka);
				var ds = SqlSelect.RetrieveDatastore(sql);
				if (ds.RowCount() > 0)
				{
					string __misto_refer = ds.GetItemString(0, "misto_refer");
					int __misto = ds.GetItemInt32(0, "misto", 0);
					_radek.Text = "Řádek: " + ds.GetItemInt32(0, "poradi_1").ToString() + "   Pozice: " + __misto_refer;
					_radek.TextColor = Color.Blue;
					// A line whose location differs from the form's location Umisteni1 is shown in
					// red, matching the warning sound raised when the line was created.
					if (__misto != Umisteni1)
					{
						_radek.TextColor = Color.Red;
					}
					_zbozi.Text = ds.GetItemString(0, "zbozi_refer");
					_nazev.Text = ds.GetItemString(0, "zbozi_nazev");
					_pocet.Invisible = false;
					_pocet.Text = ds.GetItemDecimal(0, "pocet").ToString("0.######");
					_pocet.Label = "Množství (" + ds.GetItemString(0, "mj_refer") + ")";
					FocusedObject = _pocet;
				}
			}
		}

		/// <summary>
		/// Prefixes the reference of Umisteni1 in parentheses when a location is set; for a
		/// location with reference "A-01" the title becomes "(A-01) " followed by _title.
		/// </summary>
		public override string Title
		{
			get
			{
				string merna = "";
				if (Umisteni1 > 0)
					merna = "(" + Noris.Srv.SqlSelect.GetReference(Umisteni1) + ") ";
				merna += _title;
				return merna;
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// A position passed in the context is taken over first; the position is asked for only
		/// when Umisteni1 is still 0 afterwards.
		/// </summary>
		protected override bool VybiratZdrojovouPozici(ref string reference)
		{
			if (InfoKontext.ContainsKey(KontextKeys.Pozice))
				Umisteni1 = InfoKontext.Get<int>(KontextKeys.Pozice);
			return (Umisteni1 == 0);
		}

		protected override bool DohledavatWmsDoklad()
		{
			return true;
		}

		protected override bool ShowStornoOnClosing()
		{
			return true;
		}

		/// <summary>
		/// When the differences tab has any rows, the user must confirm through a question form
		/// with flow key "RealizeCheck"; otherwise the check goes straight to RealizeCheckReturn.
		/// </summary>
		protected override SwiftForm RealizeCheck()
		{
			SwiftForm newForm = null;
			TabRozdil.Browse.LoadData();
			if (TabRozdil.Browse.DataStore.RowCount() > 0)
				newForm = new QuestionForm(this.Sklad, this.Uzivatel, Message.GetMessage(Message.GetMessage("GatWMS023025") + " " + Message.GetMessage("GatWMS022642", Title)), "RealizeCheck", false);
			if (newForm == null)
				newForm = RealizeCheckReturn();
			return newForm;
		}

		/// <summary>
		/// Differences are written as a tab-separated table, with a caption row first and then one
		/// row per record. For columns A and B and one record 1, 2, the text is "A\tB\t\n1\t2\t\n".
		/// It follows a separate warning message on the document.
		/// </summary>
		protected override SwiftForm RealizeBefore()
		{
			TabRozdil.Browse.LoadData();
			if (TabRozdil.Browse.DataStore.RowCount() > 0)
			{
				MessageContainer msg = new MessageContainer();
				for (int j = 0; j <= TabRozdil.Browse.DataStore.RowCount() - 1; j++)
				{
					if (j == 0)
					{
						for (int i = 0; i <= TabRozdil.Browse.DataStore.Columns.Count - 1; i++)
						{
							DataColumn dc = TabRozdil.Browse.DataStore.Columns[i];
							msg.Add(dc.Caption + "\t");
						}
						msg.Add("\n");
					}
					for (int i = 0; i <= TabRozdil.Browse.DataStore.Columns.Count - 1; i++)
						msg.Add(TabRozdil.Browse.DataStore.Rows[j][i].ToString() + "\t");
					msg.Add("\n");
				}
				Message.WarningWithContext(22264, 22163, WmsDoklad, "GatWMS023325");
				Message.WarningWithContext(22264, 22163, WmsDoklad, msg);
			}
			return base.RealizeBefore();
		}

		/// <summary>
		/// Audio is cleared first, so a warning set by _ZalozPolozku sounds only for the event that
		/// created the mismatched line.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			Audio = "";
			string kontextRefer = "";
			string gtinNazevPole = "";
			bool isMarkChanged = false;
			switch (udalost)
			{
				case SwiftEvent.row_selected:
					var browse = (WmsBrowse)dic[objectId];
					string selectedPolozka = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Row, ref isMarkChanged);
					if (!string.IsNullOrEmpty(selectedPolozka))
					{
						// A key that does not convert becomes 0, which the reload treats as no
						// line.
						_polozka = Services.ConvertToInt(selectedPolozka, 0);
						ReLoadSelectedPage();
					}
					break;

				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_box":
							kontextRefer = _inputBox.Text;
							break;
						case "pocet":
							// Unlike F22118, a value that cannot be parsed is not caught here; a
							// negative value is refused as there.
							decimal pocet = Services.ConvertToDecimal(_pocet.Text);
							if (pocet < Decimal.Zero)
								Message.Error("GatWMS023239");
							// do položky uložím počet
							using (var wmsPol = NrsInstance.GetInstance(22265, 22164))
							{
								wmsPol.Retrieve(_polozka);
								wmsPol.DataContainer.SetItem(wmsPol.Master, 0, "pocet_jednotka", pocet);
								wmsPol.Update();
							}
							ReLoadSelectedPage();
							break;
					}
					break;
				case SwiftEvent.code_scanned:
					kontextRefer = inputParams.GetItemString(0, "code_value", "");
					gtinNazevPole = inputParams.GetItemString(0, "code_type", "");
					_inputBox.Text = kontextRefer;
					break;

				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;

			}
			
			// A resolved goods key adds a line at once; otherwise the selection form is returned
			// and its answer comes back under "SelectZbozi".
			if (!string.IsNullOrEmpty(kontextRefer))
			{
				string kontextReletedGtin = "";
				kontextReletedGtin = ParsovaniCarovehoKoduCwl.GetCodePart(gtinNazevPole, kontextRefer, SwiftDimension.Item, Sklad, Caller.Cowley);
				int repoId = _SelectZbozi(kontextReletedGtin, out SelectForm sForm);
				if (repoId > 0)
				{
					_polozka = _ZalozPolozku(repoId);					
					ReLoadSelectedPage();
				}
				else
					newForm = sForm;
			}
		}

		/// <summary>
		/// Only "SelectZbozi" is handled here; a cancelled choice adds nothing, and other keys go
		/// to the base class.
		/// </summary>
		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			Audio = "";
			switch (flowKey)
			{
				case "SelectZbozi":
					if (!inputParams.GetBoolean("canceled"))
					{
						int zdroj = inputParams.GetInt32("value");
						_polozka = _ZalozPolozku(zdroj);
						ReLoadSelectedPage();
					}
					return;
			}
			base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
		}

		/// <summary>
		/// Creates a new line of type "Z" with quantity 1, placed at the default location of the
		/// goods' warehouse card, and returns its record number. When that location differs from
		/// Umisteni1, the warning sound is set.
		/// </summary>
		protected int _ZalozPolozku(int zdroj)
		{
			using (var wmsPol = NrsInstance.GetInstance(22265, 22164))
			{
				wmsPol.Reset();
				wmsPol.DataContainer.SetRelation(wmsPol.Master, 0, "wms_doklad", WmsDoklad);
				wmsPol.DataContainer.SetItem(wmsPol.Master, 0, "typ", "Z");
				wmsPol.DataContainer.SetRelation(wmsPol.Master, 0, "zdroj", zdroj);
				wmsPol.DataContainer.SetItem(wmsPol.Master, 0, "pocet_jednotka", 1);

				int placeDefaultyKartySkladu = WmsGlobals.GetImplicitniUmisteni(Sklad, zdroj);
				wmsPol.DataContainer.SetRelation(wmsPol.Master, 0, "umisteni_2", placeDefaultyKartySkladu);
				if (placeDefaultyKartySkladu != Umisteni1)
					Audio = "Warning";
				wmsPol.Update();
				return wmsPol.RecordNumber;
			}
		}

		/// <summary>
		/// With an empty reference the dialog is always shown; callers treat a returned value above
		/// 0 as a directly resolved goods key and otherwise show selectForm.
		/// </summary>
		protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
		{
			selectForm = null;
			var cfg = new SelectForm.Config
			{
				Reference = kontextRefer,
				AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
				RowFilter = true,
				AllowBarCodeRead = true,
				Dimension = SwiftDimension.Item,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = Message.GetMessage("GatWMS022782"),
				Code = "get_zbozi_zdroj",
			};
			selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", cfg) { Audio = "Warning" };
			return selectForm.Value(out string value);
		}

	}
}
