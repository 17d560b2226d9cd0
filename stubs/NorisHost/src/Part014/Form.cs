// Stands in for the ERP application server: the form state of a data store (which columns are protected or hidden) and its browse data (Noris.Kernel).
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;

namespace Noris.Srv
{
    /// <summary>What the form of a data store shows: protected and hidden columns and relations.</summary>
    public partial class DatastoreForm
    {
        public HashSet<string> Protected { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Invisible { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static void Set(HashSet<string> set, string columns, bool on)
        {
            foreach (string column in columns.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                if (on) set.Add(column); else set.Remove(column);
        }

        /// <summary>Protects (or frees) the comma-separated columns.</summary>
        public void ColumnProtect(string columns, bool protect) => Set(Protected, columns, protect);
        public void ColumnInvisible(string columns, bool invisible) => Set(Invisible, columns, invisible);
        public void ColumnStaticRelationProtect(string column, bool protect) => Set(Protected, column, protect);
        public void ColumnStaticRelationInvisible(string column, bool invisible) => Set(Invisible, column, invisible);
        public void ColumnDynamicRelationProtect(int relationNumber, RelationSide side, bool protect) => Set(Protected, relationNumber + side.ToString(), protect);
    }

    public partial class Datastore
    {
        [NonSerialized] private DatastoreForm _Form;

        public DatastoreForm Form => _Form ?? (_Form = new DatastoreForm());
    }
}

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

    /// <summary>The filter conditions of a browse.</summary>
    public partial class BigFilter
    {
        public List<string> Conditions { get; } = new List<string>();

        /// <summary>Adds "column operator value" over the relation (relationNumber) to the filter group.</summary>
        public void AddFilterRelation(int group, int relationNumber, string column, string op, object value) =>
            Conditions.Add(column + " " + op + " " + Format.ToSql(value));
    }
}
