// Stands in for the ERP application server: its database, kept in memory (namespace NorisHost, the stand-in's own API).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Noris.Srv;

namespace NorisHost
{
    /// <summary>
    /// The stand-in's database. Records (instances) are kept per class and record number. SQL
    /// text is not executed: every statement is recorded in Statements and answered with the rows
    /// registered for it by AddRows (a test or the runner's data file), or with no rows.
    /// </summary>
    public static partial class Database
    {
        public partial class StoredRecord
        {
            public int ClassNumber;
            public int RecordNumber;
            public int FolderNumber;
            public Datastore Master;
            public Datastore Entries;
        }

        /// <summary>A copy of the records, taken when a transaction level begins.</summary>
        public partial class Snapshot
        {
            internal Dictionary<(int, int), StoredRecord> Records;
            internal List<RelationRow> Relations;
        }

        /// <summary>A dynamic relation: record (and its entry, or 0) related to another record.</summary>
        public partial class RelationRow
        {
            public int Relation;
            public int Record;
            public int Entry;
            public int Related;
        }

        /// <summary>The dynamic relations written by the functions (also listed in Changes).</summary>
        public static List<RelationRow> Relations { get; } = new List<RelationRow>();

        public static void AddRelation(int relation, int record, int entry, int related)
        {
            Relations.Add(new RelationRow { Relation = relation, Record = record, Entry = entry, Related = related });
            Changes.Add("relation " + relation + " " + record + (entry > 0 ? "/" + entry : "") + " -> " + related);
        }

        /// <summary>Removes the dynamic relations of the record (and entry) to the related record; related 0 removes them all.</summary>
        public static void RemoveRelation(int relation, int record, int entry, int related)
        {
            int removed = Relations.RemoveAll(r => r.Relation == relation && r.Record == record && r.Entry == entry && (related == 0 || r.Related == related));
            if (removed > 0) Changes.Add("relation removed " + relation + " " + record + (entry > 0 ? "/" + entry : "") + " -> " + (related == 0 ? "all" : related.ToString()));
        }

        /// <summary>Writes a header value of a stored record; false when the record is not stored.</summary>
        public static bool WriteAttribute(int classNumber, int recordNumber, string attribute, object value)
        {
            StoredRecord stored = Load(classNumber, recordNumber);
            if (stored == null) return false;
            stored.Master.SetItem(0, attribute, value);
            Changes.Add("update " + classNumber + ":" + recordNumber + " " + attribute);
            return true;
        }

        private sealed class Answer
        {
            public string Sql;
            public DataTable Rows;
            public int Affected;
        }

        private static Dictionary<(int, int), StoredRecord> _Records = new Dictionary<(int, int), StoredRecord>();
        private static readonly List<Answer> _Answers = new List<Answer>();
        private static readonly Dictionary<(int, int), KeyValueList> _Configurations = new Dictionary<(int, int), KeyValueList>();
        private static int _LastRecordNumber;

        /// <summary>Every statement sent, in order, with its parameters.</summary>
        public static List<string> Statements { get; } = new List<string>();

        /// <summary>What the functions changed: "insert|update|delete class:record".</summary>
        public static List<string> Changes { get; } = new List<string>();

        /// <summary>Forgets records, relations, answers, configurations, statements and changes.</summary>
        public static void Clear()
        {
            _Records.Clear();
            _Answers.Clear();
            _Configurations.Clear();
            Statements.Clear();
            Changes.Clear();
            Relations.Clear();
            _LastRecordNumber = 0;
        }

        /// <summary>
        /// Registers the rows that answer a statement. A statement is answered by the answer whose
        /// text equals it, or failing that by the first whose text it contains (spaces and letter
        /// case not counted); an answer registered with parameter values as Statements records them
        /// ("text -- name=value, …") comes first. rowsAffected is what ExecuteNonQuery returns for it.
        /// </summary>
        public static void AddRows(string sql, DataTable rows, int rowsAffected = 0)
        {
            _Answers.Add(new Answer { Sql = Normalize(sql), Rows = rows, Affected = rowsAffected });
        }

        /// <summary>AddRows with columns "name,type,name,type…" and rows of values.</summary>
        public static void AddRows(string sql, string columns, params object[][] rows)
        {
            Datastore ds = Datastore.CreateDatastore(columns);
            foreach (object[] row in rows)
                ds.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
            AddRows(sql, ds);
        }

        private static string Normalize(string sql) => Regex.Replace(sql ?? "", @"\s+", " ").Trim().ToLowerInvariant();

        private static Answer Find(string sql)
        {
            string text = Normalize(sql);
            return _Answers.FirstOrDefault(a => a.Sql == text) ?? _Answers.FirstOrDefault(a => a.Sql.Length > 0 && text.Contains(a.Sql));
        }

        private static Answer Find(string sql, DbParameter[] parameters)
        {
            string recorded = Normalize(Recorded(sql, parameters));
            return _Answers.FirstOrDefault(a => a.Sql.Contains(" -- ") && recorded.Contains(a.Sql)) ?? Find(sql);
        }

        public static void Record(string statement) => Statements.Add(statement);

        private static string Recorded(string sql, DbParameter[] parameters)
        {
            string text = sql.Trim();
            if (parameters != null && parameters.Length > 0)
                text += "  -- " + string.Join(", ", parameters.Select(p => p.Name + "=" + Format.ToSql(p.Value)));
            return text;
        }

        private static void Record(string sql, DbParameter[] parameters) => Record(Recorded(sql, parameters));

        /// <summary>Records a query and returns a copy of its registered rows (none when nothing is registered).</summary>
        public static Datastore Query(string sql, DbParameter[] parameters)
        {
            Record(sql, parameters);
            Datastore result = new Datastore();
            Answer answer = Find(sql, parameters);
            if (answer != null)
                result.Merge(answer.Rows.Copy(), false, MissingSchemaAction.Add);
            else if (Regex.IsMatch(sql ?? "", @"^\s*select\b", RegexOptions.IgnoreCase))
            {
                // As a database does: no rows, the columns the select list names (a quoted alias without its quotes).
                new SqlParser(sql).GetColumnsList(out StringArray columns);
                foreach (string column in columns)
                {
                    string expression = column, name = SqlParser.GetColumnAlias(ref expression).Trim('\'', '"', '[', ']');
                    if (!name.EndsWith("*") && !result.Columns.Contains(name)) result.Columns.Add(name);
                }
            }
            result.TableName = answer?.Rows.TableName ?? "";
            result.SetSqlSelect(sql, parameters);
            return result;
        }

        /// <summary>Records a command; returns the rows affected registered for it, or 0.</summary>
        public static int Execute(string sql, DbParameter[] parameters)
        {
            Record(sql, parameters);
            return Find(sql, parameters)?.Affected ?? 0;
        }

        public static int NextRecordNumber() => ++_LastRecordNumber;

        /// <summary>Stores a copy of the record (a test or the data file fills records this way).</summary>
        public static void Save(int classNumber, int recordNumber, int folderNumber, Datastore master, Datastore entries, bool isNew)
        {
            _Records[(classNumber, recordNumber)] = new StoredRecord
            {
                ClassNumber = classNumber,
                RecordNumber = recordNumber,
                FolderNumber = folderNumber,
                Master = (Datastore)master.Copy(),
                Entries = (Datastore)(entries ?? new Datastore("entries")).Copy()
            };
            _LastRecordNumber = Math.Max(_LastRecordNumber, recordNumber);
            Changes.Add((isNew ? "insert " : "update ") + classNumber + ":" + recordNumber);
        }

        /// <summary>Stores a record with the given header values, without counting it as a change.</summary>
        public static void Store(int classNumber, int recordNumber, int folderNumber, IDictionary<string, object> values)
        {
            Datastore master = new Datastore("master");
            master.InsertRow();
            foreach (KeyValuePair<string, object> value in values)
                master.SetItem(0, value.Key, value.Value);
            Save(classNumber, recordNumber, folderNumber, master, null, false);
            Changes.RemoveAt(Changes.Count - 1);
        }

        public static StoredRecord Load(int classNumber, int recordNumber) => _Records.TryGetValue((classNumber, recordNumber), out StoredRecord r) ? r : null;

        public static IEnumerable<StoredRecord> Records => _Records.Values.ToList();

        public static bool Remove(int classNumber, int recordNumber)
        {
            bool removed = _Records.Remove((classNumber, recordNumber));
            if (removed) Changes.Add("delete " + classNumber + ":" + recordNumber);
            return removed;
        }

        /// <summary>A header value of a stored record, or of the entry with that object number when entry is true or no such record is stored.</summary>
        public static object ReadAttribute(int classNumber, int recordNumber, string attribute, bool entry)
        {
            if (entry || Load(classNumber, recordNumber) == null)
            {
                foreach (StoredRecord r in _Records.Values.Where(r => r.ClassNumber == classNumber && r.Entries.Columns.Contains("cislo_objektu")))
                    foreach (DataRow row in r.Entries.Rows)
                        if (Datastore.GetItem(row, "cislo_objektu", 0) == recordNumber)
                            return r.Entries.Columns.Contains(attribute) ? row[attribute] : null;
                return null;
            }
            StoredRecord stored = Load(classNumber, recordNumber);
            if (stored == null || !stored.Master.Columns.Contains(attribute)) return null;
            return stored.Master.Rows[0][attribute];
        }

        public static int FindClass(int recordNumber) => _Records.Values.FirstOrDefault(r => r.RecordNumber == recordNumber)?.ClassNumber ?? 0;

        public static int FindFolder(int recordNumber) => _Records.Values.FirstOrDefault(r => r.RecordNumber == recordNumber)?.FolderNumber ?? 0;

        /// <summary>The configuration values of a folder of a class (filled by the caller).</summary>
        public static KeyValueList GetConfiguration(int classNumber, int folderNumber)
        {
            if (!_Configurations.TryGetValue((classNumber, folderNumber), out KeyValueList values))
                _Configurations[(classNumber, folderNumber)] = values = new KeyValueList(true);
            return values;
        }

        internal static Snapshot TakeSnapshot() => new Snapshot { Records = new Dictionary<(int, int), StoredRecord>(_Records), Relations = new List<RelationRow>(Relations) };

        internal static void Restore(Snapshot snapshot)
        {
            foreach (var key in _Records.Keys.Except(snapshot.Records.Keys).ToList())
                Changes.Add("rolled back " + key.Item1 + ":" + key.Item2);
            _Records = snapshot.Records;
            Relations.Clear();
            Relations.AddRange(snapshot.Relations);
        }
    }
}
