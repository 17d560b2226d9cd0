// Stands in for the ERP application server: its SQL access (Noris.Srv.SqlSelect, SqlSelectObject, DbParameter).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>A named SQL parameter.</summary>
    [Serializable]
    public partial class DbParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string SqlType { get; set; }

        public DbParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Parses "@name, type, @name2, type2…" into parameters without values.</summary>
        public static DbParameter[] CreateDbParameters(string definition)
        {
            List<DbParameter> result = new List<DbParameter>();
            foreach (Match m in Regex.Matches(definition ?? "", @"(@\w+)\s*,\s*([^@]*?)\s*(?:,\s*(?=@)|$)"))
                result.Add(new DbParameter(m.Groups[1].Value, null) { SqlType = m.Groups[2].Value });
            return result.ToArray();
        }

        public override string ToString() => Name + "=" + Format.ToSql(Value);
    }

    /// <summary>
    /// SQL sent to the database. The stand-in records every statement and answers it with the
    /// rows registered for it (NorisHost.Database.AddRows), or with no rows.
    /// </summary>
    public static partial class SqlSelect
    {
        public static Datastore RetrieveDatastore(string sql, params DbParameter[] parameters) => Database.Query(sql, parameters);

        /// <summary>A data store for the statement, filled when it is retrieved.</summary>
        public static Datastore CreateDatastore(string sql, params DbParameter[] parameters)
        {
            Datastore ds = Database.Query(sql, parameters);
            ds.Clear();
            return ds;
        }

        public static DataRow RetrieveDataRow(string sql, params DbParameter[] parameters)
        {
            Datastore ds = Database.Query(sql, parameters);
            return ds.Rows.Count > 0 ? ds.Rows[0] : null;
        }

        public static object GetValue(string sql, params DbParameter[] parameters)
        {
            Datastore ds = Database.Query(sql, parameters);
            return ds.Rows.Count > 0 && ds.Columns.Count > 0 ? ds.Rows[0][0] : null;
        }

        public static int GetInt32(string sql, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), 0);
        public static int GetInt32(string sql, int defaultValue) => Datastore.ConvertTo(GetValue(sql), defaultValue);
        public static string GetString(string sql, params DbParameter[] parameters) => Datastore.ConvertTo<string>(GetValue(sql, parameters), null);
        public static decimal GetDecimal(string sql, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), 0m);

        /// <summary>Fills the first column of every returned row into result.</summary>
        public static void GetInt32Array(string sql, ref Int32Array result, params DbParameter[] parameters)
        {
            if (result == null) result = new Int32Array();
            foreach (DataRow row in Database.Query(sql, parameters).Rows)
                result.Add(Datastore.ConvertTo(row[0], 0));
        }

        public static Int32Array GetInt32Array(string sql, params DbParameter[] parameters)
        {
            Int32Array result = new Int32Array();
            GetInt32Array(sql, ref result, parameters);
            return result;
        }

        public static int ExecuteNonQuery(string sql, params DbParameter[] parameters) => Database.Execute(sql, parameters);

        /// <summary>Reads an attribute of a stored record (an entry when entry is true); a missing record or value gives defaultValue.</summary>
        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute, bool entry, T defaultValue)
        {
            object value = Database.ReadAttribute(classNumber, (int)recordNumber, attribute, entry);
            return Datastore.ConvertTo(value, defaultValue);
        }

        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute) => GetAttribute(classNumber, recordNumber, attribute, false, default(T));
        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute, bool entry) => GetAttribute(classNumber, recordNumber, attribute, entry, default(T));
        public static int GetAttributeInt32(int classNumber, long recordNumber, string attribute, bool entry = false, int defaultValue = 0) => GetAttribute(classNumber, recordNumber, attribute, entry, defaultValue);
        public static string GetAttributeString(int classNumber, long recordNumber, string attribute, bool entry = false, string defaultValue = null) => GetAttribute(classNumber, recordNumber, attribute, entry, defaultValue);
        public static decimal GetAttributeDecimal(int classNumber, long recordNumber, string attribute, bool entry = false, decimal defaultValue = 0m) => GetAttribute(classNumber, recordNumber, attribute, entry, defaultValue);

        public static string GetReference(int recordNumber) => GetReference(recordNumber, Database.FindClass(recordNumber));
        public static string GetReference(int recordNumber, int classNumber) => GetAttribute<string>(classNumber, recordNumber, NrsInstance.ReferenceColumn, false, null);
        public static string GetName(int recordNumber) => GetAttribute<string>(Database.FindClass(recordNumber), recordNumber, NrsInstance.NameColumn, false, null);
        public static int GetClassNumber(int recordNumber) => Database.FindClass(recordNumber);
        public static int GetFolderNumber(int recordNumber) => Database.FindFolder(recordNumber);
    }

    /// <summary>An SQL reader object; it sends through the same database as SqlSelect.</summary>
    public partial class SqlSelectObject
    {
        public Datastore RetrieveDatastore(string sql, params DbParameter[] parameters) => SqlSelect.RetrieveDatastore(sql, parameters);
    }

    public partial class Datastore
    {
        private string _SqlText;
        private DbParameter[] _SqlParameters;

        /// <summary>Keeps the statement that Retrieve sends.</summary>
        public void SetSqlSelect(string sql, params DbParameter[] parameters)
        {
            _SqlText = sql;
            _SqlParameters = parameters;
        }

        public string GetSqlSelect() => _SqlText;

        /// <summary>Sends the kept statement again and replaces the rows; returns the row count.</summary>
        public virtual int Retrieve()
        {
            Clear();
            if (_SqlText == null) return 0;
            Datastore result = Database.Query(_SqlText, _SqlParameters);
            Merge(result, false, MissingSchemaAction.Add);
            return Rows.Count;
        }
    }
}
