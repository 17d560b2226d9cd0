/*
 * Runs a picking screen on a handheld form. On start it reads parameters that decide which tab
 * pages exist and whether direct picking is on, and it finds an open WMS document or lets the user
 * choose a location first. Typed or scanned input from the one input box goes either to a goods
 * lookup (first page or direct mode) or to a WMS item lookup (other pages). Both lookups open the
 * nested InputPocet form, and its result list returns in the "InputPocet" branch of
 * ZpracujUdalostComeBack, which updates the reservation state, creates or finishes the WMS item,
 * may print its label, and may issue a follow-on issue document and start the packing function.
 * Buttons on the first page mark the first listed reservation with a state after a yes/no
 * question.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Swift;
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Formulář pro 22xx Vychystání na výdejku. Přepracovaný funkční celek obsahuje množství změn z důvodu nového zjednodušeného vychystání
	/// a to včetně upravené metody HledatRozpracovane. Dále pak požadované ukncení hodnotou "odkládací pozice" místo dosavadního nastavení na expediční pozici
	/// a to včetně upravené metody ShowUkoncitOnClosing.
	/// </summary>
    [Serializable]
	public class F22115 : FDoklad
	{
		/// <summary>
		/// Table and class numbers passed to NrsInstance.GetInstance, plus the relation number used
		/// to bind the chosen position to an order in the InputPocet branch.
		/// </summary>
		private const int TabulkaRezervace = 212;
		private const int TabulkaVydejka = 211;
		private const int TabulkaWmsPolozka = 22265;
		private const int TridaWmsPolozka = 22164;
		private const int VztahExpediceZakazka = 24357;
		/// <summary>
		/// Values written to the reservation attribute uzivatelsky_stav; StavCekaNaExpedici
		/// replaces the fully or partially picked state whenever an existing WMS item was processed
		/// or direct picking is on.
		/// </summary>
		private const string StavVyskladneno = "30";
		private const string StavCekaNaExpedici = "45";
		private const string StavCastecneVyskladneno = "50";
		private const string StavPoskozeno = "51";
		private const string StavNenalezeno = "52";

		/// <summary>
		/// Single header input shared by all pages; its text is replaced by the parsed part of each
		/// scan.
		/// </summary>
		private Input _inputBox;
		/// <summary>
		/// Pages stay null when their parameter is empty, and ReLoadSelectedPage and
		/// ZpracujUdalostBody find the current page by comparing references against these fields.
		/// </summary>
		private TabPage _page0;
		private TabPage _page1;
		private TabPage _page2;
		private Inputs _inputs = new Inputs(PositionType.Row);
		/// <summary>
		/// Created only together with _page0; ReLoadSelectedPage enables them only when that page's
		/// browse has rows.
		/// </summary>
		private Button _btnPoskozeno;
		private Button _btnNenalezeno;
		/// <summary>
		/// True when parameter "zalozka_1" is empty; then page 1 is not built and every input goes
		/// to the goods lookup and InputPocet mode 2.
		/// </summary>
		private bool _primeVychystani = false;
		/// <summary>
		/// WMS function number started after packing; a positive value also makes InputPocet show
		/// its pack button in modes 1 and 2.
		/// </summary>
		private int _fceBaleni = 0;

		public F22115(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
		{
		}

		protected override SwiftForm Inicializace()
		{
			// Both flags are read from parameters before the base initialization runs;
			// Convert.ToInt32 throws FormatException if "funkce_baleni" is not a number.
			_primeVychystani = string.IsNullOrEmpty(GetParametr("zalozka_1", ""));
            _fceBaleni = Convert.ToInt32(GetParametr("funkce_baleni", "0"));
            return base.Inicializace();
		}

		protected override bool HledatRozpracovane()
		{
			// Always reports no in-progress document; an open document of this form is looked up
			// by _NajdiWmsDklad instead.
			return false;
		}

		public override KeyValueList FuserData()
		{
			// Adds the chosen location under key "expedice" to the base user data; the result is
			// passed to every browse and SelectForm built by this form and InputPocet.
			KeyValueList userData = base.FuserData();
			userData.Reset("expedice", Umisteni2);
			return userData;
		}

		protected override SwiftForm BeforeNewWmsDocument()
		{
			SwiftForm selectFormNewWmsDokument = null;
			// A location dialog is shown only when no document is set yet and a "select_podklad"
			// query is configured; its answer returns in ZpracujUdalostComeBack under flow key
			// "vyber_expedice".
			if (WmsDoklad == 0 && !string.IsNullOrEmpty(GetParametr("select_podklad", "")))
			{
				var cfg = new SelectForm.Config("select_podklad", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS023127"));
				cfg.UserData = FuserData();
				selectFormNewWmsDokument = new SelectForm(Sklad, Uzivatel, "vyber_expedice", cfg);
			}
			else
			{
				// Looks up an open document for the current Umisteni2, which is 0 when no location
				// was chosen and matches isnull(umisteni_2, 0) in the query.
				_NajdiWmsDklad();
			}
			if (selectFormNewWmsDokument == null)
				selectFormNewWmsDokument = base.BeforeNewWmsDocument();
			return selectFormNewWmsDokument;
		}

		protected override void Finalizace()
		{
			// Builds the header input and up to three tab pages, each one conditional on its
			// parameter.
			MakePanels(true);
			var userData = FuserData();
			_inputBox = new Input("input_box");
			_inputBox.TriggerInputChanged = true;
			_inputBox.ClearButton = true;
			_inputs.AddChildControl(_inputBox);
			Head.AddChildControl(_inputs);
			if (!string.IsNullOrEmpty(GetParametr("zalozka_0", "")))
			{
				_page0 = new TabPage(Message.GetMessage(GetParametr("zalozka_0", "Záložka 0")), true);
				TabControl.AddChildControl(_page0);
				var browse0 = new WmsBrowse("browse_0", Sklad, "select_0", userData);
				// Selecting is off because the two state buttons always act on row 0 of this
				// browse, not on a chosen row.
				browse0.EnableSelecting = false;
				browse0.EnableSorting = false;
				_page0.AddBrowse(browse0);		
				var buttons = new Buttons(DirectionType.Row, DockType.Bottom);
				buttons.AddChildControl(_btnPoskozeno = new Button("BUT_Poskozeno", Message.GetMessage("GatWMS023128")));
				buttons.AddChildControl(_btnNenalezeno = new Button("BUT_Nenalezeno", Message.GetMessage("GatWMS000109")));
				_page0.AddChildControl(buttons);
			}
			// Page 1 exists exactly when "zalozka_1" is non-empty, the reverse of
			// _primeVychystani.
			if (!_primeVychystani)
			{
				_page1 = new TabPage(Message.GetMessage(GetParametr("zalozka_1", "Záložka 1")), true);
				TabControl.AddChildControl(_page1);
				var browse1 = new WmsBrowse("browse_1", Sklad, "select_1", userData);
				browse1.EnableSelecting = false;
				_page1.AddBrowse(browse1);
			}
			if (!string.IsNullOrEmpty(GetParametr("zalozka_2", "")))
			{
				_page2 = new TabPage(Message.GetMessage(GetParametr("zalozka_2", "Záložka 2")), true);
				TabControl.AddChildControl(_page2);
				var browse2 = new WmsBrowse("browse_2", Sklad, "select_2", userData);
				browse2.EnableSelecting = false;
				_page2.AddBrowse(browse2);
			}
			// Index 0 is whichever page was created first, then the per-page settings are applied
			// by ReLoadSelectedPage.
			TabControl.SelectedIndex = 0;
            FocusedObject = _inputBox;
			ReLoadSelectedPage();
		}

		protected override void ReLoadSelectedPage()
		{
			// After the base reload, sets per page the background colour, whether scans raise
			// events, whether the input is visible and where focus goes.
			base.ReLoadSelectedPage();
			{
				var page = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
				if (page == _page0)
				{
					BgColor = Color.FromArgb(255, 204, 204);
                    TriggerCodeScanned = true;
                    _inputs.Invisible = false;
                    FocusedObject = _inputBox;
                    // The state buttons read row 0 of this browse, so they are enabled only while
                    // it has at least one row.
                    _btnPoskozeno.Enabled = _page0.Browse.DataStore.RowCount() > 0;
					_btnNenalezeno.Enabled = _page0.Browse.DataStore.RowCount() > 0;
				}
				else if (page == _page1)
				{
					BgColor = Color.FromArgb(204, 204, 255);
                    TriggerCodeScanned = true;
                    _inputs.Invisible = false;
                    FocusedObject = _inputBox;
                }
				else if (page == _page2)
				{
					BgColor = Color.FromArgb(204, 255, 204);
                    // Page 2 is view-only: scans are not raised, the input is hidden and focus
                    // goes to the browse.
                    TriggerCodeScanned = false;
					_inputs.Invisible = true;
					FocusedObject = page.Browse;
				}
			}
		}

		public override string Title
		{
			get
			{
				// Appends the reference of Umisteni2 when a location is set; the value stored by
				// the setter in _title is not used by this getter.
				return "Vychystání" + (Umisteni2 > 0 ? " na " + SqlSelect.GetReference(Umisteni2) : "");
			}
			set
			{
				_title = value;
			}
		}

		protected override bool ShowUkoncitOnClosing()
		{
			bool show = true;
			if (_page1 != null)
			{
				// Reloads page 1 first so the row count is current; the closing prompt is
				// suppressed while page 1 still lists rows, and shown when page 1 is absent or
				// empty.
				_page1.Browse.LoadData();
				if (_page1.Browse.DataStore.RowCount() > 0)
					show = false;
			}
			return show;
		}

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			// Works in two phases: the switch collects an input value from typing or scanning
			// (typed input has an empty code type) and handles the state buttons, then a non-empty
			// value is parsed and routed by the current page.
			var vstupniHodnota = "";
			var vstupniTyp = "";
			switch (udalost)
			{
				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_box":
							vstupniHodnota = _inputBox.Text;
							break;
					}
					break;
				case SwiftEvent.code_scanned:
					// Scanner events carry the code and its type in row 0 of inputParams.
					vstupniHodnota = inputParams.GetItemString(0, "code_value", "");
					vstupniTyp = inputParams.GetItemString(0, "code_type", "");
					break;
                case SwiftEvent.button_clicked:
					switch (objectId)
					{
						case "BUT_Nenalezeno":
						case "BUT_Poskozeno":
							// The reservation is the first column of row 0 on page 0; it is kept
							// in FlowValues because the question's answer comes back in a separate
							// ComeBack call.
							var rezervace = _page0.Browse.DataStore.GetItemInt32(0, 0);
							FlowValues.Reset("rezervace", rezervace);
							var tabulka = TabulkaRezervace;
							var subjekt = 0;
							var atribut = "uzivatelsky_stav";
							var hodnota = objectId == "BUT_Nenalezeno" ? StavNenalezeno : StavPoskozeno;
							// Display text of the chosen state value, shown in the question
							// together with the goods reference and name.
							var stav = EditStyles.GetValuatedAttributeDisplayValue(tabulka, subjekt, atribut, hodnota);
							// Goods of the first line of the reservation, resolved to reference
							// and name for the question text.
							var zdroj = SqlSelect.GetInt32("select top 1 zdroj from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(rezervace));
							var zdr_refer = "";
							var zdr_nazev = "";
							SqlSelect.GetRefName(zdroj, out zdr_refer, out zdr_nazev);
							// The flow key is "Nenalezeno" or "Poskozeno", and the ComeBack branch
							// uses it to pick the state to write.
							newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023129", zdr_refer, zdr_nazev, stav), objectId == "BUT_Nenalezeno" ? "Nenalezeno" : "Poskozeno", false);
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
			if (!string.IsNullOrEmpty(vstupniHodnota))
			{
				var hodnota = "";
				var page = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
				// On page 0 or in direct mode the scan is read as a goods card; a positive result
				// from _SelectZbozi opens the reservation lookup, otherwise its select form is
				// shown and its answer returns under "SelectValue".
				if (page == _page0 || _primeVychystani)
				{
					hodnota = ParsovaniCarovehoKoduCwl.GetCodePart(vstupniTyp, vstupniHodnota, SwiftDimension.KmenovaKartaSkladu, Sklad, Caller.Cowley);
					SelectForm selectForm;
					var kmenovaKarta = _SelectZbozi(hodnota, out selectForm);
					if (kmenovaKarta > 0)
						newForm = _NajdiRezervaci(kmenovaKarta);
					else
						newForm = selectForm;
				}
				else if (page == _page1 || page == _page2)
				{
					// On pages 1 and 2 the scan is parsed for the picking dimension and matched
					// against page 1's item list.
					hodnota = ParsovaniCarovehoKoduCwl.GetCodePart(vstupniTyp, vstupniHodnota, SwiftDimension.VychystaniExpedice, Sklad, Caller.Cowley);
					newForm = _NajdiPolozku(hodnota);
				}
				// The input box is overwritten with the parsed part, not the raw scanned text.
				_inputBox.Text = hodnota;
			}
		}

		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "vyber_expedice":
					// Cancelling the location dialog closes the whole form, since no document can
					// be chosen without it.
					if (inputParams.GetBoolean("canceled", false))
					{
						closed = true;
					}
					else
					{
						// Stores the chosen location, looks up an open document for it, then
						// continues the base new-document flow under the key "NewWMSDocument".
						Umisteni2 = inputParams.GetInt32("value", 0);
						_NajdiWmsDklad();
						base.ZpracujUdalostComeBack("NewWMSDocument", ref closed, dic, inputParams, ref newForm);
					}
					break;
				case "SelectValue":
				if (!inputParams.GetBoolean("canceled", false))
				{
					// Goods chosen in the select form go on to the reservation lookup, just like a
					// uniquely resolved scan.
					var value = inputParams.GetInt32("value", 0);
					newForm = _NajdiRezervaci(value);
				}
				break;
				case "InputPocet":
					if (!inputParams.GetBoolean("canceled", false))
					{
						// Keys match those written by InputPocet._ResetKeyValues, plus
						// ProcesBaleni set by its pack button.
						var rezervace = inputParams.GetInt32("Rezervace", 0);
						var zdroj = inputParams.GetInt32("Zdroj", 0);
						var wmsPolozka = inputParams.GetInt32("WMSPolozka", 0);
						var cisloObjektu = inputParams.GetInt32("Objekt", 0);
						var mj = inputParams.GetInt32("MJ", 0);
						// Pocet is the line quantity and Zadano the entered quantity; in modes 1
						// and 2 InputPocet sets them equal.
						var pocet = Convert.ToDecimal(inputParams.Get("Pocet"));
						var zadano = Convert.ToDecimal(inputParams.Get("Zadano"));
						var pozice = inputParams.GetInt32("CilovaPozice", 0);
						var zakazka = inputParams.GetInt32("Zakazka", 0);
						var bale = inputParams.GetBoolean("ProcesBaleni", false);
						using (INrsInstance rezInstance = NrsInstance.GetInstance(TabulkaRezervace))
						{
							rezInstance.Retrieve(rezervace);
							string stav = StavVyskladneno;
							// Example: Pocet 10 and Zadano 7 gives StavCastecneVyskladneno and
							// appends a note line with 10 and the unit reference, joined to an
							// existing note by CRLF.
							if (zadano < pocet)
							{
								stav = StavCastecneVyskladneno;
								var puvodni_poznamka = rezInstance.Master.GetItemString(0, "poznamka", "");
								if (!string.IsNullOrEmpty(puvodni_poznamka))
									puvodni_poznamka += "\r\n";
								puvodni_poznamka += Message.GetMessage("GatWMS023130", pocet.ToString("0.0#####"), SqlSelect.GetReference(mj));
								rezInstance.DataContainer.SetItem(rezInstance.Master, 0, "poznamka", puvodni_poznamka);
							}
							// Runs after the partial check, so an existing WMS item or direct mode
							// always ends with StavCekaNaExpedici, though the partial note stays.
							if (wmsPolozka > 0 || _primeVychystani)
								stav = StavCekaNaExpedici;
							rezInstance.DataContainer.SetItem(rezInstance.Master, 0, "uzivatelsky_stav", stav);
							rezInstance.Update();
						}
						using (var polInstance = NrsInstance.GetInstance(TabulkaWmsPolozka, TridaWmsPolozka))
						{
							// An existing item is retrieved unchanged; otherwise a new item is
							// filled in below.
							if (wmsPolozka > 0)
							{
								polInstance.Retrieve(wmsPolozka);
							}
							else
							{
								// The new item is linked to the current document and the
								// reservation, with type "T"; pocet_nenalezeno is the shortfall,
								// e.g. 10 minus 7 gives 3.
								polInstance.Reset();
								polInstance.DataContainer.SetRelation(polInstance.Master, 0, "wms_doklad", WmsDoklad);
								polInstance.DataContainer.SetRelation(polInstance.Master, 0, "podklad", rezervace);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "typ", "T");
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "zdroj", zdroj);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "podklad_polozka", cisloObjektu);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "merna_jednotka", mj);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "pocet_jednotka", zadano);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "pocet_nenalezeno", pocet - zadano);
							}
							// Order checks: the relation count for the position must be at most 1
							// and, if 1, point to this order; with none, a relation is created, so
							// a position ends up bound to one order. No order at all is an error,
							// and a missing position with an order is an error only when not
							// packing.
							if (wmsPolozka > 0 || _primeVychystani)
							{
								if (zakazka > 0 && pozice > 0)
								{
									var dynamickeVztahy = SqlSelect.GetRecordsForRelation(VztahExpediceZakazka, pozice, RelationSide.Src, out var zakazky);
									if (dynamickeVztahy > 1)
										Message.Error("GatWMS023287");
									if (dynamickeVztahy == 1 && zakazky[0] != zakazka)
										Message.Error("GatWMS023289");
									if (dynamickeVztahy == 0)
										SqlSelect.AddDynamicRelation(pozice, zakazka, VztahExpediceZakazka, RelationSide.Src);
								}
								else if (zakazka <= 0)
									Message.Error("GatWMS023290");
								else if (!bale)
									Message.Error("GatWMS023382");
								//odkládací pozice se vychystaného zboží pak bude ta vybraná, na expediční pozici se musí nacházet dynamický doklad
								polInstance.DataContainer.SetRelation(polInstance.Master, 0, "umisteni_2", pozice);
								polInstance.DataContainer.SetRelation(polInstance.Master, 0, "obchodni_pripad", zakazka);
								polInstance.DataContainer.SetItem(polInstance.Master, 0, "stav", "R");
							}
							// Only items that took the branch above get state "R", which lets
							// RealizeCheck pass them.
							polInstance.Update();
							// A label is printed only for a newly created item, using the record
							// number assigned by Update.
							if (wmsPolozka == 0)
								_TiskPolozky(polInstance.RecordNumber);

							if (bale)
							{
								//vygenerování navazující výdejky
								var vydejka = 0;
								// Collects the object numbers of the reservation lines, which the
								// Cowley function takes as its input set, run in the reservation's
								// folder.
								var repoVydejek = "SELECT cislo_objektu FROM lcs.sk_polozka WHERE cislo_subjektu  = " + Format.ToSql(rezervace);
								SqlSelect.GetInt32Array(repoVydejek, out var seznamVydejek);
								using (var cowleyNavVydej = NrsCowley.GetCowley(TabulkaRezervace, "vystav_navaznou_vyd_z_rez", SqlSelect.GetFolderNumber(rezervace), true))
								{
									cowleyNavVydej.Initialize(seznamVydejek, Caller.Cowley);
									cowleyNavVydej.ParamsOK = true;
									cowleyNavVydej.Run();
									// Exactly one issue document is expected; its number is the
									// first result.
									if (cowleyNavVydej.ResultSet.Count != 1)
										Message.Error("Nevystavila se právě 1 (ale %0) návazná výdejka.", cowleyNavVydej.ResultSet.Count);
									vydejka = cowleyNavVydej.ResultSet[0];
								}
								using (var vydejkaInstance = NrsInstance.GetInstance(TabulkaVydejka))
								{
									vydejkaInstance.Retrieve(vydejka);
									//test že na výdejce existuje právě 1 položka
									if (vydejkaInstance.Entries.RowCount() != 1)
									{
										Message.Error("Návazná výdejka nemá právě 1 (ale %0) položku.", vydejkaInstance.Entries.RowCount());
									}
									// Example: line quantity 10 and Zadano 7 gives a warning and
									// rewrites the line to 7; Update runs only when something
									// changed.
									var mnozstviVyd = vydejkaInstance.Entries.GetItemDecimal(0, "pocet_jednotka", 0m);
									if (mnozstviVyd != zadano)
									{
										Message.Warning("Množství na výdejce (%0) se liší od množství zadaného (%1) bude upraveno.", mnozstviVyd.ToString("0.0#####"), zadano.ToString("0.0#####"));
										vydejkaInstance.DataContainer.SetItem(vydejkaInstance.Entries, 0, "pocet_jednotka", zadano);
									}
									if (vydejkaInstance.HasChanges)
									{
										vydejkaInstance.Update();
									}
								}
								// The packing function gets the issue document as its source and
								// no offer of in-progress documents; its return comes back under
								// "NavaznaFunkceBaleni".
								Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
								kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
								kontext.Reset(KontextKeys.HT_KEY_PODKLAD, vydejka);
								newForm = FModul.RunWmsFunction(_fceBaleni, Sklad, Uzivatel, Modul, kontext, "NavaznaFunkceBaleni");
							}
						}
						// The reservation is added to the document's source list once, then the
						// document is saved.
						PodkladoveDoklady.AddWhenNotExists(rezervace);
						UpdateDokladu();						
					}
					// The page is reloaded only when no follow-up form opened; the packing form
					// triggers its own reload on return.
					if (newForm == null)
						ReLoadSelectedPage();
					break;
				case "NavaznaFunkceBaleni":
					ReLoadSelectedPage();
					break;
				case "Nenalezeno":
				case "Poskozeno":
					// Only "yes" writes a state; "no", "cancel" and any other answer leave the
					// reservation untouched.
					switch (inputParams["answer"] as string)
					{
						case "yes":
						{
							// Reservation stored in FlowValues when the button was pressed; the
							// state depends on which question's flow key returned.
							var rezervace = Convert.ToInt32(FlowValues["rezervace"]);
							var hodnota = flowKey == "Nenalezeno" ? StavNenalezeno : StavPoskozeno;
							using (var rezInstance = NrsInstance.GetInstance(TabulkaRezervace))
							{
								rezInstance.Retrieve(rezervace);
								rezInstance.DataContainer.SetItem(rezInstance.Master, 0, "uzivatelsky_stav", hodnota);
								rezInstance.Update();
							}
							ReLoadSelectedPage();
						}
						break;
                        case "no":
                        case "cancel":
                        default:
                            break;
					}
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		protected override bool ShowStornoOnClosing()
		{
			//odpojit zobrazení storna v nadřazené event funkci
			return false;
		}

		protected override SwiftForm RealizeCheck()
		{            
			SwiftForm realizeFormular = null;			
			// Realization is refused while any item of this document still has state 'Z'; items
			// finished in the InputPocet branch carry state 'R'.
			const string nevychystaneRadkySql = "SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE stav = 'Z' and wms_doklad = {0}";
			var repo = String.Format(nevychystaneRadkySql, Format.ToSql(WmsDoklad));
			if (SqlSelect.GetInt32(repo) > 0)
				Message.Error("GatWMS023324");
            // With no such item, the base check decides the returned form.
            realizeFormular = RealizeCheckReturn();
            return realizeFormular;
		}

		/// <summary>
		/// Vyhledá wmsDoklad na základě vstupních parametrů
		/// </summary>
		protected void _NajdiWmsDklad()
		{
			// Picks the newest open document (highest number, order by 1 desc) of this function,
			// operator and location; WmsDoklad is left unchanged when none is found.
			const string sql = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22 where stav = 'Z' and wms_funkce = {0} and operator = {1} and isnull(umisteni_2, 0) = {2} order by 1 desc";				
			var repo = String.Format(sql, Format.ToSql(CisloFunkceWms), Format.ToSql(Uzivatel), Format.ToSql(Umisteni2));
			var wmsDoklad = SqlSelect.GetInt32(repo);
			if (wmsDoklad > 0)
				WmsDoklad = wmsDoklad;
		}

		/// <summary>
		/// Zobrazí browse na základě kontextu kontextRefer nalezené zboží nastaví pomocí funkce _NajdiRezervaci nebo otevře formulář
		/// </summary>
		/// <param name="kontextRefer">Code referenční číslo</param>
		/// <param name="selectForm">Otevřený formulář SelectForm</param>
		protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
		{
			// An empty reference forces the dialog; the caller treats a positive return as the
			// resolved goods card and otherwise shows selectForm, whose answer returns under
			// "SelectValue".
			selectForm = null;
			var cfg = new SelectForm.Config();
			cfg.Reference = kontextRefer;
			cfg.AlwaysShowDialog = (string.IsNullOrEmpty(kontextRefer) ? true : false);
			cfg.RowFilter = true;
			cfg.AllowBarCodeRead = true;
			cfg.Dimension = SwiftDimension.KmenovaKartaSkladu;
			cfg.Buttons = SelectForm.ButtonsEnum.OkStorno;
			cfg.UserData = FuserData();
			cfg.Nadpis = Message.GetMessage("GatWMS022782");
			cfg.Code = "get_zbozi_zdroj";
			selectForm = new SelectForm(Sklad, Uzivatel, "SelectValue", cfg);
			return selectForm.Value(out _);
		}
		private SwiftForm _NajdiRezervaci(int value)
		{
			SwiftForm newFormulář = null;
			// Reuses page 0's query with an extra filter on its '_zdroj' column, so only
			// reservations listed on that page for the goods can match.
			var sql = _page0.Browse.DataStore.GetSqlSelect();
			var filters = new List<WmsGlobals.RowFilter>();
			filters.Add(new WmsGlobals.RowFilter("'_zdroj'", "=" + Format.ToSql(value)));
			var ds = WmsGlobals.SelectDatastore(sql, filters);
			// No match is an error; otherwise the first column of the first row is the
			// reservation, opened in mode 2 (packing allowed when _fceBaleni > 0) in direct mode
			// and in mode 0 without packing otherwise.
			if (ds.RowCount() == 0)
				Message.Error("GatWMS023131", SqlSelect.GetReference(value));
			else if( _primeVychystani)
				newFormulář = new InputPocet(Sklad, Uzivatel, _fceBaleni > 0, ds.GetItemInt32(0, 0), 2, this);
			else
				newFormulář = new InputPocet(Sklad, Uzivatel, false, ds.GetItemInt32(0, 0), 0, this);
			return newFormulář;
		}
		private SwiftForm _NajdiPolozku(string identifikator)
		{
			SwiftForm newFormulář = null;
			// Reuses page 1's query and filters on the alias of its second select column, compared
			// with the scanned identifier.
			var sql = _page1.Browse.DataStore.GetSqlSelect();
			var parser = new SqlParser(sql, 0, 0);
			parser.GetColumnsList(out var cols);
			var key = cols[1];
			var alias = SqlParser.GetColumnAlias(ref key);
			var filters = new List<WmsGlobals.RowFilter>();
			filters.Add(new WmsGlobals.RowFilter(alias, "=" + Format.ToSql(identifikator)));
			var ds = WmsGlobals.SelectDatastore(sql, filters);
			// No match is an error; otherwise the first column of the first row is the WMS item,
			// opened in InputPocet mode 1.
			if (ds.RowCount() == 0)
				Message.Error("GatWMS023279", identifikator);
			else
				newFormulář = new InputPocet(Sklad, Uzivatel, _fceBaleni > 0, ds.GetItemInt32(0, 0), 1, this);
			return newFormulář;
		}

		private void _TiskPolozky(Int32 wmsPolozka)
		{
			var poceKopii = 0;
			// Printing needs a template number and a printer; the copy count comes from the
			// configured expression evaluated for the item.
			var sablona = Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
			var tiskarna = GetParametr("tiskarna_wms_polozka", "");
			var vyrazKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_wms_polozka", "0"));
			if (sablona > 0 && !string.IsNullOrEmpty(tiskarna))
			{
				if (vyrazKopii > 0)
				{
					var kontext = new KeyValueList(true);
					kontext.Reset("subjekt", wmsPolozka);
					kontext.Reset("vyraz", vyrazKopii);

					// The expression is evaluated through "sql_vyraz" with the item as subject,
					// and the copy count is row 0, column 0.
					var datastore = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", kontext, null, null, out _);
					if (datastore.RowCount() > 0)
						poceKopii = datastore.GetItemInt32(0, 0, 0);
				}
				// With no expression, an empty result or a count of 0, nothing is printed.
				if (poceKopii > 0)
				{
					WmsGlobals.TiskDokladu(Caller.Cowley, new Int32Array(new[] { wmsPolozka }), sablona, tiskarna, poceKopii, null, true, Sklad, GetParametr("transformace_wms_polozka", ""), null, false);
				}
			}
		}

		/// <summary>
		/// Dialog that shows one line and asks for a quantity (mode 0) or a target position (modes
		/// 1 and 2), then returns its values under flow key "InputPocet".
		/// </summary>
		[Serializable]
        private class InputPocet : WmsForm
		{
			private SwiftForm _caller;
			private Input _editPocet = new Input("_EditPocet", Message.GetMessage("GatWMS023132"));
			private Input _editPozice = new Input("_EditPozice", Message.GetMessage("GatWMS022736"));
			private int _rezervace;
			private int _wmsPolozka;
			private int _zdroj;
			private int _objekt;
			private int _mj;
			private int _zakazka;
			private int _pozice;
			/// <summary>
			/// _pocet is the quantity on the line; _zadano is what gets reported, either entered in
			/// mode 0 or equal to _pocet in modes 1 and 2.
			/// </summary>
			private decimal _pocet;
			private decimal _zadano;
			private bool _baleni;

			/// <summary>
			/// Location linked to the order through relation 24357 in the load query, 0 when none;
			/// a chosen position must match it.
			/// </summary>
			private int _expedice;
			private string _expediceRefer;

			private Button _btnZabalit;

			/// <summary>
			/// Vystup formuláře v modu waiting_pick je _wmsPolozka, zadane mnozstvi a odkládací pozice s vazbou na expediční pozici
			/// </summary>
			/// <param name="sklad">číslo skladu</param>
			/// <param name="uzivatel">číslo uživatele</param>
			/// <param name="primary">hlavní číslo (rezervace nebo položka vygenerovaná na základě hlavičky vychystávaného dokladu</param>
			/// <param name="mode">režim chování - 0=Rezervace,1=Položka, 2=Automatické vychystání</param>
			/// <param name="caller">původcovský formulář</param>
			public InputPocet(int sklad, int uzivatel, bool baleni, int primary, int mode, SwiftForm caller)
					: base(sklad, uzivatel)
			{
				_baleni = baleni;
				MakePanels(false);
				_caller = caller;
				var userData = _caller.FuserData();
				// Scanning is raised only in modes 1 and 2, where a position is expected.
				TriggerCodeScanned = mode != 0;
				switch (mode)
				{
					case 0:
						Title = Message.GetMessage("GatWMS023280");
						break;
					case 1:
						Title = Message.GetMessage("GatWMS023281");
						break;
					case 2:
						Title = Message.GetMessage("GatWMS023286");
						break;
				}

				FlowKey = "InputPocet";
				Datastore ds = null;
				if (mode == 0 || mode == 2)
				{
					_rezervace = primary;
					userData.Reset("zdroj", _rezervace);
					// Loads the reservation's lines with a positive quantity; relation 24357 on
					// the order supplies the linked location when there is one.
					var repo = "SELECT p.cislo_objektu, p.zdroj, kks.reference_subjektu kks_refer, kks.nazev_subjektu kks_nazev, p.pocet_jednotka, " +
									"isnull(p.jednotka, kks.merna_jednotka) mj, mj.reference_subjektu mj_refer, " +
									"h.reference_subjektu rezervace_refer, " +
									"h.obchodni_pripad zakazka, " +
									"m.cislo_subjektu expedice, " +
									"m.reference_subjektu expedice_refer, " +
									"Format(kks.hmotnost * p.pocet, '0.0#####') hmotnost " +
									"FROM lcs.sk_hlavicka h " +
									"JOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu " +
									"JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj " +
									"LEFT OUTER JOIN lcs.merna_jednotka mj ON mj.cislo_subjektu = isnull(p.jednotka, kks.merna_jednotka) " +
									"LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24357 and vs.cislo_vztaz_subjektu = h.obchodni_pripad " +
									"LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = vs.cislo_subjektu " +
									"WHERE p.pocet_jednotka > 0 and h.cislo_subjektu = " + Format.ToSql(_rezervace);
					ds = SqlSelect.RetrieveDatastore(repo);
					// Exactly one line with a positive quantity is required, because only row 0 is
					// read.
					if (ds.RowCount() == 0)
						Message.Error("GatWMS023134");
					if (ds.RowCount() > 1)
						Message.Error("GatWMS023135");
					_pocet = ds.GetItemDecimal(0, "pocet_jednotka");
					_zdroj = ds.GetItemInt32(0, "zdroj");
					_objekt = ds.GetItemInt32(0, "cislo_objektu");
					_mj = ds.GetItemInt32(0, "mj");
					_zakazka = ds.GetItemInt32(0, "zakazka", 0);
					_expedice = ds.GetItemInt32(0, "expedice", 0);
					_expediceRefer = ds.GetItemString(0, "expedice_refer", "");
				}
				else if (mode == 1)
				{
					_wmsPolozka = primary;
					var repo = "SELECT wp.zdroj, kks.reference_subjektu kks_refer, kks.nazev_subjektu kks_nazev, wp.pocet_jednotka, " +
								"isnull(wp.merna_jednotka, kks.merna_jednotka) mj, mj.reference_subjektu mj_refer, h.cislo_subjektu rezervace, " +
								"h.reference_subjektu rezervace_refer, " +
								"h.obchodni_pripad zakazka, " +
								"m.cislo_subjektu expedice, " +
								"m.reference_subjektu expedice_refer, " +
								"Format(kks.hmotnost * wp.pocet, '0.0#####') hmotnost " +
								"FROM lcs.wms_polozka_22 wp " +
								"JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = wp.zdroj " +
								"LEFT OUTER JOIN lcs.merna_jednotka mj ON mj.cislo_subjektu = isnull(wp.merna_jednotka,kks.merna_jednotka) " +
								"LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu = wp.podklad " +
								"LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24357 and vs.cislo_vztaz_subjektu = h.obchodni_pripad " +
								"LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = vs.cislo_subjektu " +
								"WHERE wp.cislo_nonsubjektu = " + Format.ToSql(_wmsPolozka);
					ds = SqlSelect.RetrieveDatastore(repo);
					// Mode 1 starts from a WMS item and takes the reservation from its podklad; an
					// item without one is an error.
					_rezervace = ds.GetItemInt32(0, "rezervace", 0);
					_pocet = ds.GetItemDecimal(0, "pocet_jednotka");
					_zdroj = ds.GetItemInt32(0, "zdroj");
					_mj = ds.GetItemInt32(0, "mj", 0);
					_zakazka = ds.GetItemInt32(0, "zakazka", 0);
					_expedice = ds.GetItemInt32(0, "expedice", 0);
					_expediceRefer = ds.GetItemString(0, "expedice_refer", "");
					if (_rezervace == 0)
						Message.Error("GatWMS023284");
				}
				// An order is required in every mode, because the parent binds the position to it.
				if (_zakazka == 0)
					Message.Error("GatWMS023285");
				System.Text.StringBuilder table = new StringBuilder();
				var settings = new XmlWriterSettings() { Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Fragment };
				// Builds a small HTML table of goods, name, quantity, reservation and weight;
				// XmlWriter escapes the values.
				using (XmlWriter writer = XmlWriter.Create(table, settings))
				{
					writer.WriteStartElement("table");
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", "Zboží:");
					writer.WriteElementString("td", ds.GetItemString(0, "kks_refer"));
					writer.WriteEndElement();
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", "Název:");
					writer.WriteElementString("td", ds.GetItemString(0, "kks_nazev"));
					writer.WriteEndElement();
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", "Množství:");
					writer.WriteElementString("td", _pocet.ToString("0.0#####") + " " + ds.GetItemString(0, "mj_refer"));
					writer.WriteEndElement();
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", "Rezervace:");
					writer.WriteElementString("td", ds.GetItemString(0, "rezervace_refer"));
					writer.WriteEndElement();
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", "Hmotnost:");
					writer.WriteElementString("td", ds.GetItemString(0, "hmotnost", "") + " Kg");
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				var html = new Html("html", table.ToString());
				Body.AddChildControl(html);
				var inputs = new Inputs(PositionType.Column);
				Body.AddChildControl(inputs);
				_editPocet.TriggerInputChanged = true;
				// Prefilled with format "0.######", e.g. 7.500 shows as "7.5".
				_editPocet.Placeholder = _pocet.ToString("0.######");
				_editPocet.Text = _pocet.ToString("0.######");
				inputs.AddChildControl(_editPocet);
				FocusedObject = _editPocet;
				if (mode == 1 || mode == 2)
				{
					// In modes 1 and 2 the quantity is locked and the full amount is taken; focus
					// goes to the position input, which shows the linked location as placeholder.
					_editPocet.Enabled = false;
					_editPozice.TriggerInputChanged = true;
					if (_expedice > 0) _editPozice.Placeholder = _expediceRefer;
					inputs.AddChildControl(_editPozice);
					FocusedObject = _editPozice;
					_zadano = _pocet;
					if (_baleni)
					{
						var buts = new Buttons(DirectionType.Row);
						buts.AddChildControl(_btnZabalit = new Button("BUT_zabalit", "Zabalit"));
						_btnZabalit.Enabled = true;
						Body.AddChildControl(buts);
					}
				}
				else
				{
					// Mode 0 confirms the quantity with an OK button only.
					var buts2 = new Buttons(DirectionType.Row);
					buts2.AddChildControl(new Button("BUT_ok", Message.GetMessage("GatWMS023036")));
					Body.AddChildControl(buts2);
				}
				Body.AddChildControl(new Label(""));
			}

			protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
			{
				switch (udalost)
				{
					case SwiftEvent.button_clicked:
						switch (objectId)
						{
							case "BUT_ok":
								// Output values are written even when validation fails, and the
								// form is marked closed right after.
								_ZpracujPocet(ref outputParams, ref newForm);
								closed = true;
								break;
							case "BUT_vychystat":
							{
								_PresunNaPozici(ref outputParams);
								closed = true;
								break;
							}
							case "BUT_zabalit":
							{
								outputParams.Reset("ProcesBaleni", true);
								_PresunNaPozici(ref outputParams);
								closed = true;
								break;
							}
							default:
								base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
								break;
						}
						break;
				    case SwiftEvent.input_changed:
				    {
				        switch (objectId)
				        {
				            case "_EditPocet":
				                // Editing the quantity submits at once, like the OK button.
				                _ZpracujPocet(ref outputParams, ref newForm);
				                closed = true;
				                break;
				            case "_EditPozice":
				            {
				                var code = _editPozice.Text;
				                // A position that resolves uniquely is checked and returned;
				                // otherwise the select form is shown and its answer comes back
				                // under "select_3".
				                var pozice = _SelectValue(0, code, out var selectForm, out var reference, "select_3");
				                if (pozice > 0)
				                {
				                    _pozice = pozice;
				                    _PresunNaPozici(ref outputParams);
				                    closed = true;
				                }
				                else
				                    newForm = selectForm;

				                break;
				            }
				        }

				        break;
				    }
				    case SwiftEvent.code_scanned:
					{
						var value = inputParams.GetItemString(0, "code_value", "");
						var type = inputParams.GetItemString(0, "code_type", "");
						// Scans are parsed as locations and go through the same lookup as typed
						// positions.
						var hodnota = ParsovaniCarovehoKoduCwl.GetCodePart(type, value, SwiftDimension.Lokace, Sklad, Caller.Cowley);
						_editPozice.Text = hodnota;
						if (!string.IsNullOrWhiteSpace(hodnota))
						{
							var pozice = _SelectValue(0, hodnota, out var selectForm, out var reference, "select_3");
							if (pozice > 0)
							{
								_pozice = pozice;
								_PresunNaPozici(ref outputParams);
								closed = true;
							}
							else
								newForm = selectForm;
						}
						break;
					}
					case SwiftEvent.form_closed:
						closed = true;
						// Closing the dialog reports "canceled", which the parent's "InputPocet"
						// branch skips.
						outputParams.Reset("canceled", true);
						break;
					default:
						base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
						break;
				}
			}

			protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
			{
				switch (flowKey)
				{
					case "select_3":
					{
						if (!inputParams.GetBoolean("canceled", false))
						{
							var pozice = inputParams.GetInt32("value", 0);
							if(pozice > 0)
							{
								_pozice = pozice;
								// The ComeBack signature has no output list, so the result is
								// written into FlowParams.
								_PresunNaPozici(ref FlowParams);
								closed = true;
							}
						}
						else
							FocusedObject = _editPozice;
						break;
					}
					case "Nekompletni":
					{
						// Confirming the partial-quantity question returns the values already
						// gathered by _ZpracujPocet.
						if (!inputParams.GetBoolean("canceled", false))
						{
							_ResetKeyValues(ref FlowParams);
							closed = true;
						}
						break;
					}
					default:
						base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
						break;
				}
			}

			protected void _ZpracujPocet(ref SwiftKeyValueList outputParams, ref SwiftForm newFormulář)
			{
				// Example with _pocet 10: "12" and "0" give errors, "7" asks the partial question
				// under "Nekompletni", "10" goes straight through; empty text is an error.
				if (!string.IsNullOrWhiteSpace(_editPocet.Text))
				{
					try
					{
						_zadano = Services.ConvertToDecimal(_editPocet.Text);
					}
					catch (FormatException)
					{
						Message.Error("GatWMS023057", _editPocet.Text);
					}
					if (_zadano > _pocet)
						Message.Error("GatWMS023136", _zadano.ToString("0.0#####"), _pocet.ToString("0.0#####"));
					else if( _zadano <= 0)
						Message.Error("GatWMS023137");
					else if (_zadano < _pocet)
					{
						newFormulář = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023138", EditStyles.GetValuatedAttributeDisplayValue(TabulkaRezervace, 0, "uzivatelsky_stav", StavCastecneVyskladneno)), "Nekompletni", true);
					}
				}
				else
					Message.Error("GatWMS023139");
				// The values are written to outputParams in every path, including after an error
				// or the question.
				_ResetKeyValues(ref outputParams);
			}

			/// <summary>
			/// Do parametrů připraví proměnné pro odchozí funkci
			/// </summary>
			protected void _PresunNaPozici(ref SwiftKeyValueList keyValues)
			{
				// When the order has a linked location and a position was chosen, the two must be
				// the same.
				if (_expedice > 0 && _pozice > 0 && _expedice != _pozice)
					Message.Error("GatWMS023283");

				_ResetKeyValues(ref keyValues);
			}

			/// <summary>
			/// Do parametrů připraví proměnné pro odchozí funkci
			/// </summary>
			private void _ResetKeyValues(ref SwiftKeyValueList keyValues)
			{
				// Keys must match what the parent's "InputPocet" branch reads.
				keyValues.Reset("WMSPolozka", _wmsPolozka);
				keyValues.Reset("Zakazka", _zakazka);
				keyValues.Reset("CilovaPozice", _pozice);
				keyValues.Reset("Rezervace", _rezervace);
				keyValues.Reset("Zdroj", _zdroj);
				keyValues.Reset("Objekt", _objekt);
				keyValues.Reset("Pocet", _pocet);
				keyValues.Reset("Zadano", _zadano);
				keyValues.Reset("MJ", _mj);
			}

			/// <summary>
			/// Pokusí se vyhledat záznam podle kontextRefer a navrátí jeho Id, pokud se jej nepodaří jednoznačně nalézt, tak na selectForm vrací otevřené okno formuláře SelectForm
			/// </summary>
			/// <param name="kontextSubjekt">Id výchozího záznamu</param>
			/// <param name="kontextRefer">Hodnota použitá při vyhledávání</param>
			/// <param name="selectForm">Otevřený formulář SelectForm</param>
			protected int _SelectValue(int kontextSubjekt, string kontextRefer, out SelectForm selectForm, out string reference, string code)
			{
				// Location lookup limited by the caller's user data plus the order; an empty
				// reference forces the dialog, and the chosen code is used as both the select code
				// and the flow key.
				selectForm = null;
				reference = "";
				var cfg = new SelectForm.Config();
				cfg.Reference = kontextRefer;
				cfg.Subjekt = kontextSubjekt;
				cfg.AlwaysShowDialog = (string.IsNullOrEmpty(kontextRefer) ? true : false);
				cfg.RowFilter = true;
				cfg.AllowBarCodeRead = true;
				cfg.Dimension = SwiftDimension.Lokace;
				cfg.Buttons = SelectForm.ButtonsEnum.OkStorno;
				cfg.UserData = _caller.FuserData();
				cfg.UserData.Reset("zakazka", _zakazka);
				cfg.Nadpis = Message.GetMessage("GatWMS022736");
				cfg.Code = code;
				selectForm = new SelectForm(Sklad, Uzivatel, code, cfg);
				return selectForm.Value(out reference);
			}
		}
	}
}
