/*
 * Record class 22403, into which the batch export writes a failed send with its date, function
 * parameter and state; its window menu is disabled and retrieved records are form-protected.
 */
using Noris.Cyvelin.Srv;
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI.Window;

namespace Noris.Cyvelin.Honeywell
{
  public class LogChybECommerceInst : NrsInstance
  {
    public const int CisloTridy = 22403;

    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      Noris.Cyvelin.Srv.Globals.DisableMenu(e);
    }

    protected override void RetrieveAfter(RetrieveEventArgs e)
    {
      Noris.LCS.Base.Globals.FormProtectInstance(this);
    }
  }
}
