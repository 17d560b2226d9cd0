/*
 * Moves a scanned package or batch to a new warehouse position and records each move as an item of
 * a WMS document. In put-away mode the target position comes from a database function and may need
 * a handover position plus a VNA task. Start picks the truck type and optional VNA, Finalizace
 * builds the header and tabs, and scanner or input events go through _SelectBaleni, _NactiBaleni
 * and _ZalozPolozku, then _SelectPozice and _RealizujPolozku. The private fields _sarze, _baleni,
 * _polozka, _pozice, _predavaciPozice and _cilovaPozice carry one move between events, and
 * _RealizujPolozku clears them all once the move is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Drawing;

using Swift;
using FF = Noris.Cyvelin.WMS.FFunction;
using SF = Swift.SwiftForm;
using Noris.Srv;
using static Noris.Repo.Classes;


namespace Noris.Cyvelin.WMS {
	/// <summary>
	/// Doklad pro Přemístění VNA
	/// </summary>
	[System.Serializable]
	public class F22122 : FDoklad {

		#region TabPage

		/// <summary>
		/// Tab listing the moved items. CloseDialogForm reloads its browse, and the browse's row
		/// count decides whether Storno or Ukončit is offered when the form closes.
		/// </summary>
		protected TabPage TabPresunuto;
		/// <summary>
		/// Created only in put-away mode, so it stays null otherwise.
		/// </summary>
		protected TabPage TabKzaskladneni;

		#endregion

		#region Data

		/// <summary>
		/// When a package of class 22351 is loaded, _baleni holds it and _sarze holds the package's
		/// batch. When anything else is loaded, _baleni is 0 and _sarze holds the scanned number
		/// itself.
		/// </summary>
		private int _sarze;
		private int _baleni;
		/// <summary>
		/// Open document item (state 'Z') of class 22265, or 0 when there is none. JeVseSplneno
		/// allows finishing the document only at 0.
		/// </summary>
		private int _polozka;
		/// <summary>
		/// Chosen position waiting for BUT_Presun. It is set only when auto_confirm is "N";
		/// otherwise the chosen position is realized at once.
		/// </summary>
		private int _pozice;
		/// <summary>
		/// Handover position used when the target needs a VNA task. While it is above 0, the item's
		/// umisteni_2 holds this position and integer_1 holds _cilovaPozice.
		/// </summary>
		private int _predavaciPozice;
		/// <summary>
		/// Final target position. In put-away mode it is computed by
		/// nf_wms_ixvaria_pozice_pro_zaskladneni_vna, and _RealizujPolozku can replace it when the
		/// chosen position lies in another aisle.
		/// </summary>
		private int _cilovaPozice;

		#endregion

		#region Inputs

		private Input _inputBaleni;
		private Input _inputPozice;

		#region Labels

		private Label _zboziLabel;
		private Label _poziceLabel;
		private Label _nazevLabel;
		private Label _pocetLabel;

		#endregion

		#region Buttons

		private Button _btnZrusit;
		private Button _btnPresun;

		#endregion

		#endregion

		/// <summary>
		/// Put-away mode. In it, loading a package creates the item immediately, the target is
		/// computed, and BUT_Zrusit and the K zaskladnění tab exist.
		/// </summary>
		private bool _zaskladneni;
		/// <summary>
		/// When true, _SelectVNA asks for a VNA truck before the base start.
		/// </summary>
		private bool _parovat_vna;

		#region Konstruktor

		/// <summary>
		/// Po vytvoření instance formuláře, se vyvolá tato metoda.
		/// </summary>
		/// <param name="cislo">číslo instance dokladu</param>
		/// <param name="uzivatel">číslo uživatele</param>
		/// <param name="modul">číslo modulu</param>
		/// <param name="kontext">předávaný kontext</param>
		public F22122(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{ }

		#endregion

		#region Inicializace a finalizace doklabu

		/// <summary>
		/// Inicializace FStart.
		/// </summary>
		/// <returns>Osazený FStart</returns>
		protected override SwiftForm Inicializace()
		{
			// Only the exact string "A" turns either flag on; any other parameter value leaves it
			// off.
			_zaskladneni = "A" == GetParametr("zaskladneni", "A");
			_parovat_vna = "A" == GetParametr("parovat_vna", "N");

			return base.Inicializace();
		}

		/// <summary>
		/// Finalizace fcv
		/// </summary>
		protected override void Finalizace()
		{
			// Zobrazeni panelu
			MakePanels(true);

			FuserData();

			// panel hlavicky
			Inputs _inputsBaleni = new Inputs(PositionType.Right, 50);
			// TriggerInputChanged makes edits raise input_changed, which ZpracujUdalostBody turns
			// into a package lookup.
			_inputBaleni = new Input("input_baleni", "Balení") { TriggerInputChanged = true };
			_inputsBaleni.AddChildControl(_inputBaleni);
			Head.AddChildControl(_inputsBaleni);

			Inputs _inputsPozice = new Inputs(PositionType.Right, 50);
			// A typed position is resolved by _SelectPozice. This input stays hidden until a
			// package, batch or item is loaded.
			_inputPozice = new Input("input_pozice", "Pozice") { TriggerInputChanged = true };
			_inputsPozice.AddChildControl(_inputPozice);
			Head.AddChildControl(_inputsPozice);

			// Shows the final target when a handover is used, or the current position of a loaded
			// batch or package.
			_poziceLabel = new Label("cilova_pozice", "Cílová pozice") { Bold = true, TextColor = Color.DarkGreen };
			Head.AddChildControl(_poziceLabel);

			_zboziLabel = new Label("zbozi", "Zboží") { TextColor = Color.Blue };
			Head.AddChildControl(_zboziLabel);
			_nazevLabel = new Label("nazev", "Název") { TextColor = Color.Blue };
			Head.AddChildControl(_nazevLabel);
			_pocetLabel = new Label("pocet", "Počet") { TextColor = Color.DarkRed };
			Head.AddChildControl(_pocetLabel);

			Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Left);
			Head.AddChildControl(buttons);
			// The cancel button exists only in put-away mode. Otherwise _btnZrusit stays null,
			// which is why ReLoadSelectedPage checks it before use.
			if (_zaskladneni) buttons.AddChildControl(_btnZrusit = new Button("BUT_Zrusit", "Zrušit"));

			// The confirm button exists only when auto_confirm is "N". In that mode a chosen
			// position is only remembered in _pozice until the button is pressed.
			if (GetParametr("auto_confirm", "A") == "N")
				buttons.AddChildControl(_btnPresun = new Button("BUT_Presun", "Přesunout"));

			// Panel záložek
			TabPresunuto = new TabPage($"TabPresunuto", "Přesunuto", true);
			TabControl.AddChildControl(TabPresunuto);
			// Browse over the query keyed "select_0" for this warehouse; the other tab uses
			// "select_1".
			WmsBrowse wmsbrowse = new WmsBrowse($"browse_presunuto", base.Sklad, "select_0", FuserData()) {
				EnableSelecting = false,
				EnableSorting = true
			};
			TabPresunuto.AddBrowse(wmsbrowse);

			// The tab was just added, so the last index is this tab. A VychoziZalozka of 0
			// therefore selects Přesunuto.
			if (VychoziZalozka == 0)
				TabControl.SelectedIndex = TabControl.Controls.Count - 1;

			if (_zaskladneni)
			{
				TabKzaskladneni = new TabPage($"TabKzaskladneni", "K zaskladnění", true);
				TabControl.AddChildControl(TabKzaskladneni);
				WmsBrowse wmsbrowseKzaskladneni = new WmsBrowse($"browse_kzaskladneni", base.Sklad, "select_1", FuserData()) {
					EnableSelecting = false,
					EnableSorting = true
				};
				TabKzaskladneni.AddBrowse(wmsbrowseKzaskladneni);

				// The same rule for the second tab, which exists only in put-away mode.
				if (VychoziZalozka == 1)
					TabControl.SelectedIndex = TabControl.Controls.Count - 1;
			}

			// Defaultní zaměřené pole v dokladu:
			FocusedObject = _inputBaleni;

			GenerujInfoZalozky(2, 3);

			// Načtení rozpracované položky
			if (!NewWmsDocument)
			{
				// Reopening an existing document resumes a move that was interrupted: the first
				// item still in state 'Z' becomes _polozka again. Its batch and package are read
				// back from the item's attributes.
				_polozka = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where stav = 'Z' and wms_doklad = " + WmsDoklad.ToSql(), 0);
				if (_polozka > 0)
				{
					_sarze = SqlSelect.GetAttributeInt32(22265, _polozka, "vyrobni_sarze_rel", AttributeTypes.Reference);
					_baleni = SqlSelect.GetAttributeInt32(22265, _polozka, "baleni", AttributeTypes.Reference);
				}
			}

			//Vytvoreni(refresh) aktivnich TabPage podle aktualniho TabIndex
			CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
			// Refreshes the header from whatever state was just restored.
			ReLoadSelectedPage();
		}

		/// <summary>
		/// Start dokladu
		/// </summary>
		protected override SF Start()
		{
			// "N" forces Kolo to 0 before VNA selection, "V" keeps the current Kolo, and any other
			// value asks the truck question. The answer comes back as "DotazTypVoziku".
			string typVoziku = GetParametr("typ_voziku", "");
			// An existing document skips truck and VNA selection entirely.
			if (WmsDoklad > 0)
			{
				// Uz existuje WMS doklad, nevolat SelectVNA
				return base.Start();
			} else if (typVoziku == "N") {
				Kolo = 0;
				return _SelectVNA();
			} else if (typVoziku == "V") {
				return _SelectVNA();
			}

			// Jinak se dotazat na VV ci NV
			return new QuestionForm(base.Sklad, base.Uzivatel, "Je použit vysokozdvižný vozík?", "DotazTypVoziku", false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Preplneni stavajici polozky hlavicky (Napr. jina vazba nez na zdroj)
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			// First resets the header to its empty state: only the package input is enabled and
			// focused. It then fills one of three views: an open item, a loaded batch outside
			// put-away mode, or a loaded package outside put-away mode.
			base.ReLoadSelectedPage();

			Datastore dataStore = new Datastore();
			_inputBaleni.Enabled = true;
			_inputBaleni.Text = "";
			_zboziLabel.Text = "";
			_nazevLabel.Text = "";
			_pocetLabel.Text = "";
			_poziceLabel.Text = "";
			_inputPozice.Invisible = true;
			_inputPozice.Label = "Cílová pozice";
			if (_btnZrusit != null) _btnZrusit.Invisible = true;
			if (_btnPresun != null) _btnPresun.Invisible = true;

			FocusedObject = _inputBaleni;
			string select;

			// An open item takes precedence. The query's m3 join uses isnull(integer_1,
			// umisteni_2), so umisteni_retrak_refer is the final target when a handover exists and
			// the plain target otherwise.
			if (_polozka > 0)
			{
				// Nacteni dat existujici polozky
				select = @"select 
kks.reference_subjektu zbozi_refer, 
isnull(kks.nazev_subjektu, 'Heterogenní paleta') zbozi_nazev, 
p.pocet,
m2.reference_subjektu umisteni_2_refer, 
m3.reference_subjektu umisteni_retrak_refer,
isnull(wz.nazev_subjektu, sarze.reference_subjektu) id_baleni,
mj.reference_subjektu mj_refer,
p.umisteni_2,
p.integer_1
from lcs.wms_polozka_22 p
left outer join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj
join lcs.misto m2 on m2.cislo_subjektu = p.umisteni_2
join lcs.misto m3 on m3.cislo_subjektu = isnull(p.integer_1, p.umisteni_2)
left outer join lcs.vyrobni_cislo sarze on sarze.cislo_subjektu = p.vyrobni_sarze_rel
left outer join lcs.wms_zasilka_22 wz on wz.cislo_subjektu = p.baleni
left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = p.merna_jednotka
where p.cislo_nonsubjektu = " + _polozka.ToSql();
				dataStore = SqlSelect.RetrieveDatastore(select);
				if (dataStore.RowCount() == 1)
				{
					// While an item is open, the package cannot be changed; only a position can be
					// scanned or the item cancelled.
					_inputBaleni.Enabled = false;
					_inputBaleni.Text = dataStore.GetItemString(0, "id_baleni");
					_zboziLabel.Text = dataStore.GetItemString(0, "zbozi_refer");
					_nazevLabel.Text = dataStore.GetItemString(0, "zbozi_nazev");
					decimal pocet = dataStore.GetItemDecimal(0, "pocet");
					if (pocet > 0) _pocetLabel.Text = "Množství: " + pocet.ToString("0.######") + " " + dataStore.GetItemString(0, "mj_refer");
					// Example: an item with umisteni_2 = H and integer_1 = T ends with
					// _predavaciPozice = H and _cilovaPozice = T, and the input is relabelled as
					// the handover position. Without integer_1, _cilovaPozice stays at umisteni_2.
					_cilovaPozice = dataStore.GetItemInt32(0, "umisteni_2");
					if (!dataStore.IsNull(0, "integer_1")) {
						_inputPozice.Label = "Předávací pozice";
						_poziceLabel.Text = "Cílová pozice: " + dataStore.GetItemString(0, "umisteni_retrak_refer");
						_predavaciPozice = _cilovaPozice;
						_cilovaPozice = dataStore.GetItemInt32(0, "integer_1");
					}
					_inputPozice.Invisible = false;
					if (_btnZrusit != null) _btnZrusit.Invisible = false;
					// The placeholder shows the position the item expects, meaning the handover
					// position when one is used.
					_inputPozice.Placeholder = dataStore.GetItemString(0, "umisteni_2_refer");
					_inputPozice.Text = "";
					FocusedObject = _inputPozice;

					// _pozice is above 0 only after a selection with auto_confirm "N", the same
					// condition under which _btnPresun was created.
					if (_pozice > 0)
					{
						_inputPozice.Text = SqlSelect.GetReference(_pozice);
						_btnPresun.Invisible = false;
						FocusedObject = _btnPresun;
					}
				}
				else Message.Error("Chyba při načtení WMS položky.");
			} else if (!_zaskladneni) {
				if (_sarze > 0) {
					// Nacteni rozpadu stavu dle zadane sarze
					_inputPozice.Invisible = false;
					FocusedObject = _inputPozice;
					_inputBaleni.Text = SqlSelect.GetReference(_sarze);
					select = @"select distinct
kks.reference_subjektu zbozi_refer, 
kks.nazev_subjektu zbozi_nazev, 
r.pocet_stav,
m.reference_subjektu umisteni_refer, 
mj.reference_subjektu mj_refer
from lcs.stav_sk_rozpad r
join lcs.stav_sk ss on ss.zdroj = r.zdroj and ss.sklad = r.sklad
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = r.zdroj
join lcs.misto m on m.cislo_subjektu = r.umisteni
join lcs.vyrobni_cislo sarze on sarze.cislo_subjektu = r.sarze
join lcs.merna_jednotka mj on mj.cislo_subjektu = ss.merna_jednotka
where r.pocet_stav > 0
and r.sarze = " + _sarze.ToSql();
					dataStore = SqlSelect.RetrieveDatastore(select);
					// The batch must have exactly one breakdown row with nonzero stock; any other
					// count is reported with the actual number. Row 0 is then used for the labels.
					if (dataStore.RowCount() != 1) Message.Error("Pro zadanou šarži '%0' se nedohledal právě jeden (ale %1) nenulový rozpad stavu skladu.", SqlSelect.GetReference(_sarze), dataStore.RowCount().ToString());

					_zboziLabel.Text = dataStore.GetItemString(0, "zbozi_refer");
					_nazevLabel.Text = dataStore.GetItemString(0, "zbozi_nazev");
					decimal pocet = dataStore.GetItemDecimal(0, "pocet_stav");
					if (pocet > 0) _pocetLabel.Text = "Množství: " + pocet.ToString("0.######") + " " + dataStore.GetItemString(0, "mj_refer");
					_poziceLabel.Text = "Pozice: " + dataStore.GetItemString(0, "umisteni_refer");

					if (_pozice > 0)
					{
						_inputPozice.Text = SqlSelect.GetReference(_pozice);
						_btnPresun.Invisible = false;
						FocusedObject = _btnPresun;
					}
				} else if (_baleni > 0) {
					// Nacteni rozpadu stavu dle zadaneho baleni
					_inputPozice.Invisible = false;
					FocusedObject = _inputPozice;
					_inputBaleni.Text = SqlSelect.GetName(_baleni);
					select = @"select distinct
m.reference_subjektu umisteni_refer
from lcs.stav_sk_rozpad r
join lcs.misto m on m.cislo_subjektu = r.umisteni
where r.pocet_stav > 0
and r.uz_id1 = " + _baleni.ToSql();
					// For a package only the distinct locations are read, and exactly one is
					// expected. The goods labels show a fixed mixed-pallet name instead of a
					// product.
					dataStore = SqlSelect.RetrieveDatastore(select);
					if (dataStore.RowCount() != 1) Message.Error("Pro zadané balení '%0' se nedohledalo právě jedno (ale %1) umístění s nenulovým rozpadem stavu skladu.", SqlSelect.GetName(_baleni), dataStore.RowCount().ToString());

					_nazevLabel.Text = "Heterogenní paleta";
					_poziceLabel.Text = "Pozice: " + dataStore.GetItemString(0, "umisteni_refer");

					if (_pozice > 0)
					{
						_inputPozice.Text = SqlSelect.GetReference(_pozice);
						_btnPresun.Invisible = false;
						FocusedObject = _btnPresun;
					}
				}
			}
		}

		/// <summary>
		/// Vrati titulek dokladu
		/// </summary>
		public override string Title
		{
			get
			{
				string _title = base._title;
				// Appends the chosen VNA truck's reference when exactly one truck is bound in
				// Vztahy1.
				if (Vztahy1 != null && Vztahy1.Count == 1) _title += " " + SqlSelect.GetReference(Vztahy1[0]);
				// Only in put-away mode without a fixed truck type does the title show the lift
				// type: Kolo 0 means low lift, anything else high lift.
				if (_zaskladneni && GetParametr("typ_voziku", "") == "") _title += (Kolo == 0 ? " nízkozdvih" : " vysokozdvih");

				return _title;
			}
			set
			{
				base._title = value;
			}
		}

		protected override bool DohledavatWmsDoklad()
		{
			return false;
		}

		/// <summary>
		/// Osetri zmenu FormCloseDialog pred predanim do FormBaseForm
		/// </summary>
		/// <returns>CloseDialog</returns>
		protected override FF.CloseDialog CloseDialogForm()
		{
			// Reloads the moved-items browse so the row counts used by ShowStornoOnClosing and
			// ShowUkoncitOnClosing are current.
			TabPresunuto.Browse.LoadData();
			return base.CloseDialogForm();
		}

		protected override bool ShowStornoOnClosing() {
			// Storno is offered only when nothing was moved, and Ukončit only when something was.
			// Exactly one of the two is true.
			return TabPresunuto.Browse.DataStore.RowCount() == 0;
		}

		protected override bool ShowUkoncitOnClosing() {
			return TabPresunuto.Browse.DataStore.RowCount() > 0;
		}

		/// <summary>
		/// Overit, zda uz mohu provest ukonceni dokladu
		/// Pokud se doklad ukoncuje, proved kontroly a pokud jsou vsechny kontroly OK, tak vrat TRUE, jinak Message.Error
		/// Pokud nechci provadet kontroly - return TRUE
		/// </summary>
		/// <returns>TRUE / FALSE</returns>
		protected override bool JeVseSplneno()
		{
			// The document can be finished only when no item is left open.
			return _polozka == 0;
		}

		#region InputActivated, SelectForm

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			// kontextBaleni and kontextPozice stay null unless this event supplies text for that
			// field. After the switch, at most one of them is non-null, and it is resolved by a
			// selection dialog.
			Audio = "";

			string kontextBaleni = null;
			string kontextPozice = null;

			switch (udalost)
			{
				case SwiftEvent.button_clicked:
					switch (objectId)
					{
						// Deletes the open item and clears every move field, returning the form to
						// the package scan. closed is forced to false so the form stays open.
						case "BUT_Zrusit":
							if (_polozka > 0)
							{
								NrsInstance.Delete(22265, _polozka);
								_sarze = 0;
								_baleni = 0;
								_polozka = 0;
								_pozice = 0;
								_cilovaPozice = 0;
								_predavaciPozice = 0;
								_inputBaleni.Text = "";
								_inputPozice.Text = "";
							}
							closed = false;
							break;
						case "BUT_Presun":
							// Outside put-away mode the item is created only now, at confirmation
							// time. In put-away mode it already exists from _NactiBaleni.
							if (!_zaskladneni) _polozka = _ZalozPolozku();
							// Confirms the position remembered in _pozice, which was set by an
							// earlier selection under auto_confirm "N".
							_RealizujPolozku(_pozice);
							break;
						default:
							base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
							break;
					}
					break;
				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_baleni":
							kontextBaleni = _inputBaleni.Text;
							break;
						case "input_pozice":
							kontextPozice = _inputPozice.Text;
							break;
					}
					break;
				case SwiftEvent.code_scanned:
					string barcode = inputParams.GetItemString(0, "code_value", "");
					string barcodetype = inputParams.GetItemString(0, "code_type", "");

					// A scan goes to whichever field has focus. Example: with focus on the
					// position input, the barcode becomes kontextPozice.
					if (FocusedObject == _inputBaleni)
						kontextBaleni = barcode;
					else if (FocusedObject == _inputPozice)
						kontextPozice = barcode;
					else Message.Error("Vyberte pole pro načtení čárového kódu.");

					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
			}

			if (kontextBaleni != null)
			{
				// A result of 0 means no single match was found, so the selection form is shown
				// and its answer returns as "SelectBaleni". Any other result is loaded directly.
				int result = _SelectBaleni(kontextBaleni, out SelectForm bSelectForm);
				if (result == 0)
					newForm = bSelectForm;
				else
					_NactiBaleni(result);
			}
			else if (kontextPozice != null)
			{
				int result = _SelectPozice(kontextPozice, out SelectForm pSelectForm);
				if (result == 0)
					newForm = pSelectForm;
				else {
					// With auto_confirm "N" the position is only remembered. Otherwise it is
					// realized immediately, after creating the item first when not in put-away
					// mode.
					if (GetParametr("auto_confirm", "A") == "N")
					{
						_pozice = result;
					}
					else
					{
						if (!_zaskladneni) _polozka = _ZalozPolozku();
						_RealizujPolozku(result);
					}
				}
			}

			// Refreshes the header unless the form is closing or another form is about to be
			// shown, so state changed above becomes visible.
			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "DotazTypVoziku":
					// Any answer other than "no" leaves Kolo as it was. Both branches then
					// continue to VNA selection.
					object answer = inputParams["answer"];
					switch (answer as string)
					{
						case "no":
							Kolo = 0;
							break;
					}
					newForm = _SelectVNA();
					break;
				case "SelectVNA":
					// Cancelling the VNA selection closes the whole form. A chosen truck is stored
					// in Vztahy1, which feeds Title and the target lookup in _ZalozPolozku.
					if (!inputParams.GetBoolean("canceled", false)) {
						int vna = inputParams.GetInt32("value");
						if (vna > 0) {
							Vztahy1 = new Int32Array(new[] { vna });
							newForm = base.Start();
						}
					} else closed = true;
					break;
				case "SelectBaleni":
					if (!inputParams.GetBoolean("canceled", false))
					{
						int value = inputParams.GetInt32("value");
						// Same outcome as a unique direct match in ZpracujUdalostBody.
						if (value > 0) _NactiBaleni(value);
					}
					break;
				case "SelectPozice":
					if (!inputParams.GetBoolean("canceled", false))
					{
						int value = inputParams.GetInt32("value");
						// Mirrors the direct-match path: remember the position for BUT_Presun, or
						// create and realize the item at once.
						if (value > 0) {
							if (GetParametr("auto_confirm", "A") == "N")
							{
								_pozice = value;
							}
							else
							{
								if (!_zaskladneni) _polozka = _ZalozPolozku();
								_RealizujPolozku(value);
							}
						}
					}
					break;

				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}

			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		/// <summary>
		/// Nastavi proměnné _sarze, _baleni, pokud je _zaskladneni, založí položku dokladu
		/// </summary>
		/// <param name="baleni">Primer baleni</param>
		private void _NactiBaleni(int baleni)
		{
			// Example: scanning package 500 whose batch is 77 gives _baleni = 500 and _sarze = 77.
			// Scanning batch 77 directly gives _baleni = 0 and _sarze = 77.
			if (SqlSelect.GetClassNumber(baleni) == 22351)
			{
				_baleni = baleni;
				_sarze = SqlSelect.GetAttributeInt32(22351, baleni, "sarze", AttributeTypes.Reference);
			}
			else
			{
				_baleni = 0;
				_sarze = baleni;
			}
			// Looks for VNA tasks on the same batch or package that are not in states U, C or S.
			string select = @"select stav_ukolu_vna, typ_operace_vna 
from lcs.vna_ukol_22 u 
where (u.sarze = " + _sarze.ToSql() + @" or u.baleni = " + _baleni.ToSql() + @")
and stav_ukolu_vna not in ('U','C','S')";
			Datastore dataStore = SqlSelect.RetrieveDatastore(select);
			// Only the first matching task is judged. States F and P only warn, because
			// _RealizujPolozku later sets such unlinked tasks to 'S'; every other state is
			// reported as an error.
			if (dataStore.RowCount() > 0)
			{
				string stav = dataStore.GetItemString(0, "stav_ukolu_vna", "");
				string naBalenii = _baleni == 0 ? SqlSelect.GetReference(_sarze) : SqlSelect.GetName(_baleni);
				if (stav == "F" || stav == "P")
					Message.Warning("K balení '%0' existuje VNA úkol na '%1' ve stavu '%2'. Přesunutím balení bude úkol stornován.", naBalenii, EditStyles.GetDisplayValue("typ_operace_vna_22", dataStore.GetItemString(0, "typ_operace_vna")), EditStyles.GetDisplayValue("stav_ukolu_vna_22", stav));
				else
					Message.Error("K zadanému balení '%0' existuje neukončený VNA úkol na '%1' ve stavu '%2'.", naBalenii, EditStyles.GetDisplayValue("typ_operace_vna_22", dataStore.GetItemString(0, "typ_operace_vna")), EditStyles.GetDisplayValue("stav_ukolu_vna_22", stav));
			}

			// In put-away mode loading the package creates the item immediately.
			if (_zaskladneni) _polozka = _ZalozPolozku();
		}

		/// <summary>
		/// Založí položku v dokladu
		/// </summary>
		/// <returns>Číslo instance položky</returns>
		private int _ZalozPolozku()
		{
			int cislo = 0;
			// The handover is reset for every new item; it is set again only when the target needs
			// one.
			_predavaciPozice = 0;
			if (_zaskladneni) {
				// najdu umisteni pro zaskladneni
				int vna = 0;
				if (Vztahy1 != null && Vztahy1.Count == 1) vna = Vztahy1[0];
				// The target comes from the database function, given the package (or the batch
				// when there is no package), Kolo, 0 and the bound VNA (0 when none or several are
				// bound).
				_cilovaPozice = SqlSelect.GetInt32("select lcs.nf_wms_ixvaria_pozice_pro_zaskladneni_vna(" + (_baleni > 0 ? _baleni : _sarze).ToSql() + ", " + Kolo.ToSql() + ", 0, " + vna.ToSql() + ")", 0);
				if (_cilovaPozice == 0) Message.Error("Nepodařilo se dohledat pozici vhodnou pro zaskladnění.");

				// Pokud je nalezena pozice retrakova
				string typPozice = SqlSelect.GetAttributeString(414, _cilovaPozice, "wms_typ", AttributeTypes.Decimal);
				// A target of wms_typ "A" is reached through a handover position. The first row of
				// _SelectProPredavaciPozice(0) supplies it, and that query depends on
				// _cilovaPozice and Kolo set just above.
				if (typPozice == "A") {
					// Najdu predavaci pozice v zapise
					Datastore dspredavaci = SqlSelect.RetrieveDatastore(_SelectProPredavaciPozice(0));
					if (dspredavaci.RowCount() == 0) Message.Error("Není k dispozici volná předávací pozice.");
					else _predavaciPozice = dspredavaci.GetItemInt32(0, "predavaci_pozice", 0);
					if (_predavaciPozice == 0) Message.Error("Není k dispozici volná předávací pozice.");

					//Kontrola, ze mezi tim nekdo pozici blokoval:
					string todovna = SqlSelect.GetString("select blokovano_vna from lcs.uda_misto WITH (ROWLOCK, UPDLOCK) where cislo_subjektu = " + _predavaciPozice.ToSql(), "A");
					if (todovna == "A") Message.Error("Došlo k zablokování vybrané předávací pozice.");
				}
			}

			string select = "select cislo_nonsubjektu rozpad, zdroj, umisteni, pocet_stav from lcs.stav_sk_rozpad r where r.pocet_stav > 0 and r.uz_id1 = " + _baleni.ToSql();
			// When a batch is known, the batch query replaces the package query. A package with a
			// batch is therefore matched by its batch, and exactly one nonzero row is required.
			if (_sarze > 0) select = "select cislo_nonsubjektu rozpad, zdroj, umisteni, pocet_stav from lcs.stav_sk_rozpad r where r.pocet_stav > 0 and r.sarze = " + _sarze.ToSql();
			Datastore dataStore = SqlSelect.RetrieveDatastore(select);
			int rows = dataStore.RowCount();
			if (rows == 0) Message.Error("Pro zadané balení nebyl nalezen nenulový rozpad stavu skladu.");
			if (_sarze > 0 && rows != 1) Message.ErrorWithContext(0, 0, _sarze, "Nebyl nazelen právě jeden (ale %0) nenulový rozpad zadané šarže.", rows.ToString());

			using (WmsPolozkaInst polozkaDoklad = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
			{
				polozkaDoklad.Reset();
				polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "wms_doklad", WmsDoklad);
				polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "baleni", _baleni);
				// With a batch, the breakdown id and its full quantity go onto the item. Without
				// one, only the source location of the first breakdown row is stored in
				// umisteni_1.
				if (_sarze > 0) {
					polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "vyrobni_sarze_rel", _sarze);
					polozkaDoklad.SetRozpadIdToPolozka(dataStore.GetItemInt32(0, "rozpad"));
					polozkaDoklad.DataContainer.SetItem(polozkaDoklad.Master, 0, "pocet", dataStore.GetItemDecimal(0, "pocet_stav"));
				}	else {
					polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "umisteni_1", dataStore.GetItemInt32(0, "umisteni"));
				}
				// Pokud je nastavena predavaci pozice dam do cilove pozice predavaci a _cilovaPozice do integer_1
				if (_predavaciPozice > 0) {
					polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "umisteni_2", _predavaciPozice);
					polozkaDoklad.DataContainer.SetItem(polozkaDoklad.Master, 0, "integer_1", _cilovaPozice);
				} else {
					polozkaDoklad.DataContainer.SetRelation(polozkaDoklad.Master, 0, "umisteni_2", _cilovaPozice);
				}
				polozkaDoklad.Update();

				// The new item's record number becomes _polozka in every caller.
				cislo = polozkaDoklad.RecordNumber;
			}

			// Pokud je nastavena predavaci pozice, zaloz vna_ukol
			if (_predavaciPozice > 0) {
				using (INrsInstance ukolVna = NrsInstance.GetInstance(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace)) {
					ukolVna.Reset();
					ukolVna.DataContainer.SetItem(ukolVna.Master, 0, "typ_operace_vna", "Z");
					ukolVna.DataContainer.SetItem(ukolVna.Master, 0, "stav_ukolu_vna", "F");
					ukolVna.DataContainer.SetItem(ukolVna.Master, 0, "maximalni_uroven_regalu", Kolo);

					// Akce s pozicemi
					ukolVna.DataContainer.SetRelation(ukolVna.Master, 0, "odkud", _predavaciPozice);
					ukolVna.DataContainer.SetRelation(ukolVna.Master, 0, "kam", _cilovaPozice);

					// Vazby na sarze/baleni
					ukolVna.DataContainer.SetRelation(ukolVna.Master, 0, "sarze", _sarze);
					ukolVna.DataContainer.SetRelation(ukolVna.Master, 0, "baleni", _baleni);

					// Externi vazba na polozku
					ukolVna.MasterRelations.AddRelation(24508, cislo, RelationSide.Left);
					ukolVna.Update();
				}
			}

			return cislo;
		}

		/// <summary>
		/// Povrzdi polozku wms dokladu
		/// </summary>
		/// <param name="vybranaPozice"></param>
		private void _RealizujPolozku(int vybranaPozice)
		{
			// Zkontrolovat zda se jedna o vozik
			string typVybranePozice = SqlSelect.GetAttributeString(414, vybranaPozice, "wms_typ", AttributeTypes.Decimal);
			// A chosen position of wms_typ "P" is accepted only when a handover exists, and a
			// handover is accepted only with a "P" position. Each mismatch is reported as an
			// error.
			if (typVybranePozice == "P") {
				// Pozice je retrakova
				if (_predavaciPozice > 0) {
					// retrakova pozice regalu neni stejna jako retrakova pozice vozu
					if (vybranaPozice != _predavaciPozice) {
						// Kontrola zda je nova pozice jeste volna, pokud stale neni nebo je blokovana jinym ukolem chyba
						string blokovano = SqlSelect.GetAttributeString(414, vybranaPozice, "blokovano_vna", AttributeTypes.Decimal);
						// A different "P" position than the planned handover is allowed only if it
						// is not blocked by another VNA task.
						if (blokovano == "A") Message.Error("Vybraná pozice je blokována jiným VNA úkolem.");

						// Kontrola, zda je pozice uvnitr sekvence(jsou na stejne ulicce)
						string vybranaUlicka = SqlSelect.GetAttributeString(414, vybranaPozice, "ulicka", AttributeTypes.Decimal);
						string predavaciUlicka = SqlSelect.GetAttributeString(414, _predavaciPozice, "ulicka", AttributeTypes.Decimal);
						// When the chosen position lies in another aisle than the planned
						// handover, a new target is looked up with the chosen position passed as
						// the function's third argument.
						if (vybranaUlicka != predavaciUlicka) {
							// Vybrana pozice neni uvnitr sekvence, je nutne dohledat novou cilovou pozici
							int pozice = SqlSelect.GetInt32("select lcs.nf_wms_ixvaria_pozice_pro_zaskladneni_vna(" + (_baleni > 0 ? _baleni : _sarze).ToSql() + ", " + Kolo.ToSql() + ", " + vybranaPozice.ToSql() + ", 0)", 0);
							if (pozice == 0) Message.Error("Nepodařilo se dohledat pozici vhodnou pro zaskladnění.");
							else _cilovaPozice = pozice;
						}
					}
				} else Message.Error("Položku nelze zaskladnit do retraku.");
			} else {
				// Pozice neni retrakova
				if (_predavaciPozice > 0) Message.Error("Položku nelze zaskladnit mimo retrak.");
			}

			using (WmsPolozkaInst polozkaWms = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
			{
				// Marks the item realized ('R') with the chosen position as umisteni_2. Batch and
				// package are read back from the saved item, not from the fields.
				polozkaWms.Retrieve(_polozka);
				polozkaWms.DataContainer.SetRelation(polozkaWms.Master, 0, "umisteni_2", vybranaPozice);
				polozkaWms.DataContainer.SetItem(polozkaWms.Master, 0, "stav", "R");
				polozkaWms.Update();

				int sarze = polozkaWms.Master.GetItemInt32(0, "vyrobni_sarze_rel", 0);
				int baleni = polozkaWms.Master.GetItemInt32(0, "baleni", 0);
				// Finds one F or P task on the same batch or package that is not linked to this
				// item by relation 24508. That task is cancelled by setting its state to 'S'.
				string select = @"select top 1 cislo_nonsubjektu 
from lcs.vna_ukol_22 u  with (UPDLOCK,ROWLOCK) 
left outer join lcs.vztahysubjektu vs on vs.cislo_subjektu = u.cislo_nonsubjektu and vs.cislo_vztahu = 24508 and vs.cislo_vztaz_subjektu = " + _polozka.ToSql() + @"
where (u.sarze = " + sarze.ToSql() + @" or u.baleni = " + baleni.ToSql() + @")
and vs.cislo_subjektu is null
and stav_ukolu_vna in ('F', 'P')";
				int ukolVna = SqlSelect.GetInt32(select, 0);
				if (ukolVna > 0) {
					// Pokud existuje ukol na paletu, ktery neni svazan s touto polozkou wms_dokladu, nastavit ho na "Storno" (stav = 'S')
					using (INrsInstance ukol = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
					{
						ukol.Retrieve(ukolVna);
						ukol.DataContainer.SetItem(ukol.Master, 0, "stav_ukolu_vna", "S");
						ukol.Update();
					}
				}

				// The parameter value -1 means no process state is written. Convert.ToInt32 throws
				// on a non-numeric value. Put-away mode always uses 4.
				int novyStav = Convert.ToInt32(GetParametr("novy_procesni_stav", "-1"));	// Pri -1 nenastavuji stav
				if (_zaskladneni)	novyStav = 4;

				// Requests the physical move from the item's source location to the chosen
				// position, and links the resulting task to the document through relation 22730.
				int ukolPresun = VnaClientRequestCwl.PresunBaleni(sarze, baleni, polozkaWms.Master.GetItemInt32(0, "umisteni_1", 0), vybranaPozice);
				SqlSelect.AddDynamicRelation(polozkaWms.Master.GetItemInt32(0, "wms_doklad"), ukolPresun, 22730, RelationSide.Left);

				// Update vna_ukolu (presunu baleni). Pokud tam predtim byla pozice predavaci a neni nastavena _predavaciPozice, tak v timto ukolu stale stara retrakova pozice figuruje
				polozkaWms.MasterRelations.GetRelations(24508, RelationSide.Right, out Int32Array cislaUkolu);
				// When exactly one VNA task is linked to the item, it is updated to run from the
				// chosen position to _cilovaPozice and set to 'P', and the process state becomes
				// 8.
				if (cislaUkolu.Count == 1) {
					using (INrsInstance ukol = NrsInstance.GetInstance(VnaUkolInst.CisloTridy)) {
						ukol.Retrieve(cislaUkolu[0]);
						ukol.DataContainer.SetRelation(ukol.Master, 0, "odkud", vybranaPozice);
						ukol.DataContainer.SetRelation(ukol.Master, 0, "kam", _cilovaPozice);
						ukol.DataContainer.SetItem(ukol.Master, 0, "stav_ukolu_vna", "P");
						ukol.Update();

						novyStav = 8;
					}
				}

				if (novyStav >= 0)
				{
					// Nastaveni procesniho stavu sarzi
					if (sarze > 0) SqlSelect.SetAttribute(161, sarze, "wms_procesni_stav", AttributeTypes.Decimal, novyStav);

					// Nastaveni procesniho stavu balenim
					if (baleni > 0) {
						SqlSelect.SetAttribute(22351, baleni, "wms_procesni_stav", AttributeTypes.Decimal, novyStav);

						// Nastaveni procesniho stavu vsem sarzim ktere existuji v pozici!!
						select = @"update lcs.uda_vyrobni_cislo 
set wms_procesni_stav = z.wms_procesni_stav
from lcs.uda_vyrobni_cislo sarze
join lcs.stav_sk_rozpad r on r.sarze = sarze.cislo_subjektu
join lcs.uda_wms_zasilka_22 z on z.cislo_subjektu = r.uz_id1
where r.pocet_stav > 0
and sarze.wms_procesni_stav <> z.wms_procesni_stav
and z.cislo_subjektu = " + baleni.ToSql();
						SqlSelect.ExecuteNonQuery(select);
					}
				}
			}

			// Clears all move state so the next scan starts a new move. ZpracujUdalostBody then
			// refreshes the header.
			_sarze = 0;
			_baleni = 0;
			_polozka = 0;
			_pozice = 0;
			_predavaciPozice = 0;
			_cilovaPozice = 0;
			_inputBaleni.Text = "";
			_inputPozice.Text = "";
		}

		/// <summary>
		/// Vrati SELECT pro výběr volných předávacích pozic u vozíku na určité úrovni
		/// </summary>
		/// <returns></returns>
		private string _SelectProPredavaciPozice(int explicitniPozice)
		{
			// Depends on _cilovaPozice and Kolo, so it must be called only after the target is
			// set. Rows are ordered by aisle ascending, then reference descending, and
			// _ZalozPolozku takes the first row.
			return @"SELECT DISTINCT pp.predavaci_pozice, m.reference_subjektu AS 'Předávací pozice', pp._ulicka, pp._index_patra
FROM lcs.misto m
JOIN lcs.nf_wms_ixvaria_volna_predavaci_pozice(" + _cilovaPozice.ToSql() + "," + explicitniPozice.ToSql() + "," + Kolo.ToSql() + @") pp ON pp.predavaci_pozice = m.cislo_subjektu
ORDER BY 3, 2 DESC";
		}

		/// <summary>
		/// Zobrazi SelectForm s výběrem volných baleni/sarzi
		/// </summary>
		/// <param name="kontextRefer">Kontextovy reference</param>
		/// <returns></returns>
		private int _SelectBaleni(string kontextRefer,	out SelectForm selectForm)
		{
			selectForm = null;

			// Default allowed process states are 1, 3 and 12; outside put-away mode 0, 2, 4, 5 and
			// 7 are added.
			Int32Array procesniStavy = new Int32Array(new[] { 1, 3, 12 });
			if (!_zaskladneni) procesniStavy.AddRange(new Int32Array(new[] { 0, 2, 4, 5, 7 }));

			string povoleneStavy = GetParametr("povolene_procesni_stavy", "");
			if (!string.IsNullOrEmpty(povoleneStavy))
			{
				// A non-empty parameter replaces the defaults entirely. Example: "1,3" gives {1,
				// 3}. int.Parse throws on any entry that is not a number.
				procesniStavy = new Int32Array(povoleneStavy.Split(',').Select(int.Parse));
			}

			SelectForm.Config config = new SelectForm.Config
			{
				Reference = kontextRefer,
				AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
				RowFilter = true,
				AllowBarCodeRead = true,
				Dimension = SwiftDimension.Width300,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = "Výběr balení",
				Code = @"SELECT DISTINCT cislo_subjektu, id_baleni AS [Balení], zakazka_nazev AS [Zakázka]
FROM lcs.wms_ixvaria_baleni_rozpad
WHERE sklad = :sklad
AND wms_procesni_stav in (" + procesniStavy.ToSql() + @")
ORDER BY 2"
			};

			selectForm = new SelectForm(base.Sklad, base.Uzivatel, "SelectBaleni", config)
			{
				Audio = "Warning"
			};

			string vybrano;
			// The caller treats 0 as "show selectForm" and any other value as the chosen package
			// or batch.
			return selectForm.Value(out vybrano);
		}

		/// <summary>
		/// Zobrazi SelectForm s výběrem rozpadu
		/// </summary>
		/// <param name="kontextRefer">Kontextovy reference</param>
		/// <returns></returns>
		private int _SelectPozice(string kontextRefer, out SelectForm selectForm)
		{
			selectForm = null;

			SelectForm.Config config = new SelectForm.Config
			{
				Reference = kontextRefer,
				AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
				RowFilter = true,
				AllowBarCodeRead = true,
				Dimension = SwiftDimension.Window,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = "Výběr pozice"
			};

			// Lists storable positions of this warehouse only.
			string select = @"SELECT DISTINCT m.cislo_subjektu, m.reference_subjektu AS 'Pozice', m.nazev_subjektu AS 'Název pozice'
FROM lcs.misto m
JOIN lcs.uda_misto uda ON uda.cislo_subjektu = m.cislo_subjektu
WHERE m.skladovatelne_misto = 'A'
AND m.sklad = " + base.Sklad.ToSql() + @"
";

			// With a handover, only unblocked positions of wms_typ 'P' whose priority is at least
			// 0 are offered; a null priority counts as 100.
			if (_predavaciPozice > 0)
			{
				// Pozice musi byt retrakova a nesmi byt blokovana
				select += @"AND uda.wms_typ = 'P' 
AND m.blokovano = 'N'
AND isnull(uda.priorita, 100) >= 0
";
			}

			select += " ORDER BY 2";

			config.Code = select;

			selectForm = new SelectForm(base.Sklad, base.Uzivatel, "SelectPozice", config)
			{
				Audio = "Warning"
			};

			string vybrano;
			return selectForm.Value(out vybrano);
		}

		/// <summary>
		/// Zobrazi výběr VNA vozíku, pokud se má párovat, jinak spustí doklad
		/// </summary>
		/// <returns></returns>
		private SwiftForm _SelectVNA()
		{
			SwiftForm result = null;
			// The truck selection returns as "SelectVNA". Without pairing, the base start runs
			// directly.
			if (_parovat_vna)
			{
				SelectForm.Config config = new SelectForm.Config
				{
					AlwaysShowDialog = true,
					RowFilter = true,
					AllowBarCodeRead = true,
					Dimension = SwiftDimension.Width300,
					Buttons = SelectForm.ButtonsEnum.OkStorno,
					UserData = FuserData(),
					Nadpis = "Výběr VNA vozíku",
					Code = @"SELECT DISTINCT vna.cislo_subjektu,
vna.reference_subjektu AS [VNA],
vna.prihlasen AS[Aktivní],
m.ulicka AS [Ulička]
FROM lcs.vna_vozik vna
LEFT OUTER JOIN lcs.uda_misto m ON m.cislo_subjektu = vna.aktualni_pozice
WHERE vna.sklad = :sklad
ORDER BY 3, 2"
				};
				result = new SelectForm(base.Sklad, base.Uzivatel, "SelectVNA", config);
			}

			if (result == null) result = base.Start();

			return result;
		}
		#endregion
		#endregion
	}
}
