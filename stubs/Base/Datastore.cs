// Stands in for the client framework library Base: Datastore, a DataTable with typed item access.
using System;
using System.Data;

namespace Base
{
    public class Datastore : DataTable
    {
        public Datastore() { }

        public Datastore(string tableName) : base(tableName) { }

        /// <summary>Adds the column unless it exists and returns it.</summary>
        public DataColumn AddColumn(string name, Type type)
        {
            return Columns.Contains(name) ? Columns[name] : Columns.Add(name, type);
        }

        public int NewRowGetIndex()
        {
            Rows.Add(NewRow());
            return Rows.Count - 1;
        }

        /// <summary>Writes the value, adding its column (typed by the value) when missing.</summary>
        public void SetItem(int row, string column, object value)
        {
            if (!Columns.Contains(column))
                AddColumn(column, value == null || value == DBNull.Value ? typeof(object) : value.GetType());
            Rows[row][column] = value ?? DBNull.Value;
        }

        public string GetItemString(int row, string column, string def)
        {
            return GetItemString(Rows[row], column, def);
        }

        public int GetItemInt32(int row, string column, int def)
        {
            return GetItemInt32(Rows[row], column, def);
        }

        /// <summary>The default when the row is null, the column missing or the value empty.</summary>
        public static string GetItemString(DataRow row, string column, string def)
        {
            object v = _Value(row, column);
            return v == null ? def : v.ToString();
        }

        public static int GetItemInt32(DataRow row, string column, int def)
        {
            return Others.ConvertToInt(_Value(row, column), def);
        }

        public static DateTime GetItemDateTime(DataRow row, string column, DateTime def)
        {
            object v = _Value(row, column);
            if (v == null) return def;
            System.Data.SqlTypes.SqlDateTime d = Others.ConvertToDateTime(v);
            return d.IsNull ? def : d.Value;
        }

        private static object _Value(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row.IsNull(column)) return null;
            return row[column];
        }
    }
}
