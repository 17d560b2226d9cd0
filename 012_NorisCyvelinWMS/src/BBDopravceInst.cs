using Noris.Srv;
using Noris.LCS.Warehouse;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Base;
using Noris.Repo;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// BB Dopravce - instance.
    /// </summary>
    class BBDopravceInst : NrsInstance
    {
        #region Class numbers

        /// <summary>
        /// Číslo třídy.
        /// </summary>
        public const int CisloTridy = 22538; // Třídy: BB DOp Centrála: 22538   BB DOp Pobočka: 22566

        /// <summary>
        /// Číslo pořadače.
        /// </summary>
        public const int CisloPoradace = 22533; // Pořadač: BB DOP: 22533   BB DOP POB: 22567

        #endregion


        /// <summary>
        /// Creating new records from this window is blocked and deleting is allowed. Each stock
        /// item is looked up first, so a menu without it is left unchanged.
        /// </summary>
        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            Noris.UI.MenuItem menuItem = null;

            menuItem = e.Menu.MenuBar[0].Find("NEW", Noris.UI.MenuItem.ItemTypes.Stock);
            if (menuItem != null)
                menuItem.Enable = false;
            menuItem = e.Menu.MenuBar[0].Find("DELETE", Noris.UI.MenuItem.ItemTypes.Stock);
            if (menuItem != null)
                menuItem.Enable = true;
        }

        #region Lifecycle events


        /// <summary>
        /// Událost volaná před resetem instance
        /// </summary>
        /// <param name="e">Parametry události</param>
        protected override void ResetBefore(Noris.Srv.ResetEventArgs e)
        {
            // A reset is only allowed in folder CisloPoradace. Any other folder stops with an
            // error before the record is initialised.
            if (this.FolderNumber != CisloPoradace)
                Message.Error("GatWMS022915", this.ClassNumber, CisloPoradace);
        }

        /// <summary>
        /// Událost volaná po resetu instance
        /// </summary>
        /// <param name="e">Parametry události</param>
        protected override void ResetAfter(Noris.Srv.ResetEventArgs e)
        {
            // A freshly reset record is flagged so that its pickup points get refreshed.
            Master.SetItem(0, "aktualizovat_vydejni_mista", "A");
        }
        /// <summary>
        /// Nastavuje sloupec formuláře pouze pro čtení.
        /// </summary>
        /// <param name="e">Parametry události.</param>
        protected override void FormDataChanged(Noris.Srv.FormDataChangedEventArgs e)
        {
            // These columns are locked again on every form data change, so a later data load
            // cannot make them editable.
            Master.Form.ColumnProtect("reference_subjektu", true);
            Master.Form.ColumnProtect("nazev_subjektu", true);
            Master.Form.ColumnProtect("zruseno", true);
        }
        #endregion
    }
}
