// Stands in for the ERP application server: record instance members used by the assembly and barcode parts (Noris.Srv).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Srv
{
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

    /// <summary>The side of a relation the given record stands on.</summary>
    public enum RelationSide { Left, Right, Forward, Backward }

    public partial interface INrsInstance
    {
        void Reset();
        int NewEntry();
        void DeleteEntry(int row);
        RelationsContainer MasterRelations { get; }
        RelationsContainer EntriesRelations { get; }
    }

    /// <summary>
    /// Dynamic relations of an instance's header (or of its entry rows). Relations added before
    /// the record has a number are written when it is saved.
    /// </summary>
    public partial class RelationsContainer
    {
        private readonly NrsInstance _Instance;
        private readonly bool _Entries;
        private readonly List<Tuple<int, int, RelationSide>> _Pending = new List<Tuple<int, int, RelationSide>>();

        internal RelationsContainer(NrsInstance instance, bool entries)
        {
            _Instance = instance;
            _Entries = entries;
            instance.UpdateAfterEvent += (sender, e) =>
            {
                foreach (Tuple<int, int, RelationSide> r in _Pending)
                    Add(r.Item1, _Instance.RecordNumber, 0, r.Item2, r.Item3);
                _Pending.Clear();
            };
        }

        private static void Add(int relation, int record, int entry, int related, RelationSide side)
        {
            if (side == RelationSide.Right || side == RelationSide.Backward)
                NorisHost.Database.AddRelation(relation, related, 0, record);
            else
                NorisHost.Database.AddRelation(relation, record, entry, related);
        }

        /// <summary>Links the header to the record related; side is the side this record stands on.</summary>
        public void AddRelation(int relationNumber, int relatedRecord, RelationSide side)
        {
            if (_Instance.RecordNumber > 0) Add(relationNumber, _Instance.RecordNumber, 0, relatedRecord, side);
            else _Pending.Add(Tuple.Create(relationNumber, relatedRecord, side));
        }

        /// <summary>The records related to the entry row through the relation; returns their count.</summary>
        public int GetRelations(int relationNumber, int row, ref Int32Array result)
        {
            int entry = _Entries ? _Instance.Entries.GetItemInt32(row, "cislo_objektu", 0) : 0;
            result = new Int32Array(NorisHost.Database.Relations
                .Where(r => r.Relation == relationNumber && r.Record == _Instance.RecordNumber && r.Entry == entry)
                .Select(r => r.Related));
            return result.Count;
        }
    }

    public partial class NrsInstance
    {
        private RelationsContainer _MasterRelations, _EntriesRelations;

        public RelationsContainer MasterRelations => _MasterRelations ?? (_MasterRelations = new RelationsContainer(this, false));
        public RelationsContainer EntriesRelations => _EntriesRelations ?? (_EntriesRelations = new RelationsContainer(this, true));

        /// <summary>Empties the instance to a new, unsaved record of its class and folder.</summary>
        public void Reset()
        {
            Master.Clear();
            Master.InsertRow();
            Entries.Clear();
            RecordNumber = 0;
            ResetAfter(new ResetEventArgs());
        }

        /// <summary>Adds an empty entry row; returns its index.</summary>
        public int NewEntry() => Entries.InsertRow();

        public void DeleteEntry(int row) => Entries.Rows.RemoveAt(row);

        protected virtual void ResetAfter(ResetEventArgs e) { }
    }

    /// <summary>A function as another function calls it.</summary>
    public partial interface INrsCowley
    {
        bool ParamsOK { get; set; }
        void Initialize(int recordNumber, NrsCowley parent);
        void Run();
    }

    /// <summary>The progress shown while a function runs; the stand-in only counts.</summary>
    public partial class CowleyProgress
    {
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int Position { get; private set; }

        public void Init(int minimum, int maximum)
        {
            Minimum = Position = minimum;
            Maximum = maximum;
        }

        public void DoProgressRelative(int step) => Position += step;
    }

    public partial class NrsCowley : INrsCowley
    {
        public CowleyProgress Progress { get; } = new CowleyProgress();
    }

    /// <summary>The host's forms; the stand-in has no screen and notes the form opened.</summary>
    public static partial class Windows
    {
        public static void OpenForm(int classNumber, int recordNumber) => NorisHost.Host.AddMessage("Form", "class " + classNumber + ", record " + recordNumber);
    }

    /// <summary>String helpers of the host.</summary>
    public static partial class cString
    {
        public static string MakeString(IEnumerable<int> values, string separator) => string.Join(separator, values);
    }

    public partial class Datastore
    {
        /// <summary>The first row matching the filter expression, or -1.</summary>
        public int Find(string expression) => Find(expression, 0, Rows.Count - 1);
    }

    public static partial class Format
    {
        /// <summary>"column in (…)" for the values; "1=0" when there are none.</summary>
        public static string ToSqlCondition(IEnumerable<int> values, string column) => values.Any() ? column + " in (" + ToSql(values) + ")" : "1=0";
    }
}
