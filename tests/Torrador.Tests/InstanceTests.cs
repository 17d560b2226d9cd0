/*
 * Each test makes an instance of a numbered class with NrsInstance.GetInstance and seeds records
 * and query answers through the Stand helpers (Record, V, Database.AddRows). It then changes one
 * field or relation the way the host's form would, or calls Update or Reset. Finally it checks the
 * instance's values, the statements sent, the saved record or Host.Messages. Open and Filter are
 * the only shared helpers: Open loads a saved record before a change, and Filter reads the
 * conditions an instance puts on a relation picker.
 */
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    /// <summary>The instance classes of 009, made by the host for their class numbers, with their form's changes raised as the host raises them.</summary>
    public class InstanceTests
    {
        /// <summary>
        /// xUnit builds a new InstanceTests for every test, so Reset runs before each one and no
        /// test sees another test's seeded rows or messages.
        /// </summary>
        public InstanceTests() => Reset();

        /// <summary>
        /// GetInstance only gives an empty instance of the class, so Retrieve must run before the
        /// test edits Master or Entries; otherwise the change would apply to a new record instead
        /// of the seeded one.
        /// </summary>
        private static NrsInstance Open(int classNumber, int record)
        {
            NrsInstance inst = NrsInstance.GetInstance(classNumber);
            inst.Retrieve(record);
            return inst;
        }

        /// <summary>
        /// Only the relation column name is filled in, so the instance has to pick its filter by
        /// column alone. The conditions come back in the order the instance added them, which is
        /// why tests read the first and the last.
        /// </summary>
        private static string[] Filter(NrsInstance inst, string column)
        {
            var e = new RelationFillEventArgs { RelationData = new RelationDataInfo { RelationColumnName = column } };
            inst.FillRelation(e);
            return e.Omd.BrowseData.BigFilter.Conditions.ToArray();
        }

        [Fact]
        public void AtestRem_CatalogueNumberBringsItsOrganisation()
        {
            // Record 30 of class 392 carries organisation 9, and the attest should copy that
            // organisation when the catalogue number points at it.
            Record(392, 30, V("organizace", 9));
            NrsInstance atest = NrsInstance.GetInstance(22689);
            // SetRelation goes through the DataContainer so the instance's change handler runs, as
            // it would on the form; writing the column directly would not copy the organisation.
            atest.DataContainer.SetRelation(atest.Master, 0, "katalogove_cislo", 30);
            Assert.Equal(9, atest.Master.GetItemInt32(0, "organizace"));
        }

        [Fact]
        public void AtestRem_RefusesASecondAttestOfTheCatalogueNumberAndBatch()
        {
            // Any row returned for the duplicate check's query is enough: one row counts as an
            // existing attest, so Update must throw and report the Czech error.
            Database.AddRows("FROM lcs.atest_rem_22_hlavicka WHERE cislo_subjektu != AtestRem", "x,int", new object[] { 1 });
            Assert.Throws<NrsException>(() => NrsInstance.GetInstance(22689).Update());
            Assert.Contains("Error: Pro zadané katalogové číslo a šarži již existuje Atest REM.", Host.Messages);
        }

        [Fact]
        public void DefinovanaZkouska_WarnsWhenTheMeasurementBelongsToAnotherTest()
        {
            // Measurement 44 belongs to test 6, while the line below is filled for test 5, so the
            // two disagree. povoleno_obj is "A" so that only the mismatch warning is expected.
            Record(22544, 44, V("zkouska", 6, "povoleno_obj", "A"));
            Record(22663, 8, V("druh_plastu", 5), "zkouska,int,provedeni_mereni,int", new object[] { 5, null });
            NrsInstance zkouska = Open(22663, 8);
            zkouska.DataContainer.SetRelation(zkouska.Entries, 0, "provedeni_mereni", 44);
            Assert.Contains("Warning: Zkouška na položce nesouhlasí se zkouškou na navázaném záznamu provedení měření.", Host.Messages);
            Assert.DoesNotContain("Warning: Navazovaný záznam nesplňuje podmínku povoleno OBJ.", Host.Messages);
        }

        [Fact]
        public void DefinovanaZkouskaVzor_RefusesASecondPurchaseTemplateOfThePlasticKind()
        {
            // One row for the plastic-kind check means a purchase template of kind 5 already
            // exists, so a new template of type "N" must be refused.
            Database.AddRows("FROM lcs.definovana_zkouska_vzor_22_hlavicka WHERE druh_plastu = DruhPlastu", "x,int", new object[] { 1 });
            NrsInstance vzor = NrsInstance.GetInstance(22662);
            vzor.Master.SetItem(0, "typ", "N");
            vzor.Master.SetItem(0, "druh_plastu", 5);
            Assert.Throws<NrsException>(() => vzor.Update());
            Assert.Contains("Error: Pro zadaný druh plastu již existuje definovaná zkouška vzor!", Host.Messages);
        }

        [Fact]
        public void DefinovanaZkouskaVzor_RefusesTurningATemplateIntoASecondPurchaseOne()
        {
            // The record is saved with type "R", so the check has to run again when an existing
            // template becomes "N", not only for new records.
            Record(22662, 8, V("typ", "R", "druh_plastu", 5));
            Database.AddRows("FROM lcs.definovana_zkouska_vzor_22_hlavicka WHERE druh_plastu = DruhPlastu", "x,int", new object[] { 1 });
            NrsInstance vzor = Open(22662, 8);
            vzor.Master.SetItem(0, "typ", "N");
            Assert.Throws<NrsException>(() => vzor.Update());
        }

        [Fact]
        public void EvidenceOdpadu_SumsTheWeightOfTheCountedLines()
        {
            Record(22699, 3, V("rok", 2024), "hmotnost,decimal,scitat,string", new object[] { 10m, "N" }, new object[] { 5m, "A" });
            NrsInstance evidence = Open(22699, 3);
            evidence.DataContainer.SetItem(evidence.Entries, 0, "scitat", "A");
            Assert.Equal(15m, evidence.Master.GetItemDecimal(0, "celkem_kg"));
        }

        [Fact]
        public void EvidenceOdpadu_OrganisationBringsItsIdentifiersToTheLinesWithoutSite()
        {
            Record(12, 9, V("icp", "ICP9", "icz", "ICZ9"));
            Record(22699, 3, V("rok", 2024), "provozovna,int,icp,string,icz,string", new object[] { null, null, null }, new object[] { 40, "X", "Y" });
            NrsInstance evidence = Open(22699, 3);
            evidence.DataContainer.SetRelation(evidence.Master, 0, "organizace", 9);
            Assert.Equal(new[] { "ICP9", "ICZ9", "ICP9", "X" }, new[] { evidence.Master.GetItemString(0, "icp"), evidence.Master.GetItemString(0, "icz"), evidence.Entries.GetItemString(0, "icp"), evidence.Entries.GetItemString(1, "icp") });
        }

        [Fact]
        public void MaterialovyList_RefusesASecondSheetOfTheCatalogueNumber()
        {
            Database.AddRows("FROM lcs.materialovy_list_22_hlavicka WHERE", "x,int", new object[] { 1 });
            Assert.Throws<NrsException>(() => NrsInstance.GetInstance(22688).Update());
            Assert.Contains("Error: Pro zadané katalogové číslo již existuje materiálový list.", Host.Messages);
        }

        [Fact]
        public void PlanovaniVyroby_NewOrderMovesTheOtherUnconfirmedPlans()
        {
            // The plan stands at position 2, unconfirmed, at workplace 4; moving it to 5 and
            // saving must send one UPDATE carrying record 8, workplace 4, the new order 5, the old
            // order 2, a confirmation flag and the current user number.
            Record(22692, 8, V("pracoviste", 4, "poradi_plan", 2, "potvrzeni_plan", "N"));
            NrsInstance plan = Open(22692, 8);
            plan.Master.SetItem(0, "poradi_plan", 5);
            plan.Update();
            Assert.Contains(Database.Statements, s => s.StartsWith("UPDATE lcs.planovani_vyroby_22") && s.EndsWith("PlanovaniVyroby=8, Pracoviste=4, Poradi=5, PoradiPuvodni=2, Potvrzeno='A', Uzivatel=" + Noris.Srv.gCache.UserNumber));
        }

        [Fact]
        public void PlanovaniVyroby_RefusesAnOrderBeforeAConfirmedOne()
        {
            Record(22692, 8, V("pracoviste", 4, "poradi_plan", 6, "potvrzeni_plan", "N"));
            // The highest confirmed order is 5, so moving the plan from 6 to 3 would put it before
            // a confirmed one; the error quotes both 3 and 5.
            Database.AddRows("SELECT MAX(poradi_plan) FROM lcs.planovani_vyroby_22", "m,int", new object[] { 5 });
            NrsInstance plan = Open(22692, 8);
            plan.Master.SetItem(0, "poradi_plan", 3);
            Assert.Throws<NrsException>(() => plan.Update());
            Assert.Contains("Error: Pořadí 3 nelze přiřadit, již existuje zaplánované pořadí 5.", Host.Messages);
        }

        [Fact]
        public void PlochaScrapu_EmptyingTheAreaDropsItsItemAndSupplier()
        {
            // Area 90 is at state 2 with item 100 and supplier 9. Setting state "0" and saving
            // must clear the item to null, and the supplier must read back as 0.
            Record(22647, 90, V("stav_zaplneni", 2, "aktualni_polozka", 100, "dodavatel", 9));
            NrsInstance plocha = Open(22647, 90);
            plocha.ChangeItem("stav_zaplneni", "0");
            plocha.Update();
            Assert.True(Database.Load(22647, 90).Master.IsNull(0, "aktualni_polozka"));
            Assert.Equal(0, Master<int>(22647, 90, "dodavatel"));
        }

        [Fact]
        public void PlochaScrapu_RefusesStateOneWithoutItem()
        {
            Record(22647, 90, V("stav_zaplneni", 0));
            // The refusal comes from ChangeItem itself, before any save, because the area has no
            // item to justify state "1".
            Assert.Throws<NrsException>(() => Open(22647, 90).ChangeItem("stav_zaplneni", "1"));
            Assert.Contains("Error: Ploše scrapu bez přiřazené položky nezle nastavit stav '1'", Host.Messages);
        }

        [Fact]
        public void RecepturaAPodavace_RefusesMoreThanThePackageHolds()
        {
            // The line's package 70 holds 5. Setting the quantity to 6 exceeds it and must throw
            // at once, with the message quoting 6 and 5.
            Record(22657, 60, V("stav", "P"), "zdroj,int,baleni,int,mnozstvi_skutecne,decimal,mnozstvi,decimal", new object[] { 100, 70, 5m, 5m });
            NrsInstance receptura = Open(22657, 60);
            Assert.Throws<NrsException>(() => receptura.DataContainer.SetItem(receptura.Entries, 0, "mnozstvi", 6m));
            Assert.Contains("Error: Množství: 6 nemůže být větší než množství v balení: 5.", Host.Messages);
        }

        [Fact]
        public void RecepturaAPodavace_ALineWithoutSourceDoesNotStopTheSave()
        {
            // The line has no source (zdroj null). The save must still go through and keep the
            // total ratio of 100 on the master.
            Record(22657, 60, V("stav", "P", "vyrobni_prikaz", 5), "zdroj,int,mnozstvi,decimal", new object[] { null, 2m });
            Record(1188, 5, V("qty", 0m));
            NrsInstance receptura = Open(22657, 60);
            receptura.Master.SetItem(0, "pomer_celkem", 100m);
            receptura.Update();
            Assert.Equal(100m, Master<decimal>(22657, 60, "pomer_celkem"));
        }

        [Fact]
        public void RecepturaAPodavace_FinishingTheOrderEndsItsRecipe()
        {
            Record(22657, 60, V("stav", "P", "vyrobni_prikaz", 5));
            // The query that finds the recipe of production order 5 answers with record 60, which
            // links the order to recipe 60.
            Database.AddRows("FROM lcs.receptura_a_podavace_22_hlavicka WHERE vyrobni_prikaz = VyrobniPrikaz", "cislo_subjektu,int", new object[] { 60 });
            Record(1188, 5, V("status", "J"));
            NrsInstance vp = Open(1188, 5);
            // The status moves from "J" to "A". Saving the order is expected to set its recipe's
            // state to "U".
            vp.Master.SetItem(0, "status", "A");
            vp.Update();
            Assert.Equal("U", Master<string>(22657, 60, "stav"));
        }

        [Fact]
        public void SazbaBonusVyroby_RefusesASecondRateOfTheCostCentreAndShift()
        {
            // One row from the duplicate query means this cost centre and shift already have a
            // rate, so even an empty new record is refused.
            Database.AddRows("FROM lcs.sazba_bonus_vyroby_22", "x,int", new object[] { 1 });
            Assert.Throws<NrsException>(() => NrsInstance.GetInstance(22697).Update());
            Assert.Contains("Error: Záznam s touto kombinací nákladového okruhu a číslem směny již existuje.", Host.Messages);
        }

        [Fact]
        public void VyrobniSazbaScrapu_OffersOnlyScrapProductsOfTheirMaterialForms()
        {
            // The first condition limits the picker to stock cards of type 'W'; the last limits
            // the material form to the three listed references. The conditions in between are not
            // checked.
            string[] filter = Filter(NrsInstance.GetInstance(22661), "vyrobek");
            Assert.Equal("lcs.kmenova_karta_skladu.typ_kmen_karta IN ('W')", filter[0]);
            Assert.Equal("lcs.forma_materialu_22.reference_subjektu in ('6', 'S', 'V')", filter.Last());
        }

        [Fact]
        public void ZakazkaScrapConfig_NeedsTheWarehouseOnASavedConfiguration()
        {
            // The saved configuration has a folder and a card but no warehouse, so Update must
            // refuse it.
            Record(22660, 5, V("poradac_vyrobnich_prikazu", 88, "karta_fiktivniho_polotovaru", 100));
            Assert.Throws<NrsException>(() => Open(22660, 5).Update());
            Assert.Contains("Error: Sklad musí být zadán.", Host.Messages);
        }

        [Fact]
        public void ZakazkaScrapConfig_NeedsTheWarehouseOnANewConfiguration()
        {
            // The same check has to hold on a new, never-retrieved configuration with the same two
            // values set.
            NrsInstance config = NrsInstance.GetInstance(22660);
            config.Master.SetItem(0, "poradac_vyrobnich_prikazu", 88);
            config.Master.SetItem(0, "karta_fiktivniho_polotovaru", 100);
            Assert.Throws<NrsException>(() => config.Update());
            Assert.Contains("Error: Sklad musí být zadán.", Host.Messages);
        }

        [Fact]
        public void ZakazkaScrap_NewJobTakesTodayAndTheWarehouseOfTheFolder()
        {
            // The folder configuration names warehouse 3. Reset must fill a new job with today's
            // date and that warehouse.
            Database.GetConfiguration(22659, 0).Set("sklad", 3);
            NrsInstance zakazka = NrsInstance.GetInstance(22659);
            zakazka.Reset();
            Assert.Equal(System.DateTime.Today, zakazka.Master.GetItemDateTime(0, "datum_plan"));
            Assert.Equal(3, zakazka.Master.GetItemInt32(0, "sklad"));
        }

        [Fact]
        public void ZakazkaScrap_NeedsTheWarehouseInTheFolderConfiguration()
        {
            // With no warehouse in the folder configuration, Reset itself throws; Said checks the
            // message kind and its text separately.
            Assert.Throws<NrsException>(() => NrsInstance.GetInstance(22659).Reset());
            Assert.True(Said("Error", "V konfiguraci pořadače není nastaven sklad."));
        }
    }
}
