using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>Class of the serial-number lists (one record, its entries in lcs.seznam_vyrobnich_cisel_polozka).</summary>
        private const int TridaSeznamVyrobnichCisel = 1480;

        /// <summary>
        /// A new list of the serial numbers (records of lcs.vyrobni_cislo) for the goods zdroj, each
        /// entry active ("A"); a document item points at it (vyrobek) instead of one serial number.
        /// </summary>
        public static int CreateListOfSerialNumbers(string reference, int zdroj, List<int> serialNumbers)
        {
            using (INrsInstance inst = NrsInstance.GetInstance(TridaSeznamVyrobnichCisel))
            {
                inst.Master.SetItem(0, "zdroj", zdroj);
                if (!string.IsNullOrEmpty(reference))
                    inst.Reference = reference;
                foreach (int serialNumber in serialNumbers)
                {
                    int row = inst.Entries.InsertRow();
                    inst.Entries.SetItem(row, "vyrobni_cislo", serialNumber);
                    inst.Entries.SetItem(row, "stav", "A");
                }
                inst.Update();
                return inst.RecordNumber;
            }
        }

        /// <summary>
        /// Runs the host function with the number on the record (none when 0) in the folder, called
        /// from the Cowley caller; returns the records the function made (its result set).
        /// </summary>
        public static Int32Array RunFunction(int functionNumber, int recordNumber, int folderNumber, object caller)
        {
            return RunFunction(functionNumber, recordNumber, folderNumber, null, caller);
        }

        /// <summary>As above, with the function's parameters.</summary>
        public static Int32Array RunFunction(int functionNumber, int recordNumber, int folderNumber, KeyValueList parameters, object caller)
        {
            NrsCowley cowley = NorisHost.Host.Call(functionNumber, recordNumber > 0 ? new[] { recordNumber } : null,
                parameters?.ToDictionary(item => item.Key, item => item.Value), null, folderNumber, caller);
            return cowley.ResultSet;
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
