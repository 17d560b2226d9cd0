// Stands in for the ERP application server: its repository (Noris.Repo) — classes, folders, relations, functions and the licence questions.
using System.Collections.Generic;
using System.Linq;

namespace Noris.Repo
{
    /// <summary>What the repository knows of a class (registered by "table" lines, see NorisHost.Registration).</summary>
    public partial class ClassInfo : Classes.Info
    {
        public int ClassNumber { get; set; }
        public string Name { get; set; }
        public string MasterTable { get; set; }
        public string EntriesTable { get; set; }
        public string MasterTableUDA { get; set; }
        public string EntriesTableUDA { get; set; }
        public bool IsSubject { get; set; } = true;
        public int? ConfigClassNumber { get; set; }
        public bool HasEntries => !string.IsNullOrEmpty(EntriesTable);
        public bool EnabledUDA => !string.IsNullOrEmpty(MasterTableUDA);
        public bool EnabledEntriesUDA => !string.IsNullOrEmpty(EntriesTableUDA);
        /// <summary>The key column of the master table.</summary>
        public string PrimaryKeyName => IsSubject ? "cislo_subjektu" : "cislo_nonsubjektu";
        /// <summary>The column holding a record's reference, with its table.</summary>
        public string ColumnRefer => IsSubject ? "lcs.subjekty.reference_subjektu" : MasterTable + ".reference";
    }

    public static partial class Classes
    {
        /// <summary>What the repository knows of a class (ClassInfo).</summary>
        public interface Info
        {
            int ClassNumber { get; }
            string Name { get; }
            string MasterTable { get; }
            bool IsSubject { get; }
            string PrimaryKeyName { get; }
            string ColumnRefer { get; }
            string MasterTableUDA { get; }
            string EntriesTableUDA { get; }
            bool EnabledUDA { get; }
            bool EnabledEntriesUDA { get; }
        }

        /// <summary>Which attributes an attribute read looks at.</summary>
        public enum AttributeTypes
        {
            All, Master, Entries, atKeyMasterRelInt, Standard = All,
            Synchro = All,
            Int = All, Char = All, AtRawString = All, AtRelation = All,
            List = All, Reference = All, Decimal = All, Relation = All, MasterUda = Master, String = All, Num = All, dtString = All, atInt = All, Local = Master,
            EvidNumber = All, AtrInsertedValue = All, AtInt = All, AtrInsert = All, Classification = All, Current = All, DTDecimalNumber = All, Integer = All, NoData = All,
            Inherit = All, BasicAndCustomAndSystem = All, Real = All, Std = All, Database = All,
            Sklad = All, Uda = Master, atRelation = All, ptMoney = All, AtInt32 = All,
            Subject = Master,
            Id = All,
            Attribute = All,
            AtUT = Master,
            atEx = All,
            Simple = All,
            Remote = All,
            Position = All, Normal = All, DeclaredOnly = All, AT_REFERENCE = All, String2 = All
        }

        private static readonly Dictionary<int, ClassInfo> _Infos = new Dictionary<int, ClassInfo>();

        /// <summary>Registers the tables of a class (the host reads them from its repository).</summary>
        public static void Register(ClassInfo info) => _Infos[info.ClassNumber] = info;

        /// <summary>The class's tables; a class not in the repository raises NrsException.</summary>
        public static ClassInfo GetInfo(int classNumber)
        {
            if (_Infos.TryGetValue(classNumber, out ClassInfo info)) return info;
            throw new Noris.Srv.NrsException("Class " + classNumber + " is not in the repository.");
        }

        public static string GetMasterTable(int classNumber) => GetInfo(classNumber).MasterTable;
        public static string GetEntriesTable(int classNumber) => GetInfo(classNumber).EntriesTable;
        public static bool IsSubject(int classNumber) => GetInfo(classNumber).IsSubject;
        public static bool HasEntries(int classNumber) => GetInfo(classNumber).HasEntries;

        /// <summary>Adds the class's folders to folders (the stand-in has one volume).</summary>
        public static void GetClassFolders(int classNumber, Noris.Srv.DbVolumeType volume, ref Noris.Srv.Int32Array folders)
        {
            if (folders == null) folders = new Noris.Srv.Int32Array();
            folders.AddRange(Folders.All.Where(f => f.ClassNumber == classNumber).Select(f => f.FolderNumber).OrderBy(f => f));
        }

        public static string GetName(int classNumber) => GetInfo(classNumber).Name ?? classNumber.ToString();

        /// <summary>The lowest folder registered for the class (Folders.Register), or 0.</summary>
        public static int GetClassFirstFolder(int classNumber) => Folders.All.Where(f => f.ClassNumber == classNumber).Select(f => f.FolderNumber).DefaultIfEmpty(0).Min();

        /// <summary>Licence of a class: the stand-in never licenses anything.</summary>
        public static bool IsLicensed(int classNumber) => NorisHost.Host.IsLicensed("class " + classNumber);
    }

    public static partial class Functions
    {
        /// <summary>Licence of a function or module: the stand-in never licenses anything.</summary>
        public static bool IsLicensed(int functionNumber) => NorisHost.Host.IsLicensed("function " + functionNumber);
    }

    public partial class FolderInfo
    {
        public int FolderNumber { get; set; }
        public int ClassNumber { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The folders of the classes (the host reads them from its repository; a registration file or a test registers them).</summary>
    public static partial class Folders
    {
        private static readonly Dictionary<int, FolderInfo> _Infos = new Dictionary<int, FolderInfo>();

        internal static IEnumerable<FolderInfo> All => _Infos.Values;

        public static void Register(FolderInfo info) => _Infos[info.FolderNumber] = info;

        public static FolderInfo GetInfo(int folderNumber)
        {
            if (_Infos.TryGetValue(folderNumber, out FolderInfo info)) return info;
            throw new Noris.Srv.NrsException("Folder " + folderNumber + " is not in the repository.");
        }

        public static string GetName(int folderNumber) => GetInfo(folderNumber).Name;

        public static int GetClassNumber(int folderNumber) => GetInfo(folderNumber).ClassNumber;
    }

    /// <summary>The relations of the classes.</summary>
    public static partial class Relations
    {
        private static readonly Dictionary<(int, string), int> _Numbers = new Dictionary<(int, string), int>();

        public static void Register(int classNumber, string column, int relationNumber) => _Numbers[(classNumber, column.ToLowerInvariant())] = relationNumber;

        /// <summary>The number of the class's relation held in the column (table.column); 0 when not known.</summary>
        public static int GetNumber(int classNumber, string column, Noris.Srv.RelationSide side) => GetNumber(classNumber, column);

        public static int GetNumber(int classNumber, string column) => _Numbers.TryGetValue((classNumber, column.ToLowerInvariant()), out int number) ? number : 0;
    }
}
