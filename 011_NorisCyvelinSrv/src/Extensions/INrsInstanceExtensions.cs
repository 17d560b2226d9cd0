/*
 * Extension methods on INrsInstance that build column-name prefixes for user-defined attribute
 * tables from class metadata, and that send messages to Noris.Srv.Message tagged with the
 * instance's class, folder and record numbers. A prefix is the table name with every dot turned
 * into an underscore, plus a trailing underscore. The Is...Column checks test a column against
 * that prefix, ignoring case. The Get...ColumnName methods strip the prefix by its length.
 */
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Srv.Extensions
{
    public static class INrsInstanceExtensions
    {
        /// <summary>
        /// Example: a MasterTableUDA of "a.b" gives the prefix "a_b_".
        /// </summary>
        public static string GetUdaMasterPrefix(this INrsInstance inst) => inst.ClassInfo.MasterTableUDA.Replace(".", "_") + "_";

        public static string GetUdaEntriesPrefix(this INrsInstance inst) => inst.ClassInfo.EntriesTableUDA.Replace(".", "_") + "_";

        /// <summary>
        /// The table comes from the class metadata that Classes.GetInfo returns for
        /// ConfigClassNumber, not from this instance's own ClassInfo.
        /// </summary>
        public static string GetUdaConfigurationPrefix(this INrsInstance inst) => Classes.GetInfo(inst.ClassInfo.ConfigClassNumber.Value).MasterTableUDA.Replace(".", "_") + "_";

        public static bool IsMasterUdaColumn(this INrsInstance inst, string columnName) => columnName.StartsWith(inst.GetUdaMasterPrefix(), System.StringComparison.OrdinalIgnoreCase);

        public static bool IsEntriesUdaColumn(this INrsInstance inst, string columnName) => columnName.StartsWith(inst.GetUdaEntriesPrefix(), System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The prefix is not checked first, so call IsMasterUdaColumn beforehand. Otherwise the
        /// first prefix-length characters are dropped anyway, and a shorter name makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetMasterUdaColumnName(this INrsInstance inst, string columnName) => columnName.Substring(inst.GetUdaMasterPrefix().Length);

        /// <summary>
        /// Same precondition as GetMasterUdaColumnName, checked with IsEntriesUdaColumn.
        /// </summary>
        public static string GetEntriesUdaColumnName(this INrsInstance inst, string columnName) => columnName.Substring(inst.GetUdaEntriesPrefix().Length);

        /// <summary>
        /// Message.Info, Message.Warning, Message.Error
        /// </summary>
        public static void MessageWithContext(this INrsInstance inst, Globals.MessageType messageType, string message, params object[] par)
        {
            // A MessageType value other than these three matches no case and sends nothing.
            switch (messageType)
            {
                case Globals.MessageType.Info:
                    Noris.Srv.Message.InfoWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);
                    break;
                case Globals.MessageType.Warning:
                    Noris.Srv.Message.WarningWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);
                    break;
                case Globals.MessageType.Error:
                    Noris.Srv.Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);
                    break;
            }
        }

        public static void MessageInfoWithContext(this INrsInstance inst, string message, params object[] par) => Noris.Srv.Message.InfoWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);

        public static void MessageWarningWithContext(this INrsInstance inst, string message, params object[] par) => Noris.Srv.Message.WarningWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);

        public static void MessageErrorWithContext(this INrsInstance inst, string message, params object[] par) => Noris.Srv.Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, message, par);
    }
}
