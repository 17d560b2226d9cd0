/*
 * Once the cowley finishes, sets pocet_navic to 0 in the WmsGlobals.UDARozpadStavuSkladu table for
 * each row whose lcs.stav_sk_rozpad counterpart belongs to the sklad of the first selected record.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    public class WmsSchvInvFuncExtender : IFunctionExtender
    {
        #region IFunctionExtender Members

        NrsCowley _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as NrsCowley;
            _Cwl.DoneEvent += new NrsCowley.DoneEventHandler(_DoneEvent);
        }

        private void _DoneEvent(object sender, NrsCowley.DoneEventArgs e)
        {
            try
            {
                // sklad is read from the first selected record of the cowley's own class.
                int cisloSkladu = SqlSelect.GetAttributeInt32(_Cwl.ClassNumber, _Cwl.RecordNumbers[0], "sklad", false);

                string sql = "update " + WmsGlobals.UDARozpadStavuSkladu + " set pocet_navic = 0"
                                + " from " + WmsGlobals.UDARozpadStavuSkladu + " ur join lcs.stav_sk_rozpad r on ur.cislo_nonsubjektu=r.cislo_nonsubjektu"
                                + " where r.sklad=" + Format.ToSql(cisloSkladu);

                SqlSelect.ExecuteNonQuery(sql);

            }
            catch (Noris.Kernel.SysException)
            {
                // A SysException from the lookup or from the update is turned into error
                // GatWMS022229.
                Message.Error("GatWMS022229");
            }
        }

        #endregion
    }
}
