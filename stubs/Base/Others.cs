// Stands in for the client framework library Base: shared helpers (conversions, font scaling, tracing).
using System;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Base
{
    public static class Others
    {
        private static string _FontName = string.Empty;
        private static float _FontScale = 100;
        private static bool _FontBold;

        public static bool TraceEnabled;

        /// <summary>Opens trace scopes (Base.Trace.TraceScope).</summary>
        public static class Trace
        {
            public static Base.Trace.TraceScope CreateScope(string name)
            {
                return new Base.Trace.TraceScope(name, null, null);
            }

            public static Base.Trace.TraceScope CreateScope(string name, object owner)
            {
                return new Base.Trace.TraceScope(name, owner, null);
            }

            public static Base.Trace.TraceScope CreateScope(string name, object owner, string info, params object[] args)
            {
                return new Base.Trace.TraceScope(name, owner, args.Length == 0 ? info : string.Format(info, args));
            }
        }

        public static int ConvertToInt(object value, int def)
        {
            if (value == null || value == DBNull.Value) return def;
            try { return Convert.ToInt32(value); }
            catch (FormatException) { return def; }
            catch (InvalidCastException) { return def; }
            catch (OverflowException) { return def; }
        }

        public static decimal ConvertToDecimal(object value)
        {
            return ConvertToDecimal(value, 0m);
        }

        /// <summary>Reads a number written with a comma or a dot; the default when it is no number.</summary>
        public static decimal ConvertToDecimal(object value, decimal def)
        {
            if (value == null || value == DBNull.Value || (value is INullable && ((INullable)value).IsNull)) return def;
            if (value is SqlDecimal) return ((SqlDecimal)value).Value;
            if (value is string)
            {
                decimal d;
                string s = ((string)value).Trim().Replace(',', '.');
                return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : def;
            }
            try { return Convert.ToDecimal(value); }
            catch (FormatException) { return def; }
            catch (InvalidCastException) { return def; }
            catch (OverflowException) { return def; }
        }

        /// <summary>Null for an empty or unreadable value.</summary>
        public static SqlDateTime ConvertToDateTime(object value)
        {
            if (value == null || value == DBNull.Value) return SqlDateTime.Null;
            if (value is DateTime) return (DateTime)value;
            DateTime dt;
            if (DateTime.TryParse(value.ToString(), out dt)) return dt;
            return SqlDateTime.Null;
        }

        public static bool KontrolaStrToInt(string value)
        {
            int i;
            return int.TryParse(value, out i);
        }

        public static bool KontrolaStrToDec(string value)
        {
            decimal d;
            return decimal.TryParse((value ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>True when both texts mean the same value of the given type.</summary>
        public static bool CompareValues(InputDataType type, string value1, string value2)
        {
            switch (type)
            {
                case InputDataType.DECIMAL:
                    return KontrolaStrToDec(value1) && KontrolaStrToDec(value2) && ConvertToDecimal(value1) == ConvertToDecimal(value2);
                case InputDataType.DATE:
                    return (ConvertToDateTime(value1) == ConvertToDateTime(value2)).IsTrue;
                default:
                    return string.Equals(value1 ?? "", value2 ?? "");
            }
        }

        /// <summary>Sets the font that ApplyFontScale gives: name (empty keeps the control's), size in percent, bold.</summary>
        public static void SetFontScale(string fontName, float scale, bool bold)
        {
            _FontName = fontName ?? string.Empty;
            _FontScale = scale > 0 ? scale : 100;
            _FontBold = bold;
        }

        public static Font ApplyFontScale(Font font)
        {
            return new Font(string.IsNullOrEmpty(_FontName) ? font.FontFamily.Name : _FontName,
                font.Size * _FontScale / 100f, _FontBold ? font.Style | FontStyle.Bold : font.Style);
        }

        /// <summary>Graphics to measure text with; it makes no window, as the control's own would before its form has one.</summary>
        public static Graphics CreateGraphicsFromForm(Control control)
        {
            return Graphics.FromImage(new Bitmap(1, 1));
        }

        public static bool CreateGraphicsFromForm(Control control, ref Graphics graphics)
        {
            graphics = CreateGraphicsFromForm(control);
            return graphics != null;
        }

        public static Bitmap ResizeBitmap(Image image, int width, int height)
        {
            Bitmap b = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (Graphics g = Graphics.FromImage(b))
                g.DrawImage(image, 0, 0, b.Width, b.Height);
            return b;
        }

        /// <summary>Writes a shortcut file in the device's form: length#"target" arguments.</summary>
        public static void CreateLink(string target, string linkPath, string arguments)
        {
            string s = "\"" + target + "\"" + (string.IsNullOrEmpty(arguments) ? "" : " " + arguments);
            File.WriteAllText(linkPath, s.Length + "#" + s);
        }
    }

    /// <summary>Screen scaling of pixel sizes written for a 96 dpi handheld.</summary>
    public static class Mobile
    {
        public static int Scale(int pixels)
        {
            return pixels;
        }
    }
}
