/*
 * Builds a WMS terminal function form from its row in lcs.wms_funkce_22. The constructor loads the
 * function's localized title and its XML parameter text. It turns that text into a one-row table
 * that GetParametr reads everywhere, then calls Reset and Inicializace, whose result becomes the
 * child form. Body events handle hot keys, closing and tab changes. When an event neither closes
 * the form nor opens another, the selected tab page is reloaded; GenerujInfoZalozky fills those
 * pages, which show a form table, HTML, a browse or a picture. The close dialog passes
 * "UzavreniFunkce" to its base, the same key that ZpracujUdalostComeBack hands to UzavreniFunkce.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Noris.Cyvelin.WMS.Stores;
using Swift;
using Format = Noris.Srv.Format;
using Noris.Srv;


namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// WMS FFunction
    /// </summary>
    [Serializable]
    public class FFunction : WmsForm
    {
		/// <summary>
		/// Selects the function's row in wms_funkce_22 and is added to FuserData as "funkceWMS".
		/// </summary>
		public int CisloFunkceWms;
		protected int Modul;
		/// <summary>
		/// Caller's context; KontextDleParametru reads the subject and reference from it under keys
		/// named by parameters.
		/// </summary>
		protected Dictionary<KontextKeys, object> InfoKontext;
		/// <summary>
		/// Parameter names are its columns and values sit in row 0, so GetParametr and Finalizace
		/// both read row 0.
		/// </summary>
		protected DataTable Parametry;
		protected TabPage CallingTabPage;


        /// <summary>
        /// FFunction
        /// </summary>
        public FFunction(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(sklad, uzivatel)
		{
			CisloFunkceWms = cislo;
			Modul = modul;
			InfoKontext = kontext; 

            Message.InfoWithContext(22257, 0, CisloFunkceWms, "GatWMS023174");

			// The LEFT join keeps the function row when no translation exists for gCache.LangID;
			// isnull then falls back to the subject name.
			string sql = $@"SELECT isnull(cjn.nazev_cij, s.nazev_subjektu) nazev, f.standardni_funkce, f.parametry
FROM lcs.wms_funkce_22 f
JOIN lcs.subjekty s on s.cislo_subjektu = f.cislo_subjektu
LEFT OUTER JOIN(lcs.cizjaznaz cjn JOIN lcs.subjekty j ON cjn.jazyk = j.cislo_subjektu AND j.reference_subjektu = {Format.ToSql(gCache.LangID)}) ON cjn.subjekt_cij = f.cislo_subjektu
WHERE f.cislo_subjektu = {Format.ToSql(CisloFunkceWms)}";
			Noris.Srv.Datastore ds = SqlSelect.RetrieveDatastore(sql);

			// Exactly one function row is expected; zero or duplicate rows report an error.
			if (ds.RowCount() != 1)
			{
				Message.Error("GatWMS023175", CisloFunkceWms.ToString());
			}
			_title = ds.GetItemString(0, "nazev");
			if (string.IsNullOrWhiteSpace(_title)) 
				Message.ErrorWithContext(22257, 0, CisloFunkceWms, "GatWMS023176");

			string parametry = ds.GetItemString(0, "parametry");
			// The parameter XML is needed for Parametry below, so an empty value reports an error.
			if (string.IsNullOrEmpty(parametry))
				Message.ErrorWithContext(22257, 0, CisloFunkceWms, "GatWMS023177");
			DataSet dataSet = new DataSet();
			// XmlReadMode.Auto infers the schema from the XML itself, and only the first resulting
			// table is used.
			dataSet.ReadXml(new XmlTextReader(new StringReader(parametry)), XmlReadMode.Auto);
			Parametry = dataSet.Tables[0];

			// Reset runs from this base constructor, so an override runs before the derived
			// class's own constructor body, but after Parametry is filled.
			Reset();

			// Inicializace returns either a parameter entry form or null when the function has
			// already run.
			base.ChildForm = Inicializace();
        }

		protected virtual void Reset() { }

		protected virtual int VychoziZalozka
		{ get { return Convert.ToInt32(GetParametr("vychozi_zalozka", "-1")); } }

		/// <summary>
		/// Adds the function number to the base user data; this list feeds the info selects,
		/// browses and select forms below.
		/// </summary>
		public override KeyValueList FuserData()
        {
			KeyValueList keyValueList = base.FuserData();
			keyValueList.Reset("funkceWMS", CisloFunkceWms);
			return keyValueList;
        }

		/// <summary>
		/// Vytvoří instanci pro zadání parámetrů funkce 
		/// Pokud funkce nevyžaduje zadání parametrů, provede rovnou danou funkci a vrací null
		/// </summary>
		/// <returns>
		/// Instance pro zadání parámetrů funkce nebo null pokud není třeba parametry zadávat
		/// </returns>
		protected virtual SwiftForm Inicializace() 
		{
			// The base version has no parameters to ask for, so it finishes the function at once
			// and returns null.
			Finalizace();
			return null;
		}

		protected virtual void Finalizace()
		{
			MakePanels(false);

			StringBuilder SB = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			// Fragment conformance lets the writer emit a bare table element with no XML
			// declaration.
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			using (XmlWriter writer = XmlWriter.Create(SB,settings))
			{
				writer.WriteStartElement("table");
				// Each parameter becomes one two-cell row: its column name, then its value from
				// row 0.
				foreach (DataColumn column in Parametry.Columns)
				{
					writer.WriteStartElement("tr");
					writer.WriteElementString("td", column.ColumnName);
					writer.WriteElementString("td", Parametry.Rows[0][column.ColumnName].ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			Html parametry = new Html("Parametry", SB.ToString());
			Body.AddChildControl(parametry);
		}

		/// <summary>
		/// Falls back to defaultValue when Parametry is null, the column is missing or the value is
		/// empty. A DBNull cell gives "" through ToString, so it also falls back; e.g.
		/// GetParametr("dimenze", "") returns "" for a missing column.
		/// </summary>
		protected string GetParametr(string parametr, string defaultValue)
		{
			string hodnota = defaultValue;
			if (Parametry != null)
				if (Parametry.Columns.Contains(parametr))
				{
					string pomString = Parametry.Rows[0][parametr].ToString();
					if (!string.IsNullOrEmpty(pomString)) hodnota = pomString;
				}
			return hodnota;
		}

        /// <summary>
        /// Parses "dimenze" as a SwiftDimension member name, or a number, as Enum.Parse accepts
        /// both. A missing, empty or unparseable value gives spb_List.
        /// </summary>
        protected virtual Swift.SwiftDimension GetDimension()
        {
            SwiftDimension dim = SwiftDimension.spb_List;
            string pomDim = GetParametr("dimenze", "");
            if (!string.IsNullOrEmpty(pomDim))
            {
                try { dim = (SwiftDimension)Enum.Parse(typeof(SwiftDimension), pomDim); }
                catch { dim = SwiftDimension.spb_List; }
            }

            return dim;
        }


		/// <summary>
		/// Nastaví informace dostupné z procedury pro stránkování podle typu funkce
		/// </summary>
		protected virtual void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
		{
			// kontext is passed by ref, so overrides may replace the dictionary itself as well as
			// add entries.
			InfoFunctionParams(funkce, ref kontext, inputParams);
		}

		/// <summary>
		/// Volání z NastavKontext pro nastavení parametrů spojených s konextem funkcí
		/// </summary>
		/// <param name="funkceWms">Základní funkce</param>
		protected virtual void InfoFunctionParams(WMSFunkce funkceWms, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams) { }

		/// <summary>
		/// Zpracuje parametry kontextu
		/// </summary>
		protected virtual void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
		{
			// The base version reports no context: subject 0 and an empty reference.
			kontextSubjekt = 0;
			kontextRefer = "";
		}

		/// <summary>
		/// The context's subject and reference under the keys that the parameters kontext_subjekt and
		/// kontext_reference name, where the context holds them (F22026, F22037).
		/// </summary>
		protected void KontextDleParametru(out int kontextSubjekt, out string kontextRefer)
		{
			// Each parameter holds a KontextKeys member name, parsed case-sensitively; an unknown
			// name makes Enum.Parse throw. An empty parameter or a key absent from InfoKontext
			// keeps the 0 or "" default.
			kontextSubjekt = 0;
			kontextRefer = "";
			string klic = GetParametr("kontext_subjekt", string.Empty);
			if (!string.IsNullOrEmpty(klic) && InfoKontext.ContainsKey((KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false)))
				kontextSubjekt = InfoKontext.Get<int>((KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false));
			klic = GetParametr("kontext_reference", string.Empty);
			if (!string.IsNullOrEmpty(klic) && InfoKontext.ContainsKey((KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false)))
				kontextRefer = InfoKontext.Get<string>((KontextKeys)Enum.Parse(typeof(KontextKeys), klic, false));
		}

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, System.Collections.Generic.Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (udalost)
			{
				case SwiftEvent.hotkey_pressed:
					// The hot key id "ALL" opens the list of hot keys instead of running a
					// function.
					string hotKeyId = inputParams.GetItemString(0, "hotkey");
					KeyValueList kvl = FuserData();
					kvl.Reset("modul", Modul);
					// The list gets the module under "modul" before the hot-key-to-function map is
					// looked up.
					System.Collections.Generic.Dictionary<string, int> hotKeys = FModul.HotKeysFunctions(Caller.Cowley, kvl);
					if (hotKeyId == "ALL") newForm = new HotKeysForm(Sklad, Uzivatel, Modul);
					else
						if (hotKeys.TryGetValue(hotKeyId, out int fnc))
					{
						// The standard function chosen here picks the NastavKontext branch and is
						// passed to RunWmsFunction along with the function number.
						int wmsFnc = WmsFunkce.GetInfo(fnc).StdFce;
						Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
						// Every function started from a hot key gets NabizetRozpracovaneDoklady
						// set to true before overrides add their own context.
						kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, true);
						NastavKontext((WMSFunkce)wmsFnc, ref kontext, inputParams);
						// "RunFromHotKeys" is the flow key that ZpracujUdalostComeBack matches to
						// keep this form open afterwards.
						newForm = FModul.RunWmsFunction(wmsFnc, fnc, Sklad, Uzivatel, Modul, kontext, "RunFromHotKeys");
					}
					else Message.Error("GatWMS023178", hotKeyId);
					break;
				case SwiftEvent.form_closed:
					// Before the tab control exists or completes its sub-initialization, the form
					// closes without a dialog, and the return skips the reload at the end.
					if (TabControl == null || !TabControl.SubInitializationCompleted)
					{
						closed = true;
						return;
					}
					else
					{
                        // Both closed and newForm are set here, so the final reload is skipped.
                        newForm = GetCloseDialog();
						closed = true;
					}
					break;
				case SwiftEvent.tab_changed:
					// objectId carries the new tab index as text.
					int newIndex = Convert.ToInt32(objectId);
					TabControl.SelectedIndex = newIndex; 
					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
			}
			// Any event that neither closes the form nor opens another refreshes the selected
			// page; e.g. a tab_changed to "2" selects index 2 and reloads that page.
			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, System.Collections.Generic.Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "HotKeysForm":
					// A value of 0 or a missing "funkce" means nothing was chosen from the hot key
					// list.
					int fnc = inputParams.GetInt32("funkce", 0);
					if (fnc > 0)
					{
						// Unlike the hot key path, the context comes from BaseFce and inputParams
						// is null, so InfoFunctionParams overrides must accept null.
						int wmsFnc = WmsFunkce.GetInfo(fnc).BaseFce;
						Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
						kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, true);
						NastavKontext((WMSFunkce)wmsFnc, ref kontext, null);
						newForm = FModul.RunWmsFunction(fnc, Sklad, Uzivatel, Modul, kontext, "RunFromHotKeys");
					}
					break;
				case "RunFromHotKeys":
					// Returning from a function started by a hot key keeps this form open.
					closed = false;
					break;
				case "UzavreniFunkce":
					UzavreniFunkce(ref closed, dic, inputParams, ref newForm);
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		protected virtual void ReLoadSelectedPage()
		{
			BaseReLoadSelectedPage();
		}

		protected void BaseReLoadSelectedPage()
		{
			// With no pages there is nothing to reload; an index past the last page resets to 0,
			// e.g. three pages with index 5 selects page 0.
			if (TabControl == null || TabControl.Controls == null || TabControl.Controls.Count == 0) return;
			if (TabControl.SelectedIndex >= TabControl.Controls.Count) TabControl.SelectedIndex = 0;
			// InfoTabPage is tested first because it is also a TabPage; info pages are rebuilt,
			// while other pages only reload their browse.
			InfoTabPage infoPage = TabControl.Controls[TabControl.SelectedIndex] as InfoTabPage; 
			if (infoPage != null) RefreshInfoPage(infoPage); 
			else
			{
				TabPage tabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
				if (tabPage != null) RefreshTabPage(tabPage);
			}
		}

		/// <summary>
		/// Buttons appear in this order, and each second argument is one of the answers
		/// UzavreniFunkce switches on. "Zpet" is added in every case.
		/// </summary>
		protected virtual CloseDialog CloseDialogForm()
		{
			CloseDialog closeDialog = new CloseDialog(this);
			closeDialog.ButtonClickedEvent += CloseDialog_ButtonClickedEvent;
			closeDialog.ComeBackEvent += CloseDialog_ComeBackEvent;
			if (ShowDalsiOnClosing()) closeDialog.AddButton(Message.GetMessage("GatWMS022705"), "Ukoncit&Dalsi");
			if (ShowUkoncitOnClosing()) closeDialog.AddButton(Message.GetMessage("GatWMS022709"), "Ukoncit");
			if (ShowPrerusitOnClosing()) closeDialog.AddButton(Message.GetMessage("GatWMS022674"), "Prerusit");
			if (ShowStornoOnClosing()) closeDialog.AddButton(Message.GetMessage("GatWMS022697"), "Stornovat");
			closeDialog.AddButton(Message.GetMessage("GatWMS022826"), "Zpet");
			return closeDialog;
		}

		protected SwiftForm GetCloseDialog()
		{
			SwiftForm closeDialog = (SwiftForm)CloseDialogForm();
            if (closeDialog != null)
            {
                // Focus goes to the control GetFirstButton returns, if any.
                Control cotrol = ((FFunction.CloseDialog)closeDialog).GetFirstButton();
                if (cotrol != null) closeDialog.FocusedObject = cotrol;
            }

			return closeDialog;
		}

		protected virtual bool ShowUkoncitOnClosing() { return true; }
		/// <summary>
		/// Shows the "Ukoncit&amp;Dalsi" button only when ukoncitAdalsi is exactly "A".
		/// </summary>
		protected virtual bool ShowDalsiOnClosing() { return GetParametr("ukoncitAdalsi", "N") == "A"; }
		protected virtual bool ShowPrerusitOnClosing() { return false; }
		protected virtual bool ShowStornoOnClosing() { return false; }

		protected virtual void CloseDialog_ButtonClickedEvent(ref bool closed, string objectId, System.Collections.Generic.Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
		}

		protected virtual void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, System.Collections.Generic.Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			// In the base version, any flow key that comes back to the close dialog is reported as
			// a warning.
			Message.Warning("GatWMS023179", flowKey);
		}

		protected virtual void UzavreniFunkce(ref bool closed, System.Collections.Generic.Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			// Every listed answer except "Zpet" closes the function; an answer not listed leaves
			// closed unchanged.
			switch (inputParams["answer"] as string)
			{
				case "Ukoncit":
				case "Ukoncit&Dalsi":
				case "Ukoncit&ZavritZasilku":
					closed = true;
					break;
				case "Prerusit":
					closed = true;
					break;
				case "Stornovat":
					closed = true;
					break;
				case "Zpet":
					closed = false;
					break;
			}
		}

		protected virtual int PodkladClassNumber { get { return 0; } }

		/// <summary>
		/// True only when brat_vsechny_sklady is exactly "A".
		/// </summary>
		protected bool BratVsechnySklady { get { return GetParametr("brat_vsechny_sklady", "N") == "A"; } }

		#region Pomocné metody

        /// <summary>
        /// Appends to and returns the given list itself: first the comma-separated names from
        /// poradi_atributu, then every other enum value in Enum.GetValues order, skipping values
        /// already present. E.g. start [X] with poradi "Y,X" gives [X, Y, then the rest]. An
        /// unknown name makes Enum.Parse throw.
        /// </summary>
        public static List<SwiftDimension> NastavPoradiDimenzi(List<SwiftDimension> zacatek, FFunction funkce)
        {
            List<SwiftDimension> rvList = zacatek;
            string poradi = funkce.GetParametr("poradi_atributu", "");
            string[] poradiArray = new string[] {};
            if (!string.IsNullOrEmpty(poradi)) poradiArray = poradi.Split(',');
            foreach (string dimenze in poradiArray)
            {
                SwiftDimension dim = (SwiftDimension)Enum.Parse(typeof(SwiftDimension), dimenze);
                if (!rvList.Contains(dim)) rvList.Add(dim);
            }
            List<SwiftDimension> allList = Enum.GetValues(typeof(SwiftDimension)).OfType<SwiftDimension>().ToList();
            foreach (SwiftDimension dim in allList)
            {
                if (!rvList.Contains(dim)) rvList.Add(dim);
            }

            return rvList;
        }

		protected void UzavreniZasilky(int zasilka, int tridaBaleni, int sablonaStitku, int stavZasilky, bool showResults, int wmsDoklad)
		{
			// Only a package in state 10 is closed and labelled; other states do nothing.
			if (stavZasilky == 10)
			{
				int cisloTridyZasilky = SqlSelect.GetFolderNumber(zasilka);
                // Packing class 22351 uses the "UzavreniZasilky" method; any other class uses
                // "close_transport_package".
                string metoda = tridaBaleni == 22351 ? "UzavreniZasilky" : "close_transport_package";
				// The closing parameter set comes from parametry_uzavreni_baleni and is 0 when
				// missing; the store and WMS document travel as user data.
				int standardniParametry = Convert.ToInt32(GetParametr("parametry_uzavreni_baleni", "0"));
				using (INrsCowley cowleyCommand = NrsCowley.GetCowley(tridaBaleni, metoda, cisloTridyZasilky, true))
				{
					cowleyCommand.Initialize(new Int32Array(zasilka), Caller.Cowley, new RecordId(1496, standardniParametry));
					cowleyCommand.UserData.Add("sklad", Sklad);
                    cowleyCommand.UserData.Add("wms_doklad", wmsDoklad);
                    cowleyCommand.ParamsOK = true;
					cowleyCommand.Run();
				}

				//do zásilky již nelze nic přidávat - tiskne se štítek
				string tiskarnaStitku = GetParametr("tiskarna_stitku", "");
				// A single label copy is printed only when both a template and a label printer are
				// set.
				if (sablonaStitku > 0 && !string.IsNullOrEmpty(tiskarnaStitku))
					WmsGlobals.TiskDokladu(Caller.Cowley, new Int32Array(zasilka), sablonaStitku, tiskarnaStitku, 1, null, showResults, Sklad);
			}
		}

		protected SwiftForm VyberCilovePozice(string reference)
		{
			// Select over "pozice_vydej" with OK/Cancel buttons, filtered by the given reference
			// and carrying FuserData.
			SelectForm.Config config = new SelectForm.Config("pozice_vydej", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022736"));
			config.UserData = FuserData();
			config.Reference = reference;

			return new SelectForm(Sklad, Uzivatel, "VyberCilovePozice", config); 
		}

		protected SwiftForm InfoUzavreniZasilky(int zasilka, int wmsDoklad)
		{
			SwiftForm rvForm = null;
			GetZasilkaInfo zasilkaInfo = new GetZasilkaInfo(Sklad, Uzivatel, zasilka);
			// When the package info needs its own form, that form is returned to the user;
			// otherwise the package is closed directly and null is returned.
			if (zasilkaInfo.ChildForm != null) rvForm = zasilkaInfo;
			else
			{
				int stavZasilky = zasilkaInfo.StavZasilky;
				int sablonaStitku = zasilkaInfo.SablonaStitku;
				// The packing class comes from trida_baleni, then from trida, then defaults to 0.
				UzavreniZasilky(zasilka, Convert.ToInt32(GetParametr("trida_baleni", GetParametr("trida", "0"))), sablonaStitku, stavZasilky, true, wmsDoklad);
			}
			return rvForm;
		}

		protected Control GetInfoFom(string selectIndex, KeyValueList userData)
		{
			// Runs select_{selectIndex} and expects exactly one row; other counts report an error.
			Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, $"select_{selectIndex}", userData, null, null, out KeyValueList outParams);
			int rows = outParams.GetInt32("rows_count", 0);
			if (rows != 1) Message.Error("GatWMS022690", selectIndex, rows.ToString());

			StringBuilder SB = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			using (XmlWriter writer = XmlWriter.Create(SB, settings))
			{
				writer.WriteStartElement("table");
				writer.WriteAttributeString("style", "width:100%; vertical-align: top;");
				writer.WriteStartElement("colgroup");
				foreach (DataColumn column in ds.Columns)
				{
					// Columns whose names start with "_" are not shown; the others become a
					// caption and value row.
					if (!column.ColumnName.StartsWith("_"))
					{
						writer.WriteStartElement("tr");
						writer.WriteStartElement("td");
						writer.WriteAttributeString("style", "white-space:nowrap; text-align:right; font-weight: bold; vertical-align: top;");
						writer.WriteValue(column.Caption + ": ");
						writer.WriteEndElement();
						writer.WriteStartElement("td");
						writer.WriteAttributeString("style", "text-align:left; vertical-align: top;");
						writer.WriteValue(ds.Rows[0][column.ColumnName].ToString());
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			Html zalozka = new Html($@"html_{selectIndex}", SB.ToString());

			return zalozka;
		}

		protected Control GetInfoHtml(string selectIndex, KeyValueList userData)
		{
			Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, $"select_{selectIndex}", userData, null, null, out KeyValueList outParams);
			int rows = outParams.GetInt32("rows_count", 0);
			if (rows != 1) Message.Error("GatWMS022690", selectIndex, rows.ToString());

			// The select must return its HTML as the only column, and that text becomes the page
			// content unchanged.
			if (ds.ColumnCount() != 1) Message.Error("GatWMS023376", selectIndex, ds.ColumnCount()); // Výraz „select_{0} musí vypisovat HTML kód ve formě jednoho pole v jednom řádku.
			string html = ds.GetItemString(0, 0);
			if (string.IsNullOrEmpty(html)) Message.Error("GatWMS023377", selectIndex); // Výraz „select_{0} nevrací žádný HTML kód.
			Html zalozka = new Html($@"html_{selectIndex}", html);

			return zalozka;
		}

		/// <summary>
		/// The tab name key is taken from the zalozka_{i} parameter first. Only for i up to 3 is it
		/// then read from the standard function's zalozka_{i} column. Otherwise it is "NO", meaning
		/// no page.
		/// </summary>
		private string _GetZalozku(int i)
		{
			string zalozka = GetParametr($@"zalozka_{i}", "");
			if (string.IsNullOrEmpty(zalozka) && i <= 3)
			{
				string sql = $@"select zalozka_{i} from lcs.wms_funkce_22 f
join lcs.wms_funkce_standard_22 sf on sf.cislo_nonsubjektu=f.standardni_funkce
where f.cislo_subjektu = {Format.ToSql(CisloFunkceWms)}";
				zalozka = SqlSelect.GetString(sql, "");
			}
			if (string.IsNullOrEmpty(zalozka)) zalozka = "NO";

			return zalozka;
		}

		protected void GenerujInfoZalozky(int start, int stop)
		{
			// Start and stop are both inclusive. Page 0 defaults to the name "Info" and type "F",
			// so it is never skipped; other pages default to type "P".
			for (int i = start; i <= stop; i++)
			{
				string zalozkaName = Message.GetMessage(_GetZalozku(i));
				string typ = GetParametr($@"typ_{i}", string.Empty);
				if (i == 0)
				{
					if (zalozkaName == "NO") zalozkaName = "Info";
					if (string.IsNullOrEmpty(typ)) typ = "F";
				}
				else
				{
					if (string.IsNullOrEmpty(typ)) typ = "P";
				}

				if (zalozkaName != "NO")
				{
					TabPage zalozka = new InfoTabPage(zalozkaName, i, typ);
					TabControl.AddChildControl(zalozka);
					// Selection uses the page's position among added tabs, not its index; e.g.
					// with pages 0 and 2 added and default 2, position 1 is selected.
					if (i == VychoziZalozka) TabControl.SelectedIndex = TabControl.Controls.Count-1;
				}
			}
		}

		protected void RefreshTabPage(TabPage tabPage)
		{
			if (tabPage != null && tabPage.Browse != null)
			{
				// Only refreshable pages reload their browse. Focus moves to this browse when it
				// sat elsewhere in the tab control.
				if (tabPage.Refreshable) tabPage.Browse.LoadData();
				if (TabControl.ContainsControl(FocusedObject) && !tabPage.ContainsControl(FocusedObject)) FocusedObject = tabPage.Browse;
			}
		}

		protected void RefreshInfoPage(TabPage tabPage)
		{
			// A refreshable info page is cleared and rebuilt by type: F gives a caption/value
			// table, H raw HTML, P a non-selecting browse, O a picture. Any other type leaves the
			// page empty.
			if (tabPage != null && tabPage.Refreshable)
			{
				tabPage.Controls.Clear();
				KeyValueList userData = FuserData();
				InfoTabPage info = (InfoTabPage)tabPage;
				switch (info.Typ)
				{
					case "F":
						Control form = GetInfoFom(info.Index.ToString(), userData);
						info.AddChildControl(form);
						break;
					case "H":
						Control html = GetInfoHtml(info.Index.ToString(), userData);
						info.AddChildControl(html);
						break;
					case "P":
						WmsBrowse wmsBrowse = new WmsBrowse($@"browse_{info.Index.ToString()}", Sklad, $@"select_{info.Index.ToString()}", userData);
						info.AddBrowse(wmsBrowse);
						wmsBrowse.EnableSelecting = false;
						wmsBrowse.LoadData();
						break;
					case "O":
						Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, $"select_{info.Index.ToString()}", userData, null, null, out KeyValueList outParams);
						int rows = outParams.GetInt32("rows_count", 0);
						// A row count other than 1 only warns and leaves the picture page empty.
						if (rows != 1)
						{
							Message.Warning("GatWMS023186", rows.ToString());
							break;
						}
						// The single column must be byte[]; extra columns give a warning, and a
						// non-binary column gives an error.
						if (ds.ColumnCount() != 1) Message.Warning("GatWMS023187", ds.ColumnCount());
						else if (ds.Columns[0].DataType != typeof(byte[])) Message.Error("GatWMS023188", ds.Columns[0].DataType.ToString());
							else
							{
								Picture picture = new Picture($"picture_{info.Index.ToString()}", ds.GetItem<byte[]>(0, 0));
								info.AddChildControl(picture);
							}
						break;
				}
			}
		}

		#endregion

		#region Pomocné třídy

		/// <summary>
		/// Dialog pro ukončení funkce a generování dokladu
		/// </summary>
		[Serializable]
		protected class CloseDialog : QuestionForm
		{
			/// <summary>
			/// Question with a vertical layout, titled from the owning function and created with
			/// its store and user.
			/// </summary>
			public CloseDialog(FFunction funkce)
				: base(funkce.Sklad, funkce.Uzivatel, Message.GetMessage("GatWMS022715", funkce.Title), "", DirectionType.Vertical, "UzavreniFunkce")
			{ }
		}

		#endregion
  }

}
