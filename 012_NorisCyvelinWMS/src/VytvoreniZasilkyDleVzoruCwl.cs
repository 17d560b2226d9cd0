/*
 * Creates a new shipment record in the function's class and folder, saves it and returns its
 * number in ResultSet. It can start from a template and fills transport type and warehouse from
 * the caller's data. A template given by "vzor" is either linked by a relation (navazat_vzor "A")
 * or copied into the new record with Prenos.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Noris.UI.DataForm;
using System.Data;
using System.Xml.Serialization;
using Noris.Repo;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
    public class VytvoreniZasilkyDleVzoruCwl : Noris.Srv.NrsCowley
    {
        public void VytvoreniZasilkyDleVzoru()
        {          
            // The instance is disposed by the using block after Update. Reset prepares an empty
            // new record before any value is set on it.
            using (WmsZasilkaInst instBuli = (WmsZasilkaInst)NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber))
            {
                instBuli.Reset();

                Int32 cisloVzoruBule = Params.GetItemInt32(0, "vzor", 0);
                if (cisloVzoruBule > 0)
                {
                    String navazat = Params.GetItemString(0, "navazat_vzor", "N");
                    if (navazat == "A")
                    {
                        // A template of class 211 is linked through relation 22431, any other
                        // through 22721, in both cases with the new shipment on
                        // RelationSide.Slave.
                        if (SqlSelect.GetClassNumber(cisloVzoruBule) == 211)
                            instBuli.MasterRelations.AddRelation(22431 /*vzor dodavky*/, cisloVzoruBule, RelationSide.Slave);
                        else
                            instBuli.MasterRelations.AddRelation(22721 /*WmsZasilka - vzor*/, cisloVzoruBule, RelationSide.Slave);
                    }
                    else
                    instBuli.Prenos(cisloVzoruBule);
                }
                // Service gate input takes precedence over UserData. Only row 0 of its first
                // datastore is read, and each column is applied only when present and not null.
                if (this.ServiceGateInputUserData != null)
                {
                    List<Datastore> linksData = this.ServiceGateInputUserData.GetDatastores();
                    Datastore masterData = linksData[0];
                    if (masterData.Columns.Contains("druh_prepravy") && !masterData.IsNull(0, "druh_prepravy"))
                        instBuli.DataContainer.SetRelation(instBuli.Master, 0, "druh_prepravy", masterData.GetItemInt32(0, "druh_prepravy"));

                    if (masterData.Columns.Contains("sklad") && !masterData.IsNull(0, "sklad"))
                        instBuli.DataContainer.SetRelation(instBuli.Master, 0, "sklad", masterData.GetItemInt32(0, "sklad"));
                }
                else
                {
                    // Each key is applied only if present in UserData, with 0 as the fallback
                    // value.
                    if (this.UserData.ContainsKey("druh_prepravy"))
                        instBuli.DataContainer.SetRelation(instBuli.Master, 0, "druh_prepravy", this.UserData.GetInt32("druh_prepravy", 0));
                    if (this.UserData.ContainsKey("sklad"))
                        instBuli.DataContainer.SetRelation(instBuli.Master, 0, "sklad", this.UserData.GetInt32("sklad", 0));
                }

                instBuli.Update();

                this.ResultSet.Add(instBuli.RecordNumber);
            }
        }
    }
}
