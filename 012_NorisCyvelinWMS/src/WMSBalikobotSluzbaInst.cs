/*
 * Instance logic for Balikobot carrier services. It fills the carrier list from
 * lcs.wms_bb_dopravce_22 and the service list from the services of the carrier currently chosen in
 * row 0. When the carrier changes, RefreshCodeTableSluzba rebuilds the service list and clears a
 * service that is no longer valid. The static helpers take any datastore and column names, so
 * other forms can reuse them.
 */
using System;
using System.Linq;
using static Noris.Repo.Classes;
using Noris.Repo;
using Noris.UI;
using Noris.UI.DataForm;
using static Noris.UI.Menu;
using Noris.Srv;
using Noris.UI.Window;


namespace Noris.Cyvelin.WMS
{
	internal class WMSBalikobotSluzbaInst : NrsInstance
	{
		public const int CisloTridy = 22532;
		public const int CisloPoradace = 22526;
		/// <summary>
		/// Vyplnění dynamických číselníků
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		protected override void FormCodeTable(Object o, CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "bb_dopravce":
					e.CodeTable = GetCodeTableDopravce();
					break;
				case "bb_service_type":
					e.CodeTable = GetCodeTableSluzba(e.ActualDS, "bb_dopravce");
					break;
				default:
					break;
			}
		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			switch (e.ActualItem)
			{

				case "bb_dopravce":
					RefreshCodeTableSluzba(Master, "bb_dopravce", "bb_service_type");
					break;
				default:
					break;
			}
		}

		internal static CodeTable GetCodeTableDopravce()
		{
			var codeTable = new CodeTable();
			Datastore ds = SqlSelect.RetrieveDatastore("select reference_subjektu, nazev_subjektu, aktivni, zruseno from lcs.wms_bb_dopravce_22");
			// Every row is added. The third argument is true only when aktivni is "A" and zruseno
			// is "N".
			for (int r = 0; r < ds.RowCount(); r++)
				codeTable.AddCodeTableItem(ds.GetItemString(r, "reference_subjektu"), ds.GetItemString(r, "nazev_subjektu"), ds.GetItemString(r, "aktivni") == "A" && ds.GetItemString(r, "zruseno") == "N");
			return codeTable;
		}
		internal static CodeTable GetCodeTableSluzba(Datastore ds, string dopravceColumn)
		{
			var codeTable = new CodeTable();
			// Without a carrier column the returned code table is empty.
			if (ds.ColumnsContains(dopravceColumn))
			{
				string dop = ds.GetItemString(0, dopravceColumn);
				string sql = @"select s.reference_subjektu, s.nazev_subjektu, s.aktivni, s.zruseno 
from lcs.wms_bb_sluzba_dopravce_22 s 
join lcs.wms_bb_dopravce_22 d on d.cislo_subjektu = s.wms_bb_dopravce and d.reference_subjektu = " + Format.ToSql(dop);

				Datastore ds2 = SqlSelect.RetrieveDatastore(sql);
				for (int r = 0; r < ds2.RowCount(); r++)
					codeTable.AddCodeTableItem(ds2.GetItemString(r, "reference_subjektu"), ds2.GetItemString(r, "nazev_subjektu"), ds2.GetItemString(r, "aktivni") == "A" && ds2.GetItemString(r, "zruseno") == "N");
			}
			return codeTable;
		}

		internal static void RefreshCodeTableSluzba(Datastore ds, string dopravceColumn, string sluzbaColumn)
		{
			if (ds.ColumnsContains(sluzbaColumn))
			{
				string origVal = ds.GetItemString(0, sluzbaColumn);
				CodeTable ct = GetCodeTableSluzba(ds, dopravceColumn);
				CodeTableEventArgs e = new CodeTableEventArgs() { ActualItem = sluzbaColumn, CodeTable = ct };
				// A service that is not offered by the new carrier is cleared, and a null value is
				// left as it is.
				if (origVal != null && !e.CodeTable.Items.ContainsKey(origVal))
					ds.SetNull(0, sluzbaColumn);

				ds.Form.ApplyDDLB(e);
			}
		}


	}
}
