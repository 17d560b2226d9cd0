/*
 * Generates a shipment number for the one selected record and writes it as that record's name
 * (nazev_subjektu). GenerovaniCislaZasilky runs inside a database transaction and picks a
 * generator from the "zpusob" parameter. The options are a postal number built from supplier type,
 * supplier number and serial with a mod-11 check digit, an 18-digit SSCC, a mask-based number, or
 * the record's reference copied as is. Each generator reads the highest matching existing name
 * under UPDLOCK, increments its serial part and appends a check digit. Init, CheckParams,
 * ItemChangedBefore and FormCodeTable check the selection and parameters and supply the choice
 * lists.
 */
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.UI.DataForm;
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Noris.Cyvelin.WMS
{
    public class GenerovaniCislaZasilkyCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (!ConfigMode)
            {
                // Outside configuration mode the function needs exactly one record whose name is
                // still empty, because GenerovaniCislaZasilky reads RecordNumbers[0] and
                // overwrites that name.
                Message.Error(RecordNumbers.Count != 1, "GatWMS022289");
                Message.Error(!String.IsNullOrEmpty(SqlSelect.GetName(new RecordId(RecordNumbersClassNumber, RecordNumbers[0]))), "GatWMS022417");
            }
        }

        public void GenerovaniCislaZasilky()
        {
            try
            {
                // The transaction is opened before any generator runs. This way the UPDLOCK taken
                // by their SELECTs on lcs.wms_zasilka_22 lasts until End in the finally block, and
                // concurrent runs reading the same rows with UPDLOCK wait for each other instead
                // of both seeing the same highest number.
                DbTransaction.Current.Begin();

                String zpusob = Params.GetItemString(0, "zpusob");
                String nazevSubjektu = String.Empty;

                switch (zpusob)
                {
                    case "CP":
                        nazevSubjektu = _GenerujCeskouPostu();
                        break;
                    case "SSCC":
                        nazevSubjektu = _GenerujSSCC();
                        break;
                    case "ENG":
                        nazevSubjektu = _GenerujEnglmayer();
                        break;
                    case "REF":
                        // REF generates nothing: the record's reference becomes its name.
                        nazevSubjektu = SqlSelect.GetReference(RecordNumbers[0]);
                        break;
                    default:
                        Message.Error("GatWMS022411", zpusob);
                        break;
                }

                // The name is written before SetComplete, so an exception from any generator or
                // from SetName skips SetComplete, while End still runs from the finally block.
                SqlSelect.SetName(new RecordId(RecordNumbersClassNumber, RecordNumbers[0]), nazevSubjektu);

                DbTransaction.Current.SetComplete();
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        protected override void ItemChangedBefore(Noris.Srv.ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "sscc_extension_digit":
                case "sscc_company_code":
                case "sscc_start":
                    // Covers the three SSCC parts, which are concatenated into one digit string.
                    // All returns true for an empty value, so clearing a field is not rejected
                    // here.
                    if (!e.NewValue.All(Char.IsDigit)) Message.Error("GatWMS022920");
                    break;
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            String zpusob = Params.GetItemString(0, "zpusob");
            if (String.IsNullOrWhiteSpace(zpusob)) Message.Error("GatWMS022415");

            // Each method checks only what its generator reads. CP needs supplier type, supplier
            // number and shipment kind, with cp_start optional. SSCC needs all three parts. ENG
            // needs the mask.
            switch (zpusob)
            {
                case "CP": // Česká pošta
                    if (Params.IsNull(0, "cp_typ_podavatele")) Message.Error("GatWMS022414");
                    if (Params.IsNull(0, "cp_cislo_podavatele")) Message.Error("GatWMS022413");
                    if (Params.IsNull(0, "cp_druh_zasilky")) Message.Error("GatWMS022412");
                    break;
                case "SSCC":
                    if (Params.IsNull(0, "sscc_extension_digit")) Message.Error("GatWMS022444");
                    if (Params.IsNull(0, "sscc_company_code")) Message.Error("GatWMS022445");
                    if (Params.IsNull(0, "sscc_start")) Message.Error("GatWMS022446");
                    break;
                case "ENG":
                    if (Params.IsNull(0, "maska")) Message.Error("Maska musí být zadána.");
                    break;
                case "REF": //Reference; nepotřebuje parametry
                    return;
                default:
                    Message.Error("GatWMS022411", zpusob);
                    break;
            }
        }

        protected override void FormCodeTable(Object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "zpusob":
                    e.CodeTable.AddCodeTableItem("CP", "Česká pošta");
                    e.CodeTable.AddCodeTableItem("SSCC", "SSCC");
                    e.CodeTable.AddCodeTableItem("ENG", "Englmayer");
                    e.CodeTable.AddCodeTableItem("REF", "Přebírat referenci");
                    break;
                // These are the supplier types that _GenerujCeskouPostu maps to a serial length.
                // Any other value gives a serial length of zero.
                case "cp_typ_podavatele":
                    e.CodeTable.AddCodeTableItem("F", "F");
                    e.CodeTable.AddCodeTableItem("E", "E");
                    e.CodeTable.AddCodeTableItem("P", "P");
                    e.CodeTable.AddCodeTableItem("U", "U");
                    e.CodeTable.AddCodeTableItem("T", "T");
                    e.CodeTable.AddCodeTableItem("C", "C");
                    e.CodeTable.AddCodeTableItem("B", "B");
                    e.CodeTable.AddCodeTableItem("M", "M");
                    e.CodeTable.AddCodeTableItem("L", "L");
                    break;
            }
        }

        /// <summary>
        /// Mod-11 check digit over the nine-digit postal body. Digit i (char minus 48) is weighted
        /// 1, 8, 6, 4, 2, 3, 5, 9, 7 for positions 0 to 8, and later characters are ignored.
        /// Remainder 0 gives "5", 1 gives "0", and anything else gives 11 minus the remainder.
        /// Example: "042000124" sums to 0+32+12+0+0+0+5+18+28 = 95, and 95 mod 11 = 7, so the digit
        /// is "4".
        /// </summary>
        private String _KontrolniCislice(String cislo)
        {
            String ret = "";
            int soucet = 0;
            for (int i = 0; i < cislo.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        soucet += cislo[i] - 48;
                        break;
                    case 1:
                        soucet += (cislo[i] - 48) * 8;
                        break;
                    case 2:
                        soucet += (cislo[i] - 48) * 6;
                        break;
                    case 3:
                        soucet += (cislo[i] - 48) * 4;
                        break;
                    case 4:
                        soucet += (cislo[i] - 48) * 2;
                        break;
                    case 5:
                        soucet += (cislo[i] - 48) * 3;
                        break;
                    case 6:
                        soucet += (cislo[i] - 48) * 5;
                        break;
                    case 7:
                        soucet += (cislo[i] - 48) * 9;
                        break;
                    case 8:
                        soucet += (cislo[i] - 48) * 7;
                        break;
                }
            }
            int zbytek;
            Math.DivRem(soucet, 11, out zbytek);
            switch (zbytek)
            {
                case 0:
                    ret = "5";
                    break;
                case 1:
                    ret = "0";
                    break;
                default:
                    ret = (11 - zbytek).ToString();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// GS1 mod-10 check digit. Digits are read from the right and weighted 3, 1, 3, … starting
        /// with the rightmost, and the result is what brings the sum up to a multiple of ten.
        /// Example: "12001" reversed is 1,0,0,2,1, which gives 3+0+0+2+3 = 8 and check digit 2.
        /// </summary>
        public static string GetGTINCheckDigit(string code)
        {
            //https://www.gs1.org/sites/default/files/docs/barcodes/GS1_General_Specifications.pdf
            //https://en.wikipedia.org/wiki/GS1_check_digit_calculator

            int sum =
                code
                    .Reverse()
                    .Select((c, i) => (int)Char.GetNumericValue(c) * ((i % 2 == 0) ? 3 : 1))
                    .Sum();

            return ((10 - (sum % 10)) % 10).ToString();
        }

        #region Česká pošta
        private String _GenerujCeskouPostu()
        {
            String ret = String.Empty;

            String typPodavatele = Params.GetItemString(0, "cp_typ_podavatele", "");
            int cisloPodavatele = Params.GetItemInt32(0, "cp_cislo_podavatele");
            String druhZasilky = Params.GetItemString(0, "cp_druh_zasilky", "");
            int? minSerial = Params.GetItem<int?>(0, "cp_start");

            // A one-character shipment kind is padded with a space because the number starts with
            // exactly two kind characters, and the LIKE pattern below reserves two positions for
            // them.
            if (druhZasilky.Length == 1)
            {
                druhZasilky += " ";
            }
            if (druhZasilky.Length != 2)
                Message.Error("GatWMS022410");

            int prodiza = 0; //0 .. žádné volné číslo k dispozici
            // prodiza is the count of serial digits, and the supplier number gets the remaining 9
            // - prodiza digits. For example, type U has 6 serial digits and a supplier number
            // below 1000. An unknown type leaves 0, so roundSerial becomes 1 and the first
            // increment hits the exhaustion error.
            switch (typPodavatele)
            {
                case "F":
                case "E":
                case "P":
                    prodiza = 7;
                    break;
                case "U":
                case "T":
                    prodiza = 6;
                    break;
                case "C":
                case "B":
                    prodiza = 5;
                    break;
                case "M":
                case "L":
                    prodiza = 4;
                    break;
            }

            // Upper bounds: the supplier number must be below 10^(9 - prodiza), and both serial
            // and cp_start below 10^prodiza.
            int roundCisloPodavatel = Convert.ToInt32(Math.Pow(10, (9 - prodiza)));
            if (cisloPodavatele >= roundCisloPodavatel)
            {
                Message.Error("GatWMS022409", typPodavatele, roundCisloPodavatel);
            }

            int roundSerial = Convert.ToInt32(Math.Pow(10, prodiza));
            if (minSerial != null && minSerial >= roundSerial)
            {
                Message.Error("GatWMS022408", typPodavatele, roundSerial);
            }

            ret = cisloPodavatele.ToString().PadLeft(9 - prodiza, '0');

            // The pattern is two wildcard kind characters, the padded supplier number, prodiza
            // digit classes, a wildcard check digit and the type letter. For U and 42 it is
            // "__042", then six [0-9] classes, then "_U". All shipment kinds therefore share one
            // serial sequence per supplier.
            string smask = "__" + ret.PadRight(9, '#') + "_" + typPodavatele;
            smask = smask.Replace("#", "[0-9]");

            // right(nazev_subjektu, 9) covers serial, check digit and type plus, at most, supplier
            // digits the pattern fixes, so the top row holds the highest serial in the folder.
            String query = "SELECT top 1 nazev_subjektu " +
                           "FROM lcs.wms_zasilka_22  WITH (UPDLOCK) " +
                           "WHERE cislo_poradace = " + Format.ToSql(this.FolderNumber) + " and nazev_subjektu like " + Format.ToSql(smask) + " " +
                           "ORDER BY right(nazev_subjektu, 9) DESC"; //poslední inkrement zdola
            String maxJmenoSubjektu = SqlSelect.GetString(query, string.Empty);

            Int32 maxInkrement = 0;
            if (!String.IsNullOrEmpty(maxJmenoSubjektu))
                maxInkrement = Convert.ToInt32(maxJmenoSubjektu.Substring(11 - prodiza, prodiza));

            maxInkrement++;
            if (maxInkrement >= roundSerial)
            {
                Message.Error("GatWMS022407", typPodavatele, cisloPodavatele);
            }
            // cp_start can only raise the next serial. Example: last serial 000123 gives 124, but
            // cp_start 500 gives 500.
            if (minSerial != null && minSerial.Value > maxInkrement)
                maxInkrement = minSerial.Value;

            ret += maxInkrement.ToString().PadLeft(prodiza, '0');
            // Final layout is kind (2) + supplier and serial (9) + check digit over those nine +
            // type letter. Example: kind "AB", type U, supplier 42 and serial 124 give
            // "AB0420001244U".
            ret = druhZasilky + ret + _KontrolniCislice(ret) + typPodavatele;

            return ret;
        }
        #endregion

        #region SSCC
        private String _GenerujSSCC()
        {
            //https://www.gs1.org/services/how-calculate-check-digit-manually

            string ssccExtensionDigit = Params.GetItemString(0, "sscc_extension_digit", "0");
            string ssccCompanyCode = Params.GetItemString(0, "sscc_company_code"); // Prefix firmy
            string serial = Params.GetItemString(0, "sscc_start", "");

            // Generated SSCCs are searched and stored in nazev_subjektu, hence externi true. The
            // extension digit falls back to "0" when not given.
            return GenerujSSCC(this.FolderNumber, true, ssccExtensionDigit, ssccCompanyCode, serial);
        }

        /// <summary>
        /// Builds an 18-digit SSCC: extension digit + company code + serial must total 17
        /// characters, and the GS1 check digit is appended. externi selects whether existing
        /// numbers are searched in nazev_subjektu or reference_subjektu within folderNumber. serial
        /// is the start value, and it is used unchanged unless a stored serial is equal or higher.
        /// </summary>
        public static string GenerujSSCC(int folderNumber, bool externi, string ssccExtensionDigit, string ssccCompanyCode, string serial)
        {
            // Matches 18-character values that begin with the extension digit and company code and
            // continue with digits.
            string smaskBase = (ssccExtensionDigit + ssccCompanyCode).PadRight(18, '#');
            smaskBase = smaskBase.Replace("#", "[0-9]");

            string fieldBylo = (externi) ? "nazev_subjektu" : "reference_subjektu";
            string query = "SELECT top 1 " + fieldBylo + " FROM lcs.wms_zasilka_22 WITH (UPDLOCK) " +
                       "WHERE cislo_poradace =" + Format.ToSql(folderNumber) /*WMS*/ + " and " + fieldBylo + " like " + Format.ToSql(smaskBase) + " " +
                       "ORDER BY " + fieldBylo + " DESC"; //poslední inkrement zdola
            String maxJmenoSubjektu = SqlSelect.GetString(query, string.Empty);
            string maxSerial;
            
            // Pokud již existuje číslo
            if (!String.IsNullOrEmpty(maxJmenoSubjektu))
            {
                // Drops the check digit, then one character for the extension digit and the
                // company code, leaving only the serial part.
                maxJmenoSubjektu = maxJmenoSubjektu.Remove(maxJmenoSubjektu.Length - 1);
                maxJmenoSubjektu = maxJmenoSubjektu.Remove(0, 1 + ssccCompanyCode.Length);
                
                // Pokud je záchytný bod menší nebo roven maximu v posledních číslicích
                if (maxJmenoSubjektu.CompareTo(serial) >= 0)
                {
                    // An all-nines serial means the series has no further number.
                    if (maxJmenoSubjektu == "9".PadLeft(maxJmenoSubjektu.Length, '9')) // Vyčerpáno naprosto
                    {
                        Message.Error("Byla vyčerpána řada čísel SSCC.");
                    }
                        // Example: stored serial 000000005 with start 000000001 gives 000000006,
                        // padded back to the stored length.
                        int sInt = Convert.ToInt32(maxJmenoSubjektu);
                        sInt++;
                        serial = sInt.ToString().PadLeft(maxJmenoSubjektu.Length, '0');
                    
                }
            }

            maxSerial = ssccExtensionDigit + ssccCompanyCode + serial; 

            // Example: extension "0", company "1234567" and serial "000000006" form
            // "01234567000000006" (17 characters). The GS1 weights sum to 70, so the check digit
            // is 0 and the SSCC is "012345670000000060".
            if (maxSerial.Length != 17)
                Message.Error("GatWMS022921");

            return maxSerial + GetGTINCheckDigit(maxSerial);
        }
        #endregion

        #region Englmayer
        private String _GenerujEnglmayer()
        {
            string smaska = Params.GetItemString(0, "maska", "");
            if (String.IsNullOrEmpty(smaska))
                Message.Error("V parametrech funkce na generování čísla zásilky není zadána maska.");
            // The last # of the mask holds the check digit, so a second # is needed for the
            // counter.
            if (smaska.Substring(smaska.Length - 2) != "##")
                Message.Error("Maska musí končit řetězcem '##'");

            // Numbers are searched per folder and transport type of the selected record, so each
            // druh_prepravy has its own sequence under the same mask.
            Int32 cisloPoradace = SqlSelect.GetFolderNumber(RecordNumbers[0]);
            Int32 druhPrepravy = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "druh_prepravy",
                                                            AttributeTypes.Relation, 0);

            if (druhPrepravy == 0)
                Message.Error("Druh přepravy musí být zadán.");

            string smask = smaska.Replace("#", "[0-9]");

            String query = "SELECT top 1 nazev_subjektu " +
                           "FROM lcs.wms_zasilka_22 WITH (UPDLOCK) " +
                           "WHERE cislo_poradace = " + Format.ToSql(cisloPoradace) + " " +
                           "AND druh_prepravy = " + Format.ToSql(druhPrepravy) + " " +
                           "AND nazev_subjektu like " + Format.ToSql(smask) + " " +
                           "ORDER BY nazev_subjektu DESC"; //poslední inkrement zdola
            String maxJmenoSubjektu = SqlSelect.GetString(query, string.Empty);

            if (String.IsNullOrEmpty(maxJmenoSubjektu))
                maxJmenoSubjektu = smaska.Replace("#", "0");

            // This drops the check digit position. The rest, fixed mask characters included, is
            // read as one number, so those characters have to be digits for Convert.ToUInt64.
            maxJmenoSubjektu = maxJmenoSubjektu.Remove(maxJmenoSubjektu.Length - 1);

            // The mask is exhausted when every counter position is 9, for example "12999" for mask
            // "12####".
            if (maxJmenoSubjektu == smaska.Remove(smaska.Length - 1).Replace("#", "9"))
                Message.Error("Byla vyčerpána maska pro generování čísla zásilky.");

            UInt64 maxInkrement = Convert.ToUInt64(maxJmenoSubjektu);

            maxInkrement++;
            // Padding keeps leading zeros of the prefix. Continuing the example, 12000 + 1 gives
            // "12001", its GS1 check digit is 2, and the result is "120012".
            string ret = maxInkrement.ToString().PadLeft(maxJmenoSubjektu.Length, '0');
            return ret + GetGTINCheckDigit(ret);
        }
        #endregion
    }
}
