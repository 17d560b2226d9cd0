/*
 * Instance class for class 22542 in folder 22536. Reset refuses other folders, and on each form
 * change the reference and name are locked only when wms_bb_dopravce is filled, while the cancel
 * flag and that relation are always locked.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    internal class WmsManipulacniJednotkaInst : NrsInstance
    {
        public const int CisloTridy = 22542;
        public const int CisloPoradace = 22536;

        protected override void ResetBefore(ResetEventArgs e)
        {
            if (FolderNumber != CisloPoradace)
                Message.Error("GatWMS022915", ClassNumber, CisloPoradace);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // Example: a record with no carrier link keeps its reference and name editable.
            Master.Form.ColumnProtect("reference_subjektu", !Master.IsNull(0, "wms_bb_dopravce"));
            Master.Form.ColumnProtect("nazev_subjektu", !Master.IsNull(0, "wms_bb_dopravce"));
            Master.Form.ColumnProtect("zruseno", true);
            Master.Form.ColumnStaticRelationProtect("wms_bb_dopravce", true);
        }
    }
}
