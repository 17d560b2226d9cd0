// Stands in for the ERP application server: ServiceGate browse requests (template data of a folder), answered from the stand-in's database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.WS.ServiceGate
{
    public enum BrowseType { Template, Default }
    public enum SortingDirection { Ascending, Descending }
    public enum LikeOperator { StartsWith, NotStartsWith, Contains, NotContains }
    public enum CompareOperator { EqualTo, NotEqual, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo }

    public partial class BrowseId
    {
        public BrowseId(BrowseType type, int number) { Type = type; Number = number; }
        public BrowseType Type { get; }
        public int Number { get; }
    }

    public partial class FilterDefinition
    {
        public FilterDefinition(int classNumber) { ClassNumber = classNumber; }
        public int ClassNumber { get; }
        public List<string> Expressions { get; } = new List<string>();
        public void AddExpressionCondition(string expression) => Expressions.Add(expression);
    }

    public partial class Filter
    {
        public Filter() { }
        public Filter(int filterNumber, int folderNumber) { FilterNumber = filterNumber; FolderNumber = folderNumber; }
        public int FilterNumber { get; }
        public int FolderNumber { get; }
        public FilterDefinition Definition { get; set; }
    }

    public partial class BrowseRetrievalBounds
    {
        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
    }

    public abstract partial class FilterCondition
    {
        public abstract bool Matches(object value);
    }

    public partial class LikeCondition : FilterCondition
    {
        public LikeCondition(LikeOperator op, string value) { Operator = op; Value = value ?? ""; }
        public LikeOperator Operator { get; }
        public string Value { get; }

        public override bool Matches(object value)
        {
            string text = Convert.ToString(value) ?? "";
            switch (Operator)
            {
                case LikeOperator.StartsWith: return text.StartsWith(Value, StringComparison.CurrentCultureIgnoreCase);
                case LikeOperator.NotStartsWith: return !text.StartsWith(Value, StringComparison.CurrentCultureIgnoreCase);
                case LikeOperator.Contains: return text.IndexOf(Value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                default: return text.IndexOf(Value, StringComparison.CurrentCultureIgnoreCase) < 0;
            }
        }
    }

    public partial class CompareCondition : FilterCondition
    {
        public CompareCondition(CompareOperator op, object value) { Operator = op; Value = value; }
        public CompareOperator Operator { get; }
        public object Value { get; }

        public override bool Matches(object value)
        {
            int c = value == null || value is DBNull ? (Value == null ? 0 : -1) : Comparer<object>.Default.Compare(Convert.ChangeType(value, Value.GetType()), Value);
            switch (Operator)
            {
                case CompareOperator.EqualTo: return c == 0;
                case CompareOperator.NotEqual: return c != 0;
                case CompareOperator.LessThan: return c < 0;
                case CompareOperator.LessThanOrEqualTo: return c <= 0;
                case CompareOperator.GreaterThan: return c > 0;
                default: return c >= 0;
            }
        }
    }

    public partial class RowFilterItem
    {
        public RowFilterItem(string columnName, FilterCondition condition) { ColumnName = columnName; Condition = condition; }
        public string ColumnName { get; }
        public FilterCondition Condition { get; }
    }

    public partial class RowFilter
    {
        public List<RowFilterItem> FilterItems { get; } = new List<RowFilterItem>();
    }

    public partial class BrowseSortColumn
    {
        public BrowseSortColumn(string columnName, SortingDirection direction) { ColumnName = columnName; Direction = direction; }
        public string ColumnName { get; }
        public SortingDirection Direction { get; }
    }

    public partial class BrowseSortOrder
    {
        public List<BrowseSortColumn> SortColumns { get; } = new List<BrowseSortColumn>();
    }

    public partial class BrowseColumnInfo
    {
        public string ColumnName { get; set; }
        public string HeaderText { get; set; }
    }

    public partial class BrowseColumnInfoList : List<BrowseColumnInfo>
    {
        public int IndexOf(string columnName) => FindIndex(c => c.ColumnName == columnName);
    }

    public partial class BrowseData
    {
        public DataTable MainTable { get; set; }
    }

    public partial class BrowseResponse
    {
        public BrowseData Data { get; } = new BrowseData();
        public BrowseColumnInfoList ColumnsInfo { get; } = new BrowseColumnInfoList();
        public int TotalRowCount { get; set; }
    }

    /// <summary>
    /// A browse of a folder's template. The stand-in keeps no templates: the rows are those
    /// registered (NorisHost.Database.AddRows) for the statement "BROWSE FOLDER f TEMPLATE t FILTER n",
    /// with the expression conditions as parameters; the row filter, sort order and bounds are
    /// then applied to them as the host applies them.
    /// </summary>
    public partial class BrowseRequest
    {
        public BrowseRequest(int folderNumber, BrowseId id) { FolderNumber = folderNumber; Id = id; }
        public int FolderNumber { get; }
        public BrowseId Id { get; }
        public Filter Filter { get; set; }
        public BrowseRetrievalBounds Bounds { get; set; }
        public RowFilter RowFilter { get; set; }
        public BrowseSortOrder SortOrder { get; set; }
        public bool IncludeTotalRowCount { get; set; }
        public bool IncludeColumnInfo { get; set; }

        public BrowseResponse Process(Noris.Srv.ServiceGate.ServiceGateProcessor processor)
        {
            string statement = "BROWSE FOLDER " + FolderNumber + " TEMPLATE " + Id.Number + " FILTER " + (Filter?.FilterNumber ?? 0)
                + string.Concat((Filter?.Definition?.Expressions ?? new List<string>()).Select(e => " AND " + e));
            DataTable rows = NorisHost.Database.Query(statement, null);
            DataView view = new DataView(rows);
            IEnumerable<DataRowView> selected = view.Cast<DataRowView>();
            foreach (RowFilterItem item in RowFilter?.FilterItems ?? new List<RowFilterItem>())
                selected = selected.Where(r => item.Condition.Matches(r[item.ColumnName])).ToList();
            List<DataRowView> list = selected.ToList();
            foreach (BrowseSortColumn column in Enumerable.Reverse(SortOrder?.SortColumns ?? new List<BrowseSortColumn>()))
                list = (column.Direction == SortingDirection.Descending ? list.OrderByDescending(r => r[column.ColumnName]) : list.OrderBy(r => r[column.ColumnName])).ToList();

            var response = new BrowseResponse { TotalRowCount = list.Count };
            DataTable main = rows.Clone();
            int lower = Bounds != null && Bounds.LowerBound > 0 ? Bounds.LowerBound : 1;
            int upper = Bounds != null && Bounds.UpperBound > 0 ? Bounds.UpperBound : list.Count;
            for (int i = lower - 1; i < Math.Min(upper, list.Count); i++)
                main.ImportRow(list[i].Row);
            response.Data.MainTable = main;
            foreach (DataColumn column in rows.Columns)
                response.ColumnsInfo.Add(new BrowseColumnInfo { ColumnName = column.ColumnName, HeaderText = string.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.Caption });
            return response;
        }
    }
}
