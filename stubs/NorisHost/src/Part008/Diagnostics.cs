// Stands in for the ERP application server: its trace (Noris.Diagnostics.Trace), kept in memory.
using System;
using System.Collections.Generic;

namespace Noris.Diagnostics
{
    public static partial class Trace
    {
        /// <summary>The lines written, as "user: method texts…" and "ignored: message".</summary>
        public static List<string> Lines { get; } = new List<string>();

        public static void Debug(Type type, string method, string user, params string[] texts) => Lines.Add(user + ": " + type.Name + "." + method + " " + string.Join("; ", texts));

        public static void IgnoreError(Exception ex) => Lines.Add("ignored: " + ex.Message);
    }
}
