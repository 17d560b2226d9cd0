/*
 * Runs a handheld screen that picks components for one production order, moves them to the
 * component stock the order names, and books them against recipe items. When no WMS document
 * exists yet, Start offers a list of orders. The chosen order comes back through
 * ZpracujUdalostComeBack, becomes the document's single order, and AfterNewWmsDocument copies it
 * into _vp. The user then fills the item, position and quantity inputs in that order, by typing or
 * scanning. Each event resolves one value into the private fields, and ReLoadSelectedPage redraws
 * the screen from those fields. OK passes the fields to _SaveData, which creates and completes a
 * WMS item, adds transfer documents when the source and component stocks differ, raises the recipe
 * item's picked quantity and clears the fields for the next item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Globals = Noris.LCS.Base.Globals;
using Noris.Srv;
using Swift;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.WMS
{

	/// <summary>
	/// All picking state lives in the fields below, and 0 means "not resolved yet"; _SaveData
	/// rejects any required field that is still zero or less.
	/// </summary>
	[Serializable]
	public class F22130 : FDoklad
	{
		/// <summary>
		/// Record number of the production order; every order-structure and recipe query below
		/// filters on it.
		/// </summary>
		int _vp = 0;
		/// <summary>
		/// Record number from the "zbozi" column of the chosen row; a positive value unlocks the
		/// position input and adds the "zbozi" key in FuserData.
		/// </summary>
		int _zbozi = 0;
		/// <summary>
		/// Stock the goods are taken from: the current supplier stock of the order-structure row,
		/// or that row's own stock when there is none; for packaging it is replaced by the stock
		/// attribute of the single found position.
		/// </summary>
		int _skladDodavatel = 0;
		/// <summary>
		/// Stock named on the order-structure row; when it differs from _skladDodavatel, _SaveData
		/// books a transfer between the two.
		/// </summary>
		int _skladKomponenta = 0;
		/// <summary>
		/// Position record number, set automatically when stock exists on exactly one position, or
		/// by the position select.
		/// </summary>
		int _misto = 0;
		/// <summary>
		/// Set to the scanned source only in the class 161 branch of _NactiZbozi, so it and _baleni
		/// are never both set by one scan.
		/// </summary>
		int _sarze = 0;
		/// <summary>
		/// Set to the scanned source only in the class 22351 branch; when positive, the positions
		/// are searched by packaging instead of by stock, and _SaveData requires the whole
		/// packaging quantity.
		/// </summary>
		int _baleni = 0;
		/// <summary>
		/// Recipe item found by _NactiZbozi; _SaveData adds the picked quantity to this row's
		/// mnozstvi_vychystano.
		/// </summary>
		int _polozkaReceptury = 0;
		/// <summary>
		/// Quantity to pick; packaging presets it to the packaging's full stock, so the OK button
		/// can be enabled without typing.
		/// </summary>
		decimal _mnozstvi = 0;
		/// <summary>
		/// Required minus already picked on the recipe item, e.g. 10 − 6 = 4; it stays 0 when the
		/// item is already fully picked and is offered as the quantity placeholder.
		/// </summary>
		decimal _mnozstviZbyva = 0;
		/// <summary>
		/// Reference of the scanned source, which may be a batch or a packaging rather than the
		/// goods record; it is written back into the goods input.
		/// </summary>
		string _zboziID = "";
		/// <summary>
		/// Workplace name, followed by ": " and the recipe feeder when one is filled in.
		/// </summary>
		string _podavac = "";
		
		Label _zboziLabel = new Label(System.Drawing.Color.DarkGreen, false);
		Label _podavacLabel = new Label(System.Drawing.Color.DarkRed, false);
		
		/// <summary>
		/// TriggerInputChanged raises input_changed for these ids, which ZpracujUdalostBody matches
		/// as "input_zbozi", "input_pozice" and "input_mnozstvi".
		/// </summary>
		Input _zboziInput = new Input("input_zbozi", "ID Zboží") { ClearButton = true, TriggerInputChanged = true };
		Input _poziceInput = new Input("input_pozice", "Pozice") { ClearButton = true, TriggerInputChanged = true };
		Input _mnozstviInput = new Input("input_mnozstvi", "Množstvi") { ClearButton = true, TriggerInputChanged = true };
		
		/// <summary>
		/// Its id "BUT_OK" is matched in button_clicked; ReLoadSelectedPage enables it only once a
		/// quantity is known.
		/// </summary>
		Button _btnOK = new Button("BUT_OK", "OK");
		
		/// <summary>
		/// Bound to the browses over select_0 and select_1 in Finalizace; ReLoadSelectedPage
		/// rewrites their labels with row counts.
		/// </summary>
		TabPage _zbyvaTabPage = new TabPage("Zbývá", true);
		TabPage _nactenoTabPage = new TabPage("Načteno", true);
		
		public F22130(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext) { }
		
		protected override bool HledatRozpracovane() { return true; }
		
		/// <summary>
		/// Adds keys only for positive values, so before goods are resolved the list carries no
		/// "zbozi" key. Selects and browses that receive this list see the current goods and order.
		/// </summary>
		public override Noris.Srv.KeyValueList FuserData()
		{
			KeyValueList userData = base.FuserData();
			if (_zbozi > 0) userData.Reset("zbozi", _zbozi);
			if (_vp > 0) userData.Reset("vyrobni_prikaz", _vp);
			return userData;
		}
		
		/// <summary>
		/// A SelectForm is built only when WmsDoklad is 0; in every other case the base
		/// BeforeNewWmsDocument form is returned.
		/// </summary>
		protected override Swift.SwiftForm Start()
		{
			Swift.SwiftForm newForm = null;
			if (WmsDoklad == 0)
			{
				// A non-empty "select_podklad" parameter replaces the built-in query completely.
				string select = GetParametr("select_podklad", "");
				if (String.IsNullOrEmpty(select))
				{
					// Lists orders that still have a recipe item with mnozstvi above
					// mnozstvi_vychystano. Relation 107217 keeps only orders whose stock shares
					// the related subject with the current warehouse (:sklad). Bal. counts picked
					// recipe items whose packaging still has positive stock on a rozpad row. The
					// first column is the value returned as "value".
					select = 
					 @"SELECT DISTINCT po.cislo_subjektu
					,po.reference_subjektu AS [VP]
					,poo.op_name AS [Operace]
					,wp.reference_subjektu AS [Prac.]
					,(select count(*) from lcs.receptura_a_podavace_22_polozka p 
					join lcs.stav_sk_rozpad r on r.uz_id1 = p.baleni and r.pocet_stav > 0
					where p.cislo_subjektu = rh.cislo_subjektu and p.mnozstvi_vychystano > 0) AS [Bal.]
					,po.operation_planning AS [P]
					,po.poradi AS [Poř.]
					FROM lcs.product_order_poradi_view po
					JOIN lcs.receptura_a_podavace_22_hlavicka rh ON rh.vyrobni_prikaz = po.cislo_subjektu
					JOIN lcs.receptura_a_podavace_22_polozka rp ON rp.cislo_subjektu = rh.cislo_subjektu AND rp.mnozstvi > rp.mnozstvi_vychystano
					JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 107217 AND vs1.cislo_subjektu = po.stock
					JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu = 107217 AND vs2.cislo_vztaz_subjektu = vs1.cislo_vztaz_subjektu AND vs2.cislo_subjektu = :sklad
					LEFT OUTER JOIN lcs.product_order_operation poo ON poo.product_order = po.cislo_subjektu 
					LEFT OUTER JOIN lcs.workplace wp ON wp.cislo_subjektu = poo.workplace
					WHERE 1=1
					ORDER BY po.operation_planning, po.poradi
					";
				}
				// The flow key "SelectPodklad" routes the user's answer to the matching case in
				// ZpracujUdalostComeBack.
				SelectForm.Config cfg = new SelectForm.Config(select, SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr VP") { UserData = FuserData() };
				newForm = new SelectForm(Sklad, Uzivatel, "SelectPodklad", cfg);
			}
			// newForm is still null here only when WmsDoklad is non-zero.
			if (newForm == null) newForm = BeforeNewWmsDocument();
			return newForm;
		}
		
		protected override Swift.SwiftForm AfterNewWmsDocument(bool newWmsDocument)
		{
			// Exactly one order is required; with 0 or 2+ orders an error reports the count and
			// _vp stays 0.
			if (VyrobniPrikazy.Count == 1) _vp = VyrobniPrikazy[0];
			else Message.Error("WMS doklad nemá navázán právě 1 (ale %0) výrobní příkaz.", VyrobniPrikazy.Count);
			return base.AfterNewWmsDocument(newWmsDocument);
		}
		
		/// <summary>
		/// Builds the layout: goods input with its two labels, then position and quantity, then OK,
		/// then two browses with selecting and sorting turned off. Both browses receive the
		/// userData captured at this moment.
		/// </summary>
		protected override void Finalizace()
		{
			KeyValueList userData = FuserData();
			
			MakePanels(true);
			
			Inputs inputs0 = new Inputs(PositionType.Left, 60);
			Head.AddChildControl(inputs0);
			inputs0.AddChildControl(_zboziInput);
			Head.AddChildControl(_zboziLabel);
			Head.AddChildControl(_podavacLabel);
			
			Inputs inputs1 = new Inputs(PositionType.Left, 60);
			Head.AddChildControl(inputs1);
			inputs1.AddChildControl(_poziceInput);
			inputs1.AddChildControl(_mnozstviInput);
			
			Buttons buttons = new Buttons(DirectionType.Horisontal);
			Head.AddChildControl(buttons);
			buttons.AddChildControl(_btnOK);
			
			WmsBrowse zbyvaras = new WmsBrowse("browse_0", Sklad, "select_0", userData);
			zbyvaras.EnableSelecting = false;
			zbyvaras.EnableSorting = false;
			_zbyvaTabPage.AddBrowse(zbyvaras);
			TabControl.AddTabPage(_zbyvaTabPage);
			
			WmsBrowse nactenoras = new WmsBrowse("browse_1", Sklad, "select_1", userData);
			nactenoras.EnableSelecting = false;
			nactenoras.EnableSorting = false;
			_nactenoTabPage.AddBrowse(nactenoras);
			TabControl.AddTabPage(_nactenoTabPage);
			
			GenerujInfoZalozky(4, 6);
			
			// Draws the first state, where only the goods input is shown and focused.
			ReLoadSelectedPage();
		}
		
		/// <summary>
		/// Clears and hides everything first, then reveals step by step. The goods input is always
		/// shown. A resolved _zbozi adds the position input, a set _misto adds the quantity input,
		/// and a set _mnozstvi enables OK. Focus lands on the furthest open step, so the next scan
		/// fills it.
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			_zboziLabel.Text = "";
			_zboziLabel.Invisible = true;
			
			_podavacLabel.Text = "";
			_podavacLabel.Invisible = true;
			
			_zboziInput.Text = "";
			_zboziInput.Invisible = true;
			_mnozstviInput.Text = "";
			_mnozstviInput.Invisible = true;
			
			_poziceInput.Text = "";
			_poziceInput.Invisible = true;
			
			_btnOK.Enabled = false;
			
			_zboziInput.Invisible = false;
			FocusedObject = _zboziInput;
			
			if (_zbozi > 0)
			{
				string refer, nazev;
				SqlSelect.GetRefName(_zbozi, out refer, out nazev);
				_zboziInput.Text = _zboziID;
				_zboziLabel.Text = refer + ": " + nazev;
				_zboziLabel.Invisible = false;
				
				_podavacLabel.Text = _podavac;
				_podavacLabel.Invisible = false;
				
				_poziceInput.Invisible = false;
				FocusedObject = _poziceInput;
				
				if (_misto > 0)
				{
					_poziceInput.Text = SqlSelect.GetReference(_misto);
					_mnozstviInput.Invisible = false;
					
					// "0.######" drops trailing zeros, e.g. 4.500 becomes "4.5"; an empty
					// placeholder means nothing is left to pick.
					_mnozstviInput.Placeholder = _mnozstviZbyva > 0 ? _mnozstviZbyva.ToString("0.######") : "";
					FocusedObject = _mnozstviInput;
					
					if (_mnozstvi > 0)
					{
						_mnozstviInput.Text = _mnozstvi.ToString("0.######");
						_btnOK.Enabled = true;
						FocusedObject = _btnOK;
					}
				}
			}
			
			BaseReLoadSelectedPage();
			// A browse is loaded here only when its tab is not selected, so the selected tab
			// relies on BaseReLoadSelectedPage just above. The label then shows its row count,
			// e.g. "Zbývá (3)".
			if (TabControl.Controls[TabControl.SelectedIndex] != _zbyvaTabPage) _zbyvaTabPage.Browse.LoadData();
			_zbyvaTabPage.Label = $"Zbývá ({_zbyvaTabPage.Browse.RowsCount})";
			
			if (TabControl.Controls[TabControl.SelectedIndex] != _nactenoTabPage) _nactenoTabPage.Browse.LoadData();
			_nactenoTabPage.Label = $"Načteno ({_nactenoTabPage.Browse.RowsCount})";
		}
		
		protected override bool ShowUkoncitOnClosing()
		{
			// Offers the finishing action only when the document already has at least one
			// wms_polozka_22 row.
			int polozky = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(WmsDoklad));
			return polozky != 0;
		}
		
		protected override bool ShowStornoOnClosing()
		{
			// Runs the same query as ShowUkoncitOnClosing with the opposite test, so for the same
			// data exactly one of the two returns true.
			int polozky = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(WmsDoklad));
			return polozky == 0;
		}
		
		
		/// <summary>
		/// The getter appends the order reference on each read, while the setter stores only the
		/// base text.
		/// </summary>
		public override string Title
		{
			get {
				return _title + ": " + SqlSelect.GetReference(_vp);
			}
			set {
				_title = value;
			}
		}
		
		/// <summary>
		/// The switch only copies raw text into one of three locals; resolution happens after it,
		/// with goods first, then position, then quantity, one per event. The page is redrawn
		/// unless the form closed or another form was opened.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, Swift.SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic, Datastore inputParams, ref Swift.SwiftKeyValueList outputParams, ref Swift.SwiftForm newForm)
		{
			string zbozi = null;
			string pozice = null;
			string mnozstvi = null;
			switch (udalost)
			{
					case SwiftEvent.button_clicked: {
					switch (objectId)
					{
						case "BUT_OK": {
							// Re-reads the input text before saving, so a typed but unconfirmed
							// quantity is still used.
							_NactiMnozstvi(_mnozstviInput.Text);
							_SaveData();
							break;
						}
						default: base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm); break;
					}
					break;
				}
					case SwiftEvent.input_changed: {
					switch (objectId)
					{
						case "input_zbozi": {
							zbozi = _zboziInput.Text;
							break;
						}
						case "input_pozice": {
							pozice = _poziceInput.Text;
							break;
						}
						case "input_mnozstvi": {
							mnozstvi = _mnozstviInput.Text;
							break;
						}
					}
					break;
				}
					case SwiftEvent.code_scanned: {
					// The scan goes to whichever input has focus. Goods and position codes are cut
					// by ParsovaniCarovehoKoduCwl for Stock1 and Stock2, while a quantity scan is
					// used as is.
					string code_value = inputParams.GetItemString(0, "code_value", "");
					string code_type = inputParams.GetItemString(0, "code_type", "");
					if (FocusedObject == _zboziInput) zbozi = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.Stock1, Sklad, Caller.Cowley);
					else if (FocusedObject == _poziceInput) pozice = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.Stock2, Sklad, Caller.Cowley);
					else if (FocusedObject == _mnozstviInput) mnozstvi = code_value;
					else Message.Error("Vyberte pole pro načtení čárového kódu.");
					break;
				}
					default: base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm); break;
			}
			
			if (zbozi != null)
			{
				// A null row means the value was not resolved directly; the returned form is then
				// shown, and its answer comes back under the "GetZbozi" flow key.
				DataRow rowZbozi = GetZbozi(Sklad, Uzivatel, "GetZbozi", zbozi, FuserData(), out SelectForm selectForm);
				if (rowZbozi == null) newForm = selectForm;
				else _NactiZbozi(rowZbozi);
			}
			else if (pozice != null)
			{
				// A result of 0 opens the position select, whose answer returns under
				// "SelectPozice".
				int mistoNew = _SelectPozice(pozice, out SelectForm selectForm);
				if (mistoNew == 0) newForm = selectForm;
				else _misto = mistoNew;
			}
			else if (mnozstvi != null)
			{
				// Submitting an empty quantity accepts the placeholder, e.g. a placeholder of "4"
				// with a cleared input picks 4.
				if (mnozstvi == "" && _mnozstviInput.Placeholder != "") mnozstvi = _mnozstviInput.Placeholder;
				_NactiMnozstvi(mnozstvi);
			}
			
			if (!closed && newForm == null) ReLoadSelectedPage();
		}
		
		/// <summary>
		/// Handles answers from forms opened earlier. Cancelling the order select closes the
		/// screen, and cancelling the other selects leaves the state unchanged. A goods answer
		/// without a "datarow" entry is ignored.
		/// </summary>
		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref Swift.SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "SelectPodklad": {
					if (!inputParams.GetBoolean("canceled", false))
					{
						int vychoziSklad = inputParams.GetInt32("value", 0);
						// The selected order's record number becomes the only entry of
						// VyrobniPrikazy, which AfterNewWmsDocument then reads.
						VyrobniPrikazy = new Int32Array(new int[] { vychoziSklad });
						newForm = BeforeNewWmsDocument();
					}
					else closed = true;
					break;
				}
				case "SelectPozice": {
					if (!inputParams.GetBoolean("canceled", false))
					{
						_misto = inputParams.GetInt32("value", 0);
					}
					break;
				}
				case "GetZbozi": {
					if (inputParams.GetBoolean("canceled", false)) break;
					if (!inputParams.TryGetValue("datarow", out object newValueObject)) break;
					DataRow rowZbozi = (DataRow)newValueObject;
					_NactiZbozi(rowZbozi);
					break;
				}
				default: base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm); break;
			}
			
			if (!closed && newForm == null) ReLoadSelectedPage();
		}
		
		/// <summary>
		/// Converts the text with Services.ConvertToDecimal; a conversion failure reports
		/// GatWMS023172 with the text, and a value of zero or less reports a positivity error.
		/// </summary>
		void _NactiMnozstvi(string mnozstviCode)
		{
			decimal? mnozstvi = null;
			try { mnozstvi = Services.ConvertToDecimal(mnozstviCode); }
			catch { Message.Error("GatWMS023172", mnozstviCode); }
			if (mnozstvi <= 0) Message.Error("Množství musí být kladné číslo.");
			_mnozstvi = mnozstvi.Value;
		}
		
		/// <summary>
		/// Every field that depends on the goods is reset first, so a new scan never keeps the
		/// position or quantity of the previous item. "_zdroj" is the scanned source, which the
		/// class switch below classifies.
		/// </summary>
		void _NactiZbozi(DataRow dataRow)
		{
			_baleni = 0;
			_sarze = 0;
			_polozkaReceptury = 0;
			_skladDodavatel = 0;
			_skladKomponenta = 0;
			_mnozstviZbyva = 0;
			_misto = 0;
			_mnozstvi = 0;
			_zbozi = Datastore.GetItemInt32(dataRow, "zbozi");
			int zdroj = Datastore.GetItemInt32(dataRow, "_zdroj");
			_zboziID = SqlSelect.GetReference(zdroj);
			
			// Finds the order-structure row of _vp for the goods. The supplier stock comes from
			// the stock state's aktualni_dodavatel, or the structure stock when that is null. The
			// tracking flags are read from the stock state on that resolved stock, and exactly one
			// row is expected.
			string vyrPlan = 
				 @"select pos.cislo_nonsubjektu pos
				,pos.stock
				,isnull(dodavatel.cislo_subjektu, pos.stock) sklad
				,stav.cislo_nonsubjektu stav
				,stav.sledovat_sarze
				,stav.sledovat_uz_id1
				from lcs.product_order po
				join lcs.product_order_structure pos on pos.product_order = po.cislo_subjektu
				left outer join lcs.stav_sk ss on ss.zdroj = pos.source and ss.sklad = pos.stock
				left outer join lcs.sk_sklad dodavatel on dodavatel.cislo_subjektu = ss.aktualni_dodavatel
				left outer join lcs.stav_sk stav on stav.zdroj = pos.source and stav.sklad = isnull(dodavatel.cislo_subjektu, pos.stock)
				where po.cislo_subjektu = " + Format.ToSql(_vp) + @" 
				and pos.source = " + Format.ToSql(_zbozi) + "\r\n";
			Datastore dt = SqlSelect.RetrieveDatastore(vyrPlan);
			if (dt.RowCount() != 1)
			{
				string _refer, _nazev;
				SqlSelect.GetRefName(_zbozi, out _refer, out _nazev);
				Message.Error("Načtené zboží %0 - %1 se nepodařilo jednoznačně (%2) dohledat mezi položkami výrobního příkazu.", _refer, _nazev, dt.RowCount().ToString());
			}
			_skladKomponenta = dt.GetItemInt32(0, "stock", 0);
			_skladDodavatel = dt.GetItemInt32(0, "sklad", 0);
			int stav = dt.GetItemInt32(0, "stav", 0);
			if (stav == 0)
			{
				string _refer, _nazev;
				SqlSelect.GetRefName(_zbozi, out _refer, out _nazev);
				Message.Error("Načtené zboží %0 - %1 nemá založen stav na skladě %2.", _refer, _nazev, SqlSelect.GetReference(_skladDodavatel));
			}
			// A flag counts as set only when it holds "A"; a missing value falls back to "N".
			bool sledovatSarze = "A" == dt.GetItemString(0, "sledovat_sarze", "N");
			bool sledovatBaleni = "A" == dt.GetItemString(0, "sledovat_uz_id1", "N");
			
			// Class 343 is accepted only when neither tracking flag is set. Class 161 is accepted
			// unless packaging is tracked and becomes the batch. Class 22351 is checked by
			// _KontrolaBalení and takes its whole stock as the quantity. Any other class reports
			// an error.
			int tridaZdroje = SqlSelect.GetClassNumber(zdroj);
			switch (tridaZdroje)
			{
				case 343: {
					if (sledovatBaleni) Message.Error("Zboží %0 musí být načteno skrze balení.", SqlSelect.GetReference(_zbozi));
					if (sledovatSarze) Message.Error("Zboží %0 musí být načteno skrze šarži.", SqlSelect.GetReference(_zbozi));
					break;
				}
				case 161: { // šarže
					if (sledovatBaleni) Message.Error("Zboží %0 musí být načteno skrze balení.", SqlSelect.GetReference(_zbozi));
					_sarze = zdroj;
					break;
				}
				case 22351: {
					Datastore baleniDt = _KontrolaBalení(zdroj);
					_baleni = zdroj;
					_mnozstvi = baleniDt.GetItemDecimal(0, "pocet_stav", 0);
					break;
				}
				default: {
					Message.Error("Třída číslo %0 není podporovaným zdrojem zboží.", tridaZdroje.ToString());
					break;
				}
			}
			
			// Finds the recipe item and workplace for the goods within the order.
			vyrPlan =  // musíme zjistit podavač
				 @"select top 1 pos.cislo_nonsubjektu pos
				,pos.stock
				,wp.nazev_subjektu stroj
				,rp.podavac
				,rp.cislo_objektu polozka_receptury
				,rp.mnozstvi
				,rp.mnozstvi_vychystano
				from lcs.product_order po
				join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
				join lcs.product_order_structure pos on pos.operation_po = poo.cislo_nonsubjektu
				join lcs.receptura_a_podavace_22_hlavicka rh ON rh.vyrobni_prikaz = po.cislo_subjektu
				join lcs.receptura_a_podavace_22_polozka rp ON rp.cislo_subjektu = rh.cislo_subjektu and rp.zdroj = pos.source
				join lcs.workplace wp ON wp.cislo_subjektu = poo.workplace
				where po.cislo_subjektu = " + Format.ToSql(_vp) + @" 
				and pos.source = " + Format.ToSql(_zbozi) + "";
			// The isnull wrapping lets recipe items with an empty batch or packaging also match,
			// e.g. rp.sarze null matches any batch, while a different batch is excluded.
			if (_sarze > 0)
				vyrPlan += @" and isnull(rp.sarze, " + Format.ToSql(_sarze) + ") = " + Format.ToSql(_sarze);
			if (_baleni > 0)
				vyrPlan += @" and isnull(rp.baleni, " + Format.ToSql(_baleni) + ") = " + Format.ToSql(_baleni);
			vyrPlan += " order by rp.cislo_radky";
			dt = SqlSelect.RetrieveDatastore(vyrPlan);
			// Because the query uses top 1 ordered by cislo_radky, this check fires only when no
			// recipe row matches; the query text is logged through SysWarning first.
			if (dt.RowCount() != 1)
			{
				Message.SysWarning(vyrPlan);
				string _refer, _nazev;
				SqlSelect.GetRefName(_zbozi, out _refer, out _nazev);
				Message.Error("Načtené zboží %0 - %1 se nepodařilo dohledat mezi položkami receptury.", _refer, _nazev);
			}
			_polozkaReceptury = dt.GetItemInt32(0, "polozka_receptury", 0);
			_podavac = dt.GetItemString(0, "stroj", "");
			string podavac = dt.GetItemString(0, "podavac", "");
			// E.g. workplace "L1" with feeder "P3" becomes "L1: P3".
			if (!String.IsNullOrEmpty(podavac)) _podavac += ": " + podavac;
			
			decimal mnozstvi = dt.GetItemDecimal(0, "mnozstvi", 0);
			decimal vychystano = dt.GetItemDecimal(0, "mnozstvi_vychystano", 0);
			// When the picked amount already meets the requirement, only a warning is shown and
			// _mnozstviZbyva stays 0.
			if (vychystano >= mnozstvi)
			{
				string _refer, _nazev;
				SqlSelect.GetRefName(_zbozi, out _refer, out _nazev);
				Message.Warning("Zboží %0 - %1 již bylo vychystáno v množství (%2), které je větší nebo rovno požadovanému množství (%3).", _refer, _nazev, vychystano.ToString("0.######"), mnozstvi.ToString("0.######"));
			}
			else
			{
				_mnozstviZbyva = mnozstvi - vychystano;
			}
			
			// zjištění pozic se stavem zboží
			vyrPlan = 
				@"select distinct r.umisteni
				from lcs.stav_sk_rozpad r
				where r.pocet_stav > 0
				and r.zdroj = " + Format.ToSql(_zbozi) + "\r\n";
			// These filters mirror _SelectPozice: a packaging is searched on every stock, while
			// other goods only on the supplier stock.
			if (_sarze > 0)
				vyrPlan += " and r.sarze = " + Format.ToSql(_sarze);
			if (_baleni > 0)
				vyrPlan += " and r.uz_id1 = " + Format.ToSql(_baleni);
			else
				vyrPlan += " and r.sklad = " + Format.ToSql(_skladDodavatel);
			SqlSelect.GetInt32Array(vyrPlan, out Int32Array pozice);
			// A single position is chosen automatically; with several positions, or none, the user
			// must pick one. For packaging, the stock is taken from that position's "sklad"
			// attribute.
			if (pozice.Count == 1)
			{
				_misto = pozice[0];
				if (_baleni > 0) _skladDodavatel = SqlSelect.GetAttributeInt32(414, _misto, "sklad", Noris.Repo.Classes.AttributeTypes.Sklad);
			}
		}
		
		/// <summary>
		/// Requires exactly one rozpad row with positive stock for the packaging. Its stock must,
		/// through relation 107217, lead to the same record as the current warehouse. If the
		/// warehouse has other than one such related record, the same error is reported. The
		/// returned row's pocet_stav becomes the quantity.
		/// </summary>
		Datastore _KontrolaBalení(int balení)
		{
			DbParameter baleniParam = new DbParameter("baleni", balení);
			string query = "select r.cislo_nonsubjektu rozpad\r\n,r.sklad\r\n,r.zdroj\r\n,r.pocet_stav\r\n,vs1.cislo_vztaz_subjektu expozitura\r\nfrom lcs.wms_zasilka_22 wz\r\njoin lcs.stav_sk_rozpad r on r.uz_id1 = wz.cislo_subjektu\r\njoin lcs.stav_sk ss on ss.cislo_nonsubjektu = r.stav_skladu\r\nleft outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = r.sklad\r\nwhere r.pocet_stav > 0 \r\nand wz.cislo_subjektu = @baleni";
			Datastore dt = SqlSelect.RetrieveDatastore(query, baleniParam);
			if (dt.RowCount() == 0) Message.ErrorWithContext(22351, 0, balení, "Načtené balení '%0' není stavem na rozpadech.", SqlSelect.GetReference(balení));
			if (dt.RowCount() > 1) Message.ErrorWithContext(22351, 0, balení, "Načtené balení '%0' je stavem na více rozpadech.", SqlSelect.GetReference(balení));
			if (SqlSelect.GetRecordsForRelation(107217, Sklad, RelationSide.Left, out Int32Array canSeeExz) != 1 || dt.GetItemInt32(0, "expozitura", 0) != canSeeExz[0]) Message.ErrorWithContext(22351, 0, balení, "Načtené balení '%0' se nachází na skladě jiné expozitury '%1'.", SqlSelect.GetReference(balení), SqlSelect.GetReference(canSeeExz[0]));
			return dt;
		}
		
		/// <summary>
		/// After the field checks, finds the single rozpad row matching goods, supplier stock,
		/// position and packaging or batch. The quantity may not exceed that row's stock, and for
		/// packaging it must equal it exactly. E.g. a row with 10 and an entry of 8 passes for
		/// loose goods but fails for packaging.
		/// </summary>
		protected void _SaveData()
		{
			if (_zbozi <= 0) Message.Error("Není zadáno zboží.");
			if (_polozkaReceptury <= 0) Message.Error("Nedohledala se položka receptury.");
			if (_skladKomponenta <= 0) Message.Error("Nedohledal se sklad komponenty.");
			if (_skladDodavatel <= 0) Message.Error("Nedohledal se dodavatelský sklad.");
			if (_mnozstvi <= 0) Message.Error("Není zadáno množství pro vychystání.");
			if (_misto <= 0) Message.Error("Není zadána zdrojová pozice.");
			
			string query = @"select cislo_nonsubjektu, pocet_stav from lcs.stav_sk_rozpad
				where pocet_stav > 0
				and zdroj = " + Format.ToSql(_zbozi) + @"
				and sklad = " + Format.ToSql(_skladDodavatel) + @"
				and umisteni = " + Format.ToSql(_misto) + "\r\n";
			if (_baleni > 0)
			{
				query += " and uz_id1 = " + Format.ToSql(_baleni);
			}
			else if (_sarze > 0)
			{
				query += " and sarze = " + Format.ToSql(_sarze);
			}
			Datastore dt = SqlSelect.RetrieveDatastore(query);
			if (dt.RowCount() != 1) Message.Error("Zboží se nepodařilo jednoznačně (%0 záznamů) dohledat na rozpadu.", dt.RowCount().ToString());
			decimal rozpadQuantity = dt.GetItemDecimal(0, "pocet_stav", 0);
			if (rozpadQuantity < _mnozstvi) Message.Error("Zadané množství (%0) je větší než množství na rozpadu (%1).", _mnozstvi.ToString("0.######"), rozpadQuantity.ToString("0.######"));
			if (_baleni > 0 && rozpadQuantity != _mnozstvi) Message.Error("Zadané množství (%0) se liší od množství balení na rozpadu (%1).", _mnozstvi.ToString("0.######"), rozpadQuantity.ToString("0.######"));
			// Column 0 is cislo_nonsubjektu of the found rozpad row.
			int rozpadNumber = dt.GetItemInt32(0, 0);
			
			// Vytvoření pohybu na sklad
			var mji = WmsGlobals.VlastnostiRozpadu(_zbozi, _skladDodavatel);
			var rozpad = new StavSkRozpadSrv.Rozpad(rozpadNumber);
			// The WMS item is filled first but saved only at the end, after the transfer and
			// recipe update, so it can point to the transfer's item and is finished only once both
			// are done.
			using (var po = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
			{
				po.Reset();
				po.DataContainer.SetRelation(po.Master, 0, "wms_doklad", WmsDoklad);
				po.DataContainer.SetRelation(po.Master, 0, "zdroj", _zbozi);
				po.SetRozpadToPolozka(rozpad, mji);
				po.DataContainer.SetItem(po.Master, 0, "pocet_jednotka", _mnozstvi);
				
				// Only when the stocks differ: an issue document is created in the folder given by
				// the supplier stock's "por_vydp" attribute, moving the quantity from the supplier
				// stock to the component stock. It is related to the WMS document, saved, and
				// realized. Follow-up documents are then issued from its items and realized in
				// turn.
				if (_skladDodavatel != _skladKomponenta)
				{
					// založit PŘJ
					int vydejniStredisko = SqlSelect.GetAttributeInt32(151, _skladDodavatel, "por_vydp", false, 0);
					// Without that attribute there is no folder to create the document in, so an
					// error with context is reported.
					if (vydejniStredisko == 0) Message.ErrorWithContext(_skladDodavatel, 0, 151, ("GatWMS022947"));
					using (WhdInst pvdInst = (WhdInst)NrsInstance.GetInstance(211, vydejniStredisko))
					{
						pvdInst.Reset();
						pvdInst.DataContainer.SetItem(pvdInst.Master, 0, "datum", Globals.GetDate());
						pvdInst.DataContainer.SetRelation(pvdInst.Master, 0, "sklad", _skladDodavatel);
						pvdInst.DataContainer.SetRelation(pvdInst.Master, 0, "sklad2", _skladKomponenta);
						// 0 leaves the movement type unset; Convert.ToInt32 throws FormatException
						// on non-numeric parameter text.
						int druhSkPohyb = Convert.ToInt32(GetParametr("druh_sk_pohyb", "0"));
						if (druhSkPohyb != 0)
							pvdInst.DataContainer.SetRelation(pvdInst.Master, 0, "druh_sk_pohyb", druhSkPohyb);
						
						int entryNumber = pvdInst.NewEntry();
						pvdInst.DataContainer.SetRelation(pvdInst.Entries, entryNumber, "zdroj", _zbozi);
						pvdInst.DataContainer.SetRelation(pvdInst.Entries, entryNumber, "jednotka", WmsGlobals.GetMjZaklad(_zbozi, _skladDodavatel));
						pvdInst.DataContainer.SetItem(pvdInst.Entries, entryNumber, "pocet_jednotka", _mnozstvi);
						// Copies the tracked fields (batch, packaging and the like) from the
						// rozpad into the new entry, using the same properties as the WMS item.
						rozpad.NaplnDoPolozkySledovane(pvdInst, entryNumber, mji);
						pvdInst.RecalcMasterFromEntries();
						pvdInst.MasterRelations.AddRelation(23008, WmsDoklad, RelationSide.Right);
						pvdInst.Update();
						// The document has a single entry, so the first sk_polozka row found is
						// the one just created.
						po.DataContainer.SetItem(po.Master, 0, "podklad_polozka", SqlSelect.GetInt32("select top 1 cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(pvdInst.RecordNumber)));
						using (var cow = NrsCowley.GetCowley(211, "realizuj", pvdInst.FolderNumber, true))
						{
							// The "WMS" user-data flag is passed to each realization run.
							cow.UserData.Add("WMS", true);
							cow.Initialize(pvdInst.RecordNumber, Caller.Cowley);
							cow.ParamsOK = true;
							cow.Run();
						}
						
						Int32Array skPrj = new Int32Array();
						using (var cow = NrsCowley.GetCowley(211, "vystav_navaznou_prj", vydejniStredisko, true))
						{
							SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(pvdInst.RecordNumber), out Int32Array polozky);
							cow.Initialize(polozky, this);
							cow.ParamsOK = true;
							cow.Run();
							skPrj = cow.ResultSet;
						}
						// The folder of the first follow-up document is used to realize all of
						// them.
						using (var cow = NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(skPrj[0]), true))
						{
							cow.UserData.Add("WMS", true);
							cow.Initialize(skPrj, this);
							cow.ParamsOK = true;
							cow.Run();
						}
					}
				}
				else
				{
					Message.Warning("Zadané zboží se již nachází na skladě komponenty a nebude převedeno.");
				}
				
				// Úprava položky receptury
				query = "select cislo_subjektu from lcs.receptura_a_podavace_22_polozka where cislo_objektu = " + Format.ToSql(_polozkaReceptury);
				// 0 means the recipe item has no header row; an error is reported with the item
				// number.
				int hlavickaReceptury = SqlSelect.GetInt32(query, 0);
				if (hlavickaReceptury == 0) Message.Error("K zadané položce (%0) se nepodařilo dohledat hlavičku receptury.", _polozkaReceptury.ToString());
				using (var ri = NrsInstance.GetInstance(22657, 22647))
				{
					ri.Retrieve(hlavickaReceptury);
					// Adds this pick to the item's running total, e.g. 6 already picked plus 2 now
					// gives 8.
					int polozkaRow = ri.Entries.FindRow("cislo_objektu = " + Format.ToDataExpression(_polozkaReceptury));
					decimal vychystano = ri.Entries.GetItemDecimal(polozkaRow, "mnozstvi_vychystano", 0);
					vychystano += _mnozstvi;
					ri.DataContainer.SetItem(ri.Entries, polozkaRow, "mnozstvi_vychystano", vychystano);
					ri.Update();

				}
				
				// Dokončení položky WMS na skladu
				po.DataContainer.SetItem(po.Master, 0, "typ", "O");
				po.DataContainer.SetItem(po.Master, 0, "stav", "R");
				po.Update();
			}
			
			// Clears the goods state so the next redraw shows only the goods input; _zboziID and
			// _podavac keep their text but stay hidden because _zbozi is 0.
			_zbozi = 0;
			_skladDodavatel = 0;
			_skladKomponenta = 0;
			_misto = 0;
			_sarze = 0;
			_baleni = 0;
			_polozkaReceptury = 0;
			_mnozstvi = 0;
			_mnozstviZbyva = 0;
		}
		
		/// <summary>
		/// Lists the positions holding positive stock of the goods, using the same batch, packaging
		/// and stock filters as _NactiZbozi, sorted by position reference. An empty reference
		/// forces the dialog. The record number resolved from kontextRefer is returned, and the
		/// caller treats 0 as "show selectForm".
		/// </summary>
		protected int _SelectPozice(string kontextRefer, out SelectForm selectForm)
		{
			string sql = 
				@"SELECT DISTINCT m.cislo_subjektu
				,m.reference_subjektu AS [Pozice]
				,r.pocet_stav AS [Množství]
				FROM lcs.stav_sk_rozpad r
				JOIN lcs.misto m ON m.cislo_subjektu = r.umisteni
				WHERE r.pocet_stav > 0
				AND zdroj = " + Format.ToSql(_zbozi);
			if (_sarze > 0)
				sql += " AND r.sarze = " + Format.ToSql(_sarze);
			if (_baleni > 0)
				sql += " AND r.uz_id1 = " + Format.ToSql(_baleni);
			else
				sql += " AND r.sklad = " + Format.ToSql(_skladDodavatel);
			sql += " ORDER BY 2";
			selectForm = null;
			SelectForm.Config cfg = new SelectForm.Config()
			{
				Reference = kontextRefer,
				AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
				RowFilter = true,
				AllowBarCodeRead = true,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = Message.GetMessage("Výběr pozice"),
				Code = sql
			};
			
			selectForm = new SelectForm(Sklad, Uzivatel, "SelectPozice", cfg) { Audio = "Warning" };
			string _refer;
			return selectForm.Value(out _refer);
		}
	}
}
