/*
 * Class extender that narrows the zone relation picker to zones of the same warehouse as the
 * current record. It keeps a weak reference to the instance and handles only relation
 * R_PROCESZONA.
 */
using System;
using static Noris.Repo.Classes;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;
using Swift;
using Noris.Cyvelin.Srv;
using static Noris.Cyvelin.WMS.Pomocne;

namespace Noris.Cyvelin.WMS
{
	class WmsClassExtenderMisto : INrsClassExtender
	{
		private WeakReference<NrsInstance> _InstWeakReference;
		private NrsInstance _Inst => _InstWeakReference.TryGetTarget(out NrsInstance inst) ? inst : null;

		#region INrsClassExtender Members

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			if (sender is NrsInstance)
			{
				this._InstWeakReference = new WeakReference<NrsInstance>(sender as NrsInstance);
				_Inst.RelationFillEvent += new RelationFillEventHandler(_RelationFillEvent);
			}
		}

		#endregion

		private void _RelationFillEvent(object sender, RelationFillEventArgs e)
		{
			switch (e.RelationData.RelationNumber)
			{
				case R_PROCESZONA:
					int skla = _Inst.Master.GetItemInt32(0, "sklad");
					// The warehouse is read from master row 0 at the time the picker opens, so it
					// reflects any unsaved edit. Other relations get no extra filter.
					e.Omd.BrowseData.BigFilter.AddFilterRelation(0, R_SKLAD_ZONA, "lcs.wms_zona_22.sklad", "=", skla);
					return;
			}
		}


	}
}
