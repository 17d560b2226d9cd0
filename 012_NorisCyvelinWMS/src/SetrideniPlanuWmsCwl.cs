/*
 * For one selected WMS document whose base function is PresunPodlePlanu, InventuraZboziPozice or
 * MtBaleniVydej, this loads the document as WmsDokladInst and calls its SetrideniPlanu to sort the
 * plan. Any other function is reported as an error.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Procedura umožňující setřídit plán
	/// </summary>
	public class SetrideniPlanuWmsCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (this.RecordNumbers.Count != 1) Message.Error("GatWMS022008");
		}

		public void SetrideniPlanuWms()
		{
			int funkce = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, this.RecordNumbers[0], "wms_funkce", false);
			WMSFunkce baseFce = (WMSFunkce)Stores.WmsFunkce.GetInfo(funkce).BaseFce;
			switch (baseFce)
			{
				case WMSFunkce.PresunPodlePlanu:
				case WMSFunkce.InventuraZboziPozice:
				case WMSFunkce.MtBaleniVydej:
					this.SetrideniPlanu();
					break;
				default: Message.Error("GatWMS022133", SqlSelect.GetName((int)baseFce, 22256)); break;
			}
		}
		
		public void SetrideniPlanu()
		{
			// The document instance is disposed when the using block ends, after sorting.
			using (WmsDokladInst dok = (WmsDokladInst)NrsInstance.GetInstance(this.RecordNumbersClassNumber))
			{
				dok.Retrieve(this.RecordNumbers[0]);
				dok.SetrideniPlanu();
			}
		}
	}
}
