// Stands in for the ERP application server: SQL and relation members used by the assembly and barcode parts (Noris.Srv.SqlSelect, Noris.Repo.Folders).
using System.Collections.Generic;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    public static partial class SqlSelect
    {
        public static decimal GetDecimal(string sql, decimal defaultValue) => Datastore.ConvertTo(GetValue(sql), defaultValue);

        /// <summary>Adds the first column of every returned row to result; returns how many were added.</summary>
        public static int GetInt32Array(string sql, ref Int32Array result)
        {
            int before = result?.Count ?? 0;
            GetInt32Array(sql, ref result, new DbParameter[0]);
            return result.Count - before;
        }

        public static T GetAttribute<T>(RecordId record, string attribute, T defaultValue) => GetAttribute(record.ClassNumber, record.RecordNumber, attribute, false, defaultValue);

        /// <summary>An attribute of the record; the stand-in keeps dynamic attributes with the record's own.</summary>
        public static int GetAttributeInt32(RecordId record, string attribute, Noris.LCS.Shared.AttributeTypes type) => GetAttributeInt32(record.ClassNumber, record.RecordNumber, attribute);

        /// <summary>Relates the entry (object) of the document to the record through the relation.</summary>
        public static void AddDynamicEntryRelation(int document, int entry, int related, int relationNumber) => Database.AddRelation(relationNumber, document, entry, related);

        public static void AddDynamicEntryRelations(int document, int entry, Int32Array related, int relationNumber)
        {
            foreach (int record in related)
                AddDynamicEntryRelation(document, entry, record, relationNumber);
        }

        /// <summary>The records related to the record through the relation (record on the side given); returns their count.</summary>
        public static int GetRecordsForRelation(int relationNumber, int record, RelationSide side, ref Int32Array result)
        {
            bool left = side == RelationSide.Left || side == RelationSide.Forward;
            result = new Int32Array(Database.Relations.Where(r => r.Relation == relationNumber && (left ? r.Record : r.Related) == record)
                .Select(r => left ? r.Related : r.Record));
            return result.Count;
        }
    }
}

namespace NorisHost
{
    public static partial class Database
    {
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
    }
}

namespace Noris.Repo
{
    /// <summary>Folders of the repository: the class each folder belongs to.</summary>
    public static partial class Folders
    {
        private static readonly Dictionary<int, int> _Classes = new Dictionary<int, int>();

        public static void Register(int folderNumber, int classNumber) => _Classes[folderNumber] = classNumber;

        public static int GetClassNumber(int folderNumber)
        {
            if (_Classes.TryGetValue(folderNumber, out int classNumber)) return classNumber;
            throw new Noris.Srv.NrsException("Folder " + folderNumber + " is not in the repository.");
        }
    }
}
