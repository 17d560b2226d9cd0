// Stands in for the ERP application server: its SQL access (Noris.Srv.SqlSelect, SqlSelectObject, DbParameter).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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

        public override string ToString() => Name;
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
        public static int GetInt32(string sql, int defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);
        public static string GetString(string sql, params DbParameter[] parameters) => Datastore.ConvertTo<string>(GetValue(sql, parameters), null);
        public static string GetString(string sql, string defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);
        public static DateTime GetDateTime(string sql, DateTime defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);
        public static decimal GetDecimal(string sql, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), 0m);

        /// <summary>Fills the first column of every returned row into result.</summary>
        public static int GetInt32Array(string sql, ref Int32Array result, params DbParameter[] parameters)
        {
            if (result == null) result = new Int32Array();
            int before = result.Count;
            foreach (DataRow row in Database.Query(sql, parameters).Rows)
                result.Add(Datastore.ConvertTo(row[0], 0));
            return result.Count - before;
        }

        public static Int32Array GetInt32Array(string sql, params DbParameter[] parameters)
        {
            Int32Array result = new Int32Array();
            GetInt32Array(sql, ref result, parameters);
            return result;
        }

        /// <summary>The first column of every returned row; returns their count.</summary>
        public static int GetInt32Array(string sql, out Int32Array result)
        {
            result = new Int32Array();
            return GetInt32Array(sql, ref result, new DbParameter[0]);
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

        public static decimal GetDecimal(string sql, decimal defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);

        /// <summary>The first column of every returned row; returns their count.</summary>
        public static int GetStringArray(string sql, out StringArray result)
        {
            result = new StringArray(Database.Query(sql, null).AsEnumerable().Select(r => Datastore.ConvertTo<string>(r[0], null)));
            return result.Count;
        }

        /// <summary>The ref form some callers use (same as the out form).</summary>
        public static int GetStringArray<T>(string sql, ref T result) where T : StringArray
        {
            int count = GetStringArray(sql, out StringArray found);
            result = (T)found;
            return count;
        }

        public static int GetAttributeInt32(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, int defaultValue = 0) => GetAttribute(classNumber, recordNumber, attribute, type, defaultValue);
        public static string GetAttributeString(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, string defaultValue = null) => GetAttribute(classNumber, recordNumber, attribute, type, defaultValue);
        public static decimal GetAttributeDecimal(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, decimal defaultValue = 0m) => GetAttribute(classNumber, recordNumber, attribute, type, defaultValue);
        public static DateTime GetAttributeDateTime(int classNumber, long recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, DateTime defaultValue = default(DateTime)) => GetAttribute(classNumber, recordNumber, attribute, type, defaultValue);
        public static string GetAttributeString(RecordId record, string attribute) => GetAttributeString(record.ClassNumber, record.RecordNumber, attribute);
        public static string GetName(RecordId record) => GetName(record.RecordNumber, record.ClassNumber);
        public static int GetAttributeInt32(RecordId record, string attribute) => GetAttributeInt32(record.ClassNumber, record.RecordNumber, attribute);

        /// <summary>Writes a header attribute of a stored record (the stand-in keeps every kind of attribute with the record's own).</summary>
        public static void SetAttribute(int classNumber, int recordNumber, string attribute, object value)
        {
            if (!Database.WriteAttribute(classNumber, recordNumber, attribute, value))
                throw new NrsException("Record " + recordNumber + " of class " + classNumber + " does not exist.");
        }

        public static void SetAttribute(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, object value) => SetAttribute(classNumber, recordNumber, attribute, value);
        public static void SetAttribute(int classNumber, int recordNumber, string attribute, bool entry, object value) => SetAttribute(classNumber, recordNumber, attribute, value);

        public static void SetName(RecordId record, string name) => SetAttribute(record.ClassNumber, record.RecordNumber, NrsInstance.NameColumn, name);

        /// <summary>The reference and name of a record.</summary>
        public static void GetRefName(int recordNumber, out string reference, out string name)
        {
            reference = GetReference(recordNumber);
            name = GetName(recordNumber);
        }

        /// <summary>Relates the record to the related record; side is the side the record stands on.</summary>
        public static void AddDynamicRelation(int record, int related, int relationNumber, RelationSide side, RelationHandlingFlags flags = RelationHandlingFlags.None)
        {
            int left = side == RelationSide.Right ? related : record, right = side == RelationSide.Right ? record : related;
            // Ignore: a relation that exists already is not added again.
            if ((flags & RelationHandlingFlags.Ignore) != 0 && Database.Relations.Exists(r => r.Relation == relationNumber && r.Record == left && r.Entry == 0 && r.Related == right)) return;
            Database.AddRelation(relationNumber, left, 0, right);
        }

        public static void AddDynamicRelations(int record, IEnumerable<int> related, int relationNumber, RelationSide side = RelationSide.Left, RelationHandlingFlags flags = RelationHandlingFlags.None)
        {
            foreach (int one in related)
                AddDynamicRelation(record, one, relationNumber, side, flags);
        }

        public static void DeleteDynamicRelation(int record, int related, int relationNumber, RelationSide side = RelationSide.Left)
        {
            if (side == RelationSide.Right) Database.RemoveRelation(relationNumber, related, 0, record);
            else Database.RemoveRelation(relationNumber, record, 0, related);
        }


        public static Datastore RetrieveDatastore(string sql, IEnumerable<DbParameter> parameters) => Database.Query(sql, parameters?.ToArray());

        /// <summary>The first column of every returned row.</summary>
        public static NrsArray<T> GetValues<T>(string sql, IEnumerable<DbParameter> parameters) =>
            new NrsArray<T>(Database.Query(sql, parameters?.ToArray()).AsEnumerable().Select(r => Datastore.ConvertTo(r[0], default(T))));

        /// <summary>The first column of the first row, or defaultValue when there is none.</summary>
        public static T GetValue<T>(string sql, T defaultValue, params DbParameter[] parameters) => Datastore.ConvertTo(GetValue(sql, parameters), defaultValue);

        public static T GetAttribute<T>(RecordId record, string attribute, T defaultValue) => GetAttribute(record.ClassNumber, record.RecordNumber, attribute, false, defaultValue);

        /// <summary>An attribute of the record; the stand-in keeps dynamic attributes with the record's own.</summary>
        public static int GetAttributeInt32(RecordId record, string attribute, Noris.LCS.Shared.AttributeTypes type) => GetAttributeInt32(record.ClassNumber, record.RecordNumber, attribute);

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

        /// <summary>Relates the entry (object) of the document to the record through the relation.</summary>
        public static void AddDynamicEntryRelation(int document, int entry, int related, int relationNumber) => Database.AddRelation(relationNumber, document, entry, related);

        public static void AddDynamicEntryRelations(int document, int entry, Int32Array related, int relationNumber)
        {
            foreach (int record in related)
                AddDynamicEntryRelation(document, entry, record, relationNumber);
        }

        /// <summary>The records related to the record through the relation (record on the side given); returns their count.</summary>
        public static int GetRecordsForRelation(int relationNumber, int record, RelationSide side, out Int32Array result)
        {
            bool left = side == RelationSide.Left;
            result = new Int32Array(Database.Relations.Where(r => r.Relation == relationNumber && (left ? r.Record : r.Related) == record)
                .Select(r => left ? r.Related : r.Record));
            return result.Count;
        }

        /// <summary>The ref form some callers use (same as the out form).</summary>
        public static int GetRecordsForRelation<T>(int relationNumber, int record, RelationSide side, ref T result) where T : Int32Array
        {
            int count = GetRecordsForRelation(relationNumber, record, side, out Int32Array found);
            result = (T)found;
            return count;
        }

        public static string GetReference(int recordNumber) => GetReference(recordNumber, Database.FindClass(recordNumber));
        public static string GetReference(int recordNumber, int classNumber) => GetAttribute<string>(classNumber, recordNumber, NrsInstance.ReferenceColumn, false, null);
        public static string GetName(int recordNumber, int classNumber) => GetAttribute<string>(classNumber, recordNumber, NrsInstance.NameColumn, false, null);
        public static string GetName(int recordNumber) => GetAttribute<string>(Database.FindClass(recordNumber), recordNumber, NrsInstance.NameColumn, false, null);
        public static int GetClassNumber(int recordNumber) => Database.FindClass(recordNumber);
        public static int GetFolderNumber(int recordNumber) => Database.FindFolder(recordNumber);
    }

    /// <summary>How a relation write treats existing or invalid relations (the stand-in writes the relation as given).</summary>
    [Flags]
    public enum RelationHandlingFlags { None = 0, Ignore = 1, BSideInvalidOK = 2, ReplaceOldRelations = 4, InsertOrUpdate = 8 }

    /// <summary>The record number of a record of a class.</summary>
    public partial struct RecordId
    {
        public int ClassNumber { get; }
        public int RecordNumber { get; }

        public RecordId(int classNumber, int recordNumber)
        {
            ClassNumber = classNumber;
            RecordNumber = recordNumber;
        }
    }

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

        /// <summary>Sends the kept statement again and replaces the rows, which count as unchanged; returns the row count.</summary>
        public virtual int Retrieve()
        {
            Clear();
            if (_SqlText == null) return 0;
            Datastore result = Database.Query(_SqlText, _SqlParameters);
            Merge(result, false, MissingSchemaAction.Add);
            AcceptChanges();
            return Rows.Count;
        }
    }
}
