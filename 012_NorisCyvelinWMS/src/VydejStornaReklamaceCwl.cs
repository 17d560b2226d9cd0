/*
 * Creates a negated copy of a single selected document whose korekce is A and opens that copy in a
 * form of class 211. Init rejects any selection other than one record. VydejStornaReklamace then
 * loads the record, duplicates it inside a transaction, flips the sign of each line's pocet, saves
 * the copy and opens it.
 */
using System;
using Noris.Srv;
namespace Noris.Cyvelin.WMS
{
    class VydejStornaReklamaceCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1) Message.Error("GatWMS022008");
        }
        public void VydejStornaReklamace()
        {
            Int32 cisloDokladu = RecordNumbers[0];
            NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(RecordNumbersClassNumber);
            inst.Retrieve(cisloDokladu);
            // Any other korekce value raises the error, and no copy is made.
            if (inst.Master.GetItemString(0, "korekce") == "A")
            {
                try
                {
                    DbTransaction.Current.Begin();
                    NrsInstance noveDocs = (NrsInstance)NrsInstance.GetInstance(RecordNumbersClassNumber);
                    noveDocs.Duplicate(cisloDokladu);
                    // The copy negates each line quantity, so it offsets the original; quantities
                    // are read as decimals.
                    for (int radek = 0; radek < noveDocs.Entries.Rows.Count; radek++)
                    {
                        decimal pocet = noveDocs.Entries.GetItemDecimal(radek, "pocet", 0m);
                        noveDocs.DataContainer.SetItem(noveDocs.Entries, radek, "pocet", pocet * -1);
                    }
                    noveDocs.Update();

                    DbTransaction.Current.SetComplete();

                    // The form opens only after SetComplete, using the record number the copy
                    // received on Update.
                    Windows.OpenForm(211, noveDocs.RecordId.RecordNumber);

                }
                catch (NrsException)
                {
                    // A nested caller receives the error; otherwise no form opens and End runs
                    // without SetComplete.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
            else
                Message.Error("GatWMS022152");
        }
    }
}
