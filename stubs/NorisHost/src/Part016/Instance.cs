// Stands in for the ERP application server: the form's data container, which raises the form's change events for what it writes.
using System;
using System.Globalization;

namespace Noris.Srv
{
    public partial class NrsInstance
    {
        /// <summary>Writes an item as the form does: ItemChangedBefore may change the value, ItemChangedAfter and the extenders follow.</summary>
        internal void WriteItem(Datastore ds, int row, string item, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            ItemChangedEventArgs e = new ItemChangedEventArgs { ActualDs = ds, ActualRow = row, ActualItem = item, NewValue = text };
            ItemChangedBefore(e);
            ds.SetItem(row, item, e.NewValue == text ? value : e.NewValue);
            ItemChangedAfter(e);
            ItemChangedAfterEvent?.Invoke(this, e);
        }

        /// <summary>Writes a relation as the form does: RelationChangedAfter and the extenders follow (no record: InsertMode false).</summary>
        internal void WriteRelation(Datastore ds, int row, string columnName, int? recordNumber)
        {
            int old = ds.GetItemInt32(row, columnName, 0);
            ds.SetItem(row, columnName, recordNumber);
            ChangeRelation(new RelationChangedEventArgs
            {
                RelationData = new RelationDataInfo { RelationColumnName = columnName },
                ActualDs = ds,
                ActualRow = row,
                InsertMode = recordNumber.GetValueOrDefault() != 0,
                NewValue = recordNumber ?? 0,
                OldValue = old
            });
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The data of an instance's form: as the host's, it has every column of the class, so a column not yet written reads as null.</summary>
    internal sealed class FormStore : Datastore
    {
        public FormStore() { }

        public FormStore(string tableName) : base(tableName) { }

        protected override object GetValue(int row, string columnName) => Columns.Contains(columnName) ? base.GetValue(row, columnName) : DBNull.Value;

        internal static Datastore From(Datastore stored)
        {
            FormStore store = new FormStore(stored.TableName);
            store.Merge(stored);
            return store;
        }
    }
}
