/*
 * Synchronizes carrier records in lcs.wms_bb_dopravce_22 with the carrier list returned by the
 * BalikoBot "/info/carriers" command. The account number comes from the configuration of the class
 * 22538 instance in folder 22533, and the login and password are read as attributes of that
 * account record in class 22531. Inside one transaction every carrier row is first flagged zruseno
 * = 'A'. Each carrier in the response then updates the record whose reference equals its slug, or
 * creates one, and sets its name and zruseno = 'N'.
 */
using Noris.Srv;
using Newtonsoft.Json;
using Noris.LCS.PrimaryVATDocument;

using System.Linq;
using Noris.LCS.Base;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
    public class AktualizaceDopravcuCwl : NrsCowley
    {
        /// <summary>
        /// Any folder other than 22533 reports GatWMS022901.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (this.FolderNumber != 22533)
                Message.Error("GatWMS022901", 22533);
        }

        public void AktualizaceDopravcu()
        {
            // The same instance object serves every carrier in the loop; Retrieve or Reset
            // switches it to the next record.
            INrsInstance dopravceInstance = NrsInstance.GetInstance(22538, 22533);

            int ucet = dopravceInstance.Configuration.GetItem("wms_balikobot_ucet", 0);
            // A configuration item that is missing or zero gives 0, which reports GatWMS022902.
            if (ucet == 0)
                Message.ErrorWithContext(22538, 22533, 0, "GatWMS022902");
            string login = Noris.Srv.SqlSelect.GetAttributeString(22531, ucet, "login", AttributeTypes.Reference);
            string heslo = SqlSelect.GetAttributeString(22531, ucet, "heslo", AttributeTypes.Reference);
            
            string apicommand = "/info/carriers";
            string sjson = BalikoBot.PostCommand(login, heslo, apicommand, "");

            InfoCarriersResponse balikoBotResponse = JsonConvert.DeserializeObject<InfoCarriersResponse>(sjson);
            // The status is compared as the string "200", not as a number.
            if (balikoBotResponse.status != "200")
                Message.Error("GatWMS022903", balikoBotResponse.status, balikoBotResponse.status_message);
            if (balikoBotResponse.carriers.Count == 0)
                Message.Error("GatWMS022904", apicommand);

            try
            {
                DbTransaction.Current.Begin();
                // Cancelling every row first means only carriers present in the response are set
                // back to 'N'; a carrier the service no longer lists keeps 'A'.
                string sql2 = @"update lcs.wms_bb_dopravce_22 set zruseno = 'A'";
                SqlSelect.ExecuteNonQuery(sql2);

                foreach (InfoCarrierResponse carrier in balikoBotResponse.carriers)
                {
                    string reference = carrier.slug;
                    // The carrier slug serves as the lookup key in reference_subjektu.
                    sql2 = @"select cislo_subjektu from lcs.wms_bb_dopravce_22 where reference_subjektu = " + Format.ToSql(reference);
                    Int32Array nevims;
                    SqlSelect.GetInt32Array(sql2, out nevims);
                    if (nevims.Count > 1)
                        Message.Error("GatWMS022905", reference);

                    // Example: a slug found once updates that record, and a slug not found creates
                    // a new record with the slug as its reference.
                    if (nevims.Count == 1)
                    {
                        dopravceInstance.Retrieve(nevims[0]);
                    }
                    else
                    {
                        dopravceInstance.Reset();
                        dopravceInstance.Reference = reference;
                    }
                    dopravceInstance.Name = carrier.name;
                    dopravceInstance.Master.SetItem(0, "zruseno", "N");
                    dopravceInstance.Update();
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // A nested transaction passes the error to the outer one; otherwise it stops here,
                // and End runs without SetComplete.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}
