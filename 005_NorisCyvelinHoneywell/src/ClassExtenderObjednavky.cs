/*
 * Shared order handling, used directly or through subclasses that override its virtual hooks.
 * Register stores the instance in the protected _Inst and hooks five events. Several of them lead
 * into _VymazSazbuDph, which clears sazba_dph on rows with no kod_dph when the master's organizace
 * is a foreign class 12 subject. It does so for one edited row, or for all rows just before a
 * save. Picking an organization also pulls currency, transport and branch defaults onto the master
 * or the row.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// Řada 502 - Doplnění evidence
    /// </summary>
    public class ClassExtenderObjednavky : IClassExtender
	{
		/// <summary>
		/// Protected so that subclasses can build SQL from RecordNumber after a save.
		/// </summary>
		protected Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			this._Inst = Instance;
            this._Inst.CheckBeforeUpdateEvent += new Noris.Srv.UpdateEventHandler(this.CheckBeforeUpdateEvent);
            _Inst.RelationChangedAfterEvent += new Noris.Srv.RelationChangedEventHandler(RelationChangedAfterEvent);
			_Inst.RelationFillEvent += new Noris.Srv.RelationFillEventHandler(RelationFillEvent);
			this._Inst.UpdateAfterEvent += new Noris.Srv.UpdateEventHandler(this.UpdateAfterEvent);
			this._Inst.ItemChangedAfterEvent += new Noris.Srv.ItemChangedEventHandler(this.ItemChangedAfterEvent);
		}

		private void ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
        {
			// A change of quantity or of either unit price re-runs the rate clearing for that row
			// only.
			string itemName = e.ActualItem;
			switch (itemName)
			{
				case "pocet_jednotka":
				case "cena_jedn":
				case "cena_jedn_mena":
                       _VymazSazbuDph(e.ActualRow);
					break;
				default:
					break;
			}
        }

        /// <summary>
        /// Empty hook called after a save; subclasses override it to run their own post-save
        /// statements.
        /// </summary>
        protected virtual void UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
        {
        }

		protected virtual void RelationFillEvent(object sender, Noris.Srv.RelationFillEventArgs e)
        {
			string sRelationColumnName = e.RelationData.RelationColumnName;
			switch (sRelationColumnName)
			{
				case "zdroj":
					// The zdroj list is filtered by the master's organizace as aktualni_dodavatel
					// only when at least one kmenova_karta_skladu has that supplier, so a supplier
					// without cards still gets the full list.
					int iDodavatel = _Inst.Master.GetItemInt32(0, "organizace");
                    if(iDodavatel > 0)
					{
						string sqlsel = @"select top 1 cislo_subjektu from lcs.kmenova_karta_skladu where aktualni_dodavatel=" + Format.ToSql(iDodavatel);
						if (SqlSelect.GetInt32(sqlsel) > 0) e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1937, @"lcs.kmenova_karta_skladu.aktualni_dodavatel", @"=", iDodavatel);
                    }
					break;
				default:
					break;
			}
        }

		protected virtual void RelationChangedAfterEvent(object sender, Noris.Srv.RelationChangedEventArgs e)
        {
			int relationNumber = e.RelationData.RelationNumber;
			switch (relationNumber)
			{
                case 1496:
                case 3502:
                    if (e.InsertMode == true)
					{
						_VymazSazbuDph(e.ActualRow);
                    }
					break;
				case 1505:
                case 3510:
                    if (e.InsertMode == true)
					{
						// A branch that belongs to a different organization than the newly chosen
						// one is cleared.
						int expozitura = e.ActualDs.GetItemInt32(e.ActualRow, "expozitura", 0);
						if (expozitura != 0 && e.NewValue != SqlSelect.GetAttributeInt32(40, expozitura, "cislo_organizace"))
							_Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", null);

						Int32Array numbers;
						if (Noris.Cyvelin.Srv.Globals.IsForeignSubject(e.NewValue))
						{
							string sqlsel = @"select reference_subjektu from lcs.subjekty s
									join lcs.vztahysubjektu v on v.cislo_vztaz_subjektu = s.cislo_subjektu
									where cislo_vztahu = 22260 and v.cislo_subjektu = " + Noris.Srv.Format.ToSql(e.NewValue);
							string sRef = SqlSelect.GetString(sqlsel);
							if (!string.IsNullOrEmpty(sRef))
							{
								// For a foreign subject, its relation 22260 reference becomes
								// kod_meny and switch_mena is set to "A"; an empty reference
								// changes nothing.
								_Inst.DataContainer.SetItem(_Inst.Master, 0, "switch_mena", "A");
								_Inst.DataContainer.SetItem(_Inst.Master, 0, "kod_meny", sRef);
							}
						}
						if (SqlSelect.GetRecordsForRelation(10771, e.NewValue, RelationSide.Forward, out numbers) > 0)
						{
							_Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zpus_dopravy", numbers[0]);
						}
						else
						{
							// Without a 10771 transport, looks at the organization's
							// expozitura_cizi rows. The row's expozitura is set only when there is
							// exactly one such row and it has a 10772 transport; two branches give
							// Retrieve() == 2, and nothing is set.
							string sqlsel = @"select vs.cislo_vztaz_subjektu zpusob_dopravy, e.cislo_subjektu expozitura
				                from lcs.expozitura_cizi e
				                left outer join lcs.vztahysubjektu vs on vs.cislo_subjektu=e.cislo_subjektu and cislo_vztahu=10772
				                where e.cislo_organizace=" + Format.ToSql(e.NewValue);
							Datastore myData;
							myData = VD.VD.SqlSelect_CreateDatastore(sqlsel);
							if (myData.Retrieve() == 1 && myData.GetItemInt32(0, "zpusob_dopravy", 0) > 0)
								_Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", Noris.Cyvelin.Srv.VersionDependence.GetItemIntNullable(myData, "expozitura"));
						}
					}
                    break;
                case 1506:
                case 3511:
                    if (e.InsertMode == true)
					{
						Int32Array numbers;
						if (Noris.Cyvelin.Srv.Globals.IsForeignSubject(e.NewValue))
						{
							string sqlsel = @"select reference_subjektu from lcs.subjekty s
									join lcs.vztahysubjektu v on v.cislo_vztaz_subjektu = s.cislo_subjektu
									where cislo_vztahu = 22307 and v.cislo_subjektu = " + Noris.Srv.Format.ToSql(e.NewValue);
							string sRef = SqlSelect.GetString(sqlsel);
							if (!string.IsNullOrEmpty(sRef))
							{
								_Inst.DataContainer.SetItem(_Inst.Master, 0, "switch_mena", "A");
								_Inst.DataContainer.SetItem(_Inst.Master, 0, "kod_meny", sRef);
							}
						}
						// Here the transport comes from the chosen record's own 10772 relation,
						// and only when that record is class 40.
						if (e.RelationData.ClassNumber == 40)
							if (SqlSelect.GetRecordsForRelation(10772, e.NewValue, RelationSide.Forward, out numbers) > 0)
								_Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zpus_dopravy", numbers[0]);
					}
                    break;
				default:
					break;
			}
		}

        /// <summary>
        /// Metoda CheckBeforeUpdateEvent
        /// </summary>
        protected virtual void CheckBeforeUpdateEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			// Passing null makes the clearing run over every entry row just before the save is
			// checked.
			_VymazSazbuDph(null);
		}

        private void _VymazSazbuDph(int? radek)
		{
			int iDodavatel = _Inst.Master.GetItemInt32(0, "organizace");
			if (iDodavatel > 0 && SqlSelect.GetClassNumber(iDodavatel) == 12)
			{
				if (Noris.Cyvelin.Srv.Globals.IsForeignSubject(iDodavatel))
				{
					string sKodDph;
					if (radek == null)
					{
						// A row whose kod_dph is empty or missing, read as "", gets sazba_dph set
						// to null; a row with any code keeps its rate.
						for (int i = 0; i < _Inst.Entries.RowCount(); i++)
						{
							sKodDph = _Inst.Entries.GetItemString(i, "kod_dph", "");
							if (sKodDph == "")
								_Inst.DataContainer.SetItem(_Inst.Entries, i, "sazba_dph", null);
						}
					}
					else
					{
						sKodDph = _Inst.Entries.GetItemString(radek.Value, "kod_dph", "");
						if (sKodDph == "")
							_Inst.DataContainer.SetItem(_Inst.Entries, radek.Value, "sazba_dph", null);
					}
				}
			}
		}
	}
}
