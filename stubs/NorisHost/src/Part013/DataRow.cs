// Stands in for the ERP application server: the data-row readers and writers that 013 calls.
namespace Noris.Srv
{
    public static partial class DataRowExtensions
    {
        public static string GetItemString(this System.Data.DataRow row, string columnName) => Datastore.GetItemString(row, columnName);

        public static void SetItem<T>(this System.Data.DataRow row, string columnName, T value) => Datastore.SetItem(row, columnName, value);
    }
}
