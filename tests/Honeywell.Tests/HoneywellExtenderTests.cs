/*
 * These tests exercise the class extenders by driving each class the way the host's form does. A
 * test registers records, query rows and relations through the Stand helpers and Database, then
 * makes an NrsInstance of the class. It then calls ChangeRelation, FillRelation, ChangeItem,
 * ChangeFormData, NewEntry, Duplicate or Update on that instance. The checks cover the instance's
 * Master and Entries datastores, the browse filters set during a fill, and the statements and
 * relations Database received. They also cover the messages Host logged. Reset runs before every
 * test because the registered data is shared through static members.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;
using NorisHost;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's class extenders, on the instances the host makes of their classes, as the host's form drives them.</summary>
    public class HoneywellExtenderTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so Reset runs before each one.
        /// </summary>
        public HoneywellExtenderTests() => Reset();

        /// <summary>
        /// Builds insert-mode relation-change arguments: the relation number, the column (null when
        /// no column is involved), the class of the related record, and the chosen record number as
        /// NewValue. It also sets the datastore and row the change happens on, with row 0 as the
        /// default.
        /// </summary>
        private static RelationChangedEventArgs Changed(int relation, string column, int classNumber, int newValue, Datastore ds, int row = 0) =>
            new RelationChangedEventArgs { RelationData = new RelationDataInfo { RelationNumber = relation, RelationColumnName = column, ClassNumber = classNumber }, InsertMode = true, NewValue = newValue, ActualDs = ds, ActualRow = row };

        [Fact]
        public void ClassExtender13_RefusesLinkingAnMsCaseAlreadyLinkedToAnotherCard()
        {
            // Card 30 is being linked to MS case 77. The registered row answers the check for
            // other cards linked to 77, excluding card 30 itself, with card 31.
            Record(13, 30, 1391, "reference_subjektu=MS-7");
            Record(13, 77, "reference_subjektu=MS-1");
            Rows("and vs.cislo_vztaz_subjektu = 77 and vs.cislo_subjektu <> 30", "c,int", new object[] { 31 });
            NrsInstance card = Instance(13, 30);
            RelationChangedEventArgs e = Changed(3441, null, 13, 77, card.Master);
            // The chosen record is also listed in SelectedRecords, as a form selection would list
            // it.
            e.SelectedRecords.Add(77);

            Assert.Throws<NrsException>(() => card.ChangeRelation(e));
            // The error carries the reference of the case being linked (MS-1), not the reference
            // of card 30.
            Assert.Contains("Error: GatHoney000076 (MS-1)", Host.Messages);
        }

        [Fact]
        public void ClassExtender33_FillsTheUnitOfTheCounterpartyAndFiltersOpenSettlements()
        {
            // Document 1 of class 33 has one entry: account 311, organisation 9 and no unit.
            // Record 80 of class 347 carries unit 6.
            Record(33, 1, "", "cislo_radky,int,cislo_ucet,int,cislo_organizace,int,cislo_utvar,int", new object[] { 1, 311, 9, null });
            Record(347, 80, "utvar1=6");
            NrsInstance doc = Instance(33, 1);

            // Picking record 80 through relation 3386 in column ucet copies its utvar1 into the
            // entry's cislo_utvar.
            doc.ChangeRelation(Changed(3386, "ucet", 347, 80, doc.Entries));
            RelationFillEventArgs fill = new RelationFillEventArgs { ActualDs = doc.Entries, RelationData = new RelationDataInfo { RelationColumnName = "parovaci_znak" } };
            // Filling the relation for parovaci_znak builds its filter from the current entry row.
            // Assert.Equal compares the sequence, so the balance condition must come first, then
            // account 311 (relation 1339), then organisation 9 (relation 1297).
            doc.FillRelation(fill);

            Assert.Equal(6, doc.Entries.Rows[0]["cislo_utvar"]);
            Assert.Equal(new[] { "(OR lcs.saldo.pocetkc <> 0 AND lcs.saldo.pocetmeny <> 0)", "lcs.saldo.cislo_uctu = 311 (relation 1339)", "lcs.saldo.organizace = 9 (relation 1297)" }, fill.Omd.BrowseData.BigFilter.Conditions);
        }

        [Fact]
        public void ClassExtender37_RefusesAnActivityEndingAfterItsOrder()
        {
            // Order 5 has a planned end one day earlier than the activity's planned end, so Update
            // is refused.
            Record(111, 5, "konec_plan=2024-03-10");
            NrsInstance activity = Instance(37);
            activity.Master.SetItem(0, "zakazka", 5);
            activity.Master.SetItem(0, "konec_plan", new DateTime(2024, 3, 11));

            Assert.Throws<NrsException>(() => activity.Update());
            Assert.Contains("Error: GatHoney000021", Host.Messages);
        }

        [Fact]
        public void ClassExtender46_TakesTheUnitAndPersonOfTheAssetAndLinksTheWarehouseOnSave()
        {
            // The invoice entry has object 11 and no unit. Asset 80 carries unit 6 and person 44.
            Record(46, 1, "", "cislo_radky,int,cislo_objektu,int,utvar,int", new object[] { 1, 11, null });
            Record(347, 80, "utvar1=6;osoba=44");
            NrsInstance invoice = Instance(46, 1);

            // The change through relation 3388 on majetek copies only the unit at once. Update
            // then links the entry (record 1, entry 11) to person 44 through relation 22268 and
            // inserts the warehouse link through relation 1345.
            invoice.ChangeRelation(Changed(3388, "majetek", 347, 80, invoice.Entries));
            invoice.Update();

            Assert.Equal(6, invoice.Entries.Rows[0]["utvar"]);
            Assert.Contains(Database.Relations, r => r.Relation == 22268 && r.Record == 1 && r.Entry == 11 && r.Related == 44);
            Assert.Contains(Database.Statements, s => s.StartsWith("insert lcs.vztahysubjektu") && s.Contains("select 1345, sh.cislo_subjektu") && s.EndsWith("and sh.cislo_subjektu = 1"));
        }

        [Fact]
        public void ClassExtender63_FillsTheSlovakVariableSymbolFromThePosition()
        {
            // With the legislation set to SK, the instance, still record 0, is linked to subject
            // 90 through relation 5331. Subject 90's vs value is registered so Update can copy it
            // into variabilni_symbol.
            SystemConfig.CurrentInfo.Legislation = "SK";
            NrsInstance invoice = Instance(63);
            Database.AddRelation(5331, 0, 0, 90);
            Rows("from lcs.subjekty s where cislo_subjektu=90", "vs,string", new object[] { "VA00012.347" });

            invoice.Update();

            Assert.Equal("VA00012.347", invoice.Master.Rows[0]["variabilni_symbol"]);
        }

        [Fact]
        public void ClassExtender65_NamesTheInvoiceByItsVariableSymbolAndMovesItsDueDateToTheMonthEnd()
        {
            // Reference FV-2024/0012 must become name 20240012: in this example only the digits of
            // the reference are kept.
            NrsInstance invoice = Instance(65);
            invoice.Reference = "FV-2024/0012";
            invoice.Master.SetItem(0, "stav", "0");
            // The posun row gives 10 days. The due date becomes the last day of the datum_duzp
            // month plus 10 days: adding a month and subtracting that date's day-of-month lands on
            // the month's last day.
            Rows("case when uda.splatnost_eom in ('A')", "posun,int", new object[] { 10 });

            invoice.Update();

            Assert.Equal("20240012", invoice.Name);
            int n = invoice.RecordNumber;
            // Line endings are stripped before the statement is compared, but the indentation
            // inside the UPDATE must still match exactly.
            Assert.Contains("UPDATE lcs.subjekty\n                    SET nazev_subjektu = '20240012'\n                    WHERE cislo_subjektu = " + n, Database.Statements.Select(s => s.Replace("\r", "")));
            Assert.Contains(Database.Statements, s => s.Contains("set datum_splatnosti = dateadd(day,10,dateadd(day,-day(dateadd(month,1,datum_duzp)),dateadd(month,1,datum_duzp)))") && s.EndsWith("where cislo_subjektu = " + n));
            Assert.Contains(Database.Statements, s => s.StartsWith("INSERT lcs.vztahysubjektu") && s.Contains("SELECT DISTINCT fv.cislo_subjektu, 22953"));
        }

        [Fact]
        public void ClassExtender111_TakesThePaymentTermAndTransportOfTheRecipient()
        {
            // Recipient 9 is set and the payment term is empty. Relation 6234 ties term 71 to
            // recipient 9, and relations 10707 and 10705 tie recipient 9 to records 72 and 73.
            NrsInstance order = Instance(111);
            order.Master.SetItem(0, "prijemce", 9);
            order.Master.SetItem(0, "platebni_podminka", null);
            Database.AddRelation(6234, 71, 0, 9);
            Database.AddRelation(10707, 9, 0, 72);
            Database.AddRelation(10705, 9, 0, 73);

            order.ChangeRelation(Changed(0, "prijemce", 12, 9, order.Master));
            order.Update();

            // The term is compared as text, so its column type does not matter. Update must link
            // the order to 72 through relation 10742 and to 73 through relation 10741.
            Assert.Equal("71", order.Master.Rows[0]["platebni_podminka"].ToString());
            Assert.Contains(Database.Relations, r => r.Relation == 10742 && r.Record == order.RecordNumber && r.Related == 72);
            Assert.Contains(Database.Relations, r => r.Relation == 10741 && r.Record == order.RecordNumber && r.Related == 73);
        }

        [Fact]
        public void ClassExtender211_PutsItemsWithoutLocationOnTheWarehousesDefault()
        {
            // Warehouse 3 has default location 15. Entry 11 has no location and entry 12 already
            // has 16, so Update must fill only the empty one.
            Record(151, 3, "implicitni_umisteni=15");
            Record(211, 1, "sklad=3", "cislo_objektu,int,umisteni,int", new object[] { 11, null }, new object[] { 12, 16 });
            NrsInstance issue = Instance(211, 1);

            issue.Update();

            Assert.Equal(new object[] { 15, 16 }, issue.Entries.Rows.Cast<DataRow>().Select(r => r["umisteni"]));
        }

        [Fact]
        public void ClassExtender213_LinksTheWarehouseAccountingOfThePurchaseOrder()
        {
            NrsInstance order = Instance(213);
            order.Master.SetItem(0, "organizace", 0);
            order.Update();
            // Update deletes relation 2301 for the order before inserting it again. Both
            // statements are matched on exact spacing around '='.
            Assert.Contains("delete lcs.vztahysubjektu where cislo_vztahu=2301 and cislo_subjektu=" + order.RecordNumber, Database.Statements);
            Assert.Contains(Database.Statements, s => s.Contains("select 2301, sh.cislo_subjektu") && s.EndsWith("where sh.cislo_subjektu =" + order.RecordNumber));
        }

        [Fact]
        public void ClassExtender214_WarnsOfAnOrderOverTheFreeCreditOnTheForm()
        {
            // Organisation 9 has a credit row, which turns the check on, and only 500 of free
            // credit. An order total of 800 is over it.
            Record(12, 9, "nazev_subjektu=Odběratel");
            Rows("from lcs.kredit where organizace =9", "a,string", new object[] { "A" });
            Rows("select lcs.nf_22_volny_kredit(9)", "k,decimal", new object[] { 500m });
            NrsInstance order = Instance(214);
            order.IsForm = true;
            order.Master.SetItem(0, "organizace", 9);
            order.Master.SetItem(0, "cena_celkem", 800m);

            order.Update();

            // The warning is expected with the form flag set; an audit line is written as well.
            Assert.True(Said("Warning: [214/0/0] Organizaci Odběratel nedostačuje stav kreditního limitu!"));
            Assert.True(Said("Audit: class 214  Kontrola kreditního limitu"));
        }

        [Fact]
        public void ClassExtender343_KeepsTheReferenceOfASavedStockCardProtected()
        {
            Record(343, 5, "reference_subjektu=K1");
            NrsInstance card = Instance(343, 5);
            // A saved card keeps its reference protected, while a duplicated (new) copy must
            // release it.
            Assert.Contains("reference_subjektu", card.Master.Form.Protected);

            card.Duplicate();
            Assert.DoesNotContain("reference_subjektu", card.Master.Form.Protected);
        }

        [Fact]
        public void ClassExtender392_CleansTheNameAndFillsThePriceListDescription()
        {
            NrsInstance subject = Instance(392);
            subject.Master.SetItem(0, "typ_katalogoveho_cisla", "O");
            subject.Master.SetItem(0, "lcs_uda_katalogove_cislo_popis_cenik", null);

            // The leading '@' is removed from the name. With catalogue type O and an empty
            // description, the cleaned name is also copied into the price-list description.
            subject.ChangeItem("nazev_subjektu", "@Ventil DN20");

            Assert.Equal("Ventil DN20", subject.Name);
            Assert.Equal("Ventil DN20", subject.Master.Rows[0]["lcs_uda_katalogove_cislo_popis_cenik"]);
        }

        [Fact]
        public void ClassExtender394_CompletesTheAdditionalCostDocumentFromItsSources()
        {
            NrsInstance costs = Instance(394);
            costs.Update();
            int n = costs.RecordNumber;
            // Exactly nine statements must end with the record number, whether written as "=n" or
            // "= n". Any extra statement of that shape breaks the count.
            Assert.Equal(9, Database.Statements.Count(s => s.EndsWith("=" + n) || s.EndsWith("= " + n)));
            Assert.Contains("delete lcs.objektsubjekt where cislo_vztahu = 2373 and cislo_dokladu =" + n, Database.Statements);
        }

        [Fact]
        public void ClassExtender802_TakesTheCurrencyAndTransportOfAForeignSupplier()
        {
            // A count of 1 from the join on differing countries marks organisation 9 as foreign.
            // Relation 22260 gives currency EUR and relation 10771 gives transport 74.
            Rows("select count(*) from lcs.organizace o join lcs.organizace_vlastni v on v.zeme <> o.zeme where o.cislo_subjektu = @organizace", "n,int", new object[] { 1 });
            Rows("where cislo_vztahu = 22260 and v.cislo_subjektu = 9", "r,string", new object[] { "EUR" });
            Database.AddRelation(10771, 9, 0, 74);
            NrsInstance order = Instance(802);

            order.ChangeRelation(Changed(1505, "organizace", 12, 9, order.Master));

            // After the relation change the order must show switch_mena A, currency EUR and
            // transport 74, in that column order.
            Assert.Equal(new object[] { "A", "EUR", 74 }, new[] { "switch_mena", "kod_meny", "zpus_dopravy" }.Select(c => order.Master.Rows[0][c]));
        }

        [Fact]
        public void ClassExtender802_DropsTheVatRateOfItemsWithoutVatCodeForAForeignSupplier()
        {
            Record(12, 9, "");
            // The same count row makes the supplier foreign. The new item has an empty VAT code
            // but a rate of 21.
            Rows("o.cislo_subjektu = @organizace", "n,int", new object[] { 1 });
            NrsInstance order = Instance(802);
            order.Master.SetItem(0, "organizace", 9);
            int row = order.NewEntry();
            order.Entries.SetItem(row, "kod_dph", "");
            order.Entries.SetItem(row, "sazba_dph", 21m);

            order.Update();

            Assert.True(order.Entries.IsNull(row, "sazba_dph"));
        }

        [Fact]
        public void ClassExtender824_TakesTheOrganisationAndBranchOfTheContactPerson()
        {
            // Contact 60 of class 24 belongs to organisation 9 and branch 41. Changing the kontakt
            // relation copies both into the master.
            Record(24, 60, "cislo_organizace=9;cislo_expozitury=41");
            NrsInstance link = Instance(824);
            link.Master.SetItem(0, "organizace", 0);

            link.ChangeRelation(Changed(0, "kontakt", 24, 60, link.Master));
            RelationFillEventArgs fill = new RelationFillEventArgs { RelationData = new RelationDataInfo { RelationColumnName = "kontakt", ClassNumber = 24 } };
            // The fill for kontakt then filters contacts by organisation 9 (relation 1443) and
            // branch 41 (relation 1018), in that order.
            link.FillRelation(fill);

            Assert.Equal(new object[] { 9, 41 }, new[] { "organizace", "expozitura" }.Select(c => link.Master.Rows[0][c]));
            Assert.Equal(new[] { "lcs.kontaktni_osoby.cislo_organizace = 9 (relation 1443)", "lcs.kontaktni_osoby.cislo_expozitury = 41 (relation 1018)" }, fill.Omd.BrowseData.BigFilter.Conditions);
        }

        [Fact]
        public void ClassExtender825_PutsANewItemOnTheWarehousesDefaultLocation()
        {
            // The new entry takes its location from the default of the master's warehouse 3,
            // before any save.
            Record(151, 3, "implicitni_umisteni=15");
            NrsInstance issue = Instance(825);
            issue.Master.SetItem(0, "sklad", 3);

            int row = issue.NewEntry();

            Assert.Equal(15, issue.Entries.Rows[row]["umisteni"]);
        }

        [Fact]
        public void ClassExtender825_ReleasesTheActivitiesOfAnIssueToProductionSavedByItsFunction()
        {
            NrsInstance issue = Instance(825);
            // The audit transaction is named after the function. A class-115 record numbered by
            // its TransNumber with funject=1654 marks the save as made by that function. The
            // finally block ends the transaction even when Update throws.
            Noris.Kernel.Auditor.Current.Begin(825, "SkPohybVybraniZVyroby", "");
            Record(115, Noris.Kernel.Auditor.Current.TransNumber, "funject=1654");
            try { issue.Update(); }
            finally { Noris.Kernel.Auditor.Current.End(); }

            Assert.Contains(Database.Statements, s => s.StartsWith("update lcs.aktivita set stav_real=vs.cislo_vztaz_subjektu") && s.EndsWith("where p2.cislo_subjektu =" + issue.RecordNumber));
        }

        [Fact]
        public void ClassExtenderChytryFormular_LoadsTheAvailabilityAndMarksWhatItDoesNotCover()
        {
            // The entry has 10 ordered, 4 realised and 10 in units, and both availability columns
            // are empty. The two registered rows give 5 at warehouse 574 and 8 at the second
            // warehouse.
            Record(214, 5, "", "cislo_objektu,int,zdroj,int,sklad,int,pocet,decimal,pocet_real,decimal,pocet_jednotka,decimal,$udf_pocet_disp_sklad1,decimal,$udf_pocet_disp_sklad2,decimal",
                new object[] { 11, 501, 574, 10m, 4m, 10m, null, null });
            Rows("WHERE sklad = 574 AND zdroj = 501", "pocet_disp,decimal", new object[] { 5m });
            Rows("WHERE sklad = 17981027 AND zdroj = 501", "pocet_disp,decimal", new object[] { 8m });

            NrsInstance order = Instance(214, 5);
            // Retrieve fills the availability columns without marking the instance as changed.
            // Colours are keyed as "row:column".
            order.ChangeFormData(FormDataChangedSource.Retrieve);

            Assert.Equal(new object[] { 5m, 8m }, new[] { "$udf_pocet_disp_sklad1", "$udf_pocet_disp_sklad2" }.Select(c => order.Entries.Rows[0][c]));
            Assert.False(order.HasChanges);
            // 6 still to reserve: more than the 5 of warehouse 574 (red, with the row's quantity), within the 8 of the other
            Assert.Equal(new[] { "red", "red", "black" }, new[] { "0:$udf_pocet_disp_sklad1", "0:pocet_jednotka", "0:$udf_pocet_disp_sklad2" }.Select(k => order.Entries.Form.CellColors[k]));
        }

        [Fact]
        public void ClassExtenderSklPohyb_GivesItemsTheUnitOfTheirStockCard()
        {
            // Stock card 501 has unit 6, and the receipt entry drawn from source 501 has none.
            // Update copies the unit and then calls the WMS procedure with the receipt number.
            Record(343, 501, "");
            Rows("from lcs.kmenova_karta_skladu k where k.cislo_subjektu = 501", "u,int", new object[] { 6 });
            Record(210, 1, "", "cislo_objektu,int,zdroj,int,utvar,int", new object[] { 11, 501, null });
            NrsInstance receipt = Instance(210, 1);

            receipt.Update();

            Assert.Equal(6, receipt.Entries.Rows[0]["utvar"]);
            Assert.Contains("execute lcs.usp_adi_fce_wms " + receipt.RecordNumber, Database.Statements);
        }

        [Fact]
        public void RozpisSubdodavekCE_PricesAnItemAsTheSumOfItsSubcontracts()
        {
            // Subcontracts 81 and 82 have base prices 30 and 45.5. Both are linked through
            // relation 22454 to entry 11 of order 5.
            Record(22242, 81, "cena_zaklad=30");
            Record(22242, 82, "cena_zaklad=45.5");
            Record(214, 5, "", "cislo_objektu,int,cena_zaklad,decimal", new object[] { 11, 0m });
            Database.AddRelation(22454, 5, 11, 81);
            Database.AddRelation(22454, 5, 11, 82);

            NrsInstance order = Instance(214, 5);
            order.Update();

            // 30 + 45.5 = 75.5 must be stored. The entries are read back from Database, not from
            // the instance.
            Assert.Equal(75.5m, Entries(214, 5).Rows[0]["cena_zaklad"]);
        }

        [Fact]
        public void RozpisSubdodavekCE_CopiesTheSubcontractsOfTheSourceItemOnce()
        {
            // The entry comes from source item 77, whose subcontract 81 is returned by the
            // registered row.
            Record(22242, 81, "cena_jedn=10;pocet_jednotka=3;cena_zaklad=30");
            Record(214, 5, "", "cislo_objektu,int,pohyb_polozka,int,cena_zaklad,decimal", new object[] { 11, 77, 0m });
            Rows("os.cislo_objektu = 77", "cislo_subjektu,int", new object[] { 81 });

            NrsInstance order = Instance(214, 5);
            order.Update();
            // The second Update must not copy subcontract 81 again: the relation exists once, and
            // the price stays at its base of 30 (3 × 10).
            order.Update();

            Assert.Single(Database.Relations, r => r.Relation == 22454 && r.Record == 5 && r.Entry == 11);
            Assert.Equal(30m, Entries(214, 5).Rows[0]["cena_zaklad"]);
        }
    }
}
