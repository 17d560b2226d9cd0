using Noris.Clients;
using Noris.Clients.Win;
using Noris.Srv;
using Noris.Srv.Menu;
using Noris.LCS.Base.WorkObjects;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Třída obsahující atributy a statické vazby třídy Kód odpadu
    /// </summary>
    public class KodOdpaduInst : NrsInstance
    {
        /// <summary>
        /// Class number of Kód odpadu in the Noris repository.
        /// </summary>
        public const int CisloTridy = 22698; // Kód odpadu
    }
}
