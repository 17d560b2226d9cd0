/*
 * Receiving variant of the barcode import. It resets the check only for batch- or serial-tracked
 * rows with a nonzero mask, generates own serials unless the vendor supplies them, and always
 * creates new serials.
 */
using Noris.LCS.Base;

using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.CK
{
	public class ImportCarKoduPrijemCwl : ImportCarKoduCwl
	{
		#region Class ImportCarKoduPrijemCwl

		protected override bool ResetKontrolu (int maska, bool sledovatSarze, bool sledovatVyrobek)
		{
			// Example: maska 8 with a tracked batch gives true, so pocet_kontrola becomes 0; maska
			// 0 gives false, so it takes the imported quantity.
			return maska != 0 && (sledovatSarze || sledovatVyrobek);
		}

		protected override bool GenerovatVlastniVC (bool dodavatelskaVC)
		{
			return !dodavatelskaVC;
		}

		protected override bool ZakladatNovaVC ()
		{
			return true;
		}

		public void ImportCarKoduPrijem ()
		{
			ImportCarKodu (false);
		}

		public void import_car_kodu ()
		{
			ImportCarKodu (true);
		}

		#endregion
	}

}
