// Stands in for the ERP application server: its warehouse documents and stock breakdown (rozpad stavu skladu).
using System;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// A warehouse document (receipt, issue, transfer). The host's price arithmetic is not
    /// rebuilt: a recalculation is noted in NorisHost.Database.Changes and leaves the values as they are.
    /// </summary>
    public partial class WhdInst : NrsInstance, IWhdInst
    {
        public void RecalcDocument() => NorisHost.Database.Changes.Add("recalc " + ClassNumber + ":" + RecordNumber);

        public void RecalcMasterFromEntries() => NorisHost.Database.Changes.Add("recalc master " + ClassNumber + ":" + RecordNumber);

        /// <summary>Sets the entry's quantity (pocet); its unit price stays, the recalculation is noted.</summary>
        public void ChangeQuantityWithoutChangingUnitPrice(int row, decimal quantity)
        {
            Entries.SetItem(row, "pocet", quantity);
            NorisHost.Database.Changes.Add("quantity " + ClassNumber + ":" + RecordNumber + " row " + row + " = " + quantity);
        }
    }

    public static partial class StavSkRozpadSrv
    {
        public enum Dimenze
        {
            Umisteni, UmisteniIn, Sarze, VyrobniSarze, VyrobniCislo, Vc, Exspirace, DatumExspirace, Jakost, VariantaZbozi, ObchodniPripad,
            UzId1, UzId2, MjSpecial, RozpadCenaJedn, CenaJednotkova, Vyrobek, CustomizationA, CustomizationInt, CustomizationString,
            UID = UzId1, UZID1 = UzId1, UzivatelskeId1 = UzId1, UZID2 = UzId2, UzivatelskeId2 = UzId2, EX = Exspirace, JK = Jakost, VarZbozi = VariantaZbozi,
            CP = RozpadCenaJedn, RozpadCenaJednotky = RozpadCenaJedn, MJS = MjSpecial, PMJS = MjSpecial, PS = VyrobniSarze, PB = Umisteni, Ss = VyrobniSarze
        }

        /// <summary>One row of the stock breakdown.</summary>
        public partial class Rozpad { }

        /// <summary>Which breakdown dimensions a stock card tracks in a warehouse.</summary>
        public partial class VlastnostiRozpadu { }
    }
}
