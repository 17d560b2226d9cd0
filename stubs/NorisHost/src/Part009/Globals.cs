// Stands in for the ERP application server: the form protection, cell protection and quantity rounding that 009 calls.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
        /// <summary>Quantities keep three decimals.</summary>
        public static decimal RoundQuantity(decimal quantity) => System.Math.Round(quantity, 3);

        /// <summary>Protects every column of the instance's form (master and entries).</summary>
        public static void FormProtectInstance(INrsInstance instance) => SetProtected(instance, true);

        /// <summary>Frees every column of the instance's form (master and entries).</summary>
        public static void FormUnprotectInstance(INrsInstance instance) => SetProtected(instance, false);

        private static void SetProtected(INrsInstance instance, bool protect)
        {
            foreach (Datastore ds in new[] { instance.Master, instance.Entries }.Where(d => d != null))
                ds.Form.ColumnProtect(string.Join(",", ds.Columns.Cast<DataColumn>().Select(c => c.ColumnName)), protect);
        }
    }
}

namespace Noris.Srv
{
    public partial class DatastoreForm
    {
        /// <summary>Protected and hidden cells, as "row:column".</summary>
        public HashSet<string> ProtectedCells { get; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        public HashSet<string> InvisibleCells { get; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        private static void SetCells(HashSet<string> set, int row, string columns, bool on)
        {
            foreach (string column in columns.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                if (on) set.Add(row + ":" + column); else set.Remove(row + ":" + column);
        }

        public void CellStaticRelationProtect(int row, string column, bool protect) => SetCells(ProtectedCells, row, column, protect);
        public void CellStaticRelationInvisible(int row, string column, bool invisible) => SetCells(InvisibleCells, row, column, invisible);
    }
}
