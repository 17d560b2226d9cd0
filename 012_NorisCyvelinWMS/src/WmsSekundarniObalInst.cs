/*
 * Instance class that, when filling relation 24783, limits browsing to stock cards whose
 * typ_kmen_karta is O, V or D; other relations are left unchanged.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	public class WmsSekundarniObalInst : NrsInstance
	{
		public static int CisloTridy = 22634;
		public static int CisloPoradace = 22617;

		protected override void RelationFill(RelationFillEventArgs e)
		{
			switch(e.RelationData.RelationNumber)
			{
				case 24783:
					e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.kmenova_karta_skladu.typ_kmen_karta", "lcs.kmenova_karta_skladu.typ_kmen_karta IN ('O','V','D')");
					break;
			}
		}
	}
}
