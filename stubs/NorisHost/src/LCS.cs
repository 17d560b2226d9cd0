// Stands in for the ERP application server: its document classes (Noris.LCS.*) and tags (Noris.Clients.Tags).
using Noris.Srv;

namespace Noris.Clients.Tags
{
    /// <summary>Which amount a line recalculation starts from.</summary>
    public enum AmountType { UnitPrice, Amount, AmountWithVat }
}

namespace Noris.LCS.Base
{
    /// <summary>What a document's currency recalculation is based on.</summary>
    public enum RecalcCurrencyBasedOn { Rate, HomeCurrency, ForeignCurrency }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>A warehouse document.</summary>
    public partial interface IWhdInst : INrsInstance
    {
        void RecalcDocument();
    }
}

namespace Noris.LCS.PrimaryVATDocument
{
    /// <summary>A primary VAT document.</summary>
    public partial interface IPvdInst : INrsInstance
    {
        void RecalcDocument();
    }

    /// <summary>
    /// A primary VAT document instance. The host's price arithmetic is not rebuilt: a
    /// recalculation is noted in NorisHost.Database.Changes and leaves the values as they are.
    /// </summary>
    public partial class PvdInst : NrsInstance, IPvdInst, Noris.LCS.Warehouse.IWhdInst
    {
        public void RecalcDocument() => NorisHost.Database.Changes.Add("recalc " + ClassNumber + ":" + RecordNumber);

        public void RecalcEntry(int rowIndex, decimal? headerDiscount, Noris.LCS.Base.RecalcCurrencyBasedOn basedOn, string recalcCurrencyAmounts, string recalcUnitPrice, Noris.Clients.Tags.AmountType startFrom)
            => NorisHost.Database.Changes.Add("recalc " + ClassNumber + ":" + RecordNumber);

        /// <summary>The header discount that applies to the entry row ("rabat" of the header).</summary>
        public decimal? GetMasterRabateDependingOnEntry(int rowIndex) => Master.GetItem<decimal?>(0, "rabat", null);

        public Noris.LCS.Base.RecalcCurrencyBasedOn GetConfigRecalcCurrencyBasedOn() => Configuration.GetItem("prepocet_cen_zbozi", Noris.LCS.Base.RecalcCurrencyBasedOn.Rate);
    }
}
