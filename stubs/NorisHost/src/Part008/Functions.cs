// Stands in for the ERP application server: the host's own functions that 008's jobs call (moving records into another folder, processing an allocation card, posting an internal document).
using NorisHost;
using Noris.Srv;

namespace Noris.LCS.Base
{
    /// <summary>The host's general function (class 13) that moves records of RecordNumbersClassNumber into the folder TargetFolder.</summary>
    public partial class MoveToAnotherFolderCwl : NrsCowley
    {
        public void MoveToAnotherFolder()
        {
            int target = Params.GetItemInt32(0, "TargetFolder", 0);
            foreach (int record in RecordNumbers)
            {
                Database.StoredRecord stored = Database.Load(RecordNumbersClassNumber, record);
                if (stored == null) throw new NrsException("Record " + record + " of class " + RecordNumbersClassNumber + " does not exist.");
                Database.Save(stored.ClassNumber, record, target, stored.Master, stored.Entries, false);
            }
        }
    }
}

namespace Noris.LCS.Accounting
{
    /// <summary>
    /// The host's processing of an allocation card ("zpracovat": load, allocate, make the internal
    /// document for the months od_mesice-do_mesice). Its allocation arithmetic is not rebuilt: each
    /// run is noted in NorisHost.Database.Changes; what it wrote is read by SQL the caller registers.
    /// </summary>
    public partial class KartaRozvrhovaniZpracovatCwl : NrsCowley
    {
        public void zpracovat()
        {
            foreach (int record in RecordNumbers)
                Database.Changes.Add("zpracovat " + ClassNumber + ":" + record + " months " + Params.GetItemInt32(0, "od_mesice", 0) + "-" + Params.GetItemInt32(0, "do_mesice", 0));
        }
    }

    /// <summary>The host's posting of an internal document ("zauctovani"): each posting is noted in NorisHost.Database.Changes with the user's accounting period it falls in.</summary>
    public partial class InternalAccDocZauctovaniCwl : NrsCowley
    {
        public void zauctovani()
        {
            foreach (int record in RecordNumbers)
                Database.Changes.Add("zauctovani " + ClassNumber + ":" + record + " in period " + Periods.GetPeriod("ucetni").Begin.ToString("yyyy-MM"));
        }
    }
}
