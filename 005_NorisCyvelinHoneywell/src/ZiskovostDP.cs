/*
 * Dynamic page that shows profitability rows for one record and price level, using the w_ziskovost
 * form. Its constructor stores both numbers. InitDynamicPage puts them into the SQL of the
 * "Records" datastore and loads the rows. It then appends one summary row with column sums and two
 * percentages, and colors that row's cells.
 */
using Noris.Srv;
using System.Data;
using Noris.Repo;
using Noris.UI;
using System;


namespace Noris.Cyvelin.Honeywell
{
	/// <summary> Dynamická stránka pro zobrazení ziskovosti </summary>
	public class ZiskovostDP:NrsDynamicPage
	{
		
		private int _CS;
		private int _CU;
		public ZiskovostDP(int cs, int cu)
		{
			_CS = cs;
			_CU = cu;
			Template = "/App/Cyvelin/Honeywell/Forms/w_ziskovost";
		}

		public override string GetTitle()
		{
			// Title text comes from message TaldeZo000075, filled with the references of the
			// record and the price level.
			string tit = Message.GetMessage("TaldeZo000075", SqlSelect.GetReference(_CS), SqlSelect.GetReference(_CU));
			return tit;
		}
		
		public override void InitDynamicPage(InitDynamicPageEventArgs e)
		{
			e.OnCloseQuery = false;

			Datastore ds = DataContainer.Datastores["Records"];
			string sql = ds.GetSqlSelect();
			// The placeholders are replaced as plain text with the integers' digits, so the form's
			// SQL must contain @cs and @cu literally.
			sql = sql.Replace("@cs", _CS.ToString());
			sql = sql.Replace("@cu",_CU.ToString());

			ds.SetSqlSelect(sql);
			ds.Retrieve();
				decimal x2, x3, x4, x5, x6, x7;
				x2 = x3 = x4 = x5 = x6 = x7 = 0;
				for (int i = 0; i < ds.RowCount(); i++)
				{
					x2 = x2 + ds.GetItemDecimal(i, "cena_zaklad_skut", 0);
					x3 = x3 + ds.GetItemDecimal(i, "cena_zaklad_zak", 0);
					x4 = x4 + ds.GetItemDecimal(i, "sleva", 0);
					x5 = x5 + ds.GetItemDecimal(i, "zisk", 0);
					
				}

				
				// Discount sum as a percentage of the cena_zaklad_zak sum. For example, sleva 50
				// over 1000 gives 5. A zero divisor leaves the value at 0.
				if (x3 != 0) x6 = x4 * 100 / x3;
				// Profit sum as a percentage of the cena_zaklad_skut sum. For example, 120 over
				// 800 gives 15.
				if (x2 != 0) x7 = x5 * 100 / x2;

				// The summary row is added after Retrieve, so it sits last. IndexOf locates it for
				// coloring.
				DataRow o = ds.NewRow();
				ds.Rows.Add(o);

				Datastore.SetItem<decimal>(o, "cena_zaklad_zak", x3);
				
				Datastore.SetItem<decimal>(o, "cena_zaklad_skut", x2);

				Datastore.SetItem<decimal>(o, "sleva", x4);

				Datastore.SetItem<decimal>(o, "zisk", x5);
				Datastore.SetItem<decimal>(o, "p_sleva", x6);
				Datastore.SetItem<decimal>(o, "p_zisk", x7);

				ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "cena_zaklad_zak", NrsFontColor.Red);
				ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "cena_zaklad_skut", NrsFontColor.Red);
				ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "sleva", NrsFontColor.Red);
				ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "p_sleva", NrsFontColor.Red);

				// A negative total or percentage profit is shown in yellow; otherwise it is red
				// like the other summary cells.
				if (x5 < 0) ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "zisk", NrsFontColor.Yellow); else ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "zisk", NrsFontColor.Red);
				if (x7 < 0) ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "p_zisk", NrsFontColor.Yellow); else ds.Form.CellFontAndColor(ds.Rows.IndexOf(o), "p_zisk", NrsFontColor.Red);
				
		}
		
	}
}
