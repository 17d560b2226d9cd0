// Stands in for the ERP application server: its document classes and warehouse document functions (Noris.LCS.*), its globals (Noris.LCS.Base.Globals) and tags (Noris.Clients.Tags).
using System;
using System.Data;
using Noris.Srv;

namespace Noris.Clients.Tags
{
    /// <summary>Which amount a line recalculation starts from.</summary>
    public enum AmountType { UnitPrice, Amount, AmountWithVat }
}

namespace Noris.LCS.Base
{
    /// <summary>What a document's currency recalculation is based on.</summary>
    public enum RecalcCurrencyBasedOn { Rate, HomeCurrency, ForeignCurrency }

    public static partial class Globals
    {
        /// <summary>The server's date and time.</summary>
        public static DateTime GetDate() => DateTime.Now;

        /// <summary>Protects the instance's dynamic relations on its form, but the ones listed.</summary>
        public static void FormProtectDynamicRelations(INrsInstance instance, Int32Array except) => instance.Master.Form.DynamicRelationsProtectedExcept = new Int32Array(except);

        /// <summary>Protects every column of the data store on the form except those named.</summary>
        public static void FormProtectDatastore(Datastore ds, StringArray exceptColumns)
        {
            ds.Form.Protected.Clear();
            foreach (DataColumn column in ds.Columns)
                if (!exceptColumns.Contains(column.ColumnName))
                    ds.Form.Protected.Add(column.ColumnName);
        }

        /// <summary>
        /// How many units fromUnit one unit toUnit holds for the goods: the ratio of the two units'
        /// factors to the goods' base unit (lcs.prepocet_mj; the base unit has factor 1). A unit
        /// without a factor sets error to 1 and gives 1.
        /// </summary>
        public static decimal GetPrepocetMJ(int fromUnit, int toUnit, int zdroj, ref int error)
        {
            if (fromUnit == toUnit) return 1m;
            decimal from = Factor(fromUnit, zdroj), to = Factor(toUnit, zdroj);
            if (from == 0 || to == 0)
            {
                error = 1;
                return 1m;
            }
            return to / from;
        }

        private static decimal Factor(int unit, int zdroj)
        {
            if (unit == SqlSelect.GetAttributeInt32(SqlSelect.GetClassNumber(zdroj), zdroj, "merna_jednotka")) return 1m;
            return SqlSelect.GetDecimal("select prepocet from lcs.prepocet_mj where zdroj = @zdroj and merna_jednotka = @unit",
                new DbParameter("@zdroj", zdroj), new DbParameter("@unit", unit));
        }
    }
}

namespace Noris.LCS.Shared
{
    /// <summary>Where an attribute is read from: the record's own table or its dynamic attributes.</summary>
    public enum AttributeTypes { atStatic, atDynamic }

    /// <summary>
    /// The host's function that issues follow-up warehouse documents from selected entries
    /// (RecordNumbers are entry object numbers). The stand-in makes one document of the class of
    /// TargetFolderNumber, with one entry a selected entry (same goods, unit and quantity, linked
    /// through pohyb_polozka) and typ_dokladu as its type, and hands it back in ResultSet.
    /// </summary>
    public partial class SklPohybNavDokl : NrsCowley
    {
        public Datastore ds_sklad_poradac { get; set; }
        public string typ_dokladu { get; set; }
        public int TargetFolderNumber { get; set; }

        /// <summary>Prepares the data of the form; the stand-in shows no form.</summary>
        public void f_priprava_dat(bool showForm) { }

        /// <summary>Checks before issuing, shown in a form; the stand-in shows no form.</summary>
        public void f_kontrola_pred_vystavenim(bool showForm) { }

        public void vystav_navaznou_prj() => Vystav();

        public void vystav_navaznou_vyd() => Vystav();

        private void Vystav()
        {
            int folder = TargetFolderNumber > 0 ? TargetFolderNumber : ds_sklad_poradac?.GetItemInt32(0, "poradac", 0) ?? 0;
            // Without a folder the follow-up receipt is a receipt (210), the follow-up issue an issue (211).
            INrsInstance doc = NrsInstance.GetInstance(folder > 0 ? Noris.Repo.Folders.GetClassNumber(folder) : FunctionName == "vystav_navaznou_prj" ? 210 : 211, folder);
            if (typ_dokladu != null) doc.Master.SetItem(0, "typ", typ_dokladu);
            foreach (int entry in RecordNumbers)
            {
                int row = doc.NewEntry();
                foreach (string column in new[] { "zdroj", "jednotka", "pocet_jednotka", "varianta_zbozi", "sklad" })
                {
                    object value = NorisHost.Database.ReadAttribute(ClassNumber, entry, column, true);
                    if (value != null) doc.Entries.SetItem(row, column, value);
                }
                doc.Entries.SetItem(row, "pohyb_polozka", entry);
            }
            OnRelatedDocumentUpdateBefore(new RelatedDocumentUpdateEventArgs { RelatedDocumentInst = doc });
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }

    /// <summary>
    /// The host's posting of warehouse documents. Its stock arithmetic is not rebuilt: each
    /// posted document is noted in NorisHost.Database.Changes and handed back in ResultSet.
    /// </summary>
    public partial class SklPohybRealizace : NrsCowley
    {
        public void realizuj()
        {
            foreach (int record in RecordNumbers)
                NorisHost.Database.Changes.Add("realizuj " + ClassNumber + ":" + record);
            ResultSet.AddRange(RecordNumbers);
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>A warehouse document.</summary>
    public partial interface IWhdInst : INrsInstance
    {
        void RecalcDocument();
        void RecalcMasterFromEntries();
    }
}

namespace Noris.LCS.PrimaryVATDocument
{
    /// <summary>A primary VAT document.</summary>
    public partial interface IPvdInst : INrsInstance
    {
        void RecalcDocument();
    }

    /// <summary>
    /// A primary VAT document instance. The host's price arithmetic is not rebuilt: a
    /// recalculation is noted in NorisHost.Database.Changes and leaves the values as they are.
    /// </summary>
    public partial class PvdInst : Noris.LCS.Warehouse.WhdInst, IPvdInst
    {
        public void RecalcEntry(int rowIndex, decimal? headerDiscount, Noris.LCS.Base.RecalcCurrencyBasedOn basedOn, string recalcCurrencyAmounts, string recalcUnitPrice, Noris.Clients.Tags.AmountType startFrom)
            => NorisHost.Database.Changes.Add("recalc " + ClassNumber + ":" + RecordNumber);

        /// <summary>The header discount that applies to the entry row ("rabat" of the header).</summary>
        public decimal? GetMasterRabateDependingOnEntry(int rowIndex) => Master.GetItem<decimal?>(0, "rabat", null);

        public Noris.LCS.Base.RecalcCurrencyBasedOn GetConfigRecalcCurrencyBasedOn() => Configuration.GetItem("prepocet_cen_zbozi", Noris.LCS.Base.RecalcCurrencyBasedOn.Rate);
    }
}
