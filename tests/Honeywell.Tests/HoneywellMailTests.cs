/*
 * Tests the mailing jobs end to end: each test seeds records, relations and canned query results
 * through the shared Stand helpers, runs a job through the host, then reads the message left in
 * the mailing outbox. The constructor resets that shared state and clears the current user before
 * every test, because the purchase-order jobs take their sender from the user. Each job (price
 * list, offer, purchase order) has a success case checking recipient, subject, body and
 * attachment, and refusal cases that must leave the outbox empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Noris.Srv;
using NorisHost;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's jobs that mail documents through the communicator; the mail lands in the stand-in's outbox.</summary>
    public class HoneywellMailTests
    {
        public HoneywellMailTests()
        {
            // xUnit builds a new instance for every test, so this reset runs before each one and
            // nothing seeded by an earlier test is still there.
            Reset();
            // The purchase-order theory is the only test that sets a user; clearing the number and
            // name here keeps that sender out of the other tests.
            gCache.UserNumber = 0;
            gCache.UserName = null;
        }

        /// <summary>
        /// Single throws unless exactly one message was sent, so every assertion made through Sent
        /// also checks that the job mailed once and no more.
        /// </summary>
        private static MailMessage Sent => MailingSupport.Outbox.Single();

        [Fact]
        public void CenikCijPdf_MailsThePriceListAsHtmlToTheOrganisation()
        {
            // The class-12 organisation record carries the recipient's address; the empty second
            // address must not add a recipient, which the single To assertion confirms.
            Record(12, 9, "e_mail=odberatel@firma.cz;e_mail2=");
            // Price list 40 starts in user state 1; the last assertion expects the job to have
            // raised it to 2.
            Record(214, 40, "reference_subjektu=C-1;datum_ceny=2024-03-01;uzivatelsky_stav=1");
            // Relation 5510 links the price list to organisation 9, which is where the recipient
            // comes from.
            Database.AddRelation(5510, 9, 0, 40);
            // The header query is matched by its FROM text; only the first row has every column
            // filled, and the other two rows carry just a first value.
            Rows("FROM lcs.expozitura_vlastni o", "nazev_subjektu,string,ulice,string,misto,string,telefon,string,fax,string,org_nazev,string,datum_ceny,DateTime,kod_meny,string",
                new object[] { "Pobočka A", "U1", "Praha", "1", "2", "Odběratel", new DateTime(2024, 3, 1), "Kč" }, new object[] { "B" }, new object[] { "C" });
            // The single item has price 80 and end price 100; the page must show both with two
            // decimals and a difference of 20.00, that is 100 minus 80.
            Rows("JOIN lcs.sk_polozka sp ON sh.cislo_subjektu = sp.cislo_subjektu", "poradi,string,grupa,string,status,string,zdroj_refer,string,zdroj_nazev,string,cena,decimal,koncova_cena_jedn,decimal",
                new object[] { "1", "1", "N", "P1", "Pumpa", 80m, 100m });

            // One selected price list needs no mail code; the next test shows that two selected
            // price lists do.
            Host.Call("CenikCijPdfCwl", "cenik_v_html_cij_gat", new[] { 40 });

            Assert.Equal("odberatel@firma.cz", Sent.To.Single().Address);
            Assert.Equal("Ceník", Sent.Subject);
            Assert.StartsWith("Vážení zákazníci,", Sent.Body);
            // The price date must appear as day.month.year without leading zeros.
            Assert.Contains("s platností od 1.3.2024", Sent.Body);
            // The file name is built from the price list's reference C-1, so each price list gets
            // its own attachment.
            Assert.Equal("cenik_C-1.html", Sent.Attachments.Single().Name);
            // The same file is also written to the download path; the row checks the two-decimal
            // prices and the computed difference.
            Assert.Contains("<td>P1</td><td>Pumpa</td><td>80.00</td><td>100.00</td><td>20.00</td>", File.ReadAllText(Path.Combine(gCache.GetDownloadPath(), "cenik_C-1.html")));
            Assert.Contains("<td>P1</td><td>Pumpa</td><td>80.00</td><td>100.00</td><td>20.00</td>", File.ReadAllText(Path.Combine(gCache.GetDownloadPath(), "cenik_C-1.html")));
            // After mailing, the job moves the price list's user state from 1 to 2.
            Assert.Equal("2", Master(214, 40, "uzivatelsky_stav"));
        }
    
        [Fact]
        public void CenikCijPdf_NeedsAMailCodeForSeveralPriceLists()
        {
            // No records are seeded here: selecting two price lists without a mail code is enough
            // to make the job refuse.
            Assert.Throws<NrsException>(() => Host.Call("CenikCijPdfCwl", "cenik_v_html_cij_gat", new[] { 40, 41 }));
            // Host messages keep the "Error: " prefix, and the assertion pins the exact wording of
            // the refusal.
            Assert.Contains("Error: Je třeba vybrat mailkód pro určení adresátů.", Host.Messages);
            Assert.Empty(MailingSupport.Outbox);
        }

        [Fact]
        public void CenikCijPdf_RefusesAPriceListWhoseOrganisationHasNoMail()
        {
            // Both address fields are empty, so the job finds no recipient and refuses instead of
            // sending a message without a To address.
            Record(12, 9, "e_mail=;e_mail2=");
            Record(214, 40, "reference_subjektu=C-1;datum_ceny=2024-03-01");
            Database.AddRelation(5510, 9, 0, 40);

            Assert.Throws<NrsException>(() => Host.Call("CenikCijPdfCwl", "cenik_v_html_cij_gat", new[] { 40 }));
            Assert.Contains("Error: Nedohledali se adresáti pro hromadné odeslání.", Host.Messages);
            Assert.Empty(MailingSupport.Outbox);
        }

        /// <summary>
        /// These are the offer's header columns. Each one is declared as a string column and, apart
        /// from the first, filled with its own name, so the page can be searched for a known value.
        /// </summary>
        private static readonly string[] OfferHeader = "dod_fax dod_misto dod_nazev dod_psc dod_telefon dod_ulice expozitura_vlastni_fax expozitura_vlastni_misto expozitura_vlastni_nazev_plny expozitura_vlastni_psc expozitura_vlastni_telefon expozitura_vlastni_ulice fak_misto fak_nazev fak_psc fak_ulice objednavajici objednavka_refer org_dic org_ico org_misto org_nazev org_psc org_ulice plat_podm_ref poznamka prijemce sklad_refer zakazka_refer zp_dopr_nazev".Split(' ');

        /// <summary>The communicator's job as the host starts it from the user's client: Init runs once the records are set.</summary>
        private static void RunFromClient(int classNumber, string function, params int[] records)
        {
            // Interactive is set before Initialize, so the job is already marked as started from
            // the client when it receives the selected records.
            NrsCowley cowley = NrsCowley.GetCowley(classNumber, function, 0, true);
            cowley.Interactive = true;
            cowley.Initialize(new Int32Array(records), null);
            cowley.Run();
        }

        [Fact]
        public void NabidkaPdfCij_MailsTheOffersAsHtmlToTheResponsibleEmployees()
        {
            // Offer 40 belongs to organisation 9 in state 0; its reference N-40 becomes part of
            // the subject and the attachment name.
            Record(214, 40, "organizace=9;stav=0;reference_subjektu=N-40");
            Record(22, 5, "e_mail=prodej@firma.cz;e_mail2=");
            // Relation 10830 yields employee 5, and that employee's class-22 record holds the
            // address the offer is sent to.
            Rows("select distinct cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu=10830", "z,int", new object[] { 5 });
            // The first four cells are reference, state and two dates; dod_fax gets a fixed value
            // and every other header column its own name, so the bold cell checked below shows
            // which column the page prints.
            Rows("sh.nazev_subjektu objednavka_refer", "doklad_refer,string,stav,string,objednavka_datum,DateTime,datumvyst,DateTime," + string.Join(",", OfferHeader.Select(c => c + ",string")),
                new object[] { "N-40", "0", new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), "Fax" }.Concat(OfferHeader.Skip(1).Select(c => (object)c)).ToArray());

            // Unlike the price list, this job is started the way the client starts it, with the
            // interactive flag set.
            RunFromClient(214, "nabidka_html_cij_gat", 40);

            Assert.Equal("prodej@firma.cz", Sent.To.Single().Address);
            Assert.Equal("NABÍDKY :N-40", Sent.Subject);
            Attachment html = Sent.Attachments.Single();
            Assert.Equal("N-40.htm", html.Name);
            // The attachment stream is read back, and it must show the branch's full name in bold.
            Assert.Contains("<b>expozitura_vlastni_nazev_plny</b>", new StreamReader(html.ContentStream).ReadToEnd());
        }

        [Fact]
        public void NabidkaPdfCij_RefusesDocumentsOfDifferentOrganisations()
        {
            Record(214, 40, "organizace=9;stav=0");
            // Offers 40 and 41 belong to organisations 9 and 8, and the job refuses to mail a
            // selection that mixes organisations.
            Record(214, 41, "organizace=8;stav=0");
            Assert.Throws<NrsException>(() => RunFromClient(214, "nabidka_html_cij_gat", 40, 41));
            Assert.Contains("Error: Liší se organizace vybraných dokladů.", Host.Messages);
        }
    
        /// <summary>
        /// The order's header columns, each declared as a string and filled with its own name, like
        /// the offer's.
        /// </summary>
        private static readonly string[] OrderHeader = "dod_fax dod_telefon expozitura_vlastni_fax expozitura_vlastni_misto expozitura_vlastni_nazev_plny expozitura_vlastni_psc expozitura_vlastni_telefon expozitura_vlastni_ulice fak_misto fak_nazev fak_psc fak_ulice org_misto org_nazev org_psc org_ulice plat_podm_ref poznamka prijemce sklad_refer zp_dopr_ref".Split(' ');

        /// <summary>
        /// The three order functions differ in the own-company text they print and in whether they
        /// show prices: the two foreign variants print the customs name, and only the s_cenou
        /// variant prints the unit price 12.5.
        /// </summary>
        [Theory]
        [InlineData("objednavka_v_html_cea", "GatHoney00004212345678")]
        [InlineData("objednavka_zahr_v_html_cea", "Czech Republic")]
        [InlineData("objednavka_zahr_v_html_s_cenou", "Czech Republic")]
        public void ObjednavkaHtml_MailsThePurchaseOrderAsHtmlFromTheUser(string function, string ownCompanyLine)
        {
            // User 5 becomes the sender: the class-22 record gives the From address, and the user
            // name is its display name.
            gCache.UserNumber = 5;
            gCache.UserName = "Jan Novák";
            Record(22, 5, "e_mail=jan@firma.cz;e_mail2=");
            Record(12, 9, "e_mail=dodavatel@firma.cz;e_mail2=");
            // Relation 10781 links order 20 to supplier 9, whose address is the only recipient.
            Database.AddRelation(10781, 20, 0, 9);
            // the signature query stored as the PODPIS text, completed with the user's number
            Rows("s.reference_subjektu = 'PODPIS'", "poznamka,string", new object[] { "select podpis from lcs.zamestnanci where cislo_subjektu = " });
            // The stored text with user number 5 appended forms exactly this query; its single row
            // becomes the whole mail body.
            Rows("select podpis from lcs.zamestnanci where cislo_subjektu = 5", "podpis,string", new object[] { "Jan Novák, nákup" });
            // One order line: unit price 12.5, quantity 4 and source reference V-1, with the
            // unused columns left null.
            Rows("execute lcs.nsp_dw_objednavka_oly_nested", "cislo_radky,int,datum_plan,DateTime,cena_jedn,decimal,pocet,decimal,alternativni_nazev,string,e_mail,string,kod_meny,string,mj_refer,string,mj_refer_refer,string,nakupci,string,poznamka,string,telefon,string,zam_fax,string,zdroj_nazev,string,zdroj_refer,string",
                new object[] { 1, null, 12.5m, 4m, null, null, "CZK", "ks", "ks", null, null, null, null, "Ventil", "V-1" });
            // Header language 1; every other header column holds its own name.
            Rows("execute lcs.nsp_dw_objednavka_oly ", "doklad_refer,string,jazyk,int,datumvyst,DateTime,objednavka_datum,DateTime," + string.Join(",", OrderHeader.Select(c => c + ",string")),
                new object[] { "OV-20", 1, new DateTime(2024, 3, 2), new DateTime(2024, 3, 1) }.Concat(OrderHeader.Select(c => (object)c)).ToArray());
            // The own organisation's customs name is the text the foreign variants must print.
            Rows("from lcs.organizace_vlastni o", "nazev_subjektu,string,ulice,string,psc,string,misto,string,ico,string,dic,string,spisova_znacka,string,celni_nazev,string",
                new object[] { "Vlastní s.r.o.", "Ulice 1", "11000", "Praha", "12345678", "CZ12345678", "C 1", "Czech Republic" });

            // The job is called by class number 213 with order 20 as its only selected record.
            Host.Call(213, function, new[] { 20 }, null, null, 0);

            // MailAddress.ToString wraps the display name in quotes; removing them lets the check
            // compare plain name and address.
            Assert.Equal("Jan Novák <jan@firma.cz>", Sent.From?.ToString().Replace("\"", ""));
            Assert.Equal("dodavatel@firma.cz", Sent.To.Single().Address);
            // The subject ends with the order's reference, OV-20.
            Assert.Equal("GatHoney000026OV-20", Sent.Subject);
            Assert.Equal("Jan Novák, nákup", Sent.Body);
            Attachment html = Sent.Attachments.Single();
            Assert.Equal("OV-20.html", html.Name);
            // The attachment is read with Encoding.Default, so the accented text is compared as
            // that encoding decodes it.
            string page = new StreamReader(html.ContentStream, System.Text.Encoding.Default).ReadToEnd();
            Assert.Contains(ownCompanyLine, page);
            Assert.Contains("V-1", page);
            // The equality works in both directions: the unit price must appear for the s_cenou
            // function and must be absent for the other two.
            Assert.Equal(function.EndsWith("s_cenou"), page.Contains("12.5"));
        }

        [Fact]
        public void ObjednavkaHtml_NeedsTheOrdersHeader()
        {
            // No order header rows are seeded, so the header query comes back empty and the job
            // stops with its message code.
            Assert.Throws<NrsException>(() => Host.Call(213, "objednavka_v_html_cea", new[] { 20 }, null, null, 0));
            Assert.Contains("Error: GatHoney000025", Host.Messages);
        }
    }
}
