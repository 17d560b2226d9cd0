/*
 * After the host cowley fills its split rows (dsRozpady), keeps only the rows whose consignment
 * appears in recipe entries of the related production orders. The host's record numbers are
 * treated as document entry numbers. These lead to their documents, and relation 9899 leads from
 * the documents to production orders. The baleni values of the recipe class entries for those
 * orders form the allowed set. If no orders or no consignments are found, the list is left as the
 * host built it.
 */
using Noris.Kernel;
using Noris.Srv;
using System;
using System.Linq;
using CWL = Noris.LCS.Warehouse.SklPohybFncRozdelitPoRozpadechCowley;
using WeakReference = System.WeakReference;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// RozdelitPoRozpadechFE
    /// </summary>
    public class RozdelitPoRozpadechFE : IFunctionExtender
    {
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new WeakReference(sender);
            Cowley.FillDsRozpadyAfterEvent += FillDsRozpadyAfterEvent;
        }

        private WeakReference __Cwl = null;

        private CWL Cowley => (__Cwl != null && __Cwl.IsAlive ? __Cwl.Target : null) as CWL;

        private void FillDsRozpadyAfterEvent(object sender, CWL.FillDsRozpadyEventArgs e)
        {
            // RecordNumbers are matched against cislo_objektu, so they are entry numbers, and
            // DISTINCT gives each owning document once.
            var polozkyParam = Cowley.RecordNumbers.ToDbParameter("Polozky");

            var queryFindPO = $@"
                SELECT DISTINCT
                    cislo_subjektu
                FROM lcs.sk_polozka
                WHERE cislo_objektu IN ({polozkyParam})";

            SqlSelect.GetInt32Array(queryFindPO, new[] { polozkyParam }, out Int32Array results);
			// Resolves the production orders on the companion side of relation 9899 for the found
			// documents.
			SqlSelect.GetRecordsForRelation(9899, results, RelationSide.CompanionToRecord, out Int32Array AktualVyrobniPrikazy);

			if (AktualVyrobniPrikazy.Count == 0)
            {
                return;
            }

            var vyrobniPrikazyParam = AktualVyrobniPrikazy.ToDbParameter("VyrobniPrikazy");

            var queryKompletniBaleni = $@"
                SELECT DISTINCT
                    e.baleni
                FROM {Noris.Repo.Classes.GetInfo(RecepturaAPodavaceInst.CisloTridy).MasterTable} m
                    JOIN {Noris.Repo.Classes.GetInfo(RecepturaAPodavaceInst.CisloTridy).EntriesTable} e ON e.cislo_subjektu = m.cislo_subjektu
                WHERE m.vyrobni_prikaz IN ({vyrobniPrikazyParam})
                    AND e.baleni IS NOT NULL";

            var baleni = SqlSelect.GetValues<int>(queryKompletniBaleni, new[] { vyrobniPrikazyParam });

            if (baleni.Count == 0)
            {
                return;
            }
                      
            // Walks from the last row down, so removing a row does not shift the rows still to be
            // visited.
            for (int i = e.dsRozpady.RowCount() - 1; i >= 0; i--)
            {
                var uz_id1 = e.dsRozpady.GetRelation(i, "r_uz_id1");

                // Rows without a consignment are always kept.
                if (uz_id1 <= 0)
                {
                    continue;
                }

                var balZdroj = baleni.Contains(uz_id1);

                if (!balZdroj)
                {
                    e.dsRozpady.Remove(i);
                }
            }
        }
    }

}
