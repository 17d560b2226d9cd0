/*
 * Hooks the document-realization function at two points: a check before the run and an update
 * before the document is written. Register keeps a weak reference and subscribes both handlers.
 * Each handler reads the WMS function and the podklad from the first master row of the WMS
 * document. It resolves the function's base type and reference, then dispatches on each.
 */
namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    /// <summary>
    /// Extenders for Cowley of type NrsFunction of function 1186276 Vychystávání výdejky
    /// </summary>
    internal class RealizaceDokladuWmsFuncExt : IFunctionExtender
    {
        private WeakReference __Cwl = null;

        /// <summary>
        /// Null once the function object is collected or is not a RealizaceDokladuCwl.
        /// </summary>
        private RealizaceDokladuCwl _Cwl => __Cwl?.Target is RealizaceDokladuCwl target ? target : null;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new(sender);

            _Cwl.UpdateBeforeDocumentEvent += this._Cwl_UpdateBeforeDocumentEvent;
            _Cwl.CheckBeforeRunEvent += this._Cwl_CheckBeforeRunEvent;
        }

        private void _Cwl_CheckBeforeRunEvent(object sender, RealizaceDokladuCwl.CheckBeforeRunEventArgs e)
        {
            // Row 0 of the document master supplies the WMS function number.
            int wms_func = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce");
            // The base standard function is taken from the store's info for that number, so custom
            // functions dispatch by their base type.
            WMSFunkce baseFunc = (WMSFunkce)Cyvelin.WMS.Stores.WmsFunkce.GetInfo(wms_func).BaseFce;
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad"); //lcs.wms_zasilka_22
            // The reference separates individual customised functions that share one base type.
            string reference = SqlSelect.GetReference(wms_func);
            switch (baseFunc)
            {
                case WMSFunkce.PrijemZbozi:
                    break;

                default:
                    break;
            }

            switch (reference)
            {
                case "":
                    break;
            }
        }

        private void _Cwl_UpdateBeforeDocumentEvent(object sender, RealizaceDokladuCwl.UpdateBeforeDocumentEventArgs e)
        {
            int wms_func = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce");
            // The same three values as in the pre-run check are derived here again, for use at the
            // update stage.
            WMSFunkce baseFunc = (WMSFunkce)Cyvelin.WMS.Stores.WmsFunkce.GetInfo(wms_func).BaseFce;
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad"); //lcs.wms_zasilka_22
            string reference = SqlSelect.GetReference(wms_func);
            switch (baseFunc)
            {
                case WMSFunkce.PrijemZbozi:
                    break;

                default:
                    break;
            }

            switch (reference)
            {
                case "":
                    break;
            }
        }
    }
}
