/*
 * Attaches a handler to the barcode-parsing function that runs before each barcode is parsed. The
 * function object is held weakly and reached through _Cwl.
 */
namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    /// <summary>
    /// Extenders for Cowley of type NrsFunction of function 1186247 Parsování Čárového kódu
    /// </summary>
    public class ParsovaniCarovehoKoduFuncExt : IFunctionExtender
    {
        private WeakReference __Cwl = null;

        /// <summary>
        /// Returns null if the referenced object was collected or is not a
        /// ParsovaniCarovehoKoduCwl.
        /// </summary>
        private ParsovaniCarovehoKoduCwl _Cwl => __Cwl?.Target is ParsovaniCarovehoKoduCwl target ? target : null;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new(sender);

            _Cwl.BeforeBarCodeParseEvent += this._Cwl_BeforeBarCodeParseEvent;
        }

        private void _Cwl_BeforeBarCodeParseEvent(object sender, ParsovaniCarovehoKoduCwl.BeforeBarCodeParseArgs e)
        {
        }
    }
}
