// Stands in for the ERP application server: its transfer within a warehouse (class 825) and the posting of such transfers.
namespace Noris.LCS.Warehouse
{
    /// <summary>A transfer within a warehouse: each of its lines is a pair of entries, the one the goods leave and the one they arrive at.</summary>
    public partial class TransferInst : WhdInst
    {
        /// <summary>Adds the pair of entries of a line; returns the index of the first.</summary>
        public override int NewEntry()
        {
            int row = base.NewEntry();
            base.NewEntry();
            return row;
        }
    }

    public partial class uo_vnitro_sk_fnc_realizace_srv
    {
        /// <summary>Posts the transfers: the stock arithmetic is not rebuilt, each posting is noted in NorisHost.Database.Changes.</summary>
        public void realizace_dokladu()
        {
            foreach (int record in RecordNumbers)
                NorisHost.Database.Changes.Add("realizace_dokladu " + ClassNumber + ":" + record);
        }
    }
}
