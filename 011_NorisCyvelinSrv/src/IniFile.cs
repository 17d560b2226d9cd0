using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Noris.Cyvelin.Srv
{
    public class IniFile
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);

        #region Writes
        /// <summary>
        /// Zapíše hodnotu do Int ini
        /// </summary>
        public static void Write(string sekce, string klic, int hodnota, string cesta)
        {
            try
            {
                // The value is stored as text in the current culture's number format.
                WritePrivateProfileString(sekce, klic, hodnota.ToString(), cesta);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Zapíše hodnotu do String ini
        /// </summary>
        public static void Write(string sekce, string klic, string hodnota, string cesta)
        {
            try
            {
                WritePrivateProfileString(sekce, klic, hodnota, cesta);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Zapíše hodnotu do Bool ini
        /// </summary>
        public static void Write(string sekce, string klic, bool hodnota, string cesta)
        {
            try
            {
                // Stores "True" or "False", which the bool Read parses back.
                WritePrivateProfileString(sekce, klic, hodnota.ToString(), cesta);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Zapíše hodnotu do Object ini
        /// </summary>
        public static void Write(string sekce, string klic, object hodnota, string cesta)
        {
            try
            {
                // Throws NullReferenceException when hodnota is null; the string overload accepts
                // null instead.
                WritePrivateProfileString(sekce, klic, hodnota.ToString(), cesta);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion // Writes

        #region Reads
        /// <summary>
        /// Čtě hodnotu string z ini a pokud neexistuje tahle hodnota tak vrátí defaultní hodnotu
        /// </summary>
        public static string Read(string sekce, string klic, string defaultniHodnota, string cesta)
        {
            // The buffer holds 255 characters; with size 255 the API truncates longer values and
            // returns at most 254 characters plus the terminator.
            StringBuilder builder = new StringBuilder(255);
            GetPrivateProfileString(sekce, klic, defaultniHodnota, builder, 255, cesta);
            return builder.ToString();
        }
        /// <summary>
        /// Čtě hodnotu int z ini a pokud neexistuje tahle hodnota tak vrátí defaultní hodnotu
        /// </summary>
        public static int Read(string sekce, string klic, int defaultniHodnota, string cesta)
        {
            // The default is returned when the key is absent; a value that does not start with
            // digits yields 0, not the default.
            return GetPrivateProfileInt(sekce, klic, defaultniHodnota, cesta);
        }
        /// <summary>
        /// Čtě hodnotu bool z ini a pokud neexistuje tahle hodnota tak vrátí defaultní hodnotu
        /// </summary>
        public static bool Read(string sekce, string klic, bool defaultniHodnota, string cesta)
        {
            StringBuilder builder = new StringBuilder(255);
            // The default is written as "True" or "False", so an absent key still parses; a stored
            // value other than those makes Convert.ToBoolean throw FormatException.
            GetPrivateProfileString(sekce, klic, defaultniHodnota.ToString(), builder, 255, cesta);
            return Convert.ToBoolean(builder.ToString());
        }
        #endregion // Reads
    }
}
