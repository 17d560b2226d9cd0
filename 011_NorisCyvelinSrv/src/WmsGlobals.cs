using System;
using System.Reflection;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    /// <summary>
    /// Members the WMS plug-ins (Noris.Cyvelin.WMS) call: serial and batch numbers made in the
    /// WMS folders, folder configuration, UDA tables, rethrown exceptions.
    /// </summary>
    public static partial class Globals
    {
        /// <summary>
        /// The serial (typ "V") or batch (typ "S") number with the reference for the goods zdroj;
        /// a new one is made in the folder (GetSerialNumber above for the rest).
        /// </summary>
        public static int GetSerialNumber(string reference, int zdroj, int folderNumber, string typ, bool create, out bool isNew)
        {
            return GetSerialNumber(reference, zdroj, folderNumber, typ, create, out isNew, null);
        }

        /// <summary>As above; a new number also takes the values of continuationData (e.g. "organizace").</summary>
        public static int GetSerialNumber(string reference, int zdroj, int folderNumber, string typ, bool create, out bool isNew, KeyValueList continuationData)
        {
            return FindOrCreate(TridaVyrobniCislo, folderNumber, "lcs.vyrobni_cislo", reference, zdroj, typ, create, out isNew, continuationData);
        }

        /// <summary>The value of the folder's configuration item (the configuration record of the folder).</summary>
        public static T GetConfigurationItem<T>(int folderNumber, string columnName)
        {
            return Folders.GetConfiguration(folderNumber).GetItem<T>(columnName);
        }

        /// <summary>The UDA table (schema.table) of the class.</summary>
        public static string GetUDAtableName(int classNumber)
        {
            return Classes.GetInfo(classNumber).MasterTableUDA;
        }

        /// <summary>Keeps the exception's stack trace when it is thrown again (throw;).</summary>
        public static void PreserveStackTrace(Exception ex)
        {
            MethodInfo preserve = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
            if (preserve != null)
                preserve.Invoke(ex, null);
        }
    }
}
