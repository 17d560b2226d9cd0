/*
 * Before an internal transfer opened for update is saved, this walks its entries and adjusts each
 * row of typ "2" that is linked through relation 22677 to exactly one WMS item. It looks up that
 * item's WMS document and then the document's WMS function. The function's reference selects the
 * action. A quality change sets the paired row's jakost relation to the quality found by prefix. A
 * picking of an issue note replaces the row's sarze with the batch related to it through relation
 * 100402.
 */
using Noris.LCS.Warehouse;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.WMS;
using System;
using System.Linq;

namespace Noris.Cyvelin.IXVARIA
{
	/// <summary>
	/// Extender pro třídu 102 - Interní přemístění, v uživatelském projektu pro IXVARIA.
	/// </summary>
	public class VnitroskladovyPrevodClassExt : INrsClassExtender
	{
		private WeakReference<uo_vnitro_sk_instance> _InstWeakReference;
		/// <summary>
		/// Null once the instance has been collected.
		/// </summary>
		private uo_vnitro_sk_instance _Inst => _InstWeakReference.TryGetTarget(out uo_vnitro_sk_instance target) ? target : null;

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			if(sender is uo_vnitro_sk_instance inst)
			{
				_InstWeakReference = new WeakReference<uo_vnitro_sk_instance>(inst);
				_Inst.CheckBeforeUpdateEvent += _Inst_CheckBeforeUpdateEvent;
			}
		}

		private void _Inst_CheckBeforeUpdateEvent(object sender, UpdateEventArgs e)
		{
			// Records opened for any other purpose pass through unchanged.
			if(_Inst.OpenFor == OpenForType.Update)
			{
				// Buffers shared by all loop iterations and refilled by each lookup.
				Int32Array sLinkRows = null;
				Int32Array relatedInstances = null;
				Int32Array rels = null;

				for(int i = 0; i < _Inst.Entries.RowCount(); ++i)
				{
					string typ = _Inst.Entries.GetItemString(i, "typ");
					// A row with no link or with several links is left as it is.
					if(typ == "2" && _Inst.EntriesRelations.GetRelations(22677, i, ref sLinkRows) == 1)
					{
						int sRow = sLinkRows[0];
						int wmsDoklad = SqlSelect.GetAttributeInt32(22265, sRow, "wms_doklad", false);
						int wmsFunkce = SqlSelect.GetAttributeInt32(22264, wmsDoklad, "wms_funkce", false);

						switch(SqlSelect.GetReference(wmsFunkce))
						{
							case "IXVARIA_zmena_jakosti":
								string reference = SqlSelect.GetAttributeString(22265, sRow, "string_1", AttributeTypes.AtRawString, "");
								// Prefix match, so identifier "A" finds both "A1" and "AB";
								// exactly one hit is required.
								string sql = "select cislo_subjektu from lcs.norma where reference_subjektu like " + Format.ToSql($"{reference}%");
								if(1 != SqlSelect.GetInt32Array(sql, ref relatedInstances))
									Message.Error("Nepodařilo se jednoznačně dohledat jakost dle identifikátoru '%0'.", reference);
								// The quality is set on the paired row returned by f_vrat_parek,
								// not on row i itself.
								int parek = _Inst.f_vrat_parek(i);
								_Inst.DataContainer.SetRelation(_Inst.Entries, parek, "jakost", relatedInstances[0]);
								break;
							case "IXVARIA_vychystani_vydejky":
								string identifikatorJakosti = SqlSelect.GetAttributeString(22265, sRow, "string_1", AttributeTypes.AtRawString, "");
								int seznamSarzi_GENERIC = _Inst.Entries.GetItemInt32(i, "sarze", 0);
                                // Both an identifier and a positive batch are needed; otherwise
                                // the row keeps its batch.
                                if (!string.IsNullOrEmpty(identifikatorJakosti) && seznamSarzi_GENERIC > 0)
                                {
									if (1 != SqlSelect.GetRecordsForRelation(100402, seznamSarzi_GENERIC, RelationSide.DownUp, ref rels))
										Message.Error("Nepodařilo se dohledat původní šarži.");
                                    else
									{
										int sarze = rels[0];
										_Inst.Entries.SetItem(i, "sarze", sarze);
									}
								}
								break;
						}
					}
				}
			}
		}
	}
}
