/*
 * Helpers the tests use to reset the host, seed records and query answers, and then read back what
 * the tested code saved, printed as messages or sent as statements. The static constructor loads
 * the tested module's assembly once, before any helper runs. Reset then clears host state, the
 * mail outbox and the queued modal answers, and sets the legislation. Record clears
 * Database.Changes after saving, so later assertions see only changes made by the tested code.
 * Parallel test runs are turned off for the assembly because every test shares this static host
 * state.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Honeywell.Tests
{
    /// <summary>The host stand-in with 005 loaded (and 012 beside it); the data each test registers is its input.</summary>
    public static class Stand
    {
        static Stand()
        {
            Host.Load(typeof(Noris.Cyvelin.Honeywell.Globals).Assembly);
        }

        public static void Reset()
        {
            Host.Reset();
            MailingSupport.Outbox.Clear();
            ModalWindows.Answers.Clear();
            // Legislation is set explicitly, so every test starts with CZ whatever an earlier test
            // set.
            SystemConfig.CurrentInfo.Legislation = "CZ";
        }

        /// <summary>A stored record: header "name=value" pairs, entry rows with the columns given.</summary>
        public static void Record(int classNumber, int number, string master, string entryColumns = null, params object[][] entries) =>
            Record(classNumber, number, 0, master, entryColumns, entries);

        /// <summary>
        /// The master is read as semicolon-separated name=value pairs, and empty segments are
        /// skipped. An empty value is stored as null: "a=1;b=" sets a to "1" and b to null. Entry
        /// rows need entryColumns, because with no columns e stays null and no entries can be
        /// added.
        /// </summary>
        public static void Record(int classNumber, int number, int folder, string master, string entryColumns = null, params object[][] entries)
        {
            Datastore m = new Datastore("master");
            m.InsertRow();
            foreach (string pair in master.Split(';').Where(p => p.Length > 0))
                m.SetItem(0, pair.Split('=')[0], pair.Split('=')[1].Length == 0 ? null : pair.Split('=')[1]);
            Datastore e = entryColumns == null ? null : Datastore.CreateDatastore(entryColumns);
            foreach (object[] row in entries) e.Rows.Add(row);
            Database.Save(classNumber, number, folder, m, e, false);
            // Clearing here keeps the seeding's own saves out of any assertion on
            // Database.Changes.
            Database.Changes.Clear();
        }

        /// <summary>Rows answering the statement that contains the text.</summary>
        public static void Rows(string sql, string columns, params object[][] rows) => Database.AddRows(sql, columns, rows);

        /// <summary>
        /// Each pair is split at its first '=', so "a=b=c" gives key a and value "b=c". Every value
        /// stays a string, and a duplicate key makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, object> Params(params string[] pairs) =>
            pairs.ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => (object)p.Substring(p.IndexOf('=') + 1));

        public static Datastore Entries(int classNumber, int number) => Database.Load(classNumber, number).Entries;

        public static object Master(int classNumber, int number, string column)
        {
            Datastore master = Database.Load(classNumber, number).Master;
            // A column the master lacks yields null instead of an exception.
            return master.Columns.Contains(column) ? master.Rows[0][column] : null;
        }

        /// <summary>Whether a message starts with the text.</summary>
        public static bool Said(string text) => Host.Messages.Any(m => m.StartsWith(text, System.StringComparison.Ordinal));

        /// <summary>The statement sent that contains the text.</summary>
        public static string Sent(string text) => Database.Statements.Single(s => s.Contains(text));

        public static NrsInstance Instance(int classNumber, int record = 0)
        {
            NrsInstance inst = NrsInstance.GetInstance(classNumber);
            // With record 0 or below, the instance comes back without anything retrieved.
            if (record > 0) inst.Retrieve(record);
            return inst;
        }
    }
}
