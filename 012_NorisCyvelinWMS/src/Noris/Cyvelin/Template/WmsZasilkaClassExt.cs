namespace Noris.Cyvelin.Template
{
    using Noris.Srv;

    /// <summary>
    /// Instance extension of trida WmsZasilka (1175170 Balíky do zásilky) during development in studio.
    /// Visible only when extension is configured in configuration of collection/netim.
    /// </summary>
    public class WmsZasilkaClassExt : INrsClassExtender
    {
        /// <summary>
        /// Only a weak reference is held, so this extender does not keep the extended instance
        /// alive; the instance keeps the extender alive through its event subscription.
        /// </summary>
        private System.WeakReference<Noris.Cyvelin.WMS.WmsZasilkaInst> _InstWeakReference;

        /// <summary>
        /// Null once the instance has been collected; every use after registration must allow for
        /// that.
        /// </summary>
        private Noris.Cyvelin.WMS.WmsZasilkaInst _Inst => _InstWeakReference.TryGetTarget(out Noris.Cyvelin.WMS.WmsZasilkaInst value) ? value : null;

        /// <summary>
        /// Registruje rozšíření nabízené pomocí této extender třídy (v config. souboru register.xml).
        /// </summary>
        /// <param name="sender">Objekt pro který je extender volán.</param>
        /// <param name="e">Obsahuje pouze Guid extenderu a mezi nimi může přepojovat pomocí jeho property Config, což je pro interní použití.</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // Register can be called for other senders; anything but a WmsZasilkaInst is ignored
            // and no handler is attached.
            if (sender is not Noris.Cyvelin.WMS.WmsZasilkaInst objekt)
            {
                return;
            }

            _InstWeakReference = new System.WeakReference<Noris.Cyvelin.WMS.WmsZasilkaInst>(objekt);
            // Read back through the weak reference right after it is set, while objekt still holds
            // the instance, so it cannot be null here.
            _Inst.ItemChangedAfterEvent += this._Inst_ItemChangedAfterEvent;
        }

        /// <summary>
        /// Called after any item changed.
        /// </summary>
        /// <param name="sender">Object (DataHandler) for which the event is raised.</param>
        /// <param name="e">Information about the event.</param>
        private void _Inst_ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
        {
            string actualItem = e.ActualItem;
            // Handles only the item named "666666"; any other item changed returns immediately.
            if (!(actualItem == "666666"))
            {
                return;
            }
        }
    }
}
