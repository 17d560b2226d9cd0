// Stands in for the ERP application server: the current session and user (Noris.Current).
using System.Globalization;

namespace Noris
{
    /// <summary>The session the function runs in; the stand-in has one session per process.</summary>
    public static partial class Current
    {
        public static CurrentSession Session { get; } = new CurrentSession();

        /// <summary>The culture of the user the function runs for (the stand-in's user has the invariant culture).</summary>
        public static CultureInfo UserCulture() => CultureInfo.InvariantCulture;
    }

    public partial class CurrentSession
    {
        public Noris.Srv.KeyValueList UserData { get; } = new Noris.Srv.KeyValueList(true);
    }
}
