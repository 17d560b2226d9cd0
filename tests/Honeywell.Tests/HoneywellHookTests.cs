using System;
using System.Data;
using System.Linq;
using System.Xml;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using NorisHost;
using Swift;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's function extenders on 012's and the host's functions, its instance classes, input window and ISDOC export processor.</summary>
    public class HoneywellHookTests
    {
        /// <summary>
        /// Runs once before the first test of the class, so the assembly load and both function
        /// registrations are shared by every test, while per-test state goes through the
        /// constructor's Reset.
        /// </summary>
        static HoneywellHookTests()
        {
            Host.Load(typeof(Noris.Cyvelin.Honeywell.Globals).Assembly);
            Host.RegisterFunction(0, 22264, typeof(ParsovaniCarovehoKoduCwl), "ParsovaniCarovehoKodu");
            Host.RegisterFunction(0, 22264, typeof(GetZboziInfoCwl), "GetZboziInfo");
        }

        /// <summary>
        /// xUnit builds a new instance of the class for every test method, so each test begins
        /// right after a Reset of the stand.
        /// </summary>
        public HoneywellHookTests() => Reset();

        /// <summary>
        /// The mapping gives AI 00 a fixed length of 18 feeding PackageReference, and AI 10 no
        /// length, feeding Sarze. After the ]C1 prefix, the 18 digits following 00 form one part
        /// and the rest after 10, LOT7, forms the other. The pallet lookup is expected to find the
        /// 00 part, and the Single check requires exactly one statement on the mapping table for
        /// the whole parse.
        /// </summary>
        [Fact]
        public void ParsovaniCarovehoKoduFuncExt_TakesTheLoadUnitFromTheParcelOfAGs1Code()
        {
            Rows("select ai, delka, dimenze from lcs.wms_gs1_mapovani_22", "ai,string,delka,int,dimenze,string", new object[] { "00", 18, "PackageReference" }, new object[] { "10", null, "Sarze" });

            DataTable parts = ParsovaniCarovehoKoduCwl.GetCodeParts("GS1-128", "]C100123456789012345678" + "10LOT7", SwiftDimension.Zbozi, 3);

            Assert.Equal("123456789012345678", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.PaletaCislo, parts, true));
            Assert.Equal("LOT7", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.Sarze, parts, true));
            Assert.Single(Database.Statements, s => s.Contains("wms_gs1_mapovani_22"));
        }

        [Fact]
        public void GetZboziInfoFuncExt_NamesTheDocumentLineOfAReceiptByLabelButNotOfATorraDorFunction()
        {
            // the WMS module configuration: no zone mask, every other setting empty
            string config = "maska_reference_zony oznamovat_zmeny_skladu online_inventura wms_ukoly inventurni_mez umisteni_nenalezeno inventura_funkce_1 inventura_funkce_2 inventura_funkce_3 inventura_filtr_2 inventura_filtr_3 interval_zprav_wms sablona_zprav_wms rychle_potvrzovani nactene_radky zamek_ceny podpora_kardex skryvat_kardex_police simulace_kardex prihlasovat_kardex_veze kardex_dual_tray sady_vc_od poradac_sarzi poradac_vyrobnich_cisel castecna_shoda_retezcu";
            // One row holding a single empty value; the column list is built by turning each
            // configuration name into a name,string pair.
            Rows("from lcs.wms_modul_config_22", string.Join(",", config.Split(' ').Select(c => c + ",string")), new object[] { "" });
            // Function 7138 is based on PVD_PrijPorKEt and 7238 on TorraDorVyrobaScrapu; the two
            // runs below differ only in this function number.
            Rows("where f.cislo_subjektu = 7138", "std_fce,int,base_fce,int,parametry,string", new object[] { (int)WMSFunkce.PVD_PrijPorKEt, (int)WMSFunkce.PVD_PrijPorKEt, "" });
            Rows("where f.cislo_subjektu = 7238", "std_fce,int,base_fce,int,parametry,string", new object[] { (int)WMSFunkce.TorraDorVyrobaScrapu, (int)WMSFunkce.TorraDorVyrobaScrapu, "" });
            Rows("select stav.cislo_nonsubjektu stav_skladu", "zdroj,int,zdroj_nazev,string,umisteni_def,int,umisteni1,int,umisteni2,int,utvar,int,vyrobni_cislo,int", new object[] { 501, "Ventil" });
            Rows("where sp.cislo_objektu =55", "cislo_radky,int,pocet_jednotka,decimal,jednotka_refer,string", new object[] { 3, 2.5m, "ks" });
            Rows("where kks.cislo_subjektu =501", "hmotnost,decimal,kc,int", new object[] { 1.2m, null });

            ZboziInfoArgs info = GetZboziInfoCwl.Run(501, 0, 55, default(TypMerneJednotky), "", 7138, 0, "", 0, 3, 0, out Datastore _);
            ZboziInfoArgs torraDor = GetZboziInfoCwl.Run(501, 0, 55, default(TypMerneJednotky), "", 7238, 0, "", 0, 3, 0, out Datastore _);

            Assert.Equal("Ventil (ř.3: 2.5/ks)", info.Nazev);
            Assert.Equal("Ventil", torraDor.Nazev);
            // Host.Messages must hold exactly one message after both runs together, the
            // missing-EAN warning.
            Assert.Equal(new[] { "Warning: Zboží nemá zadáno EAN." }, Host.Messages);
        }

        /// <summary>
        /// Requisitions 20 and 21 carry one line each, for 501 and 502, and both name supplier 9.
        /// Issuing copies them to 22 and 23. Because the copies share the supplier, the function is
        /// expected to move 23's line into 22, hand back only 22 and leave no record 23.
        /// </summary>
        [Fact]
        public void VystavitNavPoptExt_MergesTheIssuedRequisitionsOfOneSupplier()
        {
            Record(214, 20, "organizace=9", "cislo_objektu,int,zdroj,int", new object[] { 201, 501 });
            Record(214, 21, "organizace=9", "cislo_objektu,int,zdroj,int", new object[] { 211, 502 });
            // the copies are records 22 and 23, both of supplier 9
            Rows("WHERE h.cislo_subjektu IN (22,23)", "cislo_subjektu,int,druh_sk_pohyb,int,kod_meny,string,sklad,int,sklad2,int,organizace,int,organizace2,int,expozitura,int,expozitura2,int",
                new object[] { 22, 1, "", 3, null, 9, null, null, null }, new object[] { 23, 1, "", 3, null, 9, null, null, null });

            NrsCowley job = Host.Call("SklPohybFncVystavPopt", "vystav_poptavku", new[] { 20, 21 });

            Assert.Equal(new[] { 22 }, job.ResultSet);
            Assert.Equal(new object[] { 501, 502 }, Entries(214, 22).Rows.Cast<DataRow>().Select(r => r["zdroj"]));
            Assert.Null(Database.Load(214, 23));
        }

        /// <summary>
        /// Record 91, with reference S1, is linked to homologation 5 through relation 22293, and
        /// the change is raised as an insert of 91. The expected name S1// is the related reference
        /// followed by two empty slash-separated parts. Relation 22294 is then filtered to records
        /// related to 91 through relation 22296.
        /// </summary>
        [Fact]
        public void HomologaceInst_NamesItselfByItsStandIntervalAndPartAndFiltersTheIntervals()
        {
            Record(29001, 5, "");
            Record(29100, 91, "reference_subjektu=S1");
            Database.AddRelation(22293, 5, 0, 91);
            NrsInstance homologation = Instance(29001, 5);

            homologation.ChangeRelation(new RelationChangedEventArgs { RelationData = new RelationDataInfo { RelationNumber = 22293 }, InsertMode = true, NewValue = 91 });

            Assert.Equal("S1//", homologation.Name);
            Assert.Equal(new[] { "lcs.vztahysubjektu.cislo_vztaz_subjektu = 91 (relation 22296)" }, homologation.FillRelation(22294).Conditions);
        }

        /// <summary>
        /// With zpusob_fakturace 2, fakturacni_lhuta must be editable and datum_pripadu protected.
        /// The stored datum_pripadu of 1 is replaced by 2 when the form data is retrieved.
        /// </summary>
        [Fact]
        public void ParametryFakturaceInst_OpensTheFieldsOfTheInvoicingMode()
        {
            Record(29002, 5, "zpusob_fakturace=2;datum_pripadu=1");
            NrsInstance parameters = Instance(29002, 5);

            parameters.ChangeFormData(FormDataChangedSource.Retrieve);

            Assert.DoesNotContain("fakturacni_lhuta", parameters.Master.Form.Protected);
            Assert.Contains("datum_pripadu", parameters.Master.Form.Protected);
            Assert.Equal("2", parameters.Master.Rows[0]["datum_pripadu"]);
        }

        /// <summary>
        /// Starts from mode 3 and switches to 2 through ChangeItem followed by a Data change. The
        /// same protection and datum_pripadu value as in the retrieve case are expected, so they
        /// are recomputed on edits and not only on load.
        /// </summary>
        [Fact]
        public void ParametryFakturaceInst_FollowsTheInvoicingModeAsItIsEdited()
        {
            Record(29002, 5, "zpusob_fakturace=3;datum_pripadu=1");
            NrsInstance parameters = Instance(29002, 5);
            parameters.ChangeFormData(FormDataChangedSource.Retrieve);

            parameters.ChangeItem("zpusob_fakturace", "2");
            parameters.ChangeFormData(FormDataChangedSource.Data);

            Assert.DoesNotContain("fakturacni_lhuta", parameters.Master.Form.Protected);
            Assert.Contains("datum_pripadu", parameters.Master.Form.Protected);
            Assert.Equal("2", parameters.Master.Rows[0]["datum_pripadu"]);
        }

        /// <summary>
        /// The log is expected with stav and datum protected as soon as the instance is opened,
        /// without any form data change.
        /// </summary>
        [Fact]
        public void LogChybECommerceInst_ShowsTheLogProtected()
        {
            Record(22403, 5, "stav=1;datum=2024-01-01");
            NrsInstance log = Instance(22403, 5);
            Assert.Contains("stav", log.Master.Form.Protected);
            Assert.Contains("datum", log.Master.Form.Protected);
        }

        /// <summary>
        /// Trace: unit price 12.5 times quantity 4 gives cena_zaklad 50 on the item change.
        /// Clearing the quantity again makes Update throw and report the missing Počet error.
        /// </summary>
        [Fact]
        public void RozpisSubdodavekInst_PricesTheSubcontractAndNeedsItsQuantity()
        {
            NrsInstance subcontract = Instance(22242);
            subcontract.Master.SetItem(0, "cena_jedn", 12.5m);
            subcontract.Master.SetItem(0, "pocet_jednotka", null);

            subcontract.ChangeItem("pocet_jednotka", "4");
            Assert.Equal(50m, subcontract.Master.Rows[0]["cena_zaklad"]);

            subcontract.Master.SetItem(0, "pocet_jednotka", null);
            Assert.Throws<NrsException>(() => subcontract.Update());
            Assert.Contains("Error: Není vyplněn Počet.", Host.Messages);
        }

        [Fact]
        public void RozpisSubdodavekIW_SavesTheSubcontractRowsOfTheItemAndHandsBackTheirSum()
        {
            Record(22242, 81, "reference_subjektu=S-1;cena_jedn=10;pocet_jednotka=3;cena_zaklad=30");
            Record(214, 5, "", "cislo_objektu,int,cena_zaklad,decimal", new object[] { 11, 30m });
            Database.AddRelation(22454, 5, 11, 81);
            NrsDynamicPage.RegisterTemplate(Noris.Repo.Classes.GetPathForms(22242) + "/w_rozpis_subdodavek_iw", "RozpisSubdodavek", "select * from lcs.rozpis_subdodavek where cislo_subjektu in (@subjekty)");
            Rows("where cislo_subjektu in (81)", "cislo_subjektu,int,reference_subjektu,string,nazev_subjektu,string,cena_jedn,decimal,pocet_jednotka,decimal,cena_zaklad,decimal",
                new object[] { 81, "S-1", null, 10m, 3m, 30m });
            NrsInstance order = Instance(214, 5);
            Noris.Cyvelin.Honeywell.RozpisSubdodavekIW window = new Noris.Cyvelin.Honeywell.RozpisSubdodavekIW { DataHandler = order, EventArgs = new ItemChangedEventArgs { ActualItem = "cena_zaklad" } };

            window.Open();
            Datastore grid = window.DataContainer.Datastores["RozpisSubdodavek"];
            window.ExecuteMenuAction(new Noris.UI.DynPage.ExecuteMenuActionEventArgs("NewItemFnc"));
            // Row 0 is subcontract 81 from the canned rows, so the row added by the menu action is
            // row 1.
            foreach (var value in new (string, object)[] { ("reference_subjektu", "S-2"), ("cena_jedn", 5m), ("pocet_jednotka", 2m), ("cena_zaklad", 10m) })
                grid.SetItem(1, value.Item1, value.Item2);

            bool closed = window.Closing();
            Assert.True(closed);

            Database.StoredRecord saved = Database.Records.Single(r => r.ClassNumber == 22242 && r.RecordNumber != 81);
            Assert.Equal("S-2", saved.Master.Rows[0]["reference_subjektu"]);
            Assert.Equal(40m, window.Value);
            order.Update();
            Assert.Contains(Database.Relations, r => r.Relation == 22454 && r.Record == 5 && r.Entry == 11 && r.Related == saved.RecordNumber);
        }

        [Fact]
        public void InvoiceIsdocExportProcessorCyvelin_AddsTheOrdersAndItemIdentificationToTheIsdoc()
        {
            const string ns = "http://isdoc.cz/namespace/2013";
            XmlDocument isdoc = new XmlDocument();
            isdoc.LoadXml("<Invoice xmlns='" + ns + "'><OrderReferences/><DeliveryNoteReferences/><InvoiceLines><InvoiceLine><ID>1</ID><DeliveryNoteReference/><Item><Description>x</Description></Item></InvoiceLine></InvoiceLines></Invoice>");
            Record(65, 40, "", "cislo_objektu,int,cislo_radky,int,cislo_radky_podkladu,int", new object[] { 401, 1, 2 });
            Rows("FROM lcs.faktura_vydana_polozka fp", "cislo_objektu,int,ObjID,int,SalesOrderID,string,ExternalOrderID,string,IssueDate,DateTime",
                new object[] { 401, 70, "OP-1", "PO 55", new DateTime(2024, 2, 1) });
            Noris.LCS.Helios.CustomConfig.Set("ISDOC", "Description", "select popis from lcs.x where o = @cislo_objektu");
            Noris.LCS.Helios.CustomConfig.Set("ISDOC", "CatalogueItemID", "select kat from lcs.x where o = @cislo_objektu");
            Rows("select popis from lcs.x where o = 401", "p,string", new object[] { "Ventil DN20" });
            Rows("select kat from lcs.x where o = 401", "k,string", new object[] { "V-20" });

            new Noris.Cyvelin.Honeywell.InvoiceIsdocExportProcessorCyvelin().ExportAfter(new Noris.LCS.Invoice.IsdocRecordExportAfterEventArgs(Instance(65, 40), isdoc));

            XmlNamespaceManager m = new XmlNamespaceManager(isdoc.NameTable);
            m.AddNamespace("i", ns);
            Assert.Equal("OP-1PO 552024-02-01", isdoc.SelectSingleNode("//i:OrderReferences/i:OrderReference[@id='Order1']", m).InnerText);
            Assert.Equal("2", isdoc.SelectSingleNode("//i:InvoiceLine/i:OrderReference[@ref='Order1']/i:LineID", m).InnerText);
            Assert.Equal("Ventil DN20", isdoc.SelectSingleNode("//i:Item/i:Description", m).InnerText);
            Assert.Equal("V-20", isdoc.SelectSingleNode("//i:Item/i:CatalogueItemIdentification/i:ID", m).InnerText);
            Assert.Contains("Warning: Nepodařilo se dohledat záznam třídy 'Konfigurace zakázková' s Major key = 'ISDOC' a Minor Key = 'BuyersItemID'.", Host.Messages);
        }
    
        /// <summary>
        /// The function's parameters set rozpocitavat_cenu to A, and record 5 of class 22264 runs
        /// function 7032 with packages 31 and 32 linked through relation 23122. The queried totals
        /// 1000.4 and 500.2 come out as 1001 and 501, so they are rounded up to whole units before
        /// the split. The remainder lands on 31 even though the relation to 32 was added first.
        /// </summary>
        [Fact]
        public void ClassExtender22264_SplitsTheShipmentAndCashOnDeliveryPriceOverThePackages()
        {
            string config = "maska_reference_zony oznamovat_zmeny_skladu online_inventura wms_ukoly inventurni_mez umisteni_nenalezeno inventura_funkce_1 inventura_funkce_2 inventura_funkce_3 inventura_filtr_2 inventura_filtr_3 interval_zprav_wms sablona_zprav_wms rychle_potvrzovani nactene_radky zamek_ceny podpora_kardex skryvat_kardex_police simulace_kardex prihlasovat_kardex_veze kardex_dual_tray sady_vc_od poradac_sarzi poradac_vyrobnich_cisel castecna_shoda_retezcu";
            // The same single-row module configuration as in the GetZboziInfo test, with only the
            // first setting given and that one empty.
            Rows("from lcs.wms_modul_config_22", string.Join(",", config.Split(' ').Select(c => c + ",string")), new object[] { "" });
            Rows("where f.cislo_subjektu = 7032", "std_fce,int,base_fce,int,parametry,string", new object[] { 22032, 22032, "<p><rozpocitavat_cenu>A</rozpocitavat_cenu></p>" });
            Record(22257, 7032, "standardni_funkce=22032");
            Record(22264, 5, "wms_funkce=7032;operator=7");
            Record(22351, 31, "typ_ciselne_rady=1;cena_zasilky=0;cena_dobirky=0");
            Record(22351, 32, "typ_ciselne_rady=2;cena_zasilky=0;cena_dobirky=0");
            Database.AddRelation(23122, 5, 0, 32);
            Database.AddRelation(23122, 5, 0, 31);
            Rows("then h.cena_celkem else 30000.0 end", "c,decimal", new object[] { 1000.4m });
            Rows("a.fakturovat * (1.0", "d,decimal", new object[] { 500.2m });

            Instance(22264, 5).Update();

            // 1001 over 2 packages: 500 each, the remainder to the first; cash on delivery (501: 250, first 251) only on series "1"
            Assert.Equal(new object[] { "501", "251" }, new[] { "cena_zasilky", "cena_dobirky" }.Select(c => Master(22351, 31, c).ToString()));
            Assert.Equal(new object[] { "500", "0" }, new[] { "cena_zasilky", "cena_dobirky" }.Select(c => Master(22351, 32, c).ToString()));
        }
    }
}
