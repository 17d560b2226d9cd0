/*
 * Restricts the picker for the "vyrobek" relation to stock cards of type W whose material form
 * reference is 6, S or V. It does this by adding a joined relation to the browse filter and
 * filtering on that relation.
 */
using Noris.LCS.Base;

using Noris.Srv;
using Noris.UI.Window;

namespace Noris.Cyvelin.Torrador
{
    public class VyrobniSazbaScrapuInst : NrsInstance
    {
        public const int CisloTridy = 22661;

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "vyrobek":
                    // pouze karty typu "polotovary pro dalšího zpracovatele", formy S, V, 6
                    BigFilter vyrobky = e.Omd.BrowseData.BigFilter;

                    // Index 0 applies the card-type condition to the root table of the browse.
                    vyrobky.AddFilterExpression(0 , "lcs.kmenova_karta_skladu.typ_kmen_karta"
                        , "lcs.kmenova_karta_skladu.typ_kmen_karta IN ('W')");

                    // The index returned here ties the next condition to the joined material-form
                    // table rather than to the root.
                    int kmenovaKartaIndex = vyrobky.NewRelation(22629
                        , 24844, "lcs.uda_kmenova_karta_skladu.forma_materialu"
                        , RelationSide.B);

                    vyrobky.AddFilterExpression(kmenovaKartaIndex
                        , "lcs.forma_materialu_22.reference_subjektu"
                        , "lcs.forma_materialu_22.reference_subjektu in ('6', 'S', 'V')");
                    break;
            }
        }
    }
}
