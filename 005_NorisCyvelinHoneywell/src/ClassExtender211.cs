using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// extender pro plaky servisu - po navrat nastavi default umisteni dle skladu
	/// </summary>
	public class ClassExtender211 : Noris.Srv.IClassExtender
	{
		/// <summary>
		/// Strong reference to the instance; compare ClassExtender214, which holds it weakly.
		/// </summary>
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.ResetAfterEvent += new Noris.Srv.ResetEventHandler(ResetAfter);
			_Inst.CheckBeforeUpdateEvent += new Noris.Srv.UpdateEventHandler(CheckBeforeUpdateEvent);
		}

		/// <summary>
		/// Before saving, every entry row with no location gets the warehouse's default location.
		/// </summary>
		private void CheckBeforeUpdateEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			int Sklad;
			Sklad = _Inst.Master.GetItemInt32(0, "sklad", 0);
			if (Sklad > 0)
			{
				int ClassNo;
				int DefPolohy;
				ClassNo = SqlSelect.GetClassNumber(Sklad);
				// Returns 0 when the warehouse has no default; as in ResetAfter, this path
				// tests for 0 and then leaves the rows empty.
				DefPolohy = SqlSelect.GetAttributeInt32(ClassNo, Sklad, "implicitni_umisteni", false, 0);
				for (int i = 0; i < _Inst.Entries.RowCount();i++)
				{
					if (DefPolohy > 0 && _Inst.Entries.IsNull(i, "umisteni"))
						_Inst.DataContainer.SetRelation(_Inst.Entries, i, "umisteni", DefPolohy);		
				}
			}
		}


		/// <summary>
		/// After a reset, the header location is prefilled from the warehouse default, but only
		/// when that default is positive.
		/// </summary>
		public void ResetAfter(object sender, Noris.Srv.ResetEventArgs e)
		{
			int Sklad;
			Sklad = _Inst.Master.GetItemInt32(0, "sklad", 0);
		
			
			if (Sklad > 0)
			{
				int ClassNo;
				int DefPolohy;
				ClassNo = SqlSelect.GetClassNumber(Sklad);
				DefPolohy = SqlSelect.GetAttributeInt32(ClassNo, Sklad, "implicitni_umisteni", false, 0);
				if (DefPolohy>0)
					_Inst.DataContainer.SetRelation(_Inst.Master, 0, "umisteni", DefPolohy);
			}
		}
	}
}
