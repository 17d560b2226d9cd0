/*
 * Configures scrap orders. It narrows the store picker to stores of type P and the dummy
 * semi-product picker to cards of type W. It clears the store when a record is duplicated, and it
 * requires the store, the production-order folder and the dummy card whenever a new or existing
 * record is saved.
 */
using Noris.LCS.Base;

using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class ZakazkaScrapConfigInst : NrsInstance
    {
        public const int CisloTridy = 22660;
        
        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "sklad":
                    // Level 0 applies the store-type condition to the root table of the picker's
                    // browse.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0
                        , "lcs.sk_sklad.typ_skladu"
                        , "=", "P");
                    break;
                case "karta_fiktivniho_polotovaru":
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0
                        , "lcs.kmenova_karta_skladu.typ_kmen_karta"
                        , "lcs.kmenova_karta_skladu.typ_kmen_karta IN ('W')");
                    break;
            }
        }

        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            // Po duplikaci se jinak do nového záznamu kopíruje sklad, pročež by šlo do výroby dvoude zakázky.
            Master.SetNull(0, "sklad");
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            // Store, order folder and dummy semi-product card are required on a new, duplicated or
            // existing record.
            if (OpenFor == OpenForType.Update || OpenFor == OpenForType.New)
            {
                // The three fields are checked in order (store, folder, card), and each missing
                // one has its own message.
                if (Master.IsNull(0, "sklad"))
                    Message.Error("Sklad musí být zadán.");

                if (Master.IsNull(0, "poradac_vyrobnich_prikazu"))
                    Message.Error("Pořadač výrobních příkazů musí být zadán.");

                if (Master.IsNull(0, "karta_fiktivniho_polotovaru"))
                    Message.Error("Karta fiktivního polotovaru musí být zadána.");


            }
        }
    }
}
