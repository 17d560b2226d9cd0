// Stands in for the ERP application server: the repository, browse, period and custom-configuration members that 008 calls (Noris.Repo, Noris.Kernel, Noris.Srv, Noris.LCS.Helios).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorisHost;

namespace Noris.Repo
{
    public static partial class Classes
    {
        public static string PrimaryKeyName(int classNumber) => GetInfo(classNumber).PrimaryKeyName;

        /// <summary>The class holding the configuration of the class's folders.</summary>
        public static int GetConfigClassNumber(int classNumber) => GetInfo(classNumber).ConfigClassNumber
            ?? throw new Noris.Srv.NrsException("Class " + classNumber + " has no configuration class in the repository.");
    }

    public partial class FolderInfo : Folders.Info { }

    public static partial class Folders
    {
        public interface Info
        {
            int FolderNumber { get; }
            int ClassNumber { get; }
            string Name { get; }
        }

        /// <summary>The configuration values of the folder (NorisHost.Database.GetConfiguration).</summary>
        public static Noris.Srv.InstanceConfiguration GetConfiguration(int folderNumber) =>
            new Noris.Srv.InstanceConfiguration(Database.GetConfiguration(GetClassNumber(folderNumber), folderNumber));
    }

    public static partial class Relations
    {
        public enum Type { Relation, Attribute }

        /// <summary>What the repository knows of a relation: a dynamic relation, or a static one held in ColumnName (schema.table.column).</summary>
        public partial class Info
        {
            public int RelationNumber { get; set; }
            public int ClassNumber { get; set; }
            public Type Type { get; set; }
            public string ColumnName { get; set; }
            public List<int> RelClassNumbers { get; set; } = new List<int>();
        }

        private static readonly Dictionary<int, Info> _Infos = new Dictionary<int, Info>();

        public static void Register(Info info) => _Infos[info.RelationNumber] = info;

        public static Info GetInfo(int relationNumber)
        {
            if (_Infos.TryGetValue(relationNumber, out Info info)) return info;
            throw new Noris.Srv.NrsException("Relation " + relationNumber + " is not in the repository.");
        }
    }
}

namespace Noris.Kernel
{
    public partial class OpenBrowseData
    {
        public int TemplateNumber { get; set; }
        public string TitleText { get; set; }
    }

}

namespace Noris.Srv
{
    public partial class BigFilter
    {
        /// <summary>Adds "column operator value" to the group; returns the condition's index.</summary>
        public int AddFilterAttribute(int group, string column, string op, object value)
        {
            Conditions.Add(column + " " + op + " " + Noris.Srv.Format.ToSql(value));
            return Conditions.Count - 1;
        }

        public void AddFilterExpression(int group, string column, string expression) => Conditions.Add(expression);

        /// <summary>A sub-query over the relation below the group; returns its group number.</summary>
        public int NewChildRelation(int group, int classNumber, int relationNumber, string column, Noris.Srv.RelationSide side)
        {
            Conditions.Add("child " + (++_Groups) + " of " + group + ": class " + classNumber + " over " + column + " (relation " + relationNumber + ", " + side + ")");
            return _Groups;
        }

        private int _Groups;

        public void SetParenthesis(int condition, string before, string after) => Conditions[condition] = before + Conditions[condition] + after;

        public void SetLogicalOperator(int condition, string op) => Conditions[condition] = op + " " + Conditions[condition];
    }
}

namespace Noris.Srv
{
    public static partial class Windows
    {
        public static void OpenBrowse(int classNumber, int folderNumber, int recordNumber) =>
            Host.AddMessage("Browse", "class " + classNumber + " folder " + folderNumber + " record " + recordNumber);

        public static void OpenBrowse(Noris.Kernel.OpenBrowseData data) =>
            Host.AddMessage("Browse", "class " + data.ClassNumber + " template " + data.TemplateNumber + " '" + data.TitleText + "' where " + string.Join(" AND ", data.BigFilter.Conditions));
    }

    public partial class RecordPeriod
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }

    /// <summary>The user's current periods (accounting, …); the stand-in's periods are calendar months.</summary>
    public static partial class Periods
    {
        private static readonly Dictionary<string, RecordPeriod> _Current = new Dictionary<string, RecordPeriod>(StringComparer.OrdinalIgnoreCase);

        public static RecordPeriod GetPeriod(string type) => _Current.TryGetValue(type, out RecordPeriod p) ? p : GetPeriod(type, Noris.LCS.Base.Globals.GetDate());

        public static RecordPeriod GetPeriod(string type, DateTime date)
        {
            DateTime begin = new DateTime(date.Year, date.Month, 1);
            return new RecordPeriod { Begin = begin, End = begin.AddMonths(1).AddDays(-1) };
        }

        public static int ComparePeriods(string type, RecordPeriod first, RecordPeriod second) => first.Begin.CompareTo(second.Begin);

        public static void SetPeriod(string type, RecordPeriod period) => _Current[type] = period;
    }

    public static partial class Format
    {
        public enum OperationType { Is, Not }

        /// <summary>"column in ('a','b')", or "not in" for OperationType.Not.</summary>
        public static string ToSqlCondition(IEnumerable<string> values, OperationType operation, string column) =>
            column + (operation == OperationType.Not ? " not in (" : " in (") + string.Join(",", values.Select(v => ToSql(v))) + ")";

        public static string ToSqlAsDate(DateTime value) => "'" + value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
    }

    public static partial class cString
    {
        public static string MakeString(IEnumerable<string> values, string separator) => string.Join(separator, values);

        public static string Right(string value, int length) => value == null || value.Length <= length ? value : value.Substring(value.Length - length);
    }

    public partial class NrsArray<T>
    {
        public void RemoveValue(T item) => RemoveAll(i => Equals(i, item));
    }

    public partial class Datastore
    {
        public int GetRelation(int row, int columnIndex) => ConvertTo(Rows[row][columnIndex], 0);

        public static int GetRelation(System.Data.DataRow row, int columnIndex) => ConvertTo(row[columnIndex], 0);
    }

    public static partial class DataRowExtensions
    {
        public static decimal GetItemDecimal(this System.Data.DataRow row, string columnName, decimal defaultValue) => Datastore.GetItemDecimal(row, columnName, defaultValue);

        public static int GetItemInt32(this System.Data.DataRow row, string columnName, int defaultValue = 0) => Datastore.GetItemInt32(row, columnName, defaultValue);
    }

    public static partial class SqlSelect
    {
        public static int GetFolderNumber(int classNumber, int recordNumber) => GetFolderNumber(recordNumber);

        public static DateTime GetAttributeDateTime(int classNumber, long recordNumber, string attribute, bool entry, DateTime defaultValue) => GetAttribute(classNumber, recordNumber, attribute, entry, defaultValue);

        public static int GetAttributeInt32(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetAttribute(classNumber, recordNumber, attribute, type, 0);
    }
}

namespace Noris.LCS.Helios
{
    /// <summary>
    /// The host's custom configuration: values by major and minor key. The stand-in holds what a
    /// test or the runner's data file sets (Set).
    /// </summary>
    public static partial class CustomConfig
    {
        private static readonly Dictionary<string, string> _Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Set(string major, string minor, string value) => _Values[major + "/" + minor] = value;

        public static void Clear() => _Values.Clear();

        public static bool KeyExists(string major, string minor) => _Values.ContainsKey(major + "/" + minor);

        public static string GetStringValue(string major, string minor) => GetStringValue(major, minor, null);

        public static string GetStringValue(string major, string minor, string defaultValue) => _Values.TryGetValue(major + "/" + minor, out string value) ? value : defaultValue;
    }

    public static partial class GlobalStores
    {
        /// <summary>The custom configuration (Noris.LCS.Helios.CustomConfig).</summary>
        public static partial class CustomConfig
        {
            public static bool KeyExists(string major, string minor) => Helios.CustomConfig.KeyExists(major, minor);

            public static string GetStringValue(string major, string minor, string defaultValue) => Helios.CustomConfig.GetStringValue(major, minor, defaultValue);
        }
    }
}

namespace Noris.Srv
{
    public enum DbConnectionType { NrsTransaction, NewConnection, SqlClient, Sqlca, ServiceGate, AdoNetTransaction }

    public partial class SqlSelectObject
    {
        public SqlSelectObject() { }

        public SqlSelectObject(DbConnectionType connectionType) { ConnectionType = connectionType; }

        public DbConnectionType ConnectionType { get; }

        public int ExecuteNonQuery(string sql, params DbParameter[] parameters) => SqlSelect.ExecuteNonQuery(sql, parameters);
    }

    public partial class NrsArray<T>
    {
        public string ToString(string separator) => string.Join(separator, this);
    }

    public partial class Datastore
    {
        public static void SetItem(System.Data.DataRow row, string columnName, object value)
        {
            if (!row.Table.Columns.Contains(columnName))
                row.Table.Columns.Add(columnName, value?.GetType() ?? typeof(object));
            row[columnName] = value ?? DBNull.Value;
        }
    }

    public partial class DataContainer
    {
        public void SetItem<T>(Datastore ds, int row, string columnName, T value) => SetItem(ds, row, columnName, (object)value);
    }

    public static partial class SqlSelect
    {
        public static T GetValue<T>(string sql) => GetValue(sql, default(T));
    }
}
