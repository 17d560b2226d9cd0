/*
 * Lets a GetData component have its SQL replaced just before the query runs. Register keeps the
 * sender only through a weak reference and subscribes to its select event. The handler then
 * replaces the statement for one code combined with one WMS function reference. For any other
 * combination e.Sql is written back exactly as it arrived, because the handler copies it first.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using System;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Rozsireni funkce GetData pro WMS
    /// </summary>
    public class GetDataFuncExt : IFunctionExtender
    {
        #region Association

        /// <summary>
        /// Odkaz na GetDataCwl.
        /// </summary>
        private GetDataCwl _Cwl { get { return (__Cwl != null && __Cwl.IsAlive ? __Cwl.Target : null) as GetDataCwl; } }

        /// <summary>
        /// The WeakHandle.
        /// </summary>
        private WeakReference __Cwl = null;

        /// <summary>
        /// Zaseni GetDataCwl.
        /// </summary>
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The weak reference does not keep the sender alive. _Cwl returns null once the target
            // is collected or is not a GetDataCwl.
            __Cwl = new WeakReference(sender);
            _Cwl.GetSelectEvent += new GetDataCwl.GetSelectEventHandler(_Cwl_GetSelectEvent);
        }
        #endregion

        /// <summary>
        /// Udalost je vyvolana pri vykonavani metody GetData.
        /// </summary>
        void _Cwl_GetSelectEvent(object sender, GetDataCwl.GetSelectEventHandlerArgs e)
        {
            string reference = "";
            // When there is no positive function number, the reference stays empty, so no inner
            // case matches and the SQL is left unchanged.
            if (e.FunkceWms > 0)
            {
                reference = SqlSelect.GetReference(e.FunkceWms);
            }
            string s = e.Sql;

            switch (e.Code)
            {
                case "sklad":
                    switch (reference)
                    {
                        case "rp_zaskladneni_hv":
                            // Lists the user's available warehouses of type P or V with their
                            // reference and name. The third column counts rows at the warehouse's
                            // default location that have uz_id1 > 0 and pocet_stav > 0, and ORDER
                            // BY 3 DESC puts the largest count first.
                            s = @"SELECT sk.cislo_subjektu
,s.reference_subjektu AS 'GatWMS000005'
, (select count(*) from lcs.stav_sk_rozpad r where r.umisteni = sklad.implicitni_umisteni and uz_id1 > 0 and pocet_stav > 0) AS 'Počet balení'
,s.nazev_subjektu AS 'GatWMS000043' 
FROM lcs.nf_wms_dostupne_sklady_22(:userid) sk
JOIN lcs.sk_sklad sklad ON sklad.cislo_subjektu = sk.cislo_subjektu 
JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu 
WHERE sklad.typ_skladu in ('P','V')
ORDER BY 3 DESC";
                            break;
                    }
                    break;
            }

            //vraceni sestaveneho sql
            e.Sql = s;
        }
    }
}
