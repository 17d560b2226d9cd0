/*
 * Attaches the one selected shipment to a higher-level shipment of the chosen recipient. Init
 * reads the warehouse into _Sklad from the service gate "params" datastore or from UserData, and
 * outside config mode requires exactly one record. CheckParams requires prijemce. PribalitDoPalety
 * checks that the shipment has the same recipient, then looks for an existing higher-level
 * shipment in state 10 that already has children. It runs ZabalitDoVyssiUrovne of the same class
 * on the selected record with that shipment, or 0 when none exists, and adds the resulting
 * shipment to ResultSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Cyvelin.WMS;
using Noris.Srv;

namespace Noris.Cyvelin.BribeRex
{
    internal class PribalitDoPaletyCwl : NrsCowley
    {
        private int _Sklad = 0;

        protected override void Init(InitEventArgs e)
        {
            if (!ConfigMode)
            {
                if (RecordNumbers.Count != 1)
                    Message.Error("Funkci lze spustit jen pro jeden záznam");
            }
            if (ServiceGateInputUserData != null)
            {
                List<Datastore> datastoreList = ServiceGateInputUserData.GetDatastores();
                if (datastoreList.Count > 0)
                {
                    // Only a datastore named "params" with a sklad column is read, from its first
                    // row, and a later match overwrites an earlier one.
                    foreach (Datastore datastore in datastoreList)
                        if (datastore.TableName.Equals("params"))
                        {
                            if (datastore.Columns.Contains("sklad"))
                                _Sklad = datastore.GetItemInt32(0, "sklad", 0);
                        }
                }
            }
            else
            {
                if (UserData.ContainsKey("sklad"))
                    _Sklad = UserData.GetInt32("sklad", 0);
            }
        }
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // In config mode a missing recipient is accepted.
            if (Params.IsNull(0, "prijemce") && !ConfigMode)
                Message.Error("Příjemce musí být zadán.");
        }

        public void PribalitDoPalety()
        {
            int zasilkaVyssiUrovne = 0;
            int prijemceNaPalete = Params.GetItemInt32(0, "prijemce");
            // The recipient is read from the first selected record and defaults to 0.
            int prijemceNaZasilce = SqlSelect.GetAttributeInt32(22351, this.RecordNumbers[0], "prijemce", false, 0);
            if (!(prijemceNaPalete == prijemceNaZasilce))
                Message.Error("Příjemce na zásilce se liší od vybraného příjemce.");

            // Only shipments in state 10 that are already the parent (nadrizena_zasilka) of at
            // least one shipment count. More than one match is an error, and none leaves
            // zasilkaVyssiUrovne at 0.
            string sql = "select distinct z.cislo_subjektu \r\n" +
                        "from lcs.wms_zasilka_22 z \r\n" +
                         "join lcs.wms_zasilka_22 p on p.nadrizena_zasilka = z.cislo_subjektu\r\n" +
                        "where z.stav_zasilky = 10 and z.prijemce = " + Format.ToSql(prijemceNaPalete);

            Int32Array ia;
            int cout = SqlSelect.GetInt32Array(sql, out ia);
            if (cout > 1)
                Message.Error("Pro příjemce '%0' existuje více (%1) zavedených zásilek vyšší úrovně.", SqlSelect.GetName(prijemceNaPalete), cout.ToString());
            else if (cout == 1)
                zasilkaVyssiUrovne = ia[0];
            
            // The nested function gets the same records and this function as parent. Recipient
            // transfer is forced to "A" and closing to "N", while the transport, dispatch and
            // issue flags come from this function's params with "N" as default.
            using (INrsCowley cwl = NrsCowley.GetCowley(this.ClassNumber, "ZabalitDoVyssiUrovne", FolderNumber, true))
            {
                cwl.Initialize(this.RecordNumbers, this);
                cwl.Params.SetItem<int>(0, "nadrizena_zasilka", zasilkaVyssiUrovne);
                cwl.Params.SetItem<string>(0, "prenaset_prijemce", "A");
                cwl.Params.SetItem<string>(0, "prenaset_prepravu", Params.GetItemString(0, "prenaset_prepravu", "N"));
                cwl.Params.SetItem<string>(0, "prenaset_expedici", Params.GetItemString(0, "prenaset_expedici", "N"));
                cwl.Params.SetItem<string>(0, "prenaset_vydejky", Params.GetItemString(0, "prenaset_vydejky", "N"));
                cwl.Params.SetItem<string>(0, "uzavrit", "N");
                cwl.ParamsOK = true;
                cwl.Run();
                // The nested result replaces the found shipment only when there is exactly one
                // result; otherwise the earlier value, possibly 0, is returned.
                if (cwl.ResultSet.Count == 1)
                    zasilkaVyssiUrovne = cwl.ResultSet[0];
            }
            ResultSet.Add(zasilkaVyssiUrovne);
        }
    }
}
