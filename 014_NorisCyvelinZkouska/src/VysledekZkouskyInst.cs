using Noris.Cyvelin.Srv;
using Noris.Kernel;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Zkouska
{
    /// <summary>
    /// Výsledek zkoušky
    /// </summary>
    public class VysledekZkouskyInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Číslo třídy
        /// </summary>
        public const int CisloTridy = 22672;

        #region ATTRIBUTES AND RELATIONS
        /// <summary>
        /// Rozklad atributů této instance.
        /// <para>
        /// (Slouží pro konfigurování textů: obsahuje kompletní názvy atributů - názvy tříd, z kterých atributy pocházejí, mají prefix nonsubjekt_master / nonsubjekt_rel_N)
        /// </para>
        /// </summary>
        public class Attributes
        {
            #region DLE SOLUTION S ATRIBUTY - třídy a atributy
            #region -----------------------------------------------------------------------------------------------------------
            /// <summary>
            /// Reference
            /// </summary>
            public const String Reference = "reference";

            /// <summary>
            /// Název
            /// </summary>
            public const String Nazev = "nazev";

            /// <summary>
            /// Datum měření
            /// </summary>
            public const String DatumMereni = "datum_mereni";

            /// <summary>
            /// Poznámka
            /// </summary>
            public const String Poznamka = "poznamka";

            // SYSTEM ===============================================

            /// <summary>
            /// Systémové
            /// </summary>
            /// <remarks>
            /// <para>
            /// cislo_nonsubjektu: _SYSTEM_ (Číslo nonsubjektu)
            /// </para> 
            /// <para>
            /// cislo_poradace: _SYSTEM_ (Číslo pořadače) - VCETNE BUTTNU, Uloz v poradaci, Uloz v poradaci a dalsi, ... tedy celkove <CHECKIN> <CHECKOUT_RECORD> <LOAD> <SAVE> <SAVE_AND_NEW> <TO_ARCHIVATE> <UNLOCK> 
            /// <para>
            /// datum_vzniku: _SYSTEM_ (Datum vzniku)
            /// </para>
            /// <para>
            /// last_update: _SYSTEM_ (Aktualizováno)
            /// </para>
            /// </remarks>
            public class System
            {
                /// <summary>
                /// Číslo nonsubjektu
                /// </summary>
                public const String RecordNumber = "cislo_nonsubjektu";

                /// <summary>
                /// Číslo pořadače
                /// </summary>
                public const String FolderNumber = "cislo_poradace";

                /// <summary>
                /// Datum vzniku
                /// </summary>
                public const String Created = "datum_vzniku";

                /// <summary>
                /// Aktualizováno
                /// </summary>
                public const String LastUpdate = "last_update";
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Statické vztahy.
        /// </summary>
        public class StaticRelations
        {
            /// <summary>
            /// Vzorek
            /// </summary>
            public const string Vzorek = "vzorek";

            /// <summary>
            /// Zkouška
            /// </summary>
            public const string Zkouska = "zkouska";

            /// <summary>
            /// Norma
            /// </summary>
            public const string Norma = "norma";

            /// <summary>
            /// Provedení měření
            /// </summary>
            public const string ProvedeniMereni = "provedeni_mereni";

            /// <summary>
            /// Podmínka měření
            /// </summary>
            public const string PodminkaMereni = "podminka_mereni";

            // SYSTEM ===============================================

            /// <summary>
            /// Systémové
            /// </summary>
            /// <remarks>
            /// <para>
            /// pachatel: _SYSTEM_ (Provedl)
            /// </para> 
            /// <para>
            /// created_by: _SYSTEM_ (Vytvořil)
            /// </para>
            /// </remarks>
            public class System
            {
                /// <summary>
                /// Provedl
                /// </summary>
                public const String Pachatel = "pachatel";

                /// <summary>
                /// Vytvořil
                /// </summary>
                public const String Vytvoril = "created_by";
            }
        }

        /// <summary>
        /// Dynamický vztah.
        /// </summary>
        public class DynamicRelations
        {
            /// <summary>
            /// Přiložený dokument
            /// </summary>
            public const int Dokument = 24991;
        }
        #endregion

        /// <summary>
        /// Konstanty pro UserData
        /// </summary>
        public class UserDataKeys
        {
            /// <summary>
            /// Konstanty pro UserData - Updated
            /// </summary>
            public class Update
            {
                /// <summary>
                /// Jde o duplikaci záznamu
                /// </summary>
                public const string IsDuplicate = "IsDuplicate";

                /// <summary>
                /// Je požadován import hodnot podle globálního modulu.
                /// </summary>
                public const string IsImport = "IsImport";
            }
        }

        #region TO-Y
        /// <summary>
        /// Nastaví parametry akce poté, co nastane událost WindowParams.
        /// </summary>
        /// <param name="e">Parametry události.</param>
        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            // Records of this class are created through CreateUpdateVysledekZkousky and
            // DuplicateVysledekZkousky, so new and duplicate are disabled in the window.
            Globals.DisableMenuItems(e, Globals.DenyMenu.NewAndDuplicate);
        }
        #endregion
        #region EVENTS
        /// <summary>
        /// Process operation <see cref="Instance.FormDataChanged"/> that is executed after retrieving the record in form.
        /// </summary>
        /// <param name="e">NRS C# remoting operation parameter.</param>
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // Test, standard and measurement type drive generation of measured properties and are
            // protected in the form; the sample is protected too, while code paths below still
            // change it.
            Master.Form.ColumnStaticRelationProtect(StaticRelations.Vzorek, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.Zkouska, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.Norma, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.ProvedeniMereni, true);
        }
        #endregion

        #region OVERRIDES
        /// <summary>
        /// Uživatelská metoda volaná po aktualizace záznamu v databázi a v prohlížecí paměti (na úrovni DS).
        /// </summary>
        /// <param name="ea">Parametry události aktualizace</param>
        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            #region Aktualizace měřených vlastností výsledku zkoušky (ne při duplikaci)
            // Duplication copies measured properties itself, and imports supply their own, so
            // regenerating here would create or delete rows twice.
            bool isDuplicate =
                ea.UserData.GetBoolean(UserDataKeys.Update.IsDuplicate, false);
            // je import z globalniho modulu
            bool isImport = ea.UserData.GetBoolean(UserDataKeys.Update.IsImport, false);
            if (!isDuplicate && !isImport)
            {
                // New records always generate; an edited record regenerates only if test, standard
                // or measurement type changed, since only these decide the set of properties.
                bool isModified = 
                    OpenFor == OpenForType.New
                    || (OpenFor == OpenForType.Edit
                        && new string[] {
                            StaticRelations.Zkouska, StaticRelations.Norma,
                            StaticRelations.ProvedeniMereni}
                            .Any(x => Master.IsModified(0, x)));
                if (isModified)
                    GenerovatMereneVlastnosti();
            }
            #endregion

            #region Nastavení vzorku měřeným vlastnostem, v případě editace vzorku
            // The sample is copied onto every measured property of this result in one statement,
            // because generated and duplicated properties store their own sample relation.
            if (OpenFor == OpenForType.Edit && Master.IsModified(0, StaticRelations.Vzorek))
            {
                // The table and column names come from constants; only the record number is passed
                // as a parameter.
                DbParameter pid = RecordNumber.ToDbParameter("VysledekZkousky");
                string updateMereneVlastnosti = string.Format(@"
                    UPDATE mv
                        SET mv.{0} = vz.{1}
                    FROM {2} vz
                        JOIN {3} mv
                            ON mv.{4} = vz.{5}
                    WHERE vz.{6} = {7}",
                    MerenaVlastnostInst.StaticRelations.Vzorek,
                    StaticRelations.Vzorek,
                    Classes.GetInfo(CisloTridy).MasterTable,
                    Classes.GetInfo(MerenaVlastnostInst.CisloTridy).MasterTable,
                    MerenaVlastnostInst.StaticRelations.VysledekZkousky,
                    Attributes.System.RecordNumber,
                    Attributes.System.RecordNumber,
                    pid);
                SqlSelect.ExecuteNonQuery(updateMereneVlastnosti, pid);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Vygeneruje automatické Měřené vlastnosti
        /// </summary>
        public void GenerovatMereneVlastnosti()
        {
            #region Poradí si s generováním pro známé i neznámé zkoušky
            // With no test, the list stays null, and every existing measured property of this
            // result is deleted below.
            int zkouska = Master.GetRelation(0, StaticRelations.Zkouska);
            List<(int vlastnostZkousky, bool pritomnaMereno)> dataVlastnostiZkousek = null;
            if (zkouska > 0)
            {
                List<DbParameter> parameters = new List<DbParameter>();
                DbParameter pvysledekZkousky = RecordNumber.ToDbParameter("VysledekZkousky");
                parameters.Add(pvysledekZkousky);
                DbParameter pzkouska = zkouska.ToDbParameter("Zkouska");
                parameters.Add(pzkouska);
                // One row per test property of the test, with the matching measured property of
                // this result if one exists. DISTINCT removes duplicates caused by several
                // standard or measurement-type links per property.
                string selectVlastnostiZkousek = string.Format(@"
                    SELECT DISTINCT
                        vlastnost_zkousky.cislo_subjektu AS vlastnost_zkousky,
                        merena_vlastnost.cislo_nonsubjektu AS merena_vlastnost
                    FROM lcs.vlastnost_zkousky_22 vlastnost_zkousky
                        LEFT OUTER JOIN lcs.vztahysubjektu norma ON norma.cislo_vztahu = {0} /*Norma*/
                            AND norma.cislo_subjektu = vlastnost_zkousky.cislo_subjektu
                        LEFT OUTER JOIN lcs.vztahysubjektu provedeni_mereni ON provedeni_mereni.cislo_vztahu = {1} /*Provedení měření*/
                            AND provedeni_mereni.cislo_subjektu = vlastnost_zkousky.cislo_subjektu
                        LEFT OUTER JOIN lcs.merena_vlastnost_22 merena_vlastnost ON merena_vlastnost.vysledek_zkousky = {2}
                            AND merena_vlastnost.vlastnost_zkousky = vlastnost_zkousky.cislo_subjektu
                    WHERE vlastnost_zkousky.zkouska = {3}",
                    VlastnostZkouskyInst.DynamicRelations.Norma,
                    VlastnostZkouskyInst.DynamicRelations.ProvedeniMereni,
                    pvysledekZkousky,
                    pzkouska);
                // The standard filter is appended to the WHERE clause only when set; it turns the
                // left join into an inner match, so properties with no matching standard drop out.
                // Without a standard, properties for every standard stay in.
                int norma = Master.GetRelation(0, StaticRelations.Norma);
                if (norma > 0)
                {
                    DbParameter pnorma = norma.ToDbParameter("Norma");
                    parameters.Add(pnorma);
                    selectVlastnostiZkousek += string.Format(@"
                        AND norma.cislo_vztaz_subjektu = {0}", pnorma);
                }
                // The same narrowing applies to the measurement type.
                int provedeniMereni = Master.GetRelation(0, StaticRelations.ProvedeniMereni);
                if (provedeniMereni > 0)
                {
                    DbParameter pprovedeniMereni = provedeniMereni.ToDbParameter("ProvedeniMereni");
                    parameters.Add(pprovedeniMereni);
                    selectVlastnostiZkousek += string.Format(@"
                        AND provedeni_mereni.cislo_vztaz_subjektu = {0}", pprovedeniMereni);
                }

                DataTable tabulkaVlastnostiZkousek = SqlSelect.RetrieveDatastore(selectVlastnostiZkousek, parameters);
                // A null merena_vlastnost yields a relation of 0 or less, which counts as not
                // present and leads to creating one.
                dataVlastnostiZkousek = tabulkaVlastnostiZkousek.AsEnumerable()
                    .Select(row => (
                        vlastnostZkousky: row.GetRelation("vlastnost_zkousky"),
                        pritomnaMereno: row.GetRelation("merena_vlastnost") > 0))
                    .ToList();
            }
            #endregion

            // Smaže nadbytečné měřené vlastnosti
            NrsArray<int> vlastnostiZkousek = new NrsArray<int>();
            // An empty array here makes the delete step remove all measured properties of this
            // result.
            if (dataVlastnostiZkousek != null && dataVlastnostiZkousek.Any())
                vlastnostiZkousek = new NrsArray<int>(dataVlastnostiZkousek.Select(x => x.vlastnostZkousky));
            // Delete runs before create, so properties of test properties no longer selected
            // disappear even when nothing new is needed.
            SmazatMereneVlastnosti(vlastnostiZkousek);
            // Stops when every selected test property already has its measured property; also
            // stops when there is no test.
            if (dataVlastnostiZkousek == null || !dataVlastnostiZkousek.Any(x => !x.pritomnaMereno))
                return;

            // Vygeneruje chybějící měřené vlastnosti
            using (INrsInstance mvInst = GetInstance(MerenaVlastnostInst.CisloTridy,
                Classes.GetClassFirstFolder(MerenaVlastnostInst.CisloTridy)))
                foreach (var x in dataVlastnostiZkousek)
                {
                    if (x.pritomnaMereno)
                        continue;
                    // One instance is reused for every new record; Reset clears the previous
                    // record before the next one is filled.
                    mvInst.Reset();
                    // The result must already have a record number, which holds because this runs
                    // in UpdateAfter.
                    mvInst.DataContainer.SetRelation(mvInst.Master, 0, MerenaVlastnostInst.StaticRelations.VysledekZkousky, RecordNumber);
                    mvInst.Master.SetRelation(0, MerenaVlastnostInst.StaticRelations.Vzorek,
                        Master.GetRelation(0, StaticRelations.Vzorek));
                    mvInst.DataContainer.SetRelation(mvInst.Master, 0, MerenaVlastnostInst.StaticRelations.VlastnostZkousky, x.vlastnostZkousky);
                    // Saving each new property fires its UpdateAfter, which may stamp this
                    // result's measurement date.
                    mvInst.Update();
                }
        }

        /// <summary>
        /// Smaže nadbytečné měřené vlastnosti.
        /// </summary>
        /// <param name="vlastnostiZkousek">Existující vlastnosti zkoušek, kdy Měřené vlastnosti se nemažou.</param>
        protected void SmazatMereneVlastnosti(IEnumerable<int> vlastnostiZkousek)
        {
            #region Smaže nadbytečné měřené vlastnosti
            // Every measured property of this result whose test property is not in the list is
            // deleted one by one through the instance delete, so per-record delete logic runs.
            NrsArray<int> mereneVlastnosti = GetMereneVlastnosti(RecordNumber, vlastnostiZkousek);
            foreach (var x in mereneVlastnosti)
                NrsInstance.Delete(MerenaVlastnostInst.CisloTridy, x);
            #endregion
        }

        #region METHODS
        /// <summary>
        /// Najde všechny nadbytečné Měřené vlastnosti.
        /// </summary>
        /// <param name="vysledekZkousky">Výsledek zkoušky, kterému měřené vlastnosti patří.</param>
        /// <param name="vlastnostiZkousek">Existující vlastnosti zkoušek, kdy Měřené vlastnosti se nemažou.</param>
        /// <returns>Čísla nadbytečných měřených vlastností.</returns>
        public static NrsArray<int> GetMereneVlastnosti(int vysledekZkousky, IEnumerable<int> vlastnostiZkousek)
        {
            NrsArray<int> ret = new NrsArray<int>();
            // A result without a record number has no properties; an empty array is returned
            // without a query.
            if (vysledekZkousky <= 0)
                return ret;
            #region Najde měřené vlastnosti
            List<DbParameter> parametersMV = new List<DbParameter>();
            DbParameter pvysledekZkousky = vysledekZkousky.ToDbParameter("VysledekZkousky");
            parametersMV.Add(pvysledekZkousky);
            string selectMereneVlastnosti = string.Format(@"
                SELECT
                    cislo_nonsubjektu
                FROM lcs.merena_vlastnost_22
                WHERE {0} = {1}",
                MerenaVlastnostInst.StaticRelations.VysledekZkousky,
                pvysledekZkousky);
            // Null or empty list means no exclusion: all measured properties of the result are
            // returned. DuplicateVysledekZkousky relies on this to copy them all.
            if (vlastnostiZkousek != null && vlastnostiZkousek.Any())
            {
                DbParameter pvlastnostiZkousek = vlastnostiZkousek.ToDbParameter("VlastnostiZkousek");
                parametersMV.Add(pvlastnostiZkousek);
                selectMereneVlastnosti += string.Format(@"
                    AND {0} NOT IN ({1})",
                    MerenaVlastnostInst.StaticRelations.VlastnostZkousky,
                    pvlastnostiZkousek);
            }
            ret = SqlSelect.GetValues<int>(selectMereneVlastnosti, parametersMV);
            #endregion
            return ret;
        }

        /// <summary>
        /// Vytvoření nebo aktualizace výsledku zkoušky na základě zadaných podmínek.
        /// </summary>
        /// <para name="vysledekZkousky">Číslo výsledku zkoušky</para>
        /// <para name="zkouska">Číslo zkoušky</para>
        /// <para name="norma">Číslo normy</para>
        /// <para name="provedeniMereni">Číslo provedení měření</para>
        /// <para name="vzorek">Číslo vzorku</para>
        /// <para name="podminkaMereni">Číslo podmínky měření</para>
        /// <returns>Číslo výsledku zkoušky nového nebo aktualizovaného.</returns>
        public static int CreateUpdateVysledekZkousky(int vysledekZkousky,
            int zkouska, int norma, int provedeniMereni,
            int? vzorek, int? podminkaMereni)
        {
            #region Vytvoří nebo aktualizuje výsledek zkoušky
            using (INrsInstance vzInst = GetInstance(CisloTridy))
            {
                // A number of 0 creates a new result in the first folder of the class; any other
                // number is retrieved and edited in place.
                if (vysledekZkousky == 0)
                {
                    vzInst.SetFolder(Classes.GetClassFirstFolder(VysledekZkouskyInst.CisloTridy));
                    vzInst.Reset();
                }
                else
                    vzInst.Retrieve(vysledekZkousky);
                vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.Zkouska, zkouska);
                vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.Norma, norma);
                vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.ProvedeniMereni, provedeniMereni);
                // Null leaves the sample and condition untouched, so the short overload never
                // clears them.
                if (vzorek.HasValue)
                    vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.Vzorek, vzorek);
                if (podminkaMereni.HasValue)
                    vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.PodminkaMereni, podminkaMereni);
                // Saves only when something changed; an unchanged existing record returns its
                // number as given, and a new record with no change keeps 0.
                if (vzInst.HasChanges)
                {
                    vzInst.Update();
                    vysledekZkousky = vzInst.RecordNumber;
                }
            }
            #endregion
            return vysledekZkousky;
        }

        /// <summary>
        /// Vytvoření nového nebo aktualizace výsledku zkoušky na základě zadaných podmínek.
        /// </summary>
        /// <para name="vysledekZkousky">Číslo výsledku zkoušky</para>
        /// <para name="zkouska">Číslo zkoušky</para>
        /// <para name="norma">Číslo normy</para>
        /// <para name="provedeniMereni">Číslo provedení měření</para>
        /// <returns>Číslo výsledku zkoušky nového nebo aktualizovaného.</returns>
        public static int CreateUpdateVysledekZkousky(int vysledekZkousky,
            int zkouska, int norma, int provedeniMereni)
            => CreateUpdateVysledekZkousky(vysledekZkousky, zkouska, norma, provedeniMereni, null, null);

        /// <summary>
        /// Aktualizace výsledku zkoušky.
        /// </summary>
        /// <para name="vysledekZkousky">Číslo výsledku zkoušky</para>
        /// <para name="vzorek">Číslo vzorku</para>
        /// <para name="podminkaMereni">Číslo podmínky měření</para>
        public static void UpdateVysledekZkousky(int vysledekZkousky, int vzorek, int podminkaMereni)
        {
            // Unlike the create overload, both relations are always written, so passing 0 may
            // clear them.
            if (vysledekZkousky <= 0)
                return;

            using (INrsInstance vzpInst = GetInstance(CisloTridy))
            {
                vzpInst.Retrieve(vysledekZkousky);
                vzpInst.DataContainer.SetRelation(vzpInst.Master, 0, StaticRelations.Vzorek, vzorek);
                vzpInst.DataContainer.SetRelation(vzpInst.Master, 0, StaticRelations.PodminkaMereni, podminkaMereni);
                vzpInst.Update();
            }
        }

        /// <summary>
        /// Duplikace výsledku zkoušky.
        /// </summary>
        /// <para>vysledekZkousky">Číslo výsledku zkoušky ke zduplikování</para>
        /// <returns>Nově vzniklé číslo duplikace</returns>
        public static int DuplicateVysledekZkousky(int vysledekZkousky)
            => DuplicateVysledekZkousky(vysledekZkousky, null, null);

        /// <summary>
        /// Duplikace výsledku zkoušky.
        /// </summary>
        /// <para>vysledekZkousky">Číslo výsledku zkoušky ke zduplikování</para>
        /// <para>vzorek">Číslo nového vzorku</para>
        /// <para>podminkaMereni">Číslo nové podmínky měření</para>
        /// <returns>Nově vzniklé číslo zduplikování</returns>
        public static int DuplicateVysledekZkousky(int vysledekZkousky, int? vzorek, int? podminkaMereni)
        {
            int vysledekZkouskyDup = 0;
            using (INrsInstance vzInst = GetInstance(CisloTridy))
            using (INrsInstance mvInst = GetInstance(MerenaVlastnostInst.CisloTridy))
            {
                // Marks the save as a duplicate so UpdateAfter skips regenerating measured
                // properties; the copies come from the loop below.
                KeyValueList emptyUserData = new KeyValueList(true);
                emptyUserData.Add(UserDataKeys.Update.IsDuplicate, true);
                vzInst.Duplicate(vysledekZkousky);
                if (vzorek.HasValue)
                    vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.Vzorek, vzorek);
                if (podminkaMereni.HasValue)
                    vzInst.DataContainer.SetRelation(vzInst.Master, 0, StaticRelations.PodminkaMereni, podminkaMereni);
                vzInst.Update(emptyUserData);
                vysledekZkouskyDup = vzInst.RecordNumber;

                // Read from the source result, not the copy, and with no exclusion so every
                // measured property is copied.
                NrsArray<int> mereneVlastnosti = GetMereneVlastnosti(vysledekZkousky, null);
                foreach (var x in mereneVlastnosti)
                {
                    mvInst.Duplicate(x);
                    mvInst.Master.SetRelation(0,
                        MerenaVlastnostInst.StaticRelations.VysledekZkousky, vysledekZkouskyDup);
                    // The copy gets the sample of the duplicated result, so both always match.
                    mvInst.Master.SetRelation(0,
                        MerenaVlastnostInst.StaticRelations.Vzorek, vzInst.Master.GetRelation(0, StaticRelations.Vzorek));
                    // Result value and measured value are cleared so the copy starts unmeasured.
                    mvInst.Master.SetNull(0,
                        MerenaVlastnostInst.StaticRelations.VyslednaHodnota);
                    mvInst.Master.SetNull(0,
                        MerenaVlastnostInst.Attributes.VysledekMereni);
                    mvInst.Update();
                }
            }
            return vysledekZkouskyDup;
        }

        /// <summary>
        /// Otevře prohlížení měřených vlastností podle zadaného výsledku zkoušky.
        /// </summary>
        /// <para name="vysledekZkousky">Výsledek zkoušky</para>
        public static void OpenBrowseMerenaVlastnost(int vysledekZkousky)
        {
            // Message.Error is expected to stop processing; opening the browse with an empty
            // filter would list no result's properties.
            if(vysledekZkousky <= 0)
                Message.Error("'Výsledek zkoušky' není zadán!");
            
            Noris.Kernel.OpenBrowseData openData =
                new Noris.Kernel.OpenBrowseData(MerenaVlastnostInst.CisloTridy,
                Classes.GetClassFirstFolder(MerenaVlastnostInst.CisloTridy));
            string table = Classes.GetInfo(MerenaVlastnostInst.CisloTridy).MasterTable
                + "." + MerenaVlastnostInst.StaticRelations.VysledekZkousky;
            // Limits the browse to measured properties of the given result through the relation on
            // their master table.
            openData.BigFilter.AddFilterRelation(0,
                Relations.GetNumber(MerenaVlastnostInst.CisloTridy, table),
                table,
                "=",
                vysledekZkousky);

            NrsDynamicPage browseInstance = Noris.UI.BrowsePageDP.Create(openData, false);
            // Opens in the tabbed MDI style instead of a modal window.
            browseInstance.TabbedMdiOpenStyle = TabbedMdiOpenStyle.All;
            browseInstance.Open();
        }
        #endregion
    }
}
