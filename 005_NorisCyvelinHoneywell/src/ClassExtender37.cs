/*
 * Before a save, rejects a record whose konec_plan is later than the konec_plan of its zakazka,
 * read through RecordId with 111 and the zakazka number.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// kontrola: konec plan zakazky (IP) >= konec plan
	/// </summary>
	public class ClassExtender37 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.CheckBeforeUpdateEvent += new Noris.Srv.UpdateEventHandler(CheckBeforeUpdate);

		}

		public void CheckBeforeUpdate(object sender, Noris.Srv.UpdateEventArgs e)
		{
			int _IP = _Inst.Master.GetItemInt32(0, "zakazka", 0);
			if (_IP > 0)
			{
				DateTime? _Konec = SqlSelect.GetAttribute<DateTime?>(new RecordId(111, _IP), "konec_plan");
				DateTime? _Datum = _Inst.Master.GetItem<DateTime?>(0, "konec_plan");

				// Either date missing skips the check; equal dates pass, since only a strictly
				// earlier zakazka date raises GatHoney000021.
				if (_Konec.HasValue && _Datum.HasValue)
				{
					// datum musi byt vyssi
					if (_Konec.Value.CompareTo(_Datum.Value) < 0)
						Message.Error("GatHoney000021");
				}
			}
		}
	}
}
