// Stands in for the ERP application server: form events of record instances used by the barcode part (Noris.Srv), and form protection (Noris.LCS.Base.Globals).
using System;
using System.Collections.Generic;
using System.Data;

namespace Noris.Srv
{
    public partial class FormDataChangedEventArgs : EventArgs { }

    /// <summary>An item of the form changed; NewValue may be changed by the handler before it is stored.</summary>
    public partial class ItemChangedEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
        public string NewValue { get; set; }
    }

    public partial class ItemButtonClickedEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
    }

    /// <summary>The items whose change the instance wants to hear of.</summary>
    public partial class RegisterItemChangeEventArgs : EventArgs
    {
        public List<string> ItemNames { get; } = new List<string>();

        public void AddItemNames(string[] names) => ItemNames.AddRange(names);
    }

    /// <summary>The relation being filled and the filter of the lookup that offers its records.</summary>
    public partial class RelationFillEventArgs
    {
        public RelationData RelationData { get; set; } = new RelationData();
        public ObjectMetaData Omd { get; } = new ObjectMetaData();
    }

    public partial class RelationData
    {
        public int RelationNumber { get; set; }
    }

    public partial class ObjectMetaData
    {
        public BrowseData BrowseData { get; } = new BrowseData();
    }

    public partial class BrowseData
    {
        public BigFilter BigFilter { get; } = new BigFilter();
    }

    /// <summary>The conditions of a lookup, as "column operator value" texts.</summary>
    public partial class BigFilter
    {
        public List<string> Conditions { get; } = new List<string>();

        public void AddFilterRelation(int level, int relationNumber, string column, string op, object value) =>
            Conditions.Add(column + " " + op + " " + Format.ToSql(value) + " (relation " + relationNumber + ")");
    }

    /// <summary>The form showing a data store; the stand-in keeps the item that has the focus.</summary>
    public partial class DataForm
    {
        public string FocusedItem { get; private set; }

        public void ItemFocus(string table, int row, string item) => FocusedItem = item;

        public void ItemFocus(int row, string item) => FocusedItem = item;
    }

    public partial class Datastore
    {
        private DataForm _Form;

        public DataForm Form => _Form ?? (_Form = new DataForm());

        /// <summary>The columns the form protects (FormProtectDatastore).</summary>
        public List<string> ProtectedColumns { get; } = new List<string>();

        public static decimal GetItemDecimal(DataRow row, string columnName, decimal defaultValue) => GetItem(row, columnName, defaultValue);

        /// <summary>Copies the row into target at the index given (the row there moves down).</summary>
        public void CopyRow(int row, Datastore target, int targetRow)
        {
            DataRow copy = target.NewRow();
            copy.ItemArray = Rows[row].ItemArray;
            target.Rows.InsertAt(copy, targetRow);
        }
    }

    public partial interface INrsInstance
    {
        void Duplicate();
    }

    public partial class NrsInstance
    {
        /// <summary>Makes the loaded record a new, unsaved copy of itself.</summary>
        public void Duplicate()
        {
            int source = RecordNumber;
            RecordNumber = 0;
            DuplicateEventArgs e = new DuplicateEventArgs { SourceRecordNumber = source };
            DuplicateAfter(e);
            DuplicateAfterEvent?.Invoke(this, e);
        }

        /// <summary>The user changed an item of the form to value, as the host's form does.</summary>
        public void ChangeItem(string item, string value)
        {
            ItemChangedEventArgs e = new ItemChangedEventArgs { ActualItem = item, NewValue = value };
            ItemChangedBefore(e);
            Master.SetItem(0, item, e.NewValue);
            ItemChangedAfter(e);
        }

        /// <summary>The form asks for the lookup of a relation; returns its filter.</summary>
        public BigFilter FillRelation(int relationNumber)
        {
            RelationFillEventArgs e = new RelationFillEventArgs { RelationData = new RelationData { RelationNumber = relationNumber } };
            RelationFill(e);
            return e.Omd.BrowseData.BigFilter;
        }

        protected virtual void FormDataChanged(FormDataChangedEventArgs e) { }
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
        protected virtual void ItemChangedBefore(ItemChangedEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }
        protected virtual void ItemButtonClicked(ItemButtonClickedEventArgs e) { }
        protected virtual void RelationFill(RelationFillEventArgs e) { }
    }
}

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
        /// <summary>Protects every column of the data store on the form except those named.</summary>
        public static void FormProtectDatastore(Noris.Srv.Datastore ds, Noris.Srv.StringArray exceptColumns)
        {
            ds.ProtectedColumns.Clear();
            foreach (DataColumn column in ds.Columns)
                if (!exceptColumns.Contains(column.ColumnName))
                    ds.ProtectedColumns.Add(column.ColumnName);
        }
    }
}
