/*
 * Moves barcode data from the import table onto stock documents: quantity, check flag, user
 * identifier, batch and serial number. ImportCarKodu walks each document's lines from the last to
 * the first. Every import row matched by object number fills the line, or a copy of the line for
 * each further row. Rows without an object number become new lines, and _ImportRow deletes each
 * row it consumes. Derived classes decide three policies through the abstract hooks: check reset,
 * own serial generation, and creation of new serials. ImportCarKoduOld is an alternative pass that
 * keeps the import rows until the end and then renumbers the lines.
 */
using System;
using System.Data;


using Noris.LCS.PrimaryVATDocument;

using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.CK
{
	/// <summary>
	/// The subclass's entry points pick the increment mode. The hook answers are read for every
	/// imported row.
	/// </summary>
	public abstract class ImportCarKoduCwl : NrsCowley
	{
		#region Class ImportCarKoduCwl


		/// <summary>
		/// Initialise Cowley process
		/// </summary>
		/// <param name="e"></param>
		protected override void Init(InitEventArgs e)
		{
			if (RecordNumbers.Count == 0)
				Message.Error ("Musí být vybrán alespoň jeden záznam.");
			// The range equals the selection count because each document steps the progress bar
			// once.
			Progress.Init (0, RecordNumbers.Length);
		}

		/// <summary>
		/// true means the line's pocet_kontrola is set to 0; false means it is set to the imported
		/// quantity.
		/// </summary>
		protected abstract bool ResetKontrolu (int maska, bool sledovatSarze, bool sledovatVyrobek);
		/// <summary>
		/// Gets whether the vendor supplies the serial number ("A" attribute) and returns whether
		/// own serials are generated instead.
		/// </summary>
		protected abstract bool GenerovatVlastniVC (bool dodavatelskaVC);
		/// <summary>
		/// Passed as the fourth argument of every Globals.GetSerialNumber call in this class.
		/// </summary>
		protected abstract bool ZakladatNovaVC ();

		/// <summary>
		/// With increment false, lines that have no import rows are deleted, and every tracked
		/// identifier is assigned. With increment true, those lines are kept, and rows with maska 8
		/// or more keep their existing identifiers.
		/// </summary>
		public void ImportCarKodu (bool increment)
		{
			var doklad = (LCS.Warehouse.IWhdInst)NrsInstance.GetInstance (ClassNumber);

			for (int i=0; i<RecordNumbers.Count; i++)
			{
				try
				{
					Progress.DoProgressRelative (1);
					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Zahájen import čárových kódů.");

					DbTransaction.Current.Begin ();
					
					// 1. načtení záhlaví skladového dokladu
					int pdocno = RecordNumbers[i];

					// ověřím, že importní tabulka je naplněná
					int pocet = SqlSelect.GetInt32 ("select count(*) from lcs.import_car_kodu_22 where cislo_subjektu=" + Format.ToSql (pdocno));
					// An empty import table only produces a message here; processing still
					// continues with the lines and the rows without an object number.
					if (pocet == 0)
						Message.ErrorWithContext (ClassNumber, FolderNumber, pdocno, "Importní tabulka neobsahuje žádné řádky pro tento doklad.");
					else
						Message.InfoWithContext (ClassNumber, FolderNumber, pdocno, "Počet položek v importní tabulce: %0", pocet);

					doklad.Retrieve (pdocno);

					// Walking backwards means that deleting line j leaves the indices of the lines
					// not yet visited (all lower than j) unchanged.
					for (int j=doklad.Entries.Rows.Count - 1; j>=0; j--)
					{
						int radek = j;

						int cislo_objektu = doklad.Entries.GetItemInt32 (j, "cislo_objektu");
						int cislo_radky = doklad.Entries.GetItemInt32 (j, "cislo_radky");

						// Rows are matched by cislo_objektu alone and applied in poradi order, so
						// the first row fills the original line and the later rows fill copies.
						Datastore importCK = VD.VD.SqlSelect_CreateDatastore
							("select * from lcs.import_car_kodu_22 where cislo_objektu=" + Format.ToSql(cislo_objektu) + " order by poradi");
						importCK.Retrieve ();
						if (importCK.RowCount() == 0)
						{
							// nemám čárové kódy, které bych importoval. Pokud je doklad kontrolovaný, tak to nevadí, jinak rušit položku
							Message.WarningWithContext (ClassNumber, FolderNumber, pdocno, "Importní tabulka neobsahuje žádné doklady pro tento řádek: %0.", cislo_radky.ToString ());
							// In incremental mode an unmatched line is kept as it is.
							if (!increment)
							{
								doklad.DeleteEntry (j);
							}
						}
						else
						{
							Message.InfoWithContext (ClassNumber, FolderNumber, pdocno, "Počet položek v importní tabulce pro řádek %0: %1.", cislo_radky.ToString (), importCK.RowCount ());
							for (int x=0; x<importCK.RowCount (); x++)
							{
								if (x > 0)
								{
									// Example: three import rows for one object fill the line and
									// then two successive copies; radek follows the latest copy
									// returned by DuplicateEntry.
									radek = Globals.DuplicateEntry (doklad, radek);
								}

								DataRow r = importCK.Rows[x];
								_ImportRow (doklad, radek, r, increment);
							}
						}
					}
					
					// některá čísla objektu byla zadána chybně (nebo dokonce vůbec)
					Datastore radky = VD.VD.SqlSelect_CreateDatastore
						("select * from lcs.import_car_kodu_22 where isnull(cislo_objektu,0)=0 and cislo_subjektu=" + Format.ToSql(pdocno) + " order by poradi");
					// These rows could not be matched to a line by object number, so each of them
					// gets a new line below.
					pocet = radky.Retrieve ();
					if (pocet > 0)
						Message.InfoWithContext (ClassNumber, FolderNumber, pdocno, "Počet řádků importní tabulky bez čísla podkladu: %0.", pocet);

					for (int j=0; j<pocet; j++)
					{
						int r = doklad.NewEntry ();

						// The new line's zdroj is set from the row's zbozi before _ImportRow,
						// which compares the two and would otherwise reject the row.
						doklad.DataContainer.SetRelation (doklad.Entries, r, "zdroj", radky.GetItemInt32 (j, "zbozi"));
						DataRow dr = radky.Rows[j];
						_ImportRow (doklad, r, dr, increment);
					}

					// Consumed rows are deleted by _ImportRow, so any count here is rows that were
					// not consumed.
					pocet = SqlSelect.GetInt32 ("select count(*) from lcs.import_car_kodu_22 where cislo_subjektu=" + Format.ToSql (pdocno));
					if (pocet > 0)
						Message.WarningWithContext (ClassNumber, FolderNumber, pdocno, "V importní tabulce zůstaly nezpracované záznamy v počtu: %0.", pocet);
					
					// uložím změny
					doklad.RecalcDocument ();
					// RecalcDocument runs first so that the saved document reflects the quantities
					// changed above.
					doklad.Update ();

					// odeberu záznam o poslání do RF
					if (SqlSelect.GetInt32 ("select count(*) from sysobjects where id = object_id('lcs.rf600_sync_22') and type ='U'") > 0)
						SqlSelect.ExecuteNonQuery ("delete lcs.rf600_sync_22 where status =2 and cislo_subjektu=" + Format.ToSql(pdocno));

					// The sync record is removed only when the lcs.rf600_sync_22 user table
					// exists, checked through sysobjects.
					ResultSet.Add (doklad.RecordNumber);
					DbTransaction.Current.SetComplete ();
					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Úspěšné zakončení importu čárových kódů.");
				}
				catch (NrsException)
				{
					// Swallowing the exception outside a nested transaction lets the next document
					// be processed; SetComplete is reached only on success.
					if (DbTransaction.Current.IsNested)
						throw;
				}
				finally
				{
					DbTransaction.Current.End ();
				}
			}
		}

		/// <summary>
		/// Fills document line row from one import row and then deletes that import row. Errors are
		/// reported against record cislo_nonsubjektu with class 22220.
		/// </summary>
		void _ImportRow (LCS.Warehouse.IWhdInst doklad, int row, DataRow dr, bool increment)
		{
			bool unique;
			int radek_vc; int vc; int sz;

			int cislo_nonsubjektu = Datastore.GetItemInt32 (dr, "cislo_nonsubjektu");

			// zjistím o jaký doklad se jedná a jaký je v něm sklad
			int pcislo_skladu = doklad.Master.GetItemInt32 (0, "sklad", 0);
			// The line's zdroj must equal the import row's zbozi; a row added for a missing object
			// number gets its zdroj set to zbozi just before this call.
			int pzdroj = doklad.Entries.GetItemInt32 (row, "zdroj", 0);
			// ověřím jestli zdroj na úrovni skladového dokladu i na úrovni importní tabulky je stejný
			if (pzdroj != Datastore.GetItemInt32 (dr, "zbozi", 0))
				Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Zboží neodpovídá zdroji na položce skladového dokladu.");

			bool sl; bool vc_flag; bool sz_flag;
			string typ_dokladu = doklad.Master.GetItemString (0, "typ", "");
			// As in generation, type 4 is treated as type 2 for the tracking lookup.
			if (typ_dokladu.CompareTo ("4") == 0) typ_dokladu = "2";
			Globals.SetSledovanost (typ_dokladu, pzdroj, pcislo_skladu, out sl, out vc_flag, out sz_flag);

			decimal mnozstvi = Datastore.GetItemDecimal (dr, "mnozstvi", 0);
			if (vc_flag && doklad.Entries.GetItemDecimal (row, "prepocet_jednotka", 0) != 1)
				Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při sledovaném VČ musí být na položce skladového dokladu přepočet jednotky roven 1.");
			// Example: 3.0 passes, 2.5 is reported, because decimal.Round(2.5, 0) is 2.
			if (vc_flag && mnozstvi != decimal.Round (mnozstvi, 0))
				Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při sledovaném VČ musí být zadáno celočíselné množství.");
			// The line's quantity is always overwritten with the imported quantity, before the
			// check flag and identifiers are set.
			doklad.DataContainer.SetItem (doklad.Entries, row, "pocet_jednotka", mnozstvi);
			
			// nastavení příznaku zkontrolované položky
			int maska = Datastore.GetItemInt32 (dr, "maska", 0);
			if (ResetKontrolu (maska, sl, vc_flag))
				doklad.Entries.SetItem<int> (row, "pocet_kontrola", 0);
			else
				doklad.Entries.SetItem<decimal> (row, "pocet_kontrola", mnozstvi);

			string sarze_import = Datastore.GetItemString (dr, "vyrobni_sarze", "");
			string vc_import = Datastore.GetItemString (dr, "vyrobni_cislo", "");
			// The user identifier reference is read from the same vyrobni_cislo column as the
			// imported serial number.
			string ref_uz_ident = Datastore.GetItemString (dr, "vyrobni_cislo", "");
			string vc_od_dodavatele = SqlSelect.GetAttributeString (SqlSelect.GetClassNumber(pzdroj), pzdroj, "vyrobni_cislo_od_dodavatele", false);

			// závodní identifikátor
			if (sz_flag && !(maska >= 8 && increment))
			{
				// Reached only when that tracking applies and the row is not (maska 8 or more in
				// incremental mode). The same guard also covers batches and serials below. The
				// query finds the subject whose folder is linked to a relation whose column_name
				// equals the reference, for the current class.
				string sql = "select s.cislo_subjektu from lcs.noris_relations nr" +
					" join lcs.vztahporadac vp on vp.cislo_vztahu=nr.cislo_vztahu" +
					" join lcs.subjekty s on s.cislo_poradace=vp.cislo_poradace" +
					" where nr.column_name = " + Format.ToSql (ref_uz_ident) + "and nr.cislo_tridy = " + Format.ToSql (ClassNumber);
				// The default 0 means that no matching subject was found.
				int cislo_uzivatelskeho_id = SqlSelect.GetInt32 (sql, 0);

				if (cislo_uzivatelskeho_id == 0)
					Message.Error ("Nepodařilo se dohledat uživatelský identifikátor s referencí %0.");
				doklad.DataContainer.SetRelation (doklad.Entries, row, "uz_id1", cislo_uzivatelskeho_id);
			}
			// šarže
			if (sl && !(maska >= 8 && increment))
			{
				// A batch is required only when own serials are not generated. Otherwise an empty
				// import value is passed on to GetSerialNumber.
				if (!GenerovatVlastniVC (vc_od_dodavatele == "A") && sarze_import.CompareTo ("") == 0)
					Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Položka skladového dokladu vyžaduje zadání výrobní šarže od dodavatele.");
				else
				{
					// The batch result goes into the line's vyrobni_cislo relation, while serial
					// numbers below go into vyrobek.
					sz = Globals.GetSerialNumber (sarze_import, pzdroj, "S", ZakladatNovaVC(), out unique);
					doklad.DataContainer.SetRelation (doklad.Entries, row, "vyrobni_cislo", sz);
				}
			}
			// výrobní číslo
			if (vc_flag && !(maska >= 8 && increment))
			{
				if (!GenerovatVlastniVC (vc_od_dodavatele == "A"))
				{
					if (vc_import.CompareTo ("") == 0)
						Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Položka skladového dokladu vyžaduje zadání výrobního čísla od dodavatele.");
					else
					{
						// A vendor-supplied serial identifies one piece, so the imported quantity
						// must be 1.
						if (mnozstvi != 1)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při zadaném v.č. musí být množství = 1!");

						vc = Globals.GetSerialNumber (vc_import, pzdroj, "V", ZakladatNovaVC(), out unique);
						// The serial number is looked for on every other line, from 0 to row-1 and
						// from row+1 to the end, so a repeat anywhere on the document or in this
						// import is reported.
						radek_vc = row > 0 ? doklad.Entries.Find ("vyrobek=" + vc.ToString (), 0, row-1) : -1;
						if (radek_vc < 0)
							radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), row+1, doklad.Entries.RowCount());
						if (radek_vc >= 0)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Výrobní číslo již na dokladě existuje nebo je v tomto importu duplicitní.");
						
						doklad.DataContainer.SetRelation (doklad.Entries, row, "vyrobek", vc);
					}
				}
				else
				{
					if (vc_import.CompareTo ("") == 0)
					{
						// při vlastním vyrobním čísle nepřebírám vc z karty dodavatele ale musí být pokaždé unikátní
						doklad.DataContainer.SetItem (doklad.Entries, row, "pocet_jednotka", 1);
						doklad.Entries.SetItem<int> (row, "pocet_kontrola",0);
						// Example: mnozstvi 3 with no imported serial gives this line plus two
						// copies, each with quantity 1, a cleared check flag and a freshly
						// generated serial number.
						for (int i=0; i<mnozstvi; i++)
						{
							if (i != 0)
							{
								// row moves to each new copy, so from here on the remaining code
								// and the import-row delete operate on the last copy.
								row = Globals.DuplicateEntry (doklad, row);
							}
							vc = Globals.GetSerialNumber ("", pzdroj, "V", ZakladatNovaVC(), out unique);
							doklad.DataContainer.SetRelation (doklad.Entries, row, "vyrobek", vc);
						}
					}
					else
					{
						if (mnozstvi != 1)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při zadaném v.č. musí být množství = 1!");

						vc = Globals.GetSerialNumber (vc_import, pzdroj, "V", ZakladatNovaVC(), out unique);
						// When the unique flag is true, the check flag is cleared and a warning is
						// logged, but the returned number is still assigned.
						if (unique)
						{
							doklad.Entries.SetItem<int> (row, "pocet_kontrola", 0);
							Message.WarningWithContext (22220, 0, cislo_nonsubjektu, "Nedohledalo se generované výrobní číslo, generuji ho znovu.");
						}

						radek_vc = row > 0 ? doklad.Entries.Find ("vyrobek=" + vc.ToString (), 0, row-1) : -1;
						if (radek_vc < 0)
							radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), row+1, doklad.Entries.RowCount());
						if (radek_vc >= 0)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Výrobní číslo již na dokladě existuje nebo je v tomto importu duplicitní.");

						doklad.DataContainer.SetRelation (doklad.Entries, row, "vyrobek", vc);
					}
				}
			}

			string katalogove_cislo = Datastore.GetItemString (dr, "katalogove_cislo", "");
			// CompareTo("") > 0 is true for any non-empty string.
			if (katalogove_cislo.CompareTo ("") > 0)
			{
				// Called only for its effect on the catalog number for zdroj; its return value and
				// the unique flag are not used.
				Globals.GetCatalogNumber (katalogove_cislo, pzdroj, "D", true, out unique);
			}

			// smažu řádek z importní tabulky
			NrsInstance.Delete (22220, cislo_nonsubjektu);
		}

		/// <summary>
		/// This alternative pass reads all import rows of the document at once, ordered by object
		/// number and poradi. It keeps the rows until the document is saved, then deletes them all
		/// with one SQL statement.
		/// </summary>
		public void ImportCarKoduOld ()
		{
			var doklad = (LCS.Warehouse.IWhdInst)NrsInstance.GetInstance (ClassNumber);

			for (int i=0; i<RecordNumbers.Count; i++)
			{
				try
				{
					Progress.DoProgressRelative (1);
					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Zahájen import čárových kódů.");

					DbTransaction.Current.Begin ();
					
					// 1. načtení záhlaví skladového dokladu
					int pdocno = RecordNumbers[i];

					// 2. načtení čárových kódů z shadow tabulky (svázat můžu doklady podle čísla objektu - je to průkazné)
					Datastore importCK = VD.VD.SqlSelect_CreateDatastore
						("select * from lcs.import_car_kodu_22 where cislo_subjektu=" + Format.ToSql(pdocno) + " order by cislo_objektu,poradi");
					importCK.Retrieve ();
					// With no rows, the sync record is removed and a warning is logged, but the
					// document is still retrieved, renumbered and saved below.
					if (importCK.RowCount () == 0)
					{
						if (SqlSelect.GetInt32 ("select count(*) from sysobjects where id = object_id('lcs.rf600_sync_22') and type ='U'") > 0)
							SqlSelect.ExecuteNonQuery ("delete lcs.rf600_sync_22 where status =2 and cislo_subjektu=" + Format.ToSql(pdocno));
						Message.WarningWithContext (ClassNumber, FolderNumber, pdocno, "Importní tabulka neobsahuje žádné řádky pro tento doklad.");
					}

					doklad.Retrieve (pdocno);

					// některá čísla objektu byla zadána chybně (nebo dokonce vůbec)
					for (int j=0; j<importCK.Rows.Count; j++)
					{
						int cislo_objektu = importCK.GetItemInt32 (j, "cislo_objektu");
						int cislo_nonsubjektu = importCK.GetItemInt32 (j, "cislo_nonsubjektu");
						// The line is looked up on the document by its object number.
						int r = doklad.Entries.Find ("cislo_objektu=" + cislo_objektu.ToString (), 0, doklad.Entries.RowCount ());
						if (r < 0)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Na skladovém dokladě se nepodařilo dohledat položku s daným číslem objektu.");

						// Before anything is assigned, vyrobek is cleared on every line that has
						// an import row, so the duplicate-serial search below only sees numbers
						// from this import.
						doklad.Entries.SetNull (r, "vyrobek");
					}

					int radek_objektu;
					radek_objektu = -1;
					// radek_objektu holds the previous row's object number, so that consecutive
					// rows for the same object are detected.
					for (int m=0; m<importCK.Rows.Count; m++)
					{
						int zdroj;
						bool sledovatVC;
						bool sledovatSarze;
						bool sledovatSeriove;

						string vyrobni_sarze;
						string vyrobni_cislo;
						decimal mnozstvi;
						int maska;
						bool doMaska1;

						int r;
						bool unique;
						int radek_vc; int vc; int sz;
						bool reload;

						int cislo_objektu = importCK.GetItemInt32 (m, "cislo_objektu");
						int cislo_nonsubjektu = importCK.GetItemInt32 (m, "cislo_nonsubjektu");

						r = doklad.Entries.Find ("cislo_objektu=" + cislo_objektu.ToString (), 0, doklad.Entries.RowCount ());
						if (r < 0)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Na skladovém dokladě se nepodařilo dohledat položku s daným číslem objektu.");

						if (radek_objektu == cislo_objektu)
						{
							Message.InfoWithContext (22220, 0, cislo_nonsubjektu, "Číslo objektu je stejné jako u předchozího řádku, položku zdubluji!");

							// For a repeated object number the found line is copied into the next
							// position, and the row is written to that copy.
							doklad.Entries.CopyRow (r, doklad.Entries, r+1);
							r++;
						}

						zdroj = doklad.Entries.GetItemInt32 (r, "zdroj", 0);
						// ověřím jestli zdroj na úrovni skladového dokladu i na úrovni importní tabulky je stejný
						if (zdroj != importCK.GetItemInt32 (m, "zbozi", 0))
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Zboží neodpovídá zdroji na položce skladového dokladu.");

						// zjistím o jaký doklad se jedná a jaký je v něm sklad
						string doklad_typ = doklad.Master.GetItemString (0, "typ", "");
						int doklad_cislo_skladu = doklad.Master.GetItemInt32 (0, "sklad", 0);
						Globals.SetSledovanost (doklad_typ, zdroj, doklad_cislo_skladu, out sledovatSarze, out sledovatVC, out sledovatSeriove);

						mnozstvi = importCK.GetItemDecimal (m, "mnozstvi", 0);
						if (sledovatVC && doklad.Entries.GetItemDecimal (r, "prepocet_jednotka", 0) != 1)
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při sledovaném VČ musí být na položce skladového dokladu přepočet jednotky roven 1.");
						if (sledovatVC && mnozstvi != decimal.Round (mnozstvi, 0))
							Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při sledovaném VČ musí být zadáno celočíselné množství.");
						doklad.DataContainer.SetItem (doklad.Entries, r, "pocet_jednotka", mnozstvi);
						
						// nastavení příznaku zkontrolované položky
						maska = importCK.GetItemInt32 (m, "maska", 0);
						if (ResetKontrolu (maska, sledovatSarze, sledovatVC))
							doklad.Entries.SetItem<int> (r, "pocet_kontrola", 0);
						else
							doklad.Entries.SetItem<decimal> (r, "pocet_kontrola", mnozstvi);

						vyrobni_sarze = importCK.GetItemString (m, "vyrobni_sarze", "");
						vyrobni_cislo = importCK.GetItemString (m, "vyrobni_cislo", "");
						// Batches and serials are set only for masks below 8, whatever the
						// increment mode.
						doMaska1 = maska < 8;

						// šarže
						if (sledovatSarze && doMaska1)
						{
							if (vyrobni_sarze.CompareTo ("") == 0)
								Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Položka skladového dokladu vyžaduje zadání výrobní šarže.");
							else
							{
								sz = Globals.GetSerialNumber (vyrobni_sarze, zdroj, "S", ZakladatNovaVC(), out unique);
								doklad.DataContainer.SetRelation (doklad.Entries, r, "vyrobni_cislo", sz);
							}
						}
						// výrobní číslo
						if (sledovatVC && doMaska1)
						{
							string vc_od_dodavatele = SqlSelect.GetAttributeString (SqlSelect.GetClassNumber(zdroj), zdroj, "vyrobni_cislo_od_dodavatele", false);
							if (!GenerovatVlastniVC (vc_od_dodavatele == "A"))
							{
								if (vyrobni_cislo.CompareTo ("") == 0)
									Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Položka skladového dokladu vyžaduje zadání výrobního čísla od dodavatele.");
								else
								{
									if (mnozstvi != 1)
										Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při zadaném v.č. musí být množství = 1!");

									vc = Globals.GetSerialNumber (vyrobni_cislo, zdroj, "V", ZakladatNovaVC(), out reload);
									radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), 0, r-1);
									if (radek_vc < 0)
										radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), r+1, doklad.Entries.RowCount());
									if (radek_vc >= 0)
										Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Výrobní číslo již na dokladě existuje nebo je v tomto importu duplicitní.");
								
									doklad.DataContainer.SetRelation (doklad.Entries, r, "vyrobek", vc);
								}
							}
							else
							{
								if (vyrobni_cislo.CompareTo ("") == 0)
								{
									// při vlastním vyrobním čísle nepřebírám vc z karty dodavatele ale musí být pokaždé unikátní
									doklad.DataContainer.SetItem (doklad.Entries, r, "pocet_jednotka", 1);
									doklad.Entries.SetItem<int> (r, "pocet_kontrola",0);
									// Example: mnozstvi 2 gives the line plus one copy inserted
									// right after it, each with its own generated serial.
									for (int k=0; k<mnozstvi; k++)
									{
										if (k != 0)
										{
											doklad.Entries.CopyRow (r, doklad.Entries, r+1);
											r++;
										}
										vc = Globals.GetSerialNumber ("", zdroj, "V", ZakladatNovaVC(), out reload);
										doklad.DataContainer.SetRelation (doklad.Entries, r, "vyrobek", vc);
									}
								}
								else
								{
									if (mnozstvi != 1)
										Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Při zadaném v.č. musí být množství = 1!");

									vc = Globals.GetSerialNumber (vyrobni_cislo, zdroj, "V", ZakladatNovaVC(), out reload);
									if (reload)
									{
										doklad.Entries.SetItem<int> (r, "pocet_kontrola", 0);
										Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Nedohledalo se generované výrobní číslo, generuji ho znovu.");
									}

									radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), 0, r-1);
									if (radek_vc < 0)
										radek_vc = doklad.Entries.Find ("vyrobek=" + vc.ToString (), r+1, doklad.Entries.RowCount());
									if (radek_vc >= 0)
										Message.ErrorWithContext (22220, 0, cislo_nonsubjektu, "Výrobní číslo již na dokladě existuje nebo je v tomto importu duplicitní.");

									doklad.DataContainer.SetRelation (doklad.Entries, r, "vyrobni_cislo", vc);
								}
							}
						}

						radek_objektu = cislo_objektu;
					}
					
					// uložím změny
					doklad.RecalcDocument ();
					for (int j=0; j<doklad.Entries.RowCount (); j++)
						doklad.Entries.SetItem<int> (j, "cislo_radky", 1000 + j);
					doklad.Update ();
					// Reloading after the first save means the second pass renumbers exactly the
					// saved lines.
					doklad.Retrieve (doklad.RecordNumber);
					for (int j=0; j<doklad.Entries.RowCount (); j++)
						doklad.Entries.SetItem<int> (j, "cislo_radky", j);
					doklad.Update ();

					// odeberu importní tabulku
					SqlSelect.ExecuteNonQuery ("delete lcs.import_car_kodu_22 where cislo_subjektu=" + Format.ToSql(doklad.RecordNumber));

					// odeberu záznam o poslání do RF
					if (SqlSelect.GetInt32 ("select count(*) from sysobjects where id = object_id('lcs.rf600_sync_22') and type ='U'") > 0)
						SqlSelect.ExecuteNonQuery ("delete lcs.rf600_sync_22 where status =2 and cislo_subjektu=" + Format.ToSql(pdocno));

					// The document goes into the result set only after both saves and the cleanup
					// have run without an exception.
					ResultSet.Add (doklad.RecordNumber);
					DbTransaction.Current.SetComplete ();
					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Úspěšné zakončení importu čárových kódů.");
				}
				catch (NrsException)
				{
					if (DbTransaction.Current.IsNested)
						throw;
				}
				finally
				{
					DbTransaction.Current.End ();
				}
			}
		}

		#endregion
	}
}
