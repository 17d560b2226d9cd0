// Stands in for the ERP application server: the browse data of a class's folder and its filter (Noris.Kernel, Noris.Srv).
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Kernel
{
    /// <summary>The host's audit of a function run.</summary>
    public static partial class Auditor
    {
        public enum ResultType { None, Success, Failed }
    }

    /// <summary>A system error of the host (its database or services failed).</summary>
    public partial class SysException : System.Exception { }

    /// <summary>Opens a browse of a class's folder with a filter.</summary>
    public partial class OpenBrowseData
    {
        public int ClassNumber { get; set; }
        public int FolderNumber { get; }
        public BigFilter BigFilter { get; } = new BigFilter();

        public OpenBrowseData(int classNumber, int folderNumber)
        {
            ClassNumber = classNumber;
            FolderNumber = folderNumber;
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The conditions of a browse or lookup, as "column operator value (relation n)" texts.</summary>
    public partial class BigFilter
    {
        public List<string> Conditions { get; } = new List<string>();

        private static readonly Dictionary<int, string[]> _Stored = new Dictionary<int, string[]>();

        /// <summary>Registers a stored filter's conditions (the host keeps them in its repository).</summary>
        public static void Register(int filterNumber, params string[] conditions) => _Stored[filterNumber] = conditions;

        public BigFilter() { }

        /// <summary>The stored filter of that number.</summary>
        public BigFilter(int filterNumber)
        {
            if (!_Stored.TryGetValue(filterNumber, out string[] conditions))
                throw new NrsException("Filter " + filterNumber + " is not in the repository.");
            Conditions.AddRange(conditions);
        }

        /// <summary>Joins the conditions into one parenthesized condition.</summary>
        public void Parenthesize()
        {
            if (Conditions.Count == 0) return;
            string joined = "(" + string.Join(" AND ", Conditions) + ")";
            Conditions.Clear();
            Conditions.Add(joined);
        }

        /// <summary>Adds the conditions to the statement of the parser.</summary>
        public void Apply(SqlParser parser)
        {
            foreach (string condition in Conditions)
                parser.SetFilter(condition);
        }

        /// <summary>A sub-query over the relation of the class; returns its group number.</summary>
        public int NewRelation(int classNumber, int relationNumber, string column, RelationSide side) => NewChildRelation(0, classNumber, relationNumber, column, side);

        /// <summary>A sub-query from the class over its relation column to the target class (kind and side as the host's letters); returns its group number.</summary>
        public int NewRelation(int classNumber, int targetClassNumber, string kind, string column, string side)
        {
            Conditions.Add("child " + (++_Groups) + " of 0: class " + classNumber + " over " + column + " (to class " + targetClassNumber + ", " + kind + ", " + side + ")");
            return _Groups;
        }

        /// <summary>Adds "column operator value" over the relation (relationNumber) to the filter group; returns the condition's index.</summary>
        public int AddFilterRelation(int group, int relationNumber, string column, string op, object value = null)
        {
            Conditions.Add(column + " " + op + (value == null ? "" : " " + Format.ToSql(value)) + " (relation " + relationNumber + ")");
            return Conditions.Count - 1;
        }
    }
}
