/*
 * Shared helpers for parsing user-typed dates and decimals, comparing typed text with defaults,
 * and checking stock on a position or a rozpad. The position and rozpad checks go through
 * GetDataCwl named datastores. The parse helpers are also used by the Rozpad struct, which
 * collects rozpad dimensions from a FormTabPage or from explicit values, and by CompareValues.
 */
using System;
using System.Text.RegularExpressions;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.WMS.Stores;
using Swift;

namespace Noris.Cyvelin.WMS
{
    public static class Services
    {
        public static DateTime? ConvertToDateTime(string input)
        {
            string input_date = string.Empty;
            string input_time = string.Empty;
            string input_am_pm = string.Empty;
            int input_year = 0; int input_month = 0; int input_day = 0;
            int input_hour = 0; int input_minute = 0; int input_second = 0;

            // Null, empty or whitespace-only text before trimming returns null instead of raising
            // an error.
            if (string.IsNullOrEmpty(input))
                return null;
            input = input.Trim();

            // Any separator character sends the input to the date/time parser. Otherwise only a
            // bare six-digit form is accepted.
            if (Regex.IsMatch(input, @"[\.\-\:\s/]"))
            {
                // Tokens are date, time and an optional am/pm marker, split on single whitespace
                // characters.
                string[] splittedInput = Regex.Split(input, @"\s");
                input_date = splittedInput[0];
                if (splittedInput.Length > 1) input_time = splittedInput[1];
                if (splittedInput.Length > 2) input_am_pm = splittedInput[2];
                Match m;

                if (string.IsNullOrEmpty(input_date.ToString()) == false)
                {
                    bool datumRozlozeno = false;
                    while (true)
                    {
                        datumRozlozeno = true;
                        // date_format=dd.MM.yyyy
                        m = Regex.Match(input_date, (@"^(\d){1,2}\.(\d){1,2}\.(\d){2,4}$"));
                        if (m.Success == true)
                        {
                            splittedInput = Regex.Split(m.Value, @"[\.\-\:\s/]");
                            input_day = Convert.ToInt32(splittedInput[0]);
                            input_month = Convert.ToInt32(splittedInput[1]);
                            input_year = Convert.ToInt32(splittedInput[2]);
                            // Two- or three-digit years are moved into the 2000s. For example,
                            // "5.3.24" becomes 5 March 2024.
                            if (input_year < 1000)
                                input_year = input_year + 2000;
                            break;
                        }

                        // date_format=MM.yyyy
                        m = Regex.Match(input_date, (@"^(\d){1,2}\.(\d){2,4}$"));
                        if (m.Success == true)
                        {
                            splittedInput = Regex.Split(m.Value, @"[\.\-\:\s/]");
                            input_month = Convert.ToInt32(splittedInput[0]);
                            input_year = Convert.ToInt32(splittedInput[1]);
                            if (input_year < 1000)
                                input_year = input_year + 2000;
                            // Month-only input resolves to the last day of that month. For
                            // "2.2024": 1 Feb 2024 plus one month is 1 Mar, and minus one day is
                            // 29 Feb, so the day is 29.
                            DateTime dt = new DateTime(input_year, input_month, 1);
                            DateTime last = dt.AddMonths(1);
                            last = last.AddDays(-1);
                            input_day = last.Day;
                            break;
                        }
                        // No date pattern matched. Dates written with '-' or '/' pass the
                        // separator test above but end here.
                        datumRozlozeno = false;
                        break;
                    }
                    // ověření na špatný formát
                    if (!datumRozlozeno)
                        Message.Error("BelneTia023244", input);
                }

                if (string.IsNullOrEmpty(input_time.ToString()) == false)
                {
                    // Accepts h:m or h:m:s, with ':' or '.' between the parts.
                    m = Regex.Match(input_time, (@"^(\d){1,2}[\:\.](\d){1,2}([\:\.](\d){1,2}){0,1}$"));
                    if (m.Success == true)
                    {
                        splittedInput = Regex.Split(m.Value, @"[\.\-\:\s/]");
                        input_hour = Convert.ToInt32(splittedInput[0]);
                        input_minute = Convert.ToInt32(splittedInput[1]);
                        if (splittedInput.Length > 2)
                            input_second = Convert.ToInt32(splittedInput[2]);
                        if (!string.IsNullOrEmpty(input_am_pm))
                        {
                            if (input_am_pm.ToLower() == "pm")
                            {
                                // "1:30 pm" becomes 13:30, and "12:15 pm" stays 12:15. "am" never
                                // changes the hour, so "12:15 am" stays 12:15.
                                if (input_hour < 12)
                                    input_hour += 12;
                            }
                        }
                    }
                    else
                        Message.Error("BelneTia023245", input);
                }
            }
            else if (Regex.IsMatch(input, @"^(\d){6}$"))
            {
                // Read as yyMMdd in the 2000s. For example, "240305" gives 5 March 2024.
                input_year = Convert.ToInt32(@"20" + input.Substring(0, 2));
                input_month = Convert.ToInt32(input.Substring(2, 2));
                input_day = Convert.ToInt32(input.Substring(4, 2));
            }
            else
                throw new FormatException(Message.GetMessage("BelneTia023244", input));
            // Out-of-range parts such as month 13 or 31 February make the DateTime constructor
            // throw ArgumentOutOfRangeException. A missing time gives midnight.
            return new DateTime(input_year, input_month, input_day, input_hour, input_minute, input_second);
        }

        /// <summary>
        /// Provede konverzi textu na Decimal ("." nebo "," jako desetinný oddělovač)
        /// </summary>
        /// <param name="source">Vstup</param>
        /// <returns>Decimal</returns>
        public static decimal ConvertToDecimal(object source)
        {
            // The invariant culture is cloned because InvariantCulture itself is read-only and
            // cannot have its separator set.
            System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo) System.Globalization.CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            // Every comma becomes a dot, so "1,5" and "1.5" both give 1.5. "1.234,5" turns into
            // "1.234.5" and fails. A null source throws when ToString is called.
            return Convert.ToDecimal(source.ToString().Replace(",","."), culture);
        }

        /// <summary>
        /// Provede konverzi textu na Decimal ("." nebo "," jako desetinný oddělovač), pokud konverze selže, vrací default hodnotu
        /// </summary>
        /// <param name="source">Vstup</param>
        /// <param name="def">Výstup při chybě</param>
        /// <returns>Decimal</returns>
        public static decimal ConvertToDecimal(object source, decimal def)
        {
            try
            {
                // Any exception, including a format error or a null source, yields def.
                return ConvertToDecimal(source);
            }
            catch
            {
                return def;
            }
        }

        /// <summary>
        /// Metoda na konvertovani objektu na Int. Kdyz se neco nezdari, pouzije se default.
        /// </summary>
        /// <param name="source">Vstup</param>
        /// <param name="def">Výstup při chybě</param>
        /// <returns>Int</returns>
        public static int ConvertToInt(object source, int def = 0)
        {
            try
            {
                // Convert.ToInt32 of a null object gives 0 rather than def. Strings like "1.5"
                // fail and give def. Decimals are rounded to even, so 2.5 gives 2.
                return Convert.ToInt32(source);
            }
            catch
            {
                return def;
            }
        }

        public static string DecimalOn2Digits(object value)
        {    
            // Up to six decimals with trailing zeros dropped. 1.50 gives "1.5", 0.5 gives ".5",
            // and 0 or unparsable input gives an empty string.
            return ConvertToDecimal(value, 0).ToString("#.######");
        }

        public static bool CompareValues(Type type, string defaultText, string enteredText) 
        {
            bool match = false;
            try
            {
                // Type.ToString returns the full name, for example "System.String".
                switch (type.ToString())
                {
                    case "String":
                    case "System.String":
                        // Strings compare case-insensitively by lower-casing both sides.
                        match = defaultText.ToLower().Equals(enteredText.ToLower());
                        break;
                    case "Int32":
                    case "System.Int32":
                        match = Convert.ToInt32(defaultText) == Convert.ToInt32(enteredText);
                        break;
                    case "Decimal":
                    case "System.Decimal":
                        match = Services.ConvertToDecimal(defaultText) == Services.ConvertToDecimal(enteredText);
                        break;
                    case "DateTime":
                    case "System.DateTime":
                        // Nullable equality, so two empty texts compare equal.
                        match = Services.ConvertToDateTime(defaultText).Equals(Services.ConvertToDateTime(enteredText));
                        break;
                    default:
                        Message.Error("BelneTia023246", type.ToString());
                        break;
                }
            }
            catch (System.FormatException)
            {
                // Zobrazí se chybová hláška o neplatném formátu v textu
                Message.Error("BelneTia023247", defaultText, enteredText, type.ToString());
            }
            // match stays false whenever an error message was raised.
            return match;
        }

        public static void CheckPosition(object caller, int pozice)
        {
            string error = "";
            KeyValueList p = new KeyValueList(true);
            p.Add("misto", pozice);
            KeyValueList result;
            Datastore dts = GetDataCwl.GetDatastore(caller, "check_position", p, null, null, out result);

            // A count other than exactly one row means the position could not be resolved
            // uniquely, and only that message is produced.
            if (dts.RowCount() != 1)
                error = Message.GetMessage("BelneTia023164", SqlSelect.GetReference(pozice));
            else
            {
                // Each failed condition appends its own line, so one error can report stock, stock
                // documents and WMS documents together.
                if (dts.GetItemDecimal(0, "pocet_stav", 0) != 0 || dts.GetItemDecimal(0, "pocet_navic", 0) != 0)
                    error += Message.GetMessage("BelneTia022575") + "\r\n";
                if (dts.GetItemDecimal(0, "pocet_sk_dokladu", 0) != 0)
                    error += Message.GetMessage("BelneTia022661") + "\r\n";
                if (dts.GetItemDecimal(0, "pocet_wms_dokladu", 0) != 0)
                    error += Message.GetMessage("BelneTia022660") + "\r\n";
            }
            if (!string.IsNullOrEmpty(error))
                Message.Error(error);
        }

        public static void MnozstviNaRozpadu(object callerCowley, Rozpad sda, out MnozstviRozpad mnozstvi)
        {
            KeyValueList v = new KeyValueList(true);
            v.Add("zdroj", sda.Zdroj);
            v.Add("sklad", sda.Sklad);
            v.Add("misto", sda.Umisteni);
            v.Add("varianta", sda.VariantaZbozi);
            v.Add("obchodni_pripad", sda.ObchodniPripad);
            v.Add("exspirace", sda.Exspirace);
            // An empty batch or serial number is sent as the literal "???" instead of an empty
            // value.
            v.Add("sarze", string.IsNullOrEmpty(sda.VyrobniSarze) ? "???" : sda.VyrobniSarze);
            v.Add("vyrobni_cislo", string.IsNullOrEmpty(sda.VyrobniCislo) ? "???" : sda.VyrobniCislo);

            KeyValueList result;
            Datastore dts;
            dts = GetDataCwl.GetDatastore(callerCowley, "mnozstvi_rozpad", v, null, null, out result);
            // No row, or 0 in the first column, yields all three quantities as 0 instead of
            // reading the named columns.
            if (dts.RowCount() == 0 || dts.GetItemInt32(0, 0) == 0)
            {
                mnozstvi.Stavem = 0;
                mnozstvi.Navic = 0;
                mnozstvi.Zamceno = 0;
            }
            else
            {
                mnozstvi.Stavem = dts.GetItemDecimal(0, "stavem");
                mnozstvi.Navic = dts.GetItemDecimal(0, "navic");
                mnozstvi.Zamceno = dts.GetItemDecimal(0, "zamceno");
            }
        }

        public static string GetCizJazName(int subjekt)
        {
            // The translated name is chosen for the language whose subject reference equals
            // gCache.LangID.
            string sql = @"SELECT cjn.nazev_cij 
FROM lcs.cizjaznaz cjn 
JOIN lcs.subjekty j ON cjn.jazyk = j.cislo_subjektu AND j.reference_subjektu = " + Format.ToSql(gCache.LangID) + @"
WHERE cjn.subjekt_cij = " + Format.ToSql(subjekt);
            // The second argument, the subject's name from SqlSelect.GetName, is computed on every
            // call, even when a translated name exists.
            return SqlSelect.GetString(sql, 
                SqlSelect.GetName(subjekt));
        }
    }

    /// <summary>
    /// Quantity pair: PocetNavic defaults to 0 when only Pocet is given.
    /// </summary>
    [Serializable()]
    public struct ItemPocet
    {
        public decimal Pocet;
        public decimal PocetNavic;

        public ItemPocet(decimal pocet, decimal pocetNavic = 0)
        {
            this.Pocet = pocet;
            this.PocetNavic = pocetNavic;

        }
    }

    public struct Rozpad
    {
        public int Sklad;
        public int Zdroj;
        public int? Umisteni;
        public string VyrobniCislo;        
        public string VyrobniSarze;
        public int? VyrobniCisloRel;
        public int? VyrobniSarzeRel;
        public int? MjSpecial;
        public int? VariantaZbozi;
        public int? Jakost;
        public int? UzId1;
        public int? ObchodniPripad;
        public decimal? PrepocetSpecial;
        public decimal? RozpadCenaJedn;
        public string UzId2;
        public DateTime? Exspirace;

        /// <summary>
        /// Starts from the two-argument defaults, with ZIA.CisloSubjektu as Zdroj. It then fills
        /// only the dimensions whose rich box exists on the tab page and leaves the rest at null or
        /// empty.
        /// </summary>
        public Rozpad(FormTabPage tabPage)
            : this(tabPage.ZIA.CisloSubjektu, tabPage.SkladPolozka)
        {
            if (tabPage.RichBoxExists(SwiftDimension.Umisteni))
                Umisteni = tabPage.WmsRichBoxy[SwiftDimension.Umisteni].Subject;
            if (tabPage.RichBoxExists(SwiftDimension.VyrobniSarze))
                VyrobniSarze = tabPage.WmsRichBoxy[SwiftDimension.VyrobniSarze].Text;
            if (tabPage.RichBoxExists(SwiftDimension.VyrobniCislo))
                VyrobniCislo = tabPage.WmsRichBoxy[SwiftDimension.VyrobniCislo].Text;
            if (tabPage.RichBoxExists(SwiftDimension.VariantaZbozi))
                VariantaZbozi = tabPage.WmsRichBoxy[SwiftDimension.VariantaZbozi].Subject;
            if (tabPage.RichBoxExists(SwiftDimension.Jakost))
                Jakost = tabPage.WmsRichBoxy[SwiftDimension.Jakost].Subject;
            if (tabPage.RichBoxExists(SwiftDimension.UzId1))
                UzId1 = tabPage.WmsRichBoxy[SwiftDimension.UzId1].Subject;
            // ObchodniPripad is taken only when ZIA.SledovatZakazku is "A". MjSpecial below
            // follows the same rule with SledovatMjSpecial.
            if (tabPage.RichBoxExists(SwiftDimension.ObchodniPripad) && tabPage.ZIA.SledovatZakazku == "A")
                ObchodniPripad = tabPage.WmsRichBoxy[SwiftDimension.ObchodniPripad].Subject;
            // Empty price text is skipped because ConvertToDecimal would throw on it.
            if (tabPage.RichBoxExists(SwiftDimension.RozpadCena) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.RozpadCena].Text))
                RozpadCenaJedn = Services.ConvertToDecimal(tabPage.WmsRichBoxy[SwiftDimension.RozpadCena].Text);
            if (tabPage.RichBoxExists(SwiftDimension.UzId2))
                UzId2 = tabPage.WmsRichBoxy[SwiftDimension.UzId2].Text;
            // Empty expiry text gives null, and unparsable text raises the ConvertToDateTime
            // errors.
            if (tabPage.RichBoxExists(SwiftDimension.Exspirace))
                Exspirace = Services.ConvertToDateTime(tabPage.WmsRichBoxy[SwiftDimension.Exspirace].Text);
            if (tabPage.RichBoxExists(SwiftDimension.MjSpecial) && tabPage.ZIA.SledovatMjSpecial == "A")
                MjSpecial = tabPage.WmsRichBoxy[SwiftDimension.MjSpecial].Subject;
            // Copied whether or not a MjSpecial box exists.
            PrepocetSpecial = tabPage.ZIA.PrepocetMj;
        }

        /// <summary>
        /// The constructors chain down to Rozpad(zdroj, sklad), each adding one more dimension.
        /// </summary>
        public Rozpad(int zdroj, int sklad, int umisteni, string vyrobniSarze, 
            string vyrobniCislo) 
        : this(zdroj, sklad, umisteni, vyrobniSarze)
        {
            this.VyrobniCislo = vyrobniCislo;
        }

        public Rozpad(int zdroj, int sklad, int umisteni, string vyrobniSarze) 
            : this(zdroj, sklad, umisteni)
        {
            this.VyrobniSarze = vyrobniSarze;
        }

		public Rozpad(int zdroj, int sklad, int umisteni)
            : this(zdroj, sklad)
        {
            this.Umisteni = umisteni;
        }
		
        /// <summary>
        /// Every field is assigned explicitly, as a struct constructor must do. Strings start as
        /// string.Empty, not null.
        /// </summary>
        public Rozpad(int zdroj, int sklad)
        {
            this.Zdroj = zdroj;
            this.Sklad = sklad;
            this.Umisteni = null;
            this.VyrobniCislo = string.Empty;
            this.VyrobniSarze = string.Empty;
            this.VyrobniCisloRel = null;
            this.VyrobniSarzeRel = null;
            this.MjSpecial = null;
            this.VariantaZbozi = null;
            this.Jakost = null;
            this.UzId1 = null;
            this.ObchodniPripad = null;
            this.PrepocetSpecial = null;
            this.RozpadCenaJedn = null;
            this.UzId2 = string.Empty;
            this.Exspirace = null;
        }
    }
}
