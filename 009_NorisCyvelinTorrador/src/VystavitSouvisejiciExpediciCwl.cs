/*
 * Creates a new class-214 document in a chosen target folder for each selected class-213 record
 * and copies header data across. Init calls the runability check. RelationFill narrows the folder
 * picker to class-214 folders, and CheckParams reports an error when no folder is set.
 * VystavitSouvisejiciExpedici reuses one source instance and one target instance for every record,
 * resetting the target each time. It saves one document per source and gathers the saved record
 * numbers in ResultSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Cowley pro vystavení všech souvisejících expedic
    /// </summary>
    public class VystavitSouvisejiciExpediciCwl : NrsCowley
    {
        #region Externa

        /// <summary>
        /// Cilovy poradac expedice
        /// </summary>
        public int Param_Cilovy_Poradac
        {
            // The folder is kept as a relation on params row 0, and 0 means no folder was chosen.
            get { return this.Params.GetRelation(0, "cilovy_poradac"); }
            set { this.Params.SetRelation(0, "cilovy_poradac", value); }
        }
        #endregion

        #region Init & check

        /// <summary>
        /// Init
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false); // test platnosti licencni datoveho miste
        }

        /// <summary>
        /// Filtr pro vyber ciloveho poradace
        /// </summary>
        protected override void RelationFill(RelationFillEventArgs e)
        {
            BigFilter filter = e.Omd.BrowseData.BigFilter;
            switch(e.RelationData.RelationColumnName)
            {
                case "cilovy_poradac":
                    // Only folders whose class is 214, the class the method creates, can be
                    // picked.
                    filter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 214);
                    break;
                default: 
                    break;
            }
        }

        /// <summary>
        /// Kontrola parametru cowley pro zpracovani
        /// </summary>
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            // The base checks run before the folder test.
            base.CheckParams (e);
            if (this.Param_Cilovy_Poradac == 0)
                Message.Error("Pořadač musí být zadán.");
        }
        #endregion

        #region Vystaveni souvisejiciho dokladu

        /// <summary>
        /// Vystaveni doklady Z podkladu na zaskladneni
        /// </summary>
        public void VystavitSouvisejiciExpedici()
        {
            // The source instance has no folder and is refilled by Retrieve for each record. The
            // target instance is bound to the chosen folder.
            using (INrsInstance sourceInst = NrsInstance.GetInstance(213))
            {
                using (WhdInst inst = (WhdInst)NrsInstance.GetInstance(214, this.Param_Cilovy_Poradac))
                {
                    foreach (int sourceRecord in this.RecordNumbers)
                    {
                        sourceInst.Retrieve(sourceRecord);
                        // Reset clears the previous record's data so each source yields a separate
                        // new document.
                        inst.Reset();                            
                        string refer = sourceInst.Master.GetItemString(0, "reference_subjektu");
                        #region fill rules
                        // A source not in state "1", or one configured for multi-warehouse
                        // documents, triggers a message error with its reference as %0.
                        if (sourceInst.Master.GetItemString(0, "stav") != "1")
                            Message.ErrorWithContext(0, 0, sourceRecord, "LCSWH001348", new object[] { refer }); //"Zdroj '%0' nemá stav vystaven a nemá tak být do expediční fronty. ", refer
                        if (sourceInst.Configuration.GetItem<string>("viceskladove_doklady") == "A")
                        {
                            Message.ErrorWithContext(0, 0, sourceRecord, "LCSWH001349", new object[] { refer }); // "Zdroj '%0' je víceskladový, nemůže být zpracován do expedičí fronty.", refer);
                        }
                        #region wh
                        // If the source has sklad2, that becomes the warehouse and the source's
                        // sklad moves into sklad2; for example sklad=5, sklad2=9 gives sklad 9 and
                        // sklad2 5. Otherwise the fallback order is the movement kind's default
                        // warehouse, then the target configuration's warehouse, then the source's
                        // sklad.
                        int wh = 0;
                        if (sourceInst.Master.GetItemInt32(0, "sklad2", 0) != 0)
                        {
                            wh = sourceInst.Master.GetItemInt32(0, "sklad2", 0);
                            var whd = sourceInst.Master.GetItem<int?>(0, "sklad");
                            // When sklad2 is set, an empty or non-positive source sklad is
                            // reported as an error.
                            if (whd.GetValueOrDefault() <= 0) Message.ErrorWithContext(0, 0, sourceRecord, "LCSWH002860", new object[] { refer }); //"Potrebujete ve zdroji '%0' mít vyplneny soucasne sklad i sklad 2.", refer);
                            inst.Master.SetItem(0, "sklad2", whd);

                        }
                        else
                        {
                            int druhskpohyb = inst.Configuration.GetRelation("druh_sk_pohyb");
                            if (druhskpohyb > 0) wh = Noris.Srv.SqlSelect.GetInt32("select vychozi_sklad from lcs.druh_sk_pohyb where cislo_subjektu=" + druhskpohyb.ToSql());
                            if (wh == 0)
                            {
                                wh = inst.Configuration.GetRelation("sklad");
                            }
                            if (wh == 0) wh = sourceInst.Master.GetItemInt32(0, "sklad", 0);
                        }
                        // A warehouse still 0 after all fallbacks is reported as an error.
                        if (wh == 0) Message.ErrorWithContext(0, 0, sourceRecord, "LCSWH001353", new object[] { refer });// "Zdroj: '%0' nemá přiřazen žádný sklad."
                        #endregion
                        #region euro consts
                        // Currency settings are copied only when the source has a domestic
                        // currency code; an empty code keeps the target's defaults.
                        string currCode = sourceInst.Master.GetItemString(0, "kod_tuz_mena", String.Empty);
                        if (currCode != String.Empty)
                        {
                            Noris.LCS.Base.EuroGlobals.SetDomesticCurrencyCode(inst.Master, currCode);
                            Noris.LCS.Base.EuroGlobals.SetExchangeRateUnit(inst.Master);
                        }
                        #endregion
                        inst.Master.SetItem(0, "sklad", wh);
                        inst.SetMasterUcetniDim(true);
                        // Each of the three transfer blocks runs only when its target
                        // configuration switch is "A". Organization, expozitura and dic are copied
                        // together, including null values.
                        if (inst.Configuration.GetItem<string>("prenos_organizace_z_podkl_prij") == "A") // have to be cheked, becouse of disable fields in window
                        {
                            inst.Master.SetItem(0, "organizace", sourceInst.Master.GetItem<int?>(0, "organizace"));
                            inst.Master.SetItem(0, "expozitura", sourceInst.Master.GetItem<int?>(0, "expozitura"));
                            inst.Master.SetItem(0, "dic", sourceInst.Master.GetItem<int?>(0, "dic"));
                        }
                        if (inst.Configuration.GetItem<string>("prenos_zak_akt_z_podkl_prij") == "A")
                        {
                            // Business case and activity are copied only when positive, so an
                            // empty source value does not overwrite the target's.
                            // naplneny_hl_uc_dim is copied along with the business case.
                            if (sourceInst.Master.GetItemInt32(0, "obchodni_pripad", 0) > 0)
                            {
                                inst.Master.SetItem(0, "obchodni_pripad", sourceInst.Master.GetItem<int?>(0, "obchodni_pripad"));
                                inst.Master.SetItem(0, "naplneny_hl_uc_dim", sourceInst.Master.GetItemString(0, "naplneny_hl_uc_dim"));
                            }
                            if (sourceInst.Master.GetItemInt32(0, "aktivita", 0) > 0)
                            {
                                inst.Master.SetItem(0, "aktivita", sourceInst.Master.GetItem<int?>(0, "aktivita"));
                            }
                        }
                        if (inst.Configuration.GetItem<string>("prenos_utvar_z_podkl_prij") == "A")
                        {
                            // The organizational unit and naplneny_hl_uc_dim are copied only when
                            // the source unit is non-zero.
                            if (sourceInst.Master.GetRelation(0, "utvar") != 0)
                            {
                                inst.Master.SetRelation(0, "utvar", sourceInst.Master.GetRelation(0, "utvar"));
                                inst.Master.SetItem(0, "naplneny_hl_uc_dim", sourceInst.Master.GetItemString(0, "naplneny_hl_uc_dim"));
                            }
                        }
                        #endregion
                        //  inherit from source document
                        inst.Master.SetItem(0, "typ_ceny", sourceInst.Master.GetItem<int?>(0, "typ_ceny"));
                        inst.Master.SetItem(0, "datum_ceny", sourceInst.Master.GetItem<DateTime?>(0, "datum_ceny"));
                        inst.Master.SetItem(0, "datum_plan", sourceInst.Master.GetItem<DateTime?>(0, "datum_plan"));
                        inst.Master.SetItem(0, "datum_plan_do", sourceInst.Master.GetItem<DateTime?>(0, "datum_plan_do"));
                        inst.Master.SetItem(0, "datum_plan", sourceInst.Master.GetItem<DateTime?>(0, "datum_plan"));
                        inst.Master.SetItem(0, "datum_plan_do", sourceInst.Master.GetItem<DateTime?>(0, "datum_plan_do"));

                        inst.Master.SetItem(0, "nazev_subjektu",sourceInst.Master.GetItemString(0, "nazev_subjektu"));

                        inst.Master.SetItem(0, "dic_vlastni", sourceInst.Master.GetItem<int?>(0, "dic_vlastni"));

                        // The follow-up note is copied only when both headers have that column and
                        // the source value is non-zero.
                        if (sourceInst.Master.ColumnsContains("navazna_poznamka") && inst.Master.ColumnsContains("navazna_poznamka"))
                        {
                            int r = sourceInst.Master.GetRelation(0, "navazna_poznamka");
                            if (r != 0)
                            {
                                inst.Master.SetRelation(0, "navazna_poznamka", r);
                            }
                        }
                        // Transport kind is copied only when non-zero, whereas dod_podm on the
                        // next step is copied as is, including 0.
                        var dp = sourceInst.Master.GetRelation(0, "druh_prepravy");
                        if (dp != 0)
                        {
                            inst.Master.SetRelation(0, "druh_prepravy", dp);
                        }
                        inst.Master.SetRelation(0, "dod_podm", sourceInst.Master.GetRelation(0, "dod_podm"));

                        //Save document, that was bounded with current proces
                        inst.MasterRelations.AddRelation(24858, sourceInst.Master.GetItem<int>(0, "cislo_subjektu"), RelationSide.Left); // prenest stejneho cizince

                        inst.Update();
                        // Each saved document's number is added to ResultSet, and ShowResults is
                        // turned on so the results are displayed.
                        this.ResultSet.Add(inst.RecordNumber);
                        this.Modificator.ShowResults = true;
                    }
                }
            }
        }
        #endregion
    }
}
