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
		string text = "hmotnost";
		if (GlobalStores.CustomConfig.KeyExists("KontrolaHmotnostiGAT", "SloupecHmotnost"))
		{
			text = GlobalStores.CustomConfig.GetStringValue("KontrolaHmotnostiGAT", "SloupecHmotnost", "hmotnost");
		}
		for (int i = 0; i < base.Instance.Entries.RowCount(); i++)
		{
			// Only sources of class 343 have a stock card; all other entries are left uncoloured.
			int relation = base.Instance.Entries.GetRelation(i, "zdroj");
			if (relation > 0 && SqlSelect.GetClassNumber(relation) == 343)
			{
				DbParameter dbParameter = new DbParameter("Zdroj", relation);
				// The column name comes from custom config and is placed in the SQL as text; only
				// the record number is passed as a parameter.
				string dbQuery = $"\r\n                        SELECT\r\n                            {text}\r\n                        FROM lcs.kmenova_karta_skladu\r\n                        WHERE cislo_subjektu = {dbParameter}";
				decimal valueDecimalWithDefault = SqlSelect.GetValue<decimal>(dbQuery, decimal.Zero, dbParameter);
				decimal itemDecimal = base.Instance.Entries.GetItemDecimal(i, "pocet", decimal.Zero);
				// A missing weight or a zero quantity both mark the source red.
				if (itemDecimal * valueDecimalWithDefault == decimal.Zero)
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
		// The stored select uses the @cs placeholder for the current record number.
		dat.SetSqlSelect(sqlSelect.Replace("@cs", Format.ToSql(base.Instance.RecordNumber)));
		dat.Retrieve();
		decimal num = 0.0m;
		decimal num2 = 0.0m;
		decimal num3 = 0.0m;
		decimal num4 = 0.0m;
		string text = "";
		string text2 = "";
		for (int i = 0; i < dat.RowCount(); i++)
		{
			// num and num4 hold grand totals. num2 and num3 hold running warehouse subtotals and
			// already include the current row when a warehouse change is found.
			num += dat.GetItemDecimal(i, "hmotnost", decimal.Zero);
			num4 += dat.GetItemDecimal(i, "rezervovano", decimal.Zero);
			num2 += dat.GetItemDecimal(i, "hmotnost", decimal.Zero);
			num3 += dat.GetItemDecimal(i, "rezervovano", decimal.Zero);
			text = dat.GetItemString(i, "sklad", "");
			// Rows must arrive sorted by warehouse. On a change a subtotal row for the previous
			// warehouse is inserted at i, which moves the current row to i + 1. Its values are
			// taken back out of the subtotal and start the next one, and i is advanced past it.
			if (!string.IsNullOrEmpty(text2) && text != text2)
			{
				DataRow dataRow = dat.NewRow();
				dat.Rows.InsertAt(dataRow, i);
				Datastore.SetItem(dataRow, "cislo_radky", -1);
				Datastore.SetItem(dataRow, "cislo_tridy", base.Instance.ClassNumber);
				Datastore.SetItem(dataRow, "zdroj_nazev_x", "SKLAD " + text2);
				Datastore.SetItem(dataRow, "hmotnost", num2 - dat.GetItemDecimal(i + 1, "hmotnost", decimal.Zero));
				Datastore.SetItem(dataRow, "rezervovano", num3 - dat.GetItemDecimal(i + 1, "rezervovano", decimal.Zero));
				num2 = dat.GetItemDecimal(i + 1, "hmotnost", decimal.Zero);
				num3 = dat.GetItemDecimal(i + 1, "rezervovano", decimal.Zero);
				i++;
			}
			text2 = text;
		}
		// The last warehouse never triggers a change, so its subtotal is added after the loop.
		// Line numbers -1 mark subtotal rows and -2 marks the grand total.
		DataRow dataRow2 = dat.NewRow();
		dat.Rows.Add(dataRow2);
		Datastore.SetItem(dataRow2, "cislo_radky", -1);
		Datastore.SetItem(dataRow2, "cislo_tridy", base.Instance.ClassNumber);
		Datastore.SetItem(dataRow2, "zdroj_nazev_x", "SKLAD " + text2);
		Datastore.SetItem(dataRow2, "hmotnost", num2);
		Datastore.SetItem(dataRow2, "rezervovano", num3);
		DataRow dataRow3 = dat.NewRow();
		dat.Rows.Add(dataRow3);
		Datastore.SetItem(dataRow3, "cislo_radky", -2);
		Datastore.SetItem(dataRow3, "cislo_tridy", base.Instance.ClassNumber);
		Datastore.SetItem(dataRow3, "zdroj_nazev_x", "CELKEM");
		Datastore.SetItem(dataRow3, "hmotnost", num);
		Datastore.SetItem(dataRow3, "rezervovano", num4);
		dat.Form.SelectRow(0, false);
	}

	protected override void ModifyWindow(ModifyWindowEventArgs e)
	{
		e.Page.AcceptButton = new ControlColumnIdentification("Continue");
		e.Page.CancelButton = new ControlColumnIdentification("Cancel");
	}
}
