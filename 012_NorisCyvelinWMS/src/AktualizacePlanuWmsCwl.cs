/*
 * Updates the plan of a single selected WMS document. Init rejects any selection other than
 * exactly one record. The document's wms_funkce is resolved to its base function, and the
 * retrieved document instance is dispatched to the matching plan-update method, whose results are
 * appended to ResultSet. Done adds a warning only after a successful run whose UserData has
 * CalledFromWmsClient set.
 */
using System.Collections.Generic;
using System.Data;

using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// CWL, které aktualizuje plán WMS od externího systému
	/// </summary>
	public class AktualizacePlanuWmsCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (RecordNumbers.Count != 1)
				Message.Error("BelneTia022008");      // Neplatný výběr
		}

		/// <summary>
		/// Vlastní funkce aktualizace plánu
		/// </summary>
		public void AktualizacePlanuWms()
		{
			int wmsFunkce = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "wms_funkce", false, 0);
			WMSFunkce fce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;

			using (WmsDokladInst istWmsDoklad = (WmsDokladInst)NrsInstance.GetInstance(RecordNumbersClassNumber))
			{
				istWmsDoklad.Retrieve(RecordNumbers[0]);

				switch (fce)
				{
					case WMSFunkce.PresunPodlePlanu:
						ResultSet.AddRange(istWmsDoklad.AktualizacePlanu());
						break;
					case WMSFunkce.MtBaleniVydej:
						ResultSet.AddRange(istWmsDoklad.AktualizacePlanuMT());
						break;
					default:
						// Any base function other than the two handled above is reported by its
						// name.
						Message.Error("BelneTia022012", SqlSelect.GetName((int)fce, 22256));// Tato akce je pro funkci %0 není určena
						break;
				}
			}
		}

		protected override void Done(NrsCowley.DoneEventArgs e)
		{
			if (e.AuditResult == Noris.Kernel.Auditor.ResultType.Success && UserData.GetBoolean("CalledFromWmsClient", false))
				Message.Warning("BelneTia022909");
		}
	}
}
