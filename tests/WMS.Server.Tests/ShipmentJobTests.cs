using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Balikobot;
using Newtonsoft.Json.Linq;
using NorisHost;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's shipment, carrier, message and print jobs through the host stand-in and the carrier stand-in.</summary>
    public class ShipmentJobTests : IDisposable
    {
        private const string Columns = "reference_subjektu,string,nazev_subjektu,string,stav_zasilky,int,sklad,int,druh_prepravy,int,wms_balikobot,int,"
            + "bb_dopravce,string,bb_service_type,string,bb_rec_name,string,bb_rec_firm,string,bb_rec_phone,string,bb_rec_email,string,bb_rec_street,string,"
            + "bb_rec_city,string,bb_rec_zip,string,bb_rec_country,string,bb_price,decimal,bb_cod_price,decimal,bb_cod_currency,string,bb_ins_currency,string,"
            + "bb_weight,decimal,bb_vs,string,bb_pickup_date,datetime,bb_delivery_date,datetime,bb_delivery_time_from,datetime,bb_delivery_time_to,datetime,"
            + "bb_length,decimal,bb_height,decimal,bb_width,decimal,bb_services,string,bb_content,string,bb_generate_invoice,int,bb_reference,string,"
            + "bb_branch_id,string,bb_volume,decimal,bb_mu_type,string,bb_vicekus_zasilka,int,bb_order_number,int,bb_eid,string,bb_carrier_id,string,"
            + "bb_package_id,string,bb_label_url,string,bb_track_url,string,bb_customs_url,string,bb_trackstatus,string,bb_pod_url,string,bb_order_id,string,"
            + "datum_uzavreni,datetime,datum_predani,datetime,datum_stornovani,datetime,pocet_tisku,int,nadrizena_zasilka,int,hmotnost,decimal";

        private readonly CarrierService _Carrier = new CarrierService();
        private readonly CarrierServer _Server;

        public ShipmentJobTests()
        {
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.Reset();
            MailingSupport.Outbox.Clear();
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = new CarrierServer("http://127.0.0.1:" + port + "/", _Carrier);
            _Server.Start();
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, _Carrier.BaseUrl);
            _Carrier.AddAccount("wms", "heslo", false, "Sklad Praha");
            _Carrier.AddCarrier("cp", "Česká pošta");
            _Carrier.AddCarrier("ppl", "PPL");
            _Carrier.AddService("cp", "NP", "Balík Na poštu");
            // The account record (class 22531) and the carrier folder's configuration naming it.
            Database.Store(22531, 1, 22525, new Dictionary<string, object> { ["login"] = "wms", ["heslo"] = "heslo" });
            Database.GetConfiguration(22538, 22533).Set("wms_balikobot_ucet", 1);
            Database.Store(22538, 10, 22533, new Dictionary<string, object> { ["reference_subjektu"] = "cp", ["nazev_subjektu"] = "", ["zruseno"] = "A" });
        }

        public void Dispose()
        {
            _Server.Dispose();
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, null);
        }

        /// <summary>Stores a shipment (class 22351) sent through account 1 with carrier cp, service NP, to a complete address.</summary>
        private static void StoreShipment(int record, int state, params (string Column, object Value)[] values)
        {
            Datastore master = Datastore.CreateDatastore(Columns);
            master.TableName = "master";
            master.InsertRow();
            foreach ((string column, object value) in new (string, object)[] { ("reference_subjektu", "Z" + record), ("stav_zasilky", state), ("sklad", 40), ("wms_balikobot", 1),
                ("bb_dopravce", "cp"), ("bb_service_type", "NP"), ("bb_rec_name", "Jana Malá"), ("bb_rec_street", "Dlouhá 5"), ("bb_rec_city", "Brno"),
                ("bb_rec_zip", "60200"), ("bb_rec_country", "CZ"), ("bb_weight", 2.5m) }.Concat(values))
                master.SetItem(0, column, value);
            Database.Save(22351, record, 22300, master, null, false);
        }

        /// <summary>Adds a package for the eid at the carrier as the shipment closing does; returns its package id.</summary>
        private string AddPackage(string eid)
        {
            JObject request = new JObject { ["packages"] = new JArray(new JObject { ["eid"] = eid, ["service_type"] = "NP", ["rec_name"] = "Jana Malá",
                ["rec_street"] = "Dlouhá 5", ["rec_city"] = "Brno", ["rec_zip"] = "60200", ["weight"] = 2.5 }) };
            return (string)JObject.Parse(_Carrier.Call("wms", "heslo", "cp/add", request.ToString(), out _))["packages"][0]["package_id"];
        }

        /// <summary>Whether the statement was sent (spaces not counted).</summary>
        private static bool Sent(string sql) => Database.Statements.Any(s => System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim() == sql);

        private static object Stored(int classNumber, int record, string column) => Database.Load(classNumber, record).Master.Rows[0][column];

        [Fact]
        public void AktualizaceDopravcu_TakesTheCarriersTheServiceLists()
        {
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_dopravce_22 where reference_subjektu = 'cp'", "cislo_subjektu,int", new object[] { 10 });

            Host.Call("AktualizaceDopravcuCwl", "AktualizaceDopravcu", folderNumber: 22533);

            Assert.Contains("update lcs.wms_bb_dopravce_22 set zruseno = 'A'", Database.Statements);
            Assert.Equal(new object[] { "Česká pošta", "N" }, new[] { Stored(22538, 10, "nazev_subjektu"), Stored(22538, 10, "zruseno") });
            Database.StoredRecord ppl = Assert.Single(Database.Records, r => r.ClassNumber == 22538 && r.RecordNumber != 10);
            Assert.Equal(new object[] { "ppl", "PPL", "N", "A" }, new[] { "reference_subjektu", "nazev_subjektu", "zruseno", "aktualizovat_vydejni_mista" }.Select(c => ppl.Master.Rows[0][c]));
        }

        [Fact]
        public void AktualizaceDopravcu_ShowsTheServicesRefusalOfTheCredentials()
        {
            Database.Store(22531, 1, 22525, new Dictionary<string, object> { ["login"] = "wms", ["heslo"] = "spatne" });

            Assert.Throws<NrsException>(() => Host.Call("AktualizaceDopravcuCwl", "AktualizaceDopravcu", folderNumber: 22533));

            Assert.Contains("Error: GatWMS022903 (401, Unauthorized)", Host.Messages);
            Assert.Equal("A", Stored(22538, 10, "zruseno"));
        }

        [Fact]
        public void AktualizaceDoplnkovychSluzeb_RefreshesTheOptionsOfTheCarriersServiceTypes()
        {
            _Carrier.AddServiceOption("cp", "NP", "DOB", "Dobírka");
            _Carrier.AddServiceOption("cp", "NP", "SMS", "Avízo SMS");
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_sluzba_dopravce_22 where wms_bb_dopravce = 10 and reference_subjektu = 'NP'", "cislo_subjektu,int", new object[] { 20 });
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_doplnkova_sluzba_22 where wms_bb_sluzba_dopravce = 20 and reference_subjektu = 'DOB'", "cislo_subjektu,int", new object[] { 30 });
            Database.Store(22560, 30, 22555, new Dictionary<string, object> { ["reference_subjektu"] = "DOB", ["nazev_subjektu"] = "", ["zruseno"] = "A", ["wms_bb_sluzba_dopravce"] = 20 });

            Host.Call("AktualizaceDoplnkovychSluzebCwl", "AktualizaceDoplnkovychSluzeb", new[] { 10 }, folderNumber: 22533);

            Assert.True(Sent("update lcs.wms_bb_doplnkova_sluzba_22 set zruseno = 'A' where wms_bb_sluzba_dopravce = 20"));
            Assert.Equal(new object[] { "Dobírka", "N", 10 }, new[] { "nazev_subjektu", "zruseno", "wms_bb_dopravce" }.Select(c => Stored(22560, 30, c)));
            Database.StoredRecord sms = Assert.Single(Database.Records, r => r.ClassNumber == 22560 && r.RecordNumber != 30);
            Assert.Equal(new object[] { "SMS", "Avízo SMS", 20, 10 }, new[] { "reference_subjektu", "nazev_subjektu", "wms_bb_sluzba_dopravce", "wms_bb_dopravce" }.Select(c => sms.Master.Rows[0][c]));
        }

        [Fact]
        public void AktualizaceMu_RefreshesTheCarriersManipulationUnits()
        {
            _Carrier.AddUnit("cp", "EP", "Europaleta");
            _Carrier.AddUnit("cp", "KP", "Kartonová paleta");
            Database.AddRows("select cislo_subjektu from lcs.wms_manipulacni_jednotka_22 where reference_subjektu = 'EP' and wms_bb_dopravce = 10", "cislo_subjektu,int", new object[] { 40 });
            Database.Store(22542, 40, 22536, new Dictionary<string, object> { ["reference_subjektu"] = "EP", ["nazev_subjektu"] = "", ["zruseno"] = "A", ["wms_bb_dopravce"] = 10 });

            Host.Call("AktualizaceMuCwl", "AktualizaceMu", new[] { 10 }, folderNumber: 22533);

            Assert.True(Sent("update lcs.wms_manipulacni_jednotka_22 set zruseno = 'A' where wms_bb_dopravce = 10"));
            Assert.Equal(new object[] { "Europaleta", "N" }, new[] { "nazev_subjektu", "zruseno" }.Select(c => Stored(22542, 40, c)));
            Database.StoredRecord kp = Assert.Single(Database.Records, r => r.ClassNumber == 22542 && r.RecordNumber != 40);
            Assert.Equal(new object[] { "KP", "Kartonová paleta", 10, "N" }, new[] { "reference_subjektu", "nazev_subjektu", "wms_bb_dopravce", "zruseno" }.Select(c => kp.Master.Rows[0][c]));
        }

        [Theory]
        [InlineData("AktualizaceDoplnkovychSluzebCwl", "AktualizaceDoplnkovychSluzeb", "GatWMS023311 (404, /xx/addserviceoptions, Unknown carrier xx.)")]
        [InlineData("AktualizaceMuCwl", "AktualizaceMu", "GatWMS022906 (404, /xx/manipulationunits, )")]
        public void CarrierRefresh_ShowsTheServicesErrorAndGoesOnWithTheNextCarrier(string cowley, string method, string error)
        {
            Database.Store(22538, 11, 22533, new Dictionary<string, object> { ["reference_subjektu"] = "xx" });
            _Carrier.AddUnit("cp", "EP", "Europaleta");

            Host.Call(cowley, method, new[] { 11, 10 }, folderNumber: 22533);

            Assert.Contains("Error: " + error, Host.Messages);
            Assert.Contains("COMMIT TRANSACTION", Database.Statements);
        }

        [Fact]
        public void UzavreniZasilky_ClosesTheShipmentAddsItAtTheCarrierAndPrintsItsLabel()
        {
            StoreShipment(100, 10);

            NrsCowley cowley = Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 }, new Dictionary<string, object> { ["tiskarna_stitku"] = "Expedice", ["pocet_kopii_stitku"] = 2 });

            CarrierService.Package package = Assert.Single(_Carrier.Packages);
            Assert.Equal(new[] { "100", "Jana Malá", "60200" }, new[] { package.Eid, (string)package.Data["rec_name"], (string)package.Data["rec_zip"] });
            Assert.Equal(new object[] { 20, package.PackageId, package.CarrierId, package.CarrierId, _Carrier.BaseUrl + "files/label/" + package.PackageId + ".pdf" },
                new[] { "stav_zasilky", "bb_package_id", "bb_carrier_id", "nazev_subjektu", "bb_label_url" }.Select(c => Stored(22351, 100, c)));
            Assert.Equal(new[] { 100 }, cowley.ResultSet);
            Assert.Contains(Database.Changes, c => c.StartsWith("print pdf (") && c.EndsWith(" on Expedice x2"));
        }

        [Fact]
        public void UzavreniZasilky_OnALiveAccountTheCarriersRefusalUndoesTheClosing()
        {
            _Carrier.AddAccount("wms", "heslo", true, "Sklad Praha");
            StoreShipment(100, 10, ("bb_rec_zip", null));

            Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 });

            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022996 (Neúspěšné zakončení přidání zásilky: 400: operace neproběhla v pořádku")
                && m.Contains("Chyba missing atributu 'rec_zip': The value is required.."));
            Assert.Equal(10, Stored(22351, 100, "stav_zasilky"));
            Assert.Empty(_Carrier.Packages);
        }

        [Fact]
        public void PredaniDopravci_OrdersTheShipmentsPackagesAsOnePlanAndPrintsTheHandover()
        {
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")));
            StoreShipment(101, 20, ("bb_package_id", AddPackage("101")));
            Database.AddRows("from lcs.wms_zasilka_22 where cislo_subjektu in (100,101)", "cislo_subjektu,int,stav_zasilky,int,datum_uzavreni,datetime,druh_prepravy,int,"
                + "wms_balikobot,int,bb_dopravce,string,bb_service_type,string,bb_package_id,string,bb_order_id,string",
                new object[] { 100, 20, null, null, 1, "cp", "NP", "1", null }, new object[] { 101, 20, null, null, 1, "cp", "NP", "2", null });

            NrsCowley cowley = Host.Call("PredaniDopravciCwl", "PredaniDopravci", new[] { 100, 101 }, new Dictionary<string, object> { ["expedice_generovat"] = "D",
                ["expedice_stav"] = 30, ["expedice_vztah"] = 23582, ["oznacit_zasilky_predane"] = "A", ["tiskarna"] = "Expedice", ["pocet_kopii"] = 1 });

            Assert.All(_Carrier.Packages, p => Assert.Equal(new object[] { CarrierService.PackageState.HandedOver, "1" }, new object[] { p.State, p.OrderId }));
            int plan = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { "cp", 30 }, new[] { "bb_dopravce", "stav_expedice" }.Select(c => Stored(22388, plan, c)));
            Assert.Equal(new object[] { 30, 30 }, new[] { Stored(22351, 100, "stav_zasilky"), Stored(22351, 101, "stav_zasilky") });
            Assert.Contains(Database.Relations, r => r.Relation == 23582 && r.Record == plan && r.Related == 101);
            Assert.Contains("update lcs.wms_zasilka_22 set bb_order_id = '1' where cislo_subjektu in (100,101)", Database.Statements);
            Assert.Contains(Database.Statements, s => s.Contains("bb_handover_url = '" + _Carrier.BaseUrl + "files/handover/1.pdf'"));
            Assert.Contains(Database.Changes, c => c.StartsWith("print pdf (") && c.EndsWith(" on Expedice x1"));
        }

        [Fact]
        public void PredaniDopravci_ShowsTheCarriersRefusalOfAnUnknownPackage()
        {
            StoreShipment(100, 20, ("bb_package_id", "77"));
            Database.AddRows("from lcs.wms_zasilka_22 where cislo_subjektu in (100)", "cislo_subjektu,int,datum_uzavreni,datetime,druh_prepravy,int,wms_balikobot,int,bb_dopravce,string,"
                + "bb_service_type,string", new object[] { 100, null, null, 1, "cp", "NP" });

            Host.Call("PredaniDopravciCwl", "PredaniDopravci", new[] { 100 }, new Dictionary<string, object> { ["oznacit_zasilky_predane"] = "A" });

            Assert.Contains("Error: GatWMS022943 (404, Package 77 not found.)", Host.Messages);
            Assert.Equal(20, Stored(22351, 100, "stav_zasilky"));
        }

        [Fact]
        public void OtevreniZasilky_DropsTheClosedShipmentAtTheCarrierAndReopensIt()
        {
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")), ("bb_carrier_id", "CP00000001"), ("nazev_subjektu", "CP00000001"));

            NrsCowley cowley = Host.Call("OtevreniZasilkyCwl", "OtevreniZasilky", new[] { 100 });

            Assert.Empty(_Carrier.Packages);
            Assert.Equal(new object[] { 10, DBNull.Value, DBNull.Value, DBNull.Value }, new[] { "stav_zasilky", "bb_package_id", "bb_carrier_id", "nazev_subjektu" }.Select(c => Stored(22351, 100, c)));
            Assert.Equal(new[] { 100 }, cowley.ResultSet);
        }

        [Fact]
        public void OtevreniZasilky_KeepsAShipmentTheCarrierHasAlreadyTaken()
        {
            string package = AddPackage("100");
            _Carrier.Call("wms", "heslo", "cp/order", "{\"package_ids\":[\"" + package + "\"]}", out _);
            StoreShipment(100, 20, ("bb_package_id", package));

            Host.Call("OtevreniZasilkyCwl", "OtevreniZasilky", new[] { 100 });

            Assert.Contains("Error: GatWMS023367 (406)" + Environment.NewLine + "GatWMS023368 (406, 1, Package already handed over to the carrier.)", Host.Messages);
            Assert.Equal(20, Stored(22351, 100, "stav_zasilky"));
        }

        [Fact]
        public void Trackstatus_StoresTheCarriersStatusOfThePackage()
        {
            string package = AddPackage("100");
            _Carrier.Call("wms", "heslo", "cp/order", "{\"package_ids\":[\"" + package + "\"]}", out _);
            StoreShipment(100, 30, ("bb_package_id", package));

            Host.Call("TrackstatusCwl", "Trackstatus", new[] { 100 });

            Assert.Equal("2", Stored(22351, 100, "bb_trackstatus"));
            Assert.Contains("Info: [22351/22300/100] GatWMS023374 (2)", Host.Messages);
        }

        [Fact]
        public void Trackstatus_ShowsTheCarriersAnswerForAnUnknownPackage()
        {
            StoreShipment(100, 30, ("bb_package_id", "77"));

            Host.Call("TrackstatusCwl", "Trackstatus", new[] { 100 });

            Assert.Contains("Error: [22351/22300/100] GatWMS023012 (404, zásilka neexistuje, nebo již byla zpracována.)", Host.Messages);
        }

        [Fact]
        public void ProofOfDelivery_StoresTheProofOfTheDeliveredShipment()
        {
            string package = AddPackage("100");
            _Carrier.Call("wms", "heslo", "cp/order", "{\"package_ids\":[\"" + package + "\"]}", out _);
            _Carrier.Deliver(package);
            string carrierId = _Carrier.Packages[0].CarrierId;
            StoreShipment(100, 30, ("bb_package_id", package), ("bb_carrier_id", carrierId));

            Host.Call("ProofOfDeliveryCwl", "ProofOfDelivery", new[] { 100 });

            Assert.Equal(_Carrier.BaseUrl + "files/pod/" + carrierId + ".pdf", Stored(22351, 100, "bb_pod_url"));
        }

        [Fact]
        public void ProofOfDelivery_ShowsTheCarriersAnswerForAShipmentNotYetDelivered()
        {
            string package = AddPackage("100");
            StoreShipment(100, 30, ("bb_package_id", package), ("bb_carrier_id", _Carrier.Packages[0].CarrierId));

            Host.Call("ProofOfDeliveryCwl", "ProofOfDelivery", new[] { 100 });

            Assert.Contains("Error: [22351/22300/100] GatWMS023012 (404, zásilka neexistuje, nebo již byla zpracována.)", Host.Messages);
            Assert.Equal(DBNull.Value, Stored(22351, 100, "bb_pod_url"));
        }
    }
}
