// Stands in for the client framework library Base: a grid with an edit box for chosen columns.
using System;
using System.Data;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Shows a table in an AdvancedDataGrid; a double click (or AddEdit) opens an edit box for the
    /// current cell of an edited column, and Enter writes the value back and raises EditValueEvent.
    /// </summary>
    public class GridPanel : Panel
    {
        public delegate void EditValueEventHandler(object sender, AdvancedDataGrid grid);

        public event EditValueEventHandler EditValueEvent;

        public readonly AdvancedDataGrid Grid = new AdvancedDataGrid();

        private readonly TextBox _EditBox = new TextBox();
        private string[] _EditedColumns = new string[0];

        public GridPanel(DataTable table)
        {
            Grid.Dock = DockStyle.Fill;
            Grid.DView = table.DefaultView;
            Grid.DoubleClick += delegate { AddEdit(); };
            _EditBox.Dock = DockStyle.Bottom;
            _EditBox.Visible = false;
            _EditBox.KeyDown += _EditBox_KeyDown;
            Controls.Add(Grid);
            Controls.Add(_EditBox);
        }

        public void EditedColumns(string[] columns)
        {
            _EditedColumns = columns;
        }

        /// <summary>Opens the edit box on the current row's first edited column.</summary>
        public void AddEdit()
        {
            if (_EditedColumns.Length == 0 || Grid.CurrentRowIndex < 0 || Grid.CurrentRowIndex >= Grid.RowCount) return;
            _EditBox.Text = Grid.DView[Grid.CurrentRowIndex][_EditedColumns[0]].ToString();
            _EditBox.Visible = true;
            _EditBox.Focus();
            _EditBox.SelectAll();
        }

        public void HideEditBox()
        {
            _EditBox.Visible = false;
        }

        private void _EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) HideEditBox();
            if (e.KeyCode != Keys.Enter || Grid.CurrentRowIndex < 0) return;
            DataRow row = Grid.DView[Grid.CurrentRowIndex].Row;
            DataColumn col = row.Table.Columns[_EditedColumns[0]];
            try
            {
                row[col] = col.DataType == typeof(decimal) ? Others.ConvertToDecimal(_EditBox.Text) : Convert.ChangeType(_EditBox.Text, col.DataType);
            }
            catch (FormatException)
            {
                Message.Warning("Zadaná hodnota není platné číslo.");
                return;
            }
            HideEditBox();
            Grid.Focus();
            if (EditValueEvent != null) EditValueEvent(this, Grid);
        }
    }
}
