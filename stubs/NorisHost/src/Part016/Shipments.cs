// Stands in for the ERP application server: its closing of shipments (class 22236, function 22601 "UzavreniZasilky"),
// as 016's shipment screens run it and 012's shipment forms call it.
using Noris.Srv;

namespace Noris.LCS.Shipments
{
    /// <summary>
    /// The host's closing of the shipments (RecordNumbers). Its carrier and print rules are not rebuilt: each
    /// closed shipment is noted in NorisHost.Database.Changes ("uzavreni 22236:number").
    /// </summary>
    public partial class ZasilkaUzavreniCwl : NrsCowley
    {
        public void UzavreniZasilky()
        {
            foreach (int record in RecordNumbers)
                NorisHost.Database.Changes.Add("uzavreni " + ClassNumber + ":" + record);
        }
    }
}
