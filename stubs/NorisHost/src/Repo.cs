// Stands in for the ERP application server: its repository of classes and functions (Noris.Repo) with the licence questions.
using System.Collections.Generic;

namespace Noris.Repo
{
    /// <summary>What the repository knows of a class (registered by "table" lines, see NorisHost.Registration).</summary>
    public partial class ClassInfo
    {
        public int ClassNumber { get; set; }
        public string MasterTable { get; set; }
        public string EntriesTable { get; set; }
        public string MasterTableUDA { get; set; }
        public string EntriesTableUDA { get; set; }
        public bool IsSubject { get; set; } = true;
        public int? ConfigClassNumber { get; set; }
    }

    public static partial class Classes
    {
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

        /// <summary>Licence of a class: the stand-in never licenses anything.</summary>
        public static bool IsLicensed(int classNumber) => NorisHost.Host.IsLicensed("class " + classNumber);
    }

    public static partial class Functions
    {
        /// <summary>Licence of a function or module: the stand-in never licenses anything.</summary>
        public static bool IsLicensed(int functionNumber) => NorisHost.Host.IsLicensed("function " + functionNumber);
    }
}
