using Noris.Clients;
using Noris.Srv;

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
