// Stands in for the ERP application server: the form-event argument members that 009 reads.
namespace Noris.Srv
{
    public partial class ItemButtonClickedEventArgs
    {
        public Datastore ActualDs { get; set; }
        public int ActualRow { get; set; }
    }

    public partial class RegisterItemChangeEventArgs
    {
        /// <summary>The data store whose items are being registered.</summary>
        public Datastore ActualDs { get; set; }
    }

    public partial class RelationDataEventArgs
    {
        public int ActualRow { get; set; }
        /// <summary>The text typed into the relation's cell.</summary>
        public string NewValue { get; set; }
        public bool IsCalledFromClient { get; set; }
    }

    public partial class RelationFillEventArgs
    {
        /// <summary>The text typed into the relation's cell.</summary>
        public string NewValue { get; set; }
    }

    public partial class ItemChangedEventArgs
    {
        /// <summary>The new value as the database holds it.</summary>
        public object NewDbValue { get; set; }
    }

    public partial class RelationChangedEventArgs
    {
        public string ActualItem { get; set; }
    }
}
