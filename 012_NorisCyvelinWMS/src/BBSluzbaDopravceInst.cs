/*
 * Instance class for class 22540 in folder 22534 whose records cannot be created from the window.
 * NEW is disabled, Reset refuses other folders, and on each form data change the reference, name,
 * cancel flag and the wms_bb_dopravce static relation are protected.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.WMS
{
    internal class BBSluzbaDopravceInst : NrsInstance
    {
        public const int CisloTridy = 22540;
        public const int CisloPoradace = 22534;

        public static void SetWindowParams(WindowParamsEventArgs e)
        {
            MenuItem item = null;
            // Find may return null when the first menu bar lacks the command, hence the check.
            item = e.Menu.MenuBar[0].Find("NEW", MenuItem.ItemTypes.Command);
            if (item != null)
                item.Enable = false;
        }

        protected override void ResetBefore(ResetEventArgs e)
        {
            // Reset in another folder reports GatWMS022915 with the class and the expected folder.
            if (FolderNumber != CisloPoradace)
                Message.Error("GatWMS022915", ClassNumber, CisloPoradace);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Master.Form.ColumnProtect("reference_subjektu", true);
            Master.Form.ColumnProtect("nazev_subjektu", true);
            Master.Form.ColumnProtect("zruseno", true);
            Master.Form.ColumnStaticRelationProtect("wms_bb_dopravce", true);
        }
    }
}
