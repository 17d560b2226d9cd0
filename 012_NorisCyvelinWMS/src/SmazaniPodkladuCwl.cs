/*
 * For each selected record, in its own transaction, removes the linked underlying record held in
 * its podklad attribute. The record's stav must be "R" and podklad must be set. The base function
 * of its WMS function must be in an allowed list. Then the link is cleared and the referenced
 * record is deleted. An NrsException for one record becomes a warning for that record, and the
 * loop goes on with the next one.
 */
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Úloha maže vykonané podklady.
	/// </summary>
	class SmazaniPodkladuCwl : NrsCowley
    {
		#region Public
		/// <summary>
		///Maže vykonané podklady pro dokumenty
		/// </summary>
		public void SmazaniPodkladu()
		{
			foreach (int rn in (List<int>)this.RecordNumbers)
			{
				try
				{					
					DbTransaction.Current.Begin();					
					
					// A missing stav reads as an empty string and therefore fails the check.
					if ("R" != SqlSelect.GetAttributeString(this.RecordNumbersClassNumber, rn, "stav", false, ""))
						Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, rn, "GatWMS022134");						

					int rnPodklad = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, rn, "podklad", false, 0);
					if (rnPodklad <= 0)
						Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, rn, "GatWMS022092");

					// kontrola povolených funkcí pro smazání
					int rnWmsFunkceDokumentu	= SqlSelect.GetAttributeInt32(22264, rn, "wms_funkce", false);					
					// The WMS function is read from the wms_funkce attribute of the same record
					// number under class 22264, and its base function is what is checked.
					WMSFunkce dokumentFunkce	= (WMSFunkce)Stores.WmsFunkce.GetInfo(rnWmsFunkceDokumentu).BaseFce;

					switch (dokumentFunkce)					
					{
						case WMSFunkce.PrijemZbozi:
						case WMSFunkce.VydejZbozi:
						case WMSFunkce.PodkladProPresun:
						case WMSFunkce.PresunPodlePlanu:
						case WMSFunkce.VytvoreniPlanu:
						case WMSFunkce.InventuraPozice:
						case WMSFunkce.InventuraZboziPozice:
						case WMSFunkce.Zapujcka:
						case WMSFunkce.MeziskladovyPrevod:
						case WMSFunkce.ImportVCaSarzi:
						case WMSFunkce.VytvoreniPoptavky:
						case WMSFunkce.BaleniVydejky:
						case WMSFunkce.VydejRezervace:
						case WMSFunkce.APOInventura:
						case WMSFunkce.AutomobileInventura:
							// povolené funkce
							break;
						// Any other base function is refused, and the message names that standard
						// function.
						default:
							// nemazat							
							Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, rn, "GatWMS022135", SqlSelect.GetName((int)dokumentFunkce, WmsFunkceStandardInst.CisloTridy));
							break;
					}

					// The link is cleared before the referenced record is deleted, in the same
					// transaction. The referenced record's class is looked up from its record
					// number.
					SqlSelect.SetAttribute(RecordNumbersClassNumber, rn, "podklad", false, null);					
					NrsInstance.Delete( SqlSelect.GetClassNumber(rnPodklad), rnPodklad);
					
					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, rn, "GatWMS022136");
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}		
		}
		#endregion	
	}
}
