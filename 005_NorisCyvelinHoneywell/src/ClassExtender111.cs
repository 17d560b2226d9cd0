/*
 * When the prijemce relation is inserted on the master row with a recipient above 0, fills
 * defaults from that recipient: a payment term through relation 6234 if still empty, and master
 * relations 10742 and 10741 if absent.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	public class ClassExtender111 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.RelationChangedAfterEvent += new Noris.Srv.RelationChangedEventHandler(RelationChangedAfter);
		}

		public void RelationChangedAfter(object sender, Noris.Srv.RelationChangedEventArgs e)
		{
			int Prijemce;
			Noris.Srv.Int32Array Nalezene;
			switch (e.RelationData.RelationColumnName)
			{
				case "prijemce":
					if (e.InsertMode && e.ActualDs == _Inst.Master)
					{
						Prijemce = _Inst.Master.GetItemInt32(0, "prijemce", 0);
						if (Prijemce > 0)
						{
							if (_Inst.Master.IsNull(0, "platebni_podminka"))
							{							
								// Only the first record found is used; none found leaves the field
								// empty.
								if (0 < SqlSelect.GetRecordsForRelation(6234, Prijemce, RelationSide.Right, out Nalezene))
									_Inst.DataContainer.SetRelation(_Inst.Master, 0, "platebni_podminka", Nalezene[0]);
							}
							// Each relation is added only while the master has none of it on the
							// left side, so existing links are kept.
							if (_Inst.MasterRelations.GetRelations(10742, RelationSide.Left, out Nalezene)==0)
							{
								if (0 < SqlSelect.GetRecordsForRelation(ServisRelations.OrgZpDoprOdb, Prijemce, RelationSide.Left, out Nalezene))
									_Inst.MasterRelations.AddRelation(10742, Nalezene[0], RelationSide.Left);
							}
							if (_Inst.MasterRelations.GetRelations(10741, RelationSide.Left, out Nalezene)==0)
							{
								if (0 < SqlSelect.GetRecordsForRelation(10705, Prijemce, RelationSide.Left, out Nalezene))
									_Inst.MasterRelations.AddRelation(10741, Nalezene[0], RelationSide.Left);
							}
						}
					}
					break;
			}
		}
	}

}
