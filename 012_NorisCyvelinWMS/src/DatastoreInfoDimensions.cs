using Swift;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Keys of the boxes that show the columns of a function's info datastore (22028: item code,
	/// quantity, batch and serial-number tracking), named after the boxes F22002 shows them in.
	/// </summary>
	public static class DatastoreInfoDimensions
	{
		public const SwiftDimension Wms22028_kod_polozky = SwiftDimension.RICHBOX_ZBOZI;
		public const SwiftDimension Wms22028_mnozstvi = SwiftDimension.RICHBOX_MNOZSTVI;
		public const SwiftDimension Wms22028_sledovat_sarzi = SwiftDimension.RICHBOX_SARZE_SPECIAL;
		public const SwiftDimension Wms22028_sledovat_vyr_cislo = SwiftDimension.RICHBOX_REGISTRACNI_CI;
	}
}
