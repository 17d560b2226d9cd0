/*
 * A class extender for a record with entry rows that hooks three relation events of its instance.
 * It limits the browse for the prefakturace organization relation to organizations whose
 * prefakturace is 'A'. When the zdroj relation is filled on an entry row in insert mode, kod_dph
 * and nazev are saved before the change and written back after it. The before and after handlers
 * pass these values through e.UserData under the keys PuvodniKodDph and PuvodniNazev.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Noris.Repo.Attributes;
using static Noris.Repo.Classes;
using static Noris.Repo.Functions;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Torrador
{
    public class InvoiceInCE : INrsClassExtender, IClassExtenderBase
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

        /// <summary>
        /// The handlers are attached to the instance just stored; _Inst reads that instance back
        /// from the weak reference.
        /// </summary>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            if (sender is NrsInstance inst)
            {
                this._InstWeakReference = new WeakReference<NrsInstance>(inst);
                this._Inst.RelationFillEvent += this.RelationFillEvent;
                this._Inst.RelationChangedBeforeEvent += this.RelationChangedBeforeEvent;
                this._Inst.RelationChangedAfterEvent += this.RelationChangedAfterEvent;
            }
        }

        private void RelationFillEvent(object sender, RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                // Only this relation column gets a filter; every other relation keeps its default
                // browse.
                case "lcs_uda_faktura_dosla_polozka_organizace_prefakturace":

                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.uda_organizace.prefakturace", "=", "A");
                    break;
            }
        }

        private void RelationChangedBeforeEvent(object sender, RelationChangedEventArgs e)
        {
            if (e.ActualDs == _Inst.Entries)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case "zdroj":
                        // Values are captured only in insert mode and only for entry rows,
                        // matching the condition used in RelationChangedAfterEvent.
                        if (e.InsertMode)
                        {
                            string puvodniKodDph = e.ActualDs.GetItem<string>(e.ActualRow, "kod_dph");

                            // Any old value under the key is removed before adding, so the stored
                            // value is always the current row's.
                            if (e.UserData.ContainsKey("PuvodniKodDph"))
                                e.UserData.Remove("PuvodniKodDph");

                            e.UserData.Add("PuvodniKodDph", puvodniKodDph);

                            string puvodniNazev = e.ActualDs.GetItem<string>(e.ActualRow, "nazev");

                            if (e.UserData.ContainsKey("PuvodniNazev"))
                                e.UserData.Remove("PuvodniNazev");

                            e.UserData.Add("PuvodniNazev", puvodniNazev);
                        }
                        break;
                }
            }
        }

        private void RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
        {
            if (e.ActualDs == _Inst.Entries)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case "zdroj":
                        if (e.InsertMode)
                        {
                            // A value is restored only when it is non-empty, so a null or empty
                            // original leaves whatever the source selection put there.
                            string puvodniKodDph = e.UserData.GetString("PuvodniKodDph", null);

                            if (!string.IsNullOrEmpty(puvodniKodDph))
                                _Inst.DataContainer.SetItem(e.ActualDs, e.ActualRow, "kod_dph", puvodniKodDph);

                            string puvodniNazev = e.UserData.GetString("PuvodniNazev", null);

                            if (!string.IsNullOrEmpty(puvodniNazev))
                                _Inst.DataContainer.SetItem(e.ActualDs, e.ActualRow, "nazev", puvodniNazev);
                        }
                        break;
                }
            }
        }

        #endregion
    }
}
