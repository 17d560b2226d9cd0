using Noris.Srv;

namespace Noris.Cyvelin.CK
{
	/// <summary>
	/// Přenos CAR kódů ve výdeji materiálu do NORIS
	/// </summary>
	public class ImportCarKoduVydejCwl : ImportCarKoduCwl
	{
		/// <summary>
		/// Zákaz resetu kontroly
		/// </summary>
		/// <param name="maska">Maska</param>
		/// <param name="sledovatSarze">Sledovat šarže</param>
		/// <param name="sledovatVyrobek">Sledovat výrobky</param>
		/// <returns></returns>
		protected override bool ResetKontrolu(int maska, bool sledovatSarze, bool sledovatVyrobek)
		{
			// The base class asks whether the check may be reset; in issue it is allowed only once
			// the mask reaches 8 or more, i.e. bit 3 or higher is set.
			return maska >= 8;
		}

		/// <summary>
		/// Nezakládat nové vlastní výrobní číslo pro importní výrobní číslo
		/// </summary>
		/// <param name="dodavatelskaVC"></param>
		/// <returns></returns>
		protected override bool GenerovatVlastniVC(bool dodavatelskaVC)
		{
			// In issue the scanned supplier serial number is never turned into a new own serial
			// number, whatever the flag says.
			return false;
		}

		/// <summary>
		/// Při potřebě zakládat nové šarže
		/// </summary>
		/// <returns></returns>
		protected override bool ZakladatNovaVC()
		{
			return false;
		}

		/// <summary>
		/// Import CAR kódu (výdej). Prochází pomocí výrobních čísel skrz různé situace.
		/// </summary>
		public void ImportCarKoduVydej()
		{
			// False selects the normal issue import; the internal variant below passes true.
			ImportCarKodu(false);
		}


		#region Nahrávání Dat
		/// <summary>
		/// Pro nterní účely
		/// </summary>
		public void import_car_kodu_2()
		{
			ImportCarKodu(true);
		}
		#endregion
	}
}
