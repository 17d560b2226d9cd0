/*
 * Loads two assemblies into the host and registers the WMS document and item instance types and
 * four functions under the numbers the tests call. Reset only resets the host. Record parses
 * semicolon-separated name=value pairs, skips empty segments and saves to folder 0. It then clears
 * Database.Changes, so assertions see only what the tested code changed.
 */
using System.Linq;
using NorisHost;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVARIA.Tests
{
    /// <summary>The host stand-in with 007 loaded and the 012 classes and functions it extends registered; the data each test registers is its input.</summary>
    public static class Stand
    {
        static Stand()
        {
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.Load(typeof(Noris.Cyvelin.IXVARIA.GetDataFuncExt).Assembly);
            Host.RegisterInstance(WmsDokladInst.CisloTridy, typeof(WmsDokladInst));
            Host.RegisterInstance(WmsPolozkaInst.CisloTridy, typeof(WmsPolozkaInst));
            Host.RegisterFunction(0, WmsDokladInst.CisloTridy, typeof(RealizaceDokladuCwl), "RealizaceDokladu");
            Host.RegisterFunction(22684, 0, typeof(GetDataCwl), "GetData");
            Host.RegisterFunction(0, WmsDokladInst.CisloTridy, typeof(GetZboziInfoCwl), "GetZboziInfo");
            Host.RegisterFunction(0, 0, typeof(ZmenaAtributuCwl), "ZmenaAtributu");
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
            // Entry rows need entryColumns, because otherwise e is null.
            foreach (object[] row in entries) e.Rows.Add(row);
            Database.Save(classNumber, number, 0, m, e, false);
            Database.Changes.Clear();
        }

        public static Datastore Entries(int classNumber, int number) => Database.Load(classNumber, number).Entries;
    }
}
