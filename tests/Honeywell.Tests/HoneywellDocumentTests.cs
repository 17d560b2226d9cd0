/*
 * Exercises 005's barcode-label printing, credit-note and offer issuing and the profitability
 * page, along with their refusals. It uses the statically imported Stand helpers Reset, Record,
 * Rows, Master and Entries. The constructor resets the stand, deletes folder 41's printer file and
 * seeds the row that names it, so every test starts with nothing printed. Printed reads back what
 * a job wrote, in code page 1250. Tests then check the printed text, the stored records and
 * relations, the messages or the dynamic page's datastore.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Noris.Srv;
using NorisHost;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's label printing, document issuing, profitability page and batch export jobs.</summary>
    public class HoneywellDocumentTests
    {
        /// <summary>
        /// A fixed path shared by all tests, so the constructor must delete it before each one.
        /// </summary>
        private readonly string _Printer = Path.Combine(Path.GetTempPath(), "h005-printer.prn");

        public HoneywellDocumentTests()
        {
            Reset();
            File.Delete(_Printer);
            // The label printer of folder 41 is a file here (its name is the copy target).
            Rows("vs.cislo_vztahu=23168 where vs.cislo_vztaz_subjektu=41", "nazev_subjektu,string", new object[] { _Printer });
        }

        /// <summary>
        /// Read again on every access; File.ReadAllText throws if no label was written.
        /// </summary>
        private string Printed => File.ReadAllText(_Printer, Encoding.GetEncoding(1250));

        /// <summary>
        /// Only the first item has codes. Skipping the first 14 output lines, its serial SN1 fills
        /// fields 00 and 01 and its EAN field 02, and KKS-ř is printed as KKS-r. Exactly one {RB02;
        /// line appears in the whole output.
        /// </summary>
        [Fact]
        public void TiskBarcode_PrintsALabelPerItemToTheFoldersPrinter()
        {
            Record(210, 20, 41, "");
            Rows("WHERE lcs.sk_polozka.cislo_subjektu = @subjekt", "pocet_kopii,int,code1,string,code2,string,code3,string,kks_refer,string",
                new object[] { 1, "8590001", "SN1", null, "KKS-ř" }, new object[] { 1, null, null, null, "bez kódu" });

            Host.Call("TiskCarovychKoduCwl", "tisk_barcode", new[] { 20 });

            Assert.Equal(new[] { "{RB00;SN1|}", "{RV00;SN1|}", "{RB01;SN1|}", "{RV01;SN1|}", "{RB02;8590001|}", "{RV02;KKS-r|}", "", "", "{XS;I,0001,0002C2110|}" },
                Printed.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Skip(14).Take(9));
            Assert.Equal(1, Printed.Split(new[] { "{RB02;" }, StringSplitOptions.None).Length - 1);
        }

        /// <summary>
        /// Each variant is recognised by a fragment of its own query. The row asks for 2 copies, so
        /// lot LOT-77 in field 03 is printed twice. The activity variant runs on class 37 and the
        /// others on 210.
        /// </summary>
        [Theory]
        [InlineData("tisk_barcode_uid1_prj", "SELECT 1 pocet_kopii")]
        [InlineData("tisk_barcode_uid1_prj_multi", "SELECT ceiling(p.pocet_jednotka) pocet_kopii")]
        [InlineData("tisk_barcode_uid1_akt", "FROM lcs.aktivita a")]
        public void TiskBarcodeVariants_PrintTheCopiesTheirQueryGives(string action, string query)
        {
            Record(210, 20, 41, "");
            Rows(query, "pocet_kopii,int,code1,string,code2,string,code3,string,kks_refer,string", new object[] { 2, "8590001", null, "LOT-77", "K1" });

            Host.Call(action == "tisk_barcode_uid1_akt" ? 37 : 210, action, new[] { 20 }, null, null, 0);

            Assert.Equal(2, Printed.Split(new[] { "{RB03;LOT-77|}" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void TiskBarcode_RefusesAFolderWithoutLabelPrinter()
        {
            // Folder 42 has no seeded printer row, unlike folder 41.
            Record(210, 20, 42, "");
            Assert.Throws<NrsException>(() => Host.Call("TiskCarovychKoduCwl", "tisk_barcode", new[] { 20 }));
            Assert.Contains("Error: [210/42/20] Pro pořadač není definovaná tiskárna štítků (DV 23168).", Host.Messages);
        }

        /// <summary>
        /// Field 00 carries the serial V12, field 02 the EAN and field 03 the lot L9;
        /// cislo_poradace 41 is the folder whose printer row the constructor seeds.
        /// </summary>
        [Fact]
        public void TiskBarcodeOld_PrintsTheEanSerialAndLotOfEachItem()
        {
            Rows("WHERE lcs.sk_polozka.cislo_subjektu =20 AND", "ean,string,vcislo,string,sarze,string,cislo_poradace,int", new object[] { "8590001", "V12", "L9", 41 });

            Host.Call("TiskCarovychKoduCwl", "tisk_barcode_old", new[] { 20 });

            Assert.Contains("{RB00;V12|}", Printed);
            Assert.Contains("{RV02;8590001|}", Printed);
            Assert.Contains("{RB03;L9|}", Printed);
        }

        /// <summary>
        /// The row without an activity prints no label, so only one field-00 line appears.
        /// </summary>
        [Fact]
        public void TiskAktivit_PrintsTheActivitiesOfTheReceipt()
        {
            Rows("WHERE R.cislo_subjektu =20", "AKTIVITA,string,PORADAC,int", new object[] { "AKT-1", 41 }, new object[] { null, 41 });

            Host.Call(37, "tisk_aktivit", new[] { 20 }, null, null, 0);

            Assert.Contains("{RB00;AKT-1|}", Printed);
            Assert.Equal(1, Printed.Split(new[] { "{RB00;" }, StringSplitOptions.None).Length - 1);
        }

        /// <summary>
        /// Header columns the credit-note job reads, each with an empty value; the trailing ';'
        /// lets organizace and kod_meny be appended directly.
        /// </summary>
        private const string Header = "organizace2=;expozitura=;expozitura2=;obchodni_pripad=;aktivita=;utvar=;typ_ceny=;zpus_dopravy=;sklad=;datum_kurzu=;switch_mena=;kurs=;jednotka_kursu=;prepocet_eur=;poznamka=;zpus_dopr_doplnek=;dod_podm_doplnek=;";

        /// <summary>
        /// Configuration 46/46 pairs rate 21 with code D21, so the line with sazba_dph 21 gets
        /// kod_dph D21. Quantity 3 becomes -3 while the unit price 10 is kept, and the item points
        /// back to source 20, row 1. Relation 22356 links the note to 20, and the note is
        /// recalculated.
        /// </summary>
        [Fact]
        public void VystaveniDobropisu_CreditsTheSelectedLinesWithTheirSignTurned()
        {
            Database.GetConfiguration(46, 46).Set("sazba1", 21m);
            Database.GetConfiguration(46, 46).Set("kod_dph1", "D21");
            Record(211, 20, Header + "organizace=9;kod_meny=CZK", "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet_jednotka,decimal,cena_jedn,decimal,sazba_dph,decimal",
                new object[] { 201, 1, 501, 3m, 10m, 21m });
            Rows("SELECT cislo_subjektu FROM lcs.sk_polozka  WHERE cislo_objektu IN (201)", "cislo_subjektu,int", new object[] { 20 });
            Rows("where cislo_objektu = 201", "cislo_subjektu,int,nazev,string", new object[] { 20, "Zboží" });

            Host.Call("VystaveniDobropisuCwl", "vystaveni_dobropisu", new[] { 201 }, Params("poradac=46"));

            Database.StoredRecord note = Database.Records.Single(r => r.ClassNumber == 46);
            Assert.Equal(new object[] { 9, "CZK" }, new[] { "organizace", "kod_meny" }.Select(c => note.Master.Rows[0][c]));
            Assert.Equal(new object[] { 501, -3m, 10m, "D21", "Zboží", 20, 1 }, new[] { "zdroj", "pocet", "cena_jedn", "kod_dph", "nazev", "podklad", "cislo_radky_podkladu" }.Select(c => note.Entries.Rows[0][c]));
            Assert.Contains(Database.Relations, r => r.Relation == 22356 && r.Record == note.RecordNumber && r.Related == 20);
            Assert.Contains("recalc 46:0", Database.Changes);
        }

        /// <summary>
        /// Columns the offer job reads from the source; the test supplies each of them, with empty
        /// master values and DBNull entry values.
        /// </summary>
        private static readonly string[] OfferMaster = "aktivita datum_ceny datum_kurzu dic dod_podm expozitura expozitura2 hmotnost_celkem interni_doklad jednotka_kursu kod_meny kurs misto_urceni obchodni_pripad organizace2 platebni_podminka poznamka prepocet_eur priorita sklad switch_mena typ_ceny typ_uhrady umisteni utvar vicenaklady zpus_dopravy".Split(' ');
        private static readonly string[] OfferEntries = "aktivita celni_vstup cena_evid_celkem cena_evid_jedn cena_jedn_mena cena_zaklad cena_zaklad_mena cislo_subjektu datum_ceny dph_celkem dph_celkem_mena fin_stav_skladu hmotnost_jedn jakost jednotka jednotka_kursu kod_dph kod_meny koncova_cena_jedn korekce kurs nahrada obchodni_pripad organizace pocet pocet_rezervace podklad podklad_polozka povaha_transakce prepocet_jednotka puvod_ceny rabat_navic rabat_polozka region_puvodu region_urceni sazba_dph sklad spotrebni_dan spotrebni_dan_mena switch_mena typ_ceny umisteni utvar uz_id1 varianta_zbozi vyrobek vyrobni_cislo zeme_puvodu zvlastni_pohyb".Split(' ');

        [Fact]
        public void VystaveniNabidky_OffersTheSelectedLinesOfTheDocument()
        {
            // The follow-up folder query for folder 0 returns 44, the folder the offer is created
            // in.
            Rows("select poradac_navaznych_dokladu from lcs.sk_config where cislo_poradace = 0", "p,int", new object[] { 44 });
            Rows("select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in (201)", "cislo_subjektu,int", new object[] { 20 });
            Rows("select cislo_objektu from lcs.sk_polozka where cislo_objektu in (201) order by cislo_radky", "cislo_objektu,int", new object[] { 201 });
            // The entries spec lists cislo_objektu, zdroj, pocet_jednotka and cena_jedn, then
            // every OfferEntries column as a string; the row supplies the first four values and
            // then one DBNull per OfferEntries column.
            Record(211, 20, string.Concat(OfferMaster.Select(c => c + "=;")) + "organizace=9;nazev_subjektu=Popt 1",
                "cislo_objektu,int,zdroj,int,pocet_jednotka,decimal,cena_jedn,decimal," + string.Join(",", OfferEntries.Select(c => c + ",string")),
                new object[] { 201, 501, 3m, 10m }.Concat(OfferEntries.Select(c => (object)DBNull.Value)).ToArray());

            // The single result is the new offer's number. The offer takes its organisation and
            // name from document 20 with state "1", and its item refers back to object 201.
            // Document 20 moves to state "3", and relation 22241 links it to the offer.
            NrsCowley job = Host.Call("VystaveniNabidkyCwl", "vystaveni_nabidky", new[] { 201 });

            int offer = job.ResultSet.Single();
            Assert.Equal(new object[] { 9, "Popt 1", "1" }, new[] { "organizace", "nazev_subjektu", "uzivatelsky_stav" }.Select(c => Master(214, offer, c)));
            Assert.Equal(new object[] { 501, 3m, 10m, 201 }, new[] { "zdroj", "pocet_jednotka", "cena_jedn", "pohyb_polozka" }.Select(c => Entries(214, offer).Rows[0][c]));
            Assert.Equal("3", Master(211, 20, "uzivatelsky_stav"));
            Assert.Contains(Database.Relations, r => r.Relation == 22241 && r.Record == 20 && r.Related == offer);
        }

        [Fact]
        public void VystaveniNabidky_RefusesWithoutATargetFolder()
        {
            // Answer 0 is queued for the job's modal prompt, and no folder rows are seeded, so the
            // job refuses.
            ModalWindows.Answers.Enqueue(0);
            Assert.Throws<NrsException>(() => Host.Call("VystaveniNabidkyCwl", "vystaveni_nabidky", new[] { 201 }));
            Assert.Contains("Error: GatHoney000055", Host.Messages);
        }

        [Fact]
        public void Ziskovost_OpensTheProfitabilityPageWithItsTotalsRow()
        {
            // The page's select takes @cs and @cu; the seeded rows are keyed on offer 7 and level
            // 3, the record and cenova_uroven passed below.
            NrsDynamicPage.RegisterTemplate("/App/Cyvelin/Honeywell/Forms/w_ziskovost", "Records", "select * from lcs.ziskovost where nabidka = @cs and uroven = @cu");
            Rows("where nabidka = 7 and uroven = 3", "cena_zaklad_skut,decimal,cena_zaklad_zak,decimal,sleva,decimal,zisk,decimal",
                new object[] { 100m, 120m, 20m, -5m }, new object[] { 300m, 380m, 80m, -15m });

            Host.Call("ZiskovostCwl", "Ziskovost", new[] { 7 }, Params("cenova_uroven=3"));

            Datastore ds = NrsDynamicPage.Opened.Last().DataContainer.Datastores["Records"];
            // totals: 400, 500, 100 and -20; discount 100 of 500 = 20 %, profit -20 of 400 = -5 %
            Assert.Equal(new object[] { 400m, 500m, 100m, -20m, 20m, -5m }, new[] { "cena_zaklad_skut", "cena_zaklad_zak", "sleva", "zisk", "p_sleva", "p_zisk" }.Select(c => ds.Rows[2][c]));
            // The totals row comes after the two data rows, at index 2, and its zisk cell is
            // yellow.
            Assert.Equal("yellow", ds.Form.CellColors["2:zisk"]);
        }

        [Fact]
        public void Ziskovost_RefusesMoreThanOneRecord()
        {
            // The job handles one record only; two records make it throw.
            Assert.Throws<NrsException>(() => Host.Call("ZiskovostCwl", "Ziskovost", new[] { 7, 8 }));
            Assert.Contains("Error: TaldeZo000024", Host.Messages);
        }
    }
}
