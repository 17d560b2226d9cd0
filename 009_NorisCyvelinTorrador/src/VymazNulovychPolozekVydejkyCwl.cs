/*
 * Deletes the zero-quantity entries (pocet_jednotka = 0) from each selected record and saves the
 * record.
 */
using JetBrains.Annotations;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.Srv;
using System.Diagnostics.CodeAnalysis;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Kód CWL: vymaz_nulovych_polozek_vydejky
    /// </summary>
    [CWlKod(CWlDbCommands.VymazNulovychPolozekVydejkyKod, CWlDbCommandsGener.VymazNulovychPolozekVydejkyGener, ProgramTable.Sk_hlavicka, 0)]
    [UsedImplicitly]
    public class VymazNulovychPolozekVydejkyCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
        }

        public void VymazNulovychPolozek()
        {
            // One class 211 instance in the current folder is reused, and each record is
            // retrieved, filtered and updated before the next one.
            using (var inst = NrsInstance.GetInstance(211, this.FolderNumber))
            {
                foreach (int record in this.RecordNumbers)
                {
                    inst.Retrieve(record);
                    inst.Entries.DeleteFiltered("pocet_jednotka=0");
                    inst.Update();
                }
            }
        }
    }
}
