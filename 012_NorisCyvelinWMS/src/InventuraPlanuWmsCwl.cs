/*
 * Returns the next open item (typ 'Q', stav 'Z') of the selected WMS document, resuming the search
 * from a caller-supplied starting item. InventuraPlanuWms reads the document's wms_funkce and
 * calls InventuraPlanu only for WMSFunkce.InventuraZboziPozice. InventuraPlanu gets the starting
 * item from _GetStarter.
 */
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
    internal class InventuraPlanuWmsCwl : NrsCowley
    {
        /// <summary>
        /// Stanovi jakou funkci generovat na zaklade funkce dokladu.
        /// </summary>
        public void InventuraPlanuWms()
        {
            // Only the first selected record is read, and it is used as the document id.
            int wmsFunkceKod = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "wms_funkce", false, 0);
            WMSFunkce wmsFunkce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkceKod).BaseFce;

            switch (wmsFunkce)
            {
                case WMSFunkce.InventuraZboziPozice:
                    InventuraPlanu();
                    break;
                default:
                    Message.Error("BelneTia022068", SqlSelect.GetName((int)wmsFunkce, 22256));
                    break;
            }
        }

        /// <summary>
        /// Vygeneruje další položku pro inventuru podle plánu
        /// </summary>
        private void InventuraPlanu()
        {
            int idDoklad = RecordNumbers[0]; // id dokladu

            int starter = _GetStarter();
            // The self-join to the starter row makes the search wrap around. Example: the starter
            // has poradi_1 5 and the open items have 3, 5 and 7. Items 5 and 7 join with
            // s.poradi_1 = 5, and item 3 gets NULL, which SQL Server sorts last when descending.
            // The order is then 5, 7, 3, so item 5 is returned. With starter 0 nothing joins, and
            // the items come out in plain poradi_1 order.
            string sql = "select top 1 p.cislo_nonsubjektu from lcs.wms_polozka_22 p left outer join "
                + "lcs.wms_polozka_22 s on s.cislo_nonsubjektu = " + Format.ToSql(starter) + " and s.poradi_1 <= p.poradi_1 "
                + "where p.typ = 'Q' and p.stav = 'Z' and p.wms_doklad=" + Format.ToSql(idDoklad) + " order by s.poradi_1 desc, p.poradi_1";

            int idPolozkaWms = SqlSelect.GetInt32(sql);

            // A result of 0 means no open item and raises a warning. Negative values add nothing
            // to the result set.
            if (idPolozkaWms == 0)
                Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, idDoklad, "BelneTia022069");
            else if (idPolozkaWms > 0)
                this.ResultSet.Add(idPolozkaWms);

            this.ResultSetClass = 22265;
        }

        private int _GetStarter()
        {
            int res = 0;
            // Service gate input takes priority: when it has any datastore, UserData is not read,
            // even if it holds a starter.
            if (ServiceGateInputUserData != null && ServiceGateInputUserData.GetDatastores().Count > 0)
            {
                res = ServiceGateInputUserData.GetDatastores()[0].GetItemInt32(0, "starter", 0);
            }
            else
            {
                if (UserData.ContainsKey("starter"))
                    res = UserData.GetInt32("starter", 0);
            }
            return res;
        }
    }
}
