/*
 * Static warehouse helpers that read configuration and stock data through SQL assembled as text,
 * with values embedded by ToSql. Lookups resolve special places, parallel positions, units of
 * measure (stock values take precedence over card values), default locations and default folders;
 * GetVychoziPoradac relies on GetVztahTridy to turn a class and a function into a relation number
 * and a fallback attribute column. NajdiPozici combines the divisor helpers, FifoSarze and
 * VlastnostiRozpadu to pick one stock place and the quantity it can supply, and it lowers the
 * caller's quantity through ref. The printing helpers resolve virtual "WMS:" printer names and
 * either run a print step at once or queue it in the session list "WmsOdlozeneTisky". The class
 * has no fields, so nothing carries over between calls.
 */
using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Text;
using System.Xml;
using Noris.UI;
using Noris.UI.DataForm;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.WMS {
    /// <summary>
    /// Has only static members; most results come from a fresh database query, and the rest come
    /// from the session, WMS parameters or the printers installed on the machine running the code.
    /// </summary>
    public class WmsGlobals {
        #region public static methods
        /// <summary>
        /// Metoda vrátí pozici_nenalezeno pro sklad
        /// </summary>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static Int32 GetPoziceNenalezeno(Int32 sklad) {
            // Selects the places of warehouse sklad whose UDA row, from the table named by
            // UDAMisto, has wms_typ 'N'; exactly one such place is expected per warehouse.
            String sql = "select m.cislo_subjektu " +
                "from lcs.misto m join " + UDAMisto + " um on um.cislo_subjektu=m.cislo_subjektu and um.wms_typ = 'N' " +
                "and m.sklad = " + sklad.ToSql();
            // result is the row count. Any count other than 1, whether no 'N' place or several, is
            // reported as GatWMS022061 with the warehouse as context, and the first array element
            // is what the method returns.
            int result = SqlSelect.GetInt32Array(sql, out Int32Array pracovni_misto);
            if (result != 1) Message.ErrorWithContext(151, 0, sklad, "GatWMS022061", result);
            return (Int32)pracovni_misto[0];
        }


        /// <summary>
        /// Metoda vrátí umístění_nenalezeno (WMS / Stores / WmsConfig)
        /// </summary>
        public static int GetMistoNenalezeno() {
            // Read from the current WMS configuration; 0 means nothing is configured and is
            // reported as GatWMS022062.
            int misto = Stores.WmsConfig.Current.umisteni_nenalezeno;
            if (misto == 0)
                Message.Error("GatWMS022062");
            return misto;
        }


        /// <summary>
        /// Metoda vrátí paralelní pozici pro pozici daného skladu.
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="pozice"></param>
        /// <param name="pralelniSklad"></param>
        /// <returns></returns>
        public static Int32 ParalelniPozice(Int32 sklad, Int32 pozice, Int32 pralelniSklad) {
            // 0 is the result whenever no counterpart is found, so callers can test for 0.
            Int32 result = 0;
            // In the same warehouse a position is its own parallel position, and no query runs.
            if (sklad == pralelniSklad) result = pozice;
            else {
                // Looks for a place in the target warehouse linked through relation 23612, with
                // pozice on the subject side and the wanted place on the related side.
                String sql = "select m.cislo_subjektu \r\n" +
                    "from lcs.misto m \r\n" +
                    "join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23612 and vs.cislo_vztaz_subjektu = m.cislo_subjektu\r\n" +
                    "where m.sklad = " + pralelniSklad.ToSql() + " and vs.cislo_subjektu = " + pozice.ToSql();
                // Only a unique match is accepted; zero or several linked places leave the result
                // at 0.
                if (SqlSelect.GetInt32Array(sql, out Int32Array paralelni_pozice) == 1)
                    result = (Int32)paralelni_pozice[0];
            }
            return result;
        }


        /// <summary>
        /// Metoda vrací SQL pro objekt
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="podminka"></param>
        /// <param name="join"></param>
        /// <param name="stdFunkce"></param>
        /// <param name="wmsFunkce"></param>
        /// <returns></returns>
        public static String SqLforObjekt(String tablename, String join, String podminka, WMSFunkce stdFunkce, Int32 wmsFunkce) {
            // Each agg_ string is a SQL aggregate expression spliced into the select below; they
            // are chosen per function before the statement is assembled.
            String agg_priorita_1, agg_priorita_2, agg_zbyva_1, agg_zbyva_1_rez, agg_priorita_rez;
            agg_priorita_1 = agg_priorita_2 = agg_zbyva_1 = "0";
            // Default remaining quantity per item row: min(ordered minus cancelled) minus what the
            // WMS items of this document already hold, or 0 when there are none. Example: pocet
            // 10, pocet_stornovano 2 and WMS items of 3 and 1 give 4.
            agg_zbyva_1 = "min(p.pocet - p.pocet_stornovano) - isnull(sum(wp.pocet), 0)";
            agg_zbyva_1_rez = "0";
            // Reservation issues take the remaining quantity from pocet_kontrola, compute a second
            // remaining value from the reservation state for sorting, and use the item's location
            // as priority 1; every other function keeps these at "0".
            if (stdFunkce == WMSFunkce.VydejRezervace) {
                /*  Při tisku podkladu se rezerovaný stav může změnit i mezi jednotlivými tisky (uživatelé mohou vychystávat), proto nelze podle něj počítat. Počítá se podle 
                    celkového rezervovaného množství: minimální rezervované množství - součet wms_polozek
                */
                agg_zbyva_1 = "min(p.pocet_kontrola) - isnull(sum(wp.pocet), 0)";
                // zde řadíme možstvíS stavem rezervace
                agg_zbyva_1_rez = "min(p.pocet_real_uziv - p.pocet_real + p.pocet_rezervace) - isnull(sum(wp.pocet), 0)";
                // With ORDER BY 2 desc below, items with the higher location number come first for
                // reservation issues.
                agg_priorita_1 = "min(p.umisteni)";
            }
            // Loan returns measure what remains against the lent quantity instead.
            if (stdFunkce == WMSFunkce.VraceniZapujcky) agg_zbyva_1 = "min(p.pocet_zapujceno)- isnull(sum(wp.pocet), 0)";
            // Packing of issue notes ranks rows by closeness to the requested :pocet. The priority
            // is -|:pocet - remaining|, so an exact match scores 0, the highest value. Example:
            // :pocet 5 with remaining 5 gives 0, and with remaining 8 gives -3. The caller must
            // then bind :pocet. The expression embeds agg_zbyva_1 as it stands at this point,
            // which for this function is the default.
            if (stdFunkce == WMSFunkce.BaleniVydejky)
                agg_priorita_2 = "-1 * abs(:pocet - (" + agg_zbyva_1 + "))";

            // Column order matters, because the ORDER BY below refers to positions 2 to 5:
            // priorita_1, sign_zbyva_1, sign_zbyva_2 and priorita_2. The left join sums the WMS
            // items of document :wms_doklad for each row and leaves out item :wms_polozka, so that
            // item is not counted against itself. The caller binds :wms_doklad, :wms_polozka,
            // :zdroj and :podklad.
            string soucet_poli = "SELECT p.cislo_objektu as 'objekt', " +
                agg_priorita_1 + " as 'priorita_1', " +
                "sign(" + agg_zbyva_1 + ") as sign_zbyva_1, " +
                "sign(" + agg_zbyva_1_rez + ") as sign_zbyva_2, " +
                agg_priorita_2 + " as 'priorita_2', " +
                agg_zbyva_1 + " as 'zbyva_1', " +
                agg_zbyva_1_rez + " as 'zbyva_2' " +
                "FROM " + tablename + " p " +
                "LEFT OUTER JOIN lcs.wms_polozka_22 wp on wp.podklad_polozka=p.cislo_objektu " +
                    "and wp.wms_doklad= :wms_doklad " +
                    "and wp.cislo_nonsubjektu<> :wms_polozka";
            // Join -> vlastní přidání parametru do join pomocí replace nebo podle podmínky wms funkce
            if (!string.IsNullOrEmpty(join)) soucet_poli += join;
            // začátek where
            soucet_poli += " WHERE p.status_dokladu = '1' " +
                "and p.zdroj= :zdroj and p.cislo_subjektu = :podklad";
            // Realizace na položkách
            if (WmsFunkceInst.GetParametr(wmsFunkce, "polozkova_realizace", "N") == "A")
                soucet_poli += " AND p.stav = '0'";
            // Function-specific filters. Packing functions drop items linked to their own document
            // in lcs.objektsubjekt through relations 7369, 22432 or 22722. Reservation issues
            // filter on splneno according to kontrola_mnozstvi. Every other function adds nothing
            // here.
            switch (stdFunkce) {
                case WMSFunkce.BaleniVydejky:
                case WMSFunkce.IntelekBaleni:
                    soucet_poli += " AND not exists (select * from lcs.objektsubjekt os where os.cislo_vztahu in (7369,22432,22722) " +
                        "and os.cislo_objektu=p.cislo_objektu and os.cislo_dokladu= p.cislo_subjektu) ";
                    break;
                case WMSFunkce.VydejRezervace:
                    // A missing parameter counts as 'N', which keeps only rows not marked 'A'; any
                    // other value keeps only rows still at 'N'.
                    if (WmsFunkceInst.GetParametr(wmsFunkce, "kontrola_mnozstvi", "N") == "N")
                        soucet_poli += " AND p.splneno <> 'A'"; // neúplné vydávání
                    else
                        soucet_poli += " AND p.splneno = 'N'"; // nevydaný doklad (včetně rozpracovaného vydávání)                                                               
                    break;
            }
            // Doplnění podmínky
            if (!string.IsNullOrEmpty(podminka)) soucet_poli += podminka;
            // GROUP
            soucet_poli += " GROUP BY p.cislo_objektu, p.datum_plan, p.cislo_radky, p.cislo_radky_vychozi";
            // Setřízení podle priorit, zbývajícího množství, data plánu a řádků dokladu
            soucet_poli += " ORDER BY 2 desc, 3 desc, 4 desc, 5 desc, p.datum_plan, p.cislo_radky_vychozi, p.cislo_radky";
            // Only the text is returned; nothing is executed here.
            return soucet_poli;
        }


        /// <summary>
        /// Metoda vrací měrnou jednotku zboží podle typu ze stavu skladu na pozici,
        /// nebo z karty zboží, pokud na stavu není definována.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <param name="typMj"></param>
        /// <returns></returns>
        public static int GetMj(int zdroj, int sklad, string typMj) {
            // The base unit is the default and is kept for any type code other than "1", "2", "4"
            // or "5", null included, because no case matches those.
            Int32 bill_of_material = GetMjZaklad(zdroj, sklad);
            switch (typMj) {
                case "1"://dodavatel
                    bill_of_material = GetMjDodavatel(zdroj, sklad);
                    break;
                case "2"://odberatel
                    bill_of_material = GetMjOdberatel(zdroj, sklad);
                    break;
                case "4"://inventurní
                    bill_of_material = GetMjInventurni(zdroj, sklad);
                    break;
                case "5"://technologická
                    bill_of_material = GetMjTechnologicka(zdroj, sklad);
                    break;
            }
            return bill_of_material;
        }


        /// <summary>
        /// Metoda vrací základní měrnou jednotku zboží ze stavu skladu na pozici,
        /// nebo z karty zboží, pokud na stavu není definována
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static int GetMjZaklad(int zdroj, int sklad) {
            // The stock row for this warehouse is left-joined, so without a stock record the
            // card's base unit is returned.
            string sql = "select isnull(stav.merna_jednotka, kks.merna_jednotka) from lcs.kmenova_karta_skladu kks " +
                " left outer join lcs.stav_sk stav on kks.cislo_subjektu = stav.zdroj and stav.sklad=" + sklad.ToSql() +
                " where kks.cislo_subjektu=" + zdroj.ToSql();
            return SqlSelect.GetInt32(sql);
        }


        /// <summary>
        /// Metoda vrací měrnou jednotku pro dodavatele zboží ze stavu skladu na pozici,
        /// nebo z karty zboží, pokud na stavu není definována.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static int GetMjDodavatel(int zdroj, int sklad) {
            // Fallback order: supplier unit on the stock, then on the card, then the base unit on
            // the stock, then on the card; the first non-null value wins.
            string sql = "select coalesce(stav.merna_jednotka_dodavatel, kks.merna_jednotka_dodavatel, stav.merna_jednotka, kks.merna_jednotka) from lcs.kmenova_karta_skladu kks " +
                " left outer join lcs.stav_sk stav on kks.cislo_subjektu = stav.zdroj and stav.sklad=" + sklad.ToSql() +
                " where kks.cislo_subjektu=" + zdroj.ToSql();
            return SqlSelect.GetInt32(sql);
        }


        /// <summary>
        /// Metoda vrací měrnou jednotku pro odběratele zboží ze stavu skladu na pozici,
        /// nebo z karty zboží, pokud na stavu není definována.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static int GetMjOdberatel(int zdroj, int sklad) {
            // Same chain as the supplier unit, using the customer columns.
            string sql = "select coalesce(stav.merna_jednotka_odberatel, kks.merna_jednotka_odberatel, stav.merna_jednotka, kks.merna_jednotka) from lcs.kmenova_karta_skladu kks " +
                " left outer join lcs.stav_sk stav on kks.cislo_subjektu = stav.zdroj and stav.sklad=" + sklad.ToSql() +
                " where kks.cislo_subjektu=" + zdroj.ToSql();
            return SqlSelect.GetInt32(sql);
        }

        /// <summary>
        /// Metoda vrací inventurní měrnou jednotku pro zboží ze stavu skladu na pozici,
        /// nebo z karty zboží, pokud na stavu není definována.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static int GetMjInventurni(int zdroj, int sklad) {
            // Same chain, using the inventory unit columns.
            string sql = "select coalesce(stav.inventurni_mj, kks.inventurni_mj, stav.merna_jednotka, kks.merna_jednotka) from lcs.kmenova_karta_skladu kks " +
                " left outer join lcs.stav_sk stav on kks.cislo_subjektu = stav.zdroj and stav.sklad=" + sklad.ToSql() +
                " where kks.cislo_subjektu=" + zdroj.ToSql();
            return SqlSelect.GetInt32(sql);
        }


        /// <summary>
        /// Metoda vrací technologickou měrnou jednotku pro zboží z karty zboží,
        /// případně základní jednotku ze stavu skladu nebo z karty zboží.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static int GetMjTechnologicka(int zdroj, int sklad) {
            // The technological unit is read only from the card. When the card has none, the base
            // unit is taken from the stock, then from the card.
            string sql = "select coalesce(kks.technologicka_mj, stav.merna_jednotka, kks.merna_jednotka) from lcs.kmenova_karta_skladu kks " +
                " left outer join lcs.stav_sk stav on kks.cislo_subjektu = stav.zdroj and stav.sklad=" + sklad.ToSql() +
                " where kks.cislo_subjektu=" + zdroj.ToSql();
            return SqlSelect.GetInt32(sql);
        }


        /// <summary>
        /// Metoda vrací Datastore s informacemi veškerých dimenzí zboží pro danný zdroj a sklad.
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static Datastore GetZboziInfo(int zdroj, int sklad) {
            // Builds one row for card zdroj in warehouse sklad. Each sledovat_ and povin_dim_ flag
            // takes the stock value when present and otherwise the card value, except the location
            // flags, which fall back to the warehouse record. Unit ids and references follow the
            // same chains as the GetMj methods, with 0 and '' when no unit is found. The *_def
            // columns and several 'N' columns are typed constants, so the datastore always has
            // them. The warehouse is an inner join, so an unknown sklad yields no row.
            String sql = "select stav.cislo_nonsubjektu stav_skladu,\r\n" +
            "kks.cislo_subjektu zdroj,\r\n" +
            "cast(0 as int) zdroj_def,\r\n" +
            "sklad.cislo_subjektu sklad_polozka,\r\n" +
            "kks.typ_kmen_karta,\r\n" +
            "isnull(kks.reference_subjektu,'') zdroj_refer,\r\n" +
            "CAST(isnull(kks.nazev_subjektu,'') as varchar(max)) zdroj_nazev,\r\n" +
            "isnull(stav.sledovat_umisteni,sklad.sledovat_umisteni) sledovat_umisteni,\r\n" +
            "isnull(stav.sledovat_sarze,kks.sledovat_sarze) sledovat_sarze,\r\n" +
            "isnull(stav.sledovat_vyrobek,kks.sledovat_vyrobek) sledovat_vyrobek,\r\n" +
            "isnull(stav.sledovat_mj_special,kks.sledovat_mj_special) sledovat_mj_special,\r\n" +
            "isnull(stav.sledovat_rozpad_cena_jedn,kks.sledovat_rozpad_cena_jedn) sledovat_rozpad_cena_jedn,\r\n" +
            "isnull(stav.sledovat_varianta_zbozi,kks.sledovat_varianta_zbozi) sledovat_varianta_zbozi,\r\n" +
            "isnull(stav.sledovat_obchodni_pripad,kks.sledovat_obchodni_pripad) sledovat_obchodni_pripad,\r\n" +
            "isnull(stav.sledovat_exspirace,kks.sledovat_exspirace) sledovat_exspirace,\r\n" +
            "isnull(stav.sledovat_jakost,kks.sledovat_jakost) sledovat_jakost,\r\n" +
            "isnull(stav.sledovat_uz_id1,kks.sledovat_uz_id1) sledovat_uz_id1,\r\n" +
            "isnull(stav.sledovat_uz_id2,kks.sledovat_uz_id2) sledovat_uz_id2,\r\n" +
            "isnull(stav.povin_dim_umisteni,sklad.povin_dim_umisteni) povin_dim_umisteni,\r\n" +
            "isnull(stav.povin_dim_sarze,kks.povin_dim_sarze) povin_dim_sarze,\r\n" +
            "isnull(stav.povin_dim_vyrobek,kks.povin_dim_vyrobek) povin_dim_vyrobek,\r\n" +
            "isnull(stav.povin_dim_mj_special,kks.povin_dim_mj_special) povin_dim_mj_special,\r\n" +
            "isnull(stav.povin_dim_rozpad_cena_jedn,kks.povin_dim_rozpad_cena_jedn) povin_dim_rozpad_cena_jedn,\r\n" +
            "isnull(stav.povin_dim_varianta_zbozi,kks.povin_dim_varianta_zbozi) povin_dim_varianta_zbozi,\r\n" +
            "isnull(stav.povin_dim_obchodni_pripad,kks.povin_dim_obchodni_pripad) povin_dim_obchodni_pripad,\r\n" +
            "isnull(stav.povin_dim_exspirace,kks.povin_dim_exspirace) povin_dim_exspirace,\r\n" +
            "isnull(stav.povin_dim_jakost,kks.povin_dim_jakost) povin_dim_jakost,\r\n" +
            "isnull(stav.povin_dim_uz_id1,kks.povin_dim_uz_id1) povin_dim_uz_id1,\r\n" +
            "isnull(stav.povin_dim_uz_id2,kks.povin_dim_uz_id2) povin_dim_uz_id2,\r\n" +
            "isnull(kks.vyrobni_cislo_od_dodavatele,'N') vyrobni_cislo_od_dodavatele,\r\n" +
            "isnull(kks.sarze_od_dodavatele,'N') sarze_od_dodavatele,\r\n" +
            "isnull(uda.wms_vlastni_vc,'N') vlastni_vc,\r\n" +
            "isnull(uda.wms_vlastni_sarze,'N') vlastni_sarze,\r\n" +
            "isnull(uda.wms_sarze_sledovat_exspiraci,'N') sarze_sledovat_exspiraci,\r\n" +
            "isnull(uda.wms_sarze_sledovat_datum_vyroby,'N') sarze_sledovat_datum_vyroby,\r\n" +
            "'N' sledovat_string_1,\r\n" +
            "'N' sledovat_string_2,\r\n" +
            "'N' sledovat_baleni,\r\n" +
            "isnull(mj_zaklad.cislo_subjektu,0) mj_zaklad,\r\n" +
            "isnull(mj_zaklad.reference_subjektu,'') mj_zaklad_refer,\r\n" +
            "isnull(mj_dodavatel.cislo_subjektu,0) mj_dodavatel,\r\n" +
            "isnull(mj_dodavatel.reference_subjektu,'') mj_dodavatel_refer,\r\n" +
            "isnull(mj_odberatel.cislo_subjektu,0) mj_odberatel,\r\n" +
            "isnull(mj_odberatel.reference_subjektu,'') mj_odberatel_refer,\r\n" +
            "isnull(mj_inventurni.cislo_subjektu,0) mj_inventurni,\r\n" +
            "isnull(mj_inventurni.reference_subjektu,'') mj_inventurni_refer,\r\n" +
            "isnull(mj_technologicka.cislo_subjektu,0) mj_technologicka,\r\n" +
            "isnull(mj_technologicka.reference_subjektu,'') mj_technologicka_refer,\r\n" +
            "cast(0 as int) umisteni_def,\r\n" +
            "cast('' as varchar(30)) umisteni_refer_def,\r\n" +
            "cast(0 as int) umisteni1_def,\r\n" +
            "cast('' as varchar(30)) umisteni1_refer_def,\r\n" +
            "cast(0 as int) utvar_def,\r\n" +
            "cast('' as varchar(30)) utvar_refer_def,\r\n" +
            "isnull (uda.wms_fifo_sarze,'N') fifo_sarze,\r\n" +
            "'N' umisteni1_kardex,\r\n" +
            "'N' umisteni2_kardex\r\n" +
            "from lcs.kmenova_karta_skladu kks\r\n" +
            "left outer join lcs.wms_uda_kmen_22 uda on uda.cislo_subjektu= kks.cislo_subjektu\r\n" +
            "join lcs.sk_sklad sklad on sklad.cislo_subjektu = " + sklad.ToSql() + "\r\n" +
            "left outer join lcs.stav_sk stav on stav.zdroj=kks.cislo_subjektu and stav.sklad = sklad.cislo_subjektu\r\n" +
            "left outer join lcs.merna_jednotka mj_zaklad on mj_zaklad.cislo_subjektu = isnull(stav.merna_jednotka,kks.merna_jednotka)\r\n" +
            "left outer join lcs.merna_jednotka mj_dodavatel on mj_dodavatel.cislo_subjektu = coalesce(stav.merna_jednotka_dodavatel, kks.merna_jednotka_dodavatel, stav.merna_jednotka, kks.merna_jednotka)\r\n" +
            "left outer join lcs.merna_jednotka mj_odberatel on mj_odberatel.cislo_subjektu = coalesce(stav.merna_jednotka_odberatel, kks.merna_jednotka_odberatel, stav.merna_jednotka, kks.merna_jednotka)\r\n" +
            "left outer join lcs.merna_jednotka mj_inventurni on mj_inventurni.cislo_subjektu = coalesce(stav.inventurni_mj, kks.inventurni_mj, stav.merna_jednotka, kks.merna_jednotka)\r\n" +
            "left outer join lcs.merna_jednotka mj_technologicka on mj_technologicka.cislo_subjektu = coalesce(kks.technologicka_mj, stav.merna_jednotka, kks.merna_jednotka)\r\n" +
            "where kks.cislo_subjektu=" + zdroj.ToSql();
            // Retrieve runs the query, and the filled datastore goes to the caller.
            Datastore result = SqlSelect.CreateDatastore(sql);
            result.Retrieve();
            return result;
        }


        /// <summary>
        /// Metoda vrací pole definovaných alternativních umístění zboží
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static Int32Array GetAlternativniUmisteni(Int32 sklad, Int32 zdroj) {
            // Alternative places are those related to the card by relation 24973 that belong to
            // the given warehouse; the filter on m.sklad keeps only rows with such a place.
            String sql = "select vs.cislo_vztaz_subjektu pozice from lcs.kmenova_karta_skladu kks\r\n" +
            "left outer join (lcs.vztahysubjektu vs join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu and vs.cislo_vztahu=24973 )\r\n" +
            "on vs.cislo_subjektu=kks.cislo_subjektu where kks.cislo_subjektu = " + zdroj.ToSql() + " and m.sklad = " + sklad.ToSql();
            // The row count is ignored; the array is returned as filled.
            SqlSelect.GetInt32Array(sql, out Int32Array alternativni_pozice);
            return alternativni_pozice;
        }


        /// <summary>
        /// Metoda vrací defaultní umístění daného zboží, pokud není definováno, vrací default pro sklad
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static Int32 GetImplicitniUmisteni(Int32 sklad, Int32 zdroj) {
            // The card-specific default comes first; 0, meaning none was found, falls back to the
            // warehouse's own default.
            Int32 result = GetImplicitniUmisteniZbozi(sklad, zdroj);
            if (result == 0) result = GetImplicitniUmisteni(sklad);
            return result;
        }


        /// <summary>
        /// Metoda vrací defaultní umístění daného zboží + při chybě vrací hlášku
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static Int32 GetImplicitniUmisteniZbozi(Int32 sklad, Int32 zdroj) {
            Int32 vychozi_pozice = 0;
            // Finds the places linked to the card by relation 2803 within this warehouse.
            String sql = "select vs.cislo_vztaz_subjektu pozice from lcs.kmenova_karta_skladu kks\r\n" +
            "left outer join (lcs.vztahysubjektu vs join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu and vs.cislo_vztahu=2803 )\r\n" +
            "on vs.cislo_subjektu=kks.cislo_subjektu where kks.cislo_subjektu = " + zdroj.ToSql() + " and m.sklad = " + sklad.ToSql();
            Datastore ds = SqlSelect.CreateDatastore(sql);
            Int32 pocet = ds.Retrieve();
            // More than one such place is ambiguous and is reported as GatWMS022401 with the card
            // reference, card name and warehouse reference. Exactly one place is returned, and
            // none leaves 0.
            if (pocet > 1)
                Message.ErrorWithContext(151, 0, sklad, "GatWMS022401",
                SqlSelect.GetReference(zdroj), SqlSelect.GetName(zdroj), SqlSelect.GetReference(sklad));
            else if (pocet == 1)
                vychozi_pozice = ds.GetItemInt32(0, "pozice", 0);
            return vychozi_pozice;
        }


        /// <summary>
        /// Metoda vrátí implicitní sklad z karty zboží
        /// </summary>
        /// <param name="zbozi"></param>
        /// <returns></returns>
        public static Int32 GetImplicitniSklad(Int32 zbozi) {
            // Reads the related subject of relation 8054 for the given card through
            // SqlSelect.GetInt32.
            return SqlSelect.GetInt32("select cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu = 8054 and " +
                "cislo_subjektu = " + zbozi.ToSql());
        }


        /// <summary>
        /// Metoda vrací defaultní umístění daného skladu.
        /// </summary>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static Int32 GetImplicitniUmisteni(Int32 sklad) {
            // Reads attribute implicitni_umisteni of record sklad in class 151, with 0 as the
            // default.
            Int32 pozice = SqlSelect.GetAttributeInt32(151, sklad, "implicitni_umisteni", false, 0);
            return pozice;
        }


        /// <summary>
        /// Metoda vrací, zda je sklad_stav nastaven pro WMS fifo šarže
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static String WmsFifoSarze(Int32 sklad, Int32 zdroj) {
            // Evaluated by database function nf_wms_fifo_sarze_22, which takes the warehouse
            // first; FifoSarze compares the returned string with "A".
            String sql = "select lcs.nf_wms_fifo_sarze_22(" + sklad.ToSql() + "," + zdroj.ToSql() + ")";
            return SqlSelect.GetString(sql);
        }


        /// <summary>
        /// Metoda vrací hodnotu definovanou na stavu nebo kmenové kartě (přednost má stav)
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static Decimal DelitelWms(Int32 sklad, Int32 zdroj) {
            // Returns the divisor from a database function; NajdiPozici treats only values above 0
            // as set.
            String sql = "select lcs.nf_wms_delitel_22(" + sklad.ToSql() + "," + zdroj.ToSql() + ")";
            return SqlSelect.GetDecimal(sql);
        }


        /// <summary>
        /// Metoda vrací hodnotu definovanou na stavu nebo kmenové kartě (přednost má stav)
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <returns></returns>
        public static Decimal MezniDelitelWms(Int32 sklad, Int32 zdroj) {
            // Returns the threshold from a database function; NajdiPozici uses it only to decide
            // whether reserve places sort first.
            String sql = "select lcs.nf_wms_mezni_delitel_22(" + sklad.ToSql() + "," + zdroj.ToSql() + ")";
            return SqlSelect.GetDecimal(sql);
        }


        /// <summary>
        /// Metoda vrací výchozího pořadače pro dané skladu a funkci
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="funkceWms"></param>
        public static Int32 VychoziPoradacWms(Int32 sklad, Int32 funkceWms) {
            // Wraps GetVychoziPoradac. A result of 0 is reported as GatWMS022064, quoting the
            // warehouse reference together with the class, the relation and the relation name
            // returned through the out parameters.
            Int32 poradac = GetVychoziPoradac(sklad, funkceWms, out int trida, out int vztah);
            if (poradac == 0)
                Message.ErrorWithContext(0, 0, funkceWms, "GatWMS022064",
                SqlSelect.GetReference(sklad), trida.ToString(), vztah.ToString(), Repo.Relations.GetName(vztah, RelationSide.A));
            return poradac;
        }


        /// <summary>
        /// Metoda vrací výchozího pořadače pro dané skladu a funkci
        /// </summary>
        /// <param name="sklad"></param>
        /// <param name="funkceWms"></param>
        public static Int32 GetVychoziPoradac(Int32 sklad, Int32 funkceWms, out int trida, out int vztah) {
            // The outputs start at 0 and stay 0 when the folder comes straight from the
            // source_folder parameter.
            trida = 0;
            vztah = 0;
            // A nonzero source_folder parameter wins outright. The text must be numeric, because
            // Convert.ToInt32 throws on anything else.
            Int32 result = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "source_folder", "0"));
            if (result == 0) {
                // The relation lookup needs a warehouse, so a sklad of 0 or less is reported as
                // GatWMS022021.
                if (!(sklad > 0))
                    Message.Error("GatWMS022021");
                // zatim vždy jen podklad (pokud se pozdeji dostanou nekde jeste i jine tridy, tak prenest odjinud
                // nebo udelat jako funkce < 0 ve switchi)
                trida = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "podklad", "0"));

                // GetVztahTridy maps the class and function to a relation and, in some cases, to
                // the name of a warehouse attribute column.
                String relationColumn;
                vztah = GetVztahTridy(trida, funkceWms, out relationColumn);
                // The folder is the related subject of that relation for this warehouse.
                result = SqlSelect.GetInt32("SELECT cislo_vztaz_subjektu FROM lcs.vztahysubjektu WHERE cislo_vztahu  = " + vztah.ToSql() +
                    " and cislo_subjektu  = " + sklad.ToSql());
                // With no relation record and a column name given, the warehouse attribute of that
                // name is the fallback; cases with an empty column name end at 0.
                if (result == 0 && !string.IsNullOrEmpty(relationColumn)) {
                    result = SqlSelect.GetAttributeInt32(151, sklad, relationColumn, Repo.Classes.AttributeTypes.atInt, 0);
                }
            }
            return result;
        }


        /// <summary>
        /// Metoda vrací výchozího pořadače z vazby skladu 22674 - pořadač vnitroskladových přesunů, případně z definice skladu 
        /// </summary>
        /// <param name="sklad"></param>
        public static Int32 GetVychoziPoradacVnitroskladovychPrevodu(int sklad) {
            int result = 0;
            // dohledáme hodnotu z vazby (volby) 22674 Pořadač vnitroskladových přesunů, kterou (podle DOC) máme používat pro jednoznačné určení pořadače
            // pokud je volba nastavena v konfiguraci pro větší počet skladů, tak to nejde jednoznačně určit a pokračujeme dál  
            int count = SqlSelect.GetRecordsForRelation(22674, sklad, RelationSide.A, out Int32Array poradace); 
            // A count of 1 takes poradace[0]; 0 or 2 and more read the warehouse attribute
            // por_vnitroskl_prevodu instead.
            if (count == 1)
                result = poradace[0];
            else
                result = SqlSelect.GetAttributeInt32(151, sklad, "por_vnitroskl_prevodu", Repo.Classes.AttributeTypes.atInt, 0);
            // 0 from both sources is reported, with the warehouse reference filled into the
            // message.
            if (result == 0)
                Message.ErrorWithContext(0, 0, sklad, "Pro sklad '%0' se nepodařilo jednoznačně dohledat pořadač vnitroskladových převodů (DV 22674).",
                    SqlSelect.GetReference(sklad));
            return result;
        }


        /// <summary>
        /// Maps a class number, together with the base function of WMS function funkceWms, to a
        /// relation number, and sets staticRelationColumn to the warehouse attribute
        /// GetVychoziPoradac uses as fallback. Negative class numbers (-212, -214, -2) are keys of
        /// their own. Unknown combinations return 0 with an empty column name. Example: class 211
        /// with base function VydejZbozi takes the default branch and gives 23587 with "por_vydp"
        /// when parameter meziskladovy_prevod is "A", otherwise 22676 with "por_vyd".
        /// </summary>
        public static Int32 GetVztahTridy(int classNumber, Int32 funkceWms, out String staticRelationColumn) {
            // Cleared first, so every return that sets no column leaves it empty.
            staticRelationColumn = "";
            // The base function is read once; several class cases branch on it.
            WMSFunkce baseFce = (WMSFunkce)Stores.WmsFunkce.GetInfo(funkceWms).BaseFce;
            switch (classNumber) {
                case 211:
                    switch (baseFce) {
                        case WMSFunkce.IntelekBaleniRMA:
                            return 23240;
                        case WMSFunkce.PrijemZbozi:
                        case WMSFunkce.MeziskladovyPrevod:
                            staticRelationColumn = "por_vydp";
                            return 23587;
                        default:
                            // For the remaining functions, the meziskladovy_prevod parameter
                            // switches class 211 to the same relation as an inter-warehouse
                            // transfer.
                            if (WmsFunkceInst.GetParametr(funkceWms, "meziskladovy_prevod", "N") == "A") {
                                staticRelationColumn = "por_vydp";
                                return 23587;
                            }
                            staticRelationColumn = "por_vyd";
                            return 22676;
                    }
                case 210:
                    staticRelationColumn = "por_prj"; return 22675;
                case 825:
                    // Jde do vnitroskladového účetního pohybu
                    staticRelationColumn = "por_vnitroskl_prevodu";
                    return 22674;  //COL_22674_POR_VNITROSKL_PREVODU
                case 802:
                    staticRelationColumn = "por_pobj"; return 22658;  // COL_22658_POR_POBJ
                case 214:
                    // Class 214: the default branch returns 22771 with no fallback column.
                    switch (baseFce) {
                        case WMSFunkce.VytvoreniPoptavky:
                            staticRelationColumn = "por_vpop"; return 23016;
                        case WMSFunkce.PodkladProPresun:
                            staticRelationColumn = "por_vpop"; return 22682;
                        default:
                            return 22771;
                    }
                // 212 and -212 share one mapping.
                case 212:
                case -212:
                    staticRelationColumn = "por_rez";
                    return 22776;  // COL_22776_POR_REZ defaultní pořadač skladových rezervací
                case -214:
                    // Neither branch of -214 sets a fallback column.
                    switch (baseFce) {
                        case WMSFunkce.VydejRezervace:
                            return 22771;
                        default:
                            return 22709;
                    }
                case 213:
                    staticRelationColumn = "por_obj"; return 22710; // COL_22710_POR_OBJ
                case 1188:
                    return 22777; // COL_22777_POR_REKL_PRIJATA
                case 479:
                    // Class 479 maps only the receipt and issue functions; every other function
                    // gives 0.
                    switch (baseFce) {
                        case WMSFunkce.PrijemZbozi:
                            return 23019;  // COL_23019_POR_OUZJ   Řídící ústředna příjemek
                        case WMSFunkce.VydejZbozi:
                            return 23018;  // COL_23018_POR_OUZV Řídící ústředna výdejek
                        default:
                            return 0;
                    }
                // Class 0 is resolved from the base function alone; VydejZbozi and PresunRucni
                // honour meziskladovy_prevod just as class 211 does.
                case 0:
                    switch (baseFce) {
                        case WMSFunkce.PrijemZbozi:
                            staticRelationColumn = "por_prj"; return 22675;
                        case WMSFunkce.MeziskladovyPrevod:
                            staticRelationColumn = "por_vydp"; return 23587;
                        case WMSFunkce.VydejZbozi:
                        case WMSFunkce.PresunRucni:
                            if (WmsFunkceInst.GetParametr(funkceWms, "meziskladovy_prevod", "N") == "A") {
                                staticRelationColumn = "por_vydp";
                                return 23587;
                            }
                            staticRelationColumn = "por_vyd";
                            return 22676;
                        case WMSFunkce.VytvoreniPoptavky:
                            staticRelationColumn = "por_vpop"; return 23016;
                        case WMSFunkce.PodkladProPresun:
                            staticRelationColumn = "por_vpop"; return 22682;
                        default:
                            return 0;
                    }
                // -2 is mapped only for PresunPodlePlanu.
                case -2:
                    if (baseFce == WMSFunkce.PresunPodlePlanu) {
                        if (WmsFunkceInst.GetParametr(funkceWms, "meziskladovy_prevod", "N") == "A") {
                            staticRelationColumn = "por_vydp";
                            return 23587;
                        }
                        staticRelationColumn = "por_vyd";
                        return 22676;
                    }
                    return 0;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Metoda vrací stav rozpadu skladu
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static StavSkRozpadSrv.VlastnostiRozpadu VlastnostiRozpadu(int zdroj, int sklad) {
            // Read first with false. When IsValid is not met, a stock record is created and the
            // read is repeated with true; that second object is returned without a further
            // validity check.
            var vlastnostiRozpadu = new StavSkRozpadSrv.VlastnostiRozpadu(zdroj, sklad, false);
            if (!vlastnostiRozpadu.IsValid) {
                //nenalezen stav, zkusíme ho doplnit
                LCS.Warehouse.Globals.ZalozStavSk(zdroj, sklad);
                vlastnostiRozpadu = new StavSkRozpadSrv.VlastnostiRozpadu(zdroj, sklad, true);
            }
            return vlastnostiRozpadu;
        }


        /// <summary>
        /// Metoda vrací true, pokud je na daném stavu aktivní FIFO šarže
        /// </summary>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static Boolean FifoSarze(int zdroj, int sklad) {
            // Both conditions must hold: batch tracking on the stock (SledSarze "A") and "A" from
            // the database function. The first call may create a stock record through
            // VlastnostiRozpadu.
            if (VlastnostiRozpadu(zdroj, sklad).SledSarze == "A" && WmsFifoSarze(sklad, zdroj) == "A")
                return true;
            return false;
        }


        /// <summary>
        /// Metoda vypočítá optimální pozici pro daný rozpad při daném množství
        /// </summary>
        /// <param name="uzivatel"></param>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <param name="rozpad"></param>
        /// <param name="pocet"></param>
        /// <param name="pocetNalezeno"></param>
        /// <param name="chyba"></param>
        /// <param name="umisteni">pokud je uvedená pozice, tak ji jen ověří a nehledá jinou</param>
        public static Int32 NajdiPozici(int uzivatel, int zdroj, int sklad, ref StavSkRozpadSrv.Rozpad rozpad, ref Decimal pocet, out Decimal pocetNalezeno, out String chyba, int umisteni, Int32 filtr) {
            // Shorthand for the full overload: no per-breakdown grouping, availability checks on,
            // and the breakdown id discarded.
            Int32 rozpadId;
            return NajdiPozici(uzivatel, zdroj, sklad, ref rozpad, ref pocet, out pocetNalezeno, out chyba,
                umisteni, false, out rozpadId, true, filtr);
        }

        /// <summary>
        /// Metoda vypočítá optimální pozici pro daný rozpad při daném množství
        /// </summary>
        /// <param name="uzivatel"></param>
        /// <param name="zdroj"></param>
        /// <param name="sklad"></param>
        /// <param name="rozpad"></param>
        /// <param name="pocet"></param>
        /// <param name="pocetNalezeno"></param>
        /// <param name="chyba"></param>
        /// <param name="poRozpadech">true - pokud se má hledat po rozpadech 
        /// (ve Vyseldování se může stát například, že rozpady mají pozičně rozdílný typ vyseldování. Takže pokud chceme vyseldovat 1 ks, může být radek dvojí -> jednou jako buffer a jednou jako sklad)</param>
        /// <param name="rozpadId">Id rozpadu daného příznakem poRozpadech</param>
        /// <param name="umisteni">pokud je uvedená pozice, tak ji jen ověří a nehledá jinou</param>
        public static Int32 NajdiPozici(int uzivatel, int zdroj, int sklad, ref StavSkRozpadSrv.Rozpad rozpad, ref Decimal pocet, out Decimal pocetNalezeno, out String chyba, int umisteni,
            Boolean poRozpadech, out Int32 rozpadId, Boolean kontrolaDostupnosti,  Int32 filtr) {
            // The outputs start at 0, so every early return leaves pocetNalezeno and rozpadId at 0
            // and pocet unchanged, with chyba holding the message text.
            rozpadId = 0;
            pocetNalezeno = 0;
            Boolean hledanoSNasobky = false;
            Boolean pouzitDelitele = false;
            Boolean pouzitMeziDelitele = false;
            // Both values are read on each call; 0 or less disables them.
            Decimal delitel = DelitelWms(sklad, zdroj);
            Decimal meziDelitel = MezniDelitelWms(sklad, zdroj);
            Decimal pocetVyhledavani = pocet;
            Boolean fifoSarze = FifoSarze(zdroj, sklad);

            // The threshold only changes sorting: from pocet >= meziDelitel on, reserve places are
            // preferred.
            if (meziDelitel > 0) {
                if (pocet >= meziDelitel)
                    pouzitMeziDelitele = true;
            }

            // The divisor applies only when no place is given. Example: pocet 17 with delitel 5
            // searches for 15, three whole multiples; pocet 3 with delitel 5 sets pouzitDelitele
            // instead, so places that ignore the divisor are sought.
            if (delitel > 0 && umisteni == 0) {
                if (pocet >= delitel) {
                    hledanoSNasobky = true;
                    pocetVyhledavani = Math.Floor(pocet / delitel) * delitel;
                }
                else
                    pouzitDelitele = true;
            }
            // Needed later for the special-conversion filter.
            var vlastnostiRozpadu = VlastnostiRozpadu(zdroj, sklad);
            // Aggregates per place, with available = stock minus the locked quantity from the
            // breakdown UDA. stav is 1 when something is available. smer_nasobky is 1 when the
            // available quantity covers pocetVyhledavani and 2 when it falls short, and
            // abs_rozdil_nasobek is the distance between them. vychystavaci marks UDA types 'R'
            // and 'V', and rezervni marks 'R' alone. Example: 12 available against 15 gives
            // smer_nasobky 2 and a distance of 3.
            var dt = new StringBuilder("SELECT top 1")
                //03 - podle vlastnosti -> vychystávání > dostupná pozice > přepočetní zbytek
            .AppendLine(" case when isnull(sum(r.pocet_stav),0) - isnull(sum(uda_r.pocet_zamceno),0) > 0 then 1 else 0 end stav,")
            .Append(" case sign(isnull(sum(r.pocet_stav),0) - isnull(sum(uda_r.pocet_zamceno),0) - ").Append(pocetVyhledavani.ToSql()).AppendLine(") when 0 then 1 when 1 then 1 when -1 then 2 end smer_nasobky,")
            .AppendLine(" case when min(isnull(uda_misto.wms_typ,'')) in ('R', 'V') then 1 else 0 end vychystavaci,")
            .AppendLine(" case when min(isnull(uda_misto.wms_typ,'')) in ('R') then 1 else 0 end rezervni,")
            .AppendLine(" case when min(isnull(dp.cislo_subjektu, 0)) = 0 then 0 else 1 end dostupna_pozice,")
            .AppendLine(" min(isnull(uda_misto.zohlednovat_delitele,'N')) zohlednovat_delitele,")
            .AppendLine(" isnull(sum(r.pocet_stav),0) pocet_stav,")
            .AppendLine(" isnull(sum(r.pocet_stav),0) - isnull(sum(uda_r.pocet_zamceno),0) pocet,")
            .Append(" abs(isnull(sum(r.pocet_stav),0) - isnull(sum(uda_r.pocet_zamceno),0) - ").Append(pocetVyhledavani.ToSql()).AppendLine(") abs_rozdil_nasobek,")
            .AppendLine(" r.umisteni, min(r.exspirace) exspirace, min(r.sarze) sarze, min(r.cislo_nonsubjektu) rozpad_id")
            .AppendLine("FROM lcs.stav_sk_rozpad r");
            // The batch table is joined only for FIFO batches, whose shelf-life date is then
            // grouped and sorted.
            if (fifoSarze)
                dt.AppendLine("LEFT OUTER JOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = r.sarze");
            // The UDA tables come from the class-based properties, and the accessible places are
            // evaluated for this warehouse and user.
            dt.Append(" LEFT OUTER JOIN ").Append(UDARozpadStavuSkladu).AppendLine(" uda_r on uda_r.cislo_nonsubjektu = r.cislo_nonsubjektu")
            .Append(" LEFT OUTER JOIN ").Append(UDAMisto).AppendLine(" uda_misto on uda_misto.cislo_subjektu = r.umisteni")
            .Append(" LEFT OUTER JOIN lcs.nf_wms_dostupne_pozice_22(").Append(sklad.ToSql()).Append(",").Append(uzivatel.ToSql()).AppendLine(") dp on dp.cislo_subjektu= r.umisteni ")
            .Append("WHERE r.sklad=").AppendLine(sklad.ToSql())
            .Append(" and r.zdroj=").AppendLine(zdroj.ToSql());
            // Each dimension set on rozpad narrows the search; a null dimension matches any value.
            if (rozpad.Sarze != null) dt.Append(" and r.sarze=").AppendLine(rozpad.Sarze.ToSql());
            if (rozpad.Vyrobek != null) dt.Append(" and r.vyrobek=").AppendLine(rozpad.Vyrobek.ToSql());
            if (rozpad.MjSpecial != null) dt.Append(" and r.mj_special=").AppendLine(rozpad.MjSpecial.ToSql());
            if (rozpad.VariantaZbozi != null) dt.Append(" and r.varianta_zbozi=").AppendLine(rozpad.VariantaZbozi.ToSql());
            if (rozpad.Exspirace != null) dt.Append(" and r.exspirace=").AppendLine(rozpad.Exspirace.ToSql());
            if (rozpad.Jakost != null) dt.Append(" and r.jakost=").AppendLine(rozpad.Jakost.ToSql());
            if (rozpad.RozpadCenaJedn != null) dt.Append(" and r.rozpad_cena_jedn=").AppendLine(rozpad.RozpadCenaJedn.ToSql());
            if (rozpad.UzId1 != null) dt.Append(" and r.uz_id1=").AppendLine(rozpad.UzId1.ToSql());
            if (rozpad.UzId2 != null) dt.Append(" and r.uz_id2=").AppendLine(rozpad.UzId2.ToSql());
            if (rozpad.ObchodniPripad != null) dt.Append(" and r.obchodni_pripad=").AppendLine(rozpad.ObchodniPripad.ToSql());

            // The special conversion is compared only when both the special unit and its
            // conversion are tracked on the stock.
            if (vlastnostiRozpadu.SledMjSpecial == "A" && vlastnostiRozpadu.SledPrepocetSpecial == "A" && rozpad.PrepocetSpecial != null)
                dt.Append(" and r.prepocet_special=").AppendLine(rozpad.PrepocetSpecial.ToSql());

            // With a given place, the query only checks that place.
            if (umisteni > 0)
                dt.Append(" and r.umisteni=").AppendLine(umisteni.ToSql());
            // Rows are per place and expiry. poRozpadech splits them further per breakdown record,
            // so rozpad_id then belongs to a single record, and FIFO splits them per batch.
            dt.AppendLine("GROUP BY r.umisteni, r.exspirace");
            if (poRozpadech) dt.AppendLine(", r.cislo_nonsubjektu");
            if (fifoSarze) {
                //Nově je potřeba do groups přidat o sarzi
                dt.AppendLine(", r.sarze, sarze.datum_trvanlivost");
            }
            // ORDER BY is built separately and appended after filtering. The fixed leading keys
            // put places with available stock first, then picking places, then accessible places.
            var ord = new StringBuilder("ORDER BY stav desc, vychystavaci desc, dostupna_pozice desc,").AppendLine();
            // Whole multiples, or a quantity at or over the threshold, put reserve places first.
            if (hledanoSNasobky || pouzitMeziDelitele) {
                ord.Append(" rezervni desc,");
            }
            // In descending order 'N' sorts above 'A', so places that do not honour the divisor
            // come first; if the top row still has 'A', no such place exists and the row is
            // rejected below.
            if (pouzitDelitele) {
                ord.Append(" zohlednovat_delitele desc,");
            }
            // Places that cover the multiple (1) come before short ones (2), and then the closest
            // quantity wins.
            if (hledanoSNasobky) {
                ord.AppendLine(" smer_nasobky asc, abs_rozdil_nasobek asc,");
            }
            // Otherwise reserve places go last.
            if (!hledanoSNasobky && !pouzitMeziDelitele) {
                ord.Append(" rezervni asc,");
            }
            // Then earliest expiry first, for FIFO also the earliest shelf life and the lowest
            // batch id, and finally the smallest stock, so smaller quantities are taken first.
            ord.Append(" exspirace asc,");
            if (fifoSarze) {
                ord.Append(" sarze.datum_trvanlivost asc, r.sarze asc,");
            }
            ord.AppendLine(" pocet_stav asc");

            String sql = dt.ToString();

            // The filter is applied to the select before the ORDER BY is added, with 816 passed to
            // ApplyFiltersToSelect as the class number.
            if (filtr > 0) {
                var filter = new BigFilter(filtr);
                SqlParser.ApplyFiltersToSelect(ref sql, 816, 0, new[] { filter });
            }
            sql = sql + " " + ord.ToString();
            // Emits the final SQL as an info message on every call.
            Message.Info(sql);
            Datastore ds = SqlSelect.CreateDatastore(sql);
            chyba = "";

            // Checks run on the top row only, in this order: no row or no stock
            // (GatWMS022237/238), nothing available after locks (239/240), and, with
            // kontrolaDostupnosti, a place that is not for picking (241/242) or not accessible
            // (243/244). In each pair the first message is for a given place and the second for a
            // search.
            if (ds.Retrieve() == 0 || ds.GetItemDecimal(0, "pocet_stav", 0) <= 0) {
                if (umisteni > 0)
                    chyba = Message.GetMessage("GatWMS022237");
                else
                    chyba = Message.GetMessage("GatWMS022238");
                return 0;
            }
            else if (ds.GetItemDecimal(0, "pocet", 0) <= 0) {
                if (umisteni > 0)
                    chyba = Message.GetMessage("GatWMS022239");
                else
                    chyba = Message.GetMessage("GatWMS022240");
                return 0;
            }
            // With kontrolaDostupnosti false these two checks are skipped, so a place that is not
            // for picking or not accessible can be returned.
            if (kontrolaDostupnosti) {
                if (ds.GetItemInt32(0, "vychystavaci") == 0) {
                    if (umisteni > 0)
                        chyba = Message.GetMessage("GatWMS022241");
                    else
                        chyba = Message.GetMessage("GatWMS022242");
                    return 0;
                }
                if (ds.GetItemInt32(0, "dostupna_pozice") == 0) {
                    if (umisteni > 0)
                        chyba = Message.GetMessage("GatWMS022243");
                    else
                        chyba = Message.GetMessage("GatWMS022244");
                    return 0;
                }
            }
            // A quantity below the divisor may not be taken from a place that honours the divisor.
            if (pouzitDelitele && ds.GetItemString(0, "zohlednovat_delitele", "") == "A") {
                if (umisteni > 0)
                    chyba = Message.GetMessage("GatWMS022245");
                else
                    chyba = Message.GetMessage("GatWMS022246");
                return 0;
            }
            // Holds the available quantity of the chosen place.
            Decimal pocetNalezenyPozice = ds.GetItemDecimal(0, "pocet");
            // With multiples, only whole multiples are taken: min(place multiples, requested
            // multiples) × delitel. Example: pocet 17 and delitel 5 with 12 at the place give 2 ×
            // 5 = 10; with 30 at the place they give 3 × 5 = 15.
            if (hledanoSNasobky) {
                Decimal poleNadelitel = Math.Floor(pocet / delitel);
                Decimal poleNad = Math.Floor(pocetNalezenyPozice / delitel);
                // A place holding less than one multiple gives what it has, capped at pocet.
                // Example: 4 at the place gives 4.
                if (poleNad == 0) {
                    if (pocetNalezenyPozice > pocet)
                        pocetNalezeno = pocet;
                    else
                        pocetNalezeno = pocetNalezenyPozice;
                }
                else {
                    if (poleNad > poleNadelitel)
                        pocetNalezeno = poleNadelitel * delitel;
                    else
                        pocetNalezeno = poleNad * delitel;
                }
            }
            else {
                // Without multiples the result is min(available, pocet).
                if (pocetNalezenyPozice > pocet)
                    pocetNalezeno = pocet;
                else
                    pocetNalezeno = pocetNalezenyPozice;
            }
            // Rounded to 6 decimals; pocet then leaves holding the remainder still to be located.
            pocetNalezeno = Math.Round(pocetNalezeno, 6);
            pocet = pocet - pocetNalezeno;
            // rozpad_id identifies one record only with poRozpadech; otherwise a row can merge
            // several records.
            if (poRozpadech) rozpadId = ds.GetItemInt32(0, "rozpad_id");
            // The chosen batch (for FIFO) and the expiry, when not null, are written back into
            // rozpad through ref.
            if (fifoSarze)
                rozpad.Sarze = ds.GetItemInt32(0, "sarze");
            if (!ds.IsNull(0, "exspirace"))
                rozpad.Exspirace = ds.GetItemDateTime(0, "exspirace");
            // Returns the place number; 0 is returned only on the error paths above.
            return ds.GetItemInt32(0, "umisteni");
        }


        /// <summary>
        /// Metoda zamkne pozici (je bránit editaci skladovéhpo umístění)
        /// a provede kontrolu pozice
        /// </summary>
        /// <param name="pozice"></param>
        public static void KontrolaPozice(Int32 pozice) {
            //Zamkne skladovou pozici
            SqlSelect.ExecuteNonQuery("select cislo_subjektu from lcs.misto with (UPDLOCK) where cislo_subjektu =" + pozice.ToSql());
            //Kontrola rozpracovaných příjmů
            String sql = "select top 1 wd.cislo_nonsubjektu from lcs.wms_doklad_22 wd where (wd.umisteni_1=" + pozice.ToSql() +
                " or wd.umisteni_2=" + pozice.ToSql() + " or wd.prepravni_zarizeni=" + pozice.ToSql() + ") and wd.stav='Z' ";
            // The UPDLOCK select above holds an update lock on the place row until the enclosing
            // transaction ends, so checks on the same place wait for each other. First check: any
            // WMS document in state 'Z' using the place as location 1, location 2 or transport
            // device is reported with its id.
            Int32 id = SqlSelect.GetInt32(sql);
            if (id > 0)
                Message.ErrorWithContext(0, 0, pozice, "GatWMS022065", id);

            //Kontrola odběru přes rezervace
            sql = "select top 1 vs1.cislo_vztaz_subjektu from lcs.vztahysubjektu vs1 join lcs.sk_hlavicka " +
                "sh1 on sh1.cislo_subjektu=vs1.cislo_vztaz_subjektu and sh1.stav='0' where vs1.cislo_vztahu=22692 and " +
                "vs1.cislo_subjektu=" + pozice.ToSql();
            // Second check: a header with stav '0' linked to the place through relation 22692 is
            // reported by reference.
            id = SqlSelect.GetInt32(sql);
            if (id > 0)
                Message.ErrorWithContext(0, 0, pozice, "GatWMS022066", SqlSelect.GetReference(id));

            //Kontrola nenulových nebo navyšovacích rozpadů - nesmí existovat uložené položky k vyseldování nebo rozpraceované 
            sql = "select top 1 r.cislo_nonsubjektu from lcs.stav_sk_rozpad r" +
                " left outer join lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu=r.cislo_nonsubjektu where" +
                " r.umisteni=" + pozice.ToSql() +
                " and (isnull(ur.pocet_navic,0) > 0 or isnull(r.pocet_stav,0) > 0)";
            // Third check: any breakdown on the place with stock or pocet_navic above 0 is
            // reported, with nulls counting as 0.
            id = SqlSelect.GetInt32(sql);
            if (id > 0)
                Message.ErrorWithContext(0, 0, pozice, "GatWMS022067", SqlSelect.GetReference(id));
        }


        /// <summary>
        /// Metoda prohlédne a smaže neplatné znaky v názvech sloupců datastoru
        /// </summary>
        /// <param name="ds"></param>
        public static void EncodeDsColumnNames(ref Datastore ds) {
            // The caption keeps the original name, and the name becomes an XML-safe encoding from
            // XmlConvert.EncodeName; a space, for example, becomes _x0020_.
            foreach (DataColumn dc in ((DataTable)ds).Columns) {
                dc.Caption = dc.ColumnName;
                dc.ColumnName = XmlConvert.EncodeName(dc.ColumnName);
            }
        }


        /// <summary>
        /// Metoda vrátí true, pokud pro danou výdejku neexistují žádné nezabalené položky
        /// </summary>
        /// <param name="vydejka"></param>
        /// <returns></returns>
        public static Boolean VydejkaPlneZabalena(Int32 vydejka) {
            // The note counts as fully packed when the number of unpacked items is 0.
            return SqlSelect.GetInt32(GetSqLproPocetNezabalenychPolozek(vydejka.ToSql())) == 0;
        }


        /// <summary>
        /// Vrací počet nezabalených položek výdejky
        /// </summary>
        /// <param name="vydejky"></param>
        /// <returns></returns>
        internal static String GetSqLproPocetNezabalenychPolozek(String vydejky) {
            // Returns a parenthesised scalar subquery so it can be embedded in larger SQL; vydejky
            // is a comma-separated id list placed inside IN. An item counts as unpacked while its
            // pocet exceeds the sum of transport items with status '1' pointing to it. Example:
            // pocet 10 with 6 packed counts; with 10 packed it does not.
            return "(select COUNT(lcs.sk_polozka.cislo_objektu) nezabaleno from lcs.sk_polozka where " +
                "lcs.sk_polozka.pocet > isnull((select sum(pocet) from lcs.transport_polozka " +
                " where cs_sk_polozka=lcs.sk_polozka.cislo_subjektu and co_sk_polozka= lcs.sk_polozka.cislo_objektu" +
                " and status_dokladu='1'),0) and lcs.sk_polozka.cislo_subjektu in(" + vydejky + "))";
        }


        /// <summary>
        /// Metoda doplní tiskárny do sloupce s tiskárnami
        /// </summary>
        /// <param name="e"></param>
        public static void FillPrinters(CodeTableEventArgs e) {
            // Only columns whose name contains "tiskarna" get the list: first the printers
            // installed where this code runs, then each WMS virtual printer as "WMS:" plus its
            // name, the form GetPrinterName resolves.
            if (e.ActualItem.Contains("tiskarna")) {
                PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
                foreach (string printer in printers)
                    e.CodeTable.AddCodeTableItem(printer, printer, true);
                
                SqlSelect.GetStringArray("select nazev_subjektu from lcs.wms_tiskarna_22_hlavicka order by reference_subjektu", out StringArray wmsPrinters);
                foreach (string printer in wmsPrinters) {
                    string virtualni = "WMS:" + printer;
                    e.CodeTable.AddCodeTableItem(virtualni, virtualni, true);
                }
            }
        }


        /// <summary>
        /// Vrací zda se aktuální tiskárna vyskytuje na serveru
        /// </summary>
        /// <returns></returns>
        public static Boolean IsServerPrinter(String printerName) {
            // The match is exact and case-sensitive, against the printers installed on the machine
            // running this code.
            Boolean result = false;
            foreach (String printer in PrinterSettings.InstalledPrinters) {
                if (printerName == printer) {
                    result = true;
                    break;
                }
            }
            return result;
        }



        /// <summary>
        /// Metoda vrací název tiskárny, případně najde virutální tiskárnu jako WMS:
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static string GetPrinterName(string printer, int sklad) {
            // Only names with the "WMS:" prefix are resolved; every other name, null and empty
            // included, is returned unchanged.
            if (!string.IsNullOrEmpty(printer) && printer.StartsWith("WMS:")) {
                //jedná se o virutální tiskárnu, je potřebné najít nastavení
                string printerNazev = printer.Remove(0, 4);
                // Among the rows of that virtual printer that match the warehouse or have none,
                // and match the current user or have none, descending order puts rows with a user
                // first and then rows with a warehouse, since SQL Server sorts nulls lowest.
                printer = SqlSelect.GetString("select top 1 p.tiskarna from lcs.wms_tiskarna_22_polozka p join lcs.wms_tiskarna_22_hlavicka h on h.cislo_subjektu  = p.cislo_subjektu" +
                    " where h.nazev_subjektu = " + printerNazev.ToSql() +
                    " and (sklad is null or sklad  =" + sklad.ToSql() + " ) and (uzivatel is null or uzivatel = " + gCache.UserNumber.ToSql() + " ) order by uzivatel desc, sklad desc");
                // No match is reported as GatWMS022260 and sets the result to null.
                if (String.IsNullOrEmpty(printer)) {
                    Message.Error("GatWMS022260", SqlSelect.GetName(sklad), SqlSelect.GetName(gCache.UserNumber), printerNazev);
                    printer = null;
                }
            }
            return printer;
        }

        /// <summary>
        /// Metoda tiskne doklady.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="doklady"></param>
        /// <param name="sablona"></param>
        /// <param name="tiskarna"></param>
        /// <param name="kopie"></param>
        /// <param name="jazyk"></param>
        /// <param name="warning"></param>
        /// <param name="sklad"></param>
        public static void TiskDokladu(object caller, Int32Array doklady, Int32 sablona, String tiskarna, Int32 kopie, String jazyk = null, Boolean warning = true, Int32 sklad = 0) {
            // Delegates with no transformation, no arguments and the bulk flag off.
            TiskDokladu(caller, doklady, sablona, tiskarna, kopie, jazyk, warning, sklad, null, null, false);
        }
        /// <summary>
        /// Metoda tiskne doklady.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="doklady"></param>
        /// <param name="sablona"></param>
        /// <param name="tiskarna"></param>
        /// <param name="kopie"></param>
        /// <param name="jazyk"></param>
        /// <param name="warning"></param>
        /// <param name="sklad"></param>
        public static void TiskDokladu(object caller, Int32Array doklady, Int32 sablona, String tiskarna, Int32 kopie, String jazyk, Boolean warning, Int32 sklad,
            String transformace, ArgumentList argumenty, Boolean hromadnyTisk) {
            // Creates the print step and passes the documents, plus any arguments, through
            // UserData before Initialize.
            var step = NrsCowley.GetCowley(22264, "TiskDokladu", 22163, true);
            step.UserData.Add("documents", doklady);
            if (argumenty != null) step.UserData.Add("arguments", argumenty);
            step.Initialize(new Int32Array(), caller);
            // The class number is taken from the template, and the boolean flags are encoded as
            // "A"/"N".
            step.Params.SetItem<int>(0, "trida", Repo.BrowseTemplate.GetClassNumber(sablona));
            step.Params.SetItem<string>(0, "transformace", transformace);
            step.Params.SetItem<int>(0, "sablona", sablona);
            step.Params.SetItem<string>(0, "tiskarna", tiskarna);
            step.Params.SetItem<int>(0, "pocet_kopie", kopie);
            step.Params.SetItem<string>(0, "jazyk", jazyk);
            step.Params.SetItem<string>(0, "warning", warning ? "A" : "N");
            step.Params.SetItem<int>(0, "sklad", sklad);
            step.Params.SetItem<string>(0, "hromadny_tisk", hromadnyTisk ? "A" : "N");
            step.ParamsOK = true;
            // When the session holds the list "WmsOdlozeneTisky", the step is added to it unrun
            // and undisposed, leaving running and disposal to the list's holder; otherwise it runs
            // now and is disposed by using.
            if (Current.Session.UserData.ContainsKey("WmsOdlozeneTisky")) {
                var list = (List<INrsCowley>)Current.Session.UserData.Get("WmsOdlozeneTisky");
                list.Add(step);
            } else {
                using (step) {
                    step.Run();
                }
            }
        }


        /// <summary>
        /// Metoda tiskne doklady.
        /// </summary>
        public static void TiskDokladu(Int32Array doklady, Int32 sablona, String tiskarna, Int32 kopie, String jazyk, Boolean warning, Int32 sklad, ArgumentList argList) {
            // Prints directly with PrintPages, without a step.
            var printParams = new PrintPages.PrintPagesArgs(sablona) {
                RecordNumbers = doklady,
                Copies = kopie,
                ActiveSide = PrintPages.PrintPagesArgs.ActiveSideType.LeftSide,
                Action = PrintPages.PrintPagesArgs.ActionType.Print,
                ArgList = argList
            };
            String nazev = Repo.BrowseTemplate.GetInfo(sablona).Name;
            // Virtual names are resolved only with a warehouse; with sklad 0 the name is used as
            // given, so a "WMS:" name then fails the installed-printer check.
            String nazevTiskarny = sklad > 0 ? GetPrinterName(tiskarna, sklad) : tiskarna;

            //pokud se nejedná o virtuální tiskárnu, tak se musí jednat o server tiskárnu
            if (String.IsNullOrWhiteSpace(nazevTiskarny))
                Message.Error("GatWMS022422", nazev, sablona);
            else if (!IsServerPrinter(nazevTiskarny)) {
                // A blank name (GatWMS022422) and a name not installed on this machine
                // (GatWMS022423) are reported before printing.
                Message.Error("GatWMS022423", nazev, sablona, nazevTiskarny);
            }
            printParams.PrinterName = nazevTiskarny;
            // A language applies only when the template offers it; otherwise a warning is given
            // and the language is left unset.
            if (!string.IsNullOrEmpty(jazyk)) {
                var jazyky = LCS.Admin.Globals.GetTemplateTranslateLanguages(sablona, out StringArray transformace);
                if (((List<string>)jazyky).Contains(jazyk))
                    printParams.LanguageId = jazyk;
                else {
                    Message.Warning("GatWMS023381", jazyk, nazev, sablona);
                }
            }
            // Only an NrsException raised inside this block is turned into GatWMS022400.
            try {
                PrintPages.PrintTemplate(printParams, false);
                var classNumber = Repo.BrowseTemplate.GetClassNumber(sablona);
                String dokladyBezIndexu = "";
                // Builds a comma-separated list of document references, using the template's
                // class, for the message.
                foreach (int doklad in (List<int>)doklady) {
                    if (dokladyBezIndexu.Length > 0) dokladyBezIndexu += ",";
                    dokladyBezIndexu += SqlSelect.GetReference(doklad, classNumber);
                }
                // The warning flag only decides whether the success message is a warning or an
                // info.
                if (warning)
                    Message.Warning("GatWMS022107", ((List<int>)doklady).Count, dokladyBezIndexu, nazev, sablona, nazevTiskarny, tiskarna);
                else
                    Message.Info("GatWMS022107", ((List<int>)doklady).Count, dokladyBezIndexu, nazev, sablona, nazevTiskarny, tiskarna);
            }
            catch (NrsException) {
                Message.Error("GatWMS022400", nazev, sablona, nazevTiskarny, tiskarna);
            }
        }


        /// <summary>
        /// Metoda prověří zda se na podkladu nenachází položky s duplicitním výrobním číslem.
        /// </summary>
        public static void KontrolaDuplicityVC(int podklad) {
            StringArray vc;

            // Each item's serial number comes from its serial list when it has one, otherwise from
            // vyrobek itself; any number used more than once on the document is reported with the
            // duplicates listed.
            if (SqlSelect.GetStringArray("SELECT min(vc.reference_subjektu) vc_refer " +
                " FROM lcs.sk_polozka p" +
                " left outer join lcs.seznam_vyrobnich_cisel_polozka svc on svc.cislo_subjektu = p.vyrobek" +
                " join lcs.vyrobni_cislo vc on vc.cislo_subjektu = ISNULL(svc.vyrobni_cislo,p.vyrobek)" +
                " WHERE p.cislo_subjektu = " + podklad.ToSql() + " GROUP BY vc.cislo_subjektu HAVING COUNT(*)>1", out vc) > 0) {
                Message.ErrorWithContext(SqlSelect.GetClassNumber(podklad), SqlSelect.GetFolderNumber(podklad), podklad,
                    "GatWMS022399", vc.ToString());
            }
        }


        /// <summary>
        /// metoda, která vrátí datastore na základě požadovaných podmínek
        /// </summary>
        /// <param name="rowFilterList"></param>
        /// <returns></returns>
        public static Datastore SelectDatastore(String select, List<RowFilter> rowFilterList) {
            // Maps each column alias of the select to its expression, so that filters can be
            // written against aliases.
            SqlParser parser = new SqlParser(select);
            Dictionary<String, String> aliasColumnDictionary = new Dictionary<String, String>();
            parser.GetColumnsList(out StringArray columns);
            for (Int32 colIndex = 0; colIndex < columns.Count; colIndex++) {
                String column = columns[colIndex];
                String alias = SqlParser.GetColumnAlias(ref column);
                // Dictionary.Add throws on a duplicate alias.
                aliasColumnDictionary.Add(alias, column);
            }

            String rowFilter = "";
            foreach (var row in rowFilterList) {
                // Unknown aliases are reported as GatWMS022279.
                if (!aliasColumnDictionary.ContainsKey(row.Alias))
                    Message.Error("GatWMS022279", row.Alias);
                // Example: RowFilter("sklad", "= 5") with column "p.sklad sklad" adds " AND
                // p.sklad = 5"; all conditions are joined with AND.
                rowFilter += " AND " + aliasColumnDictionary[row.Alias] + " " + row.Condition;
            }

            // An empty list leaves the select as parsed.
            if (!String.IsNullOrWhiteSpace(rowFilter))
                parser.SetFilter(rowFilter, 0, false);

            select = parser.BuildSql();

            Datastore ds = SqlSelect.CreateDatastore(select);
            ds.Retrieve();
            return ds;
        }


        /// <summary>
        /// metoda, která vrátí datastream template na základě požadovaných podmínek
        /// </summary>
        /// <param name="rowFilterList"></param>
        /// <returns></returns>
        public static Datastore TemplateDatastore(Int32 sablona, List<RowFilter> rowFilterList) {
            // Uses the template's own select, so the aliases refer to its columns.
            String select = Browse.CreateSqlSelect(sablona);
            return SelectDatastore(select, rowFilterList);
        }

        /// <summary>
        /// Metoda vrátí název datapříručkového objektu UDA 22 pro kmenovou kartu zboží
        /// </summary>
        public static string UDAKmenovaKarta {
            get { return UdaTable(343); }
        }

        /// <summary>
        /// Metoda vrátí název datapříručkového objektu UDA 22 pro skladové místo
        /// </summary>
        public static string UDAMisto {
            // NajdiPozici reads wms_typ and zohlednovat_delitele from this table, and
            // GetPoziceNenalezeno reads wms_typ.
            get { return UdaTable(414); }
        }

        /// <summary>
        /// Metoda vrátí název datapříručkového objektu UDA 22 pro stav skladu
        /// </summary>
        public static string UDAStavSkladu {
            get { return UdaTable(195); }
        }

        /// <summary>
        /// Metoda vrátí název datapříručkového objektu UDA 22 pro rozapd na stavu skladu
        /// </summary>
        public static string UDARozpadStavuSkladu {
            // NajdiPozici reads the locked quantity pocet_zamceno from this table.
            get { return UdaTable(816); }
        }

        /// <summary>The UDA 22 table of the stock breakdown, as UDARozpadStavuSkladu.</summary>
        public static string U_D_A_rozpad_stavu_skladu => UDARozpadStavuSkladu;

        /// <summary>
        /// Returns the UDA master table name of a class in lower case; the properties above pass
        /// fixed class numbers.
        /// </summary>
        public static string UdaTable(int classNumber) {
            return Repo.Classes.GetInfo(classNumber).MasterTableUDA.ToLowerInvariant();

        }


        #endregion

        /// <summary>
        /// Struktura, která určuje dodatečný filter pro metodu SelectDatastore
        /// </summary>
        public struct RowFilter {
            /// <summary>
            /// Must be a column alias of the select given to SelectDatastore.
            /// </summary>
            public String Alias;
            /// <summary>
            /// Written right after the column expression, so it starts with an operator, such as "=
            /// 5" or "in (1,2)".
            /// </summary>
            public String Condition;

            public RowFilter(String alias, String condition) {
                Alias = alias;
                Condition = condition;
            }
        }
    }
}
