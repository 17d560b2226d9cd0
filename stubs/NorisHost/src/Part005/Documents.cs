// Stands in for the ERP application server: the document, price record, grouping, relation and client print members that 005 calls.
using System.Data;
using System.Linq;
using Noris.Srv;
using NorisHost;

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
        /// <summary>The variable symbol of a document reference: its digits, at most the last ten (a payment's variable symbol holds ten). The stand-in knows the numeric mode ("N") only.</summary>
        public static string VyrobVariabilniSymbol(string reference, string mode)
        {
            string digits = new string((reference ?? "").Where(char.IsDigit).ToArray());
            return digits.Length > 10 ? digits.Substring(digits.Length - 10) : digits;
        }
    }
}

namespace Noris.Base
{
    /// <summary>The host's messages (Noris.Message) under their older namespace.</summary>
    public partial class Message : Noris.Message
    {
        protected Message() { }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>The record of a predetermined standard price (class 783).</summary>
    public partial class uo_predem_stanovena_cena_inst : NrsInstance { }
}

namespace Noris.LCS.Invoice
{
    public partial interface IInvoiceInst : INrsInstance
    {
        void RecalcDocument();
    }

    /// <summary>An invoice or credit note, a primary VAT document.</summary>
    public partial class InvoiceInst : Noris.LCS.PrimaryVATDocument.PvdInst, IInvoiceInst { }
}

namespace Noris.Srv
{
    public partial class DsGroupVisitor
    {
        /// <summary>Groups rows that are already in order (no further sort columns).</summary>
        public DsGroupVisitor(DataTable data, DsGroupEventHandler handler, string groupColumns) : this(data, handler, groupColumns, "") { }
    }

    public static partial class SqlSelect
    {
        /// <summary>Marks the record as changed now (the host stamps its change time); noted in Database.Changes.</summary>
        public static void TouchRecord(int recordNumber) => Database.Changes.Add("touch " + GetClassNumber(recordNumber) + ":" + recordNumber);
    }

    public static partial class IOTunnel
    {
        public static partial class PrintSupport
        {
            public static string[] GetPrinterList() => throw NoClient("the client's printers");
        }
    }

    public partial class RelationsContainer
    {
        /// <summary>Removes the entry row's relation to the record (not yet saved or stored).</summary>
        public void DeleteRelation(int relationNumber, int relatedRecord, int row)
        {
            foreach (DataRow r in Rows.Cast<DataRow>().Where(r => (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] == row && (int)r["cislo_vztaz_subjektu"] == relatedRecord).ToList())
                Rows.Remove(r);
            Database.RemoveRelation(relationNumber, _Instance.RecordNumber, _Instance.Entries.GetItemInt32(row, "cislo_objektu", 0), relatedRecord);
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's function that issues follow-up requisitions from documents: the stand-in makes a
    /// copy of each selected document (class 214) and hands the copies back in ResultSet.
    /// </summary>
    public partial class SklPohybFncVystavPopt
    {
        public void vystav_poptavku()
        {
            foreach (int record in RecordNumbers)
            {
                NrsInstance copy = NrsInstance.GetInstance(214, FolderNumber);
                copy.Duplicate(record);
                copy.Update();
                ResultSet.Add(copy.RecordNumber);
            }
        }
    }

    /// <summary>
    /// The host's additional-cost function: makes one additional-cost document (class 394) in the
    /// folder of the parameter "ocn" over the selected entries (RecordNumbers are entry object
    /// numbers), with the parameters' way (zpusob), amount (castka), cost type (typ_dn) and card
    /// (kartadn), and hands it back in ResultSet.
    /// </summary>
    public partial class DodatecneNakladyCwl : NrsCowley
    {
        public void vygenerovani_ocn()
        {
            NrsInstance doc = NrsInstance.GetInstance(394, Params.GetItemInt32(0, "ocn", 0));
            foreach (string column in new[] { "zpusob", "castka", "typ_dn", "kartadn" })
                if (Params.Columns.Contains(column)) doc.Master.SetItem(0, column, Params.Rows[0][column]);
            foreach (int entry in RecordNumbers)
                doc.Entries.SetItem(doc.NewEntry(), "pohyb_polozka", entry);
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's functions that issue an invoice or a cash document from an issue: the stand-in
    /// makes one document (state "0", in progress) of the class of the folder in the parameter
    /// "poradac_faktur", with the issue's organisation and its entries (goods, unit, quantity, unit
    /// price), and hands it back in ResultSet.
    /// </summary>
    public partial class SklPohybFncVystavDoklad : NrsCowley
    {
        public void vystav_fakturu_vyd() => Vystav();

        public void vystav_pokladnu() => Vystav();

        private void Vystav()
        {
            int folder = Params.GetItemInt32(0, "poradac_faktur", 0);
            NrsInstance doc = NrsInstance.GetInstance(Noris.Repo.Folders.GetClassNumber(folder), folder);
            doc.Master.SetItem(0, "stav", "0");
            foreach (int record in RecordNumbers)
            {
                NorisHost.Database.StoredRecord issue = NorisHost.Database.Load(ClassNumber, record);
                if (issue.Master.Columns.Contains("organizace")) doc.Master.SetItem(0, "organizace", issue.Master.Rows[0]["organizace"]);
                foreach (System.Data.DataRow entry in issue.Entries.Rows)
                {
                    int row = doc.NewEntry();
                    foreach (string column in new[] { "zdroj", "jednotka", "pocet_jednotka", "cena_jedn" })
                        if (issue.Entries.Columns.Contains(column)) doc.Entries.SetItem(row, column, entry[column]);
                }
            }
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }
}
