/*
 * Declares an instance class with no members of its own, so all its behaviour comes from
 * NrsInstance.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    public class WmsZakazaneKombinaceInst : NrsInstance
    {
        
    }
}
