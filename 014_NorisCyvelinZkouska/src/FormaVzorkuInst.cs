/*
 * Declares an NrsInstance subclass tagged with class number 22549 and no added behavior.
 */
namespace Noris.Cyvelin.Zkouska
{
    public class FormaVzorkuInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22549;
        public FormaVzorkuInst() { }
    }
}
