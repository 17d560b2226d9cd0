/*
 * Hooks two events of the goods-info function: one for fetching goods information and one for
 * choosing the storage item. Register holds the function object only through a weak reference and
 * subscribes both handlers. Each handler dispatches on the WMS function, using its standard type
 * or its record reference.
 */
namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    /// <summary>
    /// Extenders for Cowley of type NrsFunction of function 1186273 Uložení zboží
    /// </summary>
    public class GetZboziInfoFuncExt : IFunctionExtender
    {
        private WeakReference __Cwl = null;

        /// <summary>
        /// Yields null once the weakly held function object is gone or has a different type.
        /// </summary>
        private GetZboziInfoCwl _Cwl => __Cwl?.Target is GetZboziInfoCwl target ? target : null;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new(sender);
            _Cwl.GetZboziInfoEvent += this._Cwl_GetZboziInfoEvent;
            _Cwl.SkladPolozkaEvent += this._Cwl_SkladPolozkaEvent;
        }

        /// <summary>
        /// skladPolozka is passed by ref, so an assignment in a branch changes the storage item the
        /// function uses.
        /// </summary>
        private void _Cwl_SkladPolozkaEvent(object sender, ref int skladPolozka, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            int funkceWMS = e.FunkceWms;
            // Unlike the data extender, no check for a positive function number precedes this
            // lookup.
            string reference = SqlSelect.GetReference(funkceWMS);
            switch (reference)
            {
                case "":
                    break;

                default:
                    break;
            }
        }

        private void _Cwl_GetZboziInfoEvent(object sender, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            // The standard function type is dispatched first, and the specific function's
            // reference second.
            switch (e.FunkceWmsStandard)
            {
                case WMSFunkce.PrijemZbozi:
                    break;

                default:
                    break;
            }

            string reference = SqlSelect.GetReference(e.FunkceWms);
            switch (reference)
            {
                case "":
                    break;

                default:
                    break;
            }
        }
    }
}
