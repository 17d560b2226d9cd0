/*
 * Tests the server jobs and instance classes of the Srv assembly through the host: XML
 * insert/update and delete messages, the SQL-expression class that builds queries from a stored
 * expression, and the copy rule of the working-day deviation class. Parallel runs are turned off
 * for the whole assembly because the tests share the host's static state. The constructor loads
 * the assembly, resets the host and registers class 22233 as a subject table with its uda
 * extension and class 100 as a nonsubject table. The expected SQL text depends on that
 * registration.
 */
using System;
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using NorisHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Srv.Tests
{
    public class JobTests
    {
        public JobTests()
        {
            Host.Load(typeof(SqlVyrazInst).Assembly);
            Host.Reset();
            Registration.ReadLines(new[] { "table 22233 lcs.sql_vyraz - subject lcs.uda_sql_vyraz", "table 100 lcs.pracdny - nonsubject" });
        }

        /// <summary>
        /// Builds an input table and names it; the job looks its inputs up by that table name, such
        /// as params, serialNumbers or delete.
        /// </summary>
        private static Datastore Store(string name, string columns, params object[][] rows)
        {
            Datastore ds = Datastore.CreateDatastore(columns);
            ds.TableName = name;
            foreach (object[] row in rows) ds.Rows.Add(row);
            return ds;
        }

        [Fact]
        public void InsertUpdateSavesTheRecordAndACopyPerFurtherSerialNumber()
        {
            // The request is XML-escaped inside a string element; ?serial_number? is filled in
            // from each serialNumbers row, so the two rows A1 and A2 give two saved records.
            string request = "<string>&lt;INSERTUPDATE&gt;&lt;RECORD CLASSID=\"22233\"&gt;&lt;ATTRIBUTE name=\"vyrobni_cislo\"&gt;?serial_number?&lt;/ATTRIBUTE&gt;&lt;/RECORD&gt;&lt;/INSERTUPDATE&gt;</string>";
            NrsCowley cowley = Host.Call("XmlMessageCwl", "insert_update", userData: new[]
            {
                Store("params", "message,string,trida,int", new object[] { request, 22233 }),
                Store("serialNumbers", "serial_number,string", new object[] { "A1" }, new object[] { "A2" })
            });

            // The result set is of class 22233 and holds the records in the order of their serial
            // numbers.
            Assert.Equal(22233, cowley.ResultSetClass);
            Assert.Equal(new[] { "A1", "A2" }, cowley.ResultSet.Select(r => SqlSelect.GetAttributeString(22233, r, "vyrobni_cislo")));
        }

        [Fact]
        public void InsertUpdateEndsWithTheServersErrorText()
        {
            // Subject 99 was never stored, so the update fails, and the job ends with the server's
            // error text.
            string request = "<string>&lt;INSERTUPDATE&gt;&lt;RECORD CLASSID=\"22233\" SUBJECTID=\"99\"/&gt;&lt;/INSERTUPDATE&gt;</string>";
            Assert.Throws<NrsException>(() => Host.Call("XmlMessageCwl", "insert_update", userData: new[] { Store("params", "message,string", new object[] { request }) }));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: Record 99 of class 22233 does not exist."));
        }

        [Fact]
        public void DeleteRemovesTheRecordsAndReportsThoseStillInTheDatabase()
        {
            Database.Store(22233, 7, 0, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "R7" } });
            Database.Store(22233, 8, 0, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "R8" } });
            // After the delete, only record 8 is still found by this existence query, so the job
            // reports 8 as not deleted while 7 is gone.
            Database.AddRows("SELECT cislo_subjektu FROM lcs.sql_vyraz WHERE cislo_subjektu = 8", "cislo_subjektu,int", new object[] { 8 });

            Host.Call("XmlMessageCwl", "delete", userData: new[] { Store("delete", "trida,int,zaznam,int", new object[] { 22233, 7 }, new object[] { 22233, 8 }) });

            Assert.Null(Database.Load(22233, 7));
            // The warning names the record by its reference R8, not by its number, and it is the
            // only message.
            Assert.Equal(new[] { "Warning: Doklad R8 se nepodařilo smazat" }, Host.Messages);
        }

        [Fact]
        public void SqlVyrazFromRelation23661GetsAStartingExpression()
        {
            INrsInstance source = NrsInstance.GetInstance(100);
            source.Master.SetItem(0, "parametr_nazev", "P1");
            source.Master.SetItem(0, "zdroj_nazev", "Z1");
            NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(SqlVyrazInst.CisloTridy);

            // Creating the record through relation 23661 from a class-100 source fills in class
            // 1521, a reference and name taken from the source's parameter and source names, the
            // Number type and a default expression.
            inst.RelationNew(23661, source);

            Assert.Equal(new object[] { 1521, "P1", "Z1", "Number", "abs(lcs.terminal_data.Stred - lcs.terminal_data.Hodnota) * A / B" },
                new[] { "trida", "reference_subjektu", "nazev_subjektu", "datatype", "vyraz" }.Select(c => inst.Master.Rows[0][c]));
        }

        [Fact]
        public void SqlVyrazSelectForSubjectUsesTheStoredExpressionOverTheClassTables()
        {
            Database.Store(SqlVyrazInst.CisloTridy, 3, 0, new System.Collections.Generic.Dictionary<string, object> { { "trida", 22233 }, { "vyraz", "lcs.sql_vyraz.x" } });

            // The expression stored in record 3 becomes the expr column; the class's subject table
            // is joined with both of its tables and filtered to subject 5.
            Assert.Equal("SELECT TOP 1 lcs.sql_vyraz.x AS 'expr' FROM lcs.subjekty JOIN lcs.sql_vyraz ON lcs.sql_vyraz.cislo_subjektu = lcs.subjekty.cislo_subjektu"
                + " LEFT OUTER JOIN lcs.uda_sql_vyraz ON lcs.uda_sql_vyraz.cislo_subjektu = lcs.subjekty.cislo_subjektu WHERE lcs.subjekty.cislo_subjektu=5",
                SqlVyrazInst.GetSelectForSubject(3, 5));
        }

        [Fact]
        public void SqlVyrazBoolForSubjectKeepsAnOrOfTheExpressionWithinTheSubject()
        {
            Database.Store(SqlVyrazInst.CisloTridy, 4, 0, new System.Collections.Generic.Dictionary<string, object> { { "trida", 100 }, { "vyraz", "lcs.pracdny.a = 1 OR lcs.pracdny.b = 2" } });

            // For a nonsubject class the filter uses cislo_nonsubjektu, and the expression is
            // wrapped in parentheses so that its OR stays inside the condition on record 5.
            Assert.Equal("SELECT count(*) FROM lcs.pracdny WHERE lcs.pracdny.cislo_nonsubjektu=5 AND (lcs.pracdny.a = 1 OR lcs.pracdny.b = 2)",
                SqlVyrazInst.GetBoolForSubject(4, 5));
        }

        [Fact]
        public void OdchylkyPracDniCopyMovesTheDateOneDayOn()
        {
            Database.Store(OdchylkyPracDniInst.CisloTridy, 4, 0, new System.Collections.Generic.Dictionary<string, object> { { "datum", new DateTime(2024, 2, 28) } });
            INrsInstance copy = NrsInstance.GetInstance(OdchylkyPracDniInst.CisloTridy);

            // Duplicate copies record 4 into the new instance, and the date moves one day on when
            // Update saves the copy.
            copy.Duplicate(4);
            copy.Update();

            Assert.Equal(new DateTime(2024, 2, 29), SqlSelect.GetAttribute<DateTime>(OdchylkyPracDniInst.CisloTridy, copy.RecordNumber, "datum"));
        }
    }
}
