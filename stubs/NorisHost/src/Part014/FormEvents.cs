// Stands in for the ERP application server: the form events of an instance and their arguments (Noris.Srv).
using System;
using System.Collections.Generic;

namespace Noris.Srv
{
    /// <summary>Side of a dynamic relation.</summary>
    public enum RelationSide { Left, Right, LeftSide = Left, RightSide = Right }

    public partial class FormDataChangedEventArgs : EventArgs { }

    /// <summary>The relation a form item or a picker is about.</summary>
    public partial class RelationDataInfo
    {
        public string RelationColumnName { get; set; }
        public int RelationNumber { get; set; }
    }

    /// <summary>What a relation picker shows (its browse and filter).</summary>
    public partial class OpenMultiData
    {
        public Noris.Kernel.OpenBrowseData BrowseData { get; set; } = new Noris.Kernel.OpenBrowseData(0, 0);
    }

    public partial class RelationFillEventArgs
    {
        public RelationDataInfo RelationData { get; set; } = new RelationDataInfo();
        public OpenMultiData Omd { get; set; } = new OpenMultiData();
    }

    public partial class RelationChangedEventArgs : EventArgs
    {
        public RelationDataInfo RelationData { get; set; } = new RelationDataInfo();
        public Datastore ActualDs { get; set; }
        /// <summary>Whether a relation was set (true) or removed (false).</summary>
        public bool InsertMode { get; set; }
        public int NewValue { get; set; }
    }

    public partial class RelationDataEventArgs : EventArgs
    {
        public Datastore ActualDs { get; set; }
        public string RelationColumnName { get; set; }
        public int RelationNumber { get; set; }
        /// <summary>The folder the picker offers records from.</summary>
        public int FolderNumber { get; set; }
    }

    public partial class ItemChangedEventArgs : EventArgs
    {
        public Datastore ActualDs { get; set; }
        public int ActualRow { get; set; }
        public string ActualItem { get; set; }
    }

    /// <summary>The items whose changes raise ItemChangedAfter.</summary>
    public partial class RegisterItemChangeEventArgs : EventArgs
    {
        public List<string> ItemNames { get; } = new List<string>();

        public void AddItemNames(IEnumerable<string> names) => ItemNames.AddRange(names);
    }

    public partial class NrsInstance
    {
        protected virtual void FormDataChanged(FormDataChangedEventArgs e) { }
        protected virtual void RelationFill(RelationFillEventArgs e) { }
        protected virtual void RelationChangedAfter(RelationChangedEventArgs e) { }
        protected virtual void RelationData(RelationDataEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
    }
}
