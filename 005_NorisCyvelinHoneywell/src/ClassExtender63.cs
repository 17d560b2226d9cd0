/*
 * Under SK legislation, fills variabilni_symbol before a save from the reference of the first
 * record linked to the master by relation 5331; with no link the field is left as it is.
 */
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Plní se variabilni_symbol při uložení fa slovensko
	/// </summary>
	public class ClassExtender63 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.CheckBeforeUpdateEvent += new Noris.Srv.UpdateEventHandler(CheckBeforeUpdate);

		}

		public void CheckBeforeUpdate(object sender, Noris.Srv.UpdateEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "SK")
			{
				Int32Array PoziceIds;
				_Inst.MasterRelations.GetRelations(5331, RelationSide.Left, out PoziceIds);
				if (PoziceIds.Count > 0)
				{
					// Builds 'VA', the last five characters, a dot, the two characters from
					// position four (1-based) and '7': reference 'ABCDE-12345' gives
					// 'VA12345.DE7'.
					string sql = "select 'VA' + right(s.reference_subjektu,5) + '.' + substring(s.reference_subjektu,4,2) + '7' from lcs.subjekty s where cislo_subjektu="
						+ Format.ToSql(PoziceIds[0]);
					_Inst.DataContainer.SetItem(_Inst.Master, 0, "variabilni_symbol",SqlSelect.GetString(sql));
				}
			}
		}
	}
}
