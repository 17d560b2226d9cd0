/*
 * Tests Globals helpers against a Host reset by the constructor. The helpers covered are the
 * licence check run from a function's Init, deadlock detection through inner exceptions, the FROM
 * clause of a non-subject class, and putting datastore values into SQL. xUnit builds a new
 * instance for every test, so each test starts with class 100 registered as the non-subject table
 * lcs.pracdny.
 */
using System;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using NorisHost;
using Xunit;

namespace Srv.Tests
{
    public class GlobalsTests
    {
        private class LicensedCwl : NrsCowley
        {
            /// <summary>
            /// Init runs the licence check, and no licence is registered here, so Run1 must never
            /// be reached.
            /// </summary>
            protected override void Init(InitEventArgs e) => Globals.CheckRunable(this, false);

            public void Run1() => Noris.Message.Info("ran");
        }

        public GlobalsTests()
        {
            Host.Reset();
            Registration.ReadLines(new[] { "table 100 lcs.pracdny - nonsubject" });
        }

        [Fact]
        public void CheckRunableRefusesWithoutLicence()
        {
            Host.Load(typeof(GlobalsTests).Assembly);

            Assert.Throws<NrsException>(() => Host.Call(nameof(LicensedCwl), "Run1"));
            Assert.DoesNotContain("Info: ran", Host.Messages);
            Assert.NotEmpty(Host.LicenceQuestions);
        }

        [Fact]
        public void IsDeadlockLooksIntoWrappedErrors()
        {
            Assert.True(Globals.IsDeadlock(new NrsException("save failed", new Exception("Transaction was deadlocked on lock resources"))));
            Assert.False(Globals.IsDeadlock(new NrsException("save failed", new Exception("timeout"))));
        }

        [Fact]
        public void ClassFromClauseOfANonSubjectClassUsesItsMasterTable()
        {
            // Class 100 is non-subject, so its key column is cislo_nonsubjektu and the FROM clause
            // is the master table alone.
            string from = Globals.GetClassFromClause(100, out string table, out string key);

            Assert.Equal(new[] { "lcs.pracdny", "lcs.pracdny", "cislo_nonsubjektu" }, new[] { from, table, key });
        }

        [Fact]
        public void ReplaceTableNamePutsTheDataStoreValuesIntoTheSql()
        {
            Datastore ds = Datastore.CreateDatastore("mnozstvi,decimal,nazev,string");
            ds.Rows.Add(2.5m, "O'Neil");
            string sql = "SELECT LCS.Zbozi.mnozstvi * 2, lcs.zbozi.nazev, lcs.zbozi.chybi FROM lcs.system_config";

            // The prefix matches regardless of case, so LCS.Zbozi.mnozstvi becomes 2.5. Strings
            // are quoted with the apostrophe doubled. chybi is not a datastore column and becomes
            // NULL.
            Globals.ReplaceTableName(ref sql, "lcs.zbozi.", ds);

            Assert.Equal("SELECT 2.5 * 2, 'O''Neil', NULL FROM lcs.system_config", sql);
        }
    }
}
