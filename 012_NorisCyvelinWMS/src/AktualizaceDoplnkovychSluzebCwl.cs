/*
 * Refreshes the stored add-on service options of each selected carrier from Balikobot. Init blocks
 * the function outside folder 22533. The Balikobot account comes from configuration, and its login
 * and password are read once. Each carrier then gets its own transaction, and its returned service
 * types are matched to the carrier's service records. Within each matched service, existing
 * options are first marked cancelled, then every returned option is updated or created with
 * zruseno set to 'N'. The result is that options no longer returned stay cancelled.
 */
namespace Noris.Cyvelin.WMS
{
    using Noris.Srv;

    /// <summary>
    /// Extendable (Cowley) object based on the NrsFunction of function 1191658 Aktualizace Doplňkových služeb
    /// <para>Switch to this class in Noris studio - variable collection/target.</para>
    /// </summary>
    public class AktualizaceDoplnkovychSluzebCwl : NrsCowley
    {
        /// <summary>
        /// Allowed only in WMS. 
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Any other folder number raises the error before the function can run.
            if (FolderNumber != 22533)
                Message.Error("GatWMS022901", 22533); // Standardní Wms funkce
        }

        public void AktualizaceDoplnkovychSluzeb()
        {
            // Zero stands for an unset account, which is reported as an error with context.
            int ucet = Noris.Cyvelin.Srv.Globals.GetConfigurationItem<int>(22533, "wms_balikobot_ucet");
            if (ucet == 0)
                Message.ErrorWithContext(22538, 22533, 0, "GatWMS022902"); // Není nastaven balíkobot účet
            // The credentials are read once from the account record and reused for every carrier
            // in the loop.
            string login = SqlSelect.GetAttributeString(22531 /* wms_bb_ucet */, ucet, "login");
            string heslo = SqlSelect.GetAttributeString(22531 /* wms_bb_ucet */, ucet, "heslo");
            foreach (int cisloSubjektu in RecordNumbers)
            {
                // The carrier's reference becomes the URL path segment, so a reference "xy" gives
                // the command "/xy/addserviceoptions".
                string referenceSubjektu = SqlSelect.GetReference(cisloSubjektu);
                string command = "/" + referenceSubjektu + "/addserviceoptions";
                try
                {
                    // Each carrier runs in its own transaction, which is always closed in the
                    // finally block.
                    DbTransaction.Current.Begin();
                    string response = BalikoBot.PostCommand(login, heslo, command, "");
                    // status is compared as the string "200", not as a number.
                    var som = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceOptionsResponse>(response);
                    if (som.status != "200")
                        Message.Error("GatWMS023311", som.status, command, som.message ?? som.status_message);
                    if (som.service_types.Count == 0)
                    {
                        Message.Info("GatWMS022914", command); //Doplňkové služby nebyly nalezeny
                        // Because continue leaves the try block here, finally calls End without
                        // SetComplete having run for this carrier.
                        continue;
                    }

                    foreach (var sluzba in som.service_types)
                    {
                        // Returns 0 when this carrier has no service record with that service_type
                        // reference.
                        int cisloSubSluzby = SqlSelect.GetInt32("select cislo_subjektu from lcs.wms_bb_sluzba_dopravce_22 " +
                            " where wms_bb_dopravce = " + Format.ToSql(cisloSubjektu) +
                            " and reference_subjektu = " + Format.ToSql(sluzba.service_type));
                        if (cisloSubSluzby == 0)
                        {
                            // An unknown service type only produces a warning and is skipped, and
                            // its options are left untouched.
                            Message.WarningWithContext(22538, 0, cisloSubjektu, "GatWMS023322", SqlSelect.GetReference(cisloSubjektu), sluzba.service_type);
                            continue;
                        }
                        // Deaktivace služeb
                        string smazat = "update lcs.wms_bb_doplnkova_sluzba_22 set zruseno = 'A' " + 
                            " where wms_bb_sluzba_dopravce = " + Format.ToSql(cisloSubSluzby);
                        // Every option of the service is cancelled first, so only options present
                        // in the response come back as active.
                        SqlSelect.ExecuteNonQuery(smazat);
                        foreach (var sluz in sluzba.services)
                        {
                            string referenceSluzba = sluz.code;
                            string sql = "select cislo_subjektu from lcs.wms_bb_doplnkova_sluzba_22 " +
                                " where wms_bb_sluzba_dopravce = " + Format.ToSql(cisloSubSluzby) +
                                " and reference_subjektu = " + Format.ToSql(referenceSluzba);
                            int cisloSlouz = SqlSelect.GetInt32(sql);
                            using (var inst = NrsInstance.GetInstance(22560 /*wms_bb_doplnkova_sluzba*/, 22555))
                            {
                                // A found number reloads the existing option; otherwise a new
                                // record is prepared.
                                if (cisloSlouz > 0)
                                    inst.Retrieve(cisloSlouz);
                                else
                                {
                                    inst.Reset();
                                    inst.Reference = referenceSluzba;
                                    // The reference and the service link are set only on creation.
                                    // Existing records keep theirs.
                                    inst.Master.SetItem("wms_bb_sluzba_dopravce", cisloSubSluzby);
                                }
                                inst.Name = sluz.name;
                                inst.Master.SetItem("wms_bb_dopravce", cisloSubjektu);
                                // Setting zruseno to 'N' reactivates the option after the bulk
                                // cancel above.
                                inst.Master.SetItem("zruseno", "N");
                                inst.Update();
                            }
                        }

                    }
                    // This is reached only after every service type of the carrier has been
                    // processed.
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // Outside a nested transaction, the exception is dropped and the loop goes on
                    // to the next carrier. Inside a nested transaction, it propagates to the
                    // caller.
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
}
