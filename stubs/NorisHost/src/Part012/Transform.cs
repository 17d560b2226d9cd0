// Stands in for the ERP application server: its record transformation (copying a record's values, entries and dynamic relations into another record).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    public enum TransformInstanceMode { Store, Overwrite, UsingBlackList,
        UpdateTarget }
    public enum TransformRelationType { Undefined, None, All, OneMasterToOneMaster, DeleteRelation,
        Mandatory, Ignores }
    public enum TransformRelationSide { CurrentSide, FromSource, Dest, ChildToParent,
        Both }
    public enum TransformRelationOperation { None, BlackList, SelectCondition,
        Copy }
    public enum TransformRelationFillType { All, TargetOver,
        FillAllItems = All }

    /// <summary>Which dynamic relations a transformation copies (Type None copies none; ExcludedRelations are left out).</summary>
    public partial class TransformRelationParams
    {
        public TransformRelationOperation Operation { get; }
        public TransformRelationType Type { get; }
        public TransformRelationSide Side { get; }
        public List<int> ExcludedRelations { get; } = new List<int>();
        public TransformRelationFillType FillType { get; }

        public static TransformRelationParams Default => new TransformRelationParams(TransformRelationType.All, TransformRelationSide.FromSource);

        public TransformRelationParams(TransformRelationType type, TransformRelationSide side)
        {
            Type = type;
            Side = side;
        }

        public TransformRelationParams(TransformRelationType type, TransformRelationSide side, bool copyObjectRelations, bool copySubjectRelations) : this(type, side) { }

        /// <summary>With BlackList the relations listed are left out.</summary>
        public TransformRelationParams(TransformRelationOperation operation, TransformRelationType type, TransformRelationSide side, bool copyObjectRelations, bool copySubjectRelations,
            Int32Array relations, TransformRelationFillType fillType) : this(type, side)
        {
            Operation = operation;
            FillType = fillType;
            if (operation == TransformRelationOperation.BlackList && relations != null) ExcludedRelations.AddRange(relations);
        }

        internal bool Copies(int relationNumber) => Type != TransformRelationType.None && !ExcludedRelations.Contains(relationNumber);
    }

    /// <summary>What a record transformation copies: the header columns listed in Columns are not taken from the source.</summary>
    public partial class TransformInstanceParams
    {
        public TransformInstanceMode Mode { get; }
        public StringArray Columns { get; }
        public TransformRelationParams MasterRelations { get; }
        public TransformRelationParams EntriesRelations { get; }

        public TransformInstanceParams(TransformInstanceMode mode, StringArray columns, StringArray entriesColumns, Int32Array udaCabinets, Int32Array entriesUdaCabinets)
        {
            Mode = mode;
            Columns = columns ?? new StringArray();
        }

        public TransformInstanceParams(TransformInstanceMode mode, StringArray columns, StringArray entriesColumns, Int32Array udaCabinets, Int32Array entriesUdaCabinets,
            StringArray virtualColumns, TransformRelationParams masterRelations, TransformRelationParams masterToEntriesRelations, TransformRelationParams entriesRelations)
            : this(mode, columns, entriesColumns, udaCabinets, entriesUdaCabinets)
        {
            MasterRelations = masterRelations;
            EntriesRelations = entriesRelations;
        }
    }

    /// <summary>Copies one record into another.</summary>
    public static partial class TransformInstance
    {
        private static readonly string[] _Keys = { "cislo_subjektu", "cislo_nonsubjektu", "cislo_objektu" };

        /// <summary>Copies the source's header values (but the columns listed), its entries and, as the parameters say, its dynamic relations into the target.</summary>
        public static void TransformInstances(INrsInstance source, INrsInstance target, TransformInstanceParams parameters)
        {
            foreach (DataColumn column in source.Master.Columns)
                if (!_Keys.Contains(column.ColumnName) && !parameters.Columns.Contains(column.ColumnName))
                    target.Master.SetItem(0, column.ColumnName, source.Master.IsNull(0, column.ColumnName) ? null : source.Master.Rows[0][column]);
            for (int row = 0; row < source.Entries.Rows.Count; row++)
            {
                int targetRow = target.Entries.InsertRow();
                foreach (DataColumn column in source.Entries.Columns)
                    if (!_Keys.Contains(column.ColumnName))
                        target.Entries.SetItem(targetRow, column.ColumnName, source.Entries.IsNull(row, column.ColumnName) ? null : source.Entries.Rows[row][column]);
            }
            if (parameters.MasterRelations != null)
                CopyMasterRelations(source, target, parameters.MasterRelations);
        }

        /// <summary>Adds the source header's relations to the target header (a DeleteRelation transformation removes them from the target instead).</summary>
        internal static void CopyMasterRelations(INrsInstance source, INrsInstance target, TransformRelationParams parameters)
        {
            List<Database.RelationRow> relations = Database.Relations.Where(r => r.Record == source.RecordNumber && r.Entry == 0 && parameters.Copies(r.Relation)).ToList();
            foreach (Database.RelationRow relation in relations)
            {
                if (parameters.Type == TransformRelationType.DeleteRelation)
                    target.MasterRelations.DeleteRelation(relation.Relation, relation.Related, RelationSide.Left);
                else
                    target.MasterRelations.AddRelation(relation.Relation, relation.Related, RelationSide.Left);
            }
        }
    }

    public partial interface INrsInstance
    {
        void TransformInstance(INrsInstance target, TransformInstanceParams parameters);
        void TransformRelationMasterToMaster(INrsInstance source, TransformRelationParams parameters);
    }

    public partial class NrsInstance
    {
        /// <summary>Copies this record into the target (Noris.Srv.TransformInstance).</summary>
        public void TransformInstance(INrsInstance target, TransformInstanceParams parameters) => Noris.Srv.TransformInstance.TransformInstances(this, target, parameters);

        /// <summary>Takes the source header's relations over to this header (or removes them for DeleteRelation).</summary>
        public void TransformRelationMasterToMaster(INrsInstance source, TransformRelationParams parameters) => Noris.Srv.TransformInstance.CopyMasterRelations(source, this, parameters);

        /// <summary>Takes the relations of the source's entry row over to this instance's entry row.</summary>
        public void TransformRelationEntriesToEntries(int row, INrsInstance source, int sourceRow, TransformRelationParams parameters)
        {
            int entry = source.Entries.GetItemInt32(sourceRow, "cislo_objektu", 0);
            foreach (Database.RelationRow relation in Database.Relations.Where(r => r.Record == source.RecordNumber && r.Entry == entry && parameters.Copies(r.Relation)).ToList())
                EntriesRelations.AddRelation(relation.Relation, relation.Related, row);
        }
    }
}
