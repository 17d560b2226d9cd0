/*
 * Opens form 22221 for -22221, the folder number the disassembly configuration query filters on.
 */
using Noris.Cyvelin.VD;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Srv;

namespace Noris.Cyvelin.Montaz
{
    public class MontazConfigCwl : NrsCowley
    {
        public void konf_montaz()
		{
            Windows.OpenForm(22221, -22221);
		}
    }
}
