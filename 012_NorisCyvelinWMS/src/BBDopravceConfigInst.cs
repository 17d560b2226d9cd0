/*
 * Instance class that adds nothing to the inherited NrsInstance behaviour.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    class BBDopravceConfigInst : NrsInstance
    {
    }
}
