using System.Linq;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        /// <summary>Commands of a class window that SetWindowParams switches off (DisableMenuItems).</summary>
        public static partial class DenyMenu
        {
            public static readonly string[] NewAndDuplicate = { "NEW", "DUPLICATE" };
            public static readonly string[] Delete = { "DELETE" };
        }

        /// <summary>Switches off the commands in the window's menu.</summary>
        public static void DisableMenuItems(WindowParamsEventArgs e, string[] commands)
        {
            foreach (string command in commands)
            {
                MenuItem item = e.Menu.MenuBar[0].Find(command, MenuItem.ItemTypes.Command);
                if (item != null)
                    item.Enable = false;
            }
        }

        /// <summary>
        /// Shows a message with the context of the record of the class. Error and StopExecution end
        /// the function with an exception, as Message.Error does.
        /// </summary>
        public static void MessageWithContext(MessageType messageType, int recordNumber, int classNumber, string message, params object[] args)
        {
            int folderNumber = SqlSelect.GetFolderNumber(recordNumber);
            switch (messageType)
            {
                case MessageType.Info:
                    Noris.Srv.Message.InfoWithContext(classNumber, folderNumber, recordNumber, message, args);
                    break;
                case MessageType.Warning:
                    Noris.Srv.Message.WarningWithContext(classNumber, folderNumber, recordNumber, message, args);
                    break;
                default:
                    Noris.Srv.Message.ErrorWithContext(classNumber, folderNumber, recordNumber, message, args);
                    break;
            }
        }

        /// <summary>Shows an error message and carries on: the function is not ended.</summary>
        public static void ErrorMessageWithoutException(string message, params object[] args)
        {
            try
            {
                Noris.Srv.Message.Error(message, args);
            }
            catch (NrsException)
            {
            }
        }

        /// <summary>
        /// The record number the statement returns in its first column, when it returns exactly one
        /// row. No row ends the function with notFoundMessage, more rows with moreFoundMessage
        /// (its "@count" replaced by the number of rows).
        /// </summary>
        public static int GetSqlRecordOnlyOne(string sql, string notFoundMessage, string moreFoundMessage, params DbParameter[] parameters)
        {
            Datastore ds = SqlSelect.RetrieveDatastore(sql, parameters);
            if (ds.Rows.Count == 0)
                Noris.Srv.Message.Error(notFoundMessage);
            if (ds.Rows.Count > 1)
                Noris.Srv.Message.Error(moreFoundMessage.Replace("@count", ds.Rows.Count.ToString()));
            return Datastore.GetRelation(ds.Rows[0], ds.Columns[0].ColumnName);
        }
    }
}
