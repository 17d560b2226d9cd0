/*
 * These CowleyTests cases cover more Torrador functions: a structured stock card number, attests,
 * measurement orders, production orders, changing a package's contents and importing measured
 * values. Tests seed records and canned query rows, then run the function in one of two ways. One
 * is by hand with GetCowley, Initialize and Run, skipping Init and its licence check; the other is
 * through Host.Call, which runs Init. Helpers return the function object so that tests can read
 * its ResultSet.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Cyvelin.Torrador;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    public partial class CowleyTests
    {
        /// <summary>
        /// Gives each key of VztahyDict, in enumeration order, the value i, the reference R+i and
        /// the name N+i. The tests expect eleven keys, so the references join to R1 through R11.
        /// </summary>
        private static NrsCowley StrukturovaneCislo()
        {
            var parametry = new Dictionary<string, object>();
            int i = 1;
            foreach (string vztah in VytvoreniStrukturovanehoCislaCwl.VztahyDict.Keys)
            {
                parametry[vztah] = i;
                parametry[vztah + "_refer"] = "R" + i;
                // i++ sits on the last of the three uses, so all three values of one key share the
                // same i.
                parametry[vztah + "_nazev"] = "N" + i++;
            }
            // No records are passed, and the result comes back through the session's UserData
            // rather than through ResultSet.
            return Host.Call("VytvoreniStrukturovanehoCislaCwl", "VytvoreniStrukturovanehoCisla", null, parametry);
        }

        [Fact]
        public void VytvoreniStrukturovanehoCisla_JoinsTheReferencesOfTheParts()
        {
            StrukturovaneCislo();
            // The function leaves its result in session UserData under StrukturovaneCisloKKZM.
            // Removing it right away leaves the session without that entry.
            var result = (VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult)Noris.Current.Session.UserData.GetValue("StrukturovaneCisloKKZM");
            Noris.Current.Session.UserData.Remove("StrukturovaneCisloKKZM");
            Assert.Equal("R1R2R3R4R5R6R7R8R9R10R11", result.Reference);
            // The material code (the 7th part) is no part of the name.
            Assert.Equal("N1 N2 N3 N4 N5 N6 N8 N9 N10 N11", result.Nazev);
            // barva is the sixth key, so it was given i = 6.
            Assert.Equal(6, result.Vztahy["barva"]);
        }

        [Fact]
        public void VytvoreniStrukturovanehoCisla_RefusesAReferenceThatExists()
        {
            // A card found with the joined reference makes the function throw with the
            // already-exists message.
            Database.AddRows("FROM lcs.kmenova_karta_skladu WHERE reference_subjektu = Reference", "cislo_subjektu,int", new object[] { 100 });
            Assert.Throws<NrsException>(() => StrukturovaneCislo());
            Assert.Contains("Error: Kmenová karta s referencí 'R1R2R3R4R5R6R7R8R9R10R11' již existuje.", Host.Messages);
        }

        [Fact]
        public void ZalozitAtest_MakesAnAttestPerCatalogueNumberAndBatchAndLinksTheOrder()
        {
            Record(214, 9, V("stav", "0"));
            // The order-line query yields record 99, which must end up linked to record 9 through
            // relation 25082.
            Database.AddRows("FROM lcs.sk_polozka zak_obj_pol", "cislo_subjektu,int", new object[] { 99 });
            // Parameters go into Params row 0 before Initialize(9) on record 9 of class 214. Run
            // follows without Init.
            NrsCowley cwl = NrsCowley.GetCowley(214, "ZalozitAtest", 0);
            foreach (var p in new (string, object)[] { ("katalogove_cislo", 30), ("sarze", 40), ("materialovy_list", 50), ("materialovy_list_polozka", 1), ("materialovy_list_cislo_radky", 1),
                ("vlastnost_zkousky", 60), ("vysledna_hodnota", 70), ("vysledek_mereni", 1.5m), ("merena_vlastnost", 80), ("merena_vlastnost_pocet", 1) })
                cwl.Params.SetItem(0, p.Item1, p.Item2);
            cwl.Initialize(9);
            cwl.Run();
            Database.StoredRecord atest = Database.Load(22689, cwl.ResultSet.Single());
            // The attest carries catalogue number 30 and batch 40. Its line has measured value 70
            // and result 1.5.
            Assert.Equal(new[] { 30, 40 }, new[] { "katalogove_cislo", "sarze" }.Select(c => Datastore.GetItem<int>(atest.Master.Rows[0], c)));
            Assert.Equal(70, atest.Entries.GetItemInt32(0, "hodnota_mereni_atest"));
            Assert.Equal(1.5m, atest.Entries.GetItemDecimal(0, "zmereno"));
            Assert.Contains(Database.Relations, r => r.Relation == 25082 && r.Record == 99 && r.Related == 9);
        }

        /// <summary>
        /// Seeds sample 70 in state N and one row of defined test DZ-8, whose existujici_objednavka
        /// carries any order the samples already have. With behindCheck false the function goes
        /// through Host.Call, so Init and its licence check run.
        /// </summary>
        private static NrsCowley ObjednavkaMereni(string existujici, bool behindCheck = true)
        {
            Record(22546, 70, V("stav", "N"));
            Database.AddRows("FROM lcs.definovana_zkouska_22_hlavicka dzh", "organizace,int,zdroj,int,zdroj_pocet,int,pocet,decimal,podminky_mereni,int,vzorek,int,vysledek_zkousky,int,dzh_refer,string,dzp_cislo_radky,int,existujici_objednavka,string",
                new object[] { 9, 100, 1, 1m, 15, 70, null, "DZ-8", 1, existujici });
            var parametry = new (string, object)[] { ("sklad", 3), ("poradac_objednavek_mereni", 5), ("definovana_zkouska", 8), ("zalozit", "V") };
            if (!behindCheck) return Host.Call("ZalozitObjednavkuMereniCwl", "ZalozitObjednavkuMereni", new[] { 70 }, parametry.ToDictionary(p => p.Item1, p => p.Item2));
            NrsCowley cwl = NrsCowley.GetCowley(22546, "ZalozitObjednavkuMereni", 0);
            foreach (var p in parametry) cwl.Params.SetItem(0, p.Item1, p.Item2);
            cwl.Initialize(70);
            // The licence check stands in CheckParams; the function runs behind it.
            cwl.ParamsOK = true;
            cwl.Run();
            return cwl;
        }

        [Fact]
        public void ZalozitObjednavkuMereni_OrdersTheDefinedTestForTheSamples()
        {
            NrsCowley cwl = ObjednavkaMereni(null);
            // The new order lands in folder 5, and its line names defined test 8 and sample 70.
            // The sample moves from N to O.
            Database.StoredRecord objednavka = Database.Load(213, cwl.ResultSet.Single());
            Assert.Equal(5, objednavka.FolderNumber);
            Assert.Equal(8, objednavka.Entries.GetItemInt32(0, "lcs_uda_sk_polozka_definovana_zkouska"));
            Assert.Equal(70, objednavka.Entries.GetItemInt32(0, "lcs_uda_sk_polozka_vzorek"));
            Assert.Equal("O", Master<string>(22546, 70, "stav"));
        }

        [Fact]
        public void ZalozitObjednavkuMereni_RefusesSamplesAlreadyOrdered()
        {
            // With OBJ-1 already ordered, the function throws, names OBJ-1, and the sample keeps
            // stav N.
            Assert.Throws<NrsException>(() => ObjednavkaMereni("OBJ-1"));
            Assert.Contains("Error: Pro některé vzorky již existuje dodavatelská objednávka měření: OBJ-1", Host.Messages);
            Assert.Equal("N", Master<string>(22546, 70, "stav"));
        }

        [Fact]
        public void ZalozitObjednavkuMereni_TheLicenceCheckRefusesTheJob()
        {
            // Init runs here, and its licence check refuses the function, so the last message is
            // that refusal.
            Assert.Throws<NrsException>(() => ObjednavkaMereni(null, false));
            Assert.Equal("Error: Funkce ZalozitObjednavkuMereniCwl není pro toto datové místo licencována.", Host.Messages.Last());
        }

        /// <summary>
        /// Seeds part 9 (source 100, reference D-9), card 100 with the given prefix, and operation
        /// record 44 of department 55. A stock_of_dep row gives stock 3 and folder 88. A null
        /// prefix is the refusal case.
        /// </summary>
        private static NrsCowley VyrobniPrikaz(int? prefix)
        {
            Record(1151, 9, V("source", 100, NrsInstance.ReferenceColumn, "D-9"));
            Record(343, 100, V("prefix", prefix));
            Record(1163, 44, V("depart", 55));
            Database.AddRows("FROM lcs.stock_of_dep", "stock,int,folder_po,int", new object[] { 3, 88 });
            return RunBehindCheck(1151, "ZalozitVyrobniPrikaz", new[] { 9 }, ("a_operation_mod", 44));
        }

        [Fact]
        public void ZalozitVyrobniPrikaz_MakesAnOrderOnTheDepartmentStockOfThePrefix()
        {
            NrsCowley cwl = VyrobniPrikaz(12);
            int vp = cwl.ResultSet.Single();
            Assert.Equal(88, Database.Load(1188, vp).FolderNumber);
            // The new order sits in folder 88 with operation 44, stock 3 and qty 1.
            Assert.Equal(new object[] { 44, 3, 1m }, new object[] { Master<int>(1188, vp, "a_operation_mod"), Master<int>(1188, vp, "stock"), Master<decimal>(1188, vp, "qty") });
            // Changes must record function 2899 run on the new class 1188 order.
            Assert.Contains("function 2899 1188:" + vp, Database.Changes);
        }

        [Fact]
        public void ZalozitVyrobniPrikaz_NeedsTheCardPrefix()
        {
            Assert.Throws<NrsException>(() => VyrobniPrikaz(null));
            Assert.Contains("Error: Dílec 'D-9' není založen dle prefixu kmenové karty.", Host.Messages);
        }

        [Fact]
        public void ZmenaObsahuBaleni_MovesThePackageToTheTargetCardThroughAnIssueAndReceipt()
        {
            // Stock 3's folder for card-swap issue slips is 70, and package 80 holds source 100.
            Record(151, 3, V("por_vydejek_zamena_karet", 70));
            Record(22351, 80, V("zdroj", 100, "sarze", 0));
            // Decomposition 500 of package 80 has 5 units in stock 3, at location 41 per the next
            // two queries.
            Database.AddRows("from lcs.stav_sk_rozpad r where r.pocet_stav > 0 and r.uz_id1 = 80", "rozpad,int,sklad,int,zdroj,int,pocet_stav,decimal", new object[] { 500, 3, 100, 5m });
            Database.AddRows("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu", "uz_id1,string,umisteni,int", new object[] { "80", 41 });
            Database.AddRows("select vyrobni_cislo, umisteni from lcs.sk_polozka where cislo_objektu", "vyrobni_cislo,int,umisteni,int", new object[] { 0, 41 });
            // The issue slip made is record 81 and its line 82 (the stand-in numbers new records after the stored ones).
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =81", "cislo_objektu,int", new object[] { 82 });
            // The target card 120 is the only parameter; the test that omits it expects a throw.
            NrsCowley cwl = Host.Call("ZmenaObsahuBaleniCwl", "ZmenaObsahuBaleni", new[] { 80 }, P(("cilova_kkzm_pro_prevod", 120)));
            int prijemka = cwl.ResultSet.Single();
            // Issue slip 81 is filed in folder 70 with all 5 units, and the receipt of class 210
            // carries card 120. The package itself switches to 120, and both documents are
            // realised.
            Assert.Equal(70, Database.Load(211, 81).FolderNumber);
            Assert.Equal(5m, Entries(211, 81).GetItemDecimal(0, "pocet"));
            Assert.Equal(120, Entries(210, prijemka).GetItemInt32(0, "zdroj"));
            Assert.Equal(120, Master<int>(22351, 80, "zdroj"));
            Assert.Contains("realizuj 211:81", Database.Changes);
            Assert.Contains("realizuj 210:" + prijemka, Database.Changes);
        }

        [Fact]
        public void ZmenaObsahuBaleni_NeedsTheTargetCard()
        {
            Assert.Throws<NrsException>(() => Host.Call("ZmenaObsahuBaleniCwl", "ZmenaObsahuBaleni", new[] { 80 }));
            Assert.Contains("Error: Cílová KKZM pro převod musí být zadána.", Host.Messages);
        }

        /// <summary>An import definition (class 22669) with every column of its class.</summary>
        private static void ImportDefinition(int number, int targetClass, string updateSelect, string attributes)
        {
            // Every public static Master_ field of ImportDefinitionInst holds a column name. All
            // start as null so the stored master row has each column, and then only the needed
            // ones are set.
            var columns = typeof(Noris.Cyvelin.Zkouska.ImportDefinitionInst).GetFields().Where(f => f.Name.StartsWith("Master_")).ToDictionary(f => (string)f.GetValue(null), f => (object)null);
            columns["nazev_subjektu"] = "Import " + number;
            columns["update_select"] = updateSelect;
            columns["target_class_number"] = targetClass;
            columns["master_attributes"] = attributes;
            columns["db_connect"] = 9;
            Database.Store(22669, number, 0, columns);
            // Registers this definition's number as the answer to the definition lookup for
            // targetClass.
            Database.AddRows("target_class_number = ClassNumber  -- ClassNumber=" + targetClass, "cislo_nonsubjektu,int", new object[] { number });
        }

        [Fact]
        public void ImportHodnotMereniTp_UpdatesTheTestResultsAndTheirMeasuredProperties()
        {
            Record(1652, 9, V("sql_server", "TP", "db_name", "Lab"));
            Record(22672, 500, V("poznamka", ""));
            Record(22673, 600, V("vysledek_mereni", 0m));
            ImportDefinition(1, 22672, "SELECT * FROM tp.vysledky", "poznamka");
            ImportDefinition(2, 22673, "SELECT * FROM tp.mereni", "vysledek_mereni");
            // Each import row names a target record and its new value: record 500 gets poznamka "z
            // TP", and record 600 gets vysledek_mereni 1.5.
            Database.AddRows("SELECT * FROM tp.vysledky", "source_record_number,int,target_record_number,int,poznamka,string", new object[] { 1, 500, "z TP" });
            Database.AddRows("SELECT * FROM tp.mereni", "source_record_number,int,target_record_number,int,vysledek_mereni,decimal", new object[] { 2, 600, 1.5m });
            NrsCowley cwl = Host.Call("ImportHodnotMereniTpCwl", "ImportHodnotMereniTp");
            // Only record 500 of the results class is in ResultSet, although record 600 is updated
            // too.
            Assert.Equal(new[] { 500 }, cwl.ResultSet);
            Assert.Equal("z TP", Master<string>(22672, 500, "poznamka"));
            Assert.Equal(1.5m, Master<decimal>(22673, 600, "vysledek_mereni"));
        }

        [Fact]
        public void ImportHodnotMereniTp_NeedsTheDefinitionOfTheResults()
        {
            // With no definitions registered the call does not throw. It reports the missing
            // definition and changes nothing.
            Host.Call("ImportHodnotMereniTpCwl", "ImportHodnotMereniTp");
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: Nepodařilo se dohledat aktivní a nestandardní definici importu pro třídu"));
            Assert.Empty(Database.Changes);
        }
    }
}
