// Stands in for the ERP application server: the SQL parameter helper for dates that 009 calls.
namespace Noris.Srv
{
    public static partial class DbParameterExtensions
    {
        public static DbParameter ToDbParameter(this System.DateTime value, string name) => new DbParameter(name, value);
    }
}
