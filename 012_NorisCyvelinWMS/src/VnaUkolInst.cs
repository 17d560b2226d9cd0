using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Třída pro úkol VNA (tabulka lcs.vna_ukol_22)
    /// </summary>
    internal class VnaUkolInst : NrsInstance
    {
        public const int CisloTridy = 22547;
        public const int CisloPoradace = 22550;
    }
}
