/*
 * Class extender that hooks into an instance's after-update event and then runs the zone duplicity
 * check for the saved record. It keeps only a weak reference to the instance.
 */
using System;
using static Noris.Repo.Classes;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
	/// Rozirene o: Test duplicity kodu zony (Operacni_zona)
	/// </summary>
	class WmsClassExtenderKmenovaKarta : INrsClassExtender
	{
		/// <summary>
		/// The weak reference does not keep the instance alive. _Inst returns null once the
		/// instance has been collected.
		/// </summary>
		private WeakReference<NrsInstance> _InstWeakReference;
		private NrsInstance _Inst => _InstWeakReference.TryGetTarget(out NrsInstance inst) ? inst : null;

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			if (sender is NrsInstance)
			{
				this._InstWeakReference = new WeakReference<NrsInstance>(sender as NrsInstance);
				_Inst.UpdateAfterEvent += new UpdateEventHandler(_UpdateAfterEvent);
			}
		}

		private void _UpdateAfterEvent(object sender, UpdateEventArgs e)
		{
			WmsZonaInst.KontrolaDuplicity(_Inst.RecordNumber, 0);
		}


	}
}
