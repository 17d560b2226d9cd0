/*
 * Lets the user pick stock-split rows of class 816 and links the consignments behind them to the
 * master record through the VPBlokovanaBaleni dynamic relation. Init opens a multi-select browse
 * limited to rows that have positive stock, belong to the master record's product order, and whose
 * consignment has nedokoncena_vyroba = 'A' and is not yet in relation 24831. It turns the chosen
 * rows into their uz_id1 consignment numbers and keeps them in WmsZasilky.
 * BlokaceKonkretnichBaleni reads that array, so it only acts after Init has filled it.
 */
using Noris.Cyvelin.Srv;
using Noris.Kernel;
using Noris.LCS.Base;
using Noris.Srv;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// BlokaceKonkretnichBaleniCwl
    /// </summary>
    public class BlokaceKonkretnichBaleniCwl : NrsCowley
    {
        /// <summary>
        /// Starts empty, so BlokaceKonkretnichBaleni does nothing when Init returned early in
        /// config mode or after a cancelled browse.
        /// </summary>
        private Int32Array WmsZasilky { get; set; } = new Int32Array();

        protected override void Init(InitEventArgs e)
        {
            Noris.Cyvelin.Srv.Globals.CheckRunable(this, true);

            if (ConfigMode)
            {
                return;
            }

            var ob = new OpenBrowseData(816, Noris.Repo.Classes.GetClassFirstFolder(816));

            ob.MultiSelect = true;
            // Consignments already in relation 24831 are filtered out, so the user is not offered
            // consignments that are already linked.
            ob.BigFilter.AddFilterExpression(0, "lcs.stav_sk_rozpad.cislo_nonsubjektu", $@"lcs.stav_sk_rozpad.cislo_nonsubjektu in
                    (select distinct
                        stav_sk_rozpad.cislo_nonsubjektu
                    from lcs.stav_sk_rozpad stav_sk_rozpad
                        join lcs.product_order_structure product_order_structure on product_order_structure.source = stav_sk_rozpad.zdroj
                        join {Noris.Repo.Classes.GetInfo(22351).MasterTable} wms_zasilka ON wms_zasilka.cislo_subjektu = stav_sk_rozpad.uz_id1
                        join {Noris.Repo.Classes.GetInfo(22351).MasterTableUDA} uda_wms_zasilka ON uda_wms_zasilka.cislo_subjektu = wms_zasilka.cislo_subjektu
                    where stav_sk_rozpad.pocet_stav > 0
                        and product_order_structure.product_order = {MasterRecordNumber.ToSql()}
                        and uda_wms_zasilka.nedokoncena_vyroba = 'A'
                        and not exists (select 1 from lcs.vztahysubjektu vp_blokovana_baleni where vp_blokovana_baleni.cislo_vztahu = 24831 and vp_blokovana_baleni.cislo_subjektu = wms_zasilka.cislo_subjektu))");


            var records = ModalWindows.OpenBrowse(ob);
            
            // An empty selection, for example after closing the browse without choosing, leaves
            // WmsZasilky empty.
            if (!records.Any())
            {
                return;
            }

            var rozpadyParam = records.ToDbParameter("Rozpady");

            // The query has no DISTINCT, so a consignment shared by several selected rows appears
            // once per row.
            var queryGetBaleni = $@"
                SELECT
                    stav_sk_rozpad.uz_id1
                FROM lcs.stav_sk_rozpad stav_sk_rozpad
                WHERE stav_sk_rozpad.cislo_nonsubjektu IN ({rozpadyParam})";

            SqlSelect.GetInt32Array(queryGetBaleni, new[] { rozpadyParam }, out Int32Array results);

            WmsZasilky = results;
        }

        public void BlokaceKonkretnichBaleni()
        {
            if (!WmsZasilky.Any())
            {
                return;
            }

            using (var inst = NrsInstance.GetInstance(1188))
            {
                inst.Retrieve(MasterRecordNumber);

                // Links the stored consignments to the retrieved class 1188 record, and Update
                // saves them in one step.
                inst.DataContainer.AddDynamicRelations(WmsZasilkaCE.DynamicRelations.UDA.VPBlokovanaBaleni, WmsZasilky, RelationSide.RecordToCompanion);

                inst.Update();
            }
        }
    }
}
