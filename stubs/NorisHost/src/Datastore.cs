// Stands in for the ERP application server: its data table type (Noris.Srv.Datastore) and the form state of a data store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Noris.Srv
{
    /// <summary>
    /// A data table with typed readers and writers. A null cell reads as the type's default, or as
    /// the default value given to the reader.
    /// </summary>
    [Serializable]
    public partial class Datastore : DataTable
    {
        public Datastore() { }

        public Datastore(string tableName) : base(tableName) { }

        /// <summary>The stand-in has one database, whatever the connection.</summary>
        public Datastore(string tableName, DbConnectionType connectionType) : base(tableName) { }

        /// <summary>Creates an empty data store from "name,type,name,type…" (types: string, int, decimal, datetime, bool, …).</summary>
        public static Datastore CreateDatastore(string definition)
        {
            Datastore ds = new Datastore();
            string[] parts = definition.Split(',');
            for (int i = 0; i + 1 < parts.Length; i += 2)
                ds.Columns.Add(parts[i].Trim(), TypeOf(parts[i + 1].Trim()));
            return ds;
        }

        /// <summary>Reads a table named tableName from a template file or from data XML given as text.</summary>
        public static Datastore CreateDatastoreFromTemplate(string tableName, string templateFileOrDataXml)
        {
            DataSet set = new DataSet();
            if (templateFileOrDataXml.TrimStart().StartsWith("<"))
                set.ReadXml(new System.IO.StringReader(templateFileOrDataXml));
            else
                set.ReadXml(templateFileOrDataXml);
            Datastore ds = new Datastore(tableName);
            if (set.Tables.Contains(tableName))
                ds.Merge(set.Tables[tableName]);
            return ds;
        }

        internal static Type TypeOf(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "int": case "int32": case "integer": case "long": return typeof(int);
                case "decimal": case "number": case "money": case "numeric": return typeof(decimal);
                case "datetime": case "date": return typeof(DateTime);
                case "bool": case "boolean": return typeof(bool);
                case "double": case "float": return typeof(double);
                default: return typeof(string);
            }
        }

        public int RowCount() => Rows.Count;

        public int ColumnCount() => Columns.Count;

        public bool ColumnsContains(string columnName) => Columns.Contains(columnName);

        /// <summary>Adds an empty row at the end and returns its index.</summary>
        public int InsertRow()
        {
            Rows.Add(NewRow());
            return Rows.Count - 1;
        }

        public virtual bool IsNull(int row, string columnName)
        {
            return row >= Rows.Count || !Columns.Contains(columnName) || Rows[row][columnName] == DBNull.Value;
        }

        public static bool IsNull(DataRow row, string columnName) => row[columnName] == DBNull.Value;

        protected virtual object GetValue(int row, string columnName)
        {
            return Rows[row][columnName];
        }

        public T GetItem<T>(int row, string columnName) => GetItem(row, columnName, default(T));

        public T GetItem<T>(int row, string columnName, T defaultValue)
        {
            if (IsNull(row, columnName))
                return defaultValue;
            return ConvertTo<T>(GetValue(row, columnName), defaultValue);
        }

        public int GetItemInt32(int row, string columnName) => GetItem<int>(row, columnName);
        public int GetItemInt32(int row, string columnName, int defaultValue) => GetItem(row, columnName, defaultValue);
        public string GetItemString(int row, string columnName) => GetItem<string>(row, columnName);
        public string GetItemString(int row, string columnName, string defaultValue) => GetItem(row, columnName, defaultValue);
        public decimal GetItemDecimal(int row, string columnName) => GetItem<decimal>(row, columnName);
        public decimal GetItemDecimal(int row, string columnName, decimal defaultValue) => GetItem(row, columnName, defaultValue);
        public DateTime GetItemDateTime(int row, string columnName) => GetItem<DateTime>(row, columnName);
        public DateTime GetItemDateTime(int row, string columnName, DateTime defaultValue) => GetItem(row, columnName, defaultValue);

        /// <summary>A relation column holds the related record number; empty reads as 0.</summary>
        public int GetRelation(int row, string columnName) => GetItem(row, columnName, 0);

        public static T GetItem<T>(DataRow row, string columnName) => ConvertTo<T>(row[columnName], default(T));
        public static T GetItem<T>(DataRow row, string columnName, T defaultValue) => ConvertTo<T>(row[columnName], defaultValue);
        public static int GetItemInt32(DataRow row, string columnName) => GetItem<int>(row, columnName);
        public static int GetItemInt32(DataRow row, string columnName, int defaultValue) => GetItem(row, columnName, defaultValue);
        public static string GetItemString(DataRow row, string columnName) => GetItem<string>(row, columnName);
        public static string GetItemString(DataRow row, string columnName, string defaultValue) => GetItem(row, columnName, defaultValue);
        public static decimal GetItemDecimal(DataRow row, string columnName) => GetItem<decimal>(row, columnName);
        public static DateTime GetItemDateTime(DataRow row, string columnName) => GetItem<DateTime>(row, columnName);
        public static int GetRelation(DataRow row, string columnName) => GetItem(row, columnName, 0);
        public static T GetItem<T>(DataRow row, int columnIndex) => ConvertTo<T>(row[columnIndex], default(T));
        public static decimal GetItemDecimal(DataRow row, int columnIndex, decimal defaultValue) => ConvertTo(row[columnIndex], defaultValue);
        public static int GetItemInt32(DataRow row, int columnIndex) => GetItem<int>(row, columnIndex);
        public static string GetItemString(DataRow row, int columnIndex) => GetItem<string>(row, columnIndex);

        /// <summary>Readers by column index.</summary>
        public T GetItem<T>(int row, int columnIndex) => ConvertTo(Rows[row][columnIndex], default(T));
        public int GetItemInt32(int row, int columnIndex, int defaultValue = 0) => ConvertTo(Rows[row][columnIndex], defaultValue);
        public string GetItemString(int row, int columnIndex, string defaultValue = null) => ConvertTo(Rows[row][columnIndex], defaultValue);
        public decimal GetItemDecimal(int row, int columnIndex, decimal defaultValue = 0m) => ConvertTo(Rows[row][columnIndex], defaultValue);

        /// <summary>The data store as a plain table.</summary>
        public DataTable Table => this;

        /// <summary>Adds the row at the end and returns its index.</summary>
        public int AddRow(DataRow row)
        {
            Rows.Add(row);
            return Rows.Count - 1;
        }

        /// <summary>Adds an empty row at the end; returns its index.</summary>
        public int InsertRow(out DataRow row)
        {
            int index = InsertRow();
            row = Rows[index];
            return index;
        }

        /// <summary>Writes a value by column index.</summary>
        public void SetItem(int row, int columnIndex, object value) => Rows[row][columnIndex] = value ?? DBNull.Value;

        public int InsertRow(int row)
        {
            Rows.InsertAt(NewRow(), row);
            return row;
        }

        public void DeleteRow(int row) => Rows.RemoveAt(row);

        /// <summary>Deletes the rows matching the filter expression; returns how many.</summary>
        public int DeleteFiltered(string filter)
        {
            DataRow[] rows = Select(filter);
            foreach (DataRow row in rows) Rows.Remove(row);
            return rows.Length;
        }

        /// <summary>The rows matching the filter expression as a view; returns their count.</summary>
        public int SetFilter(string filter, ref DataView view)
        {
            view = new DataView(this, filter, null, DataViewRowState.CurrentRows);
            return view.Count;
        }

        public static int GetRowNumber(DataRow row) => row.Table.Rows.IndexOf(row);

        /// <summary>Appends a copy of the row to target, but the columns listed; returns the new row's index.</summary>
        public int CopyRow(int row, Datastore target, StringArray exceptColumns)
        {
            DataRow copy = target.NewRow();
            foreach (DataColumn column in Columns)
                if (target.Columns.Contains(column.ColumnName) && !exceptColumns.Contains(column.ColumnName)) copy[column.ColumnName] = Rows[row][column];
            target.Rows.Add(copy);
            return target.Rows.Count - 1;
        }

        /// <summary>Appends a copy of the row to target.</summary>
        public static void CopyRow(DataRow row, Datastore target)
        {
            DataRow copy = target.NewRow();
            foreach (DataColumn column in row.Table.Columns)
                if (target.Columns.Contains(column.ColumnName)) copy[column.ColumnName] = row[column];
            target.Rows.Add(copy);
        }

        /// <summary>The statement's result as a data store of that name.</summary>
        public static Datastore CreateDatastore(string tableName, string sql)
        {
            Datastore ds = SqlSelect.RetrieveDatastore(sql);
            ds.TableName = tableName;
            return ds;
        }

        /// <summary>Writes into the first row.</summary>
        public void SetItem(string columnName, object value) => SetItem(0, columnName, value);

        [NonSerialized] private DataContainer _DataContainer;

        /// <summary>The writer of the data store's values (an instance's data store gets its instance's).</summary>
        public DataContainer DataContainer
        {
            get => _DataContainer ?? (_DataContainer = new DataContainer(null));
            internal set => _DataContainer = value;
        }

        /// <summary>Writes a value; a missing column is added with the value's type.</summary>
        public virtual void SetItem(int row, string columnName, object value)
        {
            if (!Columns.Contains(columnName))
                Columns.Add(columnName, value == null || value is DBNull ? typeof(string) : (value.GetType().IsEnum ? typeof(string) : Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType()));
            while (Rows.Count <= row && AddsRows)
                InsertRow();
            DataColumn column = Columns[columnName];
            Rows[row][columnName] = value == null ? DBNull.Value : ToColumn(value, column.DataType);
        }

        public void SetItem<T>(int row, string columnName, T value) => SetItem(row, columnName, (object)value);

        public void SetNull(int row, string columnName) => SetItem(row, columnName, null);

        /// <summary>Clears the column of the first row (a master's only row).</summary>
        public void SetNull(string columnName) => SetNull(0, columnName);

        /// <summary>Whether writing past the last row adds rows (parameter stores do).</summary>
        protected virtual bool AddsRows => false;

        public static object ToColumn(object value, Type type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (type.IsInstanceOfType(value)) return value;
            if (value is Enum) return type == typeof(string) ? value.ToString() : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Converts a cell to T: null gives defaultValue, enums parse by name or number.</summary>
        public static T ConvertTo<T>(object value, T defaultValue)
        {
            if (value == null || value is DBNull) return defaultValue;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsInstanceOfType(value)) return (T)value;
            if (type.IsEnum)
                return (T)(value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value));
            if (type == typeof(string)) return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is string text && text.Length == 0) return defaultValue;
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The first row matching the filter expression, or -1.</summary>
        public int Find(string expression) => Find(expression, 0, Rows.Count - 1);

        /// <summary>Row index of the first row matching the filter expression, or -1.</summary>
        public int FindRow(string expression) => Find(expression, 0, Rows.Count - 1);

        public static decimal GetItemDecimal(DataRow row, string columnName, decimal defaultValue) => GetItem(row, columnName, defaultValue);

        public void SetRelation(int row, string columnName, int? recordNumber) => SetItem(row, columnName, recordNumber);

        /// <summary>Whether the value changed since the row was loaded (accepted); a row never accepted counts each value set.</summary>
        public bool IsModified(int row, string columnName) => IsModified(Rows[row], columnName);

        public static bool IsModified(DataRow r, string columnName)
        {
            if (!r.Table.Columns.Contains(columnName)) return false;
            if (!r.HasVersion(DataRowVersion.Original)) return r[columnName] != DBNull.Value;
            return !Equals(r[columnName, DataRowVersion.Original], r[columnName]);
        }

        /// <summary>Copies the row into target at the index given (the row there moves down).</summary>
        public void CopyRow(int row, Datastore target, int targetRow)
        {
            DataRow copy = target.NewRow();
            copy.ItemArray = Rows[row].ItemArray;
            target.Rows.InsertAt(copy, targetRow);
        }

        [NonSerialized] private DatastoreForm _Form;

        public DatastoreForm Form => _Form ?? (_Form = new DatastoreForm());

        /// <summary>Returns the first row index in [from, to] that matches the filter expression, or -1.</summary>
        public int Find(string expression, int from, int to)
        {
            List<DataRow> found = new List<DataRow>(Select(expression));
            for (int i = Math.Max(0, from); i <= to && i < Rows.Count; i++)
                if (found.Contains(Rows[i]))
                    return i;
            return -1;
        }

        public override DataTable Clone()
        {
            return base.Clone();
        }

        protected override DataTable CreateInstance() => new Datastore();
    }

    /// <summary>What the form of a data store shows: protected and hidden columns and relations, and the item that has the focus.</summary>
    public partial class DatastoreForm
    {
        public HashSet<string> Protected { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Invisible { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string FocusedItem { get; private set; }

        private static void Set(HashSet<string> set, string columns, bool on)
        {
            foreach (string column in columns.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                if (on) set.Add(column); else set.Remove(column);
        }

        /// <summary>Protects (or frees) the comma-separated columns.</summary>
        /// <summary>The code tables the form's drop-downs show, by item.</summary>
        public Dictionary<string, Noris.UI.DataForm.CodeTable> DropDowns { get; } = new Dictionary<string, Noris.UI.DataForm.CodeTable>(StringComparer.OrdinalIgnoreCase);

        public void ApplyDDLB(Noris.UI.DataForm.CodeTableEventArgs e) => DropDowns[e.ActualItem ?? ""] = e.CodeTable;

        /// <summary>When set, the form's dynamic relations are protected but these.</summary>
        public Int32Array DynamicRelationsProtectedExcept { get; set; }

        public void ColumnProtect(string columns, bool protect) => Set(Protected, columns, protect);
        /// <summary>Hides (or shows) the comma-separated columns; returns the form for the next setting.</summary>
        public DatastoreForm ColumnInvisible(string columns, bool invisible)
        {
            Set(Invisible, columns, invisible);
            return this;
        }
        public void ColumnStaticRelationProtect(string column, bool protect) => Set(Protected, column, protect);
        public void ColumnStaticRelationInvisible(string column, bool invisible) => Set(Invisible, column, invisible);
        public void ColumnDynamicRelationProtect(int relationNumber, RelationSide side, bool protect) => Set(Protected, relationNumber + side.ToString(), protect);

        public void ItemFocus(string table, int row, string item) => FocusedItem = item;

        public void ItemFocus(int row, string item) => FocusedItem = item;
    }
}
