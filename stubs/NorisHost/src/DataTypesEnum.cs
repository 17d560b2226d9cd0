// Stands in for the ERP application server: its attribute data types (Noris.Srv.DataTypesEnum).
namespace Noris.Srv
{
    public enum DataTypesEnum
    {
        AnyType, Number, Money, String, DateTime, Date, Time, Folder, Boolean, Text, Pointer, Int32, dtInt32 = Int32
    }
}
