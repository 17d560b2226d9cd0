// Stands in for the ERP application server: its warehouse documents and stock breakdown (rozpad stavu skladu).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// A warehouse document (receipt, issue, transfer). The host's price arithmetic is not
    /// rebuilt: a recalculation is noted in NorisHost.Database.Changes and leaves the values as they are.
    /// </summary>
    public partial class WhdInst : NrsInstance, IWhdInst
    {
        public void RecalcDocument() => NorisHost.Database.Changes.Add("recalc " + ClassNumber + ":" + RecordNumber);

        /// <summary>Which way the document moves goods (the host knows it from the class; Register fills it here).</summary>
        public enum PvdDirection { None, In, Out }

        private static readonly Dictionary<int, PvdDirection> _Directions = new Dictionary<int, PvdDirection>();

        public static void RegisterDirection(int classNumber, PvdDirection direction) => _Directions[classNumber] = direction;

        public PvdDirection GetPvdDirection() => _Directions.TryGetValue(ClassNumber, out PvdDirection direction) ? direction : PvdDirection.None;

        public void RecalcMasterFromEntries() => NorisHost.Database.Changes.Add("recalc master " + ClassNumber + ":" + RecordNumber);

        /// <summary>Sets the entry's quantity (pocet); its unit price stays, the recalculation is noted.</summary>
        public void ChangeQuantityWithoutChangingUnitPrice(int row, decimal quantity)
        {
            Entries.SetItem(row, "pocet", quantity);
            NorisHost.Database.Changes.Add("quantity " + ClassNumber + ":" + RecordNumber + " row " + row + " = " + quantity);
        }
    }

    /// <summary>
    /// The host's posting of a warehouse document (function "realizuj"). Its stock arithmetic is not
    /// rebuilt: each posting, with the entries it is limited to, is noted in NorisHost.Database.Changes,
    /// and the posted documents are handed back in ResultSet.
    /// </summary>
    public partial class WhDocFncRealizeBaseCwl : NrsCowley
    {
        /// <summary>The entries (object numbers) to post; null posts the whole document.</summary>
        public Int32Array EntryNumbersToRealize { get; set; }

        public void realizuj()
        {
            foreach (int record in RecordNumbers)
            {
                NorisHost.Database.Changes.Add("realizuj " + ClassNumber + ":" + record + (EntryNumbersToRealize == null ? "" : " entries " + string.Join(",", EntryNumbersToRealize)));
                if (ActionsAfterRealizeAfterEvent != null) AfterRealize(record);
            }
            ResultSet.AddRange(RecordNumbers);
        }
    }

    /// <summary>
    /// The host's function that issues a transport document from a warehouse document's entries
    /// (RecordNumbers are entry object numbers) into the folder of the parameter cilovy_poradac; with
    /// GenerateMasterOnly only its header is made. The new document is handed back in ResultSet.
    /// </summary>
    public partial class SklPohybFncVystavTransportCowley : NrsCowley
    {
        public bool GenerateMasterOnly { get; set; }

        public void vystav_transport()
        {
            int folder = Params.GetItemInt32(0, "cilovy_poradac", 0);
            INrsInstance doc = NrsInstance.GetInstance(Noris.Repo.Folders.GetClassNumber(folder), folder);
            if (!GenerateMasterOnly)
                foreach (int entry in RecordNumbers)
                {
                    int row = doc.NewEntry();
                    foreach (string column in new[] { "zdroj", "jednotka", "pocet_jednotka", "sklad" })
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

    /// <summary>The stock card (goods) instance.</summary>
    public partial class ArtInst : NrsInstance { }

    /// <summary>
    /// The relations of warehouse document classes (Header: the header's, Item: the entries') to the
    /// records of other classes, by class and target class number; the host reads them from its
    /// repository, here Register fills them. A relation not known is 0.
    /// </summary>
    public partial class WarehouseRelations
    {
        public static WarehouseRelations Current { get; } = new WarehouseRelations();

        public ClassRelationsList Header { get; } = new ClassRelationsList();
        public ClassRelationsList Item { get; } = new ClassRelationsList();

        public partial class ClassRelationsList
        {
            private readonly Dictionary<int, ClassRelations> _Classes = new Dictionary<int, ClassRelations>();

            public ClassRelations this[int classNumber] => _Classes.TryGetValue(classNumber, out ClassRelations r) ? r : _Classes[classNumber] = new ClassRelations();
        }

        public partial class ClassRelations
        {
            private readonly Dictionary<int, int> _Numbers = new Dictionary<int, int>();

            public void Register(int targetClassNumber, int relationNumber) => _Numbers[targetClassNumber] = relationNumber;

            public int this[int targetClassNumber] => _Numbers.TryGetValue(targetClassNumber, out int number) ? number : 0;

            /// <summary>The relation to the production order (class 1188).</summary>
            public int VyrobniPrikaz => this[1188];

            /// <summary>The relation to the production order operation (class 1190).</summary>
            public int Operace => this[1190];
        }
    }

    public static partial class StavSkRozpadSrv
    {
        public enum Dimenze
        {
            Umisteni, UmisteniIn, Sarze, VyrobniSarze, VyrobniCislo, Vc, Exspirace, DatumExspirace, Jakost, VariantaZbozi, ObchodniPripad,
            UzId1, UzId2, MjSpecial, RozpadCenaJedn, CenaJednotkova, Vyrobek, CustomizationA, CustomizationInt, CustomizationString,
            UID = UzId1, UZID1 = UzId1, UzivatelskeId1 = UzId1, UZID2 = UzId2, UzivatelskeId2 = UzId2, EX = Exspirace, JK = Jakost, VarZbozi = VariantaZbozi,
            CP = RozpadCenaJedn, RozpadCenaJednotky = RozpadCenaJedn, MJS = MjSpecial, PMJS = MjSpecial, PS = VyrobniSarze, PB = Umisteni, Ss = VyrobniSarze
        }

        private static readonly Dimenze[] _Dimensions =
        {
            Dimenze.Umisteni, Dimenze.Sarze, Dimenze.VyrobniCislo, Dimenze.Exspirace, Dimenze.Jakost, Dimenze.VariantaZbozi, Dimenze.ObchodniPripad,
            Dimenze.UzId1, Dimenze.UzId2, Dimenze.MjSpecial, Dimenze.RozpadCenaJedn, Dimenze.Vyrobek
        };

        /// <summary>The column holding the dimension in a document's entries (the stand-in's tables all name them alike).</summary>
        public static string GetColumnName(string table, Dimenze dimension)
        {
            switch (dimension)
            {
                case Dimenze.Vc: case Dimenze.VyrobniCislo: return "vyrobni_cislo";
                case Dimenze.VyrobniSarze: return "vyrobni_sarze";
                case Dimenze.DatumExspirace: case Dimenze.Exspirace: return "exspirace";
                case Dimenze.VariantaZbozi: return "varianta_zbozi";
                case Dimenze.ObchodniPripad: return "obchodni_pripad";
                case Dimenze.UzId1: return "uz_id1";
                case Dimenze.UzId2: return "uz_id2";
                case Dimenze.MjSpecial: return "mj_special";
                case Dimenze.RozpadCenaJedn: return "rozpad_cena_jedn";
                case Dimenze.CenaJednotkova: return "cena_jednotkova";
                case Dimenze.UmisteniIn: return "umisteni_in";
                // Named here, as their aliases (PB, JK) would name them otherwise.
                case Dimenze.Umisteni: return "umisteni";
                case Dimenze.Jakost: return "jakost";
                default: return dimension.ToString().ToLowerInvariant();
            }
        }

        public static string GetColumnName(int classNumber, Dimenze dimension) => GetColumnName((string)null, dimension);

        /// <summary>
        /// One row of the stock breakdown (lcs.stav_skladu_rozpad): the values of its dimensions.
        /// The stand-in reads the row through the database (rows registered for the statement).
        /// </summary>
        public partial class Rozpad
        {
            public int? Umisteni { get; set; }
            public int? Sarze { get; set; }
            public int? VyrobniCislo { get; set; }
            public DateTime? Exspirace { get; set; }
            public int? Jakost { get; set; }
            public int? VariantaZbozi { get; set; }
            public int? ObchodniPripad { get; set; }
            public string UzId1 { get; set; }
            public string UzId2 { get; set; }
            public int? MjSpecial { get; set; }
            public decimal? PrepocetSpecial { get; set; }
            public decimal? RozpadCenaJedn { get; set; }
            public int? Vyrobek { get; set; }

            public Rozpad() { }

            /// <summary>The breakdown row of that number.</summary>
            public Rozpad(int stavSkRozpad)
            {
                DataRow row = SqlSelect.RetrieveDataRow("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad", new DbParameter("rozpad", stavSkRozpad));
                if (row == null) throw new NrsException("Stock breakdown " + stavSkRozpad + " does not exist.");
                Read(row);
            }

            /// <summary>The breakdown of a row holding the dimension columns (a document entry, a browse row).</summary>
            public Rozpad(DataRow row, int classNumber) => Read(row);

            /// <summary>The breakdown of the document's entry row.</summary>
            public Rozpad(INrsInstance document, int row) => Read(document.Entries.Rows[row]);

            /// <summary>The breakdown of the stored document's entry (entry object number).</summary>
            public Rozpad(int document, int entry)
            {
                NorisHost.Database.StoredRecord stored = NorisHost.Database.Load(SqlSelect.GetClassNumber(document), document);
                DataRow row = stored?.Entries.Columns.Contains("cislo_objektu") == true
                    ? stored.Entries.Rows.Cast<DataRow>().FirstOrDefault(r => Datastore.GetItem(r, "cislo_objektu", 0) == entry) : null;
                if (row == null) throw new NrsException("Entry " + entry + " of record " + document + " does not exist.");
                Read(row);
            }

            private void Read(DataRow row)
            {
                foreach (Dimenze dimension in _Dimensions)
                {
                    string column = GetColumnName((string)null, dimension);
                    if (row.Table.Columns.Contains(column)) Set(dimension, row[column] == DBNull.Value ? null : row[column]);
                }
                if (row.Table.Columns.Contains("prepocet_special")) PrepocetSpecial = Datastore.ConvertTo<decimal?>(row["prepocet_special"], null);
            }

            private object Get(Dimenze dimension)
            {
                switch (dimension)
                {
                    case Dimenze.Umisteni: return Umisteni;
                    case Dimenze.Sarze: return Sarze;
                    case Dimenze.VyrobniCislo: return VyrobniCislo;
                    case Dimenze.Exspirace: return Exspirace;
                    case Dimenze.Jakost: return Jakost;
                    case Dimenze.VariantaZbozi: return VariantaZbozi;
                    case Dimenze.ObchodniPripad: return ObchodniPripad;
                    case Dimenze.UzId1: return UzId1;
                    case Dimenze.UzId2: return UzId2;
                    case Dimenze.MjSpecial: return MjSpecial;
                    case Dimenze.RozpadCenaJedn: return RozpadCenaJedn;
                    default: return Vyrobek;
                }
            }

            private void Set(Dimenze dimension, object value)
            {
                switch (dimension)
                {
                    case Dimenze.Umisteni: Umisteni = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.Sarze: Sarze = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.VyrobniCislo: VyrobniCislo = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.Exspirace: Exspirace = Datastore.ConvertTo<DateTime?>(value, null); break;
                    case Dimenze.Jakost: Jakost = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.VariantaZbozi: VariantaZbozi = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.ObchodniPripad: ObchodniPripad = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.UzId1: UzId1 = Datastore.ConvertTo<string>(value, null); break;
                    case Dimenze.UzId2: UzId2 = Datastore.ConvertTo<string>(value, null); break;
                    case Dimenze.MjSpecial: MjSpecial = Datastore.ConvertTo<int?>(value, null); break;
                    case Dimenze.RozpadCenaJedn: RozpadCenaJedn = Datastore.ConvertTo<decimal?>(value, null); break;
                    default: Vyrobek = Datastore.ConvertTo<int?>(value, null); break;
                }
            }

            /// <summary>Writes the dimensions into the document's entry row.</summary>
            public void NaplnDoPolozky(INrsInstance document, int row)
            {
                foreach (Dimenze dimension in _Dimensions)
                    document.Entries.SetItem(row, GetColumnName((string)null, dimension), Get(dimension));
                document.Entries.SetItem(row, "prepocet_special", PrepocetSpecial);
            }

            /// <summary>Writes the dimensions the stock card tracks into the document's entry row.</summary>
            public void NaplnDoPolozkySledovane(INrsInstance document, int row, VlastnostiRozpadu properties)
            {
                foreach (Dimenze dimension in _Dimensions.Where(properties.Tracks))
                    document.Entries.SetItem(row, GetColumnName((string)null, dimension), Get(dimension));
                if (properties.SledPrepocetSpecial == "A") document.Entries.SetItem(row, "prepocet_special", PrepocetSpecial);
            }

            /// <summary>Clears the dimensions the stock card does not track.</summary>
            public void VymazatNepovinne(VlastnostiRozpadu properties)
            {
                foreach (Dimenze dimension in _Dimensions.Where(d => !properties.Tracks(d)))
                    Set(dimension, null);
                if (properties.SledPrepocetSpecial != "A") PrepocetSpecial = null;
            }

            /// <summary>Clears the dimensions the stock card does not track (the stand-in's cards know one flag, so tracked and mandatory coincide).</summary>
            public void VymazatNesledovane(VlastnostiRozpadu properties) => VymazatNepovinne(properties);

            /// <summary>Whether every dimension the stock card requires holds a value; the empty ones are named in missing.</summary>
            public bool VyplnenyPovinneDimenze(VlastnostiRozpadu properties, ref string missing) => VyplnenySledovaneDimenze(properties, ref missing);

            /// <summary>Whether every dimension the stock card tracks holds a value; the empty ones are named in missing.</summary>
            public bool VyplnenySledovaneDimenze(VlastnostiRozpadu properties, ref string missing)
            {
                string[] empty = _Dimensions.Where(properties.Tracks).Where(d => Get(d) == null).Select(d => d.ToString()).ToArray();
                missing = string.Join(", ", empty);
                return empty.Length == 0;
            }

            /// <summary>The value of the breakdown's CP dimension, the one a document entry's reference is compared by.</summary>
            public decimal? RefCisloOP => RozpadCenaJedn;

            /// <summary>Which dimensions a comparison covers.</summary>
            public enum ShodaDimenziRozsahEnum { Cely }

            /// <summary>Whether the dimensions agree with the other breakdown's; the differing ones are named in differing.</summary>
            public bool ShodaDimenzi(Rozpad other, ShodaDimenziRozsahEnum range, ref string differing)
            {
                string[] different = _Dimensions.Where(d => !Equals(Get(d), other.Get(d))).Select(d => d.ToString()).ToArray();
                if (!Equals(PrepocetSpecial, other.PrepocetSpecial)) different = different.Concat(new[] { "PrepocetSpecial" }).ToArray();
                differing = string.Join(", ", different);
                return different.Length == 0;
            }
        }

        /// <summary>
        /// Which breakdown dimensions a stock card tracks in a warehouse ("A" tracked), from its stock
        /// state row (lcs.stav_skladu); IsValid is false when the stock card has no state in the warehouse.
        /// </summary>
        public partial class VlastnostiRozpadu
        {
            private readonly DataRow _Row;

            public VlastnostiRozpadu(int stockCard, int warehouse, bool reread)
            {
                _Row = SqlSelect.RetrieveDataRow("select * from lcs.stav_skladu where zdroj = @zdroj and sklad = @sklad",
                    new DbParameter("zdroj", stockCard), new DbParameter("sklad", warehouse));
            }

            public bool IsValid => _Row != null;

            private string Flag(string column) => _Row != null && _Row.Table.Columns.Contains(column) ? Datastore.ConvertTo<string>(_Row[column], "N") : "N";

            public string SledUmisteni => Flag("sled_umisteni");
            public string SledSarze => Flag("sled_sarze");
            public string SledMjSpecial => Flag("sled_mj_special");
            public string SledPrepocetSpecial => Flag("sled_prepocet_special");
            public string SledRozpadCenaJedn => Flag("sled_rozpad_cena_jedn");

            /// <summary>Whether the dimension is tracked (its "sled_" column is "A").</summary>
            public bool Tracks(Dimenze dimension) => Flag("sled_" + GetColumnName((string)null, dimension)) == "A";
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>The host's warehouse functions the WMS calls directly.</summary>
    public static partial class Globals
    {
        /// <summary>Makes the stock state row (lcs.stav_skladu) of the stock card in the warehouse.</summary>
        public static void ZalozStavSk(int zdroj, int sklad)
        {
            SqlSelect.ExecuteNonQuery("insert into lcs.stav_skladu (zdroj, sklad) values (@zdroj, @sklad)",
                new DbParameter("zdroj", zdroj), new DbParameter("sklad", sklad));
        }
    }
}
