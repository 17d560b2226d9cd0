/*
 * After a warehouse document is realized, checks every package referenced by its items (uz_id1).
 * It fails the realization when a package would be spread over more than one breakdown row with
 * stock. Each such package gets a warning with its reference before the single error. The counting
 * check is static and shared with the internal-transfer extender.
 */
using System;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.LCS.Warehouse;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Pilota pro kontrolu, zda se dělením dokladu do více částí na společné balení rozpadne na více rozpadů. Musí se totiž automaticky uzdravit.
    /// </summary>
    public class KontrolaBaleniFE : IFunctionExtender
    {
        private WeakReference __Cowley;

        private WhDocFncRealizeBaseCwl _Cowley => (!(this.__Cowley is null) && this.__Cowley.IsAlive ? this.__Cowley.Target : null) as WhDocFncRealizeBaseCwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            this.__Cowley = new WeakReference(sender);
            this._Cowley.ActionsAfterRealizeAfterEvent += this._ActionsAfterRealizeAfter;
        }

        private void _ActionsAfterRealizeAfter(object sender, WhDocFncRealizeBaseCwl.ActionsAfterRealizeEventArgs e)
        {
            string sql = @"select distinct p.uz_id1 
from lcs.sk_polozka p 
where p.uz_id1 is not null and p.cislo_subjektu = " + Format.ToSql(e.DocToReal.RecordNumber);

            // Returns the number of distinct packages read; with none, nothing is checked.
            if (SqlSelect.GetInt32Array(sql, out Int32Array baleni) > 0)
            {
                int rozpady = KontrolaRozpadenychBaleni(baleni, out Int32Array rozpadenaBaleni);
                if (rozpady > 0)
                {
                    foreach (int cisloBaleni in rozpadenaBaleni)
                        Message.WarningWithContext(22351, 0, cisloBaleni, "Balení '%0' nelze dělit do více rozpadů.", SqlSelect.GetReference(cisloBaleni));
                    Message.Error("Realizací dokladu by došlo k rozdělění balení do více rozpadů.");
                }
            }
        }

        /// <summary>
        /// A breakdown row counts when stock minus loaned is positive or the quantity under
        /// inspection is positive. Example: a package with rows of available 5 and 3 has a count of
        /// 2 and is listed, while one with a single such row passes. Duplicates are listed once,
        /// and the return value is the list length.
        /// </summary>
        public static int KontrolaRozpadenychBaleni(Int32Array baleni, out Int32Array rozpadenaBaleni)
        {
            rozpadenaBaleni = new Int32Array();
            foreach (int cisloBaleni in baleni)
            {
                string sql = "select count(*) from lcs.stav_sk_rozpad where (pocet_stav - pocet_zapujceno > 0 or pocet_kontrola > 0) and uz_id1 = " + Format.ToSql(cisloBaleni);
                if (SqlSelect.GetInt32(sql) > 1)
                    rozpadenaBaleni.AddWhenNotExists(cisloBaleni);
            }
            return rozpadenaBaleni.Count;
        }
    }
}
