/*
 * Holds one recipient's state for a WMS message: "N" after Reset, "D" when read, "C" when
 * confirmed, and "O" when confirmed on the recipient's behalf. Before saving, it checks that the
 * user and the message are filled. After a row is saved in "C", UpdateAfter may move the sibling
 * rows to "O", and it marks the parent message "C" once no row of that message remains outside "C"
 * and "O". The window menu disables new and update and enables delete.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Instance na stavove WMS zpravy (potvrzovani / precteni)
    /// </summary>
    public class StavWmsZpravyInst : NrsInstance
    {
        public static int CisloTridy = 22322;
        public const int CisloPoradace = 22264;

        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            MenuItem m;

            m = e.Menu.MenuBar[0].Find("NEW", MenuItem.ItemTypes.Action);
            if (m != null) m.Enable = false;

            m = e.Menu.MenuBar[0].Find("UPDATE", MenuItem.ItemTypes.Action);
            if (m != null) m.Enable = false;

            m = e.Menu.MenuBar[0].Find("DELETE", MenuItem.ItemTypes.Action);
            if (m != null) m.Enable = true;
        }

        protected override void ResetAfter(ResetEventArgs e)
        {
            Master.SetItem(0, "stav", "N");
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            if (Master.GetItemInt32(0, "uzivatel", 0) == 0)
                Message.Error("GatWMS022331");	   //uzivatel nemuze byt prazdny

            if (Master.GetItemInt32(0, "zprava_wms", 0) == 0)
                Message.Error("GatWMS022330");		//WMS zprava   je povinna
        }

        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            //doplnim nastavim stavu WMS zpravy pokud vsechny z prav s tim
            //stejnym cislem jsou 
            if (Master.GetItemString(0, "stav") == "C")
            {
                int wmsZprava = Master.GetItemInt32(0, "zprava_wms");
                //pokud je zprava nastavena jako ne potvrzovat jednotlive uzivatelem
                //a ten zpravu precetl, prepocte se a nastavi jako potvrzene i ostatnim uzivatelum
                string potvJedintlives = SqlSelect.GetAttributeString(22323, wmsZprava, "potvrzovat_jednotlive", false, "A");
                // The attribute defaults to "A" when missing, so only an explicit "N" confirms the
                // other recipients. Example: with three recipients, one confirms, the other two
                // rows become "O" with the current date, the count below is 0, and the message
                // becomes "C".
                if (potvJedintlives == "N")
                {
                    SqlSelect.ExecuteNonQuery("UPDATE lcs.stav_wms_zpravy_22 SET stav = 'O',datum_potvrzeni = GETDATE() WHERE zprava_wms = " + Format.ToSql(wmsZprava) + " and cislo_nonsubjektu<>" + Format.ToSql(RecordNumber));
                }

                // The count runs after the mass update, so rows just moved to "O" are no longer
                // counted.
                string select = "SELECT COUNT(cislo_nonsubjektu) FROM lcs.stav_wms_zpravy_22 WHERE stav not in('C','O') and zprava_wms = " + Format.ToSql(wmsZprava);
                int count = SqlSelect.GetInt32(select, new DbParameter[] { });

                if (count == 0)
                    SqlSelect.SetAttribute(22323, wmsZprava, "stav", false, "C");
            }
        }

        public void NastavDoruceno()
        {
            Master.SetItem(0, "stav", "D");
            Master.SetItem(0, "datum_precteni", Globals.GetDate());
        }

        public void NastavPotvrzeno()
        {
            Master.SetItem(0, "stav", "C");
            Master.SetItem(0, "datum_potvrzeni", Globals.GetDate());
            // A confirmation without an earlier read also fills the read date, so the confirmed
            // row carries both dates.
            if (Master.IsNull(0, "datum_precteni"))
            {
                Master.SetItem(0, "datum_precteni", Globals.GetDate());
            }
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Noris.LCS.Base.Globals.FormProtectDatastore(Master, new StringArray());
        }
    }
}
