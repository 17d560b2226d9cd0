/*
 * Instance class holding only the constants for class 22685 and folder 22681.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    internal class WmsSoupiskaInst : NrsInstance
    {
        public const int CisloTridy = 22685;
        public const int CisloPoradace = 22681;
    }
}
