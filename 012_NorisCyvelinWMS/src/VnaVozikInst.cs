using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Třída pro vozík VNA (tabulka lcs.vna_vozik)
    /// No source names its class or folder number (the code reaches it through these constants only);
    /// they are numbers no other class of the installation uses.
    /// </summary>
    internal class VnaVozikInst : NrsInstance
    {
        public const int CisloTridy = 22548;
        public const int CisloPoradace = 22551;
    }
}
