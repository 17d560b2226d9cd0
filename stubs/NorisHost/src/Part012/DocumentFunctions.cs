// Stands in for the ERP application server: the functions of its own document classes that 012's document jobs call
// (posting an internal transfer 825, reversing a warehouse document, a contract's 214 functions), and a function's output row.
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    public partial class WhDocFncRealizeBaseCwl
    {
        /// <summary>The posting of an internal transfer (class 825): noted as realizuj is.</summary>
        public void realizace_dokladu() => realizuj();
    }

    /// <summary>
    /// The host's reversal of warehouse document entries (vystav_storno; RecordNumbers are entry
    /// object numbers). Its parameter form holds one row per entry (cislo_objektu) with the quantity
    /// to reverse (stornovat). The stand-in makes one correction document (korekce A) of the class
    /// and folder, one entry a reversed entry with its goods and the negative quantity, linked
    /// through pohyb_polozka, and hands it back in ResultSet.
    /// </summary>
    public partial class SklPohybStornoCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            for (int i = 0; i < RecordNumbers.Count; i++)
                Params.SetItem(i, "cislo_objektu", RecordNumbers[i]);
        }

        public void vystav_storno()
        {
            INrsInstance doc = NrsInstance.GetInstance(ClassNumber, FolderNumber);
            doc.Master.SetItem(0, "korekce", "A");
            foreach (DataRow parameter in Params.Rows.Cast<DataRow>().Where(r => !Datastore.IsNull(r, "stornovat")))
            {
                int entry = Datastore.GetItemInt32(parameter, "cislo_objektu");
                int row = doc.NewEntry();
                doc.Entries.SetItem(row, "zdroj", NorisHost.Database.ReadAttribute(ClassNumber, entry, "zdroj", true));
                doc.Entries.SetItem(row, "pocet", -Datastore.GetItemDecimal(parameter, "stornovat"));
                doc.Entries.SetItem(row, "pohyb_polozka", entry);
            }
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }

    /// <summary>
    /// The host's functions of a loan contract (class 214). Their reservation arithmetic is not
    /// rebuilt: cancelling reservations and marking entries fulfilled are noted in
    /// NorisHost.Database.Changes; generace_zapujcky makes the internal transfer of the selected
    /// entries (object numbers) in the folder of the parameter poradac_cispor and hands it back.
    /// </summary>
    public partial class SmlouvaFunkceCwl : NrsCowley
    {
        public void rezervace_pop()
        {
            foreach (int record in RecordNumbers)
                NorisHost.Database.Changes.Add("rezervace_pop " + ClassNumber + ":" + record);
        }

        public void oznac_jako_splneny() => NorisHost.Database.Changes.Add("splneno " + ClassNumber + " entries " + string.Join(",", RecordNumbers));

        public void generace_zapujcky()
        {
            int folder = Params.GetItemInt32(0, "poradac_cispor", 0);
            INrsInstance doc = NrsInstance.GetInstance(825, folder);
            foreach (int entry in RecordNumbers)
            {
                int row = doc.NewEntry();
                foreach (string column in new[] { "zdroj", "pocet", "umisteni" })
                    doc.Entries.SetItem(row, column, NorisHost.Database.ReadAttribute(ClassNumber, entry, column, true));
            }
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }
}

namespace Noris.Srv
{
    public partial class CowleyParams
    {
        /// <summary>A parameter form without its first row (a function's output, filled by the function).</summary>
        internal CowleyParams(bool withRow) : base("params") { if (withRow) InsertRow(); }
    }

    public partial class Datastore
    {
        /// <summary>Appends a copy of the row; a column this data store lacks is added first.</summary>
        public new void ImportRow(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
                if (!Columns.Contains(column.ColumnName)) Columns.Add(column.ColumnName, column.DataType);
            base.ImportRow(row);
        }
    }
}
