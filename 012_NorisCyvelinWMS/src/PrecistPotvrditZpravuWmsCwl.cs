/*
 * Marks selected message status records as read (Precist) or confirmed (Potvrdit). One
 * StavWmsZpravyInst is loaded, changed and saved per record, and Init stops a run that has no
 * selected records.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    class PrecistPotvrditZpravuWmsCwl : NrsCowley
    {
        /// <summary>
        /// Akce entitní třídy
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count == 0)
                Message.Error("GatWMS022380");
        }

        /// <summary>
        /// Precteni
        /// </summary>
        public void Precist()
        {
            // The cast expects the current class and folder to yield a StavWmsZpravyInst, and the
            // same instance is reused for every record.
            StavWmsZpravyInst inst = (StavWmsZpravyInst)NrsInstance.GetInstance(ClassNumber, FolderNumber);

            foreach (int rn in RecordNumbers)
            {
                inst.Retrieve(rn);
                inst.NastavDoruceno();

                inst.Update();
            }
        }

        /// <summary>
        /// Potvrzeni
        /// </summary>
        public void Potvrdit()
        {
            StavWmsZpravyInst inst = (StavWmsZpravyInst)NrsInstance.GetInstance(ClassNumber, FolderNumber);

            foreach (int rn in RecordNumbers)
            {
                inst.Retrieve(rn);
                // Saving state "C" runs StavWmsZpravyInst.UpdateAfter, which may confirm the whole
                // message.
                inst.NastavPotvrzeno();

                inst.Update();
            }
        }
    }
}
