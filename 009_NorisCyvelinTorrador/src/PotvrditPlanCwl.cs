/*
 * Confirms production plans per pracoviste. Among the selected records that are not yet confirmed,
 * the one with the highest poradi_plan is picked for each pracoviste. Each pick is then handled in
 * its own transaction. The record itself is confirmed through an instance update, and a direct
 * UPDATE confirms every unconfirmed record of the same pracoviste with a lower, non-null
 * poradi_plan.
 */
using JetBrains.Annotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Kód CWL: potvrdit_plan
    /// </summary>
    [CWlKod(CWlDbCommands.PotvrditPlanKod, CWlDbCommandsGener.PotvrditPlanGener, (int)WorkbenchNrsClassnameType.PlanovaniVykonVyroby, 0)]
    [UsedImplicitly]
    public class PotvrditPlanCwl : NrsCowley
    {
        #region base methods

        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
        }

        #endregion

        public void PotvrditPlan()
        {
            var paramZaznamy = RecordNumbers.ToDbParameter("Zaznamy");
            var paramPotvrzeno = "A".ToDbParameter("Potvrzeno");

            // ROW_NUMBER per pracoviste, ordered by poradi_plan descending, keeps one row per
            // workplace, and a null potvrzeni_plan counts as unconfirmed. For example, selected
            // records with poradi 3, 5 and 7, where 7 is already confirmed, leave 3 and 5, and 5
            // is picked.
            var sqlPocatek = string.Format(@"
                SELECT
                    {0},
                    {1},
                    {2}
                FROM (
                    SELECT
                        {3},
                        {4},
                        {5},
                        ROW_NUMBER() OVER (PARTITION BY {6} ORDER BY {7} DESC) AS row_order
                    FROM {8}
                    WHERE {9} IN ({10})
                        AND ({11} IS NULL OR {11} != {12})
                ) t
                WHERE row_order = 1",
                "cislo_nonsubjektu",
                "pracoviste",
                "poradi_plan",
                "cislo_nonsubjektu",
                "pracoviste",
                "poradi_plan",
                "pracoviste",
                "poradi_plan",
                Classes.GetInfo(PlanovaniVyrobyInst.CisloTridy).MasterTable,
                "cislo_nonsubjektu",
                paramZaznamy,
                "potvrzeni_plan",
                paramPotvrzeno);

            Datastore skupiny = SqlSelect.RetrieveDatastore(sqlPocatek, paramZaznamy, paramPotvrzeno);

            // Each row becomes a tuple of record number, pracoviste and nullable poradi.
            var rows = skupiny.AsEnumerable()
                .Select(row => (Cislo: Datastore.GetRelation(row, "cislo_nonsubjektu"),
                                Pracoviste: Datastore.GetRelation(row, "pracoviste"),
                                Poradi: Datastore.GetItem<int?>(row, "poradi_plan")));

            foreach (var sk in rows)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    PotvrditPlanOne(sk);
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    // End is called only when a transaction is still active.
                    if (DbTransaction.IsTransaction) DbTransaction.Current.End();
                }
            }
        }

        private void PotvrditPlanOne((int Cislo, int Pracoviste, int? Poradi) skupina)
        {
            // poradi is required because it is the upper bound for the UPDATE below.
            if (!skupina.Poradi.HasValue)
            {
                Message.Error("Plánování výroby pro pracoviště '%0' nemá zadáno pořadí plánu.", SqlSelect.GetReference(skupina.Pracoviste));
            }

            using (var inst = NrsInstance.GetInstance(PlanovaniVyrobyInst.CisloTridy))
            {
                inst.Retrieve(skupina.Cislo);
                inst.DataContainer.SetItem(inst.Master, 0, "potvrzeni_plan", "A");
                inst.Update();
            }

            var paramUzivatel = gCache.UserNumber.ToDbParameter("Uzivatel");
            var paramPracoviste = skupina.Pracoviste.ToDbParameter("Pracoviste");
            var paramPoradi = skupina.Poradi.Value.ToDbParameter("Poradi");
            var paramPotvrzeno = "A".ToDbParameter("Potvrzeno");

            // The UPDATE is not limited to the selected records, so it confirms every matching
            // record of the workplace. Continuing the example, picking 5 also confirms records
            // with poradi 1 to 4 that were not selected. The confirmation date stores only the
            // date, and last_update stores the full timestamp.
            var sqlPotvrzeniPredchozich = string.Format(@"
                UPDATE {0}
                    SET {1} = {2},
                        {3} = CAST(GETDATE() AS DATE),
                        {4} = {5},
                        {6} = GETDATE(),
                        {7} = {8}
                WHERE {9} = {10}
                    AND {11} < {12}
                    AND {13} IS NOT NULL
                    AND ({14} IS NULL OR {14} != {15})",
                Classes.GetInfo(PlanovaniVyrobyInst.CisloTridy).MasterTable, "potvrzeni_plan", paramPotvrzeno,
                "datum_potvrzeni_plan",
                "potvrdil_plan", paramUzivatel,
                "last_update", "pachatel", paramUzivatel,
                "pracoviste", paramPracoviste,
                "poradi_plan", paramPoradi,
                "poradi_plan",
                "potvrzeni_plan", paramPotvrzeno);

            SqlSelect.ExecuteNonQuery(sqlPotvrzeniPredchozich, paramUzivatel, paramPracoviste, paramPoradi, paramPotvrzeno);
        }
    }
}
