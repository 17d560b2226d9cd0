/*
 * Extends a cowley so that, once it finishes, each record in its result set is loaded and its
 * entries with quantity 0 are removed. Before such an entry is removed, the stock state row for
 * the same source and warehouse, if one exists, gets its last-inventory date recomputed. The new
 * date is taken from the newest other current inventory item with a positive quantity for that
 * source, or the date is cleared when none is found. The record is saved once, after all
 * deletions.
 */
using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.UI.DataForm;
using System;
using System.Data;
using System.Data.SqlClient;
namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Procedura pro mazání inventurní inventurní položky
    /// </summary>
    public class WmsGenInvMazaniPolozekFE : IFunctionExtender
    {
        NrsCowley _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // Keeps the sender as a cowley and hooks its Done event. The result set is read only
            // when that event fires.
            _Cwl = sender as NrsCowley;
            _Cwl.DoneEvent += new NrsCowley.DoneEventHandler(_DoneEvent);
        }

        private void _DoneEvent(object sender, NrsCowley.DoneEventArgs e)
        {
            foreach (int record in _Cwl.ResultSet)
            {
                using (INrsInstance inst = NrsInstance.GetInstance(455))
                {
                    inst.Retrieve(record);

                    //zjistim jake je skalad
                    int sklad = inst.Master.GetItemInt32(0, "sklad", 0);

                    // Rows are walked from last to first, so DeleteRow does not shift the indexes
                    // still to be visited.
                    for (int i = inst.Entries.RowCount() - 1; i >= 0; i--)
                    {
                        if ((Datastore.GetItemDecimal(inst.Entries.Rows[i], "pocet", 0)) == 0)
                        {
                            //ziskam zdroj
                            int zdroj = inst.Entries.GetItemInt32(i, "zdroj", 0);

                            //podivam se jestli je vzana i na stavu
                            int stavInv = SqlSelect.GetInt32(@"SELECT cislo_nonsubjektu FROM lcs.stav_sk WHERE zdroj =" + Format.ToSql(zdroj) + " AND sklad =" + Format.ToSql(sklad), new DbParameter[] { });
                            // A value above 0 is taken as the stock state record. Otherwise the
                            // date update is skipped, but the entry is still deleted.
                            if (stavInv > 0)
                            {
                                // Excludes the entry being deleted by its cislo_objektu, keeps
                                // only current inventories with a quantity above 0, and lets the
                                // newest date win.
                                string Select = "SELECT TOP 1 ih.datum FROM lcs.inventura_polozka ip " +
                                                "JOIN lcs.inventura_hlavicka ih ON ih.cislo_subjektu = ip.cislo_subjektu " +
                                                "WHERE ih.aktualni = 'A' AND ip.pocet > 0 " +
                                                "AND ip.zdroj =" + Format.ToSql(zdroj) + " AND ih.sklad =" + Format.ToSql(sklad) +
                                                " AND ip.cislo_objektu !=" + Format.ToSql(inst.Entries.GetItemInt32(i, "cislo_objektu", 0)) +
                                                " ORDER BY ih.datum DESC";

                                // DateTime.MinValue is the default when nothing is found, and it
                                // leads to clearing the date rather than storing it.
                                DateTime final = SqlSelect.GetDateTime(Select, DateTime.MinValue, new DbParameter[] { });

                                using (INrsInstance stavInst = NrsInstance.GetInstance(195))
                                {
                                    stavInst.Retrieve(stavInv);
                                    if (final == DateTime.MinValue)
                                    {
                                        stavInst.Master.SetNull(0, "datum_posledni_inventury");
                                    }
                                    else
                                    {
                                        stavInst.DataContainer.SetItem(stavInst.Master, 0, "datum_posledni_inventury", final);
                                    }

                                    // Saved only when the recomputed date differs from the stored
                                    // one.
                                    if (stavInst.HasChanges)
                                        stavInst.Update();
                                }
                            }

                            inst.Entries.DeleteRow(i);
                        }
                    }

                    if (inst.HasChanges)
                        inst.Update();
                }
            }
        }
    }
}
