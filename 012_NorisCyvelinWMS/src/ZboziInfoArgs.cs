namespace Noris.Cyvelin.WMS
{
    using Noris.LCS.Interface;
    using System;

    /// <summary>
    /// Hlavička Zboží
    /// </summary>
    [Serializable]
    public partial struct ZboziInfoArgs
    {
        /// <summary>
        /// Cislo subjektu
        /// </summary>
        public Int32 CisloSubjektu;
        /// <summary>
        /// Cislo subjektu def
        /// </summary>
        public Int32 CisloSubjektuDef;
        /// <summary>
        /// Nazev reference grafického zobrazení
        /// </summary>
        public string ReferNazev;
        /// <summary>
        /// Reference
        /// </summary>
        public string Reference;
        /// <summary>
        /// Nazev zbozi
        /// </summary>
        public string Nazev;
        /// <summary>
        /// Typ kmenove karty
        /// </summary>
        public string TypKmenKarta;
        /// <summary>
        /// Sledování výrobních čísel
        /// </summary>
        public string SledovatVyrobniCislo;
        /// <summary>
        /// Sledovat Sarze
        /// </summary>
        public string SledovatVyrobniSarzi;
        /// <summary>
        /// Sledovat Umisteni
        /// </summary>
        public string SledovatUmisteni;
        /// <summary>
        /// Sledovat UzID1
        /// </summary>
        public string SledovatUzId1;
        /// <summary>
        /// Sledovat  MJspecial
        /// </summary>
        public string SledovatMjSpecial;
        /// <summary>
        /// Sledovat Variantu
        /// </summary>
        public string SledovatVariantu;
        /// <summary>
        /// Sledovat Expiraci
        /// </summary>
        public string SledovatExpiraci;
        /// <summary>
        /// Sledovat Jakost
        /// </summary>
        public string SledovatJakost;
        /// <summary>
        /// Sledovat UzId2
        /// </summary>
        public string SledovatUzId2;
        /// <summary>
        /// Sledovat String1
        /// </summary>
        public string SledovatString1;
        /// <summary>
        /// Sledovat String2
        /// </summary>
        public string SledovatString2;
        /// <summary>
        /// Sledovat Baleni
        /// </summary>
        public string SledovatBaleni;
        /// <summary>
        /// Sledovat Zakazku
        /// </summary>
        public string SledovatZakazku;
        /// <summary>
        /// Sledovat CenaZaJednotku
        /// </summary>
        public string SledovatCenuZaJednotku;
        /// <summary>
        /// Povinne MJspecial
        /// </summary>
        public string PovinneMjSpecial;
        /// <summary>
        /// Povinna Varianta
        /// </summary>
        public string PovinnaVarianta;
        /// <summary>
        /// Povinna Expirace
        /// </summary>
        public string PovinnaExpirace;
        /// <summary>
        /// Povinna Jakost
        /// </summary>
        public string PovinnaJakost;
        /// <summary>
        /// Povinne UzId2
        /// </summary>
        public string PovinneUzId2;
        /// <summary>
        /// Povinne Zakazka
        /// </summary>
        public string PovinnaZakazka;
        /// <summary>
        /// Povinne CenaZaJednotku
        /// </summary>
        public string PovinnaCenaZaJednotku;
        /// <summary>
        /// Povinne VyrobniCislo
        /// </summary>
        public string PovinneVyrobniCislo;
        /// <summary>
        /// Povinne VyrobniSarze
        /// </summary>
        public string PovinneVyrobniSarze;
        /// <summary>
        /// Povinne Umisteni
        /// </summary>
        public string PovinneUmisteni;
        /// <summary>
        /// Povinne UzID1
        /// </summary>
        public string PovinneUzId1;
        /// <summary>
        /// VyrobniCisloDodavatel
        /// </summary>
        public string VyrobniCisloDodavatel;
        /// <summary>
        /// SarzeDodavatel
        /// </summary>
        public string SarzeDodavatel;
        /// <summary>
        /// SarzeSledovatExpiraci
        /// </summary>
        public string SarzeSledovatExpiraci;
        /// <summary>
        /// SarzeSledovatDatumVyroby
        /// </summary>
        public string SarzeSledovatDatumVyroby;
        /// <summary>
        /// FifoSarze
        /// </summary>
        public string FifoSarze;
        /// <summary>
        /// Merná jednotka
        /// </summary>
        public string MernaJednotkaRefer;
        /// <summary>
        /// Merná jednotka
        /// </summary>
        public Int32 MernaJednotka;
        /// <summary>
        /// Delitel skladu
        /// </summary>
        public decimal Delitel;
        /// <summary>
        /// Prepocet množství na MJ skladu
        /// </summary>
        public decimal PrepocetMj;
        /// <summary>
        /// Merná jednotka
        /// </summary>
        public Int32 MjZaklad;
        /// <summary>
        /// Merná jednotka
        /// </summary>
        public string MjZakladRefer;
        /// <summary>
        /// Umístění 1
        /// </summary>
        public Int32 Umisteni1Def;
        /// <summary>
        /// Umístění 1
        /// </summary>
        public string Umisteni1ReferDef;
        /// <summary>
        /// Umístění 2
        /// </summary>
        public Int32 Umisteni2Def;
        /// <summary>
        /// Umístění 2
        /// </summary>
        public string Umisteni2ReferDef;
        /// <summary>
        /// Výrobní číslo
        /// </summary>
        public Int32 VyrobniCisloDef;
        /// <summary>
        /// Výrobní číslo
        /// </summary>
        public string VyrobniCisloReferDef;
        /// <summary>
        /// Sarže
        /// </summary>
        public Int32 SarzeDef;
        /// <summary>
        /// Sarže
        /// </summary>
        public string SarzeReferDef;
        /// <summary>
        /// Sarze note
        /// </summary>
        public string SarzeNote;
        /// <summary>
        /// Umístění 1 A
        /// </summary>
        public Int32 Umisteni1;
        /// <summary>
        /// Umístění 1 A
        /// </summary>
        public string Umisteni1Refer;
        /// <summary>
        /// Umístění 2 A
        /// </summary>
        public Int32 Umisteni2;
        /// <summary>
        /// Umístění 2 A
        /// </summary>
        public string Umisteni2Refer;
        /// <summary>
        /// Výrobní číslo A
        /// </summary>
        public Int32 VyrobniCislo;
        /// <summary>
        /// Výrobní číslo A
        /// </summary>
        public string VyrobniCisloRefer;
        /// <summary>
        /// Šarže A
        /// </summary>
        public Int32 Sarze;
        /// <summary>
        /// Šarže A
        /// </summary>
        public string SarzeRefer;
        /// <summary>
        /// Množství jednotky A
        /// </summary>
        public decimal PocetJednotka;
        /// <summary>
        /// Množství jednotky A plán
        /// </summary>
        public decimal PocetPlan;
        /// <summary>
        /// Podklad pro tvorbu polozky
        /// </summary>
        public Int32 PodkladObjekt;
        /// <summary>
        /// Podklad pro tvorbu polozky
        /// </summary>
        public Int32 Podklad;
        /// <summary>
        /// Podklad pro tvorbu polozky
        /// </summary>
        public string PodkladRefer;
        /// <summary>
        /// MjSpecial
        /// </summary>
        public Int32 MjSpecial;
        /// <summary>
        /// MjSpecial
        /// </summary>
        public string MjSpecialRefer;
        /// <summary>
        /// CenaZaJednotku
        /// </summary>
        public decimal? CenaJednotka;
        /// <summary>
        /// Varianta
        /// </summary>
        public Int32 Varianta;
        /// <summary>
        /// Varianta
        /// </summary>
        public string VariantaRefer;
        /// <summary>
        /// Zakazka
        /// </summary>
        public Int32 Zakazka;
        /// <summary>
        /// Zakazka
        /// </summary>
        public string ZakazkaRefer;
        /// <summary>
        /// Utvar
        /// </summary>
        public Int32 Utvar;
        /// <summary>
        /// Utvar
        /// </summary>
        public string UtvarRefer;
        /// <summary>
        /// NakladovyOkruh
        /// </summary>
        public Int32 NakladovyOkruh;
        /// <summary>
        /// NakladovyOkruh
        /// </summary>
        public string NakladovyOkruhRefer;
        /// <summary>
        /// Jakost
        /// </summary>
        public Int32 Jakost;
        /// <summary>
        /// Jakost
        /// </summary>
        public string JakostRefer;
        /// <summary>
        /// Expirace
        /// </summary>
        public DateTime? Expirace;
        /// <summary>
        /// UzId1
        /// </summary>
        public Int32 UzId1;
        /// <summary>
        /// UzId1
        /// </summary>
        public string UzId1Refer;
        /// <summary>
        /// UzId2
        /// </summary>
        public string UzId2Refer;
        /// <summary>
        /// String1
        /// </summary>
        public string String1;
        /// <summary>
        /// String2
        /// </summary>
        public string String2;
        /// <summary>
        /// Umisteni1Kardex
        /// </summary>
        public string Umisteni1Kardex;
        /// <summary>
        /// Umisteni2Kardex
        /// </summary>
        public string Umisteni2Kardex;
        /// <summary>
        /// SkladPolozka
        /// </summary>
        public int SkladPolozka;
        /// <summary>
        /// CenaZaJednotku
        /// </summary>
        public decimal? CenaJednotkaDef;
        /// <summary>
        /// Množství jednotky A
        /// </summary>
        public decimal? PocetJednotkaDef;
        /// <summary>
        /// Varianta
        /// </summary>
        public Int32 VariantaDef;
        /// <summary>
        /// Varianta
        /// </summary>
        public string VariantaReferDef;
        /// <summary>
        /// Zakazka
        /// </summary>
        public Int32 ZakazkaDef;
        /// <summary>
        /// Zakazka
        /// </summary>
        public string ZakazkaReferDef;
        /// <summary>
        /// Utvar
        /// </summary>
        public Int32 UtvarDef;
        /// <summary>
        /// Utvar
        /// </summary>
        public string UtvarReferDef;
        /// <summary>
        /// NakladovyOkruh
        /// </summary>
        public Int32 NakladovyOkruhDef;
        /// <summary>
        /// NakladovyOkruh
        /// </summary>
        public string NakladovyOkruhReferDef;
        /// <summary>
        /// Jakost
        /// </summary>
        public Int32 JakostDef;
        /// <summary>
        /// Jakost
        /// </summary>
        public string JakostReferDef;
        /// <summary>
        /// Expirace
        /// </summary>
        public DateTime? ExpiraceDef;
        /// <summary>
        /// UzId1
        /// </summary>
        public Int32 UzId1Def;
        /// <summary>
        /// UzId1
        /// </summary>
        public string UzId1ReferDef;
        /// <summary>
        /// UzId2
        /// </summary>
        public string UzId2ReferDef;
        /// <summary>
        /// String1
        /// </summary>
        public string String1Def;
        /// <summary>
        /// String2
        /// </summary>
        public string String2Def;
        /// <summary>
        /// VyrobniPrikaz
        /// </summary>
        public Int32 VyrobniPrikaz;
        /// <summary>
        /// VyrobniPrikaz
        /// </summary>
        public string VyrobniPrikazRefer;
        /// <summary>
        /// OperaceVp
        /// </summary>
        public Int32 OperaceVp;
        /// <summary>
        /// OperaceVp
        /// </summary>
        public string OperaceVpRefer;
        /// <summary>
        /// KatalogoveCislo
        /// </summary>
        public Int32 KatalogoveCislo;
        /// <summary>
        /// KatalogoveCislo
        /// </summary>
        public string KatalogoveCisloRefer;
        /// <summary>
        /// Baleni
        /// </summary>
        public Int32 Baleni;
        /// <summary>
        /// Baleni
        /// </summary>
        public string BaleniRefer;
        /// <summary>
        /// StavWmsPolozky. Může nabývat hodnot: PLAN, SKLAD, PRIJEMKA, VYDEJKA, STORNO 
        /// </summary>
        public string StavWmsPolozky;
        /// <summary>
        /// Datum vyroby
        /// </summary>
        public DateTime? DatumVyroby;
        /// <summary>
        /// Datum vyroby
        /// </summary>
        public DateTime? DatumVyrobyDef;

        /// <summary>
        /// Vynuluje všechny hodnoty
        /// </summary>
        public void Clear()
        {
            // Every field must be listed here. A field added to the struct without a matching line
            // keeps its old value through Clear. The values set here are not all the same as
            // default(ZboziInfoArgs).
            this.CisloSubjektu = 0;
            this.CisloSubjektuDef = 0;
            this.ReferNazev = null;
            this.Reference = null;
            this.Nazev = null;
            this.TypKmenKarta = null;
            // The Sledovat and Povinne flags are strings, so after Clear they hold null, not an
            // empty string or any flag value. Code comparing them must treat null as a distinct
            // case.
            this.SledovatVyrobniCislo = null;
            this.SledovatVyrobniSarzi = null;
            this.SledovatUmisteni = null;
            this.SledovatUzId1 = null;
            this.SledovatMjSpecial = null;
            this.SledovatVariantu = null;
            this.SledovatExpiraci = null;
            this.SledovatJakost = null;
            this.SledovatUzId2 = null;
            this.SledovatString1 = null;
            this.SledovatString2 = null;
            this.SledovatBaleni = null;
            this.SledovatZakazku = null;
            this.SledovatCenuZaJednotku = null;
            this.PovinneMjSpecial = null;
            this.PovinnaVarianta = null;
            this.PovinnaExpirace = null;
            this.PovinnaJakost = null;
            this.PovinneUzId2 = null;
            this.PovinnaZakazka = null;
            this.PovinnaCenaZaJednotku = null;
            this.PovinneVyrobniCislo = null;
            this.PovinneVyrobniSarze = null;
            this.PovinneUmisteni = null;
            this.PovinneUzId1 = null;
            this.VyrobniCisloDodavatel = null;
            this.SarzeDodavatel = null;
            this.SarzeSledovatExpiraci = null;
            this.SarzeSledovatDatumVyroby = null;
            this.FifoSarze = null;
            this.MernaJednotkaRefer = null;
            this.MernaJednotka = 0;
            // Delitel and PrepocetMj become 0 here. A zero divisor or conversion factor is what a
            // cleared record carries until the record is filled again.
            this.Delitel = 0;
            this.PrepocetMj = 0;
            this.MjZaklad = 0;
            this.MjZakladRefer = null;
            this.Umisteni1Def = 0;
            this.Umisteni1ReferDef = null;
            this.Umisteni2Def = 0;
            this.Umisteni2ReferDef = null;
            this.VyrobniCisloDef = 0;
            this.VyrobniCisloReferDef = null;
            this.SarzeDef = 0;
            this.SarzeReferDef = null;
            this.SarzeNote = null;
            this.Umisteni1 = 0;
            this.Umisteni1Refer = null;
            this.Umisteni2 = 0;
            this.Umisteni2Refer = null;
            this.VyrobniCislo = 0;
            this.VyrobniCisloRefer = null;
            this.Sarze = 0;
            this.SarzeRefer = null;
            // Both the actual and planned quantities go to 0. A cleared record therefore reads as
            // a zero quantity, not as a missing one.
            this.PocetJednotka = 0;
            this.PocetPlan = 0;
            this.PodkladObjekt = 0;
            this.Podklad = 0;
            this.PodkladRefer = null;
            this.MjSpecial = 0;
            this.MjSpecialRefer = null;
            // CenaJednotka is nullable, but Clear sets it to 0 rather than null. After Clear,
            // HasValue is true and the value is 0m, unlike default(ZboziInfoArgs) where it is
            // null. A HasValue check cannot tell a cleared price from an explicit zero price.
            this.CenaJednotka = 0;
            this.Varianta = 0;
            this.VariantaRefer = null;
            this.Zakazka = 0;
            this.ZakazkaRefer = null;
            this.Utvar = 0;
            this.UtvarRefer = null;
            this.NakladovyOkruh = 0;
            this.NakladovyOkruhRefer = null;
            this.Jakost = 0;
            this.JakostRefer = null;
            // Expirace is reset to null, not to a date. Here, unlike the nullable decimals,
            // HasValue is false after Clear.
            this.Expirace = null;
            this.UzId1 = 0;
            this.UzId1Refer = null;
            // UzId2 has only a reference string, with no integer id beside it, so this single line
            // clears it.
            this.UzId2Refer = null;
            this.String1 = null;
            this.String2 = null;
            this.Umisteni1Kardex = null;
            this.Umisteni2Kardex = null;
            this.SkladPolozka = 0;
            // CenaJednotkaDef and PocetJednotkaDef are nullable, but they are set to 0 rather than
            // null. After Clear both report HasValue true with value 0m.
            this.CenaJednotkaDef = 0;
            this.PocetJednotkaDef = 0;
            this.VariantaDef = 0;
            this.VariantaReferDef = null;
            this.ZakazkaDef = 0;
            this.ZakazkaReferDef = null;
            this.UtvarDef = 0;
            this.UtvarReferDef = null;
            this.NakladovyOkruhDef = 0;
            this.NakladovyOkruhReferDef = null;
            this.JakostDef = 0;
            this.JakostReferDef = null;
            // ExpiraceDef is reset to null, matching Expirace. The nullable decimal defaults above
            // end up at 0 instead.
            this.ExpiraceDef = null;
            this.UzId1Def = 0;
            this.UzId1ReferDef = null;
            this.UzId2ReferDef = null;
            this.String1Def = null;
            this.String2Def = null;
            this.VyrobniPrikaz = 0;
            this.VyrobniPrikazRefer = null;
            this.OperaceVp = 0;
            this.OperaceVpRefer = null;
            this.KatalogoveCislo = 0;
            this.KatalogoveCisloRefer = null;
            this.Baleni = 0;
            this.BaleniRefer = null;
            // StavWmsPolozky becomes null. That is none of the listed states PLAN, SKLAD,
            // PRIJEMKA, VYDEJKA or STORNO, so a cleared record has no state until one is assigned.
            this.StavWmsPolozky = null;
            // DatumVyroby and DatumVyrobyDef are reset to null, so a cleared record has no
            // production date, actual or default.
            this.DatumVyroby = null;
            this.DatumVyrobyDef = null;
        }
    }

}
