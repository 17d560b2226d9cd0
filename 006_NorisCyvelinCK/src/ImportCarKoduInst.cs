/*
 * Drives a form that steps through the rows of lcs.import_car_kodu_22 for one cislo_subjektu, one
 * row at a time, where the user enters a serial number, a lot and a quantity. The flags
 * vc_vyzadovano and vs_vyzadovano decide which fields are protected, where focus lands, and when
 * the form saves and moves on. A scanned value may start with "@"; the "@" is stripped and
 * recorded as a cleared bit in the integer maska. CheckBeforeUpdate adds one more bit that records
 * whether the row can be posted. _Next saves the current row and retrieves the next one in poradi,
 * cislo_nonsubjektu order.
 */
using System;
using System.Linq;

using Noris.Srv;

namespace Noris.Cyvelin.CK
{
	/// <summary>
	/// Pracovní formulář pro 7.1.2 Import CAR kódů příjemky
	/// </summary>
	public class ImportCarKoduInst : Noris.Srv.NrsInstance
	{
		protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
		{
			e.AddItemNames("vyrobni_cislo,vyrobni_sarze,mnozstvi".Split(',')); // po registraci budou datastorové aktivní/neaktivní
		}
		protected override void FormDataChanged(FormDataChangedEventArgs e)
		{
			// The three checks use different defaults. When vc_vyzadovano is empty, the default
			// "A" adds vyrobni_cislo and the default "N" also adds mnozstvi, so both are
			// protected.
			StringArray protectedItems = new StringArray();

			if (Master.GetItemString(0, "vs_vyzadovano", "A") == "A")
				protectedItems.Add("vyrobni_sarze"); // pokud jsou šarže vyžadovány, nechat ochranu datastoru na vyrobním čísle
			if (Master.GetItemString(0, "vc_vyzadovano", "A") == "A")
				protectedItems.Add("vyrobni_cislo"); // pokud je výrobní číslo vyžadováno, nechat ochranu datastoru na množství
			if (Master.GetItemString(0, "vc_vyzadovano", "N") != "A")
				protectedItems.Add("mnozstvi"); // pokud nnení sledováno výrobní číslo, odemknout q_pol

			Noris.LCS.Base.Globals.FormProtectDatastore(Master, protectedItems);
		}

		protected override void RetrieveAfter(RetrieveEventArgs e)
		{
			base.RetrieveAfter(e);

			// This follows the same rule as _SetFocus: when serials are not tracked, focus goes
			// straight to the quantity.
			if (Master.GetItemString(0, "vc_vyzadovano", "N") != "A")
				Master.Form.ItemFocus("MasterTable", 0, "mnozstvi");		// pokud není sledováno výrobní číslo, rovnou přeskočit na zadání množství
			else
				Master.Form.ItemFocus("MasterTable", 0, "vyrobni_cislo");

			// Vypočet zbývajících položek
			int cisloSubjektu = Master.GetItemInt32(0, "cislo_subjektu", 0);
			int poradi = Master.GetItemInt32(0, "poradi", 0);
			// The first query counts every row of the subject. The extended query counts the rows
			// after the current one, using the same filter _Next uses to find the next row.
			string sWhereCount = "select count(*) from lcs.import_car_kodu_22 where cislo_subjektu =" + Format.ToSql(cisloSubjektu);
			int cPolozek = SqlSelect.GetInt32(sWhereCount, 0);
			sWhereCount += " and poradi >=" + Format.ToSql(poradi) + " and cislo_nonsubjektu >" + Format.ToSql(RecordNumber);
			int cPolozekZbyvajicich = SqlSelect.GetInt32(sWhereCount, 0);

			// This is the number of rows already done, including the current one, because the
			// filter uses a strict greater-than on cislo_nonsubjektu. For example, 10 rows with 3
			// left gives infotext "7 / 10".
			int vTrvani = cPolozek - cPolozekZbyvajicich;

			Master.SetItem<string>(0, "infotext", vTrvani.ToString() + " / " + cPolozek.ToString());
		}

		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			// maska is read before the switch and written back at the end even when neither case
			// matches, so it is rewritten on every registered item change.
			int m = Master.GetItemInt32(0, "maska");
			switch (e.ActualItem)
			{
				case "vyrobni_cislo":
					if (Master.GetItemString(0, "vc_vyzadovano", "N") == "A")
					{
						// These bits change only when serials are required. A leading "@" is
						// removed from the stored value and clears bit 1 (value 2); a value
						// without it sets that bit.
						if (e.NewValue.StartsWith("@"))
						{
							e.NewValue = e.NewValue.Substring(1);
							m = _SetBit(m, 1, 0);
						}
						else
						{
							m = _SetBit(m, 1, 1); // ControlWord2
						}
					}
					// For operation types "2" and "4", the entered serial is checked against the
					// goods item and an error is reported if it is not found.
					if (Master.GetItemString(0, "typ_operace", "") == "2" || Master.GetItemString(0, "typ_operace", "") == "4")
						_DohledaniVCSarze("V", e.NewValue);
					break;
				case "vyrobni_sarze":
					if (Master.GetItemString(0, "vs_vyzadovano", "N") == "A")
					{
						// Lots follow the same rule as serials, using bit 2 (value 4).
						if (e.NewValue.StartsWith("@"))
						{
							e.NewValue = e.NewValue.Substring(1);
							m = _SetBit(m, 2, 0);
						}
						else
						{
							m = _SetBit(m, 2, 1); // ControlWord1
						}
					}
					if (Master.GetItemString(0, "typ_operace", "") == "2" || Master.GetItemString(0, "typ_operace", "") == "4")
						_DohledaniVCSarze("S", e.NewValue);
					break;
			}
			Master.SetItem<int>(0, "maska", m);
		}

		/// <summary>
		/// Auto-advance rules: a quantity entry moves on only when neither serial nor lot is
		/// required, a serial moves on when no lot is required, and a lot always moves on.
		/// </summary>
		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			// naplnit si příznak pro DATASTORE/MNOZSTVI
			if (e.ActualItem == "mnozstvi" && Master.GetItemString(0, "vc_vyzadovano", "A") != "A" && Master.GetItemString(0, "vs_vyzadovano", "A") != "A")
				_Next();
			// pokud je šarže, nechat uživatele zapsat VC
			if (e.ActualItem == "vyrobni_cislo" && Master.GetItemString(0, "vs_vyzadovano", "A") != "A")
				_Next();

			if (e.ActualItem == "vyrobni_sarze")
				_Next();
		}

		protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
		{
			string s = e.ActualItem;
			switch (s)
			{
				case "dalsi":
					_Next();
					break;
			}
		}

		/// <summary>
		/// Saves first, then picks the lowest poradi, cislo_nonsubjektu after the current record
		/// within the same cislo_subjektu. A result of 0 means no row is left; only a warning is
		/// shown and the current row stays loaded.
		/// </summary>
		private void _Next()
		{
			Update();

			int cisloSubjektu = Master.GetItemInt32(0, "cislo_subjektu", 0);
			int poradi = Master.GetItemInt32(0, "poradi", 0);
			string sWhereCount =
			"select top 1 cislo_nonsubjektu from lcs.import_car_kodu_22 where cislo_subjektu =" +
				Format.ToSql(cisloSubjektu) + " and poradi >=" + Format.ToSql(poradi) +
				" and cislo_nonsubjektu >" + Format.ToSql(RecordNumber) + " order by poradi, cislo_nonsubjektu";
			int i = SqlSelect.GetInt32(sWhereCount, 0);
			if (i > 0)
				Retrieve(i);
			else
				Message.Warning("K dokladu nebyla dohledána další importní položka.");
		}

		/// <summary>
		/// A row with zero quantity is always postable. Otherwise a missing required lot, or else a
		/// missing required serial, makes it unpostable, which is stored in bit 3 (value 8) of
		/// maska.
		/// </summary>
		protected override void CheckBeforeUpdate(UpdateEventArgs ea)
		{
			// Kontrola na výrobní číslo
			bool book = true;
			if (Master.GetItemDecimal(0, "mnozstvi", (decimal)0) == (decimal)0)
				book = true;
			else if (Master.GetItemString(0, "vs_vyzadovano", "N") == "A" && Master.GetItemString(0, "vyrobni_sarze", "") == "")
				book = false;
			else if (Master.GetItemString(0, "vc_vyzadovano", "N") == "A" && Master.GetItemString(0, "vyrobni_cislo", "") == "")
				book = false;

			int m = Master.GetItemInt32(0, "maska", 0);
			if (book)
				m = _SetBit(m, 3, 0); // lze účtovat
			else
				m = _SetBit(m, 3, 1); // nelze účtovat
			Master.SetItem<int>(0, "maska", m);
		}

		/// <summary>
		/// The last two checks are complementary, so focus always ends on vyrobni_cislo or mnozstvi
		/// and the lot assignment is overwritten.
		/// </summary>
		private void _SetFocus()
		{
			string vo = "";

			if (Master.GetItemString(0, "vs_vyzadovano", "N") == "A")
			{
				vo = "vyrobni_sarze";
			}
			if (Master.GetItemString(0, "vc_vyzadovano", "N") == "A")
			{
				vo = "vyrobni_cislo";
			}
			if (Master.GetItemString(0, "vc_vyzadovano", "N") != "A")
			{
				vo = "mnozstvi";
			}

			Master.Form.ItemFocus(0, vo); // posun fokusu
		}

		public ImportCarKoduInst()
			: base()
		{
		}

		/// <summary>
		/// Nastaví příslušný bit na 0 nebo 1
		/// </summary>
		/// <param name="mask">Maska, ve které se má manipulovat s bitem</param>
		/// <param name="index">Index bitu</param>
		/// <param name="value">Hodnota 0 nebo 1</param>
		/// <returns></returns>
		private int _SetBit(int mask, int index, int value)
		{
			// y is 2 to the power of index, so index 3 gives 8. XOR is applied only after checking
			// the bit's current state, so it works as a plain clear or set. For example, mask 6
			// with index 3 and value 1 becomes 14. Any other value shows an error and returns the
			// mask unchanged.
			int y = _Mocnina(2, index);
			if (value == 0)
			{
				if ((mask & y) == y)
					mask = mask ^ y;
			}
			else if (value == 1)
			{
				if (!((mask & y) == y))
					mask = mask ^ y;
			}
			else
				Message.Error("Chyba v programu. Hodnota může nabývat pouze 0 nebo 1.");
			return mask;
		}
		/// <summary>
		/// Umocňovací operátor
		/// </summary>
		/// <param name="mocnenec">Mocnenec</param>
		/// <param name="mocnitel">Mocnitel</param>
		/// <returns></returns>
		private int _Mocnina(int mocnenec, int mocnitel)
		{
			// Computes the power recursively, for example 2^3 = (2^1*2)*2 = 8. An exponent of 1
			// returns the base, 0 returns 1, and a negative exponent returns the base unchanged.
			if (mocnitel > 1)
			{
				mocnitel--;
				mocnenec = _Mocnina(mocnenec, mocnitel) * mocnenec;
			}
			else if (mocnitel == 0)
				mocnenec = 1;
			return mocnenec;
		}

		private void _DohledaniVCSarze(string typ, string value)
		{
			// Passes the goods item, the type ("V" for serial, "S" for lot) and the value to
			// lcs.nsp_22_vyr_cislo_exists. A result of 0 or less is reported as not found.
			string sql = "exec lcs.nsp_22_vyr_cislo_exists 0,"
			+ Master.GetItemInt32(0, "zbozi", 0) + ","
			+ Format.ToSql(typ) + ","
			+ Format.ToSql(value);
			int c = SqlSelect.GetInt32(sql, 0);
			if (c <= 0)
			{
				if (typ == "V") // výrobní číslo
					Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Výrobní číslo se v systému nedohledalo.");
				else // šarže
					Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Šarže se v systému nedohledala.");
			}

		}
	}
}
