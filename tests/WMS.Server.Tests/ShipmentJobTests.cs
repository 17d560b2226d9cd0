/*
 * Runs the shipment, carrier-register, message, mail, numbering, bundling, printing and
 * document-issuing functions through the in-memory host, with a local HTTP carrier service behind
 * the Balikobot client. The constructor starts a CarrierServer on a free loopback port and points
 * BalikoBot at it through its address setting. It then seeds one account, two carriers and a
 * service, plus the account record and configuration that make account 1 the one used. Dispose
 * stops the server and clears the setting. Helpers store shipments with a complete default
 * address, add packages at the carrier directly, and read back stored columns, relations and
 * whitespace-normalized statements.
 */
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
        /// <summary>
        /// Every master column a shipment record is saved with. StoreShipment builds its datastore
        /// from this list, so any column a test sets through it has to be listed here.
        /// </summary>
        private const string Columns = "reference_subjektu,string,nazev_subjektu,string,stav_zasilky,int,sklad,int,druh_prepravy,int,wms_balikobot,int,"
            + "bb_dopravce,string,bb_service_type,string,bb_rec_name,string,bb_rec_firm,string,bb_rec_phone,string,bb_rec_email,string,bb_rec_street,string,"
            + "bb_rec_city,string,bb_rec_zip,string,bb_rec_country,string,bb_price,decimal,bb_cod_price,decimal,bb_cod_currency,string,bb_ins_currency,string,"
            + "bb_weight,decimal,bb_vs,string,bb_pickup_date,datetime,bb_delivery_date,datetime,bb_delivery_time_from,datetime,bb_delivery_time_to,datetime,"
            + "bb_length,decimal,bb_height,decimal,bb_width,decimal,bb_services,string,bb_content,string,bb_generate_invoice,int,bb_reference,string,"
            + "bb_branch_id,string,bb_volume,decimal,bb_mu_type,string,bb_vicekus_zasilka,int,bb_order_number,int,bb_eid,string,bb_carrier_id,string,"
            + "bb_package_id,string,bb_label_url,string,bb_track_url,string,bb_customs_url,string,bb_trackstatus,string,bb_pod_url,string,bb_order_id,string,"
            + "datum_uzavreni,datetime,datum_predani,datetime,datum_stornovani,datetime,pocet_tisku,int,nadrizena_zasilka,int,hmotnost,decimal";

        /// <summary>
        /// In-memory accounts, carriers, services, units and packages of the carrier service. Tests
        /// set these up and inspect them directly, next to what the code under test stores.
        /// </summary>
        private readonly CarrierService _Carrier = new CarrierService();
        /// <summary>
        /// HTTP server exposing _Carrier on the free port. It is created in the constructor and
        /// disposed in Dispose.
        /// </summary>
        private readonly CarrierServer _Server;

        public ShipmentJobTests()
        {
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.Reset();
            MailingSupport.Outbox.Clear();
            // Binding port 0 lets the OS pick a free loopback port. The listener is stopped right
            // away so the carrier server can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = new CarrierServer("http://127.0.0.1:" + port + "/", _Carrier);
            _Server.Start();
            // From here on, BalikoBot calls made by the functions go to the local carrier service.
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, _Carrier.BaseUrl);
            // This login and password match account record 1 stored below, so calls are accepted.
            // One test overwrites the record with another password to get a 401.
            _Carrier.AddAccount("wms", "heslo", false, "Sklad Praha");
            _Carrier.AddCarrier("cp", "Česká pošta");
            _Carrier.AddCarrier("ppl", "PPL");
            _Carrier.AddService("cp", "NP", "Balík Na poštu");
            // The account record (class 22531) and the carrier folder's configuration naming it.
            Database.Store(22531, 1, 22525, new Dictionary<string, object> { ["login"] = "wms", ["heslo"] = "heslo" });
            Database.GetConfiguration(22538, 22533).Set("wms_balikobot_ucet", 1);
            // Carrier 10 with reference cp starts with an empty name and zruseno A, so the refresh
            // tests can see the name filled and the flag set back to N.
            Database.Store(22538, 10, 22533, new Dictionary<string, object> { ["reference_subjektu"] = "cp", ["nazev_subjektu"] = "", ["zruseno"] = "A" });
        }

        public void Dispose()
        {
            _Server.Dispose();
            // Clearing the address keeps the stopped server's URL from outliving this test.
            Environment.SetEnvironmentVariable(BalikoBot.ADDRESS_SETTING, null);
        }

        /// <summary>Stores a shipment (class 22351) sent through account 1 with carrier cp, service NP, to a complete address.</summary>
        private static void StoreShipment(int record, int state, params (string Column, object Value)[] values)
        {
            Datastore master = Datastore.CreateDatastore(Columns);
            master.TableName = "master";
            master.InsertRow();
            // Defaults come first and the caller's values after them, so a later SetItem of the
            // same column wins. For example, (bb_rec_zip, null) leaves the shipment without a zip.
            foreach ((string column, object value) in new (string, object)[] { ("reference_subjektu", "Z" + record), ("stav_zasilky", state), ("sklad", 40), ("wms_balikobot", 1),
                ("bb_dopravce", "cp"), ("bb_service_type", "NP"), ("bb_rec_name", "Jana Malá"), ("bb_rec_street", "Dlouhá 5"), ("bb_rec_city", "Brno"),
                ("bb_rec_zip", "60200"), ("bb_rec_country", "CZ"), ("bb_weight", 2.5m) }.Concat(values))
                master.SetItem(0, column, value);
            // Saved in folder 22300 with no entries. The reference Z plus the record number, e.g.
            // Z100, shows up in some error messages.
            Database.Save(22351, record, 22300, master, null, false);
        }

        /// <summary>Adds a package for the eid at the carrier as the shipment closing does; returns its package id.</summary>
        private string AddPackage(string eid)
        {
            // Same eid, service type and address as StoreShipment's defaults, so the package
            // matches the stored shipment.
            JObject request = new JObject { ["packages"] = new JArray(new JObject { ["eid"] = eid, ["service_type"] = "NP", ["rec_name"] = "Jana Malá",
                ["rec_street"] = "Dlouhá 5", ["rec_city"] = "Brno", ["rec_zip"] = "60200", ["weight"] = 2.5 }) };
            // The call uses the account's credentials. The first package_id of the answer is what
            // tests store in bb_package_id.
            return (string)JObject.Parse(_Carrier.Call("wms", "heslo", "cp/add", request.ToString(), out _))["packages"][0]["package_id"];
        }

        /// <summary>Whether the statement was sent (spaces not counted).</summary>
        private static bool Sent(string sql) => Database.Statements.Any(s => System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim() == sql);

        /// <summary>Whether the two records are linked through the relation (on whichever side each stands).</summary>
        private static bool Linked(int relation, int one, int other) =>
            Database.Relations.Any(r => r.Relation == relation && (r.Record == one && r.Related == other || r.Record == other && r.Related == one));

        /// <summary>
        /// Reads the column from the first master row as the database holds it now, so changes
        /// saved by the function are seen.
        /// </summary>
        private static object Stored(int classNumber, int record, string column) => Database.Load(classNumber, record).Master.Rows[0][column];

        [Fact]
        public void AktualizaceDopravcu_TakesTheCarriersTheServiceLists()
        {
            // The lookup of carrier cp answers record 10, so the refresh updates that record
            // instead of adding one.
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_dopravce_22 where reference_subjektu = 'cp'", "cislo_subjektu,int", new object[] { 10 });

            Host.Call("AktualizaceDopravcuCwl", "AktualizaceDopravcu", folderNumber: 22533);

            // All carriers are first marked zruseno A. Those the service still lists, here cp, are
            // set back to N with their name. ppl, unknown before, is added as a new record with
            // aktualizovat_vydejni_mista A.
            Assert.Contains("update lcs.wms_bb_dopravce_22 set zruseno = 'A'", Database.Statements);
            Assert.Equal(new object[] { "Česká pošta", "N" }, new[] { Stored(22538, 10, "nazev_subjektu"), Stored(22538, 10, "zruseno") });
            Database.StoredRecord ppl = Assert.Single(Database.Records, r => r.ClassNumber == 22538 && r.RecordNumber != 10);
            Assert.Equal(new object[] { "ppl", "PPL", "N", "A" }, new[] { "reference_subjektu", "nazev_subjektu", "zruseno", "aktualizovat_vydejni_mista" }.Select(c => ppl.Master.Rows[0][c]));
        }

        [Fact]
        public void AktualizaceDopravcu_ShowsTheServicesRefusalOfTheCredentials()
        {
            // Overwrites account 1 with a password the carrier does not accept, so the service
            // answers 401.
            Database.Store(22531, 1, 22525, new Dictionary<string, object> { ["login"] = "wms", ["heslo"] = "spatne" });

            Assert.Throws<NrsException>(() => Host.Call("AktualizaceDopravcuCwl", "AktualizaceDopravcu", folderNumber: 22533));

            // The 401 is reported before the call throws, and carrier 10 stays at zruseno A, so no
            // carrier was re-enabled.
            Assert.Contains("Error: GatWMS022903 (401, Unauthorized)", Host.Messages);
            Assert.Equal("A", Stored(22538, 10, "zruseno"));
        }

        [Fact]
        public void AktualizaceDoplnkovychSluzeb_RefreshesTheOptionsOfTheCarriersServiceTypes()
        {
            // Two options of service NP of cp. DOB already exists as record 30 under service
            // record 20 with an empty name; SMS has no record yet.
            _Carrier.AddServiceOption("cp", "NP", "DOB", "Dobírka");
            _Carrier.AddServiceOption("cp", "NP", "SMS", "Avízo SMS");
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_sluzba_dopravce_22 where wms_bb_dopravce = 10 and reference_subjektu = 'NP'", "cislo_subjektu,int", new object[] { 20 });
            Database.AddRows("select cislo_subjektu from lcs.wms_bb_doplnkova_sluzba_22 where wms_bb_sluzba_dopravce = 20 and reference_subjektu = 'DOB'", "cislo_subjektu,int", new object[] { 30 });
            Database.Store(22560, 30, 22555, new Dictionary<string, object> { ["reference_subjektu"] = "DOB", ["nazev_subjektu"] = "", ["zruseno"] = "A", ["wms_bb_sluzba_dopravce"] = 20 });

            // Runs on carrier record 10 in the carrier folder.
            Host.Call("AktualizaceDoplnkovychSluzebCwl", "AktualizaceDoplnkovychSluzeb", new[] { 10 }, folderNumber: 22533);

            // The options of service 20 are all marked zruseno A first. DOB is then restored with
            // its name and carrier 10, and SMS is created under service 20 and carrier 10.
            Assert.True(Sent("update lcs.wms_bb_doplnkova_sluzba_22 set zruseno = 'A' where wms_bb_sluzba_dopravce = 20"));
            Assert.Equal(new object[] { "Dobírka", "N", 10 }, new[] { "nazev_subjektu", "zruseno", "wms_bb_dopravce" }.Select(c => Stored(22560, 30, c)));
            Database.StoredRecord sms = Assert.Single(Database.Records, r => r.ClassNumber == 22560 && r.RecordNumber != 30);
            Assert.Equal(new object[] { "SMS", "Avízo SMS", 20, 10 }, new[] { "reference_subjektu", "nazev_subjektu", "wms_bb_sluzba_dopravce", "wms_bb_dopravce" }.Select(c => sms.Master.Rows[0][c]));
        }

        [Fact]
        public void AktualizaceMu_RefreshesTheCarriersManipulationUnits()
        {
            // EP already exists as record 40 of carrier 10; KP is new.
            _Carrier.AddUnit("cp", "EP", "Europaleta");
            _Carrier.AddUnit("cp", "KP", "Kartonová paleta");
            Database.AddRows("select cislo_subjektu from lcs.wms_manipulacni_jednotka_22 where reference_subjektu = 'EP' and wms_bb_dopravce = 10", "cislo_subjektu,int", new object[] { 40 });
            Database.Store(22542, 40, 22536, new Dictionary<string, object> { ["reference_subjektu"] = "EP", ["nazev_subjektu"] = "", ["zruseno"] = "A", ["wms_bb_dopravce"] = 10 });

            Host.Call("AktualizaceMuCwl", "AktualizaceMu", new[] { 10 }, folderNumber: 22533);

            // Same pattern as the options: all units of carrier 10 are marked zruseno A, EP is
            // restored with its name, and KP is added under carrier 10 at zruseno N.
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
            // Carrier 11 has reference xx, which the carrier service does not know. The call lists
            // 11 before 10.
            Database.Store(22538, 11, 22533, new Dictionary<string, object> { ["reference_subjektu"] = "xx" });
            _Carrier.AddUnit("cp", "EP", "Europaleta");

            // Each InlineData pairs one refresh with the exact error text. The unit refresh's
            // error has an empty reason part after the path.
            Host.Call(cowley, method, new[] { 11, 10 }, folderNumber: 22533);

            Assert.Contains("Error: " + error, Host.Messages);
            // Despite the 404 for xx, the run reaches COMMIT TRANSACTION instead of throwing.
            Assert.Contains("COMMIT TRANSACTION", Database.Statements);
        }

        [Fact]
        public void UzavreniZasilky_ClosesTheShipmentAddsItAtTheCarrierAndPrintsItsLabel()
        {
            // The shipment starts at state 10, and closing is expected to move it to 20.
            StoreShipment(100, 10);

            // Printer and copy count are function parameters; they show up as on Expedice x2 in
            // the print log.
            NrsCowley cowley = Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 }, new Dictionary<string, object> { ["tiskarna_stitku"] = "Expedice", ["pocet_kopii_stitku"] = 2 });

            CarrierService.Package package = Assert.Single(_Carrier.Packages);
            // The carrier gets one package whose eid is the record number and whose data carries
            // the stored recipient and zip.
            Assert.Equal(new[] { "100", "Jana Malá", "60200" }, new[] { package.Eid, (string)package.Data["rec_name"], (string)package.Data["rec_zip"] });
            // The shipment takes the package id, the carrier's id both as bb_carrier_id and as its
            // name, and a label URL under the carrier's files/label path.
            Assert.Equal(new object[] { 20, package.PackageId, package.CarrierId, package.CarrierId, _Carrier.BaseUrl + "files/label/" + package.PackageId + ".pdf" },
                new[] { "stav_zasilky", "bb_package_id", "bb_carrier_id", "nazev_subjektu", "bb_label_url" }.Select(c => Stored(22351, 100, c)));
            Assert.Equal(new[] { 100 }, cowley.ResultSet);
            Assert.Contains(Database.Changes, c => c.StartsWith("print pdf (") && c.EndsWith(" on Expedice x2"));
        }

        [Fact]
        public void UzavreniZasilky_OnALiveAccountTheCarriersRefusalUndoesTheClosing()
        {
            // Re-adds account wms with true as the third argument, which the test name calls a
            // live account. Together with the cleared zip, the carrier refuses the package.
            _Carrier.AddAccount("wms", "heslo", true, "Sklad Praha");
            StoreShipment(100, 10, ("bb_rec_zip", null));

            Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 });

            // The carrier's 400 naming the missing rec_zip is reported. The shipment is back at
            // state 10 and no package is left at the carrier.
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022996 (Neúspěšné zakončení přidání zásilky: 400: operace neproběhla v pořádku")
                && m.Contains("Chyba missing atributu 'rec_zip': The value is required.."));
            Assert.Equal(10, Stored(22351, 100, "stav_zasilky"));
            Assert.Empty(_Carrier.Packages);
        }

        [Fact]
        public void PredaniDopravci_OrdersTheShipmentsPackagesAsOnePlanAndPrintsTheHandover()
        {
            // Both shipments are closed (20) and already have packages. The rows below assume the
            // carrier numbered them 1 and 2.
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")));
            StoreShipment(101, 20, ("bb_package_id", AddPackage("101")));
            // Answers the query over the selected shipments with their state, carrier cp, service
            // NP, package ids and no order id yet.
            Database.AddRows("from lcs.wms_zasilka_22 where cislo_subjektu in (100,101)", "cislo_subjektu,int,stav_zasilky,int,datum_uzavreni,datetime,druh_prepravy,int,"
                + "wms_balikobot,int,bb_dopravce,string,bb_service_type,string,bb_package_id,string,bb_order_id,string",
                new object[] { 100, 20, null, null, 1, "cp", "NP", "1", null }, new object[] { 101, 20, null, null, 1, "cp", "NP", "2", null });

            // The parameters ask for a plan in state 30 linked through relation 23582, printed
            // once on Expedice.
            NrsCowley cowley = Host.Call("PredaniDopravciCwl", "PredaniDopravci", new[] { 100, 101 }, new Dictionary<string, object> { ["expedice_generovat"] = "D",
                ["expedice_stav"] = 30, ["expedice_vztah"] = 23582, ["oznacit_zasilky_predane"] = "A", ["tiskarna"] = "Expedice", ["pocet_kopii"] = 1 });

            // One carrier order, id 1, covers both packages. Its id is written to both shipments
            // in a single update together with the handover PDF URL, and the plan records carrier
            // cp.
            Assert.All(_Carrier.Packages, p => Assert.Equal(new object[] { CarrierService.PackageState.HandedOver, "1" }, new object[] { p.State, p.OrderId }));
            int plan = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { "cp", 30 }, new[] { "bb_dopravce", "stav_expedice" }.Select(c => Stored(22388, plan, c)));
            Assert.Equal(new object[] { 30, 30 }, new[] { Stored(22351, 100, "stav_zasilky"), Stored(22351, 101, "stav_zasilky") });
            Assert.True(Linked(23582, plan, 100) && Linked(23582, plan, 101));
            Assert.Contains("update lcs.wms_zasilka_22 set bb_order_id = '1' where cislo_subjektu in (100,101)", Database.Statements);
            Assert.Contains(Database.Statements, s => s.Contains("bb_handover_url = '" + _Carrier.BaseUrl + "files/handover/1.pdf'"));
            Assert.Contains(Database.Changes, c => c.StartsWith("print pdf (") && c.EndsWith(" on Expedice x1"));
        }

        [Fact]
        public void PredaniDopravci_ShowsTheCarriersRefusalOfAnUnknownPackage()
        {
            // Package id 77 is unknown at the carrier, so ordering it gets a 404.
            StoreShipment(100, 20, ("bb_package_id", "77"));
            Database.AddRows("from lcs.wms_zasilka_22 where cislo_subjektu in (100)", "cislo_subjektu,int,datum_uzavreni,datetime,druh_prepravy,int,wms_balikobot,int,bb_dopravce,string,"
                + "bb_service_type,string", new object[] { 100, null, null, 1, "cp", "NP" });

            Host.Call("PredaniDopravciCwl", "PredaniDopravci", new[] { 100 }, new Dictionary<string, object> { ["oznacit_zasilky_predane"] = "A" });

            Assert.Contains("Error: GatWMS022943 (404, Package 77 not found.)", Host.Messages);
            // After the refusal the shipment is still at state 20.
            Assert.Equal(20, Stored(22351, 100, "stav_zasilky"));
        }

        [Fact]
        public void OtevreniZasilky_DropsTheClosedShipmentAtTheCarrierAndReopensIt()
        {
            // The package id, carrier id and name are all set, and reopening must clear all three.
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")), ("bb_carrier_id", "CP00000001"), ("nazev_subjektu", "CP00000001"));

            NrsCowley cowley = Host.Call("OtevreniZasilkyCwl", "OtevreniZasilky", new[] { 100 });

            // The package is deleted at the carrier, the state goes back to 10, and the three
            // columns become null.
            Assert.Empty(_Carrier.Packages);
            Assert.Equal(new object[] { 10, DBNull.Value, DBNull.Value, DBNull.Value }, new[] { "stav_zasilky", "bb_package_id", "bb_carrier_id", "nazev_subjektu" }.Select(c => Stored(22351, 100, c)));
            Assert.Equal(new[] { 100 }, cowley.ResultSet);
        }

        [Fact]
        public void OtevreniZasilky_KeepsAShipmentTheCarrierHasAlreadyTaken()
        {
            string package = AddPackage("100");
            // Ordering the package first makes the carrier refuse to delete it with 406.
            _Carrier.Call("wms", "heslo", "cp/order", "{\"package_ids\":[\"" + package + "\"]}", out _);
            StoreShipment(100, 20, ("bb_package_id", package));

            Host.Call("OtevreniZasilkyCwl", "OtevreniZasilky", new[] { 100 });

            // The two message codes are joined by a newline; the second carries the carrier's
            // per-package answer.
            Assert.Contains("Error: GatWMS023367 (406)" + Environment.NewLine + "GatWMS023368 (406, 1, Package already handed over to the carrier.)", Host.Messages);
            Assert.Equal(20, Stored(22351, 100, "stav_zasilky"));
        }

        [Fact]
        public void Trackstatus_StoresTheCarriersStatusOfThePackage()
        {
            // The ordered package sits on a shipment at state 30. The carrier reports track status
            // 2, which is stored and logged as Info with the record's class, folder and number.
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
            // Package 77 is unknown at the carrier, so its 404 text ends up in the error for
            // record 100.
            StoreShipment(100, 30, ("bb_package_id", "77"));

            Host.Call("TrackstatusCwl", "Trackstatus", new[] { 100 });

            Assert.Contains("Error: [22351/22300/100] GatWMS023012 (404, zásilka neexistuje, nebo již byla zpracována.)", Host.Messages);
        }

        [Fact]
        public void ProofOfDelivery_StoresTheProofOfTheDeliveredShipment()
        {
            string package = AddPackage("100");
            _Carrier.Call("wms", "heslo", "cp/order", "{\"package_ids\":[\"" + package + "\"]}", out _);
            // Deliver marks the package delivered at the carrier, so a proof of delivery exists
            // for its carrier id.
            _Carrier.Deliver(package);
            string carrierId = _Carrier.Packages[0].CarrierId;
            StoreShipment(100, 30, ("bb_package_id", package), ("bb_carrier_id", carrierId));

            Host.Call("ProofOfDeliveryCwl", "ProofOfDelivery", new[] { 100 });

            // The stored URL is built from the carrier id, not from the package id.
            Assert.Equal(_Carrier.BaseUrl + "files/pod/" + carrierId + ".pdf", Stored(22351, 100, "bb_pod_url"));
        }

        [Fact]
        public void ProofOfDelivery_ShowsTheCarriersAnswerForAShipmentNotYetDelivered()
        {
            // The package was neither ordered nor delivered, so the carrier answers 404 and
            // bb_pod_url stays null.
            string package = AddPackage("100");
            StoreShipment(100, 30, ("bb_package_id", package), ("bb_carrier_id", _Carrier.Packages[0].CarrierId));

            Host.Call("ProofOfDeliveryCwl", "ProofOfDelivery", new[] { 100 });

            Assert.Contains("Error: [22351/22300/100] GatWMS023012 (404, zásilka neexistuje, nebo již byla zpracována.)", Host.Messages);
            Assert.Equal(DBNull.Value, Stored(22351, 100, "bb_pod_url"));
        }

        [Fact]
        public void PoslatWMSZpravu_SendsTheMessageToEveryUserOfTheCategory()
        {
            // Category 5 has users 7 and 8.
            Database.AddRows("where k.cislo_kategorie =5", "uzivatel,int", new object[] { 7 }, new object[] { 8 });

            // prepinac K goes with kategorie here, and U with uzivatel in the next test.
            Host.Call("PoslatWmsZpravuCwl", "PoslatWMSZpravu", null, new Dictionary<string, object> { ["prepinac"] = "K", ["kategorie"] = 5,
                ["zprava"] = "Inventura v 10:00", ["platnost"] = 12, ["potvrzovat_jednotlive"] = "N" });

            // One message record holds the text, validity 12 and the flag at stav N. Each category
            // user gets a state record pointing at it through zprava_wms, also at stav N.
            Database.StoredRecord message = Assert.Single(Database.Records, r => r.ClassNumber == 22323);
            Assert.Equal(new object[] { "Inventura v 10:00", 12, "N", "N" }, new[] { "zprava", "platnost", "potvrzovat_jednotlive", "stav" }.Select(c => message.Master.Rows[0][c]));
            Assert.Equal(new[] { "7 N", "8 N" }, Database.Records.Where(r => r.ClassNumber == 22322)
                .Where(r => (int)r.Master.Rows[0]["zprava_wms"] == message.RecordNumber).Select(r => r.Master.Rows[0]["uzivatel"] + " " + r.Master.Rows[0]["stav"]));
        }

        [Fact]
        public void PoslatWMSZpravu_RefusesAnEmptyMessage()
        {
            // No zprava parameter is given, so the call throws GatWMS022302 and no message record
            // is stored.
            Assert.Throws<NrsException>(() => Host.Call("PoslatWmsZpravuCwl", "PoslatWMSZpravu", null, new Dictionary<string, object> { ["prepinac"] = "U", ["uzivatel"] = 7 }));

            Assert.Contains("Error: GatWMS022302", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22323);
        }

        private static void StoreMessageState(int record, int message, string state)
        {
            // A state record of user 7 for the message, not yet read (null datum_precteni) or
            // confirmed.
            Datastore master = Datastore.CreateDatastore("uzivatel,int,zprava_wms,int,stav,string,datum_precteni,datetime,datum_potvrzeni,datetime");
            master.TableName = "master";
            master.Rows.Add(7, message, state, null, null);
            Database.Save(22322, record, 22264, master, null, false);
        }

        [Fact]
        public void Precist_MarksTheUsersMessageRead()
        {
            StoreMessageState(50, 60, "N");

            // Function 22815 on state record 50 sets stav D and stamps datum_precteni.
            Host.Call(22815, new[] { 50 }, folderNumber: 22264);

            Assert.Equal("D", Stored(22322, 50, "stav"));
            Assert.IsType<DateTime>(Stored(22322, 50, "datum_precteni"));
        }

        [Fact]
        public void Potvrdit_ConfirmsForAllWhenTheMessageIsNotConfirmedOneByOne()
        {
            // Message 60 with potvrzovat_jednotlive N, so confirming one state confirms it for
            // all.
            Database.Store(22323, 60, 22263, new Dictionary<string, object> { ["zprava"] = "Inventura", ["potvrzovat_jednotlive"] = "N", ["stav"] = "N" });
            StoreMessageState(50, 60, "N");

            // Confirming state 50 sets it to C with both dates, sets the other states of message
            // 60 to O in one update, and sets the message itself to C.
            Host.Call(22816, new[] { 50 }, folderNumber: 22264);

            Assert.Equal(new object[] { "C", true, true }, new[] { Stored(22322, 50, "stav"), Stored(22322, 50, "datum_precteni") is DateTime, Stored(22322, 50, "datum_potvrzeni") is DateTime });
            Assert.True(Sent("UPDATE lcs.stav_wms_zpravy_22 SET stav = 'O',datum_potvrzeni = GETDATE() WHERE zprava_wms = 60 and cislo_nonsubjektu<>50"));
            Assert.Equal("C", Stored(22323, 60, "stav"));
        }

        [Fact]
        public void PrecistPotvrdit_RefuseToRunWithoutAMessage()
        {
            // No record is selected, so the call throws GatWMS022380.
            Assert.Throws<NrsException>(() => Host.Call(22816, null, folderNumber: 22264));

            Assert.Contains("Error: GatWMS022380", Host.Messages);
        }

        [Fact]
        public void OdeslatReport_PutsTheMailForEveryRecipientInTheOutbox()
        {
            // The To list is split on commas and semicolons and trimmed, and the empty part after
            // the trailing semicolon is dropped, leaving two recipients. The body with a leading
            // space still counts as HTML.
            Host.Call("OdeslatReportCwl", "OdeslatReport", null, new Dictionary<string, object> { ["from"] = "sklad@firma.cz", ["email_to"] = "jana@firma.cz, petr@firma.cz;",
                ["email_cc"] = "vedouci@firma.cz", ["subject"] = "Uzávěrka", ["body"] = " <html><body>Hotovo</body></html>" });

            System.Net.Mail.MailMessage mail = Assert.Single(MailingSupport.Outbox);
            Assert.Equal(new object[] { "sklad@firma.cz", "jana@firma.cz,petr@firma.cz", "vedouci@firma.cz", "Uzávěrka", true },
                new object[] { mail.From.Address, string.Join(",", mail.To.Select(a => a.Address)), mail.CC[0].Address, mail.Subject, mail.IsBodyHtml });
        }

        [Fact]
        public void OdeslatReport_RefusesAnInvalidSender()
        {
            // A sender with no @ fails address parsing. The exception type is part of the message,
            // and no mail is queued.
            Assert.Throws<NrsException>(() => Host.Call("OdeslatReportCwl", "OdeslatReport", null, new Dictionary<string, object> { ["from"] = "sklad", ["email_to"] = "jana@firma.cz" }));

            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022928 (sklad, FormatException"));
            Assert.Empty(MailingSupport.Outbox);
        }

        [Fact]
        public void GenerovaniCislaZasilky_GivesTheShipmentTheNextSsccNumber()
        {
            StoreShipment(100, 10);
            // Answers the highest stored number in folder 22300 with the 8-digit prefix: extension
            // digit 3 plus company code 8591234.
            Database.AddRows("where cislo_poradace =22300 and nazev_subjektu like '38591234[0-9]", "nazev_subjektu,string", new object[] { "385912340000000418" });

            // 1 + 7 + 9 digits of extension, company code and serial make the 17 digits before the
            // check digit.
            Host.Call("GenerovaniCislaZasilkyCwl", "GenerovaniCislaZasilky", new[] { 100 }, new Dictionary<string, object> { ["zpusob"] = "SSCC",
                ["sscc_extension_digit"] = "3", ["sscc_company_code"] = "8591234", ["sscc_start"] = "000000001" }, folderNumber: 22300);

            // The serial after the stored 000000041 is 000000042. GS1 weights 3,1,3… from the
            // right over 38591234000000042 sum to 69, so the check digit is 1.
            Assert.Equal("385912340000000421", Stored(22351, 100, "nazev_subjektu"));
        }

        [Fact]
        public void GenerovaniCislaZasilky_RefusesAnSsccOfOtherThan17Digits()
        {
            StoreShipment(100, 10);

            // A company code of 6 digits gives 1 + 6 + 9 = 16 digits. The call throws GatWMS022921
            // and the shipment keeps a null name.
            Assert.Throws<NrsException>(() => Host.Call("GenerovaniCislaZasilkyCwl", "GenerovaniCislaZasilky", new[] { 100 }, new Dictionary<string, object> { ["zpusob"] = "SSCC",
                ["sscc_extension_digit"] = "3", ["sscc_company_code"] = "859123", ["sscc_start"] = "000000001" }, folderNumber: 22300));

            Assert.Contains("Error: GatWMS022921", Host.Messages);
            Assert.Equal(DBNull.Value, Stored(22351, 100, "nazev_subjektu"));
        }

        [Fact]
        public void WmsZasilkaInst_ANewTransportKindNumbersTheShipmentByTheKindsParameters()
        {
            StoreShipment(100, 10);
            // The parameter lookup for transport kind 3 answers record 5, whose zpusob is REF.
            Database.Store(1496, 5, 0, new Dictionary<string, object> { ["zpusob"] = "REF" });
            Database.AddRows("where p.params_function_number = 22928 and vs.cislo_subjektu = 3", "cislo_nonsubjektu,int", new object[] { 5 });
            NrsInstance shipment = NrsInstance.GetInstance(22351);
            shipment.Retrieve(100);

            // Setting kind 3 through the relation and saving makes the shipment take its number by
            // REF, copying its reference Z100 into the name.
            shipment.DataContainer.SetRelation(shipment.Master, 0, "druh_prepravy", 3);
            shipment.Update();

            Assert.Equal("Z100", Stored(22351, 100, "nazev_subjektu"));
        }

        [Fact]
        public void WmsZasilkaInst_CancellingDropsThePackageAtTheCarrier()
        {
            // A closed shipment with a package at the carrier and a name.
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")), ("nazev_subjektu", "CP00000001"));
            NrsInstance shipment = NrsInstance.GetInstance(22351);
            shipment.Retrieve(100);

            // Saving at state 40 deletes the package at the carrier and clears bb_package_id and
            // the name.
            shipment.Master.SetItem(0, "stav_zasilky", 40);
            shipment.Update();

            Assert.Empty(_Carrier.Packages);
            Assert.Equal(new object[] { 40, DBNull.Value, DBNull.Value }, new[] { "stav_zasilky", "bb_package_id", "nazev_subjektu" }.Select(c => Stored(22351, 100, c)));
        }

        [Fact]
        public void WmsZasilkaInst_RefusesToDeleteAClosedShipment()
        {
            StoreShipment(100, 20);

            // Deleting a shipment at state 20 throws GatWMS022304, and the record stays in the
            // database.
            Assert.Throws<NrsException>(() => NrsInstance.Delete(22351, 100));

            Assert.Contains("Error: [22351/22300/100] GatWMS022304", Host.Messages);
            Assert.NotNull(Database.Load(22351, 100));
        }

        [Fact]
        public void NavazatZasilku_LinksTheDocumentToANewShipmentInPlaceOfTheOldOne()
        {
            // The module configuration and the document's WMS function, which saving the document reads.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "", 100, "N" });
            // Function 900 resolves to standard and base function 22010 with empty parameters.
            Database.AddRows("from lcs.wms_funkce_22 f join lcs.wms_funkce_standard_22 s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = 900",
                "std_fce,int,base_fce,int,parametry,string", new object[] { 22010, 22010, "" });
            // Document 5 of class 22264 in folder 22163 uses WMS function 900.
            Database.Store(22264, 5, 22163, new Dictionary<string, object> { ["wms_funkce"] = 900, ["stav"] = "N", ["podklad"] = 0, ["operator"] = 7 });
            StoreShipment(99, 10);
            StoreShipment(100, 10);
            // Relation 22694 first links shipment 99 with document 5.
            Database.AddRelation(22694, 99, 0, 5);

            Host.Call(22264, "NavazatZasilku", new[] { 5 }, new Dictionary<string, object> { ["zasilka"] = 100, ["navazovat_baleni"] = "A" }, null, 22163);

            // After linking shipment 100, relation 22694 holds a single link, between 5 and 100,
            // so the link to 99 was replaced rather than added to.
            Assert.Single(Database.Relations, r => r.Relation == 22694);
            Assert.True(Linked(22694, 5, 100));
        }

        [Fact]
        public void NavazatZasilku_TakesOneDocumentOnly()
        {
            // Two documents selected: the call throws GatWMS022008.
            Assert.Throws<NrsException>(() => Host.Call(22264, "NavazatZasilku", new[] { 5, 6 }, null, null, 22163));

            Assert.Contains("Error: GatWMS022008", Host.Messages);
        }

        [Fact]
        public void VytvoreniZasilkyDleVzoru_CopiesTheTemplateDocumentsRecipientAndTransport()
        {
            Database.Store(211, 500, 2100, new Dictionary<string, object> { ["reference_subjektu"] = "DL500" });
            // The query over template document 500 answers transport kind 3, recipient 12,
            // warehouse 40 and expozitura_vlastni 2.
            Database.AddRows("where vzor.cislo_subjektu = 500", "druh_prepravy,int,typ_uhrady,string,sklad,int,prijemce,int,osoba_prijemce,int,expozitura_vlastni,int,bb_vydejni_misto,int",
                new object[] { 3, "D", 40, 12, null, 2, null });

            NrsCowley cowley = Host.Call("VytvoreniZasilkyDleVzoruCwl", "VytvoreniZasilkyDleVzoru", null, new Dictionary<string, object> { ["vzor"] = 500 }, folderNumber: 22300);

            int shipment = Assert.Single(cowley.ResultSet);
            // The new shipment copies these values, gets typ_ciselne_rady 1, and is stored in
            // folder 22300, the one the function is called in.
            Assert.Equal(new object[] { 3, 12, 40, 2, 1 }, new[] { "druh_prepravy", "prijemce", "sklad", "expozitura_vlastni", "typ_ciselne_rady" }.Select(c => Stored(22351, shipment, c)));
            Assert.Equal(22300, Database.Load(22351, shipment).FolderNumber);
        }

        [Fact]
        public void ZabalitDoVyssiUrovne_BundlesTheShipmentsUnderANewClosedParent()
        {
            // Both shipments are at state 10 with transport kind 3, so they can share a parent.
            StoreShipment(100, 10, ("druh_prepravy", 3));
            StoreShipment(101, 10, ("druh_prepravy", 3));

            // prenaset_prepravu A carries kind 3 to the parent and uzavrit A closes it at 20. Both
            // children point at the parent through nadrizena_zasilka.
            NrsCowley cowley = Host.Call("ZabalitDoVyssiUrovneCwl", "ZabalitDoVyssiUrovne", new[] { 100, 101 }, new Dictionary<string, object> { ["prenaset_prepravu"] = "A", ["uzavrit"] = "A" });

            int parent = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { 3, 20 }, new[] { "druh_prepravy", "stav_zasilky" }.Select(c => Stored(22351, parent, c)));
            Assert.Equal(new object[] { parent, parent }, new[] { Stored(22351, 100, "nadrizena_zasilka"), Stored(22351, 101, "nadrizena_zasilka") });
        }

        [Fact]
        public void ZabalitDoVyssiUrovne_RefusesShipmentsOfAnotherTransportKind()
        {
            StoreShipment(100, 10, ("druh_prepravy", 3));
            // Kinds 3 and 4 differ, so the call reports GatWMS023294 without throwing, stores no
            // parent, and leaves nadrizena_zasilka null.
            StoreShipment(101, 10, ("druh_prepravy", 4));

            Host.Call("ZabalitDoVyssiUrovneCwl", "ZabalitDoVyssiUrovne", new[] { 100, 101 }, new Dictionary<string, object> { ["prenaset_prepravu"] = "A" });

            Assert.Contains("Error: GatWMS023294", Host.Messages);
            Assert.Equal(new[] { 100, 101 }, Database.Records.Where(r => r.ClassNumber == 22351).Select(r => r.RecordNumber).OrderBy(n => n));
            Assert.Equal(DBNull.Value, Stored(22351, 100, "nadrizena_zasilka"));
        }

        [Fact]
        public void PredaniZasilek_HandsTheShipmentsOverOnANewPlanWithTheirWeight()
        {
            // Weights 12.5 and 7.5 must add up to the plan's celkova_hmotnost of 20.
            StoreShipment(100, 20, ("hmotnost", 12.5m));
            StoreShipment(101, 20, ("hmotnost", 7.5m));

            // Kind 3 is written to the plan and to both shipments. The plan and the shipments end
            // at state 30, linked through 23583.
            NrsCowley cowley = Host.Call("PredaniZasilekCwl", "PredaniZasilek", new[] { 100, 101 }, new Dictionary<string, object> { ["druh_prepravy"] = 3 });

            int plan = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { 30, 3, 20m }, new[] { "stav_expedice", "druh_prepravy", "celkova_hmotnost" }.Select(c => Stored(22388, plan, c)));
            Assert.Equal(new[] { "30 3", "30 3" }, new[] { 100, 101 }.Select(z => Stored(22351, z, "stav_zasilky") + " " + Stored(22351, z, "druh_prepravy")));
            Assert.True(Linked(23583, plan, 100) && Linked(23583, plan, 101));
        }

        [Fact]
        public void PredaniZasilek_RefusesAShipmentNotClosed()
        {
            StoreShipment(100, 10);

            // A shipment at state 10 is refused: the error names Z100 and the required state 20.
            // No plan is stored and the state stays 10.
            Host.Call("PredaniZasilekCwl", "PredaniZasilek", new[] { 100 });

            Assert.Contains("Error: [22351/22300/100] GatWMS022291 (Z100, 20)", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22388);
            Assert.Equal(10, Stored(22351, 100, "stav_zasilky"));
        }

        [Fact]
        public void RecyklaceZasilky_ReplacesTheShipmentByACopyRegisteredAnewAtTheCarrier()
        {
            // A closed shipment with a package at the carrier and a name.
            StoreShipment(100, 20, ("bb_package_id", AddPackage("100")), ("nazev_subjektu", "CP00000001"));

            // The original goes to state 50 without a package. The copy, whose record number is
            // the new package's eid, is closed at 20 with the fresh package id and carrier id.
            NrsCowley cowley = Host.Call("RecyklaceZasilkyCwl", "RecyklaceZasilky", new[] { 100 }, new Dictionary<string, object> { ["prevazat_doklady"] = "A" });

            int copy = Assert.Single(cowley.ResultSet);
            CarrierService.Package package = Assert.Single(_Carrier.Packages);
            Assert.Equal(copy.ToString(), package.Eid);
            Assert.Equal(new object[] { 50, DBNull.Value }, new[] { "stav_zasilky", "bb_package_id" }.Select(c => Stored(22351, 100, c)));
            Assert.Equal(new object[] { 20, package.PackageId, package.CarrierId }, new[] { "stav_zasilky", "bb_package_id", "nazev_subjektu" }.Select(c => Stored(22351, copy, c)));
            // Relation 23590 links the copy to the original, and relations 22721 and 22431 are
            // moved from 100 to the copy in one update.
            Assert.True(Linked(23590, copy, 100));
            Assert.True(Sent("update lcs.vztahysubjektu set cislo_vztaz_subjektu = " + copy + " where cislo_vztahu in (22721,22431) and cislo_vztaz_subjektu = 100"));
        }

        [Fact]
        public void RecyklaceZasilky_RefusesAShipmentNotYetClosed()
        {
            StoreShipment(100, 10);

            // State 10 is named in the error, and no copy is stored.
            Host.Call("RecyklaceZasilkyCwl", "RecyklaceZasilky", new[] { 100 });

            Assert.Contains("Error: GatWMS022987 (10)", Host.Messages);
            Assert.Equal(new[] { 100 }, Database.Records.Where(r => r.ClassNumber == 22351).Select(r => r.RecordNumber));
        }

        [Fact]
        public void GenerovaniExpedicnihoPlanu_PlansTheDeliveriesAndSetsTheirUserState()
        {
            DateTime plan = new DateTime(2024, 5, 6);
            // Both deliveries share transport kind 3, one planned date and user state N.
            foreach (int delivery in new[] { 500, 501 })
                Database.Store(211, delivery, 2100, new Dictionary<string, object> { ["druh_prepravy"] = 3, ["datum_plan"] = plan, ["uzivatelsky_stav"] = "N" });

            // nova_expedice A asks for a new plan, and uzivatelsky_stav E is written to the
            // deliveries.
            NrsCowley cowley = Host.Call(211, "GenerovaniExpedicnihoPlanu", new[] { 500, 501 }, new Dictionary<string, object> { ["nova_expedice"] = "A", ["uzivatelsky_stav"] = "E" }, null, 2100);

            int expedice = Assert.Single(cowley.ResultSet);
            // The plan starts at stav_expedice 10 with the deliveries' kind and date, and is
            // linked to both through 23582.
            Assert.Equal(new object[] { 10, 3, plan }, new[] { "stav_expedice", "druh_prepravy", "datum_plan" }.Select(c => Stored(22388, expedice, c)));
            Assert.True(Linked(23582, expedice, 500) && Linked(23582, expedice, 501));
            Assert.Equal(new object[] { "E", "E" }, new[] { Stored(211, 500, "uzivatelsky_stav"), Stored(211, 501, "uzivatelsky_stav") });
        }

        [Fact]
        public void GenerovaniExpedicnihoPlanu_AskForThePlanToExtend()
        {
            Database.Store(211, 500, 2100, new Dictionary<string, object> { ["druh_prepravy"] = 3 });

            // With nova_expedice N and no plan given, the call throws GatWMS022922.
            Assert.Throws<NrsException>(() => Host.Call(211, "GenerovaniExpedicnihoPlanu", new[] { 500 }, new Dictionary<string, object> { ["nova_expedice"] = "N" }, null, 2100));

            Assert.Contains("Error: GatWMS022922", Host.Messages);
        }

        [Fact]
        public void GenerovaniVydejky_IssuesOneDocumentWithAnEntryForEveryKanbanCard()
        {
            // The warehouse query answers folder 2100, where the issue is stored.
            Database.AddRows("from lcs.sk_sklad s", "poradac,int", new object[] { 2100 });
            // Cards 60 and 61 of warehouse 40 and movement kind 7, for goods 300 and 301, each 4
            // units of unit 9 at place 70.
            foreach ((int card, int goods) in new[] { (60, 300), (61, 301) })
                Database.Store(22393, card, 22360, new Dictionary<string, object> { ["sklad"] = 40, ["druh_skladoveho_pohybu"] = 7, ["zdroj"] = goods, ["merna_jednotka"] = 9,
                    ["misto"] = 70, ["utvar"] = null, ["pocet_jednotka"] = 4m });

            NrsCowley cowley = Host.Call(22393, "GenerovaniVydejky", new[] { 60, 61 }, null, null, 22360);

            // One issue in folder 2100 with warehouse 40 and kind 7, holding one entry per card in
            // card order.
            Database.StoredRecord issue = Database.Load(211, Assert.Single(cowley.ResultSet));
            Assert.Equal(new object[] { 2100, 40, 7 }, new object[] { issue.FolderNumber, issue.Master.Rows[0]["sklad"], issue.Master.Rows[0]["druh_sk_pohyb"] });
            Assert.Equal(new[] { "300 9 70 4", "301 9 70 4" }, issue.Entries.Rows.Cast<DataRow>().Select(r => r["zdroj"] + " " + r["jednotka"] + " " + r["umisteni"] + " " + r["pocet_jednotka"]));
            // Relation 23654 lists cards 60 and 61 as related, and 23653 links the issue with each
            // card.
            Assert.Equal(new[] { 60, 61 }, Database.Relations.Where(r => r.Relation == 23654).Select(r => r.Related));
            Assert.True(Linked(23653, issue.RecordNumber, 60) && Linked(23653, issue.RecordNumber, 61));
        }

        [Fact]
        public void GenerovaniVydejky_RefusesCardsOfSeveralWarehouses()
        {
            // The cards lie in warehouses 40 and 41, so the call throws GatWMS022248 and no issue
            // is stored.
            Database.AddRows("SELECT distinct sklad FROM lcs.wms_kanbanova_karta_22 WHERE cislo_subjektu in(60,61)", "sklad,int", new object[] { 40 }, new object[] { 41 });

            Assert.Throws<NrsException>(() => Host.Call(22393, "GenerovaniVydejky", new[] { 60, 61 }, null, null, 22360));

            Assert.Contains("Error: GatWMS022248", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 211);
        }

        [Fact]
        public void CloseTransportPackage_ClosesThePackageAndThePackagesItWasBuiltFrom()
        {
            // Packages 700 and 701 at wms_stav_baleni Z.
            foreach (int package in new[] { 700, 701 })
                Database.Store(445, package, 4450, new Dictionary<string, object> { ["reference_subjektu"] = "TB" + package, ["stav"] = "0", ["lcs_uda_transportni_baleni_22_wms_stav_baleni"] = "Z" });
            Database.AddRows("select distinct isnull(sklad,0) from lcs.transport_polozka where cislo_subjektu =", "sklad,int", new object[] { 40 });
            // Package 700 was built from package 701 of folder 4450, found through the zdroj of
            // its items.
            Database.AddRows("isnull(u.wms_stav_baleni,'Z') = 'Z' and tp.cislo_subjektu =700", "zdroj,int,cislo_poradace,int", new object[] { 701, 4450 });

            // Closing 700 with spoustet_zabaleni N must set both 700 and 701 to U.
            Host.Call(445, "close_transport_package", new[] { 700 }, new Dictionary<string, object> { ["spoustet_zabaleni"] = "N" }, null, 4450);

            Assert.Equal(new object[] { "U", "U" }, new[] { 700, 701 }.Select(p => Stored(445, p, "lcs_uda_transportni_baleni_22_wms_stav_baleni")));
        }

        [Fact]
        public void CloseTransportPackage_AsksForThePrinterOfEveryTemplate()
        {
            // An issue template with a copy count but no printer makes the call throw and report
            // the missing printer.
            Assert.Throws<NrsException>(() => Host.Call(445, "close_transport_package", new[] { 700 }, new Dictionary<string, object> { ["sablona_vydejka"] = 5, ["pocet_kopii_vydejka"] = 1 }, null, 4450));

            Assert.Contains("Error: Tiskárna u šablony pro výdejku není zadána.", Host.Messages);
        }

        /// <summary>A print template of the class (the host's repository), and whether it counts the prints (evidovane_tisky).</summary>
        private static void Template(int number, int classNumber, string counted = "N")
        {
            Noris.Repo.BrowseTemplate.Register(new Noris.Repo.BrowseTemplate.Info { Number = number, Name = "Šablona " + number, ClassNumber = classNumber });
            // The name Šablona plus the number appears in the printer error of a later test.
            Database.Store(20, number, 0, new Dictionary<string, object> { ["evidovane_tisky"] = counted });
        }

        // The printer Expedice is one the machine has installed (.ci/run adds it to the print spooler).
        [Fact]
        public void TiskDokladu_PrintsEachShipmentOnTheServerPrinterAndCountsThePrint()
        {
            // Template 900 counts prints (A), so printing raises pocet_tisku from 0 to 1.
            Template(900, 22351, "A");
            StoreShipment(100, 20, ("pocet_tisku", 0));

            // Copies are passed as pocet_kopie and appear as x2 in the print log.
            Host.Call(22264, "TiskDokladu", new[] { 100 }, new Dictionary<string, object> { ["sablona"] = 900, ["trida"] = 22351, ["tiskarna"] = "Expedice", ["pocet_kopie"] = 2 }, null, 22163);

            Assert.Contains("print template 900 records 100 on Expedice x2 (LeftSide)", Database.Changes);
            Assert.Equal(1, Stored(22351, 100, "pocet_tisku"));
        }

        [Fact]
        public void TiskDokladu_WarnsOfAPrinterTheServerDoesNotHave()
        {
            Template(900, 22351);
            StoreShipment(100, 20);

            // Printer Nikde is not installed. The template error names the template, its number
            // and the printer, a warning for shipment 100 follows, and nothing is printed.
            Host.Call(22264, "TiskDokladu", new[] { 100 }, new Dictionary<string, object> { ["sablona"] = 900, ["trida"] = 22351, ["tiskarna"] = "Nikde" }, null, 22163);

            Assert.Contains("Error: GatWMS022423 (Šablona 900, 900, Nikde)", Host.Messages);
            Assert.Contains("Warning: [22351/0/100] GatWMS022328", Host.Messages);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("print template"));
        }

        [Fact]
        public void TiskDokladuPolozkove_PrintsTheDocumentsEntries()
        {
            Template(901, 211);

            // Printing by entries logs the document as -500, the negated document number.
            Host.Call(22264, "TiskDokladuPolozkove", new[] { 500 }, new Dictionary<string, object> { ["sablona"] = 901, ["trida"] = 211, ["tiskarna"] = "Expedice" }, null, 22163);

            Assert.Contains("print template 901 records -500 on Expedice x1 (LeftSide)", Database.Changes);
        }

        [Fact]
        public void TiskPredvychystani_PrintsThePrePickingListOfTheSelection()
        {
            // The fixed report 22_wms.pbl/dw_predvychystani is printed with class 0 and record 0
            // for the selection 5 and 6.
            Host.Call("TiskPredvychystaniCwl", "TiskPredvychystani", new[] { 5, 6 });

            Assert.Contains(Database.Changes, c => c.StartsWith("print template 22_wms.pbl/dw_predvychystani of class 0 records 0 "));
        }

        /// <summary>The host's pick list (class 479) as a new one starts in the test's folder: of type V.</summary>
        private sealed class SoupiskaInst : NrsInstance
        {
            /// <summary>
            /// A new pick list starts as typ V, which its entries are later expected to carry as
            /// well.
            /// </summary>
            protected override void ResetAfter(ResetEventArgs e) => Master.SetItem(0, "typ", "V");
        }

        [Fact]
        public void VystaveniSoupisky_IssuesThePickListOfTheWarehouseWithTheDocumentsLines()
        {
            // Class 479 is created through SoupiskaInst in this test.
            Host.RegisterInstance(479, typeof(SoupiskaInst));
            Database.AddRows("SELECT distinct sklad FROM lcs.sk_hlavicka WHERE cislo_subjektu in(500)", "sklad,int", new object[] { 40 });
            // Relation 23018 links warehouse 40 with list 800. The next test leaves it out and
            // gets GatWMS022006 (23018).
            Database.AddRelation(23018, 40, 0, 800);
            Datastore master = Datastore.CreateDatastore("sklad,int");
            master.Rows.Add(40);
            Datastore entries = Datastore.CreateDatastore("cislo_objektu,int,zdroj,int,pocet,decimal");
            // Two lines of document 500: 5001 with 2 units and 5002 with 1.
            entries.Rows.Add(5001, 300, 2m);
            entries.Rows.Add(5002, 301, 1m);
            Database.Save(211, 500, 2100, master, entries, false);

            NrsCowley cowley = Host.Call(211, "VystaveniSoupisky", new[] { 500 }, null, null, 2100);

            Database.StoredRecord list = Database.Load(479, Assert.Single(cowley.ResultSet));
            Assert.Equal(40, list.Master.Rows[0]["sklad"]);
            // The entries follow the document's line order with cislo_radky 1 and 2 and typ V, and
            // the list is linked to 500 through 23020.
            Assert.Equal(new[] { "500 5001 1 V", "500 5002 2 V" }, list.Entries.Rows.Cast<DataRow>().Select(r => r["pohyb"] + " " + r["pohyb_polozka"] + " " + r["cislo_radky"] + " " + r["typ"]));
            Assert.True(Linked(23020, list.RecordNumber, 500));
        }

        [Fact]
        public void VystaveniSoupisky_NeedsOneDefaultListOfTheWarehouse()
        {
            Database.AddRows("SELECT distinct sklad FROM lcs.sk_hlavicka WHERE cislo_subjektu in(500)", "sklad,int", new object[] { 40 });

            Host.Call(211, "VystaveniSoupisky", new[] { 500 }, null, null, 2100);

            // Without the 23018 link the error is reported on warehouse 40 ([0/0/40]), and no list
            // is stored.
            Assert.Contains("Error: [0/0/40] GatWMS022006 (23018)", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 479);
        }

        [Theory]
        [InlineData(22538, 22533)]
        [InlineData(22540, 22534)]
        [InlineData(22541, 22535)]
        [InlineData(22542, 22536)]
        [InlineData(22560, 22555)]
        public void CarrierRegisterRecords_AreMadeOnlyInTheirOwnFolder(int classNumber, int folder)
        {
            // Each register class gets an instance with 1 as the second argument. Resetting it
            // throws GatWMS022915, naming the class and its own folder from the data row.
            NrsInstance record = NrsInstance.GetInstance(classNumber, 1);

            Assert.Throws<NrsException>(() => record.Reset());

            Assert.Contains("Error: GatWMS022915 (" + classNumber + ", " + folder + ")", Host.Messages);
        }

        [Fact]
        public void WmsExpediceInst_RefusesShipmentsOfSeveralClasses()
        {
            Database.Store(22388, 80, 22352, new Dictionary<string, object> { ["stav_expedice"] = 10 });
            // Plan 80 links shipment 100 and document 500 through 23122, and the class count query
            // answers 2, so saving the plan throws GatWMS023006 (23122).
            Database.AddRelation(23122, 80, 0, 100);
            Database.AddRelation(23122, 80, 0, 500);
            Database.AddRows("select count(distinct p.cislo_tridy) from lcs.poradace p", "pocet,int", new object[] { 2 });
            NrsInstance plan = NrsInstance.GetInstance(22388);
            plan.Retrieve(80);

            Assert.Throws<NrsException>(() => plan.Update());

            Assert.Contains("Error: GatWMS023006 (23122)", Host.Messages);
        }

        [Fact]
        public void WmsKanbanovaKartaInst_KeepsAnActiveCard()
        {
            // For an active card (aktivni A), deleting only warns GatWMS022451 with its reference
            // K60, and the card remains.
            Database.Store(22393, 60, 22360, new Dictionary<string, object> { ["reference_subjektu"] = "K60", ["aktivni"] = "A" });

            NrsInstance.Delete(22393, 60);

            Assert.Contains("Warning: [22393/22360/60] GatWMS022451 (K60)", Host.Messages);
            Assert.NotNull(Database.Load(22393, 60));
        }

        [Fact]
        public void WmsZpravaInst_DeletingAnExpiredMessageDeletesItsStates()
        {
            // Created 30 hours ago with 24 hours of validity. Deleting it also deletes its states
            // in one statement.
            Database.Store(22323, 60, 22263, new Dictionary<string, object> { ["zprava"] = "Inventura", ["datum_vzniku"] = DateTime.Now.AddHours(-30), ["platnost"] = 24 });

            NrsInstance.Delete(22323, 60);

            Assert.True(Sent("delete from lcs.stav_wms_zpravy_22 where zprava_wms =60"));
            Assert.Null(Database.Load(22323, 60));
        }

        [Fact]
        public void WMSBalikobotSluzbaInst_AnotherCarrierClearsAServiceItDoesNotOffer()
        {
            // For carrier ppl the service lookup answers only service type 1, so NP is not offered
            // by it.
            Database.AddRows("d.reference_subjektu = 'ppl'", "reference_subjektu,string,nazev_subjektu,string,aktivni,string,zruseno,string", new object[] { "1", "PPL Parcel", "A", "N" });
            Database.Store(22532, 90, 22526, new Dictionary<string, object> { ["wms_balikobot"] = 1, ["bb_dopravce"] = "cp", ["bb_service_type"] = "NP" });
            NrsInstance service = NrsInstance.GetInstance(22532);
            service.Retrieve(90);

            service.ChangeItem("bb_dopravce", "ppl");

            // After switching the carrier to ppl, bb_service_type NP is cleared to null.
            Assert.Equal(new object[] { "ppl", DBNull.Value }, new[] { service.Master.Rows[0]["bb_dopravce"], service.Master.Rows[0]["bb_service_type"] });
        }
    }
}
