/*
 * Checks item weights on the current document's entries and builds a weight summary page.
 * kontrola_hmotnosti marks in red each class 343 source entry whose quantity times stock card
 * weight is zero, and clears the colour otherwise. InitDynamicPage loads the "Records" datastore
 * for the current record and inserts a subtotal row (cislo_radky -1) wherever the warehouse
 * changes. After the last warehouse it adds a final subtotal and a grand total row (cislo_radky
 * -2). ModifyWindow maps the page's accept and cancel buttons.
 */
using System;
using System.Data;
using Noris.LCS.Helios;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DynamicPage_Data;

namespace Noris.Cyvelin.General;

[NrsCowley(72983, 22668)]
internal class KontrolaHmotnostiCwl : NrsCowley
{
	public void kontrola_hmotnosti()
	{
		// The column name can come from custom configuration; it is placed into the SQL text as
		// written, while the source number is passed as a parameter.
		string weightColumn = "hmotnost";
		if (GlobalStores.CustomConfig.KeyExists("KontrolaHmotnostiGAT", "SloupecHmotnost"))
		{
			weightColumn = GlobalStores.CustomConfig.GetStringValue("KontrolaHmotnostiGAT", "SloupecHmotnost", "hmotnost");
		}
		for (int i = 0; i < base.Instance.Entries.RowCount(); i++)
		{
			int zdroj = base.Instance.Entries.GetRelation(i, "zdroj");
			// Only sources of class 343 are checked; the colouring of other entries is left
			// unchanged.
			if (zdroj > 0 && SqlSelect.GetClassNumber(zdroj) == 343)
			{
				DbParameter dbParameter = new DbParameter("Zdroj", zdroj);
				string dbQuery = $"\r\n                        SELECT\r\n                            {weightColumn}\r\n                        FROM lcs.kmenova_karta_skladu\r\n                        WHERE cislo_subjektu = {dbParameter}";
				decimal weight = SqlSelect.GetValue<decimal>(dbQuery, decimal.Zero, dbParameter);
				decimal quantity = base.Instance.Entries.GetItemDecimal(i, "pocet", decimal.Zero);
				// The product is zero when the stock card weight is missing (the default is zero)
				// or when the quantity is zero.
				if (quantity * weight == decimal.Zero)
				{
					base.Instance.Entries.Form.CellFontAndColor(i, "zdroj_refer, zdroj_nazev", NrsFontColor.Red);
				}
				else
				{
					base.Instance.Entries.Form.CellFontAndColor(i, "zdroj_refer, zdroj_nazev", "''");
				}
			}
		}
	}

	public override void InitDynamicPage(InitDynamicPageEventArgs e)
	{
		e.OnCloseQuery = false;
		Datastore dat = base.DataContainer.Datastores["Records"];
		string sqlSelect = dat.GetSqlSelect();
		// The @cs placeholder in the stored select is replaced with the record number literal
		// before Retrieve.
		dat.SetSqlSelect(sqlSelect.Replace("@cs", Format.ToSql(base.Instance.RecordNumber)));
		dat.Retrieve();
		decimal totalWeight = 0.0m;
		decimal warehouseWeight = 0.0m;
		decimal warehouseReserved = 0.0m;
		decimal totalReserved = 0.0m;
		string warehouse = "";
		string previousWarehouse = "";
		for (int i = 0; i < dat.RowCount(); i++)
		{
			// The totals hold grand totals. The warehouse values hold running warehouse subtotals
			// and already include the current row when a warehouse change is found.
			totalWeight += dat.GetItemDecimal(i, "hmotnost", decimal.Zero);
			totalReserved += dat.GetItemDecimal(i, "rezervovano", decimal.Zero);
			warehouseWeight += dat.GetItemDecimal(i, "hmotnost", decimal.Zero);
			warehouseReserved += dat.GetItemDecimal(i, "rezervovano", decimal.Zero);
			warehouse = dat.GetItemString(i, "sklad", "");
			// The inserted row shifts the current row to i + 1. The subtotal is the running sum
			// minus that row, which belongs to the new warehouse, and the running sums restart
			// from it. For example, A 10, A 5, B 7 gives a subtotal of 22 - 7 = 15. Then i++ skips
			// the shifted row. A warehouse whose rows are not adjacent gets one subtotal row for
			// each run.
			if (!string.IsNullOrEmpty(previousWarehouse) && warehouse != previousWarehouse)
			{
				DataRow subtotalRow = dat.NewRow();
				dat.Rows.InsertAt(subtotalRow, i);
				Datastore.SetItem(subtotalRow, "cislo_radky", -1);
				Datastore.SetItem(subtotalRow, "cislo_tridy", base.Instance.ClassNumber);
				Datastore.SetItem(subtotalRow, "zdroj_nazev_x", "SKLAD " + previousWarehouse);
				Datastore.SetItem(subtotalRow, "hmotnost", warehouseWeight - dat.GetItemDecimal(i + 1, "hmotnost", decimal.Zero));
				Datastore.SetItem(subtotalRow, "rezervovano", warehouseReserved - dat.GetItemDecimal(i + 1, "rezervovano", decimal.Zero));
				warehouseWeight = dat.GetItemDecimal(i + 1, "hmotnost", decimal.Zero);
				warehouseReserved = dat.GetItemDecimal(i + 1, "rezervovano", decimal.Zero);
				i++;
			}
			previousWarehouse = warehouse;
		}
		// Added even when no rows were retrieved; in that case it reads "SKLAD " with zero values.
		DataRow lastSubtotalRow = dat.NewRow();
		dat.Rows.Add(lastSubtotalRow);
		Datastore.SetItem(lastSubtotalRow, "cislo_radky", -1);
		Datastore.SetItem(lastSubtotalRow, "cislo_tridy", base.Instance.ClassNumber);
		Datastore.SetItem(lastSubtotalRow, "zdroj_nazev_x", "SKLAD " + previousWarehouse);
		Datastore.SetItem(lastSubtotalRow, "hmotnost", warehouseWeight);
		Datastore.SetItem(lastSubtotalRow, "rezervovano", warehouseReserved);
		DataRow totalRow = dat.NewRow();
		dat.Rows.Add(totalRow);
		Datastore.SetItem(totalRow, "cislo_radky", -2);
		Datastore.SetItem(totalRow, "cislo_tridy", base.Instance.ClassNumber);
		Datastore.SetItem(totalRow, "zdroj_nazev_x", "CELKEM");
		Datastore.SetItem(totalRow, "hmotnost", totalWeight);
		Datastore.SetItem(totalRow, "rezervovano", totalReserved);
		dat.Form.SelectRow(0, false);
	}

	protected override void ModifyWindow(ModifyWindowEventArgs e)
	{
		e.Page.AcceptButton = new ControlColumnIdentification("Continue");
		e.Page.CancelButton = new ControlColumnIdentification("Cancel");
	}
}
