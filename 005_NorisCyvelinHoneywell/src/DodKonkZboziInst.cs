/*
 * Declares an empty instance class that adds no behaviour to NrsInstance.
 */
using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.Honeywell
{
	#region DodKonkZboziInst
    class DodKonkZboziInst : NrsInstance
    {
    }
    #endregion
}
