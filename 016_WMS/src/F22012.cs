/*
 * Starts a planned picking or cooperation from a source document and an issue position, then hands
 * over to the function that owns the resulting WMS document. _DotazeniHodnot gathers the inputs:
 * the source and position, either passed in or chosen by the user, and optional goods and location
 * group expressions. It fills only values that are still empty, so calls from both
 * BeforeLoadFunction and ProcessParametres do not ask the user twice. BtnOK_Click sends these to
 * the XML function ZahajeniVychystani or ZahajeniKooperace. When a new document number comes back,
 * it offers to open the linked function and closes this form. OnLoad runs the same start
 * automatically when both keys arrived as parameters.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlTypes;

using Base;
using Message = Base.Message;
using BarCodeScanner;
using XmlCommunicator;

namespace WMS
{
	/// <summary>
	/// Plánované vychystání
	/// </summary>
	/// <remarks>
	/// Dle funkce.
	/// </remarks>
	internal class F22012 : FInfo
	{
		#region Attributes
		/// <summary>
		/// Read from the funkce_pro_presun parameter on each _DotazeniHodnot call; it is sent to
		/// the XML call and selects the FunctionParams that hold the group expression ids.
		/// </summary>
		int _FunkceProPresun;
		int _PrepravniZarizeni = 0;
		/// <summary>
		/// Subject number of the issue position; 0 means not yet known.
		/// </summary>
		int _Pozice = 0;

		/// <summary>
		/// Null means the group has not been settled yet; an empty string means it was settled with
		/// no group chosen.
		/// </summary>
		string VyrazSkupinaZbozi = null;
		string VyrazSkupinaMisto = null;
		#endregion

		#region Konstruktor, destruktor
		public F22012(FunctionInfo fi, Hashtable ht)
			: base(fi, ht)
		{
		}
		#endregion

		#region Protected metody
		/// <summary>
		/// Načte hodnoty ....
		/// </summary>
		protected override void BeforeLoadFunction()
		{
			if (Parametry != null)
			{
				// Values handed over from another function are taken only when this form does not
				// hold its own yet.
				if (Parametry.Contains(HT_KEY_PODKLAD) && Subject == 0)
                    Subject = Others.ConvertToInt(Parametry[HT_KEY_PODKLAD], 0);

				if (Parametry.Contains(HT_POZICE_VYDEJ) && _Pozice == 0)
					_Pozice = Others.ConvertToInt(Parametry[HT_POZICE_VYDEJ], 0);
			}

			// Runs before the base load so Subject and _Pozice are known when the base sets itself
			// up.
			_DotazeniHodnot();

			base.BeforeLoadFunction();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The automatic start needs both keys among the passed parameters, not only values
			// found by lookup or choice.
			if (_Pozice > 0 && Subject > 0 && Parametry != null && Parametry.Contains(HT_KEY_PODKLAD) && Parametry.Contains(HT_POZICE_VYDEJ))
			{
				//! Automatické spuštění ZahajeniVychystani - přechod z funkce pokud dotažená pozice a klíč
				BtnOK_Click();
			}
		}
		#endregion

		#region Override metody funkce
		protected override int InfoClassNumber()
		{
			return GetClassFromPodklad(Subject);
		}

		protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
		{
			WMSFunkce funkce = fi.StdFunkce;
			switch (funkce)
			{
				// Opening the picking state function passes the current source document along;
				// every other shortcut uses the base parameters.
				case WMSFunkce.StavVychystani:
					par.Add(HT_KEY_PODKLAD, Subject);
					break;
				default:
					base.SetShortCutParams(fi, ref par);
					break;
			}
		}

		protected override void BtnOK_Click()
		{
			using (Base.Trace.TraceScope ts = Others.Trace.CreateScope("BtnOK_Click", this))
			{
				try
				{
					//! zahájení stavu vychystani či kooperace
					int newDocId = _ZahajeniVychystani();

					// A result of 0 means the XML call returned no record, and the form stays
					// open.
					if (newDocId > 0)
					{
						_StartFunctionFromHeader(newDocId);

						//! Close FInfo
						Close();
					}
				}
				catch (Exception ex)
				{
					Globals.CatchEx(ex, ts);
				}
			}
		}

		protected override bool ShowButtons()
		{
			return true;
		}

		protected override bool ShowInputBox()
		{
			return false;
		}

		protected override void ProcessParametres(Hashtable ht)
		{
			//! Podklad je již dotažený.
			this._DotazeniHodnot();

			// The position parameter is set before the source parameter and the visible page is
			// refreshed; without a source the shown information is cleared.
			if (Subject > 0)
			{
				if (_Pozice > 0)
					SetSqlParam(":misto", _Pozice);

				string parName = GetParameterName();
				SetSqlParam(parName, Subject);

				RefreshVisibleTabPage();
			}
			else VymazInformace();
		}

		protected override string GetParameterName()
		{
			return ":podklad";
		}

		protected override bool RealizeCheck()
		{
			return true;
		}

		protected override int GetParameterValue(string barcode, BarCodeScanner.BarCodeTypes CodeType)
		{
			Retrieve ret = new Retrieve("doklad_barcode");
			ret.AddParameter("doklad_refer", barcode);
			DataTable dt = ret.RetrieveDT();

			// Anything other than exactly one match for the scanned document reference yields 0,
			// so an unknown or ambiguous code selects no document.
			if (dt.Rows.Count == 1)
				return Convert.ToInt32(dt.Rows[0][0]);
			else
				return 0;
		}
		#endregion

		#region Volání Xml Comunikátor

		/// <summary>
		/// zjištění hodnot, bez každé by metoda nemusela fungovat
		/// jde to zjistit i z databáze ale dalo by se to moc zdržet
		/// </summary>
		private void _DotazeniHodnot()
		{
			_FunkceProPresun = Params.GetInt32Value("funkce_pro_presun", 0);

			//! Dotažení výdejového podkladu
			if (!(Subject > 0))
			{
				string retRef;
				UserDataParams prms = new UserDataParams(Finfo.Funkce, PodkladClassNumber);
				Subject = Globals.VyberDokladu(PAR_PODKLAD, prms,
					this, out retRef);

				TestReturnValue(Subject,
					Message.GetMessage("Nebyl nalezen žádný doklad ke zpracování."));

				//! Je vyplněn parametr 'brat_vsechny_sklady' - dotáhnu si sklad podle podkladu
				if (BratVsechnySklady)
					ZmenaSkladuPodlePodkladu(Subject);
			}

			//! Dotažení navazané pozice
			if (!(_Pozice > 0))
			{
				Retrieve retrieve = new Retrieve("navazana_pozice");
				retrieve.AddParameter(PAR_PODKLAD, Subject);
				DataTable dtPozice = retrieve.RetrieveDT();

				// Only a single linked position is used; zero or several rows leave _Pozice at 0.
				if (dtPozice.Rows.Count == 1)
				{
					_Pozice = Convert.ToInt32(dtPozice.Rows[0]["cislo_subjektu"]);
				}

				//! Nebyla nalezena navazaná výdejová pozice => vyber nové
				if (!(_Pozice > 0))
				{
					// Only the picking-start function may choose a new issue position; any other
					// function stops with an exception.
					if (Finfo.StdFunkce == WMSFunkce.ZahajeniVychystani)
					{
						_Pozice = Globals.VyberVydejovePozice(true);
					}
					else
					{
						throw new FFunctionException("Výdejová pozice musí být zadána!");
					}

					//! Pozici danou výběrem je ještě nutné připsat do sql dotazu
					SetSqlParam(":misto", _Pozice);
				}
			}

			//! Výběr skupiny zboží a umístění jenom jednou, jinak by při opakování bylo zbytečné vždy dotazovat.
			if (VyrazSkupinaMisto == null || VyrazSkupinaZbozi == null)
			{
				FunctionParams funcParams = new FunctionParams(_FunkceProPresun);

				int skupinaZboziVyraz = funcParams.GetInt32Value("skupina_zbozi_vyraz", 0);
				int skupinaUmisteniVyraz = funcParams.GetInt32Value("skupina_umisteni_vyraz", 0);

				// An expression id of 0 gives an empty string, which marks that group as settled
				// so it is not asked again on the next call.
				VyrazSkupinaZbozi = skupinaZboziVyraz > 0 ? VyberSkupinuZboziMisto(skupinaZboziVyraz, Subject, Message.GetMessage("Výběr skupiny zboží")) : string.Empty;
				VyrazSkupinaMisto = skupinaUmisteniVyraz > 0 ? VyberSkupinuZboziMisto(skupinaUmisteniVyraz, Subject, Message.GetMessage("Výběr skupiny umístění")) : string.Empty;
			}
		}

		private int _ZahajeniVychystani()
		{
			XMLRunArgs par = new XMLRunArgs();
			par.Parametry.Add("funkce_pro_presun", _FunkceProPresun.ToString());
			par.Parametry.Add("operator", Cache.UserId.ToString());
			if (_PrepravniZarizeni > 0)
				par.Parametry.Add("prepravni_zarizeni", _PrepravniZarizeni.ToString());

			// The target position is sent only for picking start, not for cooperation.
			if (Finfo.StdFunkce == WMSFunkce.ZahajeniVychystani)
				par.Parametry.Add("umisteni_2", _Pozice.ToString());

			#region Parametry posílané implicitně pro přednačtení skupin zboží a umístění
			if (!string.IsNullOrEmpty(VyrazSkupinaZbozi))
				par.Parametry.Add("skupina_zbozi", VyrazSkupinaZbozi);

			if (!string.IsNullOrEmpty(VyrazSkupinaMisto))
				par.Parametry.Add("skupina_umisteni", VyrazSkupinaMisto);
			#endregion

			par.FunctionName = Finfo.StdFunkce == WMSFunkce.ZahajeniVychystani ?
				"ZahajeniVychystani" : "ZahajeniKooperace";

			par.ClassID = InfoClassNumber();
			par.SubjectID.Add(Subject);

			XmlResult result;
			XML.RunFunction(par, out result);

			// The first returned record is taken as the new WMS document number; no record gives
			// 0.
			if (result.ResultedRecords.Count < 1)
				return 0;
			else
				return Convert.ToInt32(result.ResultedRecords[0]);
		}

		private void _StartFunctionFromHeader(int cisloDokladuWms)
		{
			Retrieve ret = new Retrieve("22012_headerstart");
			ret.AddParameter("wms_doklad", cisloDokladuWms);

			DataTable tb = ret.RetrieveDT();
			// The header must match exactly one row; otherwise nothing further is offered.
			if (tb.Rows.Count == 1)
			{
				int returnWmsFunction = Others.ConvertToInt(tb.Rows[0]["wms_funkce"], 0);
				// The first module function whose number matches is offered; the loop ends there
				// whatever the answer, and on answer 0 it opens with the document and with
				// searching in in-process documents turned off.
				for (int i = 0; i < Cache.ModulFIs.Length; i++)
				{
					if (Cache.ModulFIs[i].Funkce == returnWmsFunction)
					{
						if (QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Přejete si spustit funkci {0}?", Cache.ModulFIs[i].Nazev)) == 0)
						{
							Hashtable htParam = new Hashtable();
							htParam.Add(HT_KEY_DOKLAD_WMS, cisloDokladuWms);
							htParam.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);

							FModul.MenuAction(Cache.ModulFIs[i], htParam);
						}
						break;
					}
				}
			}
		}
		#endregion
	}
}
