using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Třída formulář Příjem zapůjček
	/// </summary>
	[Serializable]
	public class F22030 : FSber
	{
		public F22030(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{
		}

		/// <summary>
		/// Výchozí hodnota pro tabulku
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="rb"></param>
		protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
		{
			BaseDefaults(sender.ZIA, rb);
			switch (rb.Key)
			{
				// Item code and quantity are shown without text. Batch and serial-number rows get
				// text only when the item tracks them (a value other than "N").
				case DatastoreInfoDimensions.Wms22028_kod_polozky:
				case DatastoreInfoDimensions.Wms22028_mnozstvi:
					rb.HasText = false;
					break;
				case DatastoreInfoDimensions.Wms22028_sledovat_sarzi:
					if (sender.ZIA.SledovatVyrobniSarzi != "N") rb.HasText = true;
					break;
				case DatastoreInfoDimensions.Wms22028_sledovat_vyr_cislo:
					if (sender.ZIA.SledovatVyrobniCislo != "N") rb.HasText = true;
					break;
			}
		}

		/// <summary>
		///  Hodnota strpolozky
		///</summary>
		protected override string GetTypPolozky() { return "R"; }

		/// <summary>
		/// Nadefinuje týp měrné jednotky
		/// </summary>
		protected override TypMerneJednotky GetTypMerneJednotky()
		{
			return GetParamMj(TypMerneJednotky.Dokladova);
		}

		protected override bool ShowStornoOnClosing()
		{
			return true;
		}

		/// <summary>
		/// Metoda zabezpečuje 
		/// Rozhoduje, zda se má povinně vybírat podklad
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="multiPanel"></param>
		/// <param name="sqlCode"></param>
		/// <returns></returns>
		protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
		{
			// The document is always required and always comes from the loans query "zapujcky", in
			// a single panel.
			sqlCode = "zapujcky";
			multiPanel = false;
			return true; 
		}

		/// <summary>
		/// SqlCode na potřebná data o je_vydáno 
		/// </summary>
		/// <returns></returns>
		protected override string JeVseVydanoCode()
		{	
			// Completeness is judged from the returns variant of the issued-quantity query.
			return "je_vydano_vracenka";
		}

		/// <summary>
		/// Zda kontrolovat skladová množství (DS, které vrací)
		/// </summary>
		/// <returns></returns>
		protected override bool KontrolovatMnozstvi
		{
			get
			{
				return true;
			}
		}
	}
}
