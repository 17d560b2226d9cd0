/*
 * Runs the client connector over real HTTP against a ServiceGateServer on a loopback port. Each
 * test gets its own server and connection, and Dispose closes them in reverse order. The
 * constructor loads the assembly holding SqlVyrazInst, resets Host and registers class 22233 with
 * its subject table. It then checks that the server offers exactly the profile WMS before
 * connecting as that profile.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using NorisHost;
using XmlCommunicator;
using Xunit;

namespace Srv.Tests
{
    /// <summary>The client library 002 against the host stand-in's ServiceGate on a free loopback port.</summary>
    public class ServiceGateServerTests : IDisposable
    {
        private readonly ServiceGateServer _Server;
        private readonly XmlConnector _Connector;

        public ServiceGateServerTests()
        {
            Host.Load(typeof(SqlVyrazInst).Assembly);
            Host.Reset();
            Registration.ReadLines(new[] { "table 22233 lcs.sql_vyraz - subject lcs.uda_sql_vyraz" });
            // Port 0 makes the OS choose a free port. The listener is stopped right after its port
            // is read, so the server can bind that number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _Server = new ServiceGateServer(url);
            _Server.Start();
            Assert.Equal(new[] { "WMS" }, XmlConnector.GetProfiles(XmlConnector.GetActiveServer(url)));
            _Connector = new XmlConnector(url, "WMS", "user", "password");
            _Connector.Connect();
        }

        public void Dispose()
        {
            _Connector.Disconnect();
            _Server.Dispose();
        }

        [Fact]
        public void RunOfTheClientsInsertUpdateSavesTheRecord()
        {
            XmlInsertUpdate insert = new XmlInsertUpdate();
            insert.Records.Add(new XmlCommunicator.Record(22233, 0) { Attributes = { new XmlCommunicator.Attribute("vyrobni_cislo", "A1", false) } });
            DataTable parameters = new DataTable("params");
            parameters.Columns.Add("trida", typeof(int));
            parameters.Columns.Add("message", typeof(string));
            // The insert request travels XML-escaped inside a <string> element in the message
            // column, with the target class 22233 in trida.
            parameters.Rows.Add(22233, "<string>" + System.Security.SecurityElement.Escape(insert.GetXML()) + "</string>");

            XmlResult result = new XmlRun(new XMLRunArgs(22809, 13) { UserData = { parameters } }).Process(_Connector);

            Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
            // The single resulting record number is read back through SqlSelect to show that
            // vyrobni_cislo A1 was really saved.
            Assert.Equal("A1", SqlSelect.GetAttributeString(22233, Convert.ToInt32(Assert.Single(result.ResultedRecords)), "vyrobni_cislo"));
        }

        [Fact]
        public void RunOfAnUnregisteredFunctionAnswersTheError()
        {
            XmlResult result = new XmlRun(new XMLRunArgs(22684, 22264) { Parametry = { { "code", "wms_config" } } }).Process(_Connector);

            // Function 22684 has no registration, so the server answers FAIL, and the message text
            // includes its trailing line break.
            Assert.Equal(XmlResult.ResultState.FAIL, result.STATE);
            Assert.Equal("No function number 22684 is registered.\r\n", result.Messages.message);
        }
    }
}
