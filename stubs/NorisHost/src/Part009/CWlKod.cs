// Stands in for the ERP application server: the Cowley code attribute and the class numbers that 009 names in it.
namespace Noris.Srv
{
    /// <summary>Names a Cowley's code, its generator, the class it runs on and the folder; the host reads it, the code does not.</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class CWlKodAttribute : System.Attribute
    {
        public CWlKodAttribute(string kod, string gener, int classNumber, int folderNumber)
        {
            Kod = kod;
            Gener = gener;
            ClassNumber = classNumber;
            FolderNumber = folderNumber;
        }

        public string Kod { get; }
        public string Gener { get; }
        public int ClassNumber { get; }
        public int FolderNumber { get; }
    }

    /// <summary>Class numbers of the host's classes (those that 009 names).</summary>
    public enum WorkbenchNrsClassnameType
    {
        LaboratorVysledekZkousky = 22672,
        PlanovaniVykonVyroby = 22692,
        JizdaHlavicka = 800031
    }

    /// <summary>Class numbers of the host's tables (those that 009 names).</summary>
    public static class ProgramTable
    {
        public const int Sk_hlavicka = 211;
    }
}
