// Stands in for the ERP application server: its warehouse document functions and helpers (Noris.LCS.Shared, Noris.LCS.Base.Globals, Noris.Srv.EuroGlobals) used by the assembly and barcode parts.
using System.Data;
using Noris.Srv;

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
            INrsInstance doc = NrsInstance.GetInstance(Noris.Repo.Folders.GetClassNumber(folder));
            ((NrsInstance)doc).FolderNumber = folder;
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
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }

    /// <summary>
    /// The host's posting of warehouse documents. Its stock arithmetic is not rebuilt: each
    /// posted document is noted in NorisHost.Database.Changes.
    /// </summary>
    public partial class SklPohybRealizace : NrsCowley
    {
        public void realizuj()
        {
            foreach (int record in RecordNumbers)
                NorisHost.Database.Changes.Add("realizuj " + ClassNumber + ":" + record);
        }
    }
}

namespace Noris.LCS.Base
{
    public static partial class Globals
    {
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

namespace Noris.Srv
{
    /// <summary>The host's currency settings.</summary>
    public static partial class EuroGlobals
    {
        public enum DomesticCurrencyCodeFillingMode { Unchanged, Always }

        /// <summary>The domestic currency code (a setting of the host's data site).</summary>
        public static string DomesticCurrencyCode { get; set; }

        /// <summary>Fills the domestic currency code (Unchanged: only when empty) and an exchange rate unit of 1.</summary>
        public static void SetDomesticCurrencyCodeAndExchangeRateUnit(Datastore master, DomesticCurrencyCodeFillingMode mode)
        {
            if (mode != DomesticCurrencyCodeFillingMode.Unchanged || master.IsNull(0, "kod_meny"))
                master.SetItem(0, "kod_meny", DomesticCurrencyCode);
            master.SetItem(0, "jednotka_kursu", 1);
        }
    }
}
