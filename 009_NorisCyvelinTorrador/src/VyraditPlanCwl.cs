/*
 * Withdraws confirmed production plans. A plan whose potvrzeni_plan is A has its sequence, its
 * confirmation date and its confirming user cleared and its flag set to N. It is saved with
 * UpdatePoradi false, and PrepocetPoradiVyrazeni is then called with its workstation and former
 * sequence. Plans that are not confirmed only get a warning and stay unchanged. Each plan runs in
 * its own transaction.
 */
using Noris.Repo;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using static Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Torrador
{
    public class VyraditPlanCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
        }

        public void VyraditPlan()
        {
            foreach(int planovaniVyroby in RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    VyradiPlanOne(planovaniVyroby);
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException ex)
                {
                    // Outside a nested transaction a failed plan is swallowed and the loop goes
                    // on; IsTransaction is checked because the transaction may not exist.
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                        throw;
                }
                finally
                {
                    if (DbTransaction.IsTransaction)
                        DbTransaction.Current.End();
                }
            }
        }

        private void VyradiPlanOne(int planovaniVyroby)
        {
            using (var planovaniVyrobyInst = NrsInstance.GetInstance(PlanovaniVyrobyInst.CisloTridy))
            {
                planovaniVyrobyInst.Retrieve(planovaniVyroby);

                // Pokud není plán potvrzený, tak se znemožní provedení operace
                var potvrzeniPlanu = planovaniVyrobyInst.Master.GetItem<string>(0, "potvrzeni_plan");
                bool jeUPotvrzen = potvrzeniPlanu == "A";
                if (!jeUPotvrzen)
                {
                    planovaniVyrobyInst.MessageWarningWithContext("Plán výroby není potvrzený.");
                    // Returning here still lets VyraditPlan complete the empty transaction, so a
                    // warning does not stop the other plans.
                    return;
                }

                // Workstation and former sequence are read before poradi_plan is cleared, because
                // the recalculation after the save needs them.
                var pracoviste = planovaniVyrobyInst.Master.GetRelation(0, "pracoviste");
                var puvodniPoradi = planovaniVyrobyInst.Master.GetItem<int?>(0, "poradi_plan");

                // Zneplatnění plánu
                var data = planovaniVyrobyInst.DataContainer;
                data.SetItem(planovaniVyrobyInst.Master, 0, "poradi_plan", null);
                data.SetItem(planovaniVyrobyInst.Master, 0, "potvrzeni_plan", "N");
                data.SetItem(planovaniVyrobyInst.Master, 0, "datum_potvrzeni_plan", null);
                data.SetRelation(planovaniVyrobyInst.Master, 0, "potvrdil_plan", (int?)null);
                KeyValueList updateArgs = new KeyValueList(true);
                updateArgs.Add("UpdatePoradi", false);
                // UpdatePoradi false passes to Update that no sequence handling is wanted; the
                // sequence is recalculated explicitly on the next line instead.
                planovaniVyrobyInst.Update(updateArgs);

                PlanovaniVyrobyInst.PrepocetPoradiVyrazeni(pracoviste, puvodniPoradi);
            }
        }
    }
}
