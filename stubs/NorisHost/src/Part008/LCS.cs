// Stands in for the ERP application server: the accounting, invoice, DMS and enumeration members that 008 calls (Noris.LCS.*, Noris.Srv).
using System;
using System.Linq;
using NorisHost;
using Noris.Srv;

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
        public static decimal Round(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);

        /// <summary>The references of the records, separated by commas.</summary>
        public static string GetReferenceList(Int32Array records) => string.Join(", ", records.Select(r => SqlSelect.GetReference(r)));
    }

    /// <summary>The host's master tables by name.</summary>
    public static partial class MasterTables
    {
        public const string Uhrady = "lcs.uhrady";
    }

    public static partial class Currency
    {
        /// <summary>Whether the currency differs from the home currency.</summary>
        public static bool IsForeign(string currency, string homeCurrency) => !string.IsNullOrEmpty(currency) && !string.Equals(currency, homeCurrency, StringComparison.OrdinalIgnoreCase);
    }
}

namespace Noris.LCS.Base.Stores
{
    /// <summary>The host's dynamic enumerations: the values come from lcs.dynamic_enumeration rows of the enumeration.</summary>
    public static partial class DynamicEnumeration
    {
        public static void ApplyCodeTable(string name, Noris.UI.DataForm.CodeTable codeTable)
        {
            Datastore ds = SqlSelect.RetrieveDatastore("select hodnota, popis from lcs.dynamic_enumeration where nazev = @nazev", new DbParameter("@nazev", name));
            for (int i = 0; i < ds.RowCount(); i++)
                codeTable.AddCodeTableItem(ds.GetItemString(i, "hodnota"), ds.GetItemString(i, "popis"), true);
        }
    }
}

namespace Noris.LCS.Accounting
{
    /// <summary>Internal accounting document (class 33).</summary>
    public partial class InternalAccDocInst : NrsInstance
    {
        /// <summary>Recomputes the document: its total is the sum of its debit side.</summary>
        public void f_prepocet_dokladu()
        {
            decimal total = 0m;
            for (int i = 0; i < Entries.RowCount(); i++)
                if (Entries.GetItemString(i, "strana") == "M") total += Entries.GetItemDecimal(i, "castka", 0m);
            Master.SetItem(0, "castka", total);
        }
    }
}

namespace Noris.LCS.Invoice
{
    /// <summary>The host's function that makes a tax document from an advance invoice for each of its payments.</summary>
    public partial class ZalohaDanovyDokladTvorbaDPCowley : NrsCowley
    {
        /// <summary>The payments of the advance (lcs.uhrady).</summary>
        public Datastore UhradyDs => _UhradyDs ?? (_UhradyDs = SqlSelect.RetrieveDatastore("select * from lcs.uhrady where hraz_dokl_subjekt = @zaloha", new DbParameter("@zaloha", MasterRecordNumber)));

        private Datastore _UhradyDs;

        public Datastore ParamsDs => Params;

        public void vytvoreni_danoveho_dokladu()
        {
            foreach (int record in RecordNumbers)
                Database.Changes.Add("vytvoreni_danoveho_dokladu " + ClassNumber + ":" + record);
        }
    }
}

namespace Noris.Srv
{
    /// <summary>A DMS document (class 1132) with its file versions.</summary>
    public partial class EdmDocInstance : NrsInstance
    {
        /// <summary>Keeps the current version as history before a new one is stored.</summary>
        public void OdverzujDokument() => Database.Changes.Add("version " + ClassNumber + ":" + RecordNumber);

        /// <summary>Takes the file's content as the document's.</summary>
        public void SaveFromFileOnServer(string path, bool deleteFile)
        {
            Master.SetItem(0, "physical_name", System.IO.Path.GetFileName(path));
            Master.SetItem(0, "content_length", new System.IO.FileInfo(path).Length);
            if (deleteFile) System.IO.File.Delete(path);
        }
    }

    public static partial class EdmVersion
    {
        /// <summary>The version after the one given by the mask "0.00i": the first is 0.01, then up by 0.01.</summary>
        public static string GetNextVersion(string current, string mask)
        {
            decimal.TryParse(current, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal version);
            return (version + 0.01m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
