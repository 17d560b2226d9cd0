/*
 * Declares an empty internal subclass of NrsInstance that adds no members.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	internal class CisloPrepravyInst : Noris.Srv.NrsInstance { }
}
