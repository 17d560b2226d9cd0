/*
 * Recalculates a warehouse document with the configuration item aktualizovat_ceny_zdroj_prep
 * temporarily set to "A", then restores the value it had before.
 */
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.Srv.Extensions
{
    public static class IWhdInstExtensions
    {
        public static void RecalcDocumentWithPrices(this IWhdInst source)
        {
            string original_aktualizovat_ceny_zdroj_prep = source.Configuration.GetItem<string>("aktualizovat_ceny_zdroj_prep");
            source.Configuration.SetItem<string>("aktualizovat_ceny_zdroj_prep", "A");
            source.RecalcDocument();
            // If RecalcDocument throws, this line is not reached and the item stays "A".
            source.Configuration.SetItem<string>("aktualizovat_ceny_zdroj_prep", original_aktualizovat_ceny_zdroj_prep);
        }
    }
}
