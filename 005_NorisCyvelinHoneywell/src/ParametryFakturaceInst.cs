/*
 * Sets which invoicing-parameter fields can be edited, based on the invoicing method. Method '2'
 * unlocks the invoicing period and method '3' unlocks the case date. Any other method resets the
 * case date to '2' and locks it.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    #region WmsParametryFakturace
    class ParametryFakturaceInst : NrsInstance
    {
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            FormDataChangedSource source = e.Source;
			// Protection is updated on load, selection entry, menu command and field edit.
			if(source!=FormDataChangedSource.Retrieve && source!=FormDataChangedSource.SelectEntered && source!=FormDataChangedSource.MenuCommand && source!=FormDataChangedSource.Data)
			{
				return;
			}
            if (Master.GetItemString(0, "zpusob_fakturace", "") == "2")
            {
                Master.Form.ColumnProtect("fakturacni_lhuta", false);
            }
            else
            {
                Master.Form.ColumnProtect("fakturacni_lhuta", true);
            }
            if (Master.GetItemString(0, "zpusob_fakturace", "") == "3")
            {
                Master.Form.ColumnProtect("datum_pripadu", false);
            }
            else
            {
                // Because this runs on each qualifying change, a case date entered under method
                // '3' is overwritten once another method is chosen.
                Master.SetItem(0, "datum_pripadu", "2");
                Master.Form.ColumnProtect("datum_pripadu", true);
            }
        }
    }
    #endregion
}
