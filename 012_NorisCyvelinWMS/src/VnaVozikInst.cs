using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Třída pro vozík VNA (tabulka lcs.vna_vozik)
    /// </summary>
    internal class VnaVozikInst : NrsInstance
    {
        public const int CisloTridy = 22548;
        public const int CisloPoradace = 22551;
    }
}
