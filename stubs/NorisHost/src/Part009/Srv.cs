// Stands in for the ERP application server: the dialog-page and entry events that 009 hooks.
using System;

namespace Noris.Srv
{
    public partial class NrsDynamicPage
    {
        public partial class SetControlParamsEventArgs : EventArgs
        {
            /// <summary>The control being set up.</summary>
            public Noris.UI.NrsDynPageControl Control { get; set; }
        }

        public delegate void SetControlParamsEventHandler(object sender, SetControlParamsEventArgs e);
    }

    public partial class NrsCowley
    {
        /// <summary>Raised when a control of the Cowley's dialog page is set up.</summary>
        public event NrsDynamicPage.SetControlParamsEventHandler SetControlParamsEvent;

        protected void OnSetControlParams(NrsDynamicPage.SetControlParamsEventArgs e) => SetControlParamsEvent?.Invoke(this, e);

        /// <summary>Sets up a control of the Cowley's dialog page.</summary>
        public virtual void SetControlParams(Noris.UI.NrsDynPageControl dpc) { }
    }

    /// <summary>How an entry was reset: added or reset in place.</summary>
    public enum ResetEntryType { Add, Reset }

    public partial class ResetEntryEventArgs : EventArgs
    {
    }

    public partial class DeleteEntryEventArgs : EventArgs
    {
        public Datastore ActualDs { get; set; }
        public int ActualRow { get; set; }
    }

    public partial class NrsInstance
    {
        /// <summary>Raised after an entry was deleted.</summary>
        public event EventHandler<DeleteEntryEventArgs> DeleteEntryAfterEvent;

        protected void OnResetEntryAfter(ResetEntryEventArgs e) => ResetEntryAfterEvent?.Invoke(this, e);

        protected void OnDeleteEntryAfter(DeleteEntryEventArgs e) => DeleteEntryAfterEvent?.Invoke(this, e);
    }
}
