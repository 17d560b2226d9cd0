// Stands in for the ERP application server: the form and string members that 005 calls.
using System;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.Srv
{
    public static partial class cString
    {
        /// <summary>The text repeated count times.</summary>
        public static string Fill(string text, int count) => count <= 0 ? "" : string.Concat(Enumerable.Repeat(text, count));
    }

    public partial class StringArray
    {
        public StringArray(params string[] items) : base(items) { }
    }

    public partial class DatastoreForm
    {
        /// <summary>The row that has the focus (the selected row; 0 when none is).</summary>
        public int GetCurrentRowNumber() => SelectedRow < 0 ? 0 : SelectedRow;

        /// <summary>The rows the user selected; returns their count.</summary>
        public int GetSelectedRowNumbers(out Int32Array rows)
        {
            rows = new Int32Array();
            if (SelectedRow >= 0) rows.Add(SelectedRow);
            return rows.Count;
        }
    }

    public partial class Datastore
    {
        public bool IsRowNew(int row) => Rows[row].RowState == DataRowState.Added;
        public bool IsRowModified(int row) => Rows[row].RowState == DataRowState.Modified;
    }
}
