/*
 * Fills in a new card from a structured-number result left in the session. When the function's
 * Init event fires, it writes the result's name into alternativni_nazev and each relation pair
 * into the matching UDA relation of the caller's master row. It then removes the session entry, so
 * the result is applied only once.
 */
using System;
using System.Collections.Generic;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>Přepisovatelná funkční pilota pro upravu výchozí reference.</summary> 
    public class ChangePrimaryCardReferenceFE : IFunctionExtender
    {
        /// <summary>
        /// Yields null when the referenced object was collected or is not an NrsCowley.
        /// </summary>
        private NrsCowley _Cwl => (__Cwl is null || !__Cwl.IsAlive ? null : __Cwl.Target) as NrsCowley;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // Held weakly so the extender does not keep the function object alive; Register must
            // run before InitEvent, which reads it through _Cwl.
            __Cwl = new WeakReference(sender);
            _Cwl.InitEvent += new NrsCowley.InitEventHandler(InitEvent);
        }

        private void InitEvent(object sender, NrsCowley.InitEventArgs e)
        {
            if (_Cwl.Caller is INrsInstance caller)
            {
                if (Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"))
                {
                    VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult result =
                        Current.Session.UserData.Get("StrukturovaneCisloKKZM", null) as VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult;
                    if (result != null)
                    {
                        caller.DataContainer.SetItem(caller.Master, 0, "alternativni_nazev", result.Nazev);
                        // Each key is a UDA name without its prefix; GetUdaMasterPrefix supplies
                        // the prefix, so a key K becomes prefix + K and is set to the stored
                        // record number.
                        foreach (KeyValuePair<string, int> kv in result.Vztahy)
                            caller.DataContainer.SetRelation(caller.Master, 0, caller.GetUdaMasterPrefix() + kv.Key, kv.Value);
                    }
                    // Removed even when the stored value is not a result object, so a stale entry
                    // never reaches a later card.
                    Current.Session.UserData.Remove("StrukturovaneCisloKKZM");
                }
            }
        }

        private System.WeakReference __Cwl = null;
    }
}
