/*
 * Generates measured properties for each selected record by retrieving it into one instance and
 * calling GenerovatMereneVlastnosti. An NrsException on one record skips it, except inside a
 * nested transaction, where it is rethrown.
 */
using Noris;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class VytvoreniMerenaVlastnostCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            Globals.CheckRunable(this, false);
        }

        public void VytvoreniMerenaVlastnost()
        {
            // One instance is reused for every record and retrieved again on each pass.
            using (VysledekZkouskyInst inst = NrsInstance.GetInstance(VysledekZkouskyInst.CisloTridy) as VysledekZkouskyInst)
            {
                foreach (int recordNumber in RecordNumbers)
                {
                    try
                    {
                        inst.Retrieve(recordNumber);
                        inst.GenerovatMereneVlastnosti();
                    }
                    catch (NrsException)
                    {
                        if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                        {
                            throw;
                        }
                    }
                }
            }
        }
    }
}
