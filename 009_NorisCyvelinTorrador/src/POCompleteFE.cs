/*
 * After the host cowley finishes, handles each of its records whose class 1188 status is "A". For
 * each such record it deletes the record's relations 24935 and 24936. It then reads the
 * consignments in state '10' that relation 24938 ties to the record. A consignment whose
 * stock-split rows add up to a positive amount only raises a warning. Any other consignment is set
 * to state 40 and saved, with a message naming it.
 */
using Noris.Cyvelin.Srv;
using Noris.Kernel;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using System;
using System.Linq;
using WeakReference = System.WeakReference;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// POCompleteFE
    /// </summary>
    public class POCompleteFE : IFunctionExtender
    {
        /// <summary>
        /// Returns null when Register has not run yet or the host has been collected; the weak
        /// reference keeps the extender from holding the host alive.
        /// </summary>
        private NrsCowley _Cwl => (__Cwl != null && __Cwl.IsAlive ? __Cwl.Target : null) as NrsCowley;
        private WeakReference __Cwl = null;
        
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new WeakReference(sender);
            
            // The sender must be an NrsCowley, because _Cwl casts the weak target and is
            // dereferenced here at once.
            _Cwl.DoneEvent += this.DoneEvent;
        }

        private void DoneEvent(object sender, NrsCowley.DoneEventArgs e)
        {
            foreach (var recordNumber in _Cwl.RecordNumbers)
            {
                // Records whose status is anything other than "A", including the empty default,
                // are skipped entirely.
                var statusVP = SqlSelect.GetAttributeString(1188, recordNumber, "status", Noris.Repo.Classes.AttributeTypes.Simple, "");

                if (statusVP == "A")
                {
                    var deleteQuery =
                        "delete lcs.vztahysubjektu where cislo_vztahu in (24935, 24936) and cislo_subjektu = " +
                        recordNumber.ToSql();
                    SqlSelect.ExecuteNonQuery(deleteQuery);

                    // The correlated subquery sums pocet_stav over all split rows of each
                    // consignment, giving one total per consignment.
                    var query = $@"
SELECT wz.cislo_subjektu , (select sum(pocet_stav) from lcs.stav_sk_rozpad where uz_id1 = wz.cislo_subjektu) pocet_stav
FROM lcs.vztahysubjektu vs
JOIN lcs.wms_zasilka_22 wz ON wz.cislo_subjektu = vs.cislo_subjektu
WHERE vs.cislo_vztahu = 24938
AND vs.cislo_vztaz_subjektu = {recordNumber.ToSql()}
AND wz.stav_zasilky = '10'
";

                    var dt = SqlSelect.RetrieveDatastore(query);

                    for (int i = 0; i < dt.RowCount(); i++)
                    {
                        var reg = dt.GetItemInt32(i, "cislo_subjektu");

                        var pocetStav = dt.GetItemDecimal(i, "pocet_stav");

                        // Only a strictly positive total blocks the change, so a total of zero or
                        // below leads to the consignment being set to state 40.
                        if (pocetStav > 0)
                        {
                            Message.WarningWithContext(1188, 0, recordNumber, "K VP '%0' existuje zavedené balení '%1' s nenulovým rozpadem stavu skladu.", SqlSelect.GetReference(recordNumber), SqlSelect.GetReference(reg));
                        }
                        else
                        {
                            using (var inst = NrsInstance.GetInstance(22351))
                            {
                                inst.Retrieve(reg);

                                inst.DataContainer.SetItem(inst.Master, 0, "stav_zasilky", 40);

                                inst.Update();

                                Message.WarningWithContext(22351, 22300, reg, "Zásilka '%0' byla stornována.", inst.Reference);
                            }
                        }
                    }
                }
            }
        }
    }
}
