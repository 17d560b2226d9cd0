/*
 * Holds shared constants (class numbers, record numbers, a session key and edit-style codes) and
 * builds follow-up packaging documents after a warehouse document is realized. VratneObaly queries
 * the realized document's items and counts them per organization, warehouse and packaging card. It
 * then hands the rows to DsGroupVisitor, which calls _GenerujDokladProObaly once per
 * organizace/sklad group. The callback reads the document number, type, correction flag and caller
 * back from the shared KeyValueList. It creates one receipt or issue in the warehouse's packaging
 * store, links the document to the source, saves it, and by default realizes it at once.
 */
using System.Data;
using System.Linq;
using Noris.LCS.Warehouse;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Obsahuje globalni vyctove konstanty
    /// </summary>
    public class Globals
    {
        #region Pomocne tridy

        /// <summary>
        /// Klice pro uzivatelske promenne
        /// </summary>
        public class UserDataKeys
        {
            /// <summary>
            /// Klic pro IR KKZM, pro vytvareni strukturovaneho cisla
            /// </summary>
            public const string StrukturovaneCisloKKZM = "StrukturovaneCisloKKZM";
        }

        #region States construct

        /// <summary>
        /// Tridy pro centralizovane vyuziti
        /// </summary>
        public class Classes
        {
            #region Kmenova karta

            /// <summary>
            /// These class numbers back the stock card's classification relations.
            /// VytvoreniStrukturovanehoCislaCwl maps each relation column to one of them in
            /// VztahyDict and assigns it as the relation's class in RelationData.
            /// </summary>
            public const int DruhPlastu = 22625;

            public const int PlnicMaterialu = 22626;

            public const int ProcentoPlnice = 22627;

            public const int PovrchovaUprava = 22628;

            public const int FormaMaterialu = 22629;

            public const int Barva = 22630;

            /// <summary>
            /// MaterialovyKod is the only class whose reference goes into the structured number but
            /// whose name is left out of the joined name.
            /// </summary>
            public const int MaterialovyKod = 22631;

            public const int TekutostMaterialu = 22650;

            public const int HouzevnatostMaterialu = 22651;

            public const int PevnostMaterialu = 22652;

            public const int TeplotniOdolnostMaterialu = 22653;


            #endregion

            public class ProductOrder
            {
                public class Functions
                {
                    public const int PozadavekNaMereni = 23693;

                }
            }
        }

        /// <summary>
        /// Vazba na evidencni cisla zaznamu
        /// </summary>
        public class Records
        {

            public class JobPosition
            {
                public const int ObsluhaRegranulacnichLinek = 106375;
                public const int ManipulantSkladuBohuslavice = 106468;
            }

            public class Account
            {
                public const int Ucet131100 = 86624;
                public const int Ucet518320 = 86296;
                public const int Ucet504500 = 86273;
            }
            #endregion
        }

            #endregion

        #region Edit style
        /// <summary>
        /// vycet pro editovací styl kmenových karet, aby zabral custom styl v CaSeC
        /// </summary>
        public class EditStyles
        {
            /// <summary>
            /// Pocatecni znak identifikuje edit style na webovem kalkulatoru
            /// </summary>
            public class CetnostMereni
            {
                /// <summary>
                /// Bez mereni
                /// </summary>
                public const string NemeriSe = "N";
                /// <summary>
                /// Pred spustenim vyroby
                /// </summary>
                public const string PredSpustenimVyroby = "P";
                /// <summary>
                /// Všechna balení
                /// </summary>
                public const string VsechnaBaleni = "K";
                /// <summary>
                /// Jedno balení
                /// </summary>
                public const string JednoBaleni = "J1";
                /// <summary>
                /// První a druhé balení
                /// </summary>
                public const string PrvniADruheBaleni = "J1,2";
                /// <summary>
                /// Každé třetí balení
                /// </summary>
                public const string KazdeTretiBaleni = "K3";
                /// <summary>
                /// Každé čtvrté balení
                /// </summary>
                public const string KazdeCtvrteBaleni = "K4";
                /// <summary>
                /// Každé druhé balení
                /// </summary>
                public const string KazdeDruheBaleni = "K2";
                /// <summary>
                /// Každé páté balení
                /// </summary>
                public const string KazdePateBaleni = "K5";
                /// <summary>
                /// Každé desáté balení
                /// </summary>
                public const string KazdeDesateBaleni = "K10";
                /// <summary>
                /// Jednorázově za dodavatelskou šarži
                /// </summary>
                public const string JedenrkatZaDodavatelskouSarzi = "J1S";
            }

            /// <summary>
            /// pochozeno ze SkladPohybConfig, kmena
            /// </summary>
            public class SkladPohybConfigUrceni
            {
                /// <summary>
                /// urcuje se nakupem
                /// </summary>
                public const string Nakup = "N";
                /// <summary>
                /// urcuje se mereni
                /// </summary>
                public const string Mereni = "M";
            }

            /// <summary>
            /// pochozeno ze DefinovanaZkouska, kmena
            /// </summary>
            public class DefinovanaZkouskaTyp
            {
                /// <summary>
                /// Nákup (počáteční stav =9)
                /// </summary>
                public const string Nakup = "N";
                /// <summary>
                /// Přpravná výroba (S využitím funkčnosti Příprava výroby)
                /// </summary>
                public const string Predvyroba = "P";
                /// <summary>
                /// Výroba
                /// </summary>
                public const string Vyroba = "V";
                /// <summary>
                /// Rychlé uvolnění (S využitím funkčnosti Rychlého uvolnění)
                /// </summary>
                public const string RychleUvolneni = "R";
            }

        }
        #endregion

        #region Process
        /// <summary>
        /// Generuje doklad pro prijem nebo vydej vratnych obalu
        /// </summary>
        /// <param name="e"></param>
        /// <param name="caller"></param>
        public static void VratneObaly(Noris.LCS.Warehouse.WhDocFncRealizeBaseCwl.ActionsAfterRealizeEventArgs e, object caller)
        {
            // A single item whose financni_doklad is anything other than 'N' (a missing value
            // counts as 'N') blocks packaging documents for the whole document.
            bool maFinancniDoklady = e.Inst.Entries.AsEnumerable().Any(x => x.GetItem<string>("financni_doklad", "N") != "N");
            // Only 'A' counts as a correction. The flag travels to the callback, where it helps
            // choose between the receipt folder and the issue folder.
            bool isCorection = e.Inst.Master.GetItem<string>(0, "korekce", "N") == "A";
            // Nothing is generated when only the entries are being realized, or when financial
            // documents exist.
            if (!e.DocToReal.RealizeOnlyEntries && !maFinancniDoklady)
            {
                var parameter = new DbParameter("doklad", e.DocToReal.RecordNumber);
                // Counts items per organization, warehouse and packaging card. The card is the
                // primary packaging of each item's wms_zasilka_22 row, limited to type 'V'. A row
                // passes if the header has an organization, or if the two warehouses differ after
                // each is mapped through relation 107217. The source falls back to the item
                // warehouse; the target falls back to sklad2, then to the item warehouse. The uda
                // flag comes from a left join and can be null.
                string sql = @"select h.organizace
,p.sklad 
,obal.cislo_subjektu obal
,count(*) pocet
,uda.realizovat_doklad_vratnych_obalu
from lcs.sk_polozka p
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
join lcs.wms_zasilka_22 wz on wz.cislo_subjektu = p.uz_id1
join lcs.kmenova_karta_skladu obal on obal.cislo_subjektu = wz.primarni_obal and obal.typ_kmen_karta = 'V'
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = p.sklad
left outer join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 107217 and vs2.cislo_subjektu = coalesce(h.sklad2, p.sklad)
Left outer join lcs.uda_sk_hlavicka uda on uda.cislo_subjektu = p.cislo_subjektu
where (h.organizace is not null or coalesce(vs1.cislo_vztaz_subjektu, p.sklad) != coalesce(vs2.cislo_vztaz_subjektu, h.sklad2, p.sklad))
and p.cislo_subjektu = @doklad
group by h.organizace, p.sklad, obal.cislo_subjektu, uda.realizovat_doklad_vratnych_obalu";
                Datastore ds = SqlSelect.RetrieveDatastore(sql, parameter);
                // An empty result creates no document.
                if (ds.RowCount() > 0)
                {
                    // is organization changes, or for more than one store

                    //  make grouping to cowly assign single document to single store and organization

                    KeyValueList userData = new KeyValueList(true);
                    // These four values reach every group callback through UserData, which reads
                    // them back under the same keys.
                    userData.Add("doklad", e.DocToReal.RecordNumber);
                    userData.Add("typ_dokladu", e.DocToReal.MasterTyp);
                    userData.Add("korekce", isCorection);
                    userData.Add("caller", caller);

                    // Rows are grouped by organizace and sklad. Each callback walks View rows
                    // StartGroup through EndGroup, one row per packaging card in the group.
                    DsGroupVisitor groupVisitor = new DsGroupVisitor(ds, _GenerujDokladProObaly, "organizace,sklad", "obal", userData);
                    groupVisitor.Grouping();
                }
            }
        }

        /// <summary>
        /// Generuje doklad pro prijem nebo vydej obalu
        /// </summary>
        /// <param name="arg"></param>
        private static void _GenerujDokladProObaly(DsGroupVisitor.DsGroupEventArgs arg)
        {
            // Organization and warehouse are read from the group's first row, which is valid
            // because the group key holds them constant within the group.
            int organizace = arg.View[arg.StartGroup].Row.GetItemInt32("organizace", 0);
            int sklad = arg.View[arg.StartGroup].Row.GetItemInt32("sklad", 0);
            // The packaging store is the warehouse's sklad_obalu reference attribute. A value of 0
            // reports an error in the warehouse's context and skips document creation for this
            // group.
            int sklObalu = SqlSelect.GetAttributeInt32(151, sklad, "sklad_obalu", AttributeTypes.AT_REFERENCE, 0);

            if (sklObalu == 0) Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá nastaven sklad obalů. Příjemky/výdejky vratných obalů nebudou generovány.");
            else
            {
                int obal = (int)arg.View[arg.StartGroup]["obal"];
                bool korekce = arg.UserData.GetBoolean("korekce", false);
                string typDokladu = arg.UserData.GetString("typ_dokladu", "");
                int doklad = arg.UserData.GetInt32("doklad", 0);
                object caller = arg.UserData["caller"];

                // The folder column defaults to the issue folder por_vyd. It switches to por_prj
                // for type "1" without correction or type "2" with correction. Example: type "1"
                // with korekce true stays por_vyd.
                string pořadač = "por_vyd";
                if (typDokladu == "1" && !korekce) pořadač = "por_prj";
                if (typDokladu == "2" & korekce) pořadač = "por_prj";

                // Reads the selected default folder of the packaging store. A value of 0 reports
                // an error and returns before any instance is opened.
                int cislo_poradace = SqlSelect.GetInt32($"select {pořadač} from lcs.sk_sklad where cislo_subjektu = {sklObalu.ToSql()}");
                if (cislo_poradace == 0) { Message.ErrorWithContext(151, 0, sklObalu, "Sklad nemá zadán výchozí pořadač '%0'", new object[] { pořadač }); return; }

                // The chosen folder also picks the instance class: 210 for por_prj, 211 otherwise.
                // The using block disposes the instance after saving and realizing.
                using (WhdInst inst = (WhdInst)NrsInstance.GetInstance(pořadač == "por_prj" ? 210 : 211, cislo_poradace))
                {
                    // Reset starts an empty document. The warehouse is overwritten only when the
                    // folder's default differs from the packaging store, while the organization is
                    // always set.
                    inst.Reset();
                    if(sklObalu != inst.Master.GetItemInt32(0, "sklad", 0))
                        inst.DataContainer.SetRelation(inst.Master, 0, "sklad", sklObalu);
                    inst.DataContainer.SetRelation(inst.Master, 0, "organizace", organizace);
                    for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
                    {
                        // Each grouped row becomes one entry: its source is that row's packaging
                        // card and its quantity is the row's count. Example: three items sharing
                        // one card give one entry with quantity 3, and the unit price is kept.
                        int entry = inst.NewEntry();
                        inst.DataContainer.SetRelation(inst.Entries, entry, "zdroj", arg.View[i].Row.GetItemInt32("obal", 0));                                                
                        inst.ChangeQuantityWithoutChangingUnitPrice(entry, arg.View[i].Row.GetItemDecimal("pocet", 0));
                    }
                    // A group that produced no entries is neither saved nor realized.
                    if (inst.Entries.RowCount() > 0)
                    {
                        // Links the new document to the realized one through dynamic relation
                        // 24891 for type "1" or 24892 for any other type. The document is then
                        // recalculated before Update saves it.
                        inst.DataContainer.AddDynamicRelation(typDokladu == "1" ? 24891 : 24892, doklad, RelationSide.Left);
                        inst.RecalcDocument();
                        inst.Update();
                        // A missing flag defaults to "A", so the saved document is realized unless
                        // the header holds a different value.
                        bool realizovat = "A" == arg.View[arg.StartGroup].Row.GetItemString("realizovat_doklad_vratnych_obalu", "A");
                        if (realizovat)
                        {
                            // Runs the class's realizuj action on the saved record with the
                            // original caller, setting ParamsOK before Run.
                            using (var cowley = NrsCowley.GetCowley(inst.ClassNumber, "realizuj", inst.FolderNumber, true))
                            {
                                cowley.Initialize(inst.RecordNumber, caller);
                                cowley.ParamsOK = true;
                                cowley.Run();
                            }
                        }

                    }
                }
            }
        }
        #endregion
    }
}
