// Stands in for the ERP application server: its instance of the internal warehouse transfer (class 102).
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's internal transfer document: its entries come in pairs, the issue row followed by
    /// the receipt row of the same move.
    /// </summary>
    public partial class uo_vnitro_sk_instance : NrsInstance
    {
        public const int CisloTridy = 102;

        /// <summary>The other row of the pair that row <paramref name="row"/> belongs to.</summary>
        public int f_vrat_parek(int row) => row % 2 == 0 ? row + 1 : row - 1;
    }
}
