// Stands in for the ERP application server: its stock-taking functions that 012's function extenders hook
// (generating stock-takings from stock records, approving a stock-taking); the host's numbers and names of them are not in the sources.
using System.Linq;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's generation of stock-takings from the selected stock records (class 195). Its count
    /// sheets are not rebuilt: the stand-in makes one current stock-taking (class 455) of each warehouse
    /// of the records, an entry per record with its goods (zdroj) and the quantity it holds (pocet), and
    /// hands the stock-takings back in ResultSet.
    /// </summary>
    public partial class GenerovaniInventuryCwl : NrsCowley
    {
        public void generuj_inventuru()
        {
            ResultSetClass = 455;
            foreach (IGrouping<int, int> sklad in RecordNumbers.GroupBy(r => SqlSelect.GetAttributeInt32(195, r, "sklad")))
            {
                INrsInstance inventura = NrsInstance.GetInstance(455);
                inventura.Master.SetItem(0, "sklad", sklad.Key);
                inventura.Master.SetItem(0, "aktualni", "A");
                foreach (int stav in sklad)
                {
                    int row = inventura.NewEntry();
                    inventura.Entries.SetItem(row, "zdroj", SqlSelect.GetAttributeInt32(195, stav, "zdroj"));
                    inventura.Entries.SetItem(row, "pocet", SqlSelect.GetAttributeDecimal(195, stav, "pocet"));
                }
                inventura.Update();
                ResultSet.Add(inventura.RecordNumber);
            }
        }
    }

    /// <summary>The host's approval of the selected stock-takings (class 455): each gets state S, approved.</summary>
    public partial class SchvaleniInventuryCwl : NrsCowley
    {
        public void schval_inventuru()
        {
            foreach (int inventura in RecordNumbers)
                SqlSelect.SetAttribute(455, inventura, "stav", "S");
        }
    }
}
