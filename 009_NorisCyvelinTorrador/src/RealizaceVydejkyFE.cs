/*
 * Subscribes to the warehouse document realization's after-actions event and passes the event
 * data, together with the realizing function object, to Globals.VratneObaly.
 */
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Zpracování vratných obalů po realizaci výdejky
    /// </summary>
    public class RealizaceVydejkyFE : IFunctionExtender
    {
        private System.WeakReference __Cowley;

        /// <summary>
        /// Null when the function object was collected or is not a WhDocFncRealizeBaseCwl; the
        /// handler passes this value on as it is.
        /// </summary>
        private WhDocFncRealizeBaseCwl _Cowley => (__Cowley is null || !__Cowley.IsAlive ? null : __Cowley.Target) as WhDocFncRealizeBaseCwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cowley = new System.WeakReference(sender);

            _Cowley.ActionsAfterRealizeAfterEvent += _ActionsAfterRealizeAfter;
        }

        private void _ActionsAfterRealizeAfter(object sender, WhDocFncRealizeBaseCwl.ActionsAfterRealizeEventArgs e)
        {
            Globals.VratneObaly(e, _Cowley);
        }
    }
}
