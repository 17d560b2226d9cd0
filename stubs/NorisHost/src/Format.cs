// Stands in for the ERP application server: its SQL literal formatting (Noris.Srv.Format).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Noris.Srv
{
    /// <summary>Writes values as SQL Server literals.</summary>
    public static partial class Format
    {
        public static string ToSql(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case DBNull _: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "1" : "0";
                case DateTime d: return "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case Enum e: return Convert.ToInt32(e).ToString(CultureInfo.InvariantCulture);
                case IEnumerable<int> list: return string.Join(",", list.Select(i => i.ToString(CultureInfo.InvariantCulture)));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return ToSql(value.ToString());
            }
        }

        public static string ToSql(int value) => value.ToString(CultureInfo.InvariantCulture);
        public static string ToSql(long value) => value.ToString(CultureInfo.InvariantCulture);
        public static string ToSql(decimal value) => value.ToString(CultureInfo.InvariantCulture);
        public static string ToSql(string value) => ToSql((object)value);
        public static string ToSql(DateTime value) => ToSql((object)value);
    }
}
