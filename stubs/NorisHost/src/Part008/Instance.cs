// Stands in for the ERP application server: the instance relation events and relation writes with user data that 008 calls (Noris.Srv.NrsInstance, DataContainer, DynamicRelations).
using System;
using System.Data;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>The dynamic relations of an instance (RelationsContainer is the stand-in's one).</summary>
    public partial interface DynamicRelations { }

    public partial class RelationsContainer : DynamicRelations
    {
        /// <summary>The records related to the header through the relation on the side given; returns their count.</summary>
        public int GetRelations(int relationNumber, RelationSide side, out Int32Array result)
        {
            NrsInstance instance = _Instance;
            result = new Int32Array(Database.Relations
                .Where(r => r.Relation == relationNumber && (side == RelationSide.Right ? r.Related == instance.RecordNumber : r.Record == instance.RecordNumber && r.Entry == 0))
                .Select(r => side == RelationSide.Right ? r.Record : r.Related));
            foreach (DataRow row in Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added && (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] < 0))
                result.Add((int)row["cislo_vztaz_subjektu"]);
            return result.Count;
        }

        /// <summary>The ref form some callers use (same as the out form).</summary>
        public int GetRelations<T>(int relationNumber, RelationSide side, ref T result) where T : Int32Array
        {
            int count = GetRelations(relationNumber, side, out Int32Array found);
            result = (T)found;
            return count;
        }
    }

    public delegate void RelationFillEventHandler(object sender, RelationFillEventArgs e);
    public delegate void RelationChangedEventHandler(object sender, RelationChangedEventArgs e);

    public partial class RelationFillEventArgs : EventArgs
    {
        public Datastore ActualDs { get; set; }
        public int ActualRow { get; set; }
        public int ActualDataRowNumber { get; set; }
    }

    public partial class RelationChangedEventArgs
    {
        public int ActualRow { get; set; }
        public int ActualDataRowNumber { get; set; }
        public KeyValueList UserData { get; set; } = new KeyValueList(true);
    }

    public partial class NrsInstance
    {
        /// <summary>Raised when the user opens the lookup of a relation (the host's form does).</summary>
        public event RelationFillEventHandler RelationFillEvent;

        /// <summary>Raised after a relation's value changed on the form.</summary>
        public event RelationChangedEventHandler RelationChangedAfterEvent;

        /// <summary>Opens the lookup of a relation as the form does: RelationFill, then the extenders.</summary>
        public void FillRelation(RelationFillEventArgs e)
        {
            RelationFill(e);
            RelationFillEvent?.Invoke(this, e);
        }

        /// <summary>Changes a relation's value as the form does: writes it, then RelationChangedAfter and the extenders.</summary>
        public void ChangeRelation(RelationChangedEventArgs e)
        {
            RelationChangedAfter(e);
            RelationChangedAfterEvent?.Invoke(this, e);
        }
    }

    public partial class DataContainer
    {
        /// <summary>userData is handed to the relation-changed events the host raises for the write.</summary>
        public void AddDynamicRelation(int relationNumber, int recordNumber, RelationSide side, KeyValueList userData) =>
            Raise(relationNumber, recordNumber, -1, userData, () => AddDynamicRelation(relationNumber, recordNumber, side));

        public void AddDynamicEntryRelation(int relationNumber, int recordNumber, int row, KeyValueList userData) =>
            Raise(relationNumber, recordNumber, row, userData, () => AddDynamicEntryRelation(relationNumber, recordNumber, row));

        public void SetRelation(Datastore ds, int row, string columnName, int? recordNumber, KeyValueList userData) =>
            Raise(0, recordNumber ?? 0, row, userData, () => ds.SetItem(row, columnName, recordNumber), ds, columnName);

        private void Raise(int relationNumber, int recordNumber, int row, KeyValueList userData, Action write, Datastore ds = null, string columnName = null)
        {
            write();
            _Instance?.ChangeRelation(new RelationChangedEventArgs
            {
                RelationData = new RelationDataInfo { RelationNumber = relationNumber, RelationColumnName = columnName },
                ActualDs = ds ?? (row < 0 ? (Datastore)_Instance.MasterRelations : _Instance.EntriesRelations),
                ActualRow = Math.Max(row, 0),
                ActualDataRowNumber = Math.Max(row, 0),
                InsertMode = true,
                NewValue = recordNumber,
                UserData = userData ?? new KeyValueList(true)
            });
        }
    }
}
