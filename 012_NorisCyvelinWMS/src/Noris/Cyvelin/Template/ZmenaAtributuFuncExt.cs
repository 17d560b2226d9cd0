/*
 * Reacts to validation of each entry on the attribute-change function. Register weakly references
 * the function object and subscribes to ValidatedEvent. The handler reads the entry's key and
 * text, and the WMS function number from the tab page's function. It branches first on the key
 * alone, then on the function reference combined with the key.
 */
namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    using Swift;

    /// <summary>
    /// Extenders for Cowley of type NrsFunction of function 1186277 Změna Atributu Zboží
    /// </summary>
    public class ZmenaAtributuFuncExt : IFunctionExtender
    {
        private WeakReference __Cwl = null;

        /// <summary>
        /// Yields null after the target is collected or if it is not a ZmenaAtributuCwl.
        /// </summary>
        private ZmenaAtributuCwl _Cwl => __Cwl?.Target is ZmenaAtributuCwl target ? target : null;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new(sender);
            _Cwl.ValidatedEvent += this._Cwl_ValidatedEvent;
        }

        private void _Cwl_ValidatedEvent(object sender, FormTabPage tabPage, RichBox richBox, string codeType)
        {
            // The key is compared against the CATEGORY constants of ZmenaAtributuCwl to tell which
            // field was validated.
            SwiftDimension key = richBox.Key;
            string text = richBox.Text;
            // The function number comes from the tab page's function, not from the event
            // arguments.
            int cisloFunkceWms = tabPage.FFunction.CisloFunkceWms;
            WMSFunkce stdFce = (WMSFunkce)Cyvelin.WMS.Stores.WmsFunkce.GetInfo(cisloFunkceWms).BaseFce;
            // This switch applies to every WMS function, before the reference is known.
            switch (key)
            {
                case ZmenaAtributuCwl.CATEGORY_2:
                    break;

                default:
                    break;
            }

            string reference = SqlSelect.GetReference(cisloFunkceWms);
            switch (reference)
            {
                case "":
                    {
                        // Within a specific function reference, the key narrows the handling to
                        // one field.
                        switch (key)
                        {
                            case ZmenaAtributuCwl.CATEGORY_1:
                                {
                                    // Validation of empty text is skipped for this category.
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                    }

                                    break;
                                }
                        }

                        break;
                    }
            }
        }
    }
}
