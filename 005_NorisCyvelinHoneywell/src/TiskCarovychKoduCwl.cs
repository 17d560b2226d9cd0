/*
 * Writes label printer command files and copies each file to the name stored for the printer. The
 * four tisk_barcode entry points all run tisk. For each selected record, tisk finds the printer
 * linked to the record's folder through relation 23168, builds a temp .prn path and loads rows
 * with the query that matches the current Action. For every row and copy it writes a header block,
 * sixteen label lines and a print block. tisk_barcode_old and tisk_aktivit follow the same
 * write-then-copy path with their own queries and take the folder from the first query row. Every
 * line passes through RemoveDiacritics before it is written.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// EX_GAT_HONEYWELL_TISK_CAROVYCH_KODU - Globalni akce v entite: Příjemky skladu (HR=203) 	Tisk štítků Honeywell
	/// </summary>
	public class TiskCarovychKoduCwl : NrsCowley
	{
		/// <summary>
		/// Replaces empty code2, code3 and kks_refer values. A value equal to it leaves the
		/// matching label lines blank.
		/// </summary>
		private const string EmptyDimension = "00000000000000000000";
		#region override
		/// <summary>
		/// Inicializace akce
		/// </summary>
		/// <param name="e"></param>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			this.Progress.Init(0, this.RecordNumbers.Length);
		}
		#endregion

		/// <summary>
		/// This is a special action
		/// </summary>
		public void tisk_barcode()
		{
			// All four entry points share this body. The only difference is Action, which _GetData
			// switches on, so an entry point name must match a case there.
			tisk();
		}

		public void tisk_barcode_uid1_prj()
		{
			tisk();
		}

		public void tisk_barcode_uid1_prj_multi()
		{
			tisk();
		}

		public void tisk_barcode_uid1_akt()
		{
			tisk();
		}

		private void tisk()
		{
			for (int iSubj = 0; iSubj < this.RecordNumbers.Count; iSubj++)
			{
				int subjekt = this.RecordNumbers[iSubj];
				// The printer is resolved from the folder of each record, so records from
				// different folders can go to different printers.
				int folderNumber = SqlSelect.GetFolderNumber(subjekt);
				string printerName = _GetPrinterName(folderNumber);
				if (string.IsNullOrEmpty(printerName)) Message.ErrorWithContext(RecordNumbersClassNumber, folderNumber, subjekt, "Pro pořadač není definovaná tiskárna štítků (DV 23168).");

				// The file name depends only on the record number, so a rerun for the same record
				// reuses the same path.
				string fileName = _GetFileName(subjekt, "bar"); // subjekt = rec_num subjektu pro ktery se data tisknou.

				Datastore ds = _GetData(subjekt);

				// FileMode.Create truncates any existing file at that path before writing.
				System.IO.FileStream vystup = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
				if (vystup.CanWrite)
				{
					System.IO.StreamWriter fs = new StreamWriter(vystup, System.Text.Encoding.GetEncoding(1250));
					foreach (DataRow dr in ds.Rows)
					{
						// Defaults to 1 when the column is empty. With the multi query, a quantity
						// of 2.3 gives ceiling 3, so three labels are written; zero gives no
						// label.
						int pocet_kopii = Datastore.GetItemInt32(dr, "pocet_kopii", 1);
						for (int pocet = 0; pocet < pocet_kopii; pocet++)
						{
							string code1 = Datastore.GetItemString(dr, "code1", string.Empty).Trim();
							// A row without code1 produces no label at all, because the check
							// skips every copy of that row.
							if (string.IsNullOrEmpty(code1)) continue;
							
							string code2 = Datastore.GetItemString(dr, "code2", string.Empty);
							if (string.IsNullOrEmpty(code2)) code2 = EmptyDimension;

							string code3 = Datastore.GetItemString(dr, "code3", string.Empty);
							if (string.IsNullOrEmpty(code3)) code3 = EmptyDimension;

							string kks_code = Datastore.GetItemString(dr, "kks_refer", string.Empty);
							if (string.IsNullOrEmpty(kks_code)) kks_code = EmptyDimension;

							_WriteHeader(fs, "+10");
							// Slots 0–7 are fixed and slots 8–15 are filled per row. Slots left as
							// empty strings are still written as blank lines, because all sixteen
							// are passed on.
							string[] header = new string[] { 
									"{XB00;0153,0323,9,3,02,0,0040,+0000000000,000,0,00|}",
									"{PV00;0158,0386,0022,0022,A,00,B|}",
									"{XB01;0050,0134,9,3,02,0,0045,+0000000000,000,0,00|}",
									"{PV01;0025,0213,0020,0025,A,00,B|}",
									"{XB02;0050,0028,9,3,02,0,0045,+0000000000,000,0,00|}",
									"{PV02;0025,0100,0020,0025,A,00,B|}",
									"{XB03;0050,0231,9,3,02,0,0045,+0000000000,000,0,00|}",
									"{PV03;0025,0303,0020,0025,A,00,B|}"
									};
							Array.Resize(ref header, 16);
							// A short code2 such as "A12" goes into both the 00 and 01 pairs. A
							// longer one such as "ABC123" goes only into the 01 pair.
							if (code2.Length <= 5)
							{
								header[8] = "{RB00;" + code2 + "|}";
								header[9] = "{RV00;" + code2 + "|}";
							}
							else
							{
								header[8] = header[9] = string.Empty;
							}

							if (!code2.Equals(EmptyDimension))
							{
								header[10] = "{RB01;" + code2 + "|}";
								header[11] = "{RV01;" + code2 + "|}";
							}
							else
							{
								header[10] = header[11] = string.Empty;
							}

							// RB02 carries code1 while RV02 carries the card reference kks_code.
							// The other pairs repeat one value in both lines.
							header[12] = "{RB02;" + code1 + "|}";
							header[13] = "{RV02;" + kks_code + "|}";

							if (!code3.Equals(EmptyDimension))
							{
								header[14] = "{RB03;" + code3 + "|}";
								header[15] = "{RV03;" + code3 + "|}";
							}
							else
							{
								header[14] = header[15] = string.Empty;
							}

							_Write2File(fs, header, header.Length);

							// Each label ends with the print block, so one row with three copies
							// writes header, label and print block three times.
							_Write2filePrintCodes(fs);
						}
					}
					// Close flushes the writer before the file is copied to the printer.
					fs.Close();

				}
				// The copy overwrites an existing target. Progress advances only after a record's
				// file has been copied.
				System.IO.File.Copy(fileName, printerName, true);
				this.Progress.DoProgressRelative(1);
			}
		}


		private Datastore _GetData(int subjekt)
		{
			string sqlSelect = "";

			switch (Action)
			{
				case "tisk_barcode":
					// Takes only items whose pocet_kontrola is null or zero, one copy each. code3
					// comes from vyrobni_cislo and code1 from the type 'E' catalogue number.
					sqlSelect = @"SELECT 1 pocet_kopii, lcs.katalogove_cislo.reference_subjektu code1, s2.reference_subjektu code2, s1.reference_subjektu code3, kks.reference_subjektu kks_refer
FROM lcs.sk_polozka
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = lcs.sk_polozka.zdroj
LEFT OUTER JOIN lcs.subjekty s2 ON lcs.sk_polozka.vyrobek = s2.cislo_subjektu
LEFT OUTER JOIN lcs.subjekty s1 ON lcs.sk_polozka.vyrobni_cislo = s1.cislo_subjektu
LEFT OUTER JOIN lcs.katalogove_cislo ON kks.cislo_subjektu = lcs.katalogove_cislo.zdroj AND lcs.katalogove_cislo.typ_katalogoveho_cisla = 'E'
WHERE lcs.sk_polozka.cislo_subjektu = @subjekt
AND (lcs.sk_polozka.pocet_kontrola IS NULL OR lcs.sk_polozka.pocet_kontrola=0)
ORDER BY lcs.sk_polozka.cislo_radky";
					break;
				case "tisk_barcode_uid1_prj":
				case "tisk_barcode_uid1_prj_multi":
					string multi = "1";
					// The multi variant prints one label per started unit of quantity; the other
					// variant prints one per item. Both read code3 from uz_id1 and have no
					// pocet_kontrola filter.
					if (Action== "tisk_barcode_uid1_prj_multi") multi = "ceiling(p.pocet_jednotka)";
					sqlSelect = @"SELECT " + multi + @" pocet_kopii, lcs.katalogove_cislo.reference_subjektu code1, s2.reference_subjektu code2, s1.reference_subjektu code3, kks.reference_subjektu kks_refer
FROM lcs.sk_polozka p
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.subjekty s2 ON p.vyrobek = s2.cislo_subjektu
LEFT OUTER JOIN lcs.subjekty s1 ON p.uz_id1 = s1.cislo_subjektu
LEFT OUTER JOIN lcs.katalogove_cislo ON kks.cislo_subjektu = lcs.katalogove_cislo.zdroj AND lcs.katalogove_cislo.typ_katalogoveho_cisla = 'E'
WHERE p.cislo_subjektu = @subjekt
ORDER BY p.cislo_radky";
					break;
				case "tisk_barcode_uid1_akt":
					// Reads one activity row. code1 falls back to the card reference when there is
					// no type 'E' catalogue number. The inner joins on relations 10745 and 10891
					// mean that an activity missing either link returns no row.
					sqlSelect = @"SELECT top 1 1 pocet_kopii, isnull(e.reference_subjektu, kks.reference_subjektu) code1, s.reference_subjektu code2, i.reference_subjektu code3, kks.reference_subjektu kks_refer
FROM lcs.aktivita a
JOIN lcs.vztahysubjektu vk ON vk.cislo_vztahu = 10745 and a.cislo_subjektu = vk.cislo_subjektu
JOIN lcs.kmenova_karta_skladu kks ON vk.cislo_vztaz_subjektu = kks.cislo_subjektu
LEFT OUTER JOIN lcs.katalogove_cislo e ON e.typ_katalogoveho_cisla = 'E' and e.zdroj = kks.cislo_subjektu
JOIN lcs.vztahysubjektu vi ON vi.cislo_vztahu = 10891 and a.cislo_subjektu = vi.cislo_subjektu
JOIN lcs.subjekty i ON vi.cislo_vztaz_subjektu = i.cislo_subjektu
LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 10780 and a.cislo_subjektu = vs.cislo_subjektu
LEFT OUTER JOIN lcs.subjekty s ON vs.cislo_vztaz_subjektu = s.cislo_subjektu
WHERE a.cislo_subjektu = @subjekt
ORDER BY e.cislo_subjektu desc ";
					break;
			}

			// The parameter declaration "subjekt,int" binds the @subjekt placeholder used in each
			// query to the value passed to Retrieve.
			Datastore dw = VD.VD.SqlSelect_CreateDatastore( sqlSelect, "subjekt,int");

			int retrieve = dw.Retrieve(subjekt);
			// No rows raises an error with the record as context.
			if (retrieve == 0) Message.ErrorWithContext(this.RecordNumbersClassNumber, 0, subjekt, "GatHoney000081");

			return dw;
		}


		/// <summary>
		/// Handles only the first selected record. The printer comes from the folder of sk_hlavicka
		/// in the first row rather than from the record's own folder lookup.
		/// </summary>
		public void tisk_barcode_old()
		{
			int subjekt = this.RecordNumbers[0];
			string fileName = _GetFileName(subjekt, "bar"); // subjekt = rec_num subjektu pro ktery se data tisknou.

			string sql = @"SELECT lcs.katalogove_cislo.reference_subjektu ean,s2.reference_subjektu vcislo,s1.reference_subjektu sarze,lcs.sk_hlavicka.cislo_poradace cislo_poradace FROM lcs.sk_polozka 
                        JOIN lcs.sk_hlavicka ON lcs.sk_hlavicka.cislo_subjektu = lcs.sk_polozka.cislo_subjektu 
                        JOIN lcs.kmenova_karta_skladu ON lcs.kmenova_karta_skladu.cislo_subjektu = lcs.sk_polozka.zdroj 
                        LEFT OUTER JOIN lcs.subjekty s2 ON lcs.sk_polozka.vyrobek = s2.cislo_subjektu 
                        LEFT OUTER JOIN lcs.subjekty s1 ON lcs.sk_polozka.vyrobni_cislo = s1.cislo_subjektu 
                        LEFT OUTER JOIN lcs.katalogove_cislo ON lcs.kmenova_karta_skladu.cislo_subjektu = lcs.katalogove_cislo.zdroj AND lcs.katalogove_cislo.typ_katalogoveho_cisla = 'E' 
                        WHERE lcs.sk_polozka.cislo_subjektu =" + Format.ToSql(subjekt) + " AND (lcs.sk_polozka.pocet_kontrola IS NULL OR lcs.sk_polozka.pocet_kontrola=0) " +
							"ORDER BY lcs.sk_polozka.cislo_radky";

			Datastore ds = _GetDataStore(sql);
			// The check runs before row 0 is read for the folder number.
			if (ds.RowCount() < 1) Message.Error("GatHoney000081");

			System.IO.FileStream vystup = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);

			int cislo_poradace = ds.GetItemInt32(0, "cislo_poradace");

			if (vystup.CanWrite)
			{
				System.IO.StreamWriter fs = new StreamWriter(vystup, System.Text.Encoding.GetEncoding(1250));
				foreach (DataRow dr in ds.Rows)
				{
					string ean = Datastore.GetItemString(dr, "ean", string.Empty);
					if (string.IsNullOrEmpty(ean)) continue;

					ean = ean.Trim();

					string vcislo = Datastore.GetItemString(dr, "vcislo", string.Empty);
					if (string.IsNullOrEmpty(vcislo)) vcislo = EmptyDimension;

					string sarze = Datastore.GetItemString(dr, "sarze", string.Empty);
					if (string.IsNullOrEmpty(sarze)) sarze = EmptyDimension;

					// velikost_kodu decides, as code2 does in tisk, whether the serial number also
					// fills the 00 pair.
					long velikost_kodu = vcislo.Length;

					_WriteHeader(fs, "+10");

					string[] header = new string[] { 
                    "{XB00;0153,0323,9,3,02,0,0040,+0000000000,000,0,00|}",
                    "{PV00;0158,0386,0022,0022,A,00,B|}",
                    "{XB01;0050,0134,9,3,02,0,0045,+0000000000,000,0,00|}",
                    "{PV01;0025,0213,0020,0025,A,00,B|}",
                    "{XB02;0050,0028,9,3,02,0,0045,+0000000000,000,0,00|}",
                    "{PV02;0025,0100,0020,0025,A,00,B|}",
                    "{XB03;0050,0231,9,3,02,0,0045,+0000000000,000,0,00|}",
                    "{PV03;0025,0303,0020,0025,A,00,B|}"
                };
					Array.Resize(ref header, 16);
					if (velikost_kodu <= 5)
					{
						header[8] = "{RB00;" + vcislo + "|}";
						header[9] = "{RV00;" + vcislo + "|}";
					}
					else
					{
						header[8] = header[9] = string.Empty;
					}

					if (!vcislo.Equals(EmptyDimension))
					{
						header[10] = "{RB01;" + vcislo + "|}";
						header[11] = "{RV01;" + vcislo + "|}";
					}
					else
					{
						header[10] = header[11] = string.Empty;
					}

					// Unlike tisk, both lines of pair 02 carry the same ean value.
					header[12] = "{RB02;" + ean + "|}";
					header[13] = "{RV02;" + ean + "|}";

					if (!sarze.Equals(EmptyDimension))
					{
						header[14] = "{RB03;" + sarze + "|}";
						header[15] = "{RV03;" + sarze + "|}";
					}
					else
					{
						header[14] = header[15] = string.Empty;
					}

					_Write2File(fs, header, header.Length);

					_Write2filePrintCodes(fs);
				}
				fs.Close();
			}

			string printerName = _GetPrinterName(cislo_poradace);
			if (string.IsNullOrEmpty(printerName)) Message.Error("Není definovaná tiskárna.");
			System.IO.File.Copy(fileName, printerName, true);

		}


		/// <summary>
		/// Writes one label per item of each selected record that has an activity linked through
		/// ServisRelations.PrijemkaPolAktivita. Items without an activity are skipped. PORADAC is 0
		/// when the header has no folder.
		/// </summary>
		public void tisk_aktivit()
		{
			for (int iSubj = 0; iSubj < this.RecordNumbers.Count; iSubj++)
			{
				int subjekt = this.RecordNumbers[iSubj];
				string fileName = _GetFileName(subjekt, "akt"); // subjekt = rec_num subjektu pro ktery se data tisknou.

				string sql = @"SELECT A.reference_subjektu AKTIVITA, isnull(H.cislo_poradace,0) PORADAC " +
							"FROM lcs.sk_polozka R " +
							"LEFT OUTER JOIN lcs.objektsubjekt D1 ON D1.cislo_vztahu = " + Format.ToSql(ServisRelations.PrijemkaPolAktivita) + " AND D1.cislo_dokladu = R.cislo_subjektu AND D1.cislo_objektu = R.cislo_objektu " +
							"LEFT OUTER JOIN lcs.aktivita A ON A.cislo_subjektu = D1.cislo_subjektu " +
							"JOIN lcs.sk_hlavicka H ON H.cislo_subjektu = R.cislo_subjektu "+
							"WHERE R.cislo_subjektu =" + Format.ToSql(subjekt);
				Datastore ds = _GetDataStore(sql);

				System.IO.FileStream vystup = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);

				// The folder is read from row 0 and used for the printer lookup after writing.
				int cislo_poradace = ds.GetItemInt32(0, "PORADAC");

				if (vystup.CanWrite)
				{
					// No encoding is passed here, so StreamWriter uses its UTF-8 default, while
					// the barcode methods use code page 1250.
					System.IO.StreamWriter fs = new StreamWriter(vystup);
					// The array is reused across rows, and all four slots are overwritten before
					// each write.
					string[] header = new string[4];

					foreach (DataRow dr in ds.Rows)
					{
						string ean = Datastore.GetItemString(dr, "AKTIVITA", string.Empty);
						if (string.IsNullOrEmpty(ean)) continue;

						_WriteHeader(fs, "+10");

						header[0] = "{XB00;0050,0028,9,3,02,0,0045,+0000000000,000,0,00|}";
						header[1] = "{PV00;0025,0100,0020,0025,A,00,B|}";

						header[2] = "{RB00;" + ean + "|}";
						header[3] = "{RV00;" + ean + "|}";

						_Write2File(fs, header, header.Length);

						_Write2filePrintCodes(fs);
					}
					fs.Close();
				}

				string printerName = _GetPrinterName(cislo_poradace);
				if (string.IsNullOrEmpty(printerName)) Message.Error("Není definovaná tiskárna.");
				System.IO.File.Copy(fileName, printerName, true);
			}
		}


		/// <summary>
		/// Zapsání do souboru tisk kodu
		/// </summary>
		/// <param name="fs"></param>
		private void _Write2filePrintCodes(System.IO.StreamWriter fs)
		{
			// Passes 3 for a two-element array. _Write2File clamps the count to the array length,
			// so exactly the two lines are written.
			this._Write2File(fs, new string[] {
            "{XS;I,0001,0002C2110|}",
			"{U1;0120|}"
		}
			, 3);
		}


		private void _WriteHeader(System.IO.StreamWriter sw, string hustota)
		{
			// hustota is inserted into the first command line; every caller passes "+10".
			this._Write2File(sw, new string[] {
			"{AY;" + hustota + ",0|}",
			"{D0483,0451,0451|}",
			"{C|}",
			"{XR;0000,0000,0451,0451,A|}",
			"{AX;-000,-000,+00|}",
			"{U2;0120|}"
				}, 6);
		}

		private Datastore _GetDataStore(string sql)
		{
			Datastore ds = new Datastore();
			// An empty query returns a new Datastore that was never retrieved.
			if (!string.IsNullOrEmpty(sql))
			{
				ds.SetSqlSelect(sql);
				ds.Retrieve();
			}
			return ds;
		}

		/// <summary>
		/// Zapsání bloku řádků do souboru FileStream
		/// ve filestreamu je treba uzavřít {} zavorkama
		/// </summary>
		/// <param name="sw">proud kam zapisovat</param>
		/// <param name="pole">jednotlivé řádky</param>
		/// <param name="kolik">kolik jich je</param>
		private void _Write2File(System.IO.StreamWriter sw, string[] pole, int kolik)
		{
			try
			{
				// Clamping keeps an oversized count from indexing past the array.
				if (kolik > pole.Length) kolik = pole.Length;
				for (int i = 0; i < kolik; i++)
				{
					sw.WriteLine(RemoveDiacritics(pole[i]));
				}
			}
			catch (Exception ex)
			{
				// Any exception raised while writing is reported through Message.Error with its
				// message text.
				Message.Error(ex.Message);
			}
		}

		public static string RemoveDiacritics(string s)
		{
			// FormD splits accented letters into a base letter plus combining marks. Dropping the
			// NonSpacingMark characters turns "Příjem" into "Prijem", and letters without a
			// decomposition stay unchanged.
			s = s.Normalize(NormalizationForm.FormD);

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < s.Length; i++)
			{
				if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(s[i]) !=
											  System.Globalization.UnicodeCategory.NonSpacingMark)
					sb.Append(s[i]);
			}

			return (sb.ToString());
		}

		/// <summary>
		/// Metoda na základě vstupního čísla subjektu vytvoří název souboru a adresář a vrátí cestu k souboru
		/// </summary>
		/// <param name="cislo_subjektu">Identifikační číslo k jménu souboru</param>
		/// <param name="prefix">předpona jména souboru</param>
		/// <returns>cestu k souboru</returns>
		private string _GetFileName(int cislo_subjektu, string prefix)
		{
			string fileName;
			string subjectName = cislo_subjektu.ToString();
			fileName = "barcode";
			// Every file shares the temp directory named "barcode", which is created when missing.
			string tempDir = Directories.GetTempDirectory(fileName, false, true);
			if (!System.IO.Directory.Exists(tempDir))
			{
				System.IO.Directory.CreateDirectory(tempDir);
			}
			// For example, record 12345 with prefix "bar" gives "barcodebar12345.prn" in that
			// directory.
			string filePath = System.IO.Path.Combine(tempDir, fileName + prefix + subjectName + ".prn");

			// Reports the file path to the user before the file is written.
			Message.Info("GatHoney000082", filePath);
			return filePath;
		}

		private string _GetPrinterName(int folderNumber)
		{
			// Returns the name of the subject linked to the folder through relation 23168, or an
			// empty string when there is none. Callers treat the empty string as a missing
			// printer.
			string sqlSelect = "select s.nazev_subjektu from lcs.subjekty s join lcs.vztahysubjektu vs on vs.cislo_subjektu = s.cislo_subjektu and vs.cislo_vztahu=23168 where vs.cislo_vztaz_subjektu=" + Format.ToSql(folderNumber);
			return SqlSelect.GetString(sqlSelect, string.Empty, new  DbParameter[0]);
		}
	}
}
