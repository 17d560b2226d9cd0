/*
 * Lets the data-retrieval function's SELECT be adjusted per code and per WMS function. Register
 * keeps only a weak reference to the function object and subscribes to its GetSelectEvent. The
 * handler then passes back whatever SQL its branches leave.
 */
namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    /// <summary>
    /// Extenders for Cowley of type NrsFunction of function 1186275 Data from WMS
    /// </summary>
    public class GetDataFuncExt : IFunctionExtender
    {
        private WeakReference __Cwl = null;

        /// <summary>
        /// Yields null once the target has been collected or is not a GetDataCwl.
        /// </summary>
        private GetDataCwl _Cwl => __Cwl?.Target is GetDataCwl target ? target : null;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new(sender);

            _Cwl.GetSelectEvent += this._Cwl_GetSelectEvent;
        }

        private void _Cwl_GetSelectEvent(object sender, GetDataCwl.GetSelectEventHandlerArgs e)
        {
            string reference = "";
            WMSFunkce baseFunc = WMSFunkce.None;
            // When FunkceWms is 0 or negative, reference stays "" and baseFunc stays None, so the
            // "" branch below also covers a missing function.
            if (e.FunkceWms > 0)
            {
                baseFunc = (WMSFunkce)Cyvelin.WMS.Stores.WmsFunkce.GetInfo(e.FunkceWms).BaseFce;
                reference = SqlSelect.GetReference(e.FunkceWms);
            }
            string sql = e.Sql;
            switch (e.Code)
            {
                case "ZBOZI_VNITROSKLAD":
                    {
                        switch (reference)
                        {
                            case "":
                                break;
                        }

                        break;
                    }

                default:
                    break;
            }

            // The local copy is written back, so any edit made to sql in a branch replaces the
            // query.
            e.Sql = sql;
        }
    }
}
