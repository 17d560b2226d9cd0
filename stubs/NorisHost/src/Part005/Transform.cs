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
