using Noris.Srv;
using Noris.Repo;
using Swift;
using Noris.LCS.Warehouse;
using Noris.Cyvelin.WMS.Stores;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Obalova metoda, klient na serveru.
    /// </summary>
    public class WmsClientRequestCwl : ClientRequestCwl
    {
        public delegate void RegisterWmsFunctionsHandler(object sender);

        public event RegisterWmsFunctionsHandler RegisterWmsFunctionsEvent;

        /// <summary>
        /// Entry point for each terminal request; cowleys added to the session list while the
        /// request runs are run after it, before the response.
        /// </summary>
        public void WmsClientRequest()
        {
            // registrace vlastnich funkci
            FFunctionFactory.RegisterCyvelinWmsFunctions();

            if (RegisterWmsFunctionsEvent != null)
                RegisterWmsFunctionsEvent(this);

            //iniciální seznam cowleyů, jejichž ustřižení bude odloženo na HTTP response
            var seznamCwl = new List<INrsCowley>();
            // The key is removed at the end, also when the request ends with a message.
            Current.Session.UserData.Reset("WmsOdlozeneTisky", seznamCwl);

            try
            {
                base.ClientRequest();
            }
            finally
            {
                //důležité protáhnout se přes všechny a ukončit
                foreach (var cowley in seznamCwl)
                {
                    // Each deferred cowley runs in its own catch, so one failure does not stop the
                    // rest and each is still disposed.
                    try
                    {
                        using (cowley)
                        {
                            cowley.Run();
                        }
                    }
                    catch { }
                }
                Current.Session.UserData.Remove("WmsOdlozeneTisky");
            }
        }


        public override Datastore GetLogonInfo(string login, string domain)
        {
            KeyValueList parameters = new KeyValueList(true);
            parameters.Add("login", login);
            parameters.Add("domain", domain);
            KeyValueList cwlOutputParams;
            return GetDataCwl.GetDatastore(this, "userinfo", parameters, null, null,
                out cwlOutputParams);
        }

        /// <summary>
        /// Vrátí nejvyšší formulář dané session
        /// </summary>
        public override SwiftForm GetStartForm(Datastore logonInfoDs)
        {
            // Module and stock must be non-zero; user id 0 is allowed through.
            int userId = logonInfoDs.GetItemInt32(0, "userid", 0);

            int modul = logonInfoDs.GetItemInt32(0, "modul", 0);
            if (modul == 0)
                Message.Error("GatWMS022721"); // "modul"

            int sklad = logonInfoDs.GetItemInt32(0, "sklad", 0);
            if (sklad == 0)
                Message.Error("GatWMS022722"); // "sklad"

            return new FModul(sklad, userId , modul);
        }

        public override bool OznamovatZmenySkladu()
        {
            return WmsConfig.Current.oznamovat_zmeny_skladu == "A";
        }
    }
}
