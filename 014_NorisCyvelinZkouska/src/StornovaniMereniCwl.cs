/*
 * Sets the state of each selected record to S ("Storno") and saves it. A record is only meant to
 * change from state N ("Nezadáno"); any other state raises a StopExecution message for that
 * record. Each stored record is added to the result set. An NrsException on one record skips that
 * record, except inside a nested transaction, where it is rethrown.
 */
using Noris;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Zkouska
{
    public class StornovaniMereniCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            Globals.CheckRunable(this, false);
        }

        public void StornovaniMereni()
        {
            // The result set lists records of this same class.
            ResultSetClass = ClassNumber;
            
            foreach (int recordNumber in RecordNumbers)
            {
                try
                {
                    StornovaniMereni(recordNumber);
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

        private void StornovaniMereni(int merenaVlastnost)
        {
            // Record numbers of zero or less are ignored without a message.
            if (merenaVlastnost <= 0)
            {
                return;
            }

            var stav = SqlSelect.GetAttribute<string>(ClassNumber, merenaVlastnost, "stav", AttributeTypes.Master, "N");
            if (stav != "N")
            {
                Globals.MessageWithContext(Globals.MessageType.StopExecution, merenaVlastnost, ClassNumber, "Stav Storno lze nastavit pouze pro záznam ve stavu Nezadáno.");
            }

            using (INrsInstance inst = NrsInstance.GetInstance(ClassNumber))
            {
                inst.Retrieve(merenaVlastnost);
                // State is written to row 0 of the master and only persisted by the Update that
                // follows.
                inst.DataContainer.SetItem(inst.Master, 0, "stav", "S");
                inst.Update();
                inst.MessageInfoWithContext("Měření stornováno.");
                ResultSet.Add(inst.RecordNumber);
            }
        }
    }
}
