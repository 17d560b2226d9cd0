// Stands in for the ERP application server: the current session and user (Noris.Current).
using System.Globalization;

namespace Noris
{
    /// <summary>The session the function runs in; the stand-in has one session per process.</summary>
    public static partial class Current
    {
        public static CurrentSession Session { get; } = new CurrentSession();

        public static CultureInfo UserCulture { get; set; } = CultureInfo.InvariantCulture;
    }

    public partial class CurrentSession
    {
        public Noris.Srv.KeyValueList UserData { get; } = new Noris.Srv.KeyValueList(true);
    }
}
