/*
 * Extends the stock card instance. After a new record is prepared or a card is duplicated, it
 * clears each structured-number UDA relation. It then applies any pending structured-number result
 * from the session, writing its name and relations and removing the session entry. Before saving,
 * a card with one specific prefix must have an OOPP group. The nested constant classes hold UDA
 * column names.
 */
using System;
using System.Collections.Generic;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.UI;

namespace Noris.Cyvelin.Torrador
{
    /// <summary> 
    /// <para>Přepisovatelná třída pro rozšíření třídy owner</para> 
    /// <para>informace o aktivacích – viz <see cref="!:Cyvelin.Srv.Core.Kurzor.Kurzor.Aktivace"/></para> 
    /// </summary> 
    public class PrimaryCardCE : Noris.Srv.INrsClassExtender
    {
        public class Attributes
        {
            public class Master
            {
                public class UDA
                {
                    public const string AkreditovanaZkouska = "akreditovana_zkouska";
                }
            }
        }

        public class StaticRelations
        {
            public class Master
            {
                public class UDA
                {
                    public const string DruhPlastu = "druh_plastu";
                }
            }
        }

        #region Registrace
        /// <summary>
        /// Weak so the extender does not keep the instance alive; Inst is null once the instance is
        /// collected.
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        private NrsInstance Inst => _InstWeakReference.TryGetTarget(out NrsInstance ci) ? ci : null;

        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // Handlers are attached only when the sender is an NrsInstance.
            if (sender is NrsInstance ci)
            {
                _InstWeakReference = new WeakReference<NrsInstance>(ci);
                Inst.ResetAfterEvent += ResetAfterEvent;
                Inst.DuplicateAfterEvent += DuplicateAfterEvent;
                Inst.UpdateBeforeEvent += UpdateBefore;
            }
        }
        #endregion Registrace

        private void ResetAfterEvent(object sender, ResetEventArgs e)
        {
            ResetOrDuplicateAfter();
        }

        private void DuplicateAfterEvent(object sender, DuplicateEventArgs e)
        {
            ResetOrDuplicateAfter();
        }

        protected void ResetOrDuplicateAfter()
        {
            // Zeroing every key of VztahyDict first means a duplicated card never keeps the source
            // card's relations; the session result then overwrites only the relations it carries.
            foreach (string uda in VytvoreniStrukturovanehoCislaCwl.VztahyDict.Keys)
                Inst.DataContainer.SetRelation(Inst.Master, 0, Inst.GetUdaMasterPrefix() + uda, 0);
            SetDataVytvoreniStrukturovanehoCisla();
        }

        protected void SetDataVytvoreniStrukturovanehoCisla()
        {
            if (Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"))
            {
                VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult result =
                    Current.Session.UserData.Get("StrukturovaneCisloKKZM", null) as VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult;
                if (result != null)
                {
                    Inst.DataContainer.SetItem(Inst.Master, 0, "alternativni_nazev", result.Nazev);
                    foreach (KeyValuePair<string, int> kv in result.Vztahy)
                        Inst.DataContainer.SetRelation(Inst.Master, 0, Inst.GetUdaMasterPrefix() + kv.Key, kv.Value);
                }
                // The entry is consumed even when it holds no result object.
                Current.Session.UserData.Remove("StrukturovaneCisloKKZM");
            }
        }

        /// <summary>
        /// Kontrola OOPP na prefixu OOPP
        /// </summary>        
        private void UpdateBefore(object sender, System.EventArgs e)
        {
            // The prefix is compared with a fixed record number; for that prefix, a zero OOPP
            // group relation raises the error before the save.
            int prefix = Inst.Master.GetRelation(0, "prefix");
            if (prefix == 518462)
            {
                int skupinaOopp = Inst.Master.GetRelation(0, "lcs_uda_kmenova_karta_skladu_skupina_oopp");
                if (skupinaOopp == 0)
                {
                    Message.Error("Kmenová karta s prefixem OP musí mít navázanou skupinu OOPP");
                }
            }
        }
    }
}
