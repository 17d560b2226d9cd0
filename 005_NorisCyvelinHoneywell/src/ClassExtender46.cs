/*
 * Both hooks act only under "CZ" legislation. When relation 3388 is set on a row, the first hook
 * looks up a utvar and a person from the chosen record and puts them on the same row; how it looks
 * them up depends on that record's class. After a save, the second hook adds relation 1345 rows
 * from the 10831 targets of the faktura_dosla_hlavicka sklad.
 */
using Noris.Srv;
namespace Noris.Cyvelin.Honeywell
{
    public class ClassExtender46 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
            _Inst = Instance;
            _Inst.RelationChangedAfterEvent += new Noris.Srv.RelationChangedEventHandler(RelationChangedAfterEvent);
			this._Inst.UpdateAfterEvent += new Noris.Srv.UpdateEventHandler(this.UpdateAfterEvent);
		}

		void RelationChangedAfterEvent(object sender, Noris.Srv.RelationChangedEventArgs e)
        {
            int relationNumber = e.RelationData.RelationNumber;
            switch (relationNumber)
            {
                case 3388:
                    if (e.InsertMode == true)
                    {
                        if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
                        {
                            // Zero means not found; classes other than 347, 108 and 669 leave both
                            // at zero, so nothing on the row changes.
                            int iUtvar = 0;
							int iOsoba = 0;
							switch (e.RelationData.ClassNumber)
							{
								case 347:
									iUtvar = SqlSelect.GetAttributeInt32(e.RelationData.ClassNumber, e.NewValue, "utvar1");
									iOsoba = SqlSelect.GetAttributeInt32(e.RelationData.ClassNumber, e.NewValue, "osoba");
								break;
								case 108:
									Int32Array numbers;
									// Only the first forward 5702 target is used as utvar.
									if (SqlSelect.GetRecordsForRelation(5702, e.NewValue, RelationSide.Forward, out numbers) > 0) iUtvar = numbers[0];
									iOsoba = SqlSelect.GetAttributeInt32(e.RelationData.ClassNumber, e.NewValue, "spravce");
									break;
								case 669:
									// Takes the newest im_umisteni by datum_zmeny that is linked
									// to the chosen im_kus_umisteni through cisloimhr.
									string sqlsel = "select top 1 a.utvar, a.osoba from lcs.im_umisteni a join lcs.im_kus_umisteni b on b.cislo_subjektu = a.cisloim where b.cisloimhr = " + Noris.Srv.Format.ToSql(e.NewValue) + " order by a.datum_zmeny desc";
									Noris.Srv.Datastore ds = VD.VD.SqlSelect_CreateDatastore(sqlsel);
									if (ds.Retrieve() > 0)
									{
										iUtvar = ds.GetItemInt32(0, "utvar");
										iOsoba = ds.GetItemInt32(0, "osoba");
									}
									break;
								default:
									break;
							}
							if (iUtvar > 0) e.ActualDs.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "utvar", iUtvar);
							if (iOsoba > 0)
							{
								// Deleting before adding keeps a single relation 22268 person on
								// the row instead of piling them up.
								_Inst.EntriesRelations.DeleteRelations(22268,e.ActualRow);
								_Inst.EntriesRelations.AddRelation(22268, iOsoba, e.ActualRow);
							}
                        }
                    }
                    break;
                default:
                    break;
            }
        }
		
		private void UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
            {
				string _SqlCommand;

				// NOT EXISTS skips pairs already present, so repeated saves add only missing
				// targets and never remove old ones, unlike the delete-and-insert used for other
				// relations.
				_SqlCommand = @"insert lcs.vztahysubjektu
(cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu)
select 1345, sh.cislo_subjektu, v.cislo_vztaz_subjektu
from lcs.faktura_dosla_hlavicka sh
join lcs.vztahysubjektu v 
on  v.cislo_vztahu = 10831 and v.cislo_subjektu = sh.sklad
where not exists 
(select * from lcs.vztahysubjektu v2
 where v2.cislo_vztahu = 1345 and v2.cislo_subjektu = sh.cislo_subjektu
 and v2.cislo_vztaz_subjektu = v.cislo_vztaz_subjektu) 
and sh.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
			}
		}
	}
}
