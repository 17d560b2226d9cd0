using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    /// <summary>
    /// Shared rules of the server parts: licence check of the data site, SQL built from a class's
    /// tables, deadlock detection.
    /// </summary>
    public static partial class Globals
    {
        /// <summary>Kind of a message shown with the context of a record.</summary>
        public enum MessageType
        {
            Info,
            Warning,
            Error,
            StopExecution
        }

        /// <summary>
        /// Validity test of the licensed data site: the function may run only where the host
        /// licenses it (and its class, when checkClass). Otherwise the function ends with an error.
        /// </summary>
        public static void CheckRunable(NrsCowley cowley, bool checkClass)
        {
            if (!Noris.Repo.Functions.IsLicensed(cowley.FunctionNumber) || (checkClass && !Noris.Repo.Classes.IsLicensed(cowley.ClassNumber)))
                Message.Error("Funkce %0 není pro toto datové místo licencována.", cowley.GetType().Name);
        }

        /// <summary>Whether the error, or one it wraps, is an SQL Server deadlock (error 1205).</summary>
        public static bool IsDeadlock(Exception exc)
        {
            for (Exception e = exc; e != null; e = e.InnerException)
            {
                if (e is SqlException sql && sql.Number == 1205)
                    return true;
                if (e.Message != null && e.Message.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The FROM clause over a class's tables: for a subject class lcs.subjekty joined with the
        /// master table, then the master table's UDA table. table is the table that holds the key
        /// column keyColumn (lcs.subjekty.cislo_subjektu, or master.cislo_nonsubjektu).
        /// </summary>
        public static string GetClassFromClause(int classNumber, out string table, out string keyColumn)
        {
            Noris.Repo.ClassInfo info = Noris.Repo.Classes.GetInfo(classNumber);
            string master = info.MasterTable;
            string from;
            if (info.IsSubject)
            {
                table = "lcs.subjekty";
                keyColumn = "cislo_subjektu";
                from = table + " JOIN " + master + " ON " + master + "." + keyColumn + " = " + table + "." + keyColumn;
            }
            else
            {
                table = master;
                keyColumn = "cislo_nonsubjektu";
                from = master;
            }
            if (!string.IsNullOrEmpty(info.MasterTableUDA))
                from += " LEFT OUTER JOIN " + info.MasterTableUDA + " ON " + info.MasterTableUDA + "." + keyColumn + " = " + table + "." + keyColumn;
            return from;
        }

        /// <summary>
        /// Replaces each "tablePrefix + column" in sql by the SQL literal of that column in row 0
        /// of ds (NULL when ds has no such column or no row).
        /// </summary>
        public static void ReplaceTableName(ref string sql, string tablePrefix, Datastore ds)
        {
            sql = Regex.Replace(sql, Regex.Escape(tablePrefix) + @"(\w+)", m =>
            {
                string column = m.Groups[1].Value;
                return Format.ToSql(ds.Columns.Contains(column) && ds.Rows.Count > 0 ? ds.Rows[0][column] : null);
            }, RegexOptions.IgnoreCase);
        }
    }
}
