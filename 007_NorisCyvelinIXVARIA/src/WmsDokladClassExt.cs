/*
 * Handles WMS documents opened for update whose function has the standard function
 * IXVARIA_zmena_jakosti or IXVARIA_vychystani_vydejky, and keeps the source document (podklad) in
 * step with them. When the podklad relation is set to a class 210 record, the document's
 * obchodni_pripad is copied from that record. Before the WMS document is saved, the source
 * document is loaded and umisteni is cleared on every entry, along with jakost for a quality
 * change. The source document is saved only if that changed something.
 */
using Noris.Cyvelin.WMS;
using static Noris.Repo.Classes;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.IXVARIA
{
	/// <summary>
	/// Rozšíření třídy Noris.Cyvelin.WMS.WmsDokladInst
	/// </summary>
	internal class WmsDokladClassExt : INrsClassExtender
	{
		private WeakReference<NrsInstance> _InstWeakReference;
		private NrsInstance _Inst { get { return _InstWeakReference.TryGetTarget(out NrsInstance target) ? target : null; } }

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			if(sender is NrsInstance inst)
			{
				_InstWeakReference = new WeakReference<NrsInstance>(inst);
				_Inst.UpdateBeforeEvent += _Inst_UpdateBeforeEvent;
				_Inst.RelationChangedAfterEvent += _Inst_RelationChangedAfterEvent;
			}
		}

		private void _Inst_RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
		{
			// The function is read from the first master row; zero means no function, and the
			// handler does nothing.
			int wmsFunkce = _Inst.Master.GetItemInt32(0, "wms_funkce", 0);
			if(wmsFunkce > 0)
			{
				WMSFunkce stdFunkce = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);
				switch(stdFunkce)
				{
					case WMSFunkce.IXVARIA_zmena_jakosti:
					case WMSFunkce.IXVARIA_vychystani_vydejky:
						if(_Inst.OpenFor == OpenForType.Update)
						{
							switch(e.RelationData.RelationColumnName)
							{
								case "podklad":
									// The class of the new podklad decides the action; only class
									// 210 is handled.
									int dpClass = SqlSelect.GetClassNumber(e.NewValue);
									switch(dpClass)
									{
										case 210: // doklad
											int dpCasYP = SqlSelect.GetAttributeInt32(new RecordId(dpClass, e.NewValue), "obchodni_pripad", AttributeTypes.AtRelation, 0); // zakázka z podkladu
											// A zero order leaves the document's current
											// obchodni_pripad untouched.
											if(dpCasYP > 0)
												_Inst.DataContainer.SetRelation(_Inst.Master, e.ActualRow, "obchodni_pripad", dpCasYP);
											break;
									}
									break;
							}
						}
						break;
				}
			}
		}

		private void _Inst_UpdateBeforeEvent(object sender, UpdateEventArgs e)
		{
			int wmsFunkce = _Inst.Master.GetItemInt32(0, "wms_funkce", 0);
			// The standard function picks the branch; other functions leave the save unaffected.
			WMSFunkce stdFunkce = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);
			switch(stdFunkce)
			{
				case WMSFunkce.IXVARIA_zmena_jakosti:
				case WMSFunkce.IXVARIA_vychystani_vydejky:
					if(_Inst.OpenFor == OpenForType.Update)
					{
						int wmsPodklad = _Inst.Master.GetItemInt32(0, "podklad", 0);
						if(wmsPodklad > 0)
						{
							// The instance is created for the podklad's own class and is disposed
							// by the using block after the loop.
							using(INrsInstance podkladInstance = NrsInstance.GetInstance(SqlSelect.GetClassNumber(wmsPodklad)))
							{
								podkladInstance.Retrieve(wmsPodklad); // načte obsah dokladu
								for(int i = 0; i < podkladInstance.Entries.RowCount(); ++i)
								{
									podkladInstance.DataContainer.SetRelation(podkladInstance.Entries, i, "umisteni", 0); // prázdné umístění - není vyplněno kvůli položkám
									if(stdFunkce == WMSFunkce.IXVARIA_zmena_jakosti)
										podkladInstance.DataContainer.SetRelation(podkladInstance.Entries, i, "jakost", 0);
								}
								// Update is skipped when clearing changed nothing, for example
								// when every entry already had no location.
								if(podkladInstance.HasChanges)
								{
									podkladInstance.Update();
								}
							}
						}
					}
					break;
			}
		}
	}
}
