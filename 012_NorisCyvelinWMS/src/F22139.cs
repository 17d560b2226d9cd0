/*
 * Runs a form that records the consumption of a component for a production order and posts it as a
 * stock document. Start loads the order linked to the user. Finalizace builds the controls. Each
 * event then fills one of two codes: a typed or scanned item code goes to the GetZbozi lookup and
 * then to _NactiZbozi, and a quantity goes to _NactiMnozstvi. Both store their result in the
 * private fields. ReLoadSelectedPage rebuilds visibility and focus from those fields after each
 * event. The OK button calls _SaveData, which rechecks stock, creates the WMS line and the class
 * 211 document, runs "realizuj" and clears every field except the order.
 */
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Globals = Noris.LCS.Base.Globals;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Doklad realizace výrobního příkazu
    /// </summary>
	[Serializable]
	public class F22139 : FDoklad
	{
		/// <summary>
		/// ReLoadSelectedPage hides this label on every refresh and shows it only for a condition
		/// that stops the workflow before any input appears.
		/// </summary>
		private Label _errorLabel = new Label(Color.Red, false);

		private Label _vpLabel = new Label(Color.DarkRed, false);

		private Label _zboziLabel = new Label(Color.DarkGreen, false);

		/// <summary>
		/// TriggerInputChanged makes edits raise input_changed with the id "input_zbozi", and
		/// ZpracujUdalostBody matches that id as a string literal, so renaming one means renaming
		/// the other.
		/// </summary>
		private Input _zboziInput = new Input("input_zbozi", "ID Zboží") { ClearButton = true, TriggerInputChanged = true };

		private Input _mnozstviInput = new Input("input_mnozstvi", "Množstvi") { ClearButton = true, TriggerInputChanged = true };

		/// <summary>
		/// The id "BUT_OK" is matched literally in ZpracujUdalostBody, and any other button id is
		/// passed on to the base class.
		/// </summary>
		private Button _btnOK = new Button("BUT_OK", "OK");

		private TabPage _nactenoTabPage = new TabPage("Načteno", true);

		/// <summary>
		/// Holds the production order record number. Zero means no order, and ReLoadSelectedPage
		/// then shows only an error. _SaveData does not clear it, so consecutive scans stay on the
		/// same order.
		/// </summary>
		private int _vp = 0;
		private int _zbozi = 0;
		/// <summary>
		/// _NactiZbozi zeroes both _sarze and _baleni before setting at most one of them, so
		/// _SaveData can choose its stock check by testing which one is nonzero, package first.
		/// </summary>
		private int _sarze = 0;
		private int _baleni = 0;
		/// <summary>
		/// A positive value is what enables the OK button in ReLoadSelectedPage.
		/// </summary>
		private decimal _mnozstvi = 0;
		/// <summary>
		/// Only the package path in _NactiZbozi sets this. ReLoadSelectedPage shows it as the
		/// quantity placeholder, and an emptied quantity input falls back to that placeholder.
		/// </summary>
		private decimal _mnozstviPredpis = 0;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public F22139(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
		{
		}

		protected override bool HledatRozpracovane()
		{
			return true;
		}

		/// <summary>
		/// Adds the item and order keys only when they are set, so a zero is never passed on. The
		/// result feeds the browse built in Finalizace and the GetZbozi lookup.
		/// </summary>
		public override KeyValueList FuserData()
		{
			KeyValueList ret = base.FuserData();
			if (_zbozi > 0) ret.Reset("zbozi", _zbozi);
			if (_vp > 0) ret.Reset("vyrobni_prikaz", _vp);
			return ret;
		}

		protected override SwiftForm Start()
		{
			SwiftForm newForm = null;

            // The user's order is looked up only for a new WMS document, and VyrobniPrikazy is
            // assigned only when relation 24935 returns exactly one record.
            if (WmsDoklad == 0)
            {
                if (1 == SqlSelect.GetRecordsForRelation(24935, Uzivatel, RelationSide.Secondary, out Int32Array vpIDs))
                {
                    this.VyrobniPrikazy = vpIDs;
                }
            }

            // newForm is still null at this point, so BeforeNewWmsDocument runs on every start.
            if (newForm == null)
				newForm = BeforeNewWmsDocument();

			return newForm;
		}

		protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
			// With no order in the list, _vp stays 0 and the form shows "Není přihlášen výrobní
			// příkaz." instead of inputs.
			if (VyrobniPrikazy.Count > 0)
			{
				_vp = VyrobniPrikazy[0];
			}	
            return base.AfterNewWmsDocument(newWmsDocument);
		}

        protected override void Finalizace()
        {
            KeyValueList fuserData = FuserData();
            MakePanels(true);
            Head.AddChildControl(_vpLabel);
            Head.AddChildControl(_errorLabel);
            Inputs zboziInputs = new Inputs(PositionType.Inline, 60);
            Head.AddChildControl(zboziInputs);
            zboziInputs.AddChildControl(_zboziInput);
			Head.AddChildControl(_zboziLabel);
			Inputs mnozstviInputs = new Inputs(PositionType.Inline, 60);
            Head.AddChildControl(mnozstviInputs);
            mnozstviInputs.AddChildControl(_mnozstviInput);
            Buttons buttons = new Buttons(DirectionType.Horizontal);
            Head.AddChildControl(buttons);
            buttons.AddChildControl(_btnOK);

			// fuserData was computed at the top of this method, so the browse gets the item and
			// order values as they were when the layout was built.
			WmsBrowse browseNacteno = new WmsBrowse("browse_0", Sklad, "select_0", fuserData) { EnableSelecting = false, EnableSorting = false };
			_nactenoTabPage.AddBrowse(browseNacteno);
			TabControl.AddTabPage(_nactenoTabPage);
            GenerujInfoZalozky(4, 6);
			ReLoadSelectedPage();
        }

		/// <summary>
		/// Every control is first cleared, hidden and disabled, then revealed step by step. The
		/// order label comes first, then the status check, the optional active-package check, the
		/// item input, the item name with the quantity input, and finally the enabled OK button.
		/// Focus ends on the last control revealed. Example: with a valid order, _zbozi set and
		/// _mnozstvi 0, the quantity input is visible and focused and OK stays disabled.
		/// </summary>
		protected override void ReLoadSelectedPage()
        {
			_vpLabel.Text = "";
			_vpLabel.Invisible = true;
			_errorLabel.Text = "";
			_errorLabel.Invisible = true;
			_zboziInput.Text = "";
			_zboziInput.Invisible = true;
			_mnozstviInput.Text = "";
			_mnozstviInput.Invisible = true;
			_zboziLabel.Text = "";
			_zboziLabel.Invisible = true;
			_btnOK.Enabled = false;
			if (this._vp == 0)
			{
				_errorLabel.Text = "Není přihlášen výrobní příkaz.";
				_errorLabel.Invisible = false;
			}
			else
			{
				_vpLabel.Text = "VP: " + SqlSelect.GetReference(this._vp);
				_vpLabel.Invisible = false;
				// Only status "N" or "J" lets the user continue, and _SaveData repeats the same
				// status test before posting.
				string status = SqlSelect.GetAttributeString(1188, _vp, "status", AttributeTypes.Local);
                if(status != "N" && status != "J")
                {
					_errorLabel.Text = $"Výrobní příkaz není ve stavu 'N' ani 'J', ale '{status}'.";
					_errorLabel.Invisible = false;
				}
                else
                {
					// The check runs only when parameter kontrolovat_aktivni_baleni is "A", and
					// its default is "N". The order must then have exactly one record on relation
					// 24937; zero or several records both block input.
					if ("A" == GetParametr("kontrolovat_aktivni_baleni", "N") && !(1 == SqlSelect.GetRecordsForRelation(24937, _vp, RelationSide.Secondary, out Int32Array wzalIDs)))
					{
						_errorLabel.Text = "Výrobní příkaz nemá přiřazené aktivní balení.";
						_errorLabel.Invisible = false;
					}
					else
                    {
						_zboziInput.Invisible = false;
						this.FocusedObject = this._zboziInput;
						if (_zbozi > 0)
						{
							SqlSelect.GetRefName(_zbozi, out string zboziRef, out string zboziName);
							_zboziInput.Text = zboziRef;
							_zboziLabel.Text = zboziName;
							_zboziLabel.Invisible = false;
							_mnozstviInput.Invisible = false;
							this.FocusedObject = this._mnozstviInput;
							// The format "0.######" keeps up to six decimals and drops trailing
							// zeros, so 2.500000 shows as "2.5".
							_mnozstviInput.Placeholder = _mnozstviPredpis > 0 ? _mnozstviPredpis.ToString("0.######") : "";

							if (_mnozstvi > 0)
							{
								_mnozstviInput.Text = _mnozstvi.ToString("0.######");
								_btnOK.Enabled = true;
								this.FocusedObject = this._btnOK;
							}
						}
					}
				}
			}
			BaseReLoadSelectedPage();
		}

        protected override bool ShowUkoncitOnClosing()
        {
            // ShowUkoncitOnClosing and ShowStornoOnClosing run the same query with opposite
            // comparisons, so exactly one of them is true. Ukoncit is offered once the document
            // has a line, and Storno while it has none.
            return SqlSelect.GetInt32($@"select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = {WmsDoklad.ToSql()}", 0) != 0;
        }

        protected override bool ShowStornoOnClosing()
        {
            return SqlSelect.GetInt32($@"select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = {WmsDoklad.ToSql()}", 0) == 0;
        }

        public override string Title
		{
			// Only the base title is stored; the getter appends the current order reference each
			// time it is read.
			get { return _title + ": " + SqlSelect.GetReference(_vp); }
			set { _title = value; }
		}

		/// <summary>
		/// Each handled event sets at most one of zboziCode or mnozstviCode, and the code after the
		/// switch processes the item code first. Anything not handled here goes to the base class.
		/// The page is reloaded only when the form stays open and no other form is being shown.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			string zboziCode = null;
			string mnozstviCode = null;
			switch (udalost)
			{
				case SwiftEvent.button_clicked:
					{
						switch (objectId)
						{
							case "BUT_OK":
								// The quantity is parsed again from the input text here, so the
								// value saved is whatever the field holds when OK is pressed.
								if (String.IsNullOrWhiteSpace(_mnozstviInput.Text))
									Message.Error("Množství musí být zadáno.");
								_NactiMnozstvi(_mnozstviInput.Text);
								_SaveData();
								break;

							default:
								base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
								break;
						}
						break;
					}
				case SwiftEvent.input_changed:
					{
						switch (objectId)
						{
							case "input_zbozi":
								zboziCode = _zboziInput.Text;
								break;

							case "input_mnozstvi":
								mnozstviCode = _mnozstviInput.Text;
								break;
						}
						break;
					}
				case SwiftEvent.code_scanned:
                    {
						// Parsovani inputu z cariveho kodu
						string inputValue = inputParams.GetItemString(0, "code_value", "");
						string codeType = inputParams.GetItemString(0, "code_type", "");
						// A scanned code is always treated as an item: only the Zbozi part is
						// extracted from it, using the code type and the warehouse.
						zboziCode = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, inputValue, SwiftDimension.Zbozi, Sklad, Swift.Caller.Cowley);
                        break;
                    }
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
			}

			if (zboziCode != null)
			{
				// When the lookup returns no row, the form it hands back is shown as newForm. Its
				// result comes back to ZpracujUdalostComeBack under the flow key "GetZbozi", so
				// the key passed here must match that case.
				DataRow dataRow = GetZbozi(Sklad, Uzivatel, "GetZbozi", zboziCode, FuserData(), out SelectForm form);
				if (dataRow == null)
					newForm = form;
				else
					_NactiZbozi(dataRow);
			}
			else if (mnozstviCode != null)
			{
				// An emptied quantity input takes the placeholder value. Example: with a
				// prescribed 8 shown as the placeholder, clearing the field sets the quantity to
				// 8.
				if (mnozstviCode == "" && _mnozstviInput.Placeholder != "") mnozstviCode = _mnozstviInput.Placeholder;
				if (!String.IsNullOrWhiteSpace(mnozstviCode))
					_NactiMnozstvi(mnozstviCode);
			}

			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "GetZbozi":
					{
						// The item is loaded only when the selection was not canceled and a
						// datarow was returned. Either way the page is reloaded below.
						if (!inputParams.GetBoolean("canceled", false) && inputParams.TryGetValue("datarow", out object dataRowObject))
						{
							DataRow dataRow = (DataRow)dataRowObject;
							_NactiZbozi(dataRow);
						}
						break;
					}
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;

			}
			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		/// <summary>
		/// Converts the text with Services.ConvertToDecimal, reports an unparsable text with
		/// message GatWMS023172 and a non-positive value with its own error, then stores the value
		/// in _mnozstvi.
		/// </summary>
		private void _NactiMnozstvi(string mnozstviCode)
		{
			decimal? mnozstvi = null;
			try
			{
				mnozstvi = Services.ConvertToDecimal(mnozstviCode);
			}
			catch {
				Message.Error("GatWMS023172", mnozstviCode); 
			}
			if (mnozstvi.Value <= 0) Message.Error("Množství musí být kladné číslo.");
			_mnozstvi = mnozstvi.Value;
		}

		/// <summary>
		/// Batch, package and both quantities are reset first, so nothing from the previous item
		/// carries over. The component must appear exactly once in the order structure joined with
		/// stock state. The record in the "_zdroj" column of the lookup row is then routed by its
		/// class number.
		/// </summary>
		private void _NactiZbozi(DataRow dataRow)
		{
			_sarze = 0;
			_baleni = 0;
			_mnozstvi = 0;
			_mnozstviPredpis = 0;
			this._zbozi = Datastore.GetItemInt32(dataRow, "zbozi");
			string sql = $@"select pos.cislo_nonsubjektu pos
,pos.stock
,ss.sledovat_sarze
,ss.sledovat_uz_id1
,rh.cislo_subjektu receptura
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
join lcs.product_order_structure pos on pos.operation_po = poo.cislo_nonsubjektu
join lcs.stav_sk ss on ss.zdroj = pos.source and ss.sklad = pos.stock
left outer join lcs.receptura_a_podavace_22_hlavicka rh on rh.vyrobni_prikaz = po.cislo_subjektu
where po.cislo_subjektu = {_vp.ToSql()} and pos.source = {_zbozi.ToSql()}";
			Datastore dtVyrobniPrikaz = SqlSelect.RetrieveDatastore(sql);
			if(dtVyrobniPrikaz.RowCount() != 1)
            {
				SqlSelect.GetRefName(_zbozi, out string zboziRef, out string zboziName);
				Message.Error("Načtené zboží %0 - %1 se nepodařilo jednoznačně (%2) dohledat mezi položkami kusovníku.", zboziRef, zboziName, dtVyrobniPrikaz.RowCount().ToString());
			}
			int zdroj = Datastore.GetItemInt32(dataRow, "_zdroj");
			int zdrojTridaCislo = SqlSelect.GetClassNumber(zdroj);
			// "A" means tracked, and a missing column counts as "N".
			bool sledovatSarze = dtVyrobniPrikaz.GetItemString(0, "sledovat_sarze", "N") == "A";
			bool sledovatBaleni = dtVyrobniPrikaz.GetItemString(0, "sledovat_uz_id1", "N") == "A";
			int skladSklad = dtVyrobniPrikaz.GetItemInt32(0, "stock", 0);
			int receptura = dtVyrobniPrikaz.GetItemInt32(0, "receptura", 0);

			switch (zdrojTridaCislo)
			{
				// Plain item path: it is rejected when package tracking is on, otherwise its stock
				// is checked, and it is then rejected when batch tracking is on.
				case 343:
					if (sledovatBaleni) Message.Error("Zboží %0 musí být načteno skrze balení.", SqlSelect.GetReference(_zbozi));
					_KontrolaZbozi(zdroj, skladSklad, receptura);
					if (sledovatSarze) Message.Error("Zboží %0 musí být načteno skrze šarži.", SqlSelect.GetReference(_zbozi));
					break;

				// Batch path: the batch must have stock in the component's warehouse, and it is
				// stored in _sarze for _SaveData.
				case 161:
					if (sledovatBaleni) Message.Error("Zboží %0 musí být načteno skrze balení.", SqlSelect.GetReference(_zbozi));
					_KontrolaSarze(zdroj, skladSklad, receptura);
					_sarze = zdroj;
					break;

				// Package path: when the stock on the package equals the prescribed quantity, that
				// quantity is preset. Example: stock 10 with recipe 10 gives _mnozstvi 10 and an
				// enabled OK; stock 10 with recipe 8 leaves _mnozstvi 0 and shows 8 as the
				// placeholder.
				case 22351:
					Datastore dsRozpad = _KontrolaBaleni(zdroj, receptura);
					_baleni = zdroj;
					_mnozstviPredpis = dsRozpad.GetItemDecimal(0, "pocet_receptura", decimal.Zero);
					decimal mn = dsRozpad.GetItemDecimal(0, "pocet_stav", decimal.Zero);
					if(mn == _mnozstviPredpis) _mnozstvi = mn;
					break;

				default:
					Message.Error("Třída číslo %0 není podporovaným zdrojem zboží.", zdrojTridaCislo.ToString());
					break;
			}

		}

		/// <summary>
		/// Requires exactly one stock breakdown with positive stock for the item in the given
		/// warehouse. A missing recipe entry is only a warning. The first row's "rozpad" column is
		/// what _SaveData posts from.
		/// </summary>
		private Datastore _KontrolaZbozi(int zbozi, int sklad, int receptura)
		{
			string sql = $@"select r.cislo_nonsubjektu rozpad
from lcs.stav_sk_rozpad r
where r.pocet_stav > 0 
and r.sklad = {sklad.ToSql()} and r.zdroj = {zbozi.ToSql()}";
			Datastore dtStav = SqlSelect.RetrieveDatastore(sql);
			if (dtStav.RowCount() == 0)
				Message.ErrorWithContext(343, 0, zbozi, "Načtené zboží '%0' na příručním skladě '%1' není stavem.", SqlSelect.GetReference(zbozi), SqlSelect.GetReference(sklad));
			if (dtStav.RowCount() > 1)
				Message.ErrorWithContext(343, 0, zbozi, "Načtené zboží '%0' na příručním skladě '%1' je stavem na více rozpadech.", SqlSelect.GetReference(zbozi), SqlSelect.GetReference(sklad));
			if (receptura > 0)
			{
				// kontrola existence v receptuře
				sql = $@"select cislo_objektu from lcs.receptura_a_podavace_22_polozka where cislo_subjektu = {receptura.ToSql()} and zdroj = {zbozi.ToSql()}";
				if (SqlSelect.GetInt32(sql, 0) == 0)
					Message.WarningWithContext(1188, 0, _vp, "Zboží '%0' není součástí receptury výrobního příkazu '%1'.", SqlSelect.GetReference(zbozi), SqlSelect.GetReference(_vp));
			}
			return dtStav;
		}

		/// <summary>
		/// Same rule as _KontrolaZbozi, but it matches the breakdown by batch instead of by item.
		/// </summary>
		private Datastore _KontrolaSarze(int sarze, int sklad, int receptura)
		{
			string sql = $@"select r.cislo_nonsubjektu rozpad
from lcs.stav_sk_rozpad r
where r.pocet_stav > 0 
and r.sklad = {sklad.ToSql()} and r.sarze = {sarze.ToSql()}";
			Datastore dtStav = SqlSelect.RetrieveDatastore(sql);
			if (dtStav.RowCount() == 0)
				Message.ErrorWithContext(161, 0, sarze, "Načtená šarže '%0' na příručním skladě '%1' není stavem.", SqlSelect.GetReference(sarze), SqlSelect.GetReference(sklad));
			if (dtStav.RowCount() > 1)
				Message.ErrorWithContext(161, 0, sarze, "Načtené šarže '%0' na příručním skladě '%1' je stavem na více rozpadech.", SqlSelect.GetReference(sarze), SqlSelect.GetReference(sklad));
			if (receptura > 0)
			{
				// kontrola existence v receptuře
				sql = $@"select cislo_objektu from lcs.receptura_a_podavace_22_polozka where cislo_subjektu = {receptura.ToSql()} and sarze = {sarze.ToSql()}";
				if (SqlSelect.GetInt32(sql, 0) == 0) 
					Message.WarningWithContext(1188, 0, _vp, "Šarže '%0' není součástí receptury výrobního příkazu '%1'.", SqlSelect.GetReference(sarze), SqlSelect.GetReference(_vp));
			}
			return dtStav;
		}

		/// <summary>
		/// Finds the single breakdown carrying the package through uz_id1. Its warehouse must
		/// belong to the same record on relation 107217 as the form's warehouse, and the form's
		/// warehouse must have exactly one such record. pocet_receptura starts as the stock amount
		/// and is replaced by the recipe quantity only when the order has a recipe.
		/// </summary>
		private Datastore _KontrolaBaleni(int baleni, int receptura)
		{
			DbParameter p_baleni = new DbParameter("baleni", baleni);
			string sql = $@"select r.cislo_nonsubjektu rozpad
,r.sklad
,r.zdroj
,r.pocet_stav
,vs1.cislo_vztaz_subjektu expozitura
,r.pocet_stav pocet_receptura
from lcs.wms_zasilka_22 wz
join lcs.stav_sk_rozpad r on r.uz_id1 = wz.cislo_subjektu
join lcs.stav_sk ss on ss.cislo_nonsubjektu = r.stav_skladu
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = r.sklad
where r.pocet_stav > 0 
and wz.cislo_subjektu = @baleni";
			Datastore dtStav = SqlSelect.RetrieveDatastore(sql, p_baleni);
			if (dtStav.RowCount() == 0)
				Message.ErrorWithContext(22351, 0, baleni, "Načtené balení '%0' není stavem na rozpadech.", SqlSelect.GetReference(baleni));
			if (dtStav.RowCount() > 1)
				Message.ErrorWithContext(22351, 0, baleni, "Načtené balení '%0' je stavem na více rozpadech.", SqlSelect.GetReference(baleni));
			Int32Array expozitury;
			if(!(1 == SqlSelect.GetRecordsForRelation(107217, this.Sklad, RelationSide.Primary, out expozitury)
				&& dtStav.GetItemInt32(0, "expozitura", 0) == expozitury[0]))
				Message.ErrorWithContext(22351, 0, baleni, "Načtené balení '%0' se nachází na skladě jiné expozitury '%1'.", SqlSelect.GetReference(baleni), SqlSelect.GetReference(expozitury[0]));
			if (receptura > 0)
			{
				// kontrola existence v receptuře
				sql = $@"select mnozstvi from lcs.receptura_a_podavace_22_polozka where cislo_subjektu = {receptura.ToSql()} and baleni = {baleni.ToSql()}";
				decimal mnoziDleReceptury = SqlSelect.GetDecimal(sql, decimal.Zero);
				if(mnoziDleReceptury == 0) Message.WarningWithContext(1188, 0, _vp, "Balení '%0' není součástí receptury výrobního příkazu '%1'.", SqlSelect.GetReference(baleni), SqlSelect.GetReference(_vp));
				// When the package is missing from the recipe this stores 0, so _NactiZbozi gets a
				// prescribed quantity of 0 and no placeholder appears.
				dtStav.SetItem(0, "pocet_receptura", mnoziDleReceptury);
			}
			return dtStav;
		}

		/// <summary>
		/// Reads the component row and order status again before posting, and requires exactly one
		/// row. Then it builds the WMS line, creates a class 211 document in the folder from the
		/// warehouse attribute por_vyd, and reruns the stock check for the chosen source to get the
		/// breakdown. The document is filled, linked, updated and realized, and only after that is
		/// the WMS line updated.
		/// </summary>
		protected void _SaveData()
		{
            string sql;
            int poo = 0;
            int pos = 0;
            int sklad = 0;
			int receptura = 0;

            sql = $@"select pos.cislo_nonsubjektu pos
,poo.cislo_nonsubjektu poo
,po.status
,pos.stock
,rh.cislo_subjektu receptura
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
join lcs.product_order_structure pos on pos.operation_po = poo.cislo_nonsubjektu
left outer join lcs.receptura_a_podavace_22_hlavicka rh on rh.vyrobni_prikaz = po.cislo_subjektu
where po.cislo_subjektu = {_vp.ToSql()} and pos.source = {_zbozi.ToSql()}";
            Datastore dtKomponenta = SqlSelect.RetrieveDatastore(sql);
            if (dtKomponenta.RowCount() == 1)
			{
                // OK
                poo = dtKomponenta.GetItemInt32(0, "poo", 0);
                pos = dtKomponenta.GetItemInt32(0, "pos", 0);
                string status = dtKomponenta.GetItemString(0, "status", "P");
                sklad = dtKomponenta.GetItemInt32(0, "stock", 0);
				receptura = dtKomponenta.GetItemInt32(0, "receptura", 0);
				if (status != "N" && status != "J")
                    Message.ErrorWithContext(1188, 0, _vp, "Výrobní příkaz '%0' není v stavu 'N' nebo 'J', ale '%1'", SqlSelect.GetReference(_vp), status);
            }
            else
                Message.ErrorWithContext(1188, 0, _vp, "K výrobnímu příkazu (%0) se nepodařilo jednoznačně (%1) dohledat vhodnou komponentu načteného zdroje (%2).", SqlSelect.GetReference(_vp), dtKomponenta.RowCount().ToString(), SqlSelect.GetReference(_zbozi));
            // The document folder comes from the component warehouse's local attribute por_vyd,
            // and a value of 0 is reported as an error.
            int porVyd = SqlSelect.GetAttributeInt32(151, sklad, "por_vyd", AttributeTypes.Local, 0);
            if(porVyd == 0)
                Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá definován výchozí pořadač výdejek.", SqlSelect.GetReference(sklad));
            using (WmsPolozkaInst wpi = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
            {
                wpi.Reset();
                wpi.DataContainer.SetRelation(wpi.Master, 0, "wms_doklad", this.WmsDoklad);
                wpi.DataContainer.SetRelation(wpi.Master, 0, "sklad", sklad);
                wpi.DataContainer.SetRelation(wpi.Master, 0, "zdroj", _zbozi);
                wpi.DataContainer.SetRelation(wpi.Master, 0, "vyrobni_prikaz", _vp);
                wpi.DataContainer.SetRelation(wpi.Master, 0, "operace_vp", poo);
                wpi.DataContainer.SetItem(wpi.Master, 0, "typ", "O");
                wpi.DataContainer.SetItem(wpi.Master, 0, "stav", "R");

                using (WhdInst whdInst = (WhdInst)NrsInstance.GetInstance(211, porVyd))
                {
                    whdInst.Reset();
                    whdInst.DataContainer.SetItem(whdInst.Master, 0, "datum", Globals.GetDate());

                    int whdPolozka = whdInst.NewEntry();
                    Datastore dsRozpad;
                    if (_baleni > 0)
                    {
                        dsRozpad = _KontrolaBaleni(_baleni, receptura);
						int baleniSkladZdroj = dsRozpad.GetItemInt32(0, "zdroj", 0);
						// For a package the warehouse is taken from its breakdown row, replacing
						// the component warehouse for the document lines, and the package's item
						// must equal _zbozi.
						sklad = dsRozpad.GetItemInt32(0, "sklad", 0);
						if (baleniSkladZdroj != this._zbozi) Message.Error("Nekonzistence zboží a balení.");
					}
                    else if (_sarze > 0)
                    {
                        dsRozpad = _KontrolaSarze(_sarze , sklad, receptura);
                    }
                    else
                    {
                        dsRozpad = _KontrolaZbozi(_zbozi, sklad, receptura);
                    }
                    int rozpadCislo = dsRozpad.GetItemInt32(0, "rozpad", 0);
                    whdInst.DataContainer.SetRelation(whdInst.Master, 0, "sklad", sklad);
                    // Tracking properties and the breakdown drive NaplnDoPolozkySledovane for the
                    // document line and SetRozpadToPolozka for the WMS line, so both lines carry
                    // the same breakdown data.
                    StavSkRozpadSrv.VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(_zbozi, sklad);
                    StavSkRozpadSrv.Rozpad wmsPrepravaRozpad = new StavSkRozpadSrv.Rozpad(rozpadCislo);
                    whdInst.DataContainer.SetRelation(whdInst.Entries, whdPolozka, "sklad", sklad);
                    whdInst.DataContainer.SetRelation(whdInst.Entries, whdPolozka, "zdroj", _zbozi);
                    whdInst.DataContainer.SetRelation(whdInst.Entries, whdPolozka, "jednotka", WmsGlobals.GetMjZaklad(_zbozi, sklad));
                    whdInst.DataContainer.SetItem(whdInst.Entries, whdPolozka, "pocet_jednotka", _mnozstvi);
                    wmsPrepravaRozpad.NaplnDoPolozkySledovane(whdInst, whdPolozka, vlastnosti);

                    wpi.SetRozpadToPolozka(wmsPrepravaRozpad, vlastnosti);

                    wpi.DataContainer.SetItem(wpi.Master, 0, "pocet_jednotka", _mnozstvi);
                    // Attribut „Aktivní balení“
                    SqlSelect.GetRecordsForRelation(24937, _vp, RelationSide.Secondary, out Int32Array wzAktivniBaleniVp);
                    // The dynamic relation is added only when relation 24937 gives the order
                    // exactly one active package.
                    if(wzAktivniBaleniVp.Length == 1) SqlSelect.AddDynamicRelation(wzAktivniBaleniVp[0], _baleni, 24782, RelationSide.Primary);
                    // Vztah mezi prodejkou a VP: :: vazba 9377
                    whdInst.EntriesRelations.AddRelation(9377, _vp, whdPolozka);
                    whdInst.EntriesRelations.AddRelation(9378, pos, whdPolozka);
                    // Následující kód je potřeba mít vždy před voláním DataContainer.SetToNew (tedy i před voláním Update)
                    whdInst.RecalcMasterFromEntries();
                    // Realizovaný výrobní příkaz:: vazba 9899
                    whdInst.MasterRelations.AddRelation(9899, _vp, RelationSide.Primary);
                    // Relation 23008 ties the new document to this WMS document.
                    whdInst.MasterRelations.AddRelation(23008, this.WmsDoklad, RelationSide.Secondary);
                    whdInst.Update();

                    // The document has a record number only after Update, so the WMS line's
                    // podklad_polozka is read here from the first sk_polozka row of that document.
                    wpi.DataContainer.SetItem(wpi.Master, 0, "podklad_polozka", SqlSelect.GetInt32($"select top 1 cislo_objektu from lcs.sk_polozka where cislo_subjektu = {whdInst.RecordNumber.ToSql()}"));
                    // The "realizuj" function runs on the saved record with UserData WMS set to
                    // true, and ParamsOK is set before Run.
                    using (INrsCowley cowley = NrsCowley.GetCowley(211, "realizuj", whdInst.FolderNumber, true))
                    {
                        cowley.UserData.Add("WMS", true);
                        cowley.Initialize(whdInst.RecordNumber, Swift.Caller.Cowley);
                        cowley.ParamsOK = true;
                        cowley.Run();
                    }
                }
                wpi.Update();
            }
			// Everything except _vp is cleared, so the form returns to the item input for the same
			// order.
			this._baleni = 0;
			this._sarze = 0;
			this._zbozi = 0;
			this._mnozstvi = 0;
			this._mnozstviPredpis = 0;
		}
	}
}
