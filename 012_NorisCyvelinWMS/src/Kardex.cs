/*
 * Static helpers for KARDEX storage and its positions. Most methods first check with
 * Functions.Exists that a named function is defined for a class number. Only then do they create
 * it with NrsCowley.GetCowley, initialise it with the record, set ParamsOK, run it and read
 * OutputParams. When the function is missing they return false or 0, or do nothing. The call and
 * hide operations only show a warning while WmsConfig.Current.simulace_kardex is set. The
 * remaining methods read configuration flags or query the database directly.
 */
using Noris.Srv;
using Noris.Repo;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Poskytuje funkce pro práci s KARDEXy
	/// </summary>
	public class Kardex
	{
		#region JeZboziKardex

		/// <summary>
		/// Zjistí, jestli mám zboží kardex (bere v úvahu nastavení zboží/skladu třídy KKZ)
		/// </summary>
		public static bool JeZboziKardex(int zbozi, int sklad)
		{
			bool jeKardex = false;
			if (Functions.Exists(343, "BcrIsKardexKkzm"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(343, "BcrIsKardexKkzm",
						SqlSelect.GetFolderNumber(zbozi), true))
				{
					recTest.Initialize(zbozi, null);
					recTest.ParamsOK = true;
					recTest.Run();

					// Gives true only when the output has a row and an IsKardex column and the
					// first row holds exactly "A". A missing function, empty output or any other
					// value leaves false.
					if ((recTest.OutputParams != null) && (recTest.OutputParams.RowCount() > 0) &&
						(recTest.OutputParams.ColumnsContains("IsKardex")))
						jeKardex = ("A" == recTest.OutputParams.GetItemString(0, "IsKardex"));
				}
			}
			return jeKardex;
		}

		#endregion

		#region NajdiKardexPozici

		/// <summary>
		/// Najde pozici vhodnou pro zadané zboží
		/// </summary>
		public static int NajdiKardexPozici(int zbozi, int sklad, decimal mnozstvi, out decimal zbyva)
		{
			int novapoz = 0;
			zbyva = 0;
			if (Functions.Exists(343, "BcrGetNewLocation"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(343, "BcrGetNewLocation",
						SqlSelect.GetFolderNumber(zbozi), true))
				{
					recTest.Initialize(zbozi, null);
					recTest.Params.SetItem<int>(0, "sklad", sklad);
					recTest.Params.SetItem<decimal>(0, "quantity", mnozstvi);
					recTest.ParamsOK = true;
					recTest.Run();
					// Without a NewLocation column the result stays 0. With it but without a
					// PocetDoskladneni column, the location is returned and zbyva stays 0.
					if ((recTest.OutputParams != null) && (recTest.OutputParams.RowCount() > 0) &&
						(recTest.OutputParams.ColumnsContains("NewLocation")))
					{
						novapoz = recTest.OutputParams.GetItemInt32(0, "NewLocation", 0);
						if (recTest.OutputParams.ColumnsContains("PocetDoskladneni"))
							zbyva = recTest.OutputParams.GetItemDecimal(0, "PocetDoskladneni", 0);
					}
				}
			}
			return novapoz;
		}

		#endregion

		#region JePoziceKardex

		/// <summary>
		/// Zjistí, jestli je zadaná pozice KARDEX
		/// </summary>
		public static bool JePoziceKardex(int pozice)
		{
			bool jeKardex = false;
			if (Functions.Exists(414, "BcrIsKardexLocation"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(414, "BcrIsKardexLocation",
						SqlSelect.GetFolderNumber(pozice), true))
				{
					recTest.Initialize(pozice, null);
					recTest.ParamsOK = true;
					recTest.Run();

					// Same decision as for goods: true only for "A" in IsKardex of the first
					// output row.
					if ((recTest.OutputParams != null) && (recTest.OutputParams.RowCount() > 0) &&
						(recTest.OutputParams.ColumnsContains("IsKardex")))
						jeKardex = ("A" == recTest.OutputParams.GetItemString(0, "IsKardex"));
				}
			}
			return jeKardex;
		}

		#endregion

		#region PrivolaniPozice

		/// <summary>
		/// Přivolá pozici
		/// </summary>
		/// <param name="pozice"></param>
		/// <param name="dalsi">Pokud je >0, tak hodnota odpovídá poziční číslo další pozice </param>
		public static void PrivolaniPozice(int pozice, int dalsi)
		{
			if (Functions.Exists(414, "BcrCallLocation"))
			{
				// The next position is announced before the simulation check, so this message also
				// appears in simulation mode.
				if (dalsi > 0) Message.Info("BelneTia023333", SqlSelect.GetReference(dalsi));
				if (WmsConfig.Current.simulace_kardex) Message.Warning("Podpora KARDEX běží v režimu SIMULACE a fyzické přivolání pozice nebude provedeno.");
				else
				{
					using (INrsCowley recTest = NrsCowley.GetCowley(414, "BcrCallLocation", SqlSelect.GetFolderNumber(pozice), false))
					{
						recTest.Initialize(pozice, null);
						// The next position is passed to the function only when dual-tray mode is
						// configured; otherwise only the current position is called.
						if (dalsi > 0 && WmsConfig.Current.kardex_dual_tray) recTest.Params.SetItem<int>(0, "nextLocation", dalsi);

						recTest.ParamsOK = true;
						recTest.Run();
					}
				}
			}
		}

		#endregion

		#region UvolneniPozice

		/// <summary>
		/// Uvolní pozici
		/// </summary>
		public static void UvolneniPozice(int pozice)
		{
			// Unlike the call and hide operations, this one runs the function without consulting
			// simulace_kardex.
			if (Functions.Exists(414, "BcrFinishLocation"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(414, "BcrFinishLocation", SqlSelect.GetFolderNumber(pozice), false))
				{
					recTest.Initialize(pozice, null);
					recTest.ParamsOK = true;
					recTest.Run();
				}
			}
		}

		#endregion

		#region SchovaniPolice

		/// <summary>
		/// Schová policu
		/// </summary>
		public static void SchovaniPolice(int pozice)
		{
			// The hide function runs on the tower found for the position, not on the position
			// itself. A position with no tower (0) is reported as an error before the function is
			// looked up.
			int vez = GetKardexVez(pozice);
			if (vez == 0) Message.ErrorWithContext(414, 0, pozice, "BelneTia022950", SqlSelect.GetReference(pozice));

			if (Functions.Exists(22416, "BcrHideCarrier"))
			{
				if (WmsConfig.Current.simulace_kardex) Message.Warning("Podpora KARDEX běží v režimu SIMULACE a fyzické schování police nebude provedeno.");
				else
				{
					using (INrsCowley recTest = NrsCowley.GetCowley(22416, "BcrHideCarrier",
						SqlSelect.GetFolderNumber(vez), false))
					{
						recTest.Initialize(vez, null);
						recTest.ParamsOK = true;
						recTest.Run();
					}
				}
			}
		}

		#endregion

		#region OznaceniPoziceZaChybnou

		/// <summary>
		/// Označí pozici za chybnou
		/// </summary>
		public static void OznaceniPoziceZaChybnou(int pozice, int chyba, int uzivatel)
		{
			if (Functions.Exists(414, "BcrSetBadLocation"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(414,
					"BcrSetBadLocation", SqlSelect.GetFolderNumber(pozice), true))
				{
					// Both values go into UserData rather than Params, and they are added before
					// Initialize.
					recTest.UserData.Add("UserNumber", uzivatel); // Volající s uživatelem

					recTest.UserData.Add("ErrorNumber", chyba);
						// Chyba,kterou nahlásila pozice,tato informace se pak zobrazí na řídícím systému KKZ
					recTest.Initialize(pozice, null);
					recTest.ParamsOK = true;
					recTest.Run();
				}
			}
		}

		#endregion

		#region OdznaceniChybnychPozic

		/// <summary>
		/// Odznačí chybné pozice
		/// </summary>
		public static void OdznaceniChybnychPozic(int uzivatel)
		{
			if (Functions.Exists(22, "BcrUnsetBadLocation"))
			{
				using (INrsCowley recTest = NrsCowley.GetCowley(22,
					"BcrUnsetBadLocation", SqlSelect.GetFolderNumber(uzivatel), true))
				{
					// Pokud se bude tato metoda volat z MO WMS nebo z formulářové funkce (Buď musí mít uživatel vazbu na osobu,
					// nebo rovnou jako první parametr musí být poziční číslo osoby).
					recTest.UserData.Add("UserNumber", uzivatel);
					// The function is initialised with an empty record list, so the user number in
					// UserData is its only input. The folder is taken from the user's record.
					recTest.Initialize(new Int32Array(), null);
					recTest.ParamsOK = true;
					recTest.Run();
				}
			}
		}

		#endregion

		#region JeSkladKardex

		/// <summary>
		/// Je dany sklad KARDEX?
		/// </summary>
		public static bool JeSkladKardex(int sklad)
		{
			// Requires both global KARDEX support and a KARDEX link for the warehouse; if either
			// is false, the result is false.
			if (WmsConfig.Current.podpora_kardex && WmsSkladKardex.HasKardex(sklad)) return true;
			return false;
		}

		#endregion

		#region SkryvatPolice

		/// <summary>
		/// Skrývat police KARDEX
		/// </summary>
		public static bool SkryvatPolice()
		{
			// Shelf hiding counts only when KARDEX support is enabled as well.
			if (WmsConfig.Current.podpora_kardex && WmsConfig.Current.skryvat_kardex_police) return true;
			return false;
		}

		#endregion

		#region GetKardexVez

		/// <summary>
		/// Vrací cislo subjektu vezi KARDEX z dané pozice 
		/// </summary>
		public static int GetKardexVez(int pozice)
		{
			// Walks from the position through relation 23796 to its KARDEX location, then to the
			// shelf, and reads that shelf's tower. Top 1 keeps a single value, and SchovaniPolice
			// treats 0 as no tower.
			string sql = "select top 1 kp.kardex_vez\r\n" +
				"from lcs.misto m\r\n" +
				"join lcs.vztahysubjektu vs on m.cislo_subjektu = vs.cislo_vztaz_subjektu and vs.cislo_vztahu = 23796\r\n" +
				"join lcs.asv_kardex_lokace kl on kl.cislo_subjektu = vs.cislo_subjektu\r\n" +
				"join lcs.asv_kardex_police kp on kp.cislo_subjektu = kl.kardex_police\r\n" +
				"where m.cislo_subjektu = " + Format.ToSql(pozice);

			return SqlSelect.GetInt32(sql);
		}

		#endregion

		#region DalsiKardexPozice

		/// <summary>
		/// Metoda vybere pro inventurní doklad další pozici kterou se bude počítat.
		/// </summary>
		public static int DalsiKardexPozice(int wmsDoklad, int pozice)
		{
			// -1 is returned whenever no query is run: no WMS document, no single shelf for the
			// position, or an unhandled function.
			string DalsiPozice = "";
			int dalsiPozice = -1;
			if (wmsDoklad > 0)
			{
				Message.Info("NEXT: WMSDoklad(%0)", wmsDoklad.ToString());

				// najdu polici pro pozici, abych pak nechtel dalsi pozici ze stejne police
				var police = 0;
				Int32Array polPole;
				// The shelf is taken only when the relation lookup reports exactly one record.
				// Zero or several records leave police at 0, and no search is made.
				if (SqlSelect.GetRecordsForRelation(23796, pozice, RelationSide.Detail, out polPole) == 1)
					police = polPole[0];

				if (police > 0)
				{
					Message.Info("NEXT: Police(%0)", police.ToString());

					int tmpWmsFunkce = SqlSelect.GetAttributeInt32(22264, wmsDoklad, "wms_funkce");
					WMSFunkce fce = (WMSFunkce)WmsFunkce.GetInfo(tmpWmsFunkce).BaseFce;
					// Every query keeps only positions whose reference is greater than the current
					// one and that lie on a different shelf. Results are ordered by
					// pruchod_skladem, with the reference as fallback, so the next position never
					// reopens the current shelf.
					switch (fce)
					{
						case WMSFunkce.InventuraPozice:
							int zamerani = SqlSelect.GetAttributeInt32(22264, wmsDoklad, "podklad");
							// Searches other documents in state Z that have the same podklad and
							// whose function's standard function is 22017, using each document's
							// umisteni_1 as the position.
							DalsiPozice =
								"select m.cislo_subjektu\r\n" +
								"from lcs.asv_kardex_lokace l\r\n" +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23796 and vs.cislo_subjektu = l.cislo_subjektu\r\n" +
								"join lcs.wms_doklad_22 wd on wd.umisteni_1 = vs.cislo_vztaz_subjektu\r\n" +
								"join lcs.wms_funkce_22 wf on wf.cislo_subjektu = wd.wms_funkce\r\n" +
								"join lcs.misto m on m.cislo_subjektu = wd.umisteni_1\r\n" +
								"where wf.standardni_funkce = 22017\r\n" +
								"and wd.stav = 'Z'\r\n" +
								"and wd.podklad = " + Format.ToSql(zamerani) + "\r\n" +
								"and m.reference_subjektu > " + Format.ToSql(SqlSelect.GetReference(pozice)) + "\r\n" +
								"and l.kardex_police <> " + Format.ToSql(police) + "\r\n" +
								"order by isnull(m.pruchod_skladem, m.reference_subjektu)";

							break;
						case WMSFunkce.InventuraZboziPozice:
							// Searches this document's own items of type Q in state Z.
							DalsiPozice =
								"select m.cislo_subjektu\r\n" +
								"from lcs.asv_kardex_lokace l\r\n" +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23796 and vs.cislo_subjektu = l.cislo_subjektu\r\n" +
								"join lcs.wms_polozka_22 wp on wp.umisteni_1 = vs.cislo_vztaz_subjektu\r\n" +
								"join lcs.misto m on m.cislo_subjektu = wp.umisteni_1\r\n" +
								"where\r\n" +
								"wp.wms_doklad = " + Format.ToSql(wmsDoklad) + "\r\n" +
								"and m.reference_subjektu > " + Format.ToSql(SqlSelect.GetReference(pozice)) + "\r\n" +
								"and l.kardex_police <> " + Format.ToSql(police) + "\r\n" +
								"and wp.typ = 'Q' and wp.stav = 'Z'\r\n" +
								"order by isnull(m.pruchod_skladem, m.reference_subjektu)";
							break;
						case WMSFunkce.PresunPodlePlanu:
							// Searches items of type P in state Z that still have quantity left
							// (plan minus done minus not found). For example, plan 10, done 6 and
							// not found 4 gives 0, so the item is skipped; with not found 3, 1 is
							// left and the item qualifies.
							DalsiPozice =
								"select m.cislo_subjektu\r\n" +
								"from lcs.asv_kardex_lokace l\r\n" +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23796 and vs.cislo_subjektu = l.cislo_subjektu\r\n" +
								"join lcs.wms_polozka_22 wp on wp.umisteni_1 = vs.cislo_vztaz_subjektu\r\n" +
								"join lcs.misto m on m.cislo_subjektu = wp.umisteni_1\r\n" +
								"where\r\n" +
								"wp.wms_doklad = " + Format.ToSql(wmsDoklad) + "\r\n" +
								"and m.reference_subjektu > " + Format.ToSql(SqlSelect.GetReference(pozice)) + "\r\n" +
								"and l.kardex_police <> " + Format.ToSql(police) + "\r\n" +
								"and wp.typ = 'P' and wp.stav = 'Z' and isnull(wp.pocet_plan,0)-isnull(wp.pocet,0)-isnull(wp.pocet_nenalezeno,0) > 0\r\n" +
								"order by isnull(m.pruchod_skladem, m.reference_subjektu)";
							break;
						default:
							DalsiPozice = "";
							break;
					}
					if (DalsiPozice != "")
					{
						dalsiPozice = SqlSelect.GetInt32(DalsiPozice);
						// A result of 0 is reported together with the query text and is still
						// returned, unlike the -1 for cases where no search was made.
						if (dalsiPozice == 0)
							Message.Info("BelneTia023334", DalsiPozice);
					}
					else
						Message.Info("BelneTia023335", fce.ToString());
				}
				else
					Message.Info("BelneTia023336");
			}
			return dalsiPozice;
		}
		#endregion
	}
}
