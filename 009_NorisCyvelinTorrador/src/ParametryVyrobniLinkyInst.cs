using Noris.Clients;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Třída obsahující atributy a statické vazby třídy Parametry výrobní linky
    /// </summary>
    internal class ParametryVyrobniLinkyInst : NrsInstance
    {
        /// <summary>
        /// Class number of Parametry výrobní linky in the Noris repository.
        /// </summary>
        public const int CisloTridy = 22680; // Parametry výrobní linky
    }
}
