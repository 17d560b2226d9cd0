/*
 * Runs the same package-splitting check as the warehouse-document extender, but for internal
 * transfers. After realization it reads the distinct packages of the transfer's items and reuses
 * KontrolaRozpadenychBaleni. It warns for each package with more than one stocked breakdown row
 * and then raises an error.
 */
using System;
using Noris.Repo;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Pilota pro zabránění trhání balení pro moduly, LTxKlasika se trhání balení zakazuje.
    /// </summary>
    public class KontrolaBaleniVnitroprevodFE : IFunctionExtender
    {
        private WeakReference __Cowley;

        /// <summary>
        /// Null when the target was collected or is not a uo_vnitro_sk_fnc_realizace_srv; the event
        /// args type comes from WhIntTransFncRealizeCwl.
        /// </summary>
        private uo_vnitro_sk_fnc_realizace_srv _Cowley => (__Cowley is null || !__Cowley.IsAlive ? null : __Cowley.Target) as uo_vnitro_sk_fnc_realizace_srv;


        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cowley = new WeakReference(sender);
            _Cowley.RealizeAfterEvent += this._RealizeAfter;
        }

        private void _RealizeAfter(object sender, WhIntTransFncRealizeCwl.RealizeAfterEventArgs e)
        {
            // Reads from lcs.vnitro_sk_polozka instead of lcs.sk_polozka; otherwise the query
            // matches the warehouse-document check.
            string sql = $@"select distinct p.uz_id1 
from lcs.vnitro_sk_polozka p 
where p.uz_id1 is not null and p.cislo_subjektu = {Format.ToSql(e.DocumentToReal.RecordNumber)}";

            if (SqlSelect.GetInt32Array(sql, out Int32Array baleni) > 0)
            {
                int rozpady = KontrolaBaleniFE.KontrolaRozpadenychBaleni(baleni, out Int32Array rozpadenaBaleni);
                if (rozpady > 0)
                {
                    foreach (int cisloBaleni in rozpadenaBaleni)
                        Message.WarningWithContext(22351, 0, cisloBaleni, "Balení '%0' nelze dělit do více rozpadů.", SqlSelect.GetReference(cisloBaleni));
                    Message.Error("Realizací dokladu by došlo k rozdělění balení do více rozpadů.");
                }
            }
        }
    }
}
