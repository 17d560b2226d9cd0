// Stands in for the ERP application server: the record transformation members that 005 calls.
namespace Noris.Srv
{
    /// <summary>How a transformation treats a relation the target already holds.</summary>
    public enum TransformRelations { OverwriteConflictingRelations, SkipConflictingRelations }

    public partial class TransformRelationParams
    {
        public TransformRelationParams(TransformRelationOperation operation, TransformRelationType type, TransformRelationSide side, bool copyObjectRelations, bool copySubjectRelations,
            Int32Array relations, TransformRelationFillType fillType, TransformRelations conflicts) : this(operation, type, side, copyObjectRelations, copySubjectRelations, relations, fillType)
        {
            Conflicts = conflicts;
        }

        public TransformRelations Conflicts { get; }
    }
}

namespace Noris.Srv
{
    public partial class TransformInstanceParams
    {
        /// <summary>With the relations taken over header to header (given as object, so that a null there picks the form above), entries to header, entries to entries and header to entries.</summary>
        public TransformInstanceParams(TransformInstanceMode mode, StringArray columns, StringArray entriesColumns, Int32Array udaCabinets, Int32Array entriesUdaCabinets,
            object masterRelations, TransformRelationParams entriesToMasterRelations, TransformRelationParams entriesRelations, TransformRelationParams masterToEntriesRelations)
            : this(mode, columns, entriesColumns, udaCabinets, entriesUdaCabinets, (StringArray)null, (TransformRelationParams)masterRelations, masterToEntriesRelations, entriesRelations) { }
    }

    public partial interface INrsInstance
    {
        void TransformInstance(INrsInstance target);
        void TransformRelationMasterToMaster(INrsInstance source);
        void TransformRelationEntriesToEntries(int row, INrsInstance source, int sourceRow);
    }

    public partial class NrsInstance
    {
        /// <summary>Copies this record's values and entries into the target (no relations).</summary>
        public void TransformInstance(INrsInstance target) => TransformInstance(target, new TransformInstanceParams(TransformInstanceMode.Store, null, null, null, null));

        public void TransformRelationMasterToMaster(INrsInstance source) => TransformRelationMasterToMaster(source, TransformRelationParams.Default);

        public void TransformRelationEntriesToEntries(int row, INrsInstance source, int sourceRow) => TransformRelationEntriesToEntries(row, source, sourceRow, TransformRelationParams.Default);
    }
}
