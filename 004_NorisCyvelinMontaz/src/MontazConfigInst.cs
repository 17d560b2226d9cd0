/*
 * Declares the module's configuration instance, an NrsInstance subclass whose only member is an
 * empty constructor.
 */
using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;

using Noris.Cyvelin.Montaz;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Montaz
{
    #region Konfigurace modulu
    /// <summary>
    /// Konfigurace modulu montaze
    /// </summary>
    public class MontazConfigInst : NrsInstance
    {
        public MontazConfigInst()
        {
        }
    }
    #endregion
}
