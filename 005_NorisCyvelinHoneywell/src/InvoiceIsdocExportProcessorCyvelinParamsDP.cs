using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Invoice;

namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// Parametry exportu ISDOC.
    /// </summary>
    public class InvoiceIsdocExportProcessorCyvelinParamsDP : InvoiceIsdocExportProcessorParamsDP { }
}
