// Stands in for the ERP application server: the repository, print and document members that 005 calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Noris.Repo
{
    public static partial class Attributes
    {
        /// <summary>An attribute of a class: its database name "schema.table.column".</summary>
        public partial class Info
        {
            public Info(string dbName) { DBName = dbName; }

            public string DBName { get; }
        }

        /// <summary>The header attributes registered for the class, named by the class's header table; returns their count.</summary>
        public static int GetInfoArray(int classNumber, out Info[] attributes)
        {
            string table = Classes.GetInfo(classNumber).MasterTable;
            if (table.IndexOf('.') < 0) table = "lcs." + table;
            attributes = _Names.Keys.Where(k => k.Item1 == classNumber).Select(k => new Info(table + "." + k.Item2)).ToArray();
            return attributes.Length;
        }
    }

    public static partial class Classes
    {
        /// <summary>The folder that holds the class's form and page templates.</summary>
        public static string GetPathForms(int classNumber) => Path.Combine(Noris.Srv.gCache.PhysicalPath, "Forms", classNumber.ToString());
    }
}

namespace Noris.Srv
{
    public static partial class PrintPages
    {
        public partial class PrintPagesArgs
        {
            /// <summary>Prints without showing the print dialog.</summary>
            public bool DirectPrint { get; set; }
        }
    }

    public partial class ExternalDocumentItem
    {
        /// <summary>The document's bytes.</summary>
        public byte[] Content => File.ReadAllBytes(DocumentPath);
    }

    public partial class NrsInstance
    {
        /// <summary>Whether the instance is a class's user-defined attributes (UDA) record.</summary>
        public bool IsUda { get; set; }
    }
}

namespace Noris.Srv
{
    public partial class NrsCowley
    {
        /// <summary>What the repository knows of the running function.</summary>
        public Noris.Repo.Functions.Info Info => Noris.Repo.Functions.GetInfo(FunctionNumber);
    }
}

namespace Noris.Repo
{
    public static partial class Owner
    {
        /// <summary>The data site owner's name, address and tax registration number (settings of the host's data site).</summary>
        public static string Name { get; set; }
        public static string Street { get; set; }
        public static string ZipCode { get; set; }
        public static string Town { get; set; }
        public static string Trn { get; set; }
    }
}

namespace Noris.Srv
{
    public partial class NrsCowley
    {
        /// <summary>The function's name as the repository shows it.</summary>
        public string Name => Info.Name;
    }
}
