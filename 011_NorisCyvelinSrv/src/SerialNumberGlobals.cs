using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    /// <summary>
    /// Serial and batch numbers, catalogue numbers and their tracking on warehouse documents.
    /// </summary>
    public static partial class Globals
    {
        /// <summary>Class of serial ("V") and batch ("S") numbers, table lcs.vyrobni_cislo.</summary>
        private const int TridaVyrobniCislo = 161;
        /// <summary>Class of catalogue numbers, table lcs.katalogove_cislo.</summary>
        private const int TridaKatalogoveCislo = 392;

        /// <summary>
        /// The serial (typ "V") or batch (typ "S") number with the reference for the goods zdroj.
        /// When there is none (or the reference is empty: an own number, new every time) and
        /// create is true, a new one is made and isNew is true. Returns 0 when none is found and
        /// none may be made.
        /// </summary>
        public static int GetSerialNumber(string reference, int zdroj, string typ, bool create, out bool isNew)
        {
            return FindOrCreate(TridaVyrobniCislo, "lcs.vyrobni_cislo", reference, zdroj, typ, create, out isNew);
        }

        /// <summary>The catalogue number of the goods zdroj, of the kind typ; made like GetSerialNumber.</summary>
        public static int GetCatalogNumber(string reference, int zdroj, string typ, bool create, out bool isNew)
        {
            return FindOrCreate(TridaKatalogoveCislo, "lcs.katalogove_cislo", reference, zdroj, typ, create, out isNew);
        }

        private static int FindOrCreate(int classNumber, string table, string reference, int zdroj, string typ, bool create, out bool isNew)
        {
            return FindOrCreate(classNumber, 0, table, reference, zdroj, typ, create, out isNew, null);
        }

        /// <summary>As FindOrCreate above; a new number is made in the folder (the class's first when 0) with the values of continuationData.</summary>
        private static int FindOrCreate(int classNumber, int folderNumber, string table, string reference, int zdroj, string typ, bool create, out bool isNew, KeyValueList continuationData)
        {
            isNew = false;
            if (!string.IsNullOrEmpty(reference))
            {
                int found = SqlSelect.GetInt32("select top 1 cislo_subjektu from " + table + " where zdroj = @zdroj and typ = @typ and reference_subjektu = @reference order by cislo_subjektu",
                    new DbParameter("@zdroj", zdroj), new DbParameter("@typ", typ), new DbParameter("@reference", reference));
                if (found > 0)
                    return found;
            }
            if (!create)
                return 0;
            using (INrsInstance inst = folderNumber > 0 ? NrsInstance.GetInstance(classNumber, folderNumber) : NrsInstance.GetInstance(classNumber))
            {
                if (continuationData != null)
                    foreach (var item in continuationData)
                        if (item.Value != null)
                            inst.Master.SetItem(0, item.Key, item.Value);
                inst.Master.SetItem(0, "zdroj", zdroj);
                inst.Master.SetItem(0, "typ", typ);
                if (!string.IsNullOrEmpty(reference))
                    inst.Reference = reference;
                inst.Update();
                isNew = true;
                return inst.RecordNumber;
            }
        }

        /// <summary>
        /// Which numbers the goods zdroj are tracked by on a document of the type in the warehouse:
        /// batch (sledovat_sarze), serial number (sledovat_vyrobek) and plant identifier
        /// (sledovat_uz_id1) of the stock card. Only "N" switches tracking off, on the card or on
        /// the warehouse. The document type does not change it here.
        /// </summary>
        public static void SetSledovanost(string typDokladu, int zdroj, int sklad, out bool sarze, out bool vyrobniCislo, out bool uzivatelskyIdentifikator)
        {
            sarze = Sledovat(zdroj, sklad, "sledovat_sarze");
            vyrobniCislo = Sledovat(zdroj, sklad, "sledovat_vyrobek");
            uzivatelskyIdentifikator = Sledovat(zdroj, sklad, "sledovat_uz_id1");
        }

        private static bool Sledovat(int zdroj, int sklad, string attribute)
        {
            if (zdroj == 0)
                return false;
            return SqlSelect.GetAttributeString(SqlSelect.GetClassNumber(zdroj), zdroj, attribute, false, "") != "N"
                && (sklad == 0 || SqlSelect.GetAttributeString(151, sklad, attribute, false, "") != "N");
        }

        /// <summary>
        /// Copies the entry row to a new row right after it (without its object number, so it is
        /// saved as a new entry, and with the next line number); returns the new row's index.
        /// </summary>
        public static int DuplicateEntry(INrsInstance inst, int row)
        {
            DataRow copy = inst.Entries.NewRow();
            copy.ItemArray = inst.Entries.Rows[row].ItemArray;
            if (inst.Entries.Columns.Contains("cislo_objektu"))
                copy["cislo_objektu"] = System.DBNull.Value;
            if (inst.Entries.Columns.Contains("cislo_radky"))
                copy["cislo_radky"] = inst.Entries.Rows.Cast<DataRow>().Max(r => Datastore.GetItem(r, "cislo_radky", 0)) + 1;
            inst.Entries.Rows.InsertAt(copy, row + 1);
            return row + 1;
        }
    }
}
