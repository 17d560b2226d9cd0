using System.Linq;
using System.Xml.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static WMS.Server.Tests.SwiftFormTests;

namespace WMS.Server.Tests
{
    /// <summary>
    /// First steps of 012's Swift forms F22101 … F22141 through WmsClientRequestCwl.WmsClientRequest: each form opened
    /// from FModul's menu (SwiftFormTests' helpers) takes the first step of its flow on data registered for it.
    /// </summary>
    public class SwiftFormStepsTestsB
    {
        public SwiftFormStepsTestsB()
        {
            new SwiftFormTests();
        }

        /// <summary>A further WMS function funkce (standard function stdFce, parameters as XML) that a form opens.</summary>
        private static void Funkce(int funkce, int stdFce, string parametry, string nazev)
        {
            Database.AddRows("s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = " + funkce, "std_fce,int,base_fce,int,parametry,string", new object[] { stdFce, stdFce, parametry });
            Database.AddRows("on cjn.subjekt_cij = f.cislo_subjektu where f.cislo_subjektu = " + funkce, "nazev,string,standardni_funkce,int,parametry,string", new object[] { nazev, stdFce, parametry });
        }

        /// <summary>The lists of a function's tabs (select_0 … select_2), empty unless a test registers their rows.</summary>
        private const string Zalozky = "<select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0>"
            + "<select_1>select l.cislo_nonsubjektu from lcs.wms_polozka_22 l</select_1><select_2>select m.cislo_nonsubjektu from lcs.wms_polozka_22 m</select_2>";

        /// <summary>A function's configured list of source documents (select_podklad) and the two issue slips it lists.</summary>
        private const string SelectPodklad = "<select_podklad>select vy.cislo_subjektu, vy.reference_subjektu from lcs.sk_hlavicka vy</select_podklad>";

        private static void Doklady()
        {
            Database.AddRows("from lcs.sk_hlavicka vy", "cislo_subjektu,int,reference_subjektu,string", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.Store(211, 9001, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VY-1" });
        }

        /// <summary>Rows of a folder's template browse for a selection of records (the include filter the selection sends).</summary>
        private static void Vybrane(int poradac, int sablona, string zaznamy, params object[][] radky) =>
            Database.AddRows("BROWSE FOLDER " + poradac + " TEMPLATE " + sablona + " FILTER 0 AND lcs.sk_hlavicka.cislo_subjektu IN (0" + zaznamy + ")",
                "cislo_subjektu,int,reference_subjektu,string", radky);

        /// <summary>
        /// F22101 (start of picking): the document chosen and then the dispatch position, OK opens the picking function
        /// configured for the document's class with it; a document of another class is refused and the form stays.
        /// </summary>
        [Theory]
        [InlineData(211, "Vychystání výdejky")]
        [InlineData(210, "Funkci lze spustit jen nad výdejkou nebo smlouvou o zápůjčce.")]
        public void F22101_DocumentAndDispatchPositionChosenOkOpensThePickingFunctionOfItsClass(int trida, string vysledek)
        {
            Database.AddRows("where h.cislo_subjektu = 9001", "doklad,string", new object[] { "VY-1" });
            Doklady();
            Database.AddRows("and um.wms_typ = 'E'", "cislo_subjektu,int,reference_subjektu,string", new object[] { 601, "EXP-1" });
            Database.AddRows("JOIN lcs.poradace p on p.cislo_poradace = sh.cislo_poradace WHERE sh.cislo_subjektu = 9001", "cislo_tridy,int", new object[] { trida });
            Funkce(905, 22105, "<p><x>0</x></p>", "Vychystání výdejky");
            Assert.Equal("Výběr dokladů (1-2)", (string)Open(22101, 22101, "<p>" + SelectPodklad
                + "<select_0>select h.reference_subjektu doklad from lcs.sk_hlavicka h where h.cislo_subjektu = :podklad</select_0><funkce_pro_vydejky>905</funkce_pro_vydejky></p>").Attribute("Title"));

            Assert.StartsWith("GatWMS022736", (string)Send("row_selected", "browse", "9001").Attribute("Title"));
            Assert.Contains("VY-1", Attr(Send("row_selected", "browse", "601"), "html_0", "Content"));

            if (trida == 211)
                Assert.Equal(vysledek, (string)Send("button_clicked", "BUT_ok").Attribute("Title"));
            else
            {
                Assert.Equal(vysledek, Assert.Throws<NrsException>(() => Send("button_clicked", "BUT_ok")).Message);
                Assert.NotNull(Send("button_clicked", "BUT_cancel"));
            }
        }

        /// <summary>
        /// F22102 (packing by shipments): the issue slip chosen, linked to its dispatch position and not picked
        /// elsewhere, goes on to the choice of its shipment; a slip without its position is asked about first.
        /// </summary>
        [Theory]
        [InlineData(true, "Title=\"Výběr zásilky (1-1)\"")]
        [InlineData(false, "Text=\"GatWMS022790\"")]
        public void F22102_IssueSlipChosenGoesOnToItsShipment(bool sPozici, string dalsi)
        {
            Doklady();
            Database.AddRows("FROM lcs.zasilka_22 z", "cislo_subjektu,int,reference_subjektu,string", new object[] { 7001, "Z-1" });
            if (sPozici)
                Database.AddRelation(22692, 601, 0, 9001);
            Open(22102, 22102, "<p>" + SelectPodklad + "</p>");

            XElement form = Send("row_selected", "browse", "9001");

            Assert.Contains(dalsi, form.ToString());
        }

        /// <summary>
        /// F22103 (closing shipments): a shipment chosen whose issue slips are not all packed asks first; answering
        /// no leaves the list of shipments.
        /// </summary>
        [Fact]
        public void F22103_ShipmentWithUnpackedIssueSlipsAsksBeforeClosing()
        {
            Database.AddRows("select z.cislo_subjektu, z.reference_subjektu from lcs.zasilka_22 z", "cislo_subjektu,int,reference_subjektu,string", new object[] { 7001, "Z-1" }, new object[] { 7002, "Z-2" });
            Database.AddRows("and vs.cislo_vztaz_subjektu =7001", "souvisejici,int", new object[] { 9002 });
            Open(22103, 22103, "<p><select_0>select z.cislo_subjektu, z.reference_subjektu from lcs.zasilka_22 z</select_0></p>");

            XElement otazka = Send("row_selected", "browse_zasilky", "7001");

            Assert.Equal("GatWMS022556GatWMS022501", (string)otazka.Descendants("Label").Single().Attribute("Text"));
            Assert.Equal("GatWMS022717", Attr(Send("button_clicked", "BUT_no"), "browse_zasilky", "ButtonCustomLabel"));
        }

        /// <summary>
        /// F22104 (packing of returns): issue slips chosen for one delivery address open the document on the first;
        /// a slip for another address is refused and the choice stays.
        /// </summary>
        [Fact]
        public void F22104_IssueSlipsOfOneDeliveryAddressOpenTheDocument()
        {
            Database.AddRows("select vy.reference_subjektu doklad from lcs.sk_hlavicka vy where", "doklad,string", new object[] { "VY-1" });
            Doklady();
            Database.AddRows("WHERE h.cislo_subjektu = 9001", "dodaci_adresa,int,dodaci_adresa_nazev,string,zabaleno,string", new object[] { 50, "Odběratel", "N" });
            Database.AddRows("WHERE h.cislo_subjektu = 9002", "dodaci_adresa,int,dodaci_adresa_nazev,string,zabaleno,string", new object[] { 51, "Jiný", "N" });
            Open(22104, 22104, "<p>" + SelectPodklad + "<select_0>select vy.reference_subjektu doklad from lcs.sk_hlavicka vy where vy.cislo_subjektu = :podklad</select_0>"
                + "<select_1>select vy.cislo_subjektu, vy.reference_subjektu from lcs.sk_hlavicka vy</select_1></p>");

            Send("row_selected", "available", "9001");
            Assert.Contains("GatWMS023077", Assert.Throws<NrsException>(() => Send("row_selected", "available", "9002")).Message);
            XElement form = Send("button_clicked", "BtnSelectedOK");

            Assert.Equal("(VY-1) Funkce", (string)form.Attribute("Title"));
            Assert.Contains("VY-1", Attr(form, "html_0", "Content"));
            Assert.Equal(9001, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["podklad"]);
        }

        /// <summary>
        /// F22106 (receipt from incoming mail): the supplier chosen and then its incoming mail open the new document on the
        /// supplier; mail of another organisation is refused and the choice stays.
        /// </summary>
        [Fact]
        public void F22106_SupplierAndItsIncomingMailOpenTheDocument()
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 301, ClassNumber = 211 });
            Database.AddRows("FROM lcs.organizace o", "cislo_subjektu,int,reference_subjektu,string", new object[] { 50, "ORG-A" }, new object[] { 51, "ORG-B" });
            Vybrane(301, 6, "");
            Vybrane(301, 6, ",'8001'", new object[] { 8001, "DP-1" });
            Vybrane(301, 6, ",'8001','8002'", new object[] { 8001, "DP-1" }, new object[] { 8002, "DP-2" });
            Database.AddRows("BROWSE FOLDER 301 TEMPLATE 6", "cislo_subjektu,int,reference_subjektu,string", new object[] { 8001, "DP-1" }, new object[] { 8002, "DP-2" });
            Database.AddRows("FROM lcs.dosla_posta WHERE cislo_subjektu = 8001", "cislo_organizace,int", new object[] { 50 });
            Database.AddRows("FROM lcs.dosla_posta WHERE cislo_subjektu = 8002", "cislo_organizace,int", new object[] { 51 });
            Assert.Equal("GatWMS022738 (1-2)", (string)Open(22106, 22106, "<p><dodavatel_sablona_poradac>1</dodavatel_sablona_poradac>"
                + "<dosla_posta_sablona_poradac>301</dosla_posta_sablona_poradac><dosla_posta_sablona>6</dosla_posta_sablona></p>").Attribute("Title"));

            Assert.StartsWith("GatWMS022740", (string)Send("row_selected", "browse", "50").Attribute("Title"));
            Send("row_selected", "available", "8001");
            Assert.StartsWith("GatWMS022789", Assert.Throws<NrsException>(() => Send("row_selected", "available", "8002")).Message);
            XElement form = Send("button_clicked", "BtnSelectedOK");

            Assert.Equal("BUT_OK", (string)form.Descendants("Button").First().Attribute("ID"));
            Assert.Equal(50, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["organizace"]);
        }

        /// <summary>
        /// F22107 (receipt check): the receipts chosen, all of one organisation, open the document on it with the
        /// receipts' items tab; a receipt of another organisation is refused.
        /// </summary>
        [Fact]
        public void F22107_ReceiptsOfOneOrganizationOpenTheDocumentWithTheirItems()
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 302, ClassNumber = 210 });
            Vybrane(302, 7, "");
            Vybrane(302, 7, ",'9001'", new object[] { 9001, "PR-1" });
            Vybrane(302, 7, ",'9001','9002'", new object[] { 9001, "PR-1" }, new object[] { 9002, "PR-2" });
            Database.AddRows("BROWSE FOLDER 302 TEMPLATE 7", "cislo_subjektu,int,reference_subjektu,string", new object[] { 9001, "PR-1" }, new object[] { 9002, "PR-2" });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9001", "organizace,int", new object[] { 50 });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9002", "organizace,int", new object[] { 51 });
            Assert.StartsWith("GatWMS022759", (string)Open(22107, 22107, "<p><prijemky_sablona_poradac>302</prijemky_sablona_poradac><prijemky_sablona>7</prijemky_sablona>"
                + "<select_1>select p.cislo_objektu from lcs.sk_polozka p</select_1></p>").Attribute("Title"));

            Send("row_selected", "available", "9001");
            Assert.StartsWith("GatWMS022789", Assert.Throws<NrsException>(() => Send("row_selected", "available", "9002")).Message);
            XElement form = Send("button_clicked", "BtnSelectedOK");

            Assert.Equal(new[] { "GatWMS022675", "GatWMS022588", "GatWMS022676" }, form.Element("TabControl").Elements("Tab").Select(t => (string)t.Attribute("Label")));
            Assert.Equal(50, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["organizace"]);
        }

        /// <summary>
        /// F22105 and F22112, written from their names (the sources hold no screen of theirs; F22105 keeps the
        /// label-stock statics F22111 calls): the function's screen shows its configuration.
        /// </summary>
        [Theory]
        [InlineData(22105)]
        [InlineData(22112)]
        public void F22105_F22112_ShowTheirConfiguration(int funkce)
        {
            XElement form = Open(funkce, funkce, "<p><meziskladovy_prevod>A</meziskladovy_prevod></p>", "Převod");

            Assert.Equal("Převod", (string)form.Attribute("Title"));
            Assert.Contains("<td>meziskladovy_prevod</td><td>A</td>", Attr(form, "Parametry", "Content"));
        }

        /// <summary>
        /// F22111 (picking of kanban requests): the request chosen opens the document with its planned rows for the
        /// request's target; a scanned kanban label is picked against its planned row, an unknown label is refused.
        /// Where the warehouse checks FIFO, a label whose batch has older stock (F22105's label statics) asks first.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void F22111_RequestChosenPlansItsRowsAndAScannedKanbanLabelIsPicked(bool fifo)
        {
            if (fifo)
            {
                Database.Store(151, 40, 0, new System.Collections.Generic.Dictionary<string, object> { ["kontrola_fifo_pri_vydeji"] = "A" });
                Database.AddRows("r.pocet_disp > 0 and uroven.identifikator = @identifikator", "cislo_nonsubjektu,int,sklad,int,zdroj,int,pocet_disp,decimal", new object[] { 800, 40, 500, 1m });
                Database.AddRows("SELECT distinct sarze FROM lcs.stav_sk_rozpad r where r.cislo_nonsubjektu in (800)", "sarze,int", new object[] { 900 });
                Database.AddRows("JOIN lcs.vyrobni_cislo a ON a.cislo_subjektu = @sarze", "reference_subjektu,string", new object[] { "S-0" });
            }
            Database.Store(414, 62, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "CIL-1" });
            Database.AddRows("min(h.cislo_subjektu) AS ekk_pozadavek", "ekk_pozadavek,int,Cil,string", new object[] { 170, "CIL-1" }, new object[] { 171, "CIL-2" });
            Database.AddRows("FROM lcs.ekk_pozadavek_22_hlavicka h JOIN lcs.uda_sk_sklad uda_sklad on uda_sklad.cislo_subjektu = h.zdroj_pozadavku WHERE h.cislo_subjektu = 170",
                "umisteni_cil,int,cil_pozadavku,int,ekk_typ_zdroje,int", new object[] { 62, 41, 5 });
            Database.AddRows("SELECT h.cislo_subjektu pozadavek", "pozadavek,int,zdroj_pozadavku,int,cil_pozadavku,int,umisteni_cil,int,cislo_objektu,int,pocet_baleni,int,zdroj,int,varianta_zbozi,int",
                new object[] { 170, 40, 41, 62, 172, 3, 500, 0 });
            // The new document (the record number after the place's 62), as its items read it.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = 63", "sklad,int,stav,string,wms_funkce,int,operator,int", new object[] { 40, "Z", 22111, 7 });
            Database.AddRows("uroven.identifikator = 'L-1'", "zdroj,int,sklad,int,ekk_typ_zdroje,int,uroven_baleni,int,kanban,string,uroven,int,varianta_zbozi,int", new object[] { 500, 40, 5, 180, "A", 1, 0 });
            Assert.StartsWith("GatWMS023097", (string)Open(22111, 22111).Attribute("Title"));

            Assert.Equal("Funkce pro CIL-1", (string)Send("row_selected", "browse", "170").Attribute("Title"));
            Database.StoredRecord plan = Database.Records.Single(r => r.ClassNumber == 22265);
            Database.AddRows("WHERE p.typ = 'P' and w.cislo_nonsubjektu = " + plan.Master.Rows[0]["wms_doklad"] + " and p.zdroj = 500",
                "cislo_nonsubjektu,int,pocet_zbyva,decimal,pocet_real,decimal,varianta_zbozi,int", new object[] { plan.RecordNumber, 3m, 0m, 0 });
            Assert.StartsWith("GatWMS023100", Assert.Throws<NrsException>(() => Send("code_scanned", "input_box", "X-9")).Message);
            XElement otazka = Send("code_scanned", "input_box", "L-1");
            if (fifo)
            {
                Assert.EndsWith("GatWMS023111", (string)otazka.Descendants("Label").Single().Attribute("Text"));
                Send("button_clicked", "BUT_yes");
            }

            Database.StoredRecord vychystano = Database.Records.Single(r => r.ClassNumber == 22265 && (string)r.Master.Rows[0]["typ"] == "T");
            Assert.Equal(new[] { 1m, 1m, 3m }, new[] { vychystano.Master.Rows[0]["pocet"], Database.Load(22265, plan.RecordNumber).Master.Rows[0]["pocet"], plan.Master.Rows[0]["pocet_plan"] }.Select(System.Convert.ToDecimal));
            Assert.Contains(Database.Relations, r => r.Relation == 24100 && r.Record == vychystano.RecordNumber && r.Related == 180);
        }

        /// <summary>
        /// F22113 (issue on a service order): the service order chosen opens the issue document on it; an order whose
        /// items were already issued is refused.
        /// </summary>
        [Theory]
        [InlineData(0, "(ZAK-1) Funkce")]
        [InlineData(1, "GatWMS023117 (ZAK-1)")]
        public void F22113_ServiceOrderChosenOpensTheIssueOnIt(int vydano, string vysledek)
        {
            Database.Store(20365, 7100, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "ZAK-1" });
            Database.AddRows("from lcs.ino_srvszak_hlavicka zak", "cislo_subjektu,int,reference_subjektu,string", new object[] { 7100, "ZAK-1" }, new object[] { 7101, "ZAK-2" });
            Database.AddRows("select count(*) from lcs.ino_srvszak_polozka where cislo_subjektu = 7100", "pocet,int", new object[] { vydano });
            Open(22113, 22113, "<p><podklad>20365</podklad><select_podklad>select zak.cislo_subjektu, zak.reference_subjektu from lcs.ino_srvszak_hlavicka zak</select_podklad></p>");

            if (vydano == 0)
                Assert.Equal(vysledek, (string)Send("row_selected", "browse", "7100").Attribute("Title"));
            else
                Assert.EndsWith(vysledek, Assert.Throws<NrsException>(() => Send("row_selected", "browse", "7100")).Message);
        }

        /// <summary>
        /// F22114 (check of semi-products on a cart): the cart chosen opens the check; a batch scanned from the cart's list
        /// shows its goods and offers its quantity to confirm, a batch not on the cart is refused.
        /// </summary>
        [Fact]
        public void F22114_CartChosenAndABatchOnItOffersItsQuantity()
        {
            Database.Store(414, 65, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VOZ-1" });
            Database.AddRows("AS 'Reference', m.nazev_subjektu AS 'Název'", "cislo_subjektu,int,Reference,string", new object[] { 65, "VOZ-1" }, new object[] { 66, "VOZ-2" });
            Database.AddRows("AND p.umisteni = 65", "cislo_objektu,int,Šarže,string,VČ,string,Počet,decimal", new object[] { 310, "B-1", null, 4m });
            Database.AddRows("WHERE p.cislo_objektu = 310", "zdroj,int,pocet,decimal,kks_refer,string,kks_nazev,string,vyrobni_cislo,int,vyrobek,int", new object[] { 500, 4m, "K-1", "Kolo", 0, 0 });
            Assert.StartsWith("GatWMS023119", (string)Open(22114, 22114).Attribute("Title"));
            Assert.Equal("(VOZ-1) Funkce", (string)Send("row_selected", "browse", "65").Attribute("Title"));

            Assert.StartsWith("GatWMS023125", Assert.Throws<NrsException>(() => Send("code_scanned", "input_identifikator", "B-9")).Message);
            XElement form = Send("code_scanned", "input_identifikator", "B-1");

            Assert.Equal("K-1 : Kolo", (string)form.Descendants("Label").Single(l => (string)l.Attribute("Bold") == "True").Attribute("Text"));
            Assert.Equal(new[] { "4", "BUT_ok" }, new[] { Attr(form, "input_pocet", "Text"), (string)form.Attribute("FocusedObject") });
        }

        /// <summary>
        /// F22115 (picking at the customer), set up for direct picking (no lines tab): the goods scanned are looked up among
        /// the reservations of its first tab and asked for the picked quantity and the put-aside position; goods without a
        /// reservation there are refused and the form stays.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void F22115_DirectPickingScannedGoodsAsksForTheQuantityOfItsReservation(bool rezervovano)
        {
            Database.AddRows("FROM lcs.wms_get_zbozi_22 a", "zbozi,int,zdroj_refer,string", new object[] { 500, "K-1" });
            if (!rezervovano)
                Database.AddRows("where p.zdroj =500", "cislo_subjektu,int,reference_subjektu,string,_zdroj,int");
            Database.AddRows("from lcs.sk_hlavicka rz", "cislo_subjektu,int,reference_subjektu,string,_zdroj,int", new object[] { 180, "REZ-1", 500 });
            Database.AddRows("WHERE p.pocet_jednotka > 0 and h.cislo_subjektu = 180", "cislo_objektu,int,zdroj,int,kks_refer,string,kks_nazev,string,pocet_jednotka,decimal,mj,int,rezervace_refer,string,zakazka,int",
                new object[] { 181, 500, "K-1", "Kolo", 2m, 11, "REZ-1", 7300 });
            Assert.Equal("Vychystání", (string)Open(22115, 22115, "<p><zalozka_0>Rezervace</zalozka_0><select_0>select rz.cislo_subjektu, rz.reference_subjektu, p.zdroj as '_zdroj' "
                + "from lcs.sk_hlavicka rz join lcs.sk_polozka p on p.cislo_subjektu = rz.cislo_subjektu</select_0></p>").Attribute("Title"));

            if (rezervovano)
            {
                XElement dotaz = Send("code_scanned", "input_box", "K-1");
                Assert.Equal(new[] { "GatWMS023286", "_EditPozice", "2" }, new[] { (string)dotaz.Attribute("Title"), (string)dotaz.Attribute("FocusedObject"), Attr(dotaz, "_EditPocet", "Text") });
            }
            else
            {
                Assert.StartsWith("GatWMS023131", Assert.Throws<NrsException>(() => Send("code_scanned", "input_box", "K-1")).Message);
                Assert.Contains("REZ-1", Send("tab_changed", "0").ToString());
            }
        }

        /// <summary>
        /// F22116 (stock-taking of a warehouse): the stock-taking chosen opens the count on its warehouse; goods scanned that
        /// the warehouse does not know open the goods choice with a warning, and closing it returns to the count.
        /// </summary>
        [Fact]
        public void F22116_StockTakingChosenOpensTheCountOnItsWarehouse()
        {
            Database.Store(455, 45, 0, new System.Collections.Generic.Dictionary<string, object> { ["sklad"] = 41 });
            Database.Store(151, 41, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "SKL-2" });
            Database.AddRows("FROM lcs.inventura_hlavicka inv", "cislo_subjektu,int,Inventura,string", new object[] { 45, "INV-1" }, new object[] { 44, "INV-0" });
            Assert.Equal("Výběr invnetury (1-2)", (string)Open(22116, 22116).Attribute("Title"));
            Assert.Equal("Inventura skladu SKL-2", (string)Send("row_selected", "browse", "45").Attribute("Title"));

            XElement volba = Send("code_scanned", "input_box", "X-9");

            Assert.Equal(new[] { "GatWMS022782 (0)", "Warning" }, new[] { (string)volba.Attribute("Title"), (string)volba.Attribute("Audio") });
            Assert.Equal("Inventura skladu SKL-2", (string)Send("form_closed", "").Attribute("Title"));
            Assert.Equal(41, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["sklad"]);
        }

        /// <summary>
        /// F22117 (stocking-in check of a position): the position chosen opens its check; where the position has an open
        /// check of the function already, that one goes on with its scanned items (both said as warnings).
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void F22117_PositionChosenOpensItsCheck(bool rozpracovano)
        {
            Database.Store(414, 61, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "P-01" });
            Database.AddRows("FROM lcs.misto m JOIN lcs.nf_wms_dostupne_sklady_22(7) s", "cislo_subjektu,int,pozice,string", new object[] { 61, "P-01" }, new object[] { 62, "P-02" });
            if (rozpracovano)
            {
                Database.Store(22264, 58, 22163, new System.Collections.Generic.Dictionary<string, object> { ["wms_funkce"] = 22117, ["stav"] = "Z", ["umisteni_1"] = 61, ["sklad"] = 40, ["operator"] = 7 });
                Database.AddRows("AND isnull(d.umisteni_1,0) = isnull(61,0)", "cislo_nonsubjektu,int", new object[] { 58 });
                Database.AddRows("k.cislo_nonsubjektu from lcs.wms_polozka_22 k", "cislo_nonsubjektu,int,zbozi,string", new object[] { 59, "K-1" });
            }
            Assert.StartsWith("GatWMS022783", (string)Open(22117, 22117, "<p><select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0>"
                + "<select_1>select 1 from lcs.misto</select_1><select_2>select 2 from lcs.misto</select_2></p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "61");

            Assert.Equal("(P-01) Funkce", (string)form.Attribute("Title"));
            Assert.Equal(new[] { "GatWMS022588", "GatWMS022576", "GatWMS000019" }, form.Element("TabControl").Elements("Tab").Select(t => (string)t.Attribute("Label")));
            Assert.Equal(rozpracovano, Host.Messages.Contains("Warning: GatWMS023153") && Host.Messages.Contains("Warning: GatWMS023023"));
            Assert.Equal(rozpracovano, Database.Records.Single(r => r.ClassNumber == 22264).RecordNumber == 58);
        }

        /// <summary>
        /// F22118 (receipt check against a cumulated document): the cumulated document chosen opens the count, whose new
        /// document is linked to it (relation 24716, written by SQL).
        /// </summary>
        [Fact]
        public void F22118_CumulatedDocumentChosenOpensTheCountLinkedToIt()
        {
            Database.AddRows("WHERE d.stav = 'Z' and f.standardni_funkce = 22120", "cislo_nonsubjektu,int,Sklad,string", new object[] { 90, "SKL-1" }, new object[] { 91, "SKL-1" });
            Assert.Equal("Výběr kumulovaného dokladu (1-2)", (string)Open(22118, 22118, "<p><select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0></p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "90");

            Assert.StartsWith("Funkce: ", (string)form.Attribute("Title"));
            int doklad = Database.Records.Single(r => r.ClassNumber == 22264).RecordNumber;
            Assert.Contains("insert into lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(24716, 90, " + doklad + ")", Database.Statements);
        }

        /// <summary>
        /// F22119 (stock of goods and its positions): scanned goods find their stock record in the warehouse, shown in the
        /// info tab, and the function button (changing the default position) becomes usable.
        /// </summary>
        [Fact]
        public void F22119_ScannedGoodsShowTheirStockRecord()
        {
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 23439, ClassNumber = 195, Name = "Změna pozice" });
            Database.AddRows("isnull(a.zdroj_refer,'') ='K-1'", "cislo_nonsubjektu,int,zbozi,string", new object[] { 700, "K-1" });
            Database.AddRows("FROM lcs.stav_sk ss JOIN lcs.wms_get_zbozi_22 a", "cislo_nonsubjektu,int,zbozi,string", new object[] { 700, "K-1" }, new object[] { 701, "K-2" });
            Database.AddRows("where s.cislo_nonsubjektu = 700", "pozice,string", new object[] { "P-01" });
            Assert.Equal("False", Attr(Open(22119, 22119, "<p><select_0>select s.pozice from lcs.stav_sk s where s.cislo_nonsubjektu = :subjekt</select_0></p>"), "BUT_funkce", "Enabled"));

            XElement form = Send("code_scanned", "input_box", "K-1");

            Assert.Equal("Funkce: K-1", (string)form.Attribute("Title"));
            Assert.Contains("P-01", Attr(form, "html_0", "Content"));
            Assert.Null(Attr(form, "BUT_funkce", "Enabled"));
        }

        /// <summary>
        /// F22120 (receipt by plan): an introduced plan document chosen from the list opens with its configured tabs.
        /// </summary>
        [Fact]
        public void F22120_IntroducedDocumentChosenOpensWithItsTabs()
        {
            Database.Store(22264, 95, 22163, new System.Collections.Generic.Dictionary<string, object> { ["wms_funkce"] = 22120, ["stav"] = "Z", ["sklad"] = 40, ["operator"] = 7,
                ["datum_vzniku"] = new System.DateTime(2024, 5, 6, 7, 8, 0) });
            Database.AddRows("WHERE d.stav = 'Z' AND d.wms_funkce = 22120", "cislo,int,doklad,string", new object[] { 95, "PL-1" });
            Database.AddRows("k.zbozi from lcs.wms_polozka_22 k", "cislo_nonsubjektu,int,zbozi,string", new object[] { 96, "K-1" });
            Assert.StartsWith("GatWMS022762", (string)Open(22120, 22120, "<p><zalozka_1>Položky</zalozka_1><select_1>select k.cislo_nonsubjektu, k.zbozi from lcs.wms_polozka_22 k</select_1></p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "95");

            Assert.Equal("Funkce: 06.05.2024 07:08", (string)form.Attribute("Title"));
            Assert.Equal("Položky", (string)form.Element("TabControl").Element("Tab").Attribute("Label"));
            Assert.Contains("K-1", form.Descendants("Browse").Single().ToString());
        }

        /// <summary>
        /// F22121 (repacking a pallet on receipt): the batch chosen opens its repacking with the quantity left to split into
        /// the goods' prescribed packaging; a batch no longer in stock is refused.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void F22121_BatchChosenOpensItsRepackingIntoThePrescribedPackaging(bool naSklade)
        {
            Database.Store(161, 1610, 0, new System.Collections.Generic.Dictionary<string, object> { ["zdroj"] = 500, ["reference_subjektu"] = "S-1" });
            Database.Store(343, 500, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "K-1", ["nazev_subjektu"] = "Kolo" });
            Database.AddRows("FROM lcs.vyrobni_cislo s JOIN lcs.uda_vyrobni_cislo uda", "cislo_subjektu,int,Sarze,string", new object[] { 1610, "S-1" }, new object[] { 1611, "S-2" });
            if (naSklade)
                Database.AddRows("from lcs.stav_sk_rozpad where pocet_stav > 0 and sarze = 1610", "pocet_stav,decimal,uz_id1,int,obchodni_pripad,int", new object[] { 10m, 0, 7300 });
            Database.AddRows("where sarze.cislo_subjektu = 1610", "prebal_pri_predepsany_obal,int,prebal_pri_predepsany_pocet,decimal", new object[] { 520, 4m });
            Open(22121, 22121, "<p><select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0></p>");

            if (naSklade)
            {
                XElement form = Send("row_selected", "browse", "1610");
                Assert.Equal(new[] { "(S-1) Funkce", "ZBOŽÍ: K-1 - Kolo", "Zbývá rozdělit 10 mj po 4 mj do 3 obalů." },
                    new[] { (string)form.Attribute("Title"), Attr(form, "zbozi", "Text"), Attr(form, "nazev", "Text") });
            }
            else
                Assert.StartsWith("Zadaná šarže 'S-1' není stavem na rozpadech.", Assert.Throws<NrsException>(() => Send("row_selected", "browse", "1610")).Message);
        }

        /// <summary>
        /// F22122 (moving pallets): the question of a high-lift truck answered no (and no truck pairing) opens the move
        /// with its moved and to-store tabs, the document noting the ground truck (round 0).
        /// </summary>
        [Fact]
        public void F22122_NoHighLiftTruckOpensTheMoveOnTheGroundTruck()
        {
            Assert.Equal("Je použit vysokozdvižný vozík?", (string)Open(22122, 22122, "<p><select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0></p>").Descendants("Label").Single().Attribute("Text"));

            XElement form = Send("button_clicked", "BUT_no");

            Assert.Equal(new[] { "Přesunuto", "K zaskladnění" }, form.Element("TabControl").Elements("Tab").Select(t => (string)t.Attribute("Label")));
            Assert.Equal("input_baleni", (string)form.Attribute("FocusedObject"));
            Assert.Equal(0, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["kolo"]);
        }

        /// <summary>
        /// F22123 (inner packagings of a package): the package chosen shows its goods, outer packaging and first inner
        /// packaging with its count; a batch whose order cannot be found is refused.
        /// </summary>
        [Theory]
        [InlineData(22351)]
        [InlineData(161)]
        public void F22123_PackageChosenShowsItsPackagings(int trida)
        {
            Database.Store(trida, 7600, 0, new System.Collections.Generic.Dictionary<string, object> { ["nazev_subjektu"] = "PAL-1", ["zakazka"] = 7300 });
            Database.AddRows("FROM lcs.wms_ixvaria_baleni_rozpad", "cislo_subjektu,int,Baleni,string", new object[] { 7600, "PAL-1" }, new object[] { 7601, "PAL-2" });
            Database.AddRows("where z.cislo_subjektu = @baleni", "zbozi_refer,string,zbozi_nazev,string,vnejsi_obal_refer,string,vnejsi_obal_nazev,string", new object[] { "K-1", "Kolo", "EUR", "Paleta" });
            Database.AddRows("WHERE p.wms_zasilka = 7600", "cislo_nonsubjektu,int,Obal,string", new object[] { 7700, "KRAB" });
            Database.AddRows("WHERE p.cislo_nonsubjektu = @polozka", "vnitrni_obal_refer,string,vnitrni_obal_nazev,string,pocet,decimal", new object[] { "KRAB", "Krabice", 6m });
            Assert.Equal("Výběr balení (1-2)", (string)Open(22123, 22123).Attribute("Title"));

            if (trida == 22351)
            {
                XElement form = Send("row_selected", "browse", "7600");
                Assert.Equal(new[] { "(PAL-1)Funkce", "ZBOŽÍ: K-1: Kolo", "KRAB: Krabice", "6" },
                    new[] { (string)form.Attribute("Title"), Attr(form, "zbozi_refer", "Text"), Attr(form, "vnitrni_obal", "Text"), Attr(form, "input_pocet", "Text") });
            }
            else
                Assert.StartsWith("[161/0/7600] K balení se nepodařilo dohledat zakázku.", Assert.Throws<NrsException>(() => Send("row_selected", "browse", "7600")).Message);
        }

        /// <summary>
        /// F22124 (storing packages for sale): scanned goods lying on the warehouse's receiving position offer their
        /// quantity and the position to store them to; goods not lying there are refused.
        /// </summary>
        [Theory]
        [InlineData(5)]
        [InlineData(0)]
        public void F22124_ScannedGoodsOnTheReceivingPositionOfferTheirQuantity(int naPrijmu)
        {
            Database.Store(195, 700, 0, new System.Collections.Generic.Dictionary<string, object> { ["zdroj"] = 500, ["sklad"] = 40 });
            Database.Store(343, 500, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "K-1", ["nazev_subjektu"] = "Kolo" });
            Database.Store(151, 40, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "SKL-1" });
            Database.AddRows("isnull(kks.reference_subjektu,'') ='K-1'", "cislo_nonsubjektu,int,Zbozi,string", new object[] { 700, "K-1" });
            Database.AddRows("where r.stav_skladu = 700 and r.umisteni = sklad.implicitni_umisteni", "pocet,decimal", new object[] { (decimal)naPrijmu });
            Open(22124, 22124);

            if (naPrijmu > 0)
            {
                XElement form = Send("code_scanned", "input_zbozi", "K-1");
                Assert.Equal(new[] { "SKL-1: Kolo", "5" }, new[] { Attr(form, "zbozi", "Text"), Attr(form, "input_pocet", "Placeholder") });
            }
            else
                Assert.StartsWith("[195/0/700] Zboží K-1 - Kolo není stavem na příjmové pozici.", Assert.Throws<NrsException>(() => Send("code_scanned", "input_zbozi", "K-1")).Message);
        }

        /// <summary>
        /// F22125 (picking orders onto a picking area): for internal orders the picking area is chosen first, then the
        /// orders of the warehouse not yet on an open picking.
        /// </summary>
        [Fact]
        public void F22125_PickingAreaChosenOffersTheOrdersToPick()
        {
            Database.AddRows("AND vp.pouze_objednavky = 'N'", "cislo_subjektu,int,Plocha,string", new object[] { 80, "PL-A" }, new object[] { 81, "PL-B" });
            Database.AddRows("FROM lcs.zakazka z JOIN lcs.sk_hlavicka h", "cislo_subjektu,int,ID,string", new object[] { 7300, "ZAK-7" });
            Assert.Equal("Výběr vychystávací plochy (1-2)", (string)Open(22125, 22125, "<p><podklad>111</podklad></p>").Attribute("Title"));

            XElement vyber = Send("row_selected", "browse", "80");

            Assert.StartsWith("GatWMS023065", (string)vyber.Attribute("Title"));
            Assert.Contains("ZAK-7", vyber.ToString());
        }

        /// <summary>
        /// F22126 (extra stock-taking of positions): the stock-taking chosen opens the count on its warehouse; goods read
        /// before a position are refused, a position of the warehouse read is shown to count on.
        /// </summary>
        [Fact]
        public void F22126_StockTakingChosenThenAPositionReadToCountOn()
        {
            Database.Store(455, 45, 0, new System.Collections.Generic.Dictionary<string, object> { ["sklad"] = 41 });
            Database.Store(151, 41, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "SKL-2" });
            Database.Store(414, 61, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "P-01" });
            Database.AddRows("from lcs.inventura_hlavicka inv", "cislo_subjektu,int,Inventura,string", new object[] { 45, "INV-1" }, new object[] { 44, "INV-0" });
            Database.AddRows("select m.cislo_subjektu from lcs.misto m where m.sklad = 41 and m.reference_subjektu = 'P-01'", "cislo_subjektu,int", new object[] { 61 });
            Assert.Equal("Výběr invnetury (1-2)", (string)Open(22126, 22126, "<p><select_podklad>select inv.cislo_subjektu, inv.reference_subjektu from lcs.inventura_hlavicka inv</select_podklad>"
                + "<select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0><select_1>select n.cislo_nonsubjektu from lcs.wms_polozka_22 n</select_1></p>").Attribute("Title"));
            Assert.Equal("Funkce: SKL-2", (string)Send("row_selected", "browse", "45").Attribute("Title"));

            Assert.Equal("Nejdříve je třeba načíst pozici.", Assert.Throws<NrsException>(() => Send("code_scanned", "input_box", "K-1")).Message);
            XElement form = Send("code_scanned", "input_box", "P-01");

            Assert.Equal("Pozice: P-01", Attr(form, "radek", "Text"));
        }

        /// <summary>
        /// F22127 (shipments onto an expedition): without a transport-type filter the document opens at once; a scanned
        /// shipment ready for expedition is added to it, the same shipment again is refused.
        /// </summary>
        [Fact]
        public void F22127_ScannedShipmentIsAddedOnce()
        {
            Database.Store(22351, 7001, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "Z-1" });
            Database.AddRows("FROM lcs.wms_zasilka_22 z LEFT OUTER JOIN lcs.subjekty dp", "cislo_subjektu,int,zasilka,string", new object[] { 7001, "Z-1" });
            XElement form = Open(22127, 22127, "<p><select_0>select k.cislo_nonsubjektu from lcs.wms_polozka_22 k</select_0></p>");
            Assert.Equal("input_box", (string)form.Descendants("Input").Single().Attribute("ID"));

            Send("code_scanned", "input_box", "Z-1");

            int doklad = Database.Records.Single(r => r.ClassNumber == 22264).RecordNumber;
            Assert.Contains(Database.Relations, r => r.Relation == (int)Noris.Repo.ClsRel.wmsDokladPodrizenWmsDoklad && r.Record == 7001 && r.Related == doklad);
            Assert.StartsWith("GatWMS022817 (Z-1)", Assert.Throws<NrsException>(() => Send("code_scanned", "input_box", "Z-1")).Message);
        }

        /// <summary>
        /// F22128 (packing issue slips onto pallets): the issue slip chosen is checked and asks for its first pallet; a slip
        /// whose item has no packing instruction is refused.
        /// </summary>
        [Theory]
        [InlineData(7)]
        [InlineData(0)]
        public void F22128_IssueSlipChosenAsksForItsFirstPallet(int predpis)
        {
            Database.Store(211, 9001, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VY-1" });
            Database.AddRows("AND h.uzivatelsky_stav = '10'", "cislo_subjektu,int,Reference,string", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.AddRows("WHERE h.cislo_subjektu = 9001", "stav,string,uzivatelsky_stav,string,zdroj,int,pocet,decimal,reference_subjektu,string,crossscan,string,balici_predpis,int",
                new object[] { "0", "10", 500, 4m, "K-1", "A", predpis });
            // The slip's EDI labels: two box labels (KLT) on one pallet label (GLT), none read yet.
            Database.AddRows("AND klt.uroven = 'K'", "pocet_klt,int,nacteno_klt,int", new object[] { 2, 0 });
            Database.AddRows("AND e.uroven = 'P'", "celkem,int,nacteno,int", new object[] { 1, 0 });
            Assert.Equal("Výběr výdejky (1-2)", (string)Open(22128, 22128, "<p><pocet_kopii_formular_4913>0</pocet_kopii_formular_4913></p>").Attribute("Title"));

            if (predpis > 0)
                Assert.Contains("První paletová jednotka pro VY-1", Send("row_selected", "browse", "9001").ToString());
            else
                Assert.Equal("[211/0/9001] Na položce výdejky 'VY-1' není zadán balicí předpis.", Assert.Throws<NrsException>(() => Send("row_selected", "browse", "9001")).Message);
        }

        /// <summary>
        /// F22129 (loading an EDI shipment): the shipment chosen is marked as being loaded (state 14) and opens with its
        /// loaded and to-load pallets; a pallet typed instead of scanned is refused.
        /// </summary>
        [Fact]
        public void F22129_ShipmentChosenIsBeingLoaded()
        {
            Database.Store(22526, 850, 0, new System.Collections.Generic.Dictionary<string, object> { ["stav"] = "12", ["reference_subjektu"] = "EX-1" });
            Database.AddRows("FROM lcs.edi_zasilka_22 zasilka", "cislo_subjektu,int,Reference,string", new object[] { 850, "EX-1" }, new object[] { 851, "EX-2" });
            Database.AddRows("i.reference_subjektu zasilka from lcs.edi_zasilka_22 i", "zasilka,string", new object[] { "EX-1" });
            Database.AddRows("p.paleta from lcs.edi_etiketa_22 p", "cislo_subjektu,int,paleta,string", new object[] { 880, "GLT-1" });
            Assert.Equal("Výběr expediční zásilky (1-2)", (string)Open(22129, 22129, "<p><select_0>select i.reference_subjektu zasilka from lcs.edi_zasilka_22 i</select_0>"
                + "<select_1>select n.cislo_subjektu from lcs.edi_etiketa_22 n</select_1><select_2>select p.cislo_subjektu, p.paleta from lcs.edi_etiketa_22 p</select_2></p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "850");

            Assert.Equal(new[] { "Info", "Naloženo (0)", "K naložení (1)" }, form.Element("TabControl").Elements("Tab").Select(t => (string)t.Attribute("Label")));
            Assert.Equal("14", Database.Load(22526, 850).Master.Rows[0]["stav"]);
            Assert.Equal("Balení musí být načteno z čárového kódu.", Assert.Throws<NrsException>(() => Send("input_changed", "input_box", null, "input_box", "GLT-1")).Message);
        }

        /// <summary>
        /// F22130 (picking components for a production order): the order chosen opens its picking, the document linked to it.
        /// </summary>
        [Fact]
        public void F22130_ProductionOrderChosenOpensItsPicking()
        {
            Database.Store(1188, 3000, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VP-1" });
            Database.AddRows("FROM lcs.product_order_poradi_view po", "cislo_subjektu,int,VP,string", new object[] { 3000, "VP-1" }, new object[] { 3001, "VP-2" });
            Assert.Equal("Výběr VP (1-2)", (string)Open(22130, 22130, "<p>" + Zalozky + "</p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "3000");

            Assert.Equal("Funkce: VP-1", (string)form.Attribute("Title"));
            int doklad = Database.Records.Single(r => r.ClassNumber == 22264).RecordNumber;
            Assert.Contains(Database.Relations, r => r.Relation == (int)Noris.Repo.ClsRel.wmsDokladVyrobniPrikaz_EM && r.Record == 3000 && r.Related == doklad);
        }

        /// <summary>
        /// F22131 (weighing cages): a scanned cage of an order shows its order, supplier and packaging and asks for its
        /// weight; packaging read before a cage is refused.
        /// </summary>
        [Fact]
        public void F22131_ScannedCageAsksForItsWeight()
        {
            Database.AddRows("isnull(z.reference_subjektu,'') ='KL-1'", "cislo_subjektu,int,Klec,string", new object[] { 7500, "KL-1" });
            Database.AddRows("left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24878 and vs.cislo_vztaz_subjektu = z.cislo_subjektu where z.cislo_subjektu = @baleni",
                "stav_zasilky,int,obal,int,objednavka,int,dodavatel,int", new object[] { 10, 520, 9100, 50 });
            Database.AddRows("join lcs.organizace o on o.cislo_subjektu = z.dodavatel where z.cislo_subjektu = @baleni",
                "baleni_refer,string,obal,int,hmotnost,decimal,obal_refer,string,obal_nazev,string,objednavka_refer,string,dodavatel_nazev,string", new object[] { "KL-1", 520, 0m, "BOX", "Klec", "OBJ-1", "Dodavatel A" });
            Open(22131, 22131);

            Assert.Equal("Není zadán dodavatel.", Assert.Throws<NrsException>(() => Send("input_changed", "input_obal", null, "input_obal", "BOX")).Message);
            XElement form = Send("code_scanned", "input_klec", "KL-1");

            Assert.Equal(new[] { "KL-1", "BOX", "input_hmotnost" }, new[] { Attr(form, "input_klec", "Text"), Attr(form, "input_obal", "Text"), (string)form.Attribute("FocusedObject") });
            Assert.Contains("Dodavatel A", form.ToString());
        }

        /// <summary>
        /// F22132 (recording work on production orders): the order, its activity and the workers are chosen in turn; hours
        /// left empty open the choice of hours (FVyberHodin), hours not positive are refused.
        /// </summary>
        [Fact]
        public void F22132_OrderActivityAndWorkersChosenThenTheHours()
        {
            Database.AddRows("vp.cislo_subjektu, vp.reference_subjektu from lcs.vyrobni_prikaz vp", "cislo_subjektu,int,vp,string", new object[] { 3000, "VP-1" }, new object[] { 3001, "VP-2" });
            Database.AddRows("c.cislo_subjektu, c.reference_subjektu from lcs.cinnost c", "cislo_subjektu,int,cinnost,string", new object[] { 60, "Lisování" }, new object[] { 61, "Balení" });
            Database.AddRows("z.cislo_subjektu, z.prijmeni from lcs.zamestnanci z", "cislo_subjektu,int,prijmeni,string", new object[] { 70, "Novák" }, new object[] { 71, "Dvořák" });
            Assert.Equal("Výběr výr. příkazu (1-2)", (string)Open(22132, 22132, "<p><select_0>select z.cislo_subjektu, z.prijmeni from lcs.zamestnanci z</select_0>"
                + "<select_1>select c.cislo_subjektu, c.reference_subjektu from lcs.cinnost c</select_1><select_2>select vp.cislo_subjektu, vp.reference_subjektu from lcs.vyrobni_prikaz vp</select_2></p>").Attribute("Title"));

            Assert.Equal("Výběr činnosti (1-2)", (string)Send("row_selected", "browse", "3000").Attribute("Title"));
            Assert.StartsWith("Výběr zaměstnance", (string)Send("row_selected", "browse", "60").Attribute("Title"));
            Send("row_selected", "available", "70");
            Assert.Equal("input_pocet", (string)Send("button_clicked", "BtnSelectedOK").Attribute("FocusedObject"));

            Assert.Equal("Počet hodin musí být kladné číslo.", Assert.Throws<NrsException>(() => Send("input_changed", "input_pocet", null, "input_pocet", "-1")).Message);
            Assert.Equal("Počet hodin", (string)Send("input_changed", "input_pocet", null, "input_pocet", "").Attribute("Title"));
            XElement form = Send("row_selected", "hodiny", "1.50");

            Assert.Equal(new[] { "1.5", "input_smena" }, new[] { Attr(form, "input_pocet", "Text"), (string)form.Attribute("FocusedObject") });
        }

        /// <summary>
        /// F22133 (a worker's recorded hours): the worker chosen shows the day's recorded work and its total hours.
        /// </summary>
        [Fact]
        public void F22133_WorkerChosenShowsTheDaysHours()
        {
            Database.Store(1100, 70, 0, new System.Collections.Generic.Dictionary<string, object> { ["nazev_subjektu"] = "Novák Jan" });
            Database.AddRows("z.cislo_subjektu, z.prijmeni from lcs.zamestnanci z", "cislo_subjektu,int,prijmeni,string", new object[] { 70, "Novák" }, new object[] { 71, "Dvořák" });
            Database.AddRows("AND DATEDIFF(day,", "cislo_nonsubjektu,int,Cinnost,string,Hodiny,decimal", new object[] { 1, "Lisování", 4m }, new object[] { 2, "Balení", 3.5m });
            Assert.Equal("Výběr zaměstnance (1-2)", (string)Open(22133, 22133, "<p><select_0>select z.cislo_subjektu, z.prijmeni from lcs.zamestnanci z</select_0></p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "70");

            Assert.Contains("Počet hodin celkem: 7.5", form.ToString());
            Assert.Contains("Novák Jan", form.ToString());
        }

        /// <summary>
        /// F22134 (basic assembly, Opal): the production order the user works on opens its output on the order's warehouse;
        /// an order of another warehouse is refused; a package typed instead of scanned is refused.
        /// </summary>
        [Theory]
        [InlineData(40)]
        [InlineData(41)]
        public void F22134_TheUsersProductionOrderOpensItsOutput(int skladVp)
        {
            Database.Store(1188, 3000, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VP-1" });
            Database.AddRelation((int)Noris.Repo.PrgCodeEnum.R_EXTSTORAGE_ACTIVEWMSPO, 7, 0, 3000);
            Database.AddRows("where po.cislo_subjektu = 3000", "stock,int,source,int,sledovat_sarze,string", new object[] { skladVp, 500, "N" });

            if (skladVp == 40)
            {
                Assert.Equal("Funkce: VP-1", (string)Open(22134, 22134, "<p>" + Zalozky + "</p>").Attribute("Title"));
                Assert.Equal("Balení musí být načteno z čárového kódu.", Assert.Throws<NrsException>(() => Send("input_changed", "input_baleni", null, "input_baleni", "PAL-1")).Message);
            }
            else
                Assert.Contains("VP VP-1: Sklad pro odvedení", Assert.Throws<NrsException>(() => Open(22134, 22134, "<p>" + Zalozky + "</p>")).Message);
        }

        /// <summary>
        /// F22135 (releasing packages, Cyvelin): a scanned package shows its goods and offers release without or with
        /// defects; the defects choice lists the configured defects.
        /// </summary>
        [Fact]
        public void F22135_ScannedPackageOffersItsReleaseAndTheDefects()
        {
            Database.AddRows("where b.reference_subjektu ='PAL-1'", "cislo_subjektu,int,baleni,string", new object[] { 7600, "PAL-1" });
            Database.AddRows("b.reference_subjektu from lcs.wms_zasilka_22 b", "cislo_subjektu,int,baleni,string", new object[] { 7600, "PAL-1" }, new object[] { 7601, "PAL-2" });
            Database.AddRows("where wz.cislo_subjektu = 7600", "id,string,refer,string,nazev,string", new object[] { "PAL-1", "K-1", "Kolo" });
            Database.AddRows("n.reference_subjektu from lcs.neshoda_22 n", "cislo_subjektu,int,neshoda,string", new object[] { 90, "Škrábanec" });
            Assert.Equal("Načti kód balení (1-2)", (string)Open(22135, 22135, "<p><select_0>select b.cislo_subjektu, b.reference_subjektu from lcs.wms_zasilka_22 b</select_0>"
                + "<select_1>select n.cislo_subjektu, n.reference_subjektu from lcs.neshoda_22 n</select_1></p>").Attribute("Title"));

            XElement form = Send("code_scanned", "browse", "PAL-1");

            Assert.Equal(new[] { "PAL-1", "K-1", "Kolo" }, form.Descendants("Label").Select(l => (string)l.Attribute("Text")).Where(t => !string.IsNullOrEmpty(t)));
            Assert.Contains("Škrábanec", Send("button_clicked", "BUT_zavady").ToString());
        }

        /// <summary>
        /// F22136 (assigning cages to a purchase order): the order chosen opens the assignment on it; an order that has its
        /// cages already is refused.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void F22136_OrderChosenOpensTheCageAssignment(bool maKlece)
        {
            Database.Store(213, 9100, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "OBJ-1" });
            Database.AddRows("FROM lcs.sk_hlavicka h LEFT OUTER JOIN lcs.organizace d", "cislo_subjektu,int,Reference,string", new object[] { 9100, "OBJ-1" }, new object[] { 9101, "OBJ-2" });
            if (maKlece)
                Database.AddRows("where cislo_vztahu = 24878 and cislo_subjektu = 9100", "cislo_vztaz_subjektu,int", new object[] { 7500 });
            Assert.Equal("Výběr objednávky (1-2)", (string)Open(22136, 22136, "<p><prirazeni_obalu>A</prirazeni_obalu>" + Zalozky + "</p>").Attribute("Title"));

            if (maKlece)
                Assert.Equal("[213/0/9100] Objednávka 'OBJ-1' již má přiřazené klece.", Assert.Throws<NrsException>(() => Send("row_selected", "browse", "9100")).Message);
            else
            {
                XElement form = Send("row_selected", "browse", "9100");
                Assert.Equal(new[] { "Funkce: OBJ-1", "input_obal" }, new[] { (string)form.Attribute("Title"), (string)form.Attribute("FocusedObject") });
                Assert.Equal(9100, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["podklad"]);
            }
        }

        /// <summary>
        /// F22137 (moving batches between packages): the scanned source package in stock on the warehouse sets the order
        /// of the move; a source package of another warehouse is refused.
        /// </summary>
        [Theory]
        [InlineData(40)]
        [InlineData(41)]
        public void F22137_ScannedSourcePackageSetsTheMove(int sklad)
        {
            Database.Store(22351, 7600, 0, new System.Collections.Generic.Dictionary<string, object> { ["nazev_subjektu"] = "PAL-1" });
            Database.Store(111, 7300, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "ZAK-7" });
            Database.AddRows("isnull(wz.nazev_subjektu,'') ='PAL-1'", "cislo_subjektu,int,Baleni,string", new object[] { 7600, "PAL-1" });
            Database.AddRows("from lcs.stav_sk_rozpad where pocet_disp > 0 and uz_id1 = 7600", "sklad,int,umisteni,int,obchodni_pripad,int", new object[] { sklad, 61, 7300 });
            Open(22137, 22137, "<p>" + Zalozky + "</p>");

            if (sklad == 40)
            {
                XElement form = Send("code_scanned", "input_zdroj", "PAL-1");
                Assert.Equal(new[] { "PAL-1", "input_cil" }, new[] { Attr(form, "input_zdroj", "Text"), (string)form.Attribute("FocusedObject") });
            }
            else
                Assert.Equal("[22351/0/7600] Zdrojové balení (PAL-1) se nachází na jiném skladě.", Assert.Throws<NrsException>(() => Send("code_scanned", "input_zdroj", "PAL-1")).Message);
        }

        /// <summary>
        /// F22138 (scrap issue to an order): the scrap order chosen opens its issue on the order; an order without its one
        /// production order for the scrap is refused.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void F22138_ScrapOrderChosenOpensItsIssue(bool sVp)
        {
            Database.Store(22659, 7400, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "SCR-1" });
            Database.AddRows("FROM lcs.zakazka_scrap_22 z JOIN lcs.subjekty s", "cislo_subjektu,int,Zakazka,string", new object[] { 7400, "SCR-1" }, new object[] { 7401, "SCR-2" });
            if (sVp)
                Database.AddRows("from lcs.zakazka_scrap_22 z join lcs.zakazka_scrap_22_config c", "dodavatel,int,standardni_operace,int,vyrobni_prikaz,int", new object[] { 50, 77, 3000 });
            Assert.Equal("Výběr zakázky (1-2)", (string)Open(22138, 22138, "<p>" + Zalozky + "</p>").Attribute("Title"));

            if (sVp)
            {
                Assert.Equal("Funkce: SCR-1", (string)Send("row_selected", "browse", "7400").Attribute("Title"));
                Assert.Equal(7400, Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["obchodni_pripad"]);
            }
            else
                Assert.Equal("[22659/0/7400] K zakázce 'SCR-1' se nepodařilo dohledat právě jeden (ale 0) VP na výdej scrapu.", Assert.Throws<NrsException>(() => Send("row_selected", "browse", "7400")).Message);
        }

        /// <summary>
        /// F22139 (packing handling units, Opal): the production order the user is signed on to opens the packing and asks
        /// for the goods; an order not in state N or J says so instead.
        /// </summary>
        [Theory]
        [InlineData("N", "input_zbozi")]
        [InlineData("R", "Výrobní příkaz není ve stavu 'N' ani 'J', ale 'R'.")]
        public void F22139_TheUsersProductionOrderOpensThePacking(string stav, string dalsi)
        {
            Database.Store(1188, 3000, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "VP-1", ["status"] = stav });
            Database.AddRelation(24935, 3000, 0, 7);

            XElement form = Open(22139, 22139, "<p>" + Zalozky + "</p>");

            Assert.Equal("Funkce: VP-1", (string)form.Attribute("Title"));
            Assert.Contains(dalsi, stav == "N" ? (string)form.Attribute("FocusedObject") : form.ToString());
        }

        /// <summary>
        /// F22140 (signing on to a production order, Cyvelin): the order chosen signs the user on to it (relation 24935, which
        /// F22139 reads) and the function ends back in the menu, warning that the user has no production work card.
        /// </summary>
        [Fact]
        public void F22140_OrderChosenSignsTheUserOnToIt()
        {
            Database.AddRows("FROM lcs.product_order_poradi_view po JOIN lcs.product_order ppo", "cislo_subjektu,int,VP,string", new object[] { 3000, "VP-1" }, new object[] { 3001, "VP-2" });
            Assert.Equal("Výběr výrobního příkazu (1-2)", (string)Open(22140, 22140).Attribute("Title"));

            XElement menu = Send("row_selected", "browse", "3000");

            Assert.Contains("FCE_22140", menu.ToString());
            Assert.Contains(Database.Relations, r => r.Relation == 24935 && r.Record == 3000 && r.Related == 7);
            Assert.Contains("Warning: Přihlášený uživatel nemá vytvořenou Kartu zaměstnance pro výrobu.", Host.Messages);
        }

        /// <summary>
        /// F22140 with unfinished production offered: 'Vynechat' on a packaging of it links nothing to the order and opens
        /// the new packaging function.
        /// </summary>
        [Fact]
        public void F22140_SkippingTheUnfinishedProductionOpensTheNewPackaging()
        {
            Database.AddRows("FROM lcs.product_order_poradi_view po JOIN lcs.product_order ppo", "cislo_subjektu,int,VP,string", new object[] { 3000, "VP-1" }, new object[] { 3001, "VP-2" });
            Database.AddRows("AND uda_wz.nedokoncena_vyroba = 'A'", "cislo_subjektu,int,ID balení,string", new object[] { 5000, "B-1" }, new object[] { 5001, "B-2" });
            Funkce(912, 22112, "<p><x>0</x></p>", "Nové balení");
            Open(22140, 22140, "<p><funkce_nove_baleni>912</funkce_nove_baleni><kontrola_nedokoncene_vyroby>A</kontrola_nedokoncene_vyroby></p>");
            Assert.Equal("Nedokončená výroba (1-2)", (string)Send("row_selected", "browse", "3000").Attribute("Title"));

            XElement form = Send("row_customed", "browse", "5000");

            Assert.Equal("Nové balení", (string)form.Attribute("Title"));
            Assert.DoesNotContain(Database.Relations, r => r.Relation == 24938 || r.Relation == 24937);
        }

        /// <summary>
        /// F22141 (measuring samples): the sample chosen shows its type and specification and asks for the measurement to
        /// record.
        /// </summary>
        [Fact]
        public void F22141_SampleChosenAsksForItsMeasurement()
        {
            Database.AddRows("FROM lcs.vzorek_22 v WHERE v.datum_ukonceni_mereni is null", "cislo_subjektu,int,Vzorek,string", new object[] { 1500, "V-1" }, new object[] { 1501, "V-2" });
            Database.AddRows("FROM lcs.vzorek_22 v WHERE v.cislo_subjektu = @vzorek", "vzorek_refer,string,typ_materialu,string,specifikace,string", new object[] { "V-1", "Ocel", "S235" });
            Assert.Equal("Výběr vzorku (1-2)", (string)Open(22141, 22141, "<p>" + Zalozky + "</p>").Attribute("Title"));

            XElement form = Send("row_selected", "browse", "1500");

            Assert.Equal(new[] { "VZOREK: V-1", "TYP: Ocel\r\nSPEC: S235", "Vyber měření pro zápis." },
                new[] { Attr(form, "vzorek_refer", "Text"), Attr(form, "vzorek_popis", "Text"), Attr(form, "mereni", "Text") });
        }

        [Fact]
        public void F22109_IssueSlipsOfOneOrganizationOpenANewDocumentOnIt()
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 300, ClassNumber = 211 });
            Vybrane(300, 5, "");
            Vybrane(300, 5, ",'9001'", new object[] { 9001, "VY-1" });
            Vybrane(300, 5, ",'9001','9002'", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.AddRows("BROWSE FOLDER 300 TEMPLATE 5", "cislo_subjektu,int,reference_subjektu,string", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9001", "organizace,int", new object[] { 50 });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9002", "organizace,int", new object[] { 51 });
            Assert.Equal("GatWMS022772 (1-100)", (string)Open(22109, 22109, "<p><vydejky_sablona_poradac>300</vydejky_sablona_poradac><vydejky_sablona>5</vydejky_sablona></p>").Attribute("Title"));

            Send("row_selected", "available", "9001");
            Assert.StartsWith("GatWMS022789", Assert.Throws<NrsException>(() => Send("row_selected", "available", "9002")).Message);
            XElement form = Send("button_clicked", "BtnSelectedOK");

            Assert.Equal("BUT_Presun", (string)form.Descendants("Button").First().Attribute("ID"));
            Assert.Equal(new object[] { 22109, 50 }, new[] { Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["wms_funkce"], Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["organizace"] });
        }
    }
}
