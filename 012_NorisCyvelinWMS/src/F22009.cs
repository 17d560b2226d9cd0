/*
 * Adapts the FSber collection form by overriding its hooks. Most choices depend on the podklad
 * class number, read from the podklad parameter with 210 as default. Together with the current
 * tab's ZIA settings, it decides which rich boxes take text and whether a source document is
 * picked. It also sets how a new entry's location and serial-number check are filled.
 */
using System;
using System.Collections.Generic;





using Swift;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class F22009 : FSber
	{
		#region LIFETIME
		public F22009(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext) { }
		#endregion LIFETIME

		#region OVERRIDES		
		protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
		{
			BaseDefaults(sender.ZIA, rb);
			switch (rb.Key)
			{
				// UMISTENI1
				case SwiftDimension.Umisteni1:
					rb.PinAble = true;
					rb.HasText = true;
					// A positive Umisteni1Def locks the location box, and NewEntryUmisteni1 fills
					// in the same value.
					if (sender.ZIA.Umisteni1Def > 0) rb.ReadOnly = true;
					break;
				// sarze
				case SwiftDimension.Sarze:
					// Text entry needs tracking flag V plus either class 211 or parameter
					// evidovat_vc set to A; evidovat_vc defaults to N.
					if (sender.ZIA.SledovatVyrobniSarzi == "V" && (PodkladClassNumber == 211 || GetParametr("evidovat_vc", "N") == "A")) rb.HasText = true;
					break;
				// vyrobni cislo
				case SwiftDimension.VyrobniCislo:
					if (sender.ZIA.SledovatVyrobniCislo == "V" && (PodkladClassNumber == 211 || GetParametr("evidovat_vc", "N") == "A")) rb.HasText = true;
					break;
			}
		}
		protected override int PodkladClassNumber { get => Convert.ToInt32(GetParametr("podklad", "210")); }
		protected override string GetTypPolozky() => "S";
		protected override TypMerneJednotky GetTypMerneJednotky() => GetParamMj(TypMerneJednotky.Dokladova);
		protected override string JeVseVydanoCode() => "je_vydano_storno";
		protected override bool ShowStornoOnClosing() => true;
		protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
		{
			bool vratit = false;
			// Only classes 210 and 211 return true and force multiPanel to false; any other class
			// returns false and leaves the ref arguments unchanged.
			switch (this.PodkladClassNumber)
			{
				case 210:
				case 211:
					multiPanel = false;
					vratit = true;
					break;
			}
			return vratit;
		}
		protected override bool KontrolovatMnozstvi { get => true; }

		protected override int NewEntryUmisteni1(FormTabPage tabSber, string typ) => tabSber.ZIA.Umisteni1Def > 0 ? tabSber.ZIA.Umisteni1Def : base.NewEntryUmisteni1(tabSber, typ);
		/// <summary>
		/// Example: class 210 with SledovatVyrobniCislo A gives JeStavem, while class 211 always
		/// gives Existuje.
		/// </summary>
		protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage) =>
			this.PodkladClassNumber == 211 || tabPage.ZIA.SledovatVyrobniCislo != "A"
				? KontrolaStavuVC.Existuje
				: KontrolaStavuVC.JeStavem;
		#endregion OVERRIDES
	}
}
