/*
 * Instance type that adds nothing but its class number and folder number, as constants for callers
 * that open its records.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Balikobotova konfigurace
    /// </summary>
    internal class WmsBalikobotInst : NrsInstance
    {
        public const int CisloTridy = 22531;


        public const int CisloPoradace = 22525;
    }
}
