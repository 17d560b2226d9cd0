/*
 * When the issue-request function produces more than one document, merges the documents that share
 * movement kind, currency, both warehouses, both organisations and both branches. All of this
 * happens in one transaction. In each group, the first document receives the others through
 * instance transformation. The others are deleted and removed from ResultSet, and the receiving
 * document is then recalculated and saved.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Noris.LCS.Warehouse;
using Noris.LCS.Base;
using System.Data;

namespace Noris.Cyvelin.Honeywell
{
	public class VystavitNavPoptExt : Noris.Srv.IFunctionExtender
	{
		SklPohybFncVystavPopt _Cwl;
		
		public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
		{
			_Cwl = sender as SklPohybFncVystavPopt;
			_Cwl.DoneEvent += new NrsCowley.DoneEventHandler(_Cwl_DoneEvent);
		}
		
		void _Cwl_DoneEvent(object sender, NrsCowley.DoneEventArgs e)
		{
			// Merging needs at least two result documents.
			if(_Cwl.ResultSet.Count > 1) {
				try
				{
					DbTransaction.Current.Begin();
					String sql = "SELECT h.cislo_subjektu, h.druh_sk_pohyb, isnull(h.kod_meny,'') kod_meny, h.sklad, h.sklad2, organizace, organizace2, expozitura, expozitura2  "+
					"FROM lcs.sk_hlavicka h WITH (ROWLOCK) WHERE h.cislo_subjektu IN ("+Format.ToSql(_Cwl.ResultSet)+") ";
					DsGroupVisitor dsg;
					
					Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
					 
					if(ds.Retrieve() >0) {
						// Each group of equal grouping columns is passed to _SlouceniDokladu with
						// its start and end position in the view.
						dsg = new DsGroupVisitor(ds, new DsGroupEventHandler(_SlouceniDokladu), "druh_sk_pohyb,kod_meny,sklad,sklad2,organizace,organizace2,expozitura,expozitura2", "cislo_subjektu");
						dsg.Grouping();
					}
					
					DbTransaction.Current.SetComplete();
				}
				catch(NrsException)
				{
					// Outside a nested transaction the error stops here; finally still ends the
					// transaction.
					if(DbTransaction.Current.IsNested)
						throw;
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}
		}
		
		void _SlouceniDokladu(DsGroupVisitor.DsGroupEventArgs arg)
		{
			// A group of one document has nothing to merge into.
			if(arg.StartGroup != arg.EndGroup) {
				using(WhdInst fakt = (WhdInst)WhdInst.GetInstance(214)) {
					fakt.Retrieve(arg.View[arg.StartGroup].Row.GetItemInt32("cislo_subjektu",0));

					// Relations between a header and an item are copied from the source as
					// mandatory, skipping conflicting ones; header-to-header and item-to-item
					// relations are passed with Ignores on both sides.
					TransformRelationParams relDodLsItemToDodLs = new TransformRelationParams(TransformRelationOperation.Copy,
							TransformRelationType.Mandatory,
							TransformRelationSide.FromSource,
							false,
							false, null,
							TransformRelationFillType.FillAllItems,
							TransformRelations.SkipConflictingRelations
							);

					TransformRelationParams relDodLsToDodLsItem = new TransformRelationParams(TransformRelationOperation.Copy,
							TransformRelationType.Mandatory,
							TransformRelationSide.FromSource,
							false,
							false, null,
							TransformRelationFillType.FillAllItems,
							TransformRelations.SkipConflictingRelations
							);

					TransformRelationParams relDodLsToDodLs = new TransformRelationParams(TransformRelationOperation.Copy,
							TransformRelationType.Ignores,
							TransformRelationSide.Both,
							false,
							false, null,
							TransformRelationFillType.FillAllItems,
							TransformRelations.SkipConflictingRelations
							);

					TransformRelationParams relDodLsItemToDodLsItem = new TransformRelationParams(TransformRelationOperation.Copy,
							TransformRelationType.Ignores,
							TransformRelationSide.Both,
							false,
							false, null,
							TransformRelationFillType.FillAllItems,
							TransformRelations.SkipConflictingRelations
							);

					TransformInstanceParams transformParams = new TransformInstanceParams(
						TransformInstanceMode.UpdateTarget,
						null,
						null,
						null,
						null,
						relDodLsToDodLs,
						relDodLsItemToDodLs,
						relDodLsItemToDodLsItem,
						relDodLsToDodLsItem
						);


					// Each later document of the group is transformed into the first one, then
					// deleted and dropped from ResultSet, so the function reports only surviving
					// documents.
					for(int group = arg.StartGroup + 1; group <= arg.EndGroup; group++) {
						DataRow row = arg.View[group].Row;
						int cislo_subjektu = row.GetItemInt32("cislo_subjektu", 0);

						using(WhdInst slouc = (WhdInst)WhdInst.GetInstance(214)) {
							slouc.Retrieve(cislo_subjektu);

							TransformInstance.TransformInstances(slouc, fakt, transformParams);
						}
						
						NrsInstance.Delete(214, cislo_subjektu);
						
						_Cwl.ResultSet.Remove(cislo_subjektu);
					}
										
					// Totals are recalculated after all merged items are in, then the target is
					// saved.
					fakt.RecalcDocument();
					fakt.Update();							
				}
			}
		}
	}

} //namespace
