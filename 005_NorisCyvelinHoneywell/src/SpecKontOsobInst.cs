/*
 * Declares an empty NrsInstance subclass with only a parameterless constructor.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    internal class SpecKontOsobInst : NrsInstance
    {
        public SpecKontOsobInst()
        {
        }
    }
}
