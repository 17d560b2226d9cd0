/*
 * Fills the barcode import table from the selected stock documents. For each document it first
 * checks that no import records exist for it yet. It then writes one record per unchecked item, or
 * one record per piece when each piece needs its own serial number, numbering the records with a
 * running order. Each document runs in its own transaction, and a failure on one document is
 * skipped unless the transaction is nested.
 */
using System;
using System.Data;


using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.CK
{
	public class GenerImportTableCwl : NrsCowley
	{
		#region Class GenerImportTableCwl
		
		/// <summary>
		/// Initialise Cowley process
		/// </summary>
		/// <param name="e"></param>
		protected override void Init(InitEventArgs e)
		{
			if (RecordNumbers.Count == 0)
				Message.Error ("Musí být vybrán alespoň jeden záznam.");
			// The progress bar is stepped by one at the start of each document's pass in
			// gener_import_table, so its range is the number of selected records.
			Progress.Init (0, RecordNumbers.Length);
		}

		public void gener_import_table ()
		{
			INrsInstance doklad = NrsInstance.GetInstance (ClassNumber);
			// A single instance is reused for every item: it is reset before each item and, for
			// per-piece output, duplicated after each save.
			INrsInstance importCK = NrsInstance.GetInstance (22220, 22072);

			for (int i=0; i<RecordNumbers.Count; i++)
			{
				try
				{
					Progress.DoProgressRelative (1);
					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Zahájeno generování importní tabulky.");

					DbTransaction.Current.Begin ();
					
					// 1. načtení záhlaví skladového dokladu
					int pdocno = RecordNumbers[i];

					// Any existing import record whose cislo_subjektu is this document makes the
					// document an error, so a second run cannot double the rows.
					int cislo_vztahu = SqlSelect.GetInt32 ("select top 1 cislo_subjektu from lcs.import_car_kodu_22 where cislo_subjektu=" + Format.ToSql(pdocno), 0);
					if (cislo_vztahu > 0)
						Message.ErrorWithContext (ClassNumber, FolderNumber, pdocno, "Importní tabulka již obsahuje data pro tento doklad.");

					doklad.Retrieve (pdocno);
					string typ = doklad.Master.GetItemString (0, "typ");
					// Type 4 is treated as type 2, both for the tracking lookup and for the
					// typ_operace that is written out.
					if (typ.CompareTo ("4") == 0) typ = "2";

					int poradi = 0;
					for (int j=0; j<doklad.Entries.Rows.Count; j++)
					{
						// neimportovat již zkontrolované položky
						if (doklad.Entries.GetItemDecimal (j, "pocet_kontrola") == 0)
						{
							importCK.Reset ();
							int pzdroj = doklad.Entries.GetItemInt32 (j, "zdroj", 0);
							int cislo_skladu = doklad.Master.GetItemInt32 (0, "sklad", 0);
							bool sl; bool vc; bool sz;
							Globals.SetSledovanost (typ, pzdroj, cislo_skladu, out sl, out vc, out sz);

							string vc_od_dodavatele = SqlSelect.GetAttributeString (SqlSelect.GetClassNumber(pzdroj), pzdroj, "vyrobni_cislo_od_dodavatele", false);

							importCK.Master.SetItem (0, "cislo_subjektu", pdocno);
							importCK.Master.SetItem (0, "cislo_objektu", doklad.Entries.GetItemInt32 (j, "cislo_objektu", 0));
							importCK.Master.SetItem (0, "zbozi", pzdroj);
							importCK.Master.SetItem (0, "cislo_skladu", cislo_skladu);
							importCK.Master.SetItem (0, "typ_operace", typ);
							// Mask 8 is the default. It drops to 0 only when serial numbers are
							// tracked, are not supplied by the vendor, and the line already
							// carries a vyrobek.
							importCK.Master.SetItem (0, "maska", 8);

							// při sledovaném výrobním čísle nebudu generovat ani šarže
							if (vc && vc_od_dodavatele.CompareTo ("A") != 0 && doklad.Entries.GetItemInt32 (j, "vyrobek", 0) != 0)
								importCK.Master.SetItem (0, "maska", 0);

							if (vc && doklad.Entries.GetItemDecimal (j, "prepocet_jednotka", 0) != 1)
								Message.ErrorWithContext (ClassNumber, FolderNumber, pdocno, "Při sledovaném VČ musí být na položce skladového dokladu přepočet jednotky roven 1.");
							
							decimal gen_jednotka;
							// Example: 5 pieces with own serials (or on a type 2 document) give
							// gen_jednotka 5 and mnozstvi 1, so five records are written;
							// otherwise one record with mnozstvi 5 is written.
							if (vc && (vc_od_dodavatele.CompareTo ("A") == 0 || typ.CompareTo ("2") == 0))
							{
								// při vlastním vyrobním čísle se nemohou nasčítat duplicitní stejná vyrobní čísla. Generují se vždy po jednom kusu.
								// prodejky mají vždy vlastní čísla karet
								gen_jednotka = doklad.Entries.GetItemDecimal (j, "pocet_jednotka", 0);
								importCK.Master.SetItem (0, "mnozstvi", 1);
							}
							else
							{
								gen_jednotka = 1;
								importCK.Master.SetItem (0, "mnozstvi", doklad.Entries.GetItemDecimal (j, "pocet_jednotka", 0));
								
							}

							for (int n=0; n<gen_jednotka; n++)
							{
								// From the second pass on, the record just saved is duplicated, so
								// only poradi differs between the copies.
								if (n > 0) importCK.Duplicate ();
								// poradi runs across all items of the document, so it stays 0 only
								// when nothing was written, which triggers the warning below.
								poradi++;
								importCK.Master.SetItem (0, "poradi", poradi);
								
								importCK.Update ();
							}
						}
					}
					ResultSet.Add (doklad.RecordNumber);
					DbTransaction.Current.SetComplete ();

					if (poradi == 0)
						Message.WarningWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Není co generovat - nejsou položky, nebo jsou všechny zkontrolovány.");

					Message.InfoWithContext (ClassNumber, FolderNumber, RecordNumbers[i], "Zakončení importu čárových kódů.");
				}
				catch (NrsException)
				{
					// Outside a nested transaction the exception is swallowed and the loop moves
					// on to the next document. End in the finally block runs in either case.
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
