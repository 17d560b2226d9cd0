/*
 * Instance class for class 22541 in folder 22535 whose records are viewed read-only. The window
 * disables NEW and UPDATE but enables DELETE, Reset refuses other folders, and each form data
 * change protects the master datastore through FormProtectDatastore.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.WMS
{
    internal class BBVydejniMistoInst : NrsInstance
    {
        public const int CisloTridy = 22541;
        public const int CisloPoradace = 22535;

        public static void SetWindowParams(WindowParamsEventArgs e)
        {
            MenuItem item = null;
            item = e.Menu.MenuBar[0].Find("NEW", MenuItem.ItemTypes.Command);
            if (item != null)
                item.Enable = false;
            item = e.Menu.MenuBar[0].Find("UPDATE", MenuItem.ItemTypes.Command);
            if (item != null)
                item.Enable = false;
            item = e.Menu.MenuBar[0].Find("DELETE", MenuItem.ItemTypes.Command);
            // DELETE is set to enabled rather than left as it is, so records can still be removed
            // even though they cannot be created or edited.
            if (item != null)
                item.Enable = true;
        }

        protected override void ResetBefore(ResetEventArgs e)
        {
            if (FolderNumber != CisloPoradace)
                Message.Error("GatWMS022915", ClassNumber, CisloPoradace);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            LCS.Base.Globals.FormProtectDatastore(this.Master, new StringArray());
        }
    }
}
