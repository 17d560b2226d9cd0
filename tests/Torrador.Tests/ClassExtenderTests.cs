/*
 * Runs the class extenders through ordinary instance operations (relation picks, updates, item
 * changes, button clicks and resets) and checks what they wrote to the instance, the stored
 * records, the SQL statements issued and the host messages. Each test seeds records and canned
 * query results through the shared Stand helpers, and the constructor clears them before every
 * test. Open loads an existing record, so the extender sees it the same way a form does.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    /// <summary>The class extenders of 009, on instances the host makes of their classes (their forms' events raised as the host raises them).</summary>
    public class ClassExtenderTests
    {
        public ClassExtenderTests() => Reset();

        private static NrsInstance Open(int classNumber, int record)
        {
            NrsInstance inst = NrsInstance.GetInstance(classNumber);
            inst.Retrieve(record);
            return inst;
        }

        [Fact]
        public void InvoiceIn_KeepsTheTypedVatCodeAndTextWhenTheGoodsArePicked()
        {
            // Goods card 100 has its name and VAT code 21; these are the values a pick can bring
            // to an invoice line.
            Record(343, 100, V(NrsInstance.NameColumn, "Granulát", "kod_dph", "21"));
            // Received invoice 10 has two lines: the first with a typed VAT code and text, the
            // second empty.
            Record(46, 10, V("stav", "0"), "zdroj,int,kod_dph,string,nazev,string", new object[] { null, "RC", "Přeprava" }, new object[] { null, null, null });
            NrsInstance fd = Open(46, 10);
            // Both lines pick card 100, but only the empty line takes the card's values; the typed
            // ones stay.
            fd.DataContainer.SetRelation(fd.Entries, 0, "zdroj", 100);
            fd.DataContainer.SetRelation(fd.Entries, 1, "zdroj", 100);
            Assert.Equal(new[] { "RC", "Přeprava" }, new[] { fd.Entries.GetItemString(0, "kod_dph"), fd.Entries.GetItemString(0, "nazev") });
            Assert.Equal(new[] { "21", "Granulát" }, new[] { fd.Entries.GetItemString(1, "kod_dph"), fd.Entries.GetItemString(1, "nazev") });
            // Filling the re-invoicing organisation relation narrows the browse to organisations
            // whose prefakturace is A.
            var fill = new RelationFillEventArgs { RelationData = new RelationDataInfo { RelationColumnName = "lcs_uda_faktura_dosla_polozka_organizace_prefakturace" } };
            fd.FillRelation(fill);
            Assert.Equal("lcs.uda_organizace.prefakturace = 'A'", fill.Omd.BrowseData.BigFilter.Conditions.Single());
        }

        private static NrsInstance InvoiceOut(params object[][] ucty)
        {
            // Outgoing invoice 11 belongs to own company 5 with the currency switch off, and has
            // one line with recipient 9.
            Record(70, 11, V("company_id", 5, "switch_mena", "N"), "lcs_uda_faktura_vydana_polozka_prijemce,int", new object[] { 9 });
            // These rows are the result of the bank account lookup, and their count decides
            // whether an account is taken.
            Database.AddRows("FROM lcs.bankovni_spojeni_vlastni bsv", "cislo_subjektu,int", ucty);
            NrsInstance fv = Open(70, 11);
            // The extender runs during Update.
            fv.Update();
            return fv;
        }

        [Fact]
        public void InvoiceOut_TakesTheOwnBankAccountOfTheRecipient()
        {
            InvoiceOut(new object[] { 300 });
            Assert.Equal(300, Master<int>(70, 11, "cislo_ban_spoj_vlastni_pp"));
            // The logged lookup ends with its parameters: currency CZK and own company 5.
            Assert.Contains(Database.Statements, s => s.Contains("FROM lcs.bankovni_spojeni_vlastni bsv") && s.EndsWith("KodMeny='CZK', OrganizaceVlastni=5"));
        }

        [Fact]
        public void InvoiceOut_OnlyWarnsWhenTheAccountIsNotOne()
        {
            InvoiceOut(new object[] { 300 }, new object[] { 301 });
            // With two accounts found, the field stays 0 and the update only warns instead of
            // being refused.
            Assert.Equal(0, Master<int>(70, 11, "cislo_ban_spoj_vlastni_pp"));
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning: ") && m.Contains("Nepodařilo se dohledat právě jedno bankovní spojení vlastní"));
        }

        private static NrsInstance ObecnaPrijemka(int answer)
        {
            // Receipt 3 has one line, object 101, with source 100.
            Record(210, 3, V("stav", "0"), "cislo_objektu,int,zdroj,int", new object[] { 101, 100 });
            NrsInstance prijemka = Open(210, 3);
            // This unsaved change means the button has to ask about saving first.
            prijemka.Master.SetItem(0, "poznamka", "změna");
            // The queued answer replies to that question: the tests show 0 saves the change and 1
            // does not.
            ModalWindows.Answers.Enqueue(answer);
            Database.AddRows("from lcs.sk_polozka p join lcs.kmenova_karta_skladu kks", "stav,string", new object[] { "1" });
            // The click throws with either answer, so the helper expects the exception.
            Assert.Throws<NrsException>(() => prijemka.ClickItemButton("btnRunFunc23659", prijemka.Entries, 0));
            return prijemka;
        }

        [Fact]
        public void ObecnaPrijemka_SavesTheReceiptThenRunsFunction23659OnTheLine()
        {
            ObecnaPrijemka(0);
            // The note reached the store, so the save came before function 23659 ran.
            Assert.Equal("změna", Master<string>(210, 3, "poznamka"));
            // Function 23659 (RozdeleniPoObalech) started on line 101 and refused it as already realised.
            Assert.Contains("Error: Položka příjemky již byla zrealizována.", Host.Messages);
            Assert.Contains(Database.Statements, s => s.Contains("where p.cislo_objektu = 101"));
        }

        [Fact]
        public void ObecnaPrijemka_StopsWhenTheChangesAreNotSaved()
        {
            ObecnaPrijemka(1);
            Assert.Empty(Database.Changes);
            Assert.DoesNotContain(Database.Statements, s => s.Contains("where p.cislo_objektu = 101"));
        }

        [Fact]
        public void OrderIssued_PickedTestCardBringsItsAccreditation()
        {
            Record(343, 100, V("akreditovana_zkouska", "A"));
            Record(213, 6, V("stav", "0"), "zdroj,int", new object[] { null });
            NrsInstance objednavka = Open(213, 6);
            objednavka.DataContainer.SetRelation(objednavka.Entries, 0, "zdroj", 100);
            Assert.Equal("A", objednavka.Entries.GetItemString(0, "lcs_uda_sk_polozka_akreditovana_zkouska"));
        }

        [Fact]
        public void PracovniPomucka_IssuedQuantityUpdatesTheRemainingEntitlement()
        {
            // An entitlement of 2, with the replacement date one year after today so that it never
            // lies in the past.
            Record(543, 50, V("lcs_uda_prac_pom_narok", 2, "datum_predpokl_vymeny", System.DateTime.Today.AddYears(1)));
            NrsInstance pomucka = Open(543, 50);
            // Issuing 2 against an entitlement of 2 leaves 0 remaining and sets the state to 1.
            pomucka.ChangeItem("lcs_uda_prac_pom_vydano", "2");
            Assert.Equal(0, pomucka.Master.GetItemInt32(0, "lcs_uda_prac_pom_zbyva"));
            Assert.Equal("1", pomucka.Master.GetItemString(0, "lcs_uda_prac_pom_stav"));
        }

        [Fact]
        public void PrimaryCard_NewCardTakesTheStructuredNumberOfTheSession()
        {
            // The structured number result waits in the session; resetting a new card uses it and
            // then removes the key, so the next card cannot take it again.
            Noris.Current.Session.UserData.Set("StrukturovaneCisloKKZM", new Noris.Cyvelin.Torrador.VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult(Parametry()));
            NrsInstance karta = NrsInstance.GetInstance(343);
            karta.Reset();
            Assert.Equal("plast", karta.Master.GetItemString(0, "alternativni_nazev"));
            Assert.Equal(6, karta.Master.GetItemInt32(0, "lcs_uda_kmenova_karta_skladu_barva"));
            Assert.False(Noris.Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"));
        }

        private static Datastore Parametry()
        {
            Datastore p = Datastore.CreateDatastore("nazev,string,barva,int");
            p.Rows.Add("plast", 6);
            return p;
        }

        [Fact]
        public void PrimaryCard_RefusesAnOppCardWithoutItsGroup()
        {
            NrsInstance karta = NrsInstance.GetInstance(343);
            // With this prefix and no group linked, Update is refused and nothing is written.
            karta.Master.SetItem(0, "prefix", 518462);
            Assert.Throws<NrsException>(() => karta.Update());
            Assert.Contains("Error: Kmenová karta s prefixem OP musí mít navázanou skupinu OOPP", Host.Messages);
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void ProductOrder_NewOrderGetsASerialNumberAndItsPlan()
        {
            Record(1188, 5, V("status", "P", "source", 100));
            Database.AddRows("FROM lcs.product_order_operation product_order_operation", "workplace,int", new object[] { 4 });
            NrsInstance vp = Open(1188, 5);
            // Changing the status from P to N is what creates the serial number and the plan
            // during Update.
            vp.Master.SetItem(0, "status", "N");
            vp.Update();
            // The serial number is the class-161 record linked to order 5 through relation 100131;
            // it takes source 100 and type V.
            int serial = Database.Relations.Single(r => r.Relation == 100131 && r.Record == 5).Related;
            Assert.Equal(new object[] { 100, "V" }, new object[] { Master<int>(161, serial, "zdroj"), Master<string>(161, serial, "typ") });
            // Exactly one plan record is made, for order 5 on workplace 4 from the operation rows.
            Database.StoredRecord plan = Database.Records.Single(r => r.ClassNumber == 22692);
            Assert.Equal(new[] { 5, 4 }, new[] { "vyrobni_prikaz", "pracoviste" }.Select(c => Datastore.GetItem<int>(plan.Master.Rows[0], c)));
        }

        [Fact]
        public void ProductOrder_FastReleaseMakesASampleAndRequestsItsMeasurement()
        {
            Record(1151, 9, V("rychle_uvolneni", "A", NrsInstance.ReferenceColumn, "D-9"));
            Record(1188, 5, V("status", "P", "source", 100, "constr_element", 9));
            // A serial number is already linked, so only the sample and the measurement request
            // are left to follow.
            Database.AddRelation(100131, 5, 0, 161);
            NrsInstance vp = Open(1188, 5);
            vp.Master.SetItem(0, "status", "N");
            // The measurement request (function 23693) stands behind the licence check, which refuses it.
            Assert.Throws<NrsException>(() => vp.Update());
            Assert.Equal("Error: Funkce PozadavekNaMereniCwl není pro toto datové místo licencována.", Host.Messages.Last());
            // The sample of class 22546 for order 5 is stored even though Update ends in the
            // licence error, so it is written before the request is made.
            Assert.Equal(5, Datastore.GetItem<int>(Database.Records.Single(r => r.ClassNumber == 22546).Master.Rows[0], "vyrobni_prikaz"));
        }

        [Fact]
        public void ProductOrderOperation_NewWorkplaceMovesThePlanOffTheConfirmedOrder()
        {
            // Operation 30 of order 5 is on workplace 4, where plan 8 stands third and confirmed.
            Record(1190, 30, V("product_order", 5, "workplace", 4));
            Record(1188, 5, V(NrsInstance.ReferenceColumn, "VP-5"));
            Record(22692, 8, V("vyrobni_prikaz", 5, "pracoviste", 4, "poradi_plan", 3, "potvrzeni_plan", "A"));
            Database.AddRows("FROM lcs.planovani_vyroby_22 WHERE vyrobni_prikaz", "cislo_nonsubjektu,int,poradi_plan,int,potvrzeni_plan,string,pracoviste,int", new object[] { 8, 3, "A", 4 });
            Database.AddRows("FROM lcs.product_order_operation product_order_operation", "workplace,int", new object[] { 7 });
            NrsInstance operace = Open(1190, 30);
            // Moving the operation to workplace 7 moves the plan with it.
            operace.DataContainer.SetRelation(operace.Master, 0, "workplace", 7);
            operace.Update();
            Assert.Equal(7, Master<int>(22692, 8, "pracoviste"));
            // The move clears the plan's confirmation, and the warning names the order by its
            // reference.
            Assert.Equal("N", Master<string>(22692, 8, "potvrzeni_plan"));
            Assert.Contains("Warning: Plánování výroby pro výrobní příkaz 'VP-5' již bylo potvrzeno, výrobní příkaz byl vyřazen z plánu.", Host.Messages);
            // The plans after it close the gap on the workplace it left; the new workplace's plans stay.
            Assert.Contains(Database.Statements, s => s.Contains("SET poradi_plan = poradi_plan - 1") && s.EndsWith("Pracoviste=4, Poradi=3"));
            // No plan order on workplace 7 is renumbered.
            Assert.DoesNotContain(Database.Statements, s => s.StartsWith("UPDATE lcs.planovani_vyroby_22") && s.Contains("Pracoviste=7"));
        }

        [Fact]
        public void Vzorek_LinkedPackageGivesItsNumber()
        {
            Record(22351, 80, V(NrsInstance.ReferenceColumn, "B-80"));
            Record(22546, 70, V("stav", "N"));
            NrsInstance vzorek = Open(22546, 70);
            // Linking package 80 through relation 24883 copies its reference into the sample's
            // package number.
            vzorek.DataContainer.AddDynamicRelation(24883, 80, RelationSide.Base);
            Assert.Equal("B-80", vzorek.Master.GetItemString(0, "cislo_baleni"));
        }

        [Fact]
        public void WmsZasilka_ReleaseStateFollowsTheDefectsOfThePackage()
        {
            // Defect 901 of type NOK is linked to package 80 through relation 24972, and updating
            // the package sets its release state to 1.
            Record(22655, 901, V("typ", "NOK"));
            Record(22351, 80, V("stav_zasilky", 20));
            Database.AddRelation(24972, 901, 0, 80);
            Open(22351, 80).Update();
            Assert.Equal(1, Master<int>(22351, 80, "lcs_uda_wms_zasilka_22_stav_uvolneni"));
        }

        [Fact]
        public void WmsZasilka_PickedGoodsBringTheirDefaultReleaseState()
        {
            // The goods' default release state 2 is copied to the package when the goods are
            // picked.
            Record(343, 100, V("vychozi_stav_uvolneni", "2"));
            NrsInstance baleni = NrsInstance.GetInstance(22351);
            baleni.DataContainer.SetRelation(baleni.Master, 0, "zdroj", 100);
            Assert.Equal("2", baleni.Master.GetItemString(0, "lcs_uda_wms_zasilka_22_stav_uvolneni"));
        }

        [Fact]
        public void WorkEvidence_ANightShiftCountsForTheNextDay()
        {
            NrsInstance evidence = NrsInstance.GetInstance(1519);
            evidence.Master.SetItem(0, "worker", 21);
            // A start at 22:30 counts toward the following day's attendance, while date_from keeps
            // its original time.
            evidence.Master.SetItem(0, "date_from", new System.DateTime(2024, 5, 2, 22, 30, 0));
            evidence.Update();
            Assert.Equal(new System.DateTime(2024, 5, 3), evidence.Master.GetItemDateTime(0, "lcs_uda_work_evidence_datum_dochazka"));
            Assert.Equal(new System.DateTime(2024, 5, 2, 22, 30, 0), evidence.Master.GetItemDateTime(0, "date_from"));
        }

        [Fact]
        public void Workplace_LabelPrinterChoicesAreThePrintersOfTheMachine()
        {
            // The code table lists the names of the installed printers, in the same order.
            var printers = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>();
            Assert.Equal(printers, NrsInstance.GetInstance(0).GetCodeTable("tiskarna_stitku").Items.Select(i => i.Item1));
        }
    }
}
