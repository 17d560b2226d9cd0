/*
 * Replaces the workplace cost of a production operation report with the production rate for the
 * product and standard operation, multiplied by the reported real quantity.
 */
using Noris.LCS.Manufacturing;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Pilota pro přepis způsobu výpočtu nákladů pracoviště podle výrobní sazby
    /// </summary>
    public class RealizaceOdvedeniFE : IFunctionExtender
    {
        private System.WeakReference __Cowley;

        private RealizationCwl _Cowley => (!(this.__Cowley is null) && this.__Cowley.IsAlive ? this.__Cowley.Target : null) as RealizationCwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            this.__Cowley = new System.WeakReference(sender);
            this._Cowley.ProductOrderCostsCustomCostWorkplace += this._ProductOrderCostsCustomCostWorkplace;
        }

        /// <summary>
        /// e is passed by ref, so the assignment to CustomCost is seen by the raising function.
        /// </summary>
        private void _ProductOrderCostsCustomCostWorkplace(object sender, ref RealizationCwl.ProductOrderCostsCustomCostWorkplaceArgs e)
        {
            string sql = @"select vss.vyrobni_sazba, orep.qty_real 
from lcs.operation_report orep
join lcs.product_order po on po.cislo_subjektu = orep.product_order
join lcs.product_order_operation poo on poo.cislo_nonsubjektu = orep.product_order_operation
join lcs.vyrobni_sazba_scrapu_22 vss on vss.vyrobek = po.source and poo.standard_mfr_operation = vss.standardni_operace
where orep.cislo_nonsubjektu = " + Format.ToSql(e.OperationReport);

            // Only the first row is used; with no matching rate row or a null rate, CustomCost is
            // left as it was. Example: rate 2.5 and qty_real 40 give 100. A null qty_real counts
            // as zero.
            Datastore dt = SqlSelect.RetrieveDatastore(sql);
            if (dt.RowCount() > 0 && !dt.IsNull(0, "vyrobni_sazba"))
                e.CustomCost = dt.GetItemDecimal(0, "vyrobni_sazba", decimal.Zero) * dt.GetItemDecimal(0, "qty_real", decimal.Zero);
        }
    }
}
