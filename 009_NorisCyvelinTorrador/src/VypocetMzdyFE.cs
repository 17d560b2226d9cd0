/*
 * Hooks the host cowley's DoneEvent and, for any audit result other than Failed, runs function
 * 23533 in the first folder of class 341 through Globals.RunFunction, passing this extender.
 */
using Noris.Cyvelin.Srv;
using Noris.Srv;
using System;
using WeakReference = System.WeakReference;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// VypocetMzdyFE
    /// </summary>
    public class VypocetMzdyFE : IFunctionExtender
    {
		private WeakReference __Cwl = null;
		private NrsCowley _Cwl => (__Cwl != null && __Cwl.IsAlive ? __Cwl.Target : null) as NrsCowley;

		public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
		{
			__Cwl = new WeakReference(sender);

			// The sender must be an NrsCowley, because _Cwl casts the weakly held target and is
			// dereferenced here at once.
			_Cwl.DoneEvent += this.DoneEvent;
		}

		private void DoneEvent(object sender, NrsCowley.DoneEventArgs e)
		{
			if (e.AuditResult == NrsAuditResult.Failed)
			{
				return;
			}
			Noris.Cyvelin.Srv.Globals.RunFunction(23533, 0, Noris.Repo.Classes.GetClassFirstFolder(341), this);
		}
	}

}
