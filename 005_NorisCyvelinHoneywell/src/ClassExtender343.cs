/*
 * Under CZ legislation only, toggles edit protection of the master's reference_subjektu cell:
 * locked after a retrieve or an accepted update, unlocked after a reset or a duplicate. Under any
 * other legislation none of the handlers changes the form.
 */
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// 	Zablokování SvěřenýSubjekt pro LEGISLATIVU CZ
	/// </summary>
	public class ClassExtender343 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.RetrieveAfterEvent += new Noris.Srv.RetrieveEventHandler(RetrieveAfter);
			_Inst.DuplicateAfterEvent += new Noris.Srv.DuplicateEventHandler(DuplicateAfter);
			// Accepting an update locks the cell again, so a saved record ends in the same state
			// as a retrieved one.
			_Inst.UpdateAfterAcceptEvent += new UpdateEventHandler(_Inst_UpdateAfterAcceptEvent);
			_Inst.ResetAfterEvent += new ResetEventHandler(_Inst_ResetAfterEvent);

		}

		private void _Inst_UpdateAfterAcceptEvent(object sender, UpdateEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
				this._Inst.Master.Form.CellProtect(0, "reference_subjektu", true);
		}

		private void _Inst_ResetAfterEvent(object sender, ResetEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
				this._Inst.Master.Form.CellProtect(0, "reference_subjektu", false);
		}

		public void RetrieveAfter(object sender, Noris.Srv.RetrieveEventArgs e)
		{
			if(Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
			this._Inst.Master.Form.CellProtect(0, "reference_subjektu", true);
		}

		public void DuplicateAfter(object sender, Noris.Srv.DuplicateEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
				this._Inst.Master.Form.CellProtect(0, "reference_subjektu", false);
		}
	}
}
