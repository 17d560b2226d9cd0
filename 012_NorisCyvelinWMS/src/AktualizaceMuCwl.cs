/*
 * Refreshes each selected carrier's handling units from the Balikobot "manipulationunits" command.
 * Init blocks the function outside folder 22533. The account is read through a configuration
 * instance, and its credentials are used for every carrier. Per carrier, within its own
 * transaction, all of the carrier's units are marked cancelled. Each returned unit is then updated
 * or created and reactivated.
 */
namespace Noris.Cyvelin.WMS
{
    using Noris.Srv;

    /// <summary>
    /// Extendable (Cowley) object based on the NrsFunction of function 1191657 Aktualizace Manipulačních jednotek
    /// <para>Switch to this class in Noris studio - variable collection/target.</para>
    /// </summary>
    public class AktualizaceMuCwl : NrsCowley
    {
        /// <summary>
        /// Allowed only in WMS. 
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (FolderNumber != 22533)
                Message.Error("GatWMS022901", 22533); // Standardní Wms funkce
        }

        public void AktualizaceMu()
        {
            var instConfig = NrsInstance.GetInstance(22538/*wms_bb_config*/, 22533);
            // The account number is read through a class 22538 instance; 0 means unset.
            int ucet = instConfig.Configuration.GetItem<int>("wms_balikobot_ucet");
            if (ucet == 0)
                Message.ErrorWithContext(22538, 22533, 0, "GatWMS022902"); // Není nastaven balíkobot účet
            string login = SqlSelect.GetAttributeString(22531 /* wms_bb_ucet */, ucet, "login");
            string heslo = SqlSelect.GetAttributeString(22531 /* wms_bb_ucet */, ucet, "heslo");
            for (int i = 0; i < RecordNumbers.Count; i++)
            {
                int cisloSubjektu = RecordNumbers[i];
                string referenceSubjektu = SqlSelect.GetReference(cisloSubjektu);
                string command = "/" + referenceSubjektu + "/manipulationunits";
                try
                {
                    DbTransaction.Current.Begin();
                    string response = BalikoBot.PostCommand(login, heslo, command, "");
                    var man = Newtonsoft.Json.JsonConvert.DeserializeObject<ManipulationUnitsResponse>(response);
                    if (man.status != "200")
                        Message.Error("GatWMS022906", man.status, command, man.message);
                    // An empty unit list only raises an info message. Execution continues, so the
                    // bulk cancel below still marks every unit of this carrier cancelled.
                    if (man.units.Count == 0)
                        Message.Info("GatWMS022907", command); //MU nebyly nalezeny

                    string smazat = "update lcs.wms_manipulacni_jednotka_22 set zruseno = 'A' " +
                        " where wms_bb_dopravce = " + Format.ToSql(cisloSubjektu);
                    // The cancel is scoped to the whole carrier. Units missing from the response
                    // remain with zruseno 'A'.
                    SqlSelect.ExecuteNonQuery(smazat);

                    foreach (var unit in man.units)
                    {
                        string referenceMU = unit.code;
                        string sql = "select cislo_subjektu from lcs.wms_manipulacni_jednotka_22 " +
                            " where reference_subjektu = " + Format.ToSql(referenceMU) +
                            " and wms_bb_dopravce = " + Format.ToSql(cisloSubjektu);
                        // All matching numbers are collected so that duplicates can be detected.
                        SqlSelect.GetInt32Array(sql, out var cisla);
                        // Two or more records with the same code for one carrier raise an error
                        // instead of picking one.
                        if (cisla.Count > 1)
                            Message.Error("GatWMS022908", referenceMU, referenceSubjektu);//Více než jeden doplňkový údaj %1% u klíče %2%

                        using (var instMU = NrsInstance.GetInstance(22542 /* wms_bb_manipulacni_jednotka */, 22536))
                        {
                            // Exactly one match is reloaded. No match creates a record linked to
                            // this carrier.
                            if (cisla.Count == 1)
                                instMU.Retrieve(cisla[0]);
                            else
                            {
                                instMU.Reset();
                                instMU.Reference = referenceMU;
                                instMU.Master.SetItem("wms_bb_dopravce", cisloSubjektu);
                            }
                            instMU.Name = unit.name;
                            // Every returned unit ends up active, whether it was new or existing.
                            instMU.Master.SetItem("zruseno", "N");
                            instMU.Update();
                        }
                    }
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // A non-nested failure is swallowed so the other carriers still get processed.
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
