/*
 * Keeps the kontakt pick consistent with the master's organizace and expozitura. Picking a class
 * 24 contact copies its organization and branch onto the master. Once those are set, the contact
 * list offered for kontakt is filtered to match them.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// Vazba odběratel - kontaktní osoba
    /// </summary>
    public class ClassExtender824 : IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			this._Inst = Instance;
            _Inst.RelationFillEvent += new Noris.Srv.RelationFillEventHandler(this.RelationFillEvent);
            _Inst.RelationChangedAfterEvent += new Noris.Srv.RelationChangedEventHandler(this.RelationChangedAfterEvent);
		}

		private void RelationChangedAfterEvent(object sender, Noris.Srv.RelationChangedEventArgs e)
        {
			object relCol = e.RelationData.RelationColumnName;
			if (relCol != null)
			{
                string sRelationColumnName = e.RelationData.RelationColumnName;
                if (sRelationColumnName == "kontakt")
                {
					if (e.InsertMode == true)
					{
						if (e.RelationData.ClassNumber == 24)
						{
							// Values of zero or less mean the contact has none, so the master
							// keeps its current organizace or expozitura.
							int iOrg = SqlSelect.GetAttributeInt32(24, e.NewValue, "cislo_organizace");
							if (iOrg > 0)
								_Inst.DataContainer.SetRelation(_Inst.Master, 0, "organizace", iOrg);
							int iExp = SqlSelect.GetAttributeInt32(24, e.NewValue, "cislo_expozitury");
							if (iExp > 0)
								_Inst.DataContainer.SetRelation(_Inst.Master, 0, "expozitura", iExp);
						}
					}
				}
			}
        }

		private void RelationFillEvent(object sender, Noris.Srv.RelationFillEventArgs e)
		{
			object relCol = e.RelationData.RelationColumnName;
			if (relCol != null)
			{
                string sRelationColumnName = e.RelationData.RelationColumnName;
                if (sRelationColumnName == "kontakt")
                {
					if (e.RelationData.ClassNumber == 24)
					{
						// Each filter is added only when the master already has a positive value;
						// with neither set, all contacts are listed.
						int iOrg = _Inst.Master.GetItemInt32(0, "organizace");
						if (iOrg > 0)
							e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1443, "lcs.kontaktni_osoby.cislo_organizace", "=", iOrg);
						int iExp = _Inst.Master.GetItemInt32(0, "expozitura");
						if (iExp > 0)
							e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1018, "lcs.kontaktni_osoby.cislo_expozitury", "=", iExp);
					}
				}
			}
		}
	}
}
