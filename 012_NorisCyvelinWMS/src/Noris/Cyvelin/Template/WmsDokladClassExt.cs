namespace Noris.Cyvelin.Template
{
    using Noris.Srv;
    using Cyvelin.WMS;
    using System;

    /// <summary>
    /// Instance extension of Noris class WmsDoklad (1175168 Položky dokladu) during development in studio.
    /// Visible only when extension is configured in configuration of collection/netim.
    /// </summary>
    internal class WmsDokladClassExt : INrsClassExtender
    {
        /// <summary>
        /// Weak reference so the extender does not keep the document instance alive.
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        private NrsInstance _Inst => _InstWeakReference.TryGetTarget(out NrsInstance value) ? value : null;

        /// <summary>
        /// Register extensions (registered in extenders' class config file (register.xml)).
        /// </summary>
        /// <param name="sender">Extended object</param>
        /// <param name="e">Guid of extender and config - for internal use.</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // Typed as a plain NrsInstance, so any class extender sender is accepted, not only a
            // WmsDoklad.
            if (sender is not NrsInstance objekt)
            {
                return;
            }

            _InstWeakReference = new WeakReference<NrsInstance>(objekt);
            _Inst.UpdateAfterEvent += this._Inst_UpdateAfterEvent;
        }

        /// <summary>
        /// Runs after the update, so the header values read here are those just saved.
        /// </summary>
        private void _Inst_UpdateAfterEvent(object sender, UpdateEventArgs e)
        {
            // Uses _Inst, not sender; null if the instance has already been collected.
            int wms_func = _Inst.Master.GetItemInt32(0, "wms_funkce");
            string reference = SqlSelect.GetReference(wms_func);
            WMSFunkce baseFunc = (WMSFunkce)Cyvelin.WMS.Stores.WmsFunkce.GetInfo(wms_func).BaseFce;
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
