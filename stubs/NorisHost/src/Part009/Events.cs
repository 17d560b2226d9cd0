// Stands in for the ERP application server: the instance and Cowley events that 009's extenders hook.
using System;

namespace Noris.Srv
{
    public partial class NrsInstance
    {
        /// <summary>Raised when the items whose changes are reported are registered.</summary>
        public event RegisterItemChangeEventHandler RegisterItemChangeEvent;

        /// <summary>Raised when a button of an item is clicked on the form.</summary>
        public event EventHandler<ItemButtonClickedEventArgs> ItemButtonClickedEvent;

        /// <summary>Raised when the lookup data of a relation are prepared.</summary>
        public event EventHandler<RelationDataEventArgs> RelationDataEvent;

        /// <summary>Raised when a drop-down of the form asks for its code table.</summary>
        public event EventHandler<Noris.UI.DataForm.CodeTableEventArgs> FormCodeTableEvent;

        protected void OnRegisterItemChange(RegisterItemChangeEventArgs e) => RegisterItemChangeEvent?.Invoke(this, e);
        protected void OnItemButtonClicked(ItemButtonClickedEventArgs e) => ItemButtonClickedEvent?.Invoke(this, e);
        protected void OnRelationData(RelationDataEventArgs e) => RelationDataEvent?.Invoke(this, e);
        protected void OnFormCodeTable(Noris.UI.DataForm.CodeTableEventArgs e) => FormCodeTableEvent?.Invoke(this, e);
    }

    public partial class NrsCowley
    {
        public delegate void InitEventHandler(object sender, InitEventArgs e);

        /// <summary>Raised when the Cowley is initialised.</summary>
        public event InitEventHandler InitEvent;

        /// <summary>Raised after a relation's value changed on the Cowley's page.</summary>
        public event RelationChangedEventHandler RelationChangedAfterEvent;

        protected void OnInit(InitEventArgs e) => InitEvent?.Invoke(this, e);
        protected void OnRelationChangedAfter(RelationChangedEventArgs e) => RelationChangedAfterEvent?.Invoke(this, e);
    }
}
