/*
 * Declares an NrsInstance subclass tagged with class number 22664 and no added behavior.
 */
namespace Noris.Cyvelin.Zkouska
{
    public class HodnotaMereniInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22664;
        public HodnotaMereniInst() { }
    }
}
