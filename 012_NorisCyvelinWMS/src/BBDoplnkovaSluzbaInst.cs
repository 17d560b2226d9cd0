/*
 * Restricts the window and guards the folder for this instance class. SetWindowParams disables the
 * NEW and UPDATE bar buttons and enables DELETE on the first menu bar. ResetBefore reports error
 * GatWMS022915 when the instance is reset in a folder other than CisloPoradace. FormDataChanged
 * protects the master datastore whenever the form data change.
 */
using Noris.Srv;
using Noris.UI;

namespace Noris.Cyvelin.WMS
{
    // 22555, 22560
    class BBDoplnkovaSluzbaInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22560;
        public const int CisloPoradace = 22555;

        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            MenuItem newButton = null;

            // Each button is looked up by its name and skipped when the bar doesn't contain it.
            newButton = e.Menu.MenuBar[0].Find("NEW", MenuItem.ItemTypes.BarButton);
            if (newButton != null)
                newButton.Enable = false;

            newButton = e.Menu.MenuBar[0].Find("UPDATE", MenuItem.ItemTypes.BarButton);
            if (newButton != null)
                newButton.Enable = false;

            newButton = e.Menu.MenuBar[0].Find("DELETE", MenuItem.ItemTypes.BarButton);
            if (newButton != null)
                newButton.Enable = true;
        }

        protected override void ResetBefore(ResetEventArgs e)
        {
            if (FolderNumber != CisloPoradace)
                Message.Error("GatWMS022915", ClassNumber, CisloPoradace);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Noris.LCS.Base.Globals.FormProtectDatastore(Master, new StringArray());
        }
    }
}
