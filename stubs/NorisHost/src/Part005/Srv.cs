// Stands in for the ERP application server: the cowley, instance, ISDOC export and warehouse function members that 005 calls.
using System;
using System.Xml;
using Noris.Srv;

namespace Noris.Srv
{
    public partial class ResetEntryEventArgs : EventArgs
    {
        public ResetEntryEventArgs(int actualRow) { ActualRow = actualRow; }

        /// <summary>The entry row just created.</summary>
        public int ActualRow { get; }
    }

    public delegate void ResetEntryEventHandler(object sender, ResetEntryEventArgs e);

    public partial class NrsInstance
    {
        /// <summary>Raised after a new entry row has been created and reset to its defaults.</summary>
        public event ResetEntryEventHandler ResetEntryAfterEvent;
    }

    public partial class ApplyParametersEventArgs : EventArgs
    {
        public ApplyParametersEventArgs(RecordId functionParametersId) { FunctionParametersId = functionParametersId; }

        /// <summary>The saved function parameters the user applied.</summary>
        public RecordId FunctionParametersId { get; }
    }

    public partial class NrsCowley
    {
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
        protected virtual void ApplyParametersAfter(ApplyParametersEventArgs eArgs) { }
    }
}

namespace Noris.LCS.Invoice
{
    public partial class IsdocRecordExportAfterEventArgs : EventArgs
    {
        public IsdocRecordExportAfterEventArgs(NrsInstance recordInstance, XmlDocument recordDocument)
        {
            RecordInstance = recordInstance;
            RecordDocument = recordDocument;
        }

        /// <summary>The invoice being exported.</summary>
        public NrsInstance RecordInstance { get; }
        /// <summary>The ISDOC document written for it.</summary>
        public XmlDocument RecordDocument { get; }
    }

    /// <summary>Writes an invoice as an ISDOC document; subclasses amend the document afterwards.</summary>
    public partial class InvoiceIsdocExportProcessor
    {
        public virtual void ExportAfter(IsdocRecordExportAfterEventArgs e) { }
    }

    /// <summary>The parameter page of the ISDOC export.</summary>
    public partial class InvoiceIsdocExportProcessorParamsDP { }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>The warehouse function that issues follow-up requisitions from documents.</summary>
    public partial class SklPohybFncVystavPopt : NrsCowley { }
}
