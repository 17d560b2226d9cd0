using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        public static partial class DenyMenu
        {
            public static readonly string[] Import = { "IMPORT" };
            public static readonly string[] AddNewForm = { "ADDNEWFORM" };
            public static readonly string[] ClearFormItems = { "CLEARFORMITEMS" };
        }

        /// <summary>Production members the Torrador plug-ins (Noris.Cyvelin.Torrador) call.</summary>
        public static partial class Manufacturing
        {
            /// <summary>
            /// Makes count new serial numbers (typ "V") of the production order's product (source),
            /// each related to the order by relation 100131.
            /// </summary>
            public static void SerialNumbersGenerate(INrsInstance productOrder, object caller, int count)
            {
                int source = productOrder.Master.GetRelation(0, "source");
                for (int i = 0; i < count; i++)
                {
                    int serialNumber = GetSerialNumber("", source, "V", true, out bool _);
                    SqlSelect.AddDynamicRelation(productOrder.RecordNumber, serialNumber, 100131, RelationSide.Left);
                }
            }
        }

        /// <summary>The display text of a value of the valuated attribute of the class's folder.</summary>
        public static string GetValuaceAtributu(int classNumber, int folderNumber, string attribute, string value)
        {
            return EditStyles.GetValuatedAttributeDisplayValue(classNumber, folderNumber, attribute, value);
        }

        /// <summary>
        /// As GetSerialNumber in the folder, for an external batch text: a new number keeps the
        /// text as externi_sarze. The two numbers before continuationData are passed as 0 by every
        /// caller and change nothing.
        /// </summary>
        public static int GetSerialNumber(string reference, string externalReference, int zdroj, int folderNumber, string typ, bool create, out bool isNew, int reserved1, int reserved2, KeyValueList continuationData)
        {
            KeyValueList values = new KeyValueList(true);
            if (continuationData != null)
                foreach (var item in continuationData)
                    values.Set(item.Key, item.Value);
            if (!string.IsNullOrEmpty(externalReference))
                values.Set("externi_sarze", externalReference);
            return GetSerialNumber(reference, zdroj, folderNumber, typ, create, out isNew, values);
        }

        /// <summary>MessageWithContext for the record of whatever class it is.</summary>
        public static void MessageWithContext(MessageType messageType, int recordNumber, string message, params object[] args)
        {
            MessageWithContext(messageType, recordNumber, SqlSelect.GetClassNumber(recordNumber), message, args);
        }
    }
}
