/*
 * Declares an NrsInstance subclass tagged with class number 22656 and no added behavior.
 */
namespace Noris.Cyvelin.Zkouska
{
    public class CetnostOdberuVzorkuInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22656;
        public CetnostOdberuVzorkuInst() { }
    }
}
