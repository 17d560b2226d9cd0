// Stands in for the ERP application server: its list of serial numbers (class 1480) and the stock state's breakdown properties.
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>Which serial numbers a copy of a list made for an issue document holds.</summary>
    public enum TypeOfCopyListOfSerialNumsForIssueDoc { OnlySerNumForIssueFromCurLocation }

    /// <summary>
    /// A list of serial numbers (class 1480): the stock card (zdroj) in the master, one serial number
    /// a row in the entries (vyrobni_cislo), with its state (stav, "A" while it is at the current location).
    /// </summary>
    public partial class ListOfSerialNumsInst : NrsInstance
    {
        /// <summary>Saves a copy of the list holding the serial numbers the kind asks for; returns the copy's record number.</summary>
        public int GetCopyForIssueDoc(TypeOfCopyListOfSerialNumsForIssueDoc type)
        {
            using (INrsInstance copy = GetInstance(ClassNumber, FolderNumber))
            {
                copy.Master.SetItem(0, "zdroj", Master.GetItemInt32(0, "zdroj"));
                copy.Reference = Reference;
                for (int row = 0; row < Entries.RowCount(); row++)
                {
                    if (Entries.GetItemString(row, "stav", null) != "A") continue;
                    int copyRow = copy.Entries.InsertRow();
                    copy.Entries.SetItem(copyRow, "vyrobni_cislo", Entries.GetItemInt32(row, "vyrobni_cislo"));
                    copy.Entries.SetItem(copyRow, "stav", "A");
                }
                copy.Update();
                return copy.RecordNumber;
            }
        }
    }

    /// <summary>The stock state of a stock card in a warehouse.</summary>
    public static partial class StockLevelInst
    {
        /// <summary>Which breakdown dimensions the stock card must carry in the warehouse (from its "sled_" flags, "A" compulsory).</summary>
        public partial class BreakDownProperties
        {
            private readonly StavSkRozpadSrv.VlastnostiRozpadu _Properties;

            private BreakDownProperties(int stockCard, int warehouse, bool reread) => _Properties = new StavSkRozpadSrv.VlastnostiRozpadu(stockCard, warehouse, reread);

            public static BreakDownProperties GetBreakDownProperties(int stockCard, int warehouse, bool reread) => new BreakDownProperties(stockCard, warehouse, reread);

            private EEditStyles.ETypAnoNe Compulsory(StavSkRozpadSrv.Dimenze dimension) => _Properties.Tracks(dimension) ? EEditStyles.ETypAnoNe.Yes : EEditStyles.ETypAnoNe.No;

            public EEditStyles.ETypAnoNe CompulsoryBatch => Compulsory(StavSkRozpadSrv.Dimenze.Sarze);
            public EEditStyles.ETypAnoNe CompulsoryExpiration => Compulsory(StavSkRozpadSrv.Dimenze.Exspirace);
            public EEditStyles.ETypAnoNe CompulsoryGoodsOption => Compulsory(StavSkRozpadSrv.Dimenze.VariantaZbozi);
            public EEditStyles.ETypAnoNe CompulsoryJobOrder => Compulsory(StavSkRozpadSrv.Dimenze.ObchodniPripad);
            public EEditStyles.ETypAnoNe CompulsoryLocation => Compulsory(StavSkRozpadSrv.Dimenze.Umisteni);
            public EEditStyles.ETypAnoNe CompulsoryProduct => Compulsory(StavSkRozpadSrv.Dimenze.Vyrobek);
            public EEditStyles.ETypAnoNe CompulsoryQuality => Compulsory(StavSkRozpadSrv.Dimenze.Jakost);
            public EEditStyles.ETypAnoNe CompulsoryRecalcUnitOfMeas => _Properties.SledPrepocetSpecial == "A" ? EEditStyles.ETypAnoNe.Yes : EEditStyles.ETypAnoNe.No;
            public EEditStyles.ETypAnoNe CompulsoryUnitOfMeasure => Compulsory(StavSkRozpadSrv.Dimenze.MjSpecial);
            public EEditStyles.ETypAnoNe CompulsoryUnitPrice => Compulsory(StavSkRozpadSrv.Dimenze.RozpadCenaJedn);
            public EEditStyles.ETypAnoNe CompulsoryUserId1 => Compulsory(StavSkRozpadSrv.Dimenze.UzId1);
            public EEditStyles.ETypAnoNe CompulsoryUserId2 => Compulsory(StavSkRozpadSrv.Dimenze.UzId2);
        }
    }
}
