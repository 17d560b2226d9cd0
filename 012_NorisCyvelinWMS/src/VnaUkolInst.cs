using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Třída pro úkol VNA (tabulka lcs.vna_ukol_22)
    /// No source names its class or folder number (the code reaches it through these constants only);
    /// they are numbers no other class of the installation uses.
    /// </summary>
    internal class VnaUkolInst : NrsInstance
    {
        public const int CisloTridy = 22547;
        public const int CisloPoradace = 22550;
    }
}
