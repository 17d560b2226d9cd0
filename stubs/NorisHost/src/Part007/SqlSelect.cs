// Stands in for the ERP application server: the attribute readers and writers, data row readers and retrieval that 007 calls.
using System.Data;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    public static partial class SqlSelect
    {
        public static int GetAttributeInt32(RecordId record, string attribute, Noris.Repo.Classes.AttributeTypes type, int defaultValue) => GetAttribute(record.ClassNumber, record.RecordNumber, attribute, type, defaultValue);

        /// <summary>Writes an attribute of the entry (its object number) of a stored record.</summary>
        public static void SetAttribute(int classNumber, int recordNumber, int entryNumber, string attribute, object value)
        {
            Datastore entries = Database.Load(classNumber, recordNumber)?.Entries;
            int row = entries == null ? -1 : entries.Rows.Cast<DataRow>().ToList().FindIndex(r => Datastore.ConvertTo(r["cislo_objektu"], 0) == entryNumber);
            if (row < 0)
                throw new NrsException("Entry " + entryNumber + " of record " + recordNumber + " of class " + classNumber + " does not exist.");
            entries.SetItem(row, attribute, value);
            Database.Changes.Add("update " + classNumber + ":" + recordNumber + "/" + entryNumber + " " + attribute);
        }
    }

    public static partial class DataRowExtensions
    {
        public static decimal GetItemDecimal(this DataRow row, string columnName) => Datastore.GetItemDecimal(row, columnName);
    }
}
