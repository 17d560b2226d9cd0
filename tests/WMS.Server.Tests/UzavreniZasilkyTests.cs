/*
 * Checks that closing a shipment still reaches the carrier when the label printer cannot be used.
 * The constructor starts an HTTP carrier service on a free loopback port and points the carrier
 * address setting at it. It also registers an account, carrier and service that match the stored
 * login. The test then closes one shipment and checks the carrier's packages, the shipment state,
 * the returned result set and the host messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Balikobot;
using NorisHost;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's closing of a shipment whose label the server cannot print, against the carrier stand-in.</summary>
    public class UzavreniZasilkyTests : IDisposable
    {
        private readonly CarrierService _Carrier = new CarrierService();
        private readonly CarrierServer _Server;

        public UzavreniZasilkyTests()
        {
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.Reset();
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // carrier server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = new CarrierServer("http://127.0.0.1:" + port + "/", _Carrier);
            _Server.Start();
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, _Carrier.BaseUrl);
            _Carrier.AddAccount("wms", "heslo", false, "Sklad Praha");
            _Carrier.AddCarrier("cp", "Česká pošta");
            _Carrier.AddService("cp", "NP", "Balík Na poštu");
            Database.Store(22531, 1, 22525, new Dictionary<string, object> { ["login"] = "wms", ["heslo"] = "heslo" });
        }

        public void Dispose()
        {
            _Server.Dispose();
            // Clearing the address keeps later tests from reaching a server that is already gone.
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, null);
        }

        [Fact]
        public void UzavreniZasilky_ALabelPrinterNotSetUpOnlyWarnsAndKeepsTheClosingOfTheParcelAtTheCarrier()
        {
            Database.Store(22351, 100, 22300, new Dictionary<string, object> { ["reference_subjektu"] = "Z100", ["stav_zasilky"] = 10, ["sklad"] = 40, ["wms_balikobot"] = 1,
                ["bb_dopravce"] = "cp", ["bb_service_type"] = "NP", ["bb_rec_name"] = "Jana Malá", ["bb_rec_street"] = "Dlouhá 5", ["bb_rec_city"] = "Brno",
                ["bb_rec_zip"] = "60200", ["bb_rec_country"] = "CZ", ["bb_weight"] = 2.5m });

            NrsCowley cowley = Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 }, new Dictionary<string, object> { ["tiskarna_stitku"] = "WMS:Nikde" });

            Assert.Single(_Carrier.Packages);
            // Closing moves the shipment from state 10 to 20 even though the printer cannot be
            // used.
            Assert.Equal(20, Database.Load(22351, 100).Master.Rows[0]["stav_zasilky"]);
            Assert.Equal(new[] { 100 }, cowley.ResultSet);
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning: GatWMS023282"));
        }
    }
}
