// Stands in for the ERP application server: the form, code table and dynamic page members that 008 calls (Noris.UI, Noris.UI.DataForm, Noris.UI.DynamicPage_Data, Noris.Srv).
using System;
using System.Collections.Generic;

namespace Noris.UI.DataForm
{
    public partial class CodeTable
    {
        public void AddCodeTableItem(int value, string text, bool visible) => AddCodeTableItem(value.ToString(), text, visible);
    }
}

namespace Noris.UI
{
    /// <summary>Font colours of form cells.</summary>
    public partial class NrsFontColor
    {
        public const string Red = "red";
    }

    /// <summary>A control of a dynamic page by its column name.</summary>
    public partial class ControlColumnIdentification
    {
        public ControlColumnIdentification(string columnName) { ColumnName = columnName; }

        public string ColumnName { get; }
    }
}

namespace Noris.UI.DynamicPage_Data
{
    public partial class InitDynamicPageEventArgs : EventArgs
    {
        /// <summary>Whether closing the page asks the user first.</summary>
        public bool OnCloseQuery { get; set; } = true;
    }

    public partial class DynamicPage
    {
        public ControlColumnIdentification AcceptButton { get; set; }
        public ControlColumnIdentification CancelButton { get; set; }
    }

    public partial class ModifyWindowEventArgs : EventArgs
    {
        public DynamicPage Page { get; } = new DynamicPage();
    }
}

namespace Noris.Srv
{
    public partial class DatastoreForm
    {
        /// <summary>The font colour of each cell "row:column".</summary>
        public Dictionary<string, string> CellColors { get; } = new Dictionary<string, string>();

        public int SelectedRow { get; private set; } = -1;

        public void CellFontAndColor(int row, string columns, string color)
        {
            foreach (string column in columns.Split(','))
                CellColors[row + ":" + column.Trim()] = color;
        }

        public void SelectRow(int row, bool select) => SelectedRow = row;
    }
}

namespace Noris
{
    public partial class Message
    {
        public static void Error(Exception ex, string text, params object[] args) => Error(Fill(text, args) + " (" + ex.Message + ")");
    }
}
