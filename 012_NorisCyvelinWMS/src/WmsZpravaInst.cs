/*
 * WMS message record (class 22323, folder 22263). New records get defaults, and a save requires
 * text in zprava. Deleting removes the message's rows in lcs.stav_wms_zpravy_22; while the message
 * is still valid and some rows have stav "N", the user is asked first. SetWindowParams turns off
 * the NEW and UPDATE commands of the first menu bar and turns on DELETE.
 */
using System;
using Noris.Srv;
using Noris.UI.DataForm;
using Noris.UI.Window;
using Noris.UI;
using Noris.LCS.Base;

namespace Noris.Cyvelin.WMS
{
    public class WmsZpravaInst : NrsInstance
    {               
        public const int CisloTridy = 22323;
        public const int CisloPoradace = 22263;       

        /// <summary>
        /// Commands that are missing from the menu are skipped.
        /// </summary>
        public static void SetWindowParams(WindowParamsEventArgs e)
        {
            MenuItem mi = null;

            mi = e.Menu.MenuBar[0].Find("NEW", MenuItem.ItemTypes.Command);
            if (mi != null)
                mi.Enable = false;

            mi = e.Menu.MenuBar[0].Find("UPDATE", MenuItem.ItemTypes.Command);
            if (mi != null)
                mi.Enable = false;

            mi = e.Menu.MenuBar[0].Find("DELETE", MenuItem.ItemTypes.Command);
            if (mi != null)
                mi.Enable = true;

        }

        protected override void ResetAfter(ResetEventArgs e)
        {
            this.Master.SetItem<string>(0, "potvrzovat_jednotlive", "A");
            this.Master.SetItem<string>(0, "stav", "N");
            this.Master.SetItem<DateTime>(0, "datum_vzniku", Noris.LCS.Base.Globals.GetDate());
            // platnost is counted in hours from datum_vzniku when a delete is checked, so the
            // default is 24 hours.
            this.Master.SetItem<int>(0, "platnost", 24);
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            string zprava = this.Master.GetItemString(0, "zprava", string.Empty);

            if (string.IsNullOrEmpty(zprava))
                Message.Error("GatWMS022302");
        }

        private void DeleteStavyZpravy(int zpravaWms)
        {
            SqlSelect.ExecuteNonQuery("delete from lcs.stav_wms_zpravy_22 where zprava_wms =" + Format.ToSql(zpravaWms));
        }

        protected override void CheckBeforeDelete(DeleteEventArgs e)
        {           
            // Reloads the record so the validity is computed from stored values.
            base.Retrieve();
            

            // For example, datum_vzniku at 08:00 with platnost 24 stays valid until 08:00 the next
            // day.
            DateTime dateTimePlatnosti = this.Master.GetItemDateTime(0, "datum_vzniku").AddHours(this.Master.GetItemInt32(0, "platnost"));
            int datePlatnosti = DateTime.Compare(dateTimePlatnosti, Noris.LCS.Base.Globals.GetDate());
            // Once validity has passed, the state rows are deleted without asking.
            if (datePlatnosti < 0) //platnost uplynula
                DeleteStavyZpravy(this.RecordNumber);
            else
            {
                int zbyva = SqlSelect.GetInt32("select COUNT(*) from lcs.stav_wms_zpravy_22 where stav ='N' and zprava_wms =" + Format.ToSql(this.RecordNumber));
                // Only unconfirmed states, those with stav "N", lead to the question.
                if (zbyva > 0)
                {
                    ModalWindows.AskData askdata = new ModalWindows.AskData()
                    {
                        Text = Message.GetMessage("GatWMS023013", zbyva),
                        Title = "Varování",
                        ButtonType = ModalWindows.ButtonTypes.StringButtons,
                        StringButtonsDefinition = "Ano,Ne"
                    };

                    // An answer of 1 stops the delete, and the state rows stay.
                    if (ModalWindows.Ask(askdata) == 1)
                        Message.StopProcess();
                }
                
                // Otherwise the state rows are deleted, whether or not any were pending.
                DeleteStavyZpravy(this.RecordNumber);
             
            }   

        }        

        protected override void FormDataChanged(Noris.Srv.FormDataChangedEventArgs e)
        {
            Noris.LCS.Base.Globals.FormProtectDatastore(this.Master, new StringArray());
            
        }
    }
}
