// Stands in for the ERP application server: its extension methods for SQL literals, references and text conversion.
using System;
using System.Globalization;

namespace Noris.Srv
{
    public static partial class ValueExtensions
    {
        /// <summary>The value as an SQL literal (Format.ToSql).</summary>
        public static string ToSql(this object value) => Format.ToSql(value);

        /// <summary>The first value the statement returns (SqlSelect.GetInt32).</summary>
        public static int GetInt32(this string sql, int defaultValue = 0) => SqlSelect.GetInt32(sql, defaultValue);

        public static Datastore RetrieveDatastore(this string sql) => SqlSelect.RetrieveDatastore(sql);

        /// <summary>The text as a whole number; an empty or invalid text gives the default.</summary>
        public static int ConvertToInt(this string text, int defaultValue) => int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        /// <summary>The number as a literal of a data expression (row filter).</summary>
        public static string ToDataExpression(this int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>An attribute of the record of the class (SqlSelect.GetAttributeInt32).</summary>
        public static int GetAttributeInt32(this int classNumber, int recordNumber, string attribute) => SqlSelect.GetAttributeInt32(classNumber, recordNumber, attribute);

        public static string GetName(this int recordNumber) => SqlSelect.GetName(recordNumber);

        /// <summary>The time without its seconds.</summary>
        public static DateTime ToWholeMinutes(this DateTime time) => new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);

        /// <summary>The reference of the record (SqlSelect.GetReference).</summary>
        public static string GetReference(this int recordNumber) => SqlSelect.GetReference(recordNumber);

        /// <summary>A number written with a decimal comma or point; an invalid text throws FormatException.</summary>
        public static decimal ConvertToDecimal(this string text) => decimal.Parse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);

        /// <summary>A number written with a decimal comma or point; an empty or invalid text gives the default.</summary>
        public static decimal ConvertToDecimal(this string text, decimal defaultValue) =>
            decimal.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : defaultValue;

        /// <summary>A date written as d.M.yyyy (or in the invariant form); an invalid text throws FormatException.</summary>
        public static DateTime ConvertToDateTime(this string text) =>
            DateTime.TryParseExact(text.Trim(), new[] { "d.M.yyyy", "d.M.yyyy H:mm", "d.M.yyyy H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
    }
}
