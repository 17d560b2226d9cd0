/*
 * Keeps the relation 22432 links of a warehouse item consistent with its serial number. When the
 * item's vyrobni_cislo relation changes to a different value, that row's links are deleted in
 * memory. After each save, a SQL delete removes stored relation 22432 rows whose item serial
 * number differs from the shipment's batch. The instance is held weakly, and both handlers reach
 * it through _Inst.
 */
using System;
using System.Linq;

namespace Noris.Cyvelin.IXVARIA
{
	/// <summary>
	/// Extender pro třídu C_22432 - Položka obecné výdejky - aplikovaný do projektu pro IXVARIA
	/// </summary>
	internal class ObecnaVydejkaClassExt : Noris.Srv.INrsClassExtender
	{
		private WeakReference<Noris.Srv.NrsInstance> _InstWeakReference;
		/// <summary>
		/// Resolves the weak reference on each access and yields null once the instance has been
		/// collected.
		/// </summary>
		private Noris.Srv.NrsInstance _Inst { get { return _InstWeakReference.TryGetTarget(out Noris.Srv.NrsInstance target) ? target : null; } }

		public void Register(Noris.Srv.IEnableClassExtenders sender, Noris.Srv.NrsClassExtenderEventArgs e)
		{
			if(sender is Noris.Srv.NrsInstance inst)
			{
				// Stored before the subscriptions because _Inst reads this field.
				_InstWeakReference = new WeakReference<Noris.Srv.NrsInstance>(inst);
				_Inst.UpdateAfterEvent += _Inst_UpdateAfterEvent;
				_Inst.RelationChangedAfterEvent += _Inst_RelationChangedAfterEvent;
			}
		}

		private void _Inst_RelationChangedAfterEvent(object sender, Noris.Srv.RelationChangedEventArgs e)
		{
			// Only changes in the entries datastore count, and a change to the same value leaves
			// the links intact.
			if(e.ActualDs == _Inst.Entries)
			{
				switch(e.RelationData.RelationColumnName)
				{
					case "vyrobni_cislo":
						if(e.NewValue != e.OldValue)
							_Inst.EntriesRelations.DeleteRelations(22432, e.ActualRow);
						break;
				}
			}
		}

		private void _Inst_UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			// isnull(...,0) on both sides makes a missing serial number equal a missing batch, so
			// such rows are kept. The filter on p.cislo_subjektu limits the delete to the saved
			// record.
			string sql = $@"delete lcs.objektsubjekt
from lcs.objektsubjekt os
join lcs.sk_polozka p on p.cislo_objektu = os.cislo_objektu and p.cislo_subjektu = os.cislo_dokladu
join lcs.wms_zasilka_22 z on z.cislo_subjektu = os.cislo_subjektu
where os.cislo_vztahu = 22432 and isnull(p.vyrobni_cislo, 0) <> isnull(z.sarze, 0) and p.cislo_subjektu = {Noris.Srv.Format.ToSql(_Inst.RecordNumber)}"; // pouze pokud nebyla akceptována šarže (v průběžném stavu)
			Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
		}
	}
}
