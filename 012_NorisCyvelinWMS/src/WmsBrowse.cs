/*
 * Paged browse that loads each page through GetDataCwl. It passes page, sort and include flags in
 * BrowseUserData, and the row filter plus quick filter in a separate datastore. The warehouse
 * given at construction is kept for barcode parsing. LoadData also updates the bounds, row count,
 * paging flags and page number from the returned arguments.
 */
using System;
using System.Collections.Generic;
using Noris.UI;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Cyvelin.Srv;
using Swift;
using System.Data;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class WmsBrowse : Browse
	{
		private int _sklad;

		#region Konstruktory

		public WmsBrowse(string id, int sklad, Datastore ds)
			: base(id, ds)
		{
			this._sklad = sklad;
		}

		public WmsBrowse(string id, int sklad, string sqlCode, KeyValueList userData)
			: base(id, sqlCode, userData)
		{
			this._sklad = sklad;
		}

		public WmsBrowse(string id, int sklad, int template, int folder, Datastore rowFilter, KeyValueList userData)
			: base(id, template, folder, rowFilter, userData)
		{
			this._sklad = sklad;
		}

		#endregion

		public override int LoadData()
		{
			// Page, sort and include keys are rebuilt on every load, so settings from an earlier
			// load do not linger.
			BrowseUserData.Reset("page", Page);
			if (this.BrowseUserData.ContainsKey("sort"))
				this.BrowseUserData.Remove("sort");
			if (_SortedColumn >= 0)
				this.BrowseUserData.Add("sort", (this._SortedColumn + 1).ToString() + (this._AscSorting ? "A" : "D"));

			Datastore filterds = null;
			if (!string.IsNullOrEmpty(this.FilterValue))
			{
				// The quick filter is added to a copy of the row filter datastore, when one exists.
				if (this._RowFilterDatastore == null)
					filterds = Browse.CreateRowFilterDS();
				else
				{
					// The row filter is copied so that adding the quick-filter row leaves the
					// original datastore unchanged.
					filterds = new Datastore(this._RowFilterDatastore.Table.TableName, DbConnectionType.SqlClient);
					using (DataTableReader rdr = this._RowFilterDatastore.Table.CreateDataReader())
						filterds.Table.Load(rdr, LoadOption.OverwriteChanges);
				}
				int row = filterds.InsertRow();
				Type columnType = typeof(string);
				if (this.DataStore != null)
				{
					// A filter column outside 1 to Count-1 falls back to 1. For example, with 5
					// columns, both 0 and 5 become 1.
					if (this._FilterColumn >= this.DataStore.Columns.Count ||
						this._FilterColumn < 1)
						this._FilterColumn = 1;
					columnType = this.DataStore.Columns[_FilterColumn].DataType;
				}
				filterds.SetItem<int>(row, "f_index", this._FilterColumn);
				filterds.SetItem<string>(row, "f_operator", this._FilterOperator.ToString());
				filterds.SetItem<string>(row, "f_value", FilterValue);
				filterds.SetItem<string>(row, "type", columnType.ToString());
			}
			else if (this._RowFilterDatastore != null)
			{
				filterds = new Datastore(this._RowFilterDatastore.Table.TableName, DbConnectionType.SqlClient);
				using (DataTableReader rdr = this._RowFilterDatastore.Table.CreateDataReader())
				{
					filterds.Table.Load(rdr, LoadOption.OverwriteChanges);
				}
			}

			KeyValueList args;
			Datastore ret;
			#region Specific

			#endregion

			if (this.BrowseUserData.ContainsKey("include"))
				this.BrowseUserData.Remove("include");
			if (this.SelectedRecords != null)
				this.BrowseUserData.Add("include", this.IncludeSelectedRecords ? "A" : "N");
			// A positive template selects template and folder loading. Otherwise the SQL code is
			// used.
			if (this.Template > 0)
			{
				ret = GetDataCwl.GetTemplateData(this.Template, this.Folder, this.BigFilter, this.BrowseUserData.ToKeyValueList(),
					filterds, this.SelectedRecords, out args);
			}
			else
			{
				ret = GetDataCwl.GetDatastore(Caller.Cowley, this.SqlCode, this.BrowseUserData.ToKeyValueList(),
					filterds, this.SelectedRecords, out args);
			}
			// DefaultView.ToTable produces a table in the view's current sort and filter order.
			this.DataStore = new SwiftDataStore(ret.Table.DefaultView.ToTable()) { SqlSelect = ret.GetSqlSelect() };
			this.LowerBound = args.GetInt32("lower_bound");
			this.UpperBound = args.GetInt32("upper_bound");
			this.RowsCount = args.GetInt32("rows_count");
			if (filterds != null)
			{
				// A startsWith operator is replaced by the operator stored in the first filter
				// row.
				if (this._FilterOperator == FilterOperators.startsWith &&
					filterds.RowCount() > 0)
					this._FilterOperator = (FilterOperators)Enum.Parse(typeof(FilterOperators), filterds.GetItemString(0, "f_operator"));
			}
			if (!args.GetBoolean("last_page"))
				this._NavNext = true;
			else
				this._NavNext = false;
			if (args.GetInt32("lower_bound") > 1)
				this._NavPrev = true;
			else
				this._NavPrev = false;

			// Keeps the current page when the result does not return one.
			this.Page = args.GetInt32("page_number", this.Page);
			return this.DataStore.Rows.Count;
		}

		#region Naskenovani zásilky

		public override string ParsovaniCarovehoKodu(string codeType, string codeValue, SwiftDimension dimension)
		{
			// Barcode parsing uses the warehouse stored at construction.
			return ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, dimension, _sklad, Caller.Cowley);
		}

		#endregion
	}
}
