// Stands in for the ERP application server: its return of loaned goods on an internal transfer (class 825, function generace_vracenky).
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's return of the goods a loan document (class 825, RecordNumbers) still lends: one new
    /// internal transfer of the Cowley's folder, one entry (zapujcka N) a loaned entry (zapujcka A)
    /// with its goods, warehouse, place and what is still loaned (pocet - mnozstvi_vraceno), which the
    /// loaned entry counts as returned. The quantity a caller marks to return by SQL is not seen by the
    /// stand-in's records; all that is lent is returned. The new documents are handed back in ResultSet.
    /// </summary>
    public partial class VraceniZapujckyCwl : NrsCowley
    {
        public void generace_vracenky()
        {
            foreach (int record in RecordNumbers)
            {
                INrsInstance zapujcka = NrsInstance.GetInstance(ClassNumber);
                zapujcka.Retrieve(record);
                INrsInstance vracenka = NrsInstance.GetInstance(ClassNumber, FolderNumber);
                Datastore entries = zapujcka.Entries;
                object Get(int row, string column) => entries.Columns.Contains(column) ? entries.Rows[row][column] : null;
                for (int i = 0; i < entries.Rows.Count; i++)
                {
                    decimal vraceno = Datastore.ConvertTo(Get(i, "mnozstvi_vraceno"), 0m);
                    decimal pocet = Datastore.ConvertTo(Get(i, "pocet"), 0m) - vraceno;
                    if (Datastore.ConvertTo(Get(i, "zapujcka"), "") != "A" || pocet <= 0) continue;
                    int row = vracenka.NewEntry();
                    foreach (string column in new[] { "zdroj", "sklad", "umisteni" })
                        vracenka.Entries.SetItem(row, column, Get(i, column));
                    vracenka.Entries.SetItem(row, "pocet", pocet);
                    vracenka.Entries.SetItem(row, "zapujcka", "N");
                    entries.SetItem(i, "mnozstvi_vraceno", vraceno + pocet);
                }
                if (vracenka.Entries.Rows.Count == 0) continue;
                vracenka.Update();
                zapujcka.Update();
                ResultSet.Add(vracenka.RecordNumber);
            }
        }
    }
}
