/*
 * Runs a WmsZasilkaInst operation for each record in RecordNumbers, one transaction per record:
 * the record is retrieved, processed and updated, and only then is the transaction marked
 * complete.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    class ProofOfDeliveryCwl : NrsCowley
    {

        public void ProofOfDelivery()
        {
            foreach (int recordNumber in RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    using (WmsZasilkaInst wmsZasilkaInst = (WmsZasilkaInst)NrsInstance.GetInstance(22351))
                    {
                        wmsZasilkaInst.Retrieve(recordNumber);
                        wmsZasilkaInst.BalikobotProofOfDelivery();

                        wmsZasilkaInst.Update();
                    }

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // An NrsException inside a nested transaction is rethrown. At top level it is
                    // swallowed: SetComplete is skipped for that record and the loop moves on to
                    // the next one.
                    if (DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }
    }
}
