// Stands in for the ERP application server: the warehouse postings' events and their arguments that 009 hooks.
using System;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    public partial class WhDocFncRealizeBaseCwl
    {
        /// <summary>The document being posted.</summary>
        public partial class DocumentToRealize
        {
            public int RecordNumber { get; set; }
            public string MasterTyp { get; set; }
            /// <summary>Only some entries are posted (EntryNumbersToRealize).</summary>
            public bool RealizeOnlyEntries { get; set; }
        }

        public partial class ActionsAfterRealizeEventArgs : EventArgs
        {
            public IWhdInst Inst { get; set; }
            public DocumentToRealize DocToReal { get; set; }
        }

        /// <summary>Raised after the document is posted, before the follow-up actions end.</summary>
        public event EventHandler<ActionsAfterRealizeEventArgs> ActionsAfterRealizeAfterEvent;

        protected void OnActionsAfterRealizeAfter(ActionsAfterRealizeEventArgs e) => ActionsAfterRealizeAfterEvent?.Invoke(this, e);
    }

    /// <summary>The host's posting of an internal transfer.</summary>
    public partial class WhIntTransFncRealizeCwl : NrsCowley
    {
        public partial class RealizeAfterEventArgs : EventArgs
        {
            public WhDocFncRealizeBaseCwl.DocumentToRealize DocumentToReal { get; set; }
        }

        /// <summary>Raised after the internal transfer is posted.</summary>
        public event EventHandler<RealizeAfterEventArgs> RealizeAfterEvent;

        protected void OnRealizeAfter(RealizeAfterEventArgs e) => RealizeAfterEvent?.Invoke(this, e);
    }

    /// <summary>The host's function object that posts internal transfers.</summary>
    public partial class uo_vnitro_sk_fnc_realizace_srv : WhIntTransFncRealizeCwl
    {
    }

    /// <summary>The host's function that splits warehouse entries by their breakdowns.</summary>
    public partial class SklPohybFncRozdelitPoRozpadechCowley : NrsCowley
    {
        public partial class FillDsRozpadyEventArgs : EventArgs
        {
            /// <summary>The breakdown rows offered for the split.</summary>
            public Datastore dsRozpady { get; set; }
        }

        /// <summary>Raised after the breakdown rows are read.</summary>
        public event EventHandler<FillDsRozpadyEventArgs> FillDsRozpadyAfterEvent;

        protected void OnFillDsRozpadyAfter(FillDsRozpadyEventArgs e) => FillDsRozpadyAfterEvent?.Invoke(this, e);
    }
}

namespace Noris.LCS.Shared
{
    public partial class SklPohybNavDokl
    {
        public partial class RelatedDocumentUpdateEventArgs : EventArgs
        {
            /// <summary>The follow-up document about to be saved.</summary>
            public INrsInstance RelatedDocumentInst { get; set; }
        }

        /// <summary>Raised before the follow-up document is saved.</summary>
        public event EventHandler<RelatedDocumentUpdateEventArgs> RelatedDocumentUpdateBeforeEvent;

        protected void OnRelatedDocumentUpdateBefore(RelatedDocumentUpdateEventArgs e) => RelatedDocumentUpdateBeforeEvent?.Invoke(this, e);
    }
}

namespace Noris.LCS.Manufacturing
{
    /// <summary>The host's posting of production order operations.</summary>
    public partial class RealizationCwl : NrsCowley
    {
        public partial struct ProductOrderCostsCustomCostWorkplaceArgs
        {
            public int OperationReport { get; set; }
            /// <summary>A cost set by an extender in place of the workplace's own.</summary>
            public decimal CustomCost { get; set; }
        }

        public delegate void ProductOrderCostsCustomCostWorkplaceHandler(object sender, ref ProductOrderCostsCustomCostWorkplaceArgs e);

        /// <summary>Raised when the workplace cost of an operation report is counted.</summary>
        public event ProductOrderCostsCustomCostWorkplaceHandler ProductOrderCostsCustomCostWorkplace;

        protected void OnProductOrderCostsCustomCostWorkplace(ref ProductOrderCostsCustomCostWorkplaceArgs e) => ProductOrderCostsCustomCostWorkplace?.Invoke(this, ref e);
    }
}

namespace Noris.LCS.Invoice
{
    /// <summary>The host's function that issues a received invoice from an issued one.</summary>
    public partial class VystavitFDzFVCwl : NrsCowley
    {
        public partial class InvoiceInUpdateBeforeEventArgs : EventArgs
        {
            public INrsInstance InvoiceInInstance { get; set; }
            public INrsInstance InvoiceOutInstance { get; set; }
        }

        /// <summary>Raised before the received invoice is saved.</summary>
        public event EventHandler<InvoiceInUpdateBeforeEventArgs> onInvoiceInUpdateBeforeEvent;

        protected void OnInvoiceInUpdateBefore(InvoiceInUpdateBeforeEventArgs e) => onInvoiceInUpdateBeforeEvent?.Invoke(this, e);
    }
}
