// Stands in for the ERP application server: more of its SQL access (Noris.Srv.SqlSelect) and SQL parameters made from values.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>SQL parameters made from values (a list becomes a comma-separated value, as NrsArray.ToDbParameter).</summary>
    public static partial class DbParameterExtensions
    {
        public static DbParameter ToDbParameter(this int value, string name) => new DbParameter(name, value);
        public static DbParameter ToDbParameter(this int? value, string name) => new DbParameter(name, value);
        public static DbParameter ToDbParameter(this string value, string name) => new DbParameter(name, value);
        public static DbParameter ToDbParameter(this IEnumerable<int> values, string name) => new NrsArray<int>(values).ToDbParameter(name);
    }

    /// <summary>Readers of a data row by column name.</summary>
    public static partial class DataRowExtensions
    {
        public static T GetItem<T>(this DataRow row, string columnName) => Datastore.GetItem<T>(row, columnName);
        public static int GetRelation(this DataRow row, string columnName) => Datastore.GetRelation(row, columnName);

        /// <summary>Writes the value and accepts it, so the row does not count as changed.</summary>
        public static void SetItemAcceptChanges(this DataRow row, string columnName, object value)
        {
            if (!row.Table.Columns.Contains(columnName))
                row.Table.Columns.Add(columnName, value?.GetType() ?? typeof(string));
            row[columnName] = value ?? DBNull.Value;
            row.AcceptChanges();
        }
    }

    public static partial class SqlSelect
    {
        public static Datastore RetrieveDatastore(string sql, IEnumerable<DbParameter> parameters) => Database.Query(sql, parameters?.ToArray());

        /// <summary>The first column of every returned row.</summary>
        public static NrsArray<T> GetValues<T>(string sql, IEnumerable<DbParameter> parameters) =>
            new NrsArray<T>(Database.Query(sql, parameters?.ToArray()).AsEnumerable().Select(r => Datastore.ConvertTo(r[0], default(T))));

        /// <summary>The first column of the first row, or defaultValue when there is none.</summary>
        public static T GetValue<T>(string sql, T defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);

        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, T defaultValue) =>
            GetAttribute(classNumber, recordNumber, attribute, type == Noris.Repo.Classes.AttributeTypes.Entries, defaultValue);

        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetAttribute(classNumber, recordNumber, attribute, type, default(T));

        /// <summary>The header attributes (comma-separated) of a stored record as one row; null when the record is not stored.</summary>
        public static DataRow GetAttributes(int classNumber, long recordNumber, string attributes, Noris.Repo.Classes.AttributeTypes type)
        {
            Database.StoredRecord stored = Database.Load(classNumber, (int)recordNumber);
            if (stored == null) return null;
            Datastore result = new Datastore();
            foreach (string attribute in attributes.Split(',').Select(a => a.Trim()))
                result.Columns.Add(attribute, stored.Master.Columns.Contains(attribute) ? stored.Master.Columns[attribute].DataType : typeof(string));
            DataRow row = result.NewRow();
            foreach (DataColumn column in result.Columns)
                row[column] = stored.Master.Columns.Contains(column.ColumnName) ? stored.Master.Rows[0][column.ColumnName] : DBNull.Value;
            result.Rows.Add(row);
            return row;
        }
    }

    public static partial class Format
    {
        /// <summary>A value written for a DataTable filter expression.</summary>
        public static string ToDataExpression(object value) => value is string s ? "'" + s.Replace("'", "''") + "'" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public partial class DataContainer
    {
        public void SetRelation(Datastore ds, int row, string columnName, int? recordNumber) => ds.SetItem(row, columnName, recordNumber);
    }

    public partial class Datastore
    {
        public void SetRelation(int row, string columnName, int? recordNumber) => SetItem(row, columnName, recordNumber);
    }

    public partial class DbTransaction
    {
        /// <summary>Whether a transaction is open.</summary>
        public static bool IsTransaction => Current.IsActive;
    }

    /// <summary>The progress bar of a running function: the stand-in keeps its position.</summary>
    public partial class CowleyProgress
    {
        public string Text { get; private set; }
        public int Position { get; private set; }
        public int Maximum { get; private set; }

        public void Init(string text, int minimum, int maximum)
        {
            Text = text;
            Position = minimum;
            Maximum = maximum;
        }

        public void DoProgressRelative(int step) => Position += step;
    }

    public partial class NrsCowley
    {
        /// <summary>Whether the function shows a progress bar.</summary>
        public bool UseProgress { get; set; }

        public CowleyProgress Progress { get; } = new CowleyProgress();
    }
}

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
        /// <summary>The server's date and time.</summary>
        public static DateTime GetDate() => DateTime.Now;
    }
}
