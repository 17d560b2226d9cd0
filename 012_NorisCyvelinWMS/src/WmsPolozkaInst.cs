/*
 * Extends the WMS item instance with context loading, per-function attribute rules, batch and
 * serial number resolution, a plan macro run after accept, and location browse filters.
 * SetKontextInfo reads the item row, its WMS document and the goods stock-card settings into
 * KontextInfo. FormDataChanged calls it first, then uses the Sledovat and Generovat predicates,
 * which combine those settings with the function's standard type and the XML parameters read by
 * GetParametr. UpdateAfterAccept and RelationFill read KontextInfo without refreshing it, so they
 * rely on an earlier SetKontextInfo. NastavSarzi and NastavVyrobniCislo resolve records through
 * GetSerialNumber and let subscribers to the refer events alter names, references and folder.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.WMS.Stores;
using Noris.Cyvelin.WMS.Tables;
using static Noris.LCS.Warehouse.StavSkRozpadSrv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Pro doplnění instance média průběhu WMS položky doplňující funkcionality které je u noris.service nutné vytvořit skrze rozšíření.
	/// </summary>
	/// <remarks>Naplňuje proměnné uložené v kontextuálních informacích, nastavuje povinnost zadávání dimenzí dle kontextu, generuje sarže a výrobní čísla jsou-li tyto dimenze automatické</remarks>
	public partial class WmsPolozkaInst : NrsInstance
	{
		/// <summary>
		/// Číslo třídy WMS položek
		/// </summary>
		public const int CisloTridy = 22265;
		/// <summary>
		/// Číslo Poradače pro WMS položky
		/// </summary>
		public const int CisloPoradace = 22164;

		/// <summary>
		/// Kontextuální informace v rámci stránky
		/// </summary>
		public WmsPolozkaInst.KontextInfoStr KontextInfo;

		/// <summary>
		/// Odkaz na Sklad WMS Položky
		/// </summary>
		public int SkladPolozka
		{
			get
			{
				// A missing warehouse raises message GatWMS022350 before the value is read;
				// SetKontextInfo and both RelationFill filters go through this getter, so an item
				// without a warehouse raises it there too.
				if (Master.IsNull(0, cWmsPolozka.Sklad))
					Message.Error("GatWMS022350");
				return Master.GetItemInt32(0, cWmsPolozka.Sklad);
			}
			set
			{
				// Written as a relation through DataContainer.SetRelation rather than as a plain
				// item value.
				DataContainer.SetRelation(Master, 0, cWmsPolozka.Sklad, value);
			}
		}
		/// <summary>
		/// událost pri dopočítávání a automatickém vytváření šarží
		/// </summary>
		public event SarzeReferHandler SarzeReferEvent;
		/// <summary>
		/// událost pri dopočítávání a automatickém vytváření výrobních čísel
		/// </summary>
		public event VcReferHandler VcReferEvent;
		/// <summary>
		/// Událost pro DLL aby mohla předat šarže, VC a referenci
		/// </summary>
		public event PrenosPolozkyHandler PrenosPolozkyEvent;
		/// <summary>
		/// Událost pro DLL aby mohla ovlivnit před uložením.
		/// </summary>
		public event MyUpdateBeforeHandler MyUpdateBeforeEvent;
		
		/// <summary>
		/// Nastaví zámky na atributy
		/// </summary>
		/// <param name="e"></param>
		protected override void FormDataChanged(Noris.Srv.FormDataChangedEventArgs e)
		{
			//nastavení kontextovách informací
			SetKontextInfo();

			//doplňková kontrola a lock jen pri zalozeni.
			string typ = Master.GetItemString(0, cWmsPolozka.Typ, "");
			// Collects the column names handed to FormProtectDatastore at the end; it stays empty
			// unless the item state is "Z", so in any other state the call receives an empty list.
			StringArray ra = new StringArray();

			if (Master.GetItemString(0, cWmsPolozka.Stav) == "Z")
			{

				#region Dimenze povinné/spravovane vždy

				ra.Add(cWmsPolozka.Zdroj);
				ra.Add(cWmsPolozka.PocetJednotka);
				ra.Add(cWmsPolozka.MerJednotka);

				#endregion

				#region Povinné atributy

				if (this.SledovatUmisteni1())
					ra.Add(cWmsPolozka.Umisteni1);
				if (this.SledovatUmisteni2())
					ra.Add(cWmsPolozka.Umisteni2);
				// Batch and serial number are listed only when tracked and not generated; e.g. on
				// goods receipt with generovat_vc "A" and no supplier batch, GenerovatSarzi is
				// true and the batch column is left out here.
				if (this.SledovatSarzi() && !this.GenerovatSarzi())
					ra.Add(cWmsPolozka.VyrobniSarze);
				if (this.SledovatVyrobniCislo() && !this.GenerovatVyrobniCislo())
					ra.Add(cWmsPolozka.VyrobniCislo);
				if (this.SledovanaDimenze(Dimenze.DatumExspirace))
					ra.Add(cWmsPolozka.Exspirace);
				if (this.SledovanaDimenze(Dimenze.Jakost))
					ra.Add(cWmsPolozka.Jakost);
				if (this.SledovanaDimenze(Dimenze.ObchodniPripad))
					ra.Add(cWmsPolozka.ObchodniPripad);
				if (this.SledovanaDimenze(Dimenze.RozpadCenaJednotky))
					ra.Add(cWmsPolozka.CenaJedn);
				if (this.SledovanaDimenze(Dimenze.UzivatelskeId1))
					ra.Add(cWmsPolozka.UzId1);
				if (this.SledovanaDimenze(Dimenze.UzivatelskeId2))
					ra.Add(cWmsPolozka.UzId2);
				if (this.SledovanaDimenze(Dimenze.VarZbozi))
					ra.Add(cWmsPolozka.VariantaZbozi);

				#endregion

				#region Dle WMS Funkce

				// The standard function then adjusts the list: entries are removed after a
				// Contains check and others added, so these cases depend on what the previous
				// region already placed in ra.
				switch (KontextInfo.StdFunkce)
				{
					// For receipt, issue and reservation issue, location 1 follows the document: a
					// document location greater than zero removes it, otherwise it is added even
					// when SledovatUmisteni1 did not add it.
					case WMSFunkce.PrijemZbozi:
					case WMSFunkce.VydejZbozi:
					case WMSFunkce.VydejRezervace:
						//je-li zadany sklad1 WMS Dokladu pak umisteni1 nemusi byt zadano
						if (KontextInfo.WmsDokladUmisteni1 > 0)
						{
							if (ra.Contains(cWmsPolozka.Umisteni1))
								ra.Remove(cWmsPolozka.Umisteni1);
						}
						else
						{
							if (!ra.Contains(cWmsPolozka.Umisteni1))
								ra.Add(cWmsPolozka.Umisteni1);
						}

						break;

					case WMSFunkce.PresunRucni:
					case WMSFunkce.PresunSvozikem:
						ra.Add(cWmsPolozka.PocetNavic);
						break;
					// Plan moves and MtBaleniVydej drop both locations and the source, then branch
					// on item type: types N, V, T and O add batch and serial number when tracked
					// and the stock card does not mark that dimension mandatory ("A"), while type
					// P drops both unit columns.
					case WMSFunkce.PresunPodlePlanu:
					case WMSFunkce.MtBaleniVydej:
						//U presunu podle planu jsou atributy nastaveny na non updated
						if (ra.Contains(cWmsPolozka.Umisteni1))
							ra.Remove(cWmsPolozka.Umisteni1);
						if (ra.Contains(cWmsPolozka.Umisteni2))
							ra.Remove(cWmsPolozka.Umisteni2);
						if (ra.Contains(cWmsPolozka.Zdroj))
							ra.Remove(cWmsPolozka.Zdroj);

						switch(typ)
						{
							case "N":
							case "V":
							case "T":
							case "O":
								if(this.SledovatSarzi() && !(KontextInfo.PovinnaDimSarze == "A"))
									ra.Add(cWmsPolozka.VyrobniSarze);
								if(this.SledovatVyrobniCislo() && !(KontextInfo.PovinnaDimVyrobek == "A"))
									ra.Add(cWmsPolozka.VyrobniCislo);
								break;
							case "P":
								if (ra.Contains(cWmsPolozka.PocetJednotka))
									ra.Remove(cWmsPolozka.PocetJednotka);
								if (ra.Contains(cWmsPolozka.MerJednotka))
									ra.Remove(cWmsPolozka.MerJednotka);
								break;
						}

						break;

					// Position checks add both the extra and the not-found quantities and drop
					// location 1; only KontrolaZboziNaPozici also drops the source.
					case WMSFunkce.KontrolaPozice:
					case WMSFunkce.KontrolaZboziNaPozici:
						ra.Add(cWmsPolozka.PocetNavic);
						ra.Add(cWmsPolozka.PocetNenalezeno);

						if (ra.Contains(cWmsPolozka.Umisteni1))
							ra.Remove(cWmsPolozka.Umisteni1);

						if (ra.Contains(cWmsPolozka.Zdroj) && KontextInfo.StdFunkce == WMSFunkce.KontrolaZboziNaPozici)
							ra.Remove(cWmsPolozka.Zdroj);
						break;

					// Plan creation swaps the two unit columns for the planned quantity.
					case WMSFunkce.VytvoreniPlanu:
						if (ra.Contains(cWmsPolozka.PocetJednotka))
							ra.Remove(cWmsPolozka.PocetJednotka);
						if (ra.Contains(cWmsPolozka.MerJednotka))
							ra.Remove(cWmsPolozka.MerJednotka);

						//U vytvoření plánu se bude počet vydávat nebo přijímat
						if (!ra.Contains(cWmsPolozka.PocetPlan))
							ra.Add(cWmsPolozka.PocetPlan);
						break;

					// Both inventory functions drop location 1; only InventuraZboziPozice also
					// drops the source and the unit of measure.
					case WMSFunkce.InventuraPozice:
					case WMSFunkce.InventuraZboziPozice:
						if (ra.Contains(cWmsPolozka.Zdroj) && KontextInfo.StdFunkce == WMSFunkce.InventuraZboziPozice)
							ra.Remove(cWmsPolozka.Zdroj);
						if (ra.Contains(cWmsPolozka.MerJednotka) && KontextInfo.StdFunkce == WMSFunkce.InventuraZboziPozice)
							ra.Remove(cWmsPolozka.MerJednotka);
						if (ra.Contains(cWmsPolozka.Umisteni1))
							ra.Remove(cWmsPolozka.Umisteni1);
						break;
					// Functions not listed repeat the tracked-and-not-generated test for batch and
					// serial number.
					default:
						if (this.SledovatSarzi() && !this.GenerovatSarzi())
							ra.Add(cWmsPolozka.VyrobniSarze);
						if (this.SledovatVyrobniCislo() && !this.GenerovatVyrobniCislo())
							ra.Add(cWmsPolozka.VyrobniCislo);
						break;
				}

				#endregion

				#region Doplňkové atributy "Folders"

				// Folders jsou soucasti zamku jen pokud je systémový parametr nastaven na Povinna obsluha
				switch (KontextInfo.StdFunkce)
				{
					// For each listed function, Utvar, NakladovyOkruh and ObchodniPripad are added
					// when the matching function parameter is "P"; each property reparses the
					// parameter XML, and with the default "N" nothing is added. Functions outside
					// this switch get none of these three columns here.
					case WMSFunkce.PrijemZbozi:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.VydejZbozi:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.PresunRucni:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.PresunPodlePlanu:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.MeziskladovyPrevod:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.BaleniVydejky:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.VydejRezervace:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.IntelekBaleni:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
					case WMSFunkce.AutomobileVydejZbozi:
						if (this.EvidovatUtvar == "P")
							ra.Add(cWmsPolozka.Utvar);
						if (this.EvidovatNakladovyOkruh == "P")
							ra.Add(cWmsPolozka.NakladovyOkruh);
						if (this.EvidovatZakazku == "P")
							ra.Add(cWmsPolozka.ObchodniPripad);
						break;
				}

				#endregion

			}

			Noris.LCS.Base.Globals.FormProtectDatastore(this.Master, ra);
		}

		/// <summary>
		/// Systémový Parametr pro evidovat_utvar
		/// </summary>
		public string EvidovatUtvar
		{
			get
			{
				// Returns the function parameter or "N"; FormDataChanged compares the result
				// against "P".
				return GetParametr("evidovat_utvar", "N");
			}
		}

		/// <summary>
		/// Systémový Parametr pro evidovat_nakladovy_okruh
		/// </summary>
		public string EvidovatNakladovyOkruh
		{
			get
			{
				return GetParametr("evidovat_nakladovy_okruh", "N");
			}
		}

		/// <summary>
		/// Systémový Parametr pro evidovat_zakazku
		/// </summary>
		public string EvidovatZakazku
		{
			get
			{
				return GetParametr("evidovat_zakazku", "N");
			}
		}

		/// <summary>
		/// Predání položek do podkladové instance pro generaci zboží z dodacího listu.
		/// </summary>
		/// <param name="ea"></param>
		protected override void UpdateAfterAccept(UpdateEventArgs ea)
		{
			// Only plan moves opened from a form do anything after accept; every other function
			// leaves this override without action.
			string typ = Master.GetItemString(0, cWmsPolozka.Typ, "");

			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PresunPodlePlanu:
					if (IsForm)
					{


						string cd;

						// Item type selects the macro run on the WMS document: T gives
						// PresunPlanuWms, N gives NalozeniPlanuWms, V gives VylozeniPlanuWms; any
						// other type, such as P or O, leaves cd null and raises GatWMS022190.
						switch (typ)
						{

							case "T":
								cd = "PresunPlanuWms";
								break;

							case "N":
								cd = "NalozeniPlanuWms";
								break;

							case "V":
								cd = "VylozeniPlanuWms";
								break;

							default:
								cd = null;
								break;
						}

						if (string.IsNullOrEmpty(cd))
							Message.Error("GatWMS022190");

						// simulace běhu makra
						INrsCowley macro = NrsCowley.GetCowley(cWmsDoklad.ClassNumber, cd, SqlSelect.GetFolderNumber(cWmsDoklad.ClassNumber, KontextInfo.WmsDoklad), true);

						// The macro is fetched for the document class in the folder of
						// KontextInfo.WmsDoklad, initialised with that document and this instance,
						// marked as having valid parameters and run directly.
						macro.Initialize(KontextInfo.WmsDoklad, this);
						macro.ParamsOK = true;
						macro.Run();

						// Exactly one resulting record is retrieved into this instance; two or
						// more results change nothing, and no result shows an info message chosen
						// by type T, N or other.
						Int32Array resultset = macro.ResultSet;
						if (resultset.Length > 0)
						{
							if (resultset.Length == 1)
								base.Retrieve(resultset[0]);
						}
						else
						{
							if (typ == "T")
								Message.Info("GatWMS022084");
							else if (typ == "N")
								Message.Info("GatWMS022080");
							else
								Message.Info("GatWMS022155");
						}
					}
					break;
			}
		}

		/// <summary>
		/// Poskládání vazeb v rámci FastBrowse
		/// </summary>
		/// <param name="e"></param>
		protected override void RelationFill(RelationFillEventArgs e)
		{
			// Filters apply only once SetKontextInfo has resolved a standard function above zero;
			// both cases act only for VytvoreniPlanu.
			if (KontextInfo.StdFunkce > 0)
			{
				switch (e.RelationData.RelationColumnName)
				{

					case cWmsPolozka.Umisteni1:

						if (KontextInfo.StdFunkce == WMSFunkce.VytvoreniPlanu)
						{

							// Offers only places where the summed stock for this warehouse and
							// source, minus the summed locked quantity, is positive; e.g. stock
							// rows 10 and 4 with 3 locked give 11 and the place is shown. The
							// locked sum is wrapped in isnull, but with no stock rows the stock
							// sum is NULL, the comparison is not true and the place is hidden.
							string i = "(select sum(r.pocet_stav)- isnull(sum(ur.pocet_zamceno),0) from lcs.stav_sk_rozpad r left outer join " + WmsGlobals.UDARozpadStavuSkladu + " ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu where r.umisteni = lcs.misto.cislo_subjektu and r.sklad=" + SkladPolozka.ToString() + " and r.zdroj =" + KontextInfo.Zdroj.ToString() + ")>0";
							e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.misto.cislo_subjektu", i);
						}
						break;

					case cWmsPolozka.Umisteni2:

						if (KontextInfo.StdFunkce == WMSFunkce.VytvoreniPlanu)
						{
							// Joins places to stock breakdown rows through their location and
							// restricts those rows to the item's warehouse, so location 2 lists
							// only places holding stock records in that warehouse.
							int r = e.Omd.BrowseData.BigFilter.NewRelation(cStavSkRozpad.ClassNumber, Noris.Cyvelin.WMS.Tables.cMisto.ClassNumber, "R", "lcs.stav_sk_rozpad.umisteni", "S");
							e.Omd.BrowseData.BigFilter.AddFilterRelation(r, Noris.LCS.Base.Tables.cSklad.ClassNumber, "lcs.stav_sk_rozpad.sklad", "=", SkladPolozka);

						}
						break;
				}
			}
		}

		/// <summary>
		/// Nastaví kontextové informace
		/// </summary>
		public void SetKontextInfo()
		{
			// Item-level values are read first, so they are refreshed even when the document
			// lookup below returns no row.
			KontextInfo.Zdroj = Master.GetItemInt32(0, cWmsPolozka.Zdroj, 0);
			KontextInfo.Sklad = SkladPolozka;
			KontextInfo.WmsDoklad = Master.GetItemInt32(0, cWmsPolozka.WmsDoklad, 0);

			// Reads one row of the parent WMS document by its record number.
			string sql = "select " +
				"d." + cWmsDoklad.Sklad + "," +
				"d." + cWmsDoklad.Stav + "," +
				"d." + cWmsDoklad.WmsFunkce + "," +
				"d." + cWmsDoklad.Podklad + "," +
				"d." + cWmsDoklad.Sklad + ", " +
				"d." + cWmsDoklad.Sklad2 + "," +
				"d." + cWmsDoklad.Umisteni1 + "," +
				"d." + cWmsDoklad.Umisteni2 + "," +
				"d." + cWmsDoklad.PrepravniZarizeni + "," +
				"d." + cWmsDoklad.Utvar + "," +
				"d." + cWmsDoklad.NakladovyOkruh + "," +
				"d." + cWmsDoklad.ObchodniPripad + "," +
				"d." + cWmsDoklad.Operator + " " +
				"from " + cWmsDoklad.TableName + " d where d." + cWmsDoklad.CisloNonsubjektu + " = " + Format.ToSql(KontextInfo.WmsDoklad);

			Datastore ds = SqlSelect.CreateDatastore(sql);
			ds.Retrieve();

			// When the document is not found, every document, function and stock-card field keeps
			// the value from the previous call.
			if (ds.RowCount() > 0)
			{
				//naplnění a načtení kontextových informací
				KontextInfo.WmsDokladStav = ds.GetItemString(0, cWmsDoklad.Stav, "");
				KontextInfo.WmsFunkce = ds.GetItemInt32(0, cWmsDoklad.WmsFunkce, 0);
				KontextInfo.Operator = ds.GetItemInt32(0, cWmsDoklad.Operator, 0);
				KontextInfo.WmsPodklad = ds.GetItemInt32(0, cWmsDoklad.Podklad, 0);
				KontextInfo.WmsDokladSklad1 = ds.GetItemInt32(0, cWmsDoklad.Sklad, 0);
				KontextInfo.WmsDokladSklad2 = ds.GetItemInt32(0, cWmsDoklad.Sklad2, 0);
				KontextInfo.WmsDokladUmisteni1 = ds.GetItemInt32(0, cWmsDoklad.Umisteni1, 0);
				KontextInfo.WmsDokladUmisteni2 = ds.GetItemInt32(0, cWmsDoklad.Umisteni2, 0);
				KontextInfo.WmsDokladPrepavniZarizeni = ds.GetItemInt32(0, cWmsDoklad.PrepravniZarizeni, 0);
				KontextInfo.WmsDokladUtvar = ds.GetItemInt32(0, cWmsDoklad.Utvar, 0);
				KontextInfo.WmsDokladNakladovyOkruh = ds.GetItemInt32(0, cWmsDoklad.NakladovyOkruh, 0);
				KontextInfo.WmsDokladZakazka = ds.GetItemInt32(0, cWmsDoklad.ObchodniPripad, 0);

				// Parameters and standard function both come from the WMS function info;
				// GetParametr and every switch on StdFunkce in this class depend on these two
				// fields.
				KontextInfo.WmsFunkceParams = Noris.Cyvelin.WMS.Stores.WmsFunkce.GetInfo(KontextInfo.WmsFunkce).Parametry;
				KontextInfo.StdFunkce = (WMSFunkce)Noris.Cyvelin.WMS.Stores.WmsFunkce.GetInfo(KontextInfo.WmsFunkce).BaseFce;

				// Stock-card settings for this source and warehouse replace ds; they are read only
				// when the document row was found.
				ds = WmsGlobals.GetZboziInfo(KontextInfo.Zdroj, KontextInfo.Sklad);

				if (ds.RowCount() > 0)
				{
					// Tracking and mandatory flags are uppercased with "N" as the default, so
					// later checks compare to "V" or "A" regardless of stored case; the type
					// column has no default.
					KontextInfo.TypKmenKarta = ds.GetItemString(0, cStavSk.TypKmenKarta).ToUpper();
					KontextInfo.SledUmisteni = ds.GetItemString(0, cStavSk.SledovatUmisteni, "N").ToUpper();
					KontextInfo.SledVyrobek = ds.GetItemString(0, cStavSk.SledovatVyrobek, "N").ToUpper();
					KontextInfo.SledSarze = ds.GetItemString(0, cStavSk.SledovatSarzi, "N").ToUpper();
					KontextInfo.SledMjSpecial = ds.GetItemString(0, cStavSk.SledovatMjSpecial, "N").ToUpper();
					KontextInfo.SledRozpadCenaJedn = ds.GetItemString(0, cStavSk.SledovatRozpadCenaJedn, "N").ToUpper();
					KontextInfo.SledVariantaZbozi = ds.GetItemString(0, cStavSk.SledovatVariantaZbozi, "N").ToUpper();
					KontextInfo.SledObchodniPripad = ds.GetItemString(0, cStavSk.SledovatObchodniPripad, "N").ToUpper();
					KontextInfo.SledExspirace = ds.GetItemString(0, cStavSk.SledovatExspirace, "N").ToUpper();
					KontextInfo.SledJakost = ds.GetItemString(0, cStavSk.SledovatJakost, "N").ToUpper();
					KontextInfo.SledUzId1 = ds.GetItemString(0, cStavSk.SledovatUzId1, "N").ToUpper();
					KontextInfo.SledUzId2 = ds.GetItemString(0, cStavSk.SledovatUzId2, "N").ToUpper();
					KontextInfo.PovinnaDimUmisteni = ds.GetItemString(0, cStavSk.PovinDimUmisteni, "N").ToUpper();
					KontextInfo.PovinnaDimVyrobek = ds.GetItemString(0, cStavSk.PovinDimVyrobek, "N").ToUpper();
					KontextInfo.PovinnaDimSarze = ds.GetItemString(0, cStavSk.PovinDimSarze, "N").ToUpper();
					KontextInfo.PovinnaDimMjSpecial = ds.GetItemString(0, cStavSk.PovinDimMjSpecial, "N").ToUpper();
					KontextInfo.PovinnaDimRozpadCenaJedn = ds.GetItemString(0, cStavSk.PovinDimRozpadCenaJedn, "N").ToUpper();
					KontextInfo.PovinnaDimVariantaZbozi = ds.GetItemString(0, cStavSk.PovinDimVariantaZbozi, "N").ToUpper();
					KontextInfo.PovinnaDimObchodniPripad = ds.GetItemString(0, cStavSk.PovinDimObchodniPripad, "N").ToUpper();
					KontextInfo.PovinnaDimExspirace = ds.GetItemString(0, cStavSk.PovinDimExspirace, "N").ToUpper();
					KontextInfo.PovinnaDimJakost = ds.GetItemString(0, cStavSk.PovinDimJakost, "N").ToUpper();
					KontextInfo.PovinnaDimUzId1 = ds.GetItemString(0, cStavSk.PovinDimUzId1, "N").ToUpper();
					KontextInfo.PovinnaDimUzId2 = ds.GetItemString(0, cStavSk.PovinDimUzId2, "N").ToUpper();
					// These six settings become booleans, true only for "A"; GenerovatSarzi and
					// GenerovatVyrobniCislo read the supplier and own-number flags, NastavSarzi
					// the two date flags.
					KontextInfo.VyrobniCisloDodavatel = ds.GetItemString(0, cStavSk.VyrobniCisloOdDodavatele, "N").ToUpper() == "A";
					KontextInfo.SarzeDodavatel = ds.GetItemString(0, cStavSk.SarzeOdDodavatele, "N").ToUpper() == "A";
					KontextInfo.SarzeSledovatExpiraci = ds.GetItemString(0, cStavSk.SarzeSledovatExspiraci, "N").ToUpper() == "A";
					KontextInfo.SarzeSledovatDatumVyroby = ds.GetItemString(0, cStavSk.SarzeSledovatDatumVyroby, "N").ToUpper() == "A";
					KontextInfo.VlastniVyrobniCisla = ds.GetItemString(0, cStavSk.VlastniVC, "N").ToUpper() == "A";
					KontextInfo.VlastniSarze = ds.GetItemString(0, cStavSk.VlastniSarze, "N").ToUpper() == "A";
					KontextInfo.MjZaklad = ds.GetItemInt32(0, cStavSk.MjZaklad, 0);
					KontextInfo.SledString1 = ds.GetItemString(0, cStavSk.SledovatString1, "N").ToUpper();
					KontextInfo.SledString2 = ds.GetItemString(0, cStavSk.SledovatString2, "N").ToUpper();
					KontextInfo.SledBaleni = ds.GetItemString(0, cStavSk.SledovatBaleni, "N").ToUpper();
				}
			}
		}

        /// <summary>
		/// Vybere parametr z XML stringového parametru funkce. pokud neexistuje je vrácen defaultní
		/// </summary>
		/// <param name="parametr"></param>
		/// <param name="def"></param>
		/// <returns></returns>
		public string GetParametr(string parametr, string def)
		{
			// The parameters are an XML string set by SetKontextInfo; a blank one raises
			// GatWMS022319 with the function as context.
			string fceParams = KontextInfo.WmsFunkceParams;

			if (string.IsNullOrWhiteSpace(fceParams))
				Message.ErrorWithContext(cWmsFunkce.ClassNumber, 0, KontextInfo.WmsFunkce, "GatWMS022319");

			DataSet ds = new DataSet();
			// The XML is loaded with schema inference, and only the first row of the first table
			// is consulted, so each parameter is a column of that row.
			ds.ReadXml(new XmlTextReader(new StringReader(fceParams)), XmlReadMode.Auto);

			DataRow dr = ds.Tables[0].Rows[0];

			// A missing column and an empty value both return the default; e.g. with
			// evidovat_utvar absent, EvidovatUtvar gives "N". Each call parses the XML again.
			if (dr.Table.Columns.Contains(parametr) && !string.IsNullOrEmpty(dr[parametr].ToString()))
				return dr[parametr].ToString();
			else
				return def;
		}

		/// <summary>
		/// Vrací zda je třeba zadávat šarž
		/// </summary>
		/// <returns></returns>
		public bool SledovatSarzi()
		{
			// Starts from the stock-card tracking of the batch dimension; the functions below can
			// only raise it to true, except where PovinnaDimenze replaces it.
			bool b = SledovanaDimenze(Dimenze.VyrobniSarze);

			switch (KontextInfo.StdFunkce)
			{
				// On receipt and import the "V" batch setting counts only when evidovat_vc is "A";
				// e.g. SledSarze "V" with evidovat_vc "N" keeps the stock-card value.
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.ImportVCaSarzi:
					if (GetParametr("evidovat_vc", "N") == "A")
					{
						if (KontextInfo.SledSarze == "V")
							b = true;
					}
					break;
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.GenerovaniVracenky:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VraceniZapujcky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.AutomobileVydejZbozi:
					if (KontextInfo.SledSarze == "V")
						b = true;
					break;
				case WMSFunkce.PresunRucni:
				case WMSFunkce.PresunPodlePlanu:
					if (GetParametr("vydej_z_pozice", "N") == "A" && KontextInfo.SledSarze == "V")
						b = true;
					break;
				// For PodkladProPresun and VytvoreniPoptavky the mandatory flag replaces the
				// tracked value outright, so it can also turn true into false.
				case WMSFunkce.PodkladProPresun:
				case WMSFunkce.VytvoreniPoptavky:
					b = PovinnaDimenze(Dimenze.VyrobniSarze);
					break;
				// Cancellation with podklad "211" follows the issue rule, where "V" alone
				// suffices; any other value, including the default "210", also requires
				// evidovat_vc "A".
				case WMSFunkce.StornoDokladu:
					if (GetParametr("podklad", "210") == "211")
					{
						if (KontextInfo.SledSarze == "V")
							b = true;
					}
					else
					{
						if (GetParametr("evidovat_vc", "N") == "A" && KontextInfo.SledSarze == "V")
							b = true;
					}
					break;
			}

			return b;
		}

		/// <summary>
		/// Vrací zda je třeba zadávat výrobní číslo
		/// </summary>
		/// <returns></returns>
		public bool SledovatVyrobniCislo()
		{
			// Mirrors SledovatSarzi for the serial number dimension, using SledVyrobek.
			bool b = SledovanaDimenze(Dimenze.VyrobniCislo);

			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.ImportVCaSarzi:
					if (GetParametr("evidovat_vc", "N") == "A")
					{
						if (KontextInfo.SledVyrobek == "V")
							b = true;
					}
					break;
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.GenerovaniVracenky:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VraceniZapujcky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				// Unlike SledovatSarzi, MtBaleniVydej is among the issue functions here.
				case WMSFunkce.MtBaleniVydej:
				case WMSFunkce.AutomobileVydejZbozi:
					if (KontextInfo.SledVyrobek == "V")
						b = true;
					break;
				case WMSFunkce.PodkladProPresun:
				case WMSFunkce.VytvoreniPoptavky:
					b = PovinnaDimenze(Dimenze.VyrobniCislo);
					break;
				case WMSFunkce.PresunRucni:
				case WMSFunkce.PresunPodlePlanu:
					if (GetParametr("vydej_z_pozice", "N").Equals("A") &&
						KontextInfo.SledVyrobek == "V")
					{
						b = true;
					}
					break;
				case WMSFunkce.StornoDokladu:
					if (GetParametr("podklad", "210") == "211")
					{
						if (KontextInfo.SledVyrobek == "V")
							b = true;
					}
					else
					{
						if (GetParametr("evidovat_vc", "N") == "A" && KontextInfo.SledVyrobek == "V")
							b = true;
					}
					break;
			}

			return b;
		}

		/// <summary>
		/// Vrací zda je třeba generovat šarž
		/// </summary>
		/// <returns></returns>
		public bool GenerovatSarzi()
		{
			// Generation applies only to goods receipt; every other function returns false.
			bool b = false;

			switch (KontextInfo.StdFunkce)
			{
				// Requires generovat_vc "A", then generates when the batch is own or not from the
				// supplier; e.g. VlastniSarze false and SarzeDodavatel true give false, so the
				// batch must be entered.
				case WMSFunkce.PrijemZbozi:
					//Generování šarže se nastavuje v systémovém parametru.
					if (GetParametr("generovat_vc", "N") == "A")
					{
						// generovat sarzi pokud je vlastni nebo neni od dodavatele
						if (KontextInfo.VlastniSarze || !KontextInfo.SarzeDodavatel)
							b = true;
					}
					break;
			}

			return b;
		}

		/// <summary>
		/// Vrací zda je třeba generovat výrobní číslo
		/// </summary>
		/// <returns></returns>
		public bool GenerovatVyrobniCislo()
		{
			bool b = false;

			switch (KontextInfo.StdFunkce)
			{
				// Same rule as GenerovatSarzi, but with the serial number flags
				// VlastniVyrobniCisla and VyrobniCisloDodavatel.
				case WMSFunkce.PrijemZbozi:
					//Generování výrobního čísla se nastavuje v systémovém parametru.
					if (GetParametr("generovat_vc", "N") == "A")
					{
						// generovat vc pokud je vlastni nebo neni od dodavatele
						if (KontextInfo.VlastniVyrobniCisla || !KontextInfo.VyrobniCisloDodavatel)
							b = true;
					}
					break;
			}

			return b;
		}

		/// <summary>
		/// Vrací zda je třeba generovat šarž online při posílání dat do IS
		/// </summary>
		/// <returns></returns>
		public bool GenerovatOnline()
		{
			bool b = false;

			switch (KontextInfo.StdFunkce)
			{
				// True on receipt when the item template parameter is non-blank or
				// polozkova_realizace is "A"; a missing template returns the empty default.
				case WMSFunkce.PrijemZbozi:
					//Generování šarže se nastavuje v systémovém parametru.
					if (!string.IsNullOrWhiteSpace(GetParametr("sablona_wms_polozka", string.Empty)) ||
						GetParametr("polozkova_realizace", "N") == "A")
						b = true;
					break;
			}

			return b;
		}

		/// <summary>
		/// Nastavuje vazbu na šarži
		/// </summary>
		public void NastavSarzi()
		{
			// Nothing is done when a batch relation already exists and neither the source nor the
			// batch text changed; a new item, or an edited source or batch text, is resolved
			// again.
			if (!Master.IsNull(0, cWmsPolozka.VyrobniSarzeRel) && !Master.IsModified(0, cWmsPolozka.Zdroj) &&
				!Master.IsModified(0, cWmsPolozka.VyrobniSarze))
				return;

			int zdroj = KontextInfo.Zdroj;
			int sarze = 0;
			string sNazevSarze = Master.GetItemString(0, cWmsPolozka.VyrobniSarze, "");
			int poradac = WmsConfig.Current.poradac_sarzi;
			bool Znova;

			// Generated path: subscribers of SarzeReferEvent may set a reference in prenos and
			// change the folder in poradac before lookup.
			if (GenerovatSarzi())
			{
				string prenos = "";
				if (SarzeReferEvent != null)
					SarzeReferEvent(this, ref prenos, ref poradac);

				// VC na šarzi se generuje z dat lokálních

				if (KontextInfo.VlastniSarze)
				{
					// For own batches, an existing batch record of type 'S' for this source is
					// reused when an item of the same WMS document already links to it and it
					// matches the entered name and any reference.
					string sql = "select vc.cislo_subjektu from " + cVyrobniCislo.TableName + " vc join " + cWmsPolozka.TableName + " wp on wp." + cWmsPolozka.VyrobniSarzeRel + " = vc.cislo_subjektu and wp.wms_doklad = " + Format.ToSql(Master.GetItemInt32(0, cWmsPolozka.WmsDoklad, 0)) + " where vc.typ = 'S' and vc.zdroj = " + Format.ToSql(zdroj);
					// nutno zachovat mezery za klíčovými slovy !!

					if (KontextInfo.VlastniSarze)
						sql += " and vc." + cVyrobniCislo.NazevSubjektu + " = " + Format.ToSql(sNazevSarze);
					if (!string.IsNullOrWhiteSpace(prenos))
						sql += " and vc." + cVyrobniCislo.ReferenceSubjektu + " = " + Format.ToSql(prenos);
					// musime hledat od nejvetsiho by se hleda nejmladsi..
					sql += " order by vc." + cVyrobniCislo.CisloSubjektu + " desc";

					Int32Array cislaVC;
					// Ordering by record number descending makes cislaVC[0] the most recently
					// created match; without a match sarze stays 0.
					int iCislaVC = SqlSelect.GetInt32Array(sql, out cislaVC);
					if (iCislaVC > 0)
						sarze = cislaVC[0];
				}

				//Nenalezena šarže
				if (sarze == 0)
				{
					// No reusable batch: GetSerialNumber is called with the reference, and for own
					// batches the entered text is then written as the name of the resolved record.
					sarze = Noris.Cyvelin.Srv.Globals.GetSerialNumber(prenos, zdroj, poradac, "S", ZakladatNoveSarze(), out Znova);
					if (KontextInfo.VlastniSarze)
					{
						SqlSelect.SetName(new RecordId(cVyrobniCislo.ClassNumber, sarze), sNazevSarze);
					}
				}
			}
			else
			{
				// Entered path: subscribers may rewrite the batch text and folder before
				// GetSerialNumber resolves it under this source.
				if (SarzeReferEvent != null)
					SarzeReferEvent(this, ref sNazevSarze, ref poradac);

				// nemanazerovano, proto nachazime nebo zakladame
				sarze = Noris.Cyvelin.Srv.Globals.GetSerialNumber(
					sNazevSarze,
					zdroj,
					poradac,
					"S",
					ZakladatNoveSarze(),
					out Znova);
			}

			// Expiry and production dates are copied from the item onto the batch record each time
			// it is resolved, only when the stock card tracks them.
			if (KontextInfo.SarzeSledovatExpiraci)
				SqlSelect.SetAttribute(cVyrobniCislo.ClassNumber, sarze, cVyrobniCislo.DatumTrvanlivost, false, Master.GetItemDateTime(0, cWmsPolozka.Exspirace));

			if (KontextInfo.SarzeSledovatDatumVyroby)
				SqlSelect.SetAttribute(cVyrobniCislo.ClassNumber, sarze, cVyrobniCislo.DatumVyroba, false, Master.GetItemDateTime(0, cWmsPolozka.DatumVyroby));

			// The relation is stored last; once set, later calls return early unless the source or
			// batch text change.
			DataContainer.SetItem(Master, 0, cWmsPolozka.VyrobniSarzeRel, sarze);
		}

		/// <summary>
		/// Nastavuje vazbu na výrobní číslo
		/// </summary>
		public void NastavVyrobniCislo()
		{
			// pokud neni VC a neni zmenen zdroj  pak nemusime nic resit
			if (!Master.IsNull(0, cWmsPolozka.VyrobniCisloRel) && !Master.IsModified(0, cWmsPolozka.Zdroj) &&
				!Master.IsModified(0, cWmsPolozka.VyrobniCislo))
				return;

			// bZnova is assigned by GetSerialNumber in both branches and read after the relation
			// is set.
			bool bZnova;

			int zdroj = KontextInfo.Zdroj;
			int vc = 0;
			string sNameVC = Master.GetItemString(0, cWmsPolozka.VyrobniCislo, "");

			// On generation VcReferEvent can supply the reference, and for own numbers the entered
			// text becomes the name of the resolved record; unlike batches, no existing record is
			// searched first.
			if (GenerovatVyrobniCislo())
			{
				// generovat, referenci muze predat nadrizena DLL
				string prenos = "";
				if (VcReferEvent != null)
					VcReferEvent(this, ref prenos);

				vc = Noris.Cyvelin.Srv.Globals.GetSerialNumber(
					prenos,
					zdroj,
					WmsConfig.Current.poradac_vyrobnich_cisel,
					"V",
					ZakladatNovaVyrobniCisla(),
					out bZnova);
				if (KontextInfo.VlastniVyrobniCisla)
				{
					SqlSelect.SetName(new RecordId(cVyrobniCislo.ClassNumber, vc), sNameVC);
				}
			}
			else
			{
				// Entered path: subscribers may rewrite the text before it is resolved under the
				// serial number folder from WmsConfig.
				if (VcReferEvent != null)
					VcReferEvent(this, ref sNameVC);

				// nemanazerovano, proto nachazime nebo zakladame
				vc = Noris.Cyvelin.Srv.Globals.GetSerialNumber(
					sNameVC,
					zdroj,
					Noris.Cyvelin.WMS.Stores.WmsConfig.Current.poradac_vyrobnich_cisel,
					"V",
					ZakladatNovaVyrobniCisla(),
					out bZnova);
			}

			Master.SetItem<int>(0, cWmsPolozka.VyrobniCisloRel, vc);

			// When GetSerialNumber reports bZnova and the item already has a batch relation, a
			// dynamic relation joins the serial number to that batch; running NastavSarzi first is
			// what makes the batch relation available here.
			if (bZnova && !Master.IsNull(0, cWmsPolozka.VyrobniSarzeRel))
				SqlSelect.AddDynamicRelation(vc, Master.GetItemInt32(0, cWmsPolozka.VyrobniSarzeRel), 100132, RelationSide.Lhs);
		}

		/// <summary>
		/// Vrací zda je třeba zobrazovat umístění 1
		/// </summary>
		/// <returns></returns>
		public bool SledovatUmisteni1()
		{
			// Stock-card location tracking, forced true for receipt, issue, manual move and plan
			// creation; VytvoreniPoptavky uses the mandatory flag instead.
			bool b = SledovanaDimenze(Dimenze.Umisteni);

			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.PresunRucni:
				case WMSFunkce.VytvoreniPlanu:
					b = true;
					break;
				case WMSFunkce.VytvoreniPoptavky:
					b = PovinnaDimenze(Dimenze.Umisteni);
					break;
			}
			return b;
		}

		/// <summary>
		/// Vrací zda je třeba zobrazovat umístění 2
		/// </summary>
		/// <returns></returns>
		public bool SledovatUmisteni2()
		{
			// Location 2 is off except for moves: on for a manual move when vydej_z_pozice is "N",
			// which includes a missing parameter, and always on for truck moves and plan creation.
			bool b = false;

			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PresunRucni:
					if (GetParametr("vydej_z_pozice", "N") == "N")
						b = true;
					break;

				case WMSFunkce.PresunSvozikem:
				case WMSFunkce.VytvoreniPlanu:
					b = true;
					break;
			}

			return b;
		}
	}

}
