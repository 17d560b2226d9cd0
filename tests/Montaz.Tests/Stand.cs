/*
 * Loads the tested module's assembly into the host once and gives the tests helpers to reset the
 * host, seed records and read entries or one header cell back. Record parses semicolon-separated
 * name=value pairs and skips empty segments. Empty values are kept as empty strings. It saves to
 * folder 0 and then clears Database.Changes.
 */
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Montaz.Tests
{
    /// <summary>The host stand-in with 004 loaded; the data each test registers is its input.</summary>
    public static class Stand
    {
        static Stand()
        {
            Host.Load(typeof(Noris.Cyvelin.Montaz.DemontazCwl).Assembly);
        }

        public static void Reset() => Host.Reset();

        /// <summary>A stored record: header "name=value" pairs, entry rows with the columns given.</summary>
        public static void Record(int classNumber, int number, string master, string entryColumns = null, params object[][] entries)
        {
            Datastore m = new Datastore("master");
            m.InsertRow();
            foreach (string pair in master.Split(';').Where(p => p.Length > 0))
                m.SetItem(0, pair.Split('=')[0], pair.Split('=')[1]);
            Datastore e = entryColumns == null ? null : Datastore.CreateDatastore(entryColumns);
            // Entry rows need entryColumns, because with none given e is null.
            foreach (object[] row in entries) e.Rows.Add(row);
            Database.Save(classNumber, number, 0, m, e, false);
            Database.Changes.Clear();
        }

        public static Datastore Entries(int classNumber, int number) => Database.Load(classNumber, number).Entries;

        /// <summary>
        /// The cell is converted to a string, so the tests compare values such as organizace with
        /// "9". A column missing from the header throws.
        /// </summary>
        public static string Master(int classNumber, int number, string column) => Datastore.ConvertTo<string>(Database.Load(classNumber, number).Master.Rows[0][column], null);
    }
}
