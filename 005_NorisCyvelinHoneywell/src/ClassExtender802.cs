/*
 * Takes all of its event handling from ClassExtenderObjednavky unchanged.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    public class ClassExtender802 : ClassExtenderObjednavky
    {
    }
}
