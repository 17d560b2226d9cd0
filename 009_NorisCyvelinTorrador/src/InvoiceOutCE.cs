/*
 * Before an outgoing invoice-type record is saved, this code picks its own bank account,
 * cislo_ban_spoj_vlastni_pp, from the recipients on its entry rows. It collects the distinct
 * positive prijemce relations, using the instance's UDA entries prefix. It then queries own bank
 * accounts linked to those recipients that match the record's currency and company_id. The account
 * is set only when exactly one matches; otherwise a warning is shown.
 */
using System;
using System.Linq;
using System.Data;
using static Noris.Repo.Attributes;
using static Noris.Repo.Classes;
using static Noris.Repo.Functions;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Torrador
{
    public class InvoiceOutCE : INrsClassExtender, IClassExtenderBase
    {
        #region Private Fields

        private WeakReference<NrsInstance> _InstWeakReference;

        #endregion

        #region Properties

        private NrsInstance _Inst
        {
            get
            {
                NrsInstance instance;
                return this._InstWeakReference.TryGetTarget(out instance) ? instance : null;
            }
        }

        #endregion

        #region Public Methods

        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            if (sender is NrsInstance inst)
            {
                this._InstWeakReference = new WeakReference<NrsInstance>(inst);
                this._Inst.UpdateBeforeEvent += UpdateBeforeEvent;
            }
        }

        private void UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            var prijemci = this._Inst.Entries.AsEnumerable()
                .Select(x => x.GetRelation(_Inst.GetUdaEntriesPrefix() + "prijemce"))
                .Where(x => x > 0)
                .Distinct();

            // When no entry row has a recipient, nothing is changed.
            if (prijemci.Count() == 0)
                return;

            var vlastniOrganizace = new DbParameter("OrganizaceVlastni", _Inst.Master.GetRelation(0, "company_id"));
            var prijemciArray = new Int32Array(prijemci);
            var prijemciParam = new DbParameter("Prijemce", prijemciArray);
            // When switch_mena is N, or missing and so defaulted to N, the currency is CZK.
            // Otherwise the master's kod_meny is used.
            var kodMeny =  new DbParameter("KodMeny", _Inst.Master.GetItem<string>(0, "switch_mena", "N") == "N" ? "CZK" : _Inst.Master.GetItem<string>(0, "kod_meny"));
            var sql = $@"
                SELECT DISTINCT
	                bsv.cislo_subjektu
                FROM lcs.bankovni_spojeni_vlastni bsv
	                JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 1605 /*Bankovní spojení vlastní*/ AND vs.cislo_vztaz_subjektu = bsv.cislo_subjektu
                WHERE vs.cislo_subjektu IN ({prijemciParam})
	                AND bsv.kod_meny = {kodMeny}
	                AND bsv.company_id = {vlastniOrganizace}";

            var bankovniSpojeniVlastni = new Int32Array();
            SqlSelect.GetInt32Array(sql, new[] { prijemciParam, kodMeny, vlastniOrganizace }, out bankovniSpojeniVlastni);
            // Zero or several matches leave the account unchanged and raise a warning. The warning
            // names the first recipient, the own company and the currency. References are looked
            // up only for non-zero ids, and null is passed otherwise.
            if (bankovniSpojeniVlastni.Count == 1)
                _Inst.DataContainer.SetRelation(_Inst.Master, 0, "cislo_ban_spoj_vlastni_pp", bankovniSpojeniVlastni.First());
            else _Inst.MessageWarningWithContext("Nepodařilo se dohledat právě jedno bankovní spojení vlastní pro organizaci: '%0', organizaci vlastní: '%1' a kód měny: '%2.",
                prijemciArray.First() == 0 ? null : SqlSelect.GetReference(prijemciArray.First()),
                    ((int)vlastniOrganizace.Value) == 0 ? null : SqlSelect.GetReference((int)vlastniOrganizace.Value),
                    (string)kodMeny.Value);
        }

        #endregion
    }
}
