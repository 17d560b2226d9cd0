/*
 * After a form reset, sets eight receipt and issue flags to "A". It also narrows two lookup
 * relations to folders of a single document class.
 */
using Noris.Srv;

namespace Noris.Cyvelin.CK
{
	/// <summary>
	/// Pracovní kolekce pro formulář Terminál RFID
	/// </summary>
	public class RFTerminalInst : Noris.Srv.NrsInstance
	{
		protected override void ResetAfter(ResetEventArgs e)
		{
			// Resetování hodnot
			Master.SetItem<string>(0, "prijem", "A");
			Master.SetItem<string>(0, "vydej", "A");
			Master.SetItem<string>(0, "prijem_kontrola", "A");
			Master.SetItem<string>(0, "vydej_kontrola", "A");
			Master.SetItem<string>(0, "prijem_kontrola_zbozi", "A");
			Master.SetItem<string>(0, "vydej_kontrola_zbozi", "A");
			Master.SetItem<string>(0, "prijem_kontrola_mnozstvi", "A");
			Master.SetItem<string>(0, "vydej_kontrola_mnozstvi", "A");
		}

		protected override void RelationFill(RelationFillEventArgs e)
		{
			// Each of the two relations adds one filter on lcs.poradace.cislo_tridy: 210 for
			// relation 22501 and 211 for relation 22502. Any other relation gets no extra filter.
			switch (e.RelationData.RelationNumber)
			{
				case 22501:	// 7.1.2 Dohledání příjemek
					e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 210);
					break;
				case 22502:	// 7.2.2 Dohledání výdejek
					e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 211);
					break;
			}
		}
	}
}
