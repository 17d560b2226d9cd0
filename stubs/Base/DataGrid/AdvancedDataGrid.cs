// Stands in for the client framework library Base: the data grid that shows, sorts and filters rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Base
{
    /// <summary>Relation of a column filter.</summary>
    public enum FilterOperator
    {
        EkvivalentniOperator,
        NaprostoNeEkvivalentniOperator,
        MenoSiRovnoOperator,
        MenoOperator,
        VetsiSiRovnoOperator,
        VetsiOperator,
        ObsahujeOperator,
        NeobsahujeOperator,
        ZacinaOperator,
        NezacinaOperator,
        BEGINNING = ZacinaOperator,
        CONTAINS = ObsahujeOperator
    }

    /// <summary>Filter and sort set on one grid column.</summary>
    public class ColumnFilterItem
    {
        public string ColumnName;
        public int ColumnIndex;
        public FilterOperator Operator;
        public object FilterValue;
        public SortingDirection Sort = SortingDirection.None;

        /// <summary>The condition as a DataView row filter; empty when there is no value.</summary>
        public string ToRowFilter()
        {
            if (FilterValue == null || FilterValue == DBNull.Value || FilterValue.ToString() == "") return string.Empty;
            string col = "[" + ColumnName.Replace("]", "\\]") + "]";
            string text = FilterValue.ToString().Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            string value = FilterValue is string ? "'" + FilterValue.ToString().Replace("'", "''") + "'"
                : FilterValue is DateTime ? "#" + ((DateTime)FilterValue).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#"
                : Convert.ToString(FilterValue, CultureInfo.InvariantCulture);
            string textCol = "CONVERT(" + col + ", 'System.String')";
            switch (Operator)
            {
                case FilterOperator.NaprostoNeEkvivalentniOperator: return col + " <> " + value;
                case FilterOperator.MenoSiRovnoOperator: return col + " <= " + value;
                case FilterOperator.MenoOperator: return col + " < " + value;
                case FilterOperator.VetsiSiRovnoOperator: return col + " >= " + value;
                case FilterOperator.VetsiOperator: return col + " > " + value;
                case FilterOperator.ObsahujeOperator: return textCol + " LIKE '*" + text + "*'";
                case FilterOperator.NeobsahujeOperator: return "NOT " + textCol + " LIKE '*" + text + "*'";
                case FilterOperator.ZacinaOperator: return textCol + " LIKE '" + text + "*'";
                case FilterOperator.NezacinaOperator: return "NOT " + textCol + " LIKE '" + text + "*'";
                default: return col + " = " + value;
            }
        }
    }

    /// <summary>
    /// A DataGrid over a DataView: column filters narrow the rows shown, a click on a column
    /// header sorts, and both are reported through OnRowFilter and OnColumnSort.
    /// </summary>
    public class AdvancedDataGrid : DataGrid
    {
        /// <summary>A column filter the rows cannot be filtered by (e.g. text for a number column).</summary>
        public class FilterException : Exception
        {
            public FilterException(string message, Exception inner) : base(message, inner) { }
        }

        public class RowFilterSortArgs : EventArgs
        {
            public readonly Dictionary<string, ColumnFilterItem> RowFilter;

            public RowFilterSortArgs(Dictionary<string, ColumnFilterItem> rowFilter)
            {
                RowFilter = rowFilter;
            }
        }

        public delegate void RowFilterSortHandler(RowFilterSortArgs e);

        public event RowFilterSortHandler OnColumnSort;
        public event RowFilterSortHandler OnRowFilter;

        public readonly Dictionary<string, ColumnFilterItem> ColumnFilterItems = new Dictionary<string, ColumnFilterItem>();

        private DataView _DView;
        private int _BoundRows;
        private HitTestInfo _HTI = HitTestInfo.Nowhere;

        public bool MultiSelect = false;

        public AdvancedDataGrid()
        {
            ReadOnly = true;
            CaptionVisible = false;
            AllowSorting = false;
        }

        public DataView DView
        {
            get { return _DView; }
            set
            {
                _DView = value;
                // The grid is read-only: without a row for new records Mono's grid does not try to edit an empty view when focused.
                if (_DView != null) _DView.AllowNew = false;
                RedrawWithFilter();
                DataSource = _DView;
            }
        }

        /// <summary>Where the last mouse press hit the grid.</summary>
        public HitTestInfo HTI
        {
            get { return _HTI; }
        }

        public int RowCount
        {
            get { return _DView == null ? 0 : _DView.Count; }
        }

        /// <summary>Values of the first column (the record numbers) of the rows shown.</summary>
        public ArrayList RecordNumbers()
        {
            ArrayList list = new ArrayList();
            if (_DView != null)
                foreach (DataRowView r in _DView)
                    if (r.Row[0] != DBNull.Value) list.Add(r.Row[0]);
            return list;
        }

        public List<int> GetSelectedRowsIndexes
        {
            get
            {
                List<int> list = new List<int>();
                for (int i = 0; i < RowCount; i++)
                    if (IsSelected(i)) list.Add(i);
                if (list.Count == 0 && CurrentRowIndex >= 0 && CurrentRowIndex < RowCount) list.Add(CurrentRowIndex);
                return list;
            }
        }

        /// <summary>Sets (or with a null value clears) the filter of a column and shows only matching rows.</summary>
        public void SetRowFilterColumn(string columnName, FilterOperator op, object value, bool raiseEvent)
        {
            if (string.IsNullOrEmpty(columnName)) return;
            ColumnFilterItem item;
            if (!ColumnFilterItems.TryGetValue(columnName, out item))
            {
                item = new ColumnFilterItem();
                item.ColumnName = columnName;
                if (_DView != null) item.ColumnIndex = _DView.Table.Columns.IndexOf(columnName);
                ColumnFilterItems.Add(columnName, item);
            }
            item.Operator = op;
            item.FilterValue = value;
            try
            {
                RedrawWithFilter();
            }
            catch (FilterException)
            {
                item.FilterValue = null;
                RedrawWithFilter();
                throw;
            }
            if (raiseEvent && OnRowFilter != null)
                OnRowFilter(new RowFilterSortArgs(ColumnFilterItems));
        }

        public void DeleteRowFilter()
        {
            ColumnFilterItems.Clear();
            RedrawWithFilter();
        }

        /// <summary>Applies the column filters and the sort to the rows shown.</summary>
        public void RedrawWithFilter()
        {
            if (_DView == null) return;
            // Mono's grid shows no rows added to its view after binding: a bound view whose rows changed since is bound again.
            bool changed = DataSource == _DView && RowCount != _BoundRows;
            List<string> conditions = new List<string>();
            string sort = string.Empty;
            foreach (ColumnFilterItem item in ColumnFilterItems.Values)
            {
                if (!_DView.Table.Columns.Contains(item.ColumnName)) continue;
                string c = item.ToRowFilter();
                if (c.Length > 0) conditions.Add("(" + c + ")");
                if (item.Sort != SortingDirection.None)
                    sort = "[" + item.ColumnName + "]" + (item.Sort == SortingDirection.Desc ? " DESC" : " ASC");
            }
            try
            {
                _DView.RowFilter = string.Join(" AND ", conditions.ToArray());
            }
            catch (EvaluateException ex)
            {
                _DView.RowFilter = string.Empty;
                throw new FilterException(ex.Message, ex);
            }
            _DView.Sort = sort;
            if (changed) Reinitialize(false);
            _BoundRows = RowCount;
        }

        /// <summary>Binds the view again so new table styles take effect.</summary>
        public void Reinitialize(bool keepPosition)
        {
            int row = CurrentRowIndex;
            DataSource = null;
            DataSource = _DView;
            if (keepPosition && row >= 0 && row < RowCount) CurrentRowIndex = row;
        }

        public static void SmazDataGrid(ref AdvancedDataGrid grid)
        {
            if (grid != null)
            {
                grid.DataSource = null;
                grid._DView = null;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _HTI = HitTest(e.X, e.Y);
            if (_HTI.Type == HitTestType.ColumnHeader && _DView != null && _HTI.Column >= 0)
            {
                string name = _DView.Table.Columns[_HTI.Column].ColumnName;
                ColumnFilterItem item;
                if (!ColumnFilterItems.TryGetValue(name, out item))
                {
                    item = new ColumnFilterItem();
                    item.ColumnName = name;
                    item.ColumnIndex = _HTI.Column;
                    item.FilterValue = null;
                    ColumnFilterItems.Add(name, item);
                }
                foreach (ColumnFilterItem other in ColumnFilterItems.Values)
                    if (other != item) other.Sort = SortingDirection.None;
                item.Sort = item.Sort == SortingDirection.Asc ? SortingDirection.Desc : SortingDirection.Asc;
                RedrawWithFilter();
                if (OnColumnSort != null) OnColumnSort(new RowFilterSortArgs(ColumnFilterItems));
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!MultiSelect && _HTI.Type == HitTestType.Cell && _HTI.Row >= 0)
                Select(_HTI.Row);
        }
    }

    /// <summary>Operator choice and value box of a column filter.</summary>
    public class FilterBox : UserControl
    {
        /// <summary>Operator given to text columns (set from the server configuration).</summary>
        public static FilterOperator DefaultStringOperator = FilterOperator.BEGINNING;

        private readonly ComboBox _Operator = new ComboBox();
        private readonly TextBox _Value = new TextBox();
        private Type _DataType = typeof(string);

        /// <summary>Raised when the box changes its height (the desktop shows no calendar of its own).</summary>
        public event EventHandler OnCalendarShowHide;

        public FilterBox()
        {
            _Operator.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (FilterOperator op in new FilterOperator[] { FilterOperator.EkvivalentniOperator, FilterOperator.NaprostoNeEkvivalentniOperator,
                FilterOperator.MenoOperator, FilterOperator.MenoSiRovnoOperator, FilterOperator.VetsiOperator, FilterOperator.VetsiSiRovnoOperator,
                FilterOperator.ZacinaOperator, FilterOperator.NezacinaOperator, FilterOperator.ObsahujeOperator, FilterOperator.NeobsahujeOperator })
                _Operator.Items.Add(op);
            _Operator.Width = 60;
            _Operator.Dock = DockStyle.Left;
            _Value.Dock = DockStyle.Fill;
            _Value.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            _Value.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
            Controls.Add(_Value);
            Controls.Add(_Operator);
            Height = _Value.Height;
            Operator = DefaultStringOperator;
        }

        public FilterOperator Operator
        {
            get { return _Operator.SelectedItem == null ? FilterOperator.EkvivalentniOperator : (FilterOperator)_Operator.SelectedItem; }
            set { _Operator.SelectedItem = value; }
        }

        /// <summary>The value typed, converted to the column's type; null when empty or not convertible.</summary>
        public object Value
        {
            get
            {
                if (string.IsNullOrEmpty(_Value.Text)) return null;
                if (_DataType == typeof(string)) return _Value.Text;
                try { return Convert.ChangeType(_Value.Text, _DataType); }
                catch (FormatException) { return null; }
                catch (InvalidCastException) { return null; }
                catch (OverflowException) { return null; }
            }
            set { _Value.Text = value == null ? string.Empty : value.ToString(); }
        }

        /// <summary>Text columns start with the default text operator, others with equality.</summary>
        public void SetFilterDataType(Type type)
        {
            _DataType = type;
            Operator = type == typeof(string) ? DefaultStringOperator : FilterOperator.EkvivalentniOperator;
            if (OnCalendarShowHide != null) OnCalendarShowHide(this, EventArgs.Empty);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _Value.Focus();
        }
    }
}
