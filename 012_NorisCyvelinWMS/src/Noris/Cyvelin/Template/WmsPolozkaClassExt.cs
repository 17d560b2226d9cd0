namespace Noris.Cyvelin.Template
{
    using Noris.Cyvelin.WMS;
    using Noris.Srv;

    /// <summary>
    /// Instance extension of Noris class WmsPolozka (1175168 Položky dokladu) during development in studio.
    /// Visible only when extension is configured in configuration of collection/netim.
    /// </summary>
    internal class WmsPolozkaClassExt : INrsClassExtender
    {
        /// <summary>
        /// Weak reference so the extender does not keep the item instance alive.
        /// </summary>
        private System.WeakReference<WmsPolozkaInst> _InstWeakReference;

        private WmsPolozkaInst _Inst => _InstWeakReference.TryGetTarget(out WmsPolozkaInst value) ? value : null;

        /// <summary>
        /// Register extensions (registered in extenders' class config file (register.xml)).
        /// </summary>
        /// <param name="sender">Extended object</param>
        /// <param name="e">Guid of extender and config - for internal use.</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // Senders that are not WmsPolozkaInst are ignored and no handler is attached.
            if (sender is not WmsPolozkaInst objekt)
            {
                return;
            }

            _InstWeakReference = new System.WeakReference<WmsPolozkaInst>(objekt);
            _Inst.MyUpdateBeforeEvent += this._Inst_MyUpdateBeforeEvent;
        }

        /// <summary>
        /// Runs before the item is saved, so values set on _Inst here are stored with it.
        /// </summary>
        private void _Inst_MyUpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            // KontextInfo gives the WMS function the item is being changed under.
            switch (_Inst.KontextInfo.StdFunkce)
            {
                case WMSFunkce.PresunRucni:
                    break;

                default:
                    break;
            }

            string reference = SqlSelect.GetReference(_Inst.KontextInfo.WmsFunkce);
            switch (reference)
            {
                case "":
                    break;
            }
        }
    }
}
