/*
 * Runs a cash-sale sequence either over selected items of class 214 or over one existing document.
 * Init checks the selection, SetParams fills document folders from lcs.sk_config and preselects
 * type "P" for the payment condition "Hotově", and CheckParams requires the folder for the chosen
 * type. prodej_za_hotove then works in one transaction. From class 214 it first obtains the
 * follow-on document through VydejkaZPoptavky. It then runs the "realizuj" function on that
 * document and prints it. Next it issues a cash document or an invoice with "vystav_pokladnu" or
 * "vystav_fakturu_vyd" and prints the result. Each step is delegated to another NrsCowley function
 * obtained by GetCowley, initialized with this object and run with ParamsOK set.
 */
using System;
using Noris.Srv;
using static Noris.Srv.PrintPages;
using Noris.UI.DataForm;
using Noris.UI;

namespace Noris.Cyvelin.Honeywell
{
	///<summary>
	/// CyvelinProdejCwl
	///</summary>
	public class ProdejCwl : NrsCowley
	{

		#region Protected methods

		protected override void Init(NrsCowley.InitEventArgs e)
		{
			// Class 214 accepts any non-empty selection of items; any other class needs exactly
			// one record whose "stav" is "0".
			if (ClassNumber == 214)
			{
				if (RecordNumbers.Count == 0) Message.Error("GatHoney000001");
			}
			else
			{
				if (RecordNumbers.Count != 1)
					Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "GatHoney000103");
				if ("0" != SqlSelect.GetAttributeString(ClassNumber, RecordNumbers[0], "stav", false, ""))
					Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Funkce lze spustit pouze pro doklad ve stavu zavedeno.");
			}
			Progress.Init(1, 1);
		}

		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "typ_dokladu":
					e.CodeTable.AddCodeTableItem("P", "Pokladní doklad");
					e.CodeTable.AddCodeTableItem("F", "Faktura");
					break;

				case "tiskarna":
					// The printer choice lists every printer name reported by the print support,
					// using the name as both code and text.
					string[] printer = IOTunnel.PrintSupport.GetPrinterList();
					foreach (string str in printer)
					{
						e.CodeTable.AddCodeTableItem(str, str);
					}
					break;
			}
		}

		protected override void SetParams(NrsCowley.SetParamsEventArgs e)
		{

			// For class 214 the configuration is read for the follow-on folder, which also fails
			// early when that folder is not configured.
			int poradac = (ClassNumber == 214)
						? _PoradacVydejek()
						: FolderNumber;

			string sql1 = "select poradac_faktur, poradac_pokladna from lcs.sk_config where cislo_poradace=" + poradac;
			var ds = VD.VD.SqlSelect_CreateDatastore(sql1);
			ds.Retrieve();

			// Each configured folder is copied with its name only when set, so an empty column
			// leaves the parameter for the user to fill.
			if (!ds.IsNull(0, "poradac_faktur"))
			{
				Params.SetItem<int>(0, "poradac_faktur", ds.GetItemInt32(0, "poradac_faktur"));
				Params.SetItem<String>(0, "poradac_faktur_nazpor", Noris.Repo.Folders.GetName(ds.GetItemInt32(0, "poradac_faktur")));
			}

			if (!ds.IsNull(0, "poradac_pokladna"))
			{
				Params.SetItem<int>(0, "poradac_pokladna", ds.GetItemInt32(0, "poradac_pokladna"));
				Params.SetItem<String>(0, "poradac_pokladna_nazpor", Noris.Repo.Folders.GetName(ds.GetItemInt32(0, "poradac_pokladna")));
			}


			int rn;
			if (ClassNumber == 214)
			{
				// For items of class 214 the payment condition is read from the header of the
				// first selected item, found through its cislo_subjektu.
				sql1 = "select cislo_subjektu from lcs.sk_polozka where cislo_objektu=" + Format.ToSql(RecordNumbers[0]);
				rn = SqlSelect.GetInt32(sql1, 0);
			}
			else
			{
				rn = RecordNumbers[0];
			}

			int platebniPodminka = SqlSelect.GetAttributeInt32(ClassNumber, rn, "platebni_podminka", false, 0);
			if (platebniPodminka > 0)
			{
				string text = SqlSelect.GetReference(platebniPodminka);
				// Only an exact reference "Hotově" preselects the cash document; any other
				// condition leaves "typ_dokladu" as it was.
				if (text == "Hotově")
				{
					Params.SetItem<String>(0, "typ_dokladu", "P");
				}
			}
		}

		protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
		{
			if (Params.IsNull(0, "typ_dokladu"))
				Message.Error("Typ dokladu musí být zadán.");

			string typDokladuString = Params.GetItemString(0, "typ_dokladu");
			// Only the folder belonging to the chosen type is required; the other may stay empty.
			if (typDokladuString == "P" && Params.IsNull(0, "poradac_pokladna"))
				Message.Error("Pořadač pokladních dokladů musí být zadán.");
			else if (typDokladuString == "F" && Params.IsNull(0, "poradac_faktur"))
				Message.Error("Pořadač faktur musí být zadán.");
		}

		public void prodej_za_hotove()
		{
			try
			{
				DbTransaction.Current.Begin();

				int vydejka;

				bool isVydejka;
				if (ClassNumber == 214)
				{
					//1. nad poptavkou udela JENOM navaznou vydejku
					isVydejka = VydejkaZPoptavky(out vydejka);
				}
				else
				{
					//1.1 nad dokladem (vydejka/pokladna/faktura vydana) udela JENOM realizaci
					vydejka = RecordNumbers[0];
					// Outside class 214 the selected record itself is realized, so any record
					// number above zero takes the realization path.
					isVydejka = vydejka > 0;
				}

				if (vydejka > 0)
				{
					// The document goes into the result set even when VydejkaZPoptavky returns
					// false for batch or serial items, so the user can open it and continue there.
					ResultSetClass = SqlSelect.GetClassNumber(vydejka);
					ResultSet.Add(vydejka);
				}

				if (isVydejka)
				{
					//2. realizace
					Progress.DoProgress("Realizace výdejky");
					INrsCowley workType_relizuj = NrsCowley.GetCowley(211, "realizuj", SqlSelect.GetFolderNumber(vydejka));
					workType_relizuj.Initialize(vydejka, this);

					workType_relizuj.ParamsOK = true;
					workType_relizuj.Run();

					string tiskarna = Params.GetItemString(0, "tiskarna", null);
					// Printing uses the optional printer parameter; with none set, PrinterName is
					// left untouched, and two copies go straight to the printer.
					PrintPagesArgs printArgs = new PrintPagesArgs(10611);
					if (!string.IsNullOrEmpty(tiskarna))
						printArgs.PrinterName = tiskarna;
					printArgs.RecordNumbers = new Int32Array(vydejka);
					printArgs.Copies = 2;
					printArgs.DirectPrint = true;
					PrintPages.PrintTemplate(printArgs);

					//3. vystaveni pokladniho dokladu/faktury
					int poradac;
					INrsCowley workType_vystavdoklad;
					if (Params.GetItemString(0, "typ_dokladu") == "P")
					{
						Progress.DoProgress("Vystavení pokladního dokladu");
						workType_vystavdoklad = NrsCowley.GetCowley(211, "vystav_pokladnu", SqlSelect.GetFolderNumber(vydejka));
						poradac = Params.GetItemInt32(0, "poradac_pokladna");
					}
					else
					{
						Progress.DoProgress("Vystavení faktury");
						workType_vystavdoklad = NrsCowley.GetCowley(211, "vystav_fakturu_vyd", SqlSelect.GetFolderNumber(vydejka));
						poradac = Params.GetItemInt32(0, "poradac_faktur");
					}
					workType_vystavdoklad.Initialize(vydejka, this);
					// Both issuing functions receive the chosen folder under the "poradac_faktur"
					// parameter name.
					workType_vystavdoklad.Params.SetItem<int>(0, "poradac_faktur", poradac);

					workType_vystavdoklad.ParamsOK = true;
					workType_vystavdoklad.Run();

					// Only the first record returned by the issuing function is printed, and
					// nothing is printed when it returns none.
					if (workType_vystavdoklad.ResultSet.Count > 0)
					{
						int doklad = workType_vystavdoklad.ResultSet[0];
						//4. vytisknuti pokladniho dokladu/faktury
						if (Params.GetItemString(0, "typ_dokladu") == "P")
							printArgs = new PrintPagesArgs(10007);
						else
							printArgs = new PrintPagesArgs(10613);

						if (!string.IsNullOrEmpty(tiskarna))
							printArgs.PrinterName = tiskarna;
						printArgs.RecordNumbers = new Int32Array(doklad);
						printArgs.Copies = 2;
						printArgs.DirectPrint = true;
						PrintPages.PrintTemplate(printArgs);
					}
				}

				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				// An error is rethrown only inside a nested transaction; otherwise it is swallowed
				// here, and End in finally runs without SetComplete.
				if (DbTransaction.Current.IsNested)
					throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}

		private bool VydejkaZPoptavky(out int vydejka)
		{
			//1.1 pokud je stav poptavky 0, tak se realizuje
			//zjisteni subjektu poptavky
			string sql = "select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")";
			Int32Array rn;
			// All selected items must belong to exactly one header; items from two headers produce
			// two distinct numbers and the error below.
			int rowCount = SqlSelect.GetInt32Array(sql, out rn);

			if (rowCount != 1) Message.ErrorWithContext(ClassNumber, FolderNumber, 0, "Nepodařilo se jednoznačně dohledat číslo subjektu dokladu.");	//nemelo by nastat...

			string stav = SqlSelect.GetAttributeString(ClassNumber, rn[0], "stav", false);

			//realizace poptavky se stavem 0
			if (stav == "0")
			{
				// A header still in state "0" is realized first, before the follow-on document is
				// created from its items.
				Progress.DoProgress("Realizace poptávky");
				INrsCowley workType_realizujPopt = NrsCowley.GetCowley(214, "realizuj", FolderNumber);
				workType_realizujPopt.Initialize(rn[0], this);
				workType_realizujPopt.ParamsOK = true;
				workType_realizujPopt.Run();
			}

			//2. navazna vydejka a jeji realizace
			Progress.DoProgress("Vystavení návazné výdejky");
			int poradac = _PoradacVydejek();
			var workType_navazVydJiz = (LCS.Shared.SklPohybNavDokl)NrsCowley.GetCowley(214, "vystav_navaznou_vyd", FolderNumber);

			// The one-row datastore sets "jeden_doklad" and "sberne" to "A" and sets the target
			// folder for the "vystav_navaznou_vyd" function; the returned object must be a
			// SklPohybNavDokl, or the cast throws.
			workType_navazVydJiz.ds_sklad_poradac = VD.VD.DataStore_CreateDatastore("sberne,string,poradac,int,jeden_doklad,string");
			workType_navazVydJiz.ds_sklad_poradac.InsertRow();
			workType_navazVydJiz.ds_sklad_poradac.SetItem<string>(0, "jeden_doklad", "A");
			workType_navazVydJiz.ds_sklad_poradac.SetItem<string>(0, "sberne", "A");
			workType_navazVydJiz.ds_sklad_poradac.SetItem<int>(0, "poradac", poradac);

			workType_navazVydJiz.Initialize(RecordNumbers, this);
			workType_navazVydJiz.ParamsOK = true;
			workType_navazVydJiz.Run();

			if (workType_navazVydJiz.ResultSet.Count > 0)
			{
				vydejka = workType_navazVydJiz.ResultSet[0];

				// HACK KVULI SARZI A VYROBNIM CISLUM
				sql = " select count(p.cislo_objektu) from lcs.sk_polozka p " +
					  " where p.cislo_subjektu=" + Format.ToSql(workType_navazVydJiz.ResultSet[0]);


				// A new document with no items is reported as an error.
				rowCount = SqlSelect.GetInt32(sql);

				if (rowCount <= 0)
					Message.ErrorWithContext(ClassNumber, FolderNumber, rn[0], "Výdejka nemá žádnou položku.");

				sql = " select count(p.cislo_objektu) from lcs.sk_polozka p " +
					  " join lcs.sk_hlavicka h on p.cislo_subjektu=h.cislo_subjektu " +
					  " join lcs.stav_sk s on s.zdroj=p.zdroj and s.sklad=h.sklad and (s.sledovat_sarze<>'N' or s.sledovat_vyrobek<>'N') " +
					  " where p.cislo_subjektu=" + Format.ToSql(workType_navazVydJiz.ResultSet[0]);

				// Items whose stock record tracks batches or serial numbers (either flag other
				// than 'N') stop the sequence with a warning naming function 22298. vydejka keeps
				// the new number but the method returns false, so realization is skipped.
				rowCount = SqlSelect.GetInt32(sql);

				if (rowCount > 0)
				{
					Message.WarningWithContext(ClassNumber, FolderNumber, rn[0], "Položky vygenerovné výdejky vyžadují výrobní číslo nebo šarži. Funkce bude ukončena."
							+ "\r\nPo naimportování výr. čísel a šarží pokračujte funkcí %0 nad vygenerovanou výdejkou.", Noris.Repo.Functions.GetInfo(22298).Name);
					return false;
				}
				else
					//navazna vydejka uspesne vygenerovana
					return true;
			}
			else
			{
				// With no document produced, vydejka is set to zero so the caller adds nothing to
				// the result set.
				vydejka = 0;
				Message.ErrorWithContext(ClassNumber, FolderNumber, rn[0], "Nevygenerovala se žádná výdejka.");
				return false;
			}
		}

		private int _PoradacVydejek()
		{
			// The follow-on folder is read for the current folder; a missing row or value gives 0,
			// which is reported as unconfigured.
			string sql = "select poradac_navaznych_dokladu from lcs.sk_config where cislo_poradace = " + FolderNumber;
			int poradac = SqlSelect.GetInt32(sql, 0);
			if (poradac <= 0) Message.ErrorWithContext(ClassNumber, FolderNumber, 0, "V konfiguraci není vyplněn pořadač návazných dokladů.");
			return poradac;
		}

		#endregion
	}
}
