/*
 * Fills in and restricts accounting dimensions on a document using rows of
 * lcs.vazba_ucetnich_dimenzi_22. AccountingDimensionLinksCE registers on an NrsInstance and
 * handles two of its events. When a dimension's lookup browse is filled, it limits the offered
 * subjects to those the link rows allow, given the dimensions already set. After a relation is set
 * in insert mode, it fills every other empty dimension on which all matching link rows agree. Both
 * handlers use the class's mapping list to find the definition for the relation involved, and both
 * call GetAccountingDimensionLinksData, which turns the values already on the current header or
 * item row into one query over the link table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Noris.Repo;

using System.Data;
using System.Collections;

using Noris.Srv;

namespace Noris.Cyvelin.General
{
    /// <summary>
    /// Definice třídy <see cref="AccountingDimensionLinksInst"/>.
    /// </summary>
    /// <definition>
    /// <name>Noris.Cyvelin.General.AccountingDimensionLinksInst</name>
    /// <title>Class <see cref="AccountingDimensionLinksInst"/></title>
    /// <summary>
    /// Serverová extenze pro 22: Vazba účetních dimenzí.
    /// </summary>
    /// </definition>
    public class AccountingDimensionLinksInst : NrsInstance
    {
		public const int CisloTridy = 22574;
    }

    /// <summary>
    /// Maps one column of the link table to the relation holding the same dimension on a host
    /// class's header (MasterRelation) and on its items (EntriesRelation). A 0 on either side means
    /// that side has no such relation.
    /// </summary>
    public class AccountingDimensionsLinksDefinition
    {
        /// <summary>
        /// Relation whose column in the link table holds the dimension. It is null for a definition
        /// built from a plain column name, whose values are then matched as reference patterns.
        /// </summary>
        public int? RelationNumber { get; set; }

        public string ColumnName { get; set; }

        public int MasterRelation { get; set; }

        public int EntriesRelation { get; set; }

        /// <summary>
        /// Relation-based definition; ColumnName stays null here and is taken from the relation
        /// when queries are built.
        /// </summary>
        public AccountingDimensionsLinksDefinition(int relationNumber, int masterRelation, int entriesRelation)
        {
            RelationNumber = relationNumber;
            MasterRelation = masterRelation;
            EntriesRelation = entriesRelation;
        }

        /// <summary>
        /// Column-based definition; RelationNumber stays null, and the handlers use that to skip
        /// this dimension when filtering browses or copying values.
        /// </summary>
        public AccountingDimensionsLinksDefinition(string columnName, int masterRelation, int entriesRelation)
        {
            ColumnName = columnName;
            MasterRelation = masterRelation;
            EntriesRelation = entriesRelation;
        }
    }

    /// <summary>
    /// Serverová extenze pro 22: Vazba účetních dimenzí.
    /// </summary>
    /// <sort>ZZ_Skupiny +11</sort>
    [Serializable]
	public class AccountingDimensionLinksCE : INrsClassExtender, IClassExtenderBase
    {
		/// <summary>
		/// Held weakly so the extender does not keep the instance alive; it is set in Register.
		/// </summary>
		private WeakReference<NrsInstance> _InstWeakReference;
		/// <summary>
		/// Built on first access from the host instance's class number and reused afterwards.
		/// </summary>
		private List<AccountingDimensionsLinksDefinition> _accountingDimensionsLinksDefinition = null;
        /// <summary>
        /// Definice vazeb dimenzi účetností
        /// </summary>
		protected List<AccountingDimensionsLinksDefinition> GetAccountingDimensionLinksDefinition
		{
			// List order matters: GetAccountingDimensionLinksData selects one column per entry in
			// this order, and _RelationChangedAfter reads result column j as entry j.
			get
			{
				if (_accountingDimensionsLinksDefinition == null)
				{
					// Classes 33, 46, 63, 65 and 82 each have their own relation numbers. Class 82
					// has no header relations (all 0) and no "ucet" entry.
					switch (_Inst.ClassNumber)
					{
                        case 33:
							_accountingDimensionsLinksDefinition = new List<AccountingDimensionsLinksDefinition>()
							{
                                new AccountingDimensionsLinksDefinition(24482, 0, 1237),
                                new AccountingDimensionsLinksDefinition(24483, 1324, 1764),
                                new AccountingDimensionsLinksDefinition(24484, 0, 5298),
                                new AccountingDimensionsLinksDefinition(24487, 1360, 1364),
                                new AccountingDimensionsLinksDefinition(24488, 1383, 1384),
                                new AccountingDimensionsLinksDefinition(24489, 0, 1702),
                                new AccountingDimensionsLinksDefinition(24491, 0, 5299),
                                new AccountingDimensionsLinksDefinition(24492, 0, 3387),
                                new AccountingDimensionsLinksDefinition(24493, 2514, 3386),
                                new AccountingDimensionsLinksDefinition("ucet", 0, 1236),
                            };
							break;
						case 46:
							_accountingDimensionsLinksDefinition = new List<AccountingDimensionsLinksDefinition>()
							{
								new AccountingDimensionsLinksDefinition(24482, 1704, 1705),
								new AccountingDimensionsLinksDefinition(24483, 1320, 1220),
								new AccountingDimensionsLinksDefinition(24484, 1964, 1965),
								new AccountingDimensionsLinksDefinition(24487, 1345, 1351),
								new AccountingDimensionsLinksDefinition(24488, 1370, 1371),
                                new AccountingDimensionsLinksDefinition(24489, 1701, 101142),
                                new AccountingDimensionsLinksDefinition(24491, 1966, 0),
								new AccountingDimensionsLinksDefinition(24492, 3377, 101375),
								new AccountingDimensionsLinksDefinition(24493, 2514, 0),
								new AccountingDimensionsLinksDefinition("ucet", 1075, 1076),
							};
							break;
						case 63:
							_accountingDimensionsLinksDefinition = new List<AccountingDimensionsLinksDefinition>()
							{
								new AccountingDimensionsLinksDefinition(24482, 1712, 1713),
								new AccountingDimensionsLinksDefinition(24483, 1323, 220),
								new AccountingDimensionsLinksDefinition(24484, 2714, 2725),
								new AccountingDimensionsLinksDefinition(24487, 1349, 1359),
								new AccountingDimensionsLinksDefinition(24488, 1381, 1382),
                                new AccountingDimensionsLinksDefinition(24489, 102195, 102196),
                                new AccountingDimensionsLinksDefinition(24491, 0, 2721),
								new AccountingDimensionsLinksDefinition(24492, 3381, 3383),
								new AccountingDimensionsLinksDefinition(24493, 2514, 3392),
								new AccountingDimensionsLinksDefinition("ucet", 1116, 1225),
							};
							break;
						case 65:
							_accountingDimensionsLinksDefinition = new List<AccountingDimensionsLinksDefinition>()
							{
								new AccountingDimensionsLinksDefinition(24482, 1708, 1709),
								new AccountingDimensionsLinksDefinition(24483, 1321, 1392),
								new AccountingDimensionsLinksDefinition(24484, 2090, 2644),
								new AccountingDimensionsLinksDefinition(24487, 1346, 1353),
								new AccountingDimensionsLinksDefinition(24488, 1372, 1373),
                                new AccountingDimensionsLinksDefinition(24489, 1453, 101145),
                                new AccountingDimensionsLinksDefinition(24491, 0, 13),
								new AccountingDimensionsLinksDefinition(24492, 3378, 101376),
								new AccountingDimensionsLinksDefinition(24493, 0, 3389),
								new AccountingDimensionsLinksDefinition("ucet", 1136, 1139),
							};
							break;
						case 82:
							_accountingDimensionsLinksDefinition = new List<AccountingDimensionsLinksDefinition>()
							{
								new AccountingDimensionsLinksDefinition(24482, 0, 3286),
								new AccountingDimensionsLinksDefinition(24483, 0, 3282),
								new AccountingDimensionsLinksDefinition(24484, 0, 3280),
								new AccountingDimensionsLinksDefinition(24487, 0, 3281),
								new AccountingDimensionsLinksDefinition(24488, 0, 3283),
                                new AccountingDimensionsLinksDefinition(24489, 0, 3285),
                                new AccountingDimensionsLinksDefinition(24491, 0, 0),
                                new AccountingDimensionsLinksDefinition(24492, 0, 3384),
                                new AccountingDimensionsLinksDefinition(24493, 0, 0),
                            };
							break;
					}
				}
                return _accountingDimensionsLinksDefinition;
			}
		}

		private NrsInstance _Inst
		{
			get
			{
				NrsInstance inst;
				// Gives null once the instance has been collected.
				return _InstWeakReference.TryGetTarget(out inst) ? inst : null;
			}
		}

		#region INrsClassExtender Members

        /// <summary>
        /// Registrace extenze
        /// </summary>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
			// Only NrsInstance senders get the two event handlers attached.
			if (sender is NrsInstance inst)
			{
				_InstWeakReference = new WeakReference<NrsInstance>(inst);
				_Inst.RelationFillEvent += _RelationFillEvent;
				_Inst.RelationChangedAfterEvent += _RelationChangedAfter;
			}
        }
		
		private void _RelationFillEvent(object sender, RelationFillEventArgs e)
		{
			// A relation on Master or MasterRelations counts as a header dimension and uses
			// MasterRelation. Anything else counts as an item dimension and uses EntriesRelation.
			bool isMaster = e.ActualDs == _Inst.Master || e.ActualDs == _Inst.MasterRelations;
			// Takes the first definition whose relation on that side is the one being browsed. If
			// none matches, the browse is not an accounting dimension and stays unfiltered.
			AccountingDimensionsLinksDefinition owner = GetAccountingDimensionLinksDefinition.Where(x => isMaster ? x.MasterRelation == e.RelationData.RelationNumber : x.EntriesRelation == e.RelationData.RelationNumber).FirstOrDefault();
			if (owner != null)
			{
				if (owner.RelationNumber != null)
				{
					Relations.Info relationInfo = Relations.GetInfo(owner.RelationNumber.Value);
					// Leaves the browse alone when it lists a class other than those the link
					// column points to.
					if (!relationInfo.RelClassNumbers.Contains(e.Omd.BrowseData.ClassNumber))
						return;
				}
				// Passes the browsed relation as ignoredRelation so its own current value does not
				// narrow the link rows. For DynamicRelations the row is ActualDataRowNumber,
				// otherwise ActualRow.
				Datastore accDimensionLinkCodeId = GetAccountingDimensionLinksData(isMaster, e.ActualDs is DynamicRelations ? e.ActualDataRowNumber : e.ActualRow, e.RelationData.RelationNumber);
				if (accDimensionLinkCodeId != null && accDimensionLinkCodeId.RowCount() > 0)
				{
                    if (owner.RelationNumber != null)
                    {
                        // Collects the distinct non-zero values of this dimension's column, which
                        // is aliased by its relation number. For example, rows holding 12, 12, 0
                        // and 15 give the filter cislo_subjektu in (12,15).
                        IEnumerable<int> aclinks= accDimensionLinkCodeId.AsEnumerable().Select(x => Datastore.GetRelation(x, owner.RelationNumber.ToString())).Where(x => x > 0).Distinct();
                        // If the rows hold only zeros, no filter is added and all subjects stay
                        // selectable.
                        if (aclinks.Count() > 0)
							e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.subjekty.cislo_subjektu", "lcs.subjekty.cislo_subjektu in (" + String.Join(",", aclinks) + ")");						
                    }
				}
			}
		}
		
		private void _RelationChangedAfter(object sender, RelationChangedEventArgs e)
		{
			// Defaults are filled only while records are being inserted.
			if (!e.InsertMode)
				return;
			// Changes made by this handler carry this marker in their user data, so the events
			// they raise stop here instead of recursing.
			if (e.UserData.ContainsKey("AccountingDmensionLinksBinding"))
				return;
			
			bool isMaster = e.ActualDs == _Inst.Master || e.ActualDs == _Inst.MasterRelations;
			AccountingDimensionsLinksDefinition owner = GetAccountingDimensionLinksDefinition.Where(x => isMaster ? x.MasterRelation == e.RelationData.RelationNumber : x.EntriesRelation == e.RelationData.RelationNumber).FirstOrDefault();
			if (owner == null)
				return;
			Relations.Info ownerInfo = Relations.GetInfo(e.RelationData.RelationNumber);
			int dataRowNo = e.ActualDs is DynamicRelations ? e.ActualDataRowNumber : e.ActualRow;
			// Unlike the browse filter, no relation is ignored here: the value just set takes part
			// in the lookup.
			Datastore accDimensionLinkCodeId = GetAccountingDimensionLinksData(isMaster, dataRowNo);
			if (accDimensionLinkCodeId != null && accDimensionLinkCodeId.RowCount() > 0)
			{
				KeyValueList userData = new KeyValueList(false);
				userData.Add("AccountingDmensionLinksBinding", true);
				// Result columns line up with definitions by index, because the query selects
				// exactly one column per definition.
				for (int j = 0; j < accDimensionLinkCodeId.Columns.Count; j++)
				{
					// The column-based "ucet" definition is never filled in.
					if (GetAccountingDimensionLinksDefinition[j].RelationNumber == null)
						continue;
					IEnumerable<int> distinctValues = accDimensionLinkCodeId.AsEnumerable().Select(x => Datastore.GetRelation(x, j)).Distinct();
					// A value is applied only when every matching row shares it. For example, link
					// rows giving 40 and 40 set 40, while 40 and 41 leave the dimension empty.
					if (distinctValues.Count() == 1)
					{
						int accValueId = accDimensionLinkCodeId.GetRelation(0, j);
						// A shared 0 means the link rows leave this dimension open.
						if(accValueId == 0)
							continue;
						int relationNumber = isMaster ? GetAccountingDimensionLinksDefinition[j].MasterRelation : GetAccountingDimensionLinksDefinition[j].EntriesRelation;
						// This host side has no relation for the dimension.
						if(relationNumber == 0)
							continue;
						ownerInfo = Relations.GetInfo(relationNumber);
						// Relation type is a dynamic relation read from MasterRelations or
						// EntriesRelations. Other types are a column on the Master or Entries
						// datastore, named by the third dot-separated part of ColumnName.
						if (ownerInfo.Type == Relations.Type.Relation)
						{
							Int32Array relations = new Int32Array();
							if (isMaster)
							{
								// When the relation's class is this instance's class, the instance
								// is its master side; otherwise it is the entry side.
								RelationSide side = ownerInfo.ClassNumber == _Inst.ClassNumber ? RelationSide.Master : RelationSide.Entry;
								_Inst.MasterRelations.GetRelations(relationNumber, side, ref relations);
								// Existing values are never overwritten; a link is added only when
								// none exists yet.
								if (relations.Count == 0)
									_Inst.DataContainer.AddDynamicRelation(relationNumber, accValueId, side, userData);
							}
							else
							{
								_Inst.EntriesRelations.GetRelations(relationNumber, dataRowNo, ref relations);
								if (relations.Count == 0)
									_Inst.DataContainer.AddDynamicEntryRelation(relationNumber, accValueId, dataRowNo, userData);
							}
						}
						else
						{
							Datastore dsrelations = isMaster ? _Inst.Master : _Inst.Entries;
							string columnName = ownerInfo.ColumnName.Split('.')[2];
							// Likewise, a column value is set only while it is still null.
							if (dsrelations.IsNull(dataRowNo, columnName))
								_Inst.DataContainer.SetRelation(dsrelations, dataRowNo, columnName, accValueId, userData);
						}
					}
				}
			}
		}
		
        /// <summary>
        /// Builds one SELECT that returns, for each definition in list order, the link column
        /// aliased by its relation number or its own name. Rows are limited by every dimension
        /// already set on the given header or item row. A dimension with no relation on this side,
        /// or equal to ignoredRelation, adds a column but no condition. When no condition results,
        /// it returns an empty Datastore without querying, which callers treat as no matches.
        /// </summary>
        protected Datastore GetAccountingDimensionLinksData(bool isMaster, int actualRow, int ignoredRelation = 0)
		{
			List<string> accDimensionLinksSelects = new List<string>();
			List<string> accDimensionLinksWheres = new List<string>();
			List<DbParameter> accDimensionLinksParameters = new List<DbParameter>();
			
			foreach (AccountingDimensionsLinksDefinition accDimensionLinksDefinition in GetAccountingDimensionLinksDefinition)
			{
				string accDimensionLinksColumnName = accDimensionLinksDefinition.ColumnName;

				if (accDimensionLinksDefinition.RelationNumber != null)
				{
					Relations.Info relationInfo = Relations.GetInfo(accDimensionLinksDefinition.RelationNumber.Value);
					// The link column name is the third dot-separated part of the relation's
					// column name.
					accDimensionLinksColumnName = relationInfo.ColumnName.Split('.')[2];
					accDimensionLinksSelects.Add(string.Format("{0} AS '{1}'", accDimensionLinksColumnName, relationInfo.RelationNumber));
				}
				else
					accDimensionLinksSelects.Add(string.Format("{0} AS '{0}'", accDimensionLinksColumnName));
				
				int relationNumber = isMaster ? accDimensionLinksDefinition.MasterRelation : accDimensionLinksDefinition.EntriesRelation;
				if (relationNumber == 0 || relationNumber == ignoredRelation)
					continue;
				
				Relations.Info relationInfoBase = Relations.GetInfo(relationNumber);
				// A dynamic relation may hold several records, so it becomes an IN condition over
				// the whole array.
				if (relationInfoBase.Type == Relations.Type.Relation)
				{
					Int32Array relations = new Int32Array();
					if (isMaster)
					{
						RelationSide side = relationInfoBase.ClassNumber == _Inst.ClassNumber ? RelationSide.Master : RelationSide.Entry;
						_Inst.MasterRelations.GetRelations(relationNumber, side, ref relations);
					}
					else
						_Inst.EntriesRelations.GetRelations(relationNumber, actualRow, ref relations);
					if (relations.Count > 0)
					{
						// The parameter is named after the definition's relation number, so
						// parameter names differ from one dimension to the next.
						DbParameter accDimensionLinkRelationParameter = new DbParameter(string.Format("RN{0}", accDimensionLinksDefinition.RelationNumber), relations);
						accDimensionLinksWheres.Add(string.Format("{0} IN ({1})", accDimensionLinksColumnName, accDimensionLinkRelationParameter));
						accDimensionLinksParameters.Add(accDimensionLinkRelationParameter);
					}
				}
				else
				{
					Datastore dsrelations = isMaster ? _Inst.Master : _Inst.Entries;
					int relation = dsrelations.GetRelation(actualRow, relationInfoBase.ColumnName.Split('.')[2] ?? "");
					// An empty or zero value adds no condition.
					if (relation > 0)
					{
						if (accDimensionLinksDefinition.RelationNumber != null)
						{
							DbParameter accDimensionLinkRelationParameter = new DbParameter(string.Format("RN{0}", accDimensionLinksDefinition.RelationNumber), relation);
							accDimensionLinksWheres.Add(string.Format("{0} = {1}", accDimensionLinksColumnName, accDimensionLinkRelationParameter));
							accDimensionLinksParameters.Add(accDimensionLinkRelationParameter);
						}
						else
						{
							// The column-based dimension stores patterns, not ids, so the record's
							// reference is matched as reference LIKE column.
							string reference = SqlSelect.GetReference(relation);
							DbParameter accDimensionLinkReferenceParameter = new DbParameter(accDimensionLinksDefinition.ColumnName ?? "", reference);
							string strSql = string.Format(@"
                                SELECT
                                    cislo_nonsubjektu,
                                    {0}
                                FROM lcs.vazba_ucetnich_dimenzi_22
                                WHERE {1} LIKE {2}
                                ORDER BY LEN({3}) DESC", accDimensionLinksColumnName, accDimensionLinkReferenceParameter, accDimensionLinksColumnName, accDimensionLinksColumnName);
							Datastore dsless = SqlSelect.RetrieveDatastore(strSql, new DbParameter[] { accDimensionLinkReferenceParameter });
							// When several patterns match, the longest one that does not start
							// with % wins. For example, reference 504100 matches both 504% and 5%,
							// so the row holding 504% is chosen and the query filters to that
							// row's cislo_nonsubjektu.
							if (dsless.RowCount() > 1)
							{
								int id = 0;
								int[] ids = dsless.AsEnumerable().Where(x => !Datastore.GetItem<string>(x, accDimensionLinksColumnName).StartsWith("%")).Select(x => Datastore.GetRelation(x, "cislo_nonsubjektu")).ToArray();
								if (ids.Count() > 0)
									id = ids.First();
								// If every match starts with %, the plain LIKE condition is kept
								// so that all of those rows stay in play.
								if (id > 0)
								{
									accDimensionLinkReferenceParameter = new DbParameter("AccDimensionLinkRecord", id);
									accDimensionLinksWheres.Add(string.Format("cislo_nonsubjektu = {0}", accDimensionLinkReferenceParameter));
									accDimensionLinksParameters.Add(accDimensionLinkReferenceParameter);
								}
								else
								{
									accDimensionLinksWheres.Add(string.Format("{0} LIKE {1}", accDimensionLinkReferenceParameter, accDimensionLinksColumnName));
									accDimensionLinksParameters.Add(accDimensionLinkReferenceParameter);
								}
							}
							else
							{
								// With a single match or none there is nothing to choose, so the
								// LIKE condition is used directly.
								accDimensionLinksWheres.Add(string.Format("{0} LIKE {1}", accDimensionLinkReferenceParameter, accDimensionLinksColumnName));
								accDimensionLinksParameters.Add(accDimensionLinkReferenceParameter);
							}
						}
					}
				}
			}
			
			if (accDimensionLinksWheres.Count > 0)
			{
				// Conditions are joined with AND, so a link row must agree with every dimension
				// already set.
				string accDimensionLinksSql = string.Format("SELECT {0} FROM lcs.vazba_ucetnich_dimenzi_22 WHERE {1}", string.Join(", ", accDimensionLinksSelects), string.Join(" AND ", accDimensionLinksWheres));
				return SqlSelect.RetrieveDatastore(accDimensionLinksSql, accDimensionLinksParameters);
			}
			return new Datastore();
		}

		#endregion
    }
}
