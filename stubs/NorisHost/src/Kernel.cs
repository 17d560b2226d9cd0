// Stands in for the ERP application server: the browse data of a class's folder and its filter (Noris.Kernel).
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Kernel
{
    /// <summary>Opens a browse of a class's folder with a filter.</summary>
    public partial class OpenBrowseData
    {
        public int ClassNumber { get; }
        public int FolderNumber { get; }
        public BigFilter BigFilter { get; } = new BigFilter();

        public OpenBrowseData(int classNumber, int folderNumber)
        {
            ClassNumber = classNumber;
            FolderNumber = folderNumber;
        }
    }

    /// <summary>The conditions of a browse or lookup, as "column operator value (relation n)" texts.</summary>
    public partial class BigFilter
    {
        public List<string> Conditions { get; } = new List<string>();

        /// <summary>Adds "column operator value" over the relation (relationNumber) to the filter group; returns the condition's index.</summary>
        public int AddFilterRelation(int group, int relationNumber, string column, string op, object value)
        {
            Conditions.Add(column + " " + op + " " + Format.ToSql(value) + " (relation " + relationNumber + ")");
            return Conditions.Count - 1;
        }
    }
}
