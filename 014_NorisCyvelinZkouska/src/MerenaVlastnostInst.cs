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
    /// Měřená vlastnost
    /// </summary>
    public class MerenaVlastnostInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Číslo třídy
        /// </summary>
        public const int CisloTridy = 22673;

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
            /// Stav
            /// </summary>
            public const string Stav = "stav";

            /// <summary>
            /// Operator
            /// </summary>
            public const string Operator = "operator";

            /// <summary>
            /// Minimální hodnota
            /// </summary>
            public const String Minimum = "minimum";

            /// <summary>
            /// Maximální hodnota
            /// </summary>
            public const String Maximum = "maximum";

            /// <summary>
            /// Předepsaná hodnota
            /// </summary>
            public const String PozadovanaHodnota = "pozadovana_hodnota";

            /// <summary>
            /// Naměřená hodnota
            /// </summary>
            public const String VysledekMereni = "vysledek_mereni";

            /// <summary>
            /// Poznámka
            /// </summary>
            public const string Poznamka = "poznamka";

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

            // FORM ONLY ============================================

            /// <summary>
            /// Atributy pouze pro formulář.
            /// </summary>
            public class FormOnly
            {
                /// <summary>
                /// Předepsané hodnoty
                /// </summary>
                public const String PozadovaneHodnoty = "pozadovane_hodnoty";
            }
            #endregion
        }

        /// <summary>
        /// Statické vztahy.
        /// </summary>
        public class StaticRelations
        {
            /// <summary>
            /// Výsledek zkoušky
            /// </summary>
            public const String VysledekZkousky = "vysledek_zkousky";

            /// <summary>
            /// Vlastnost zkoušky
            /// </summary>
            public const String VlastnostZkousky = "vlastnost_zkousky";

            /// <summary>
            /// Vzorek
            /// </summary>
            public const String Vzorek = "vzorek";

            /// <summary>
            /// Výsledná hodnota
            /// </summary>
            public const String VyslednaHodnota = "vysledna_hodnota";

            // SYSTEM ===============================================

            /// <summary>
            /// Systémové
            /// </summary>
            public class System
            {
                /// <summary>
                /// Vytvořil
                /// </summary>
                public const String CreatedBy = "created_by";

                /// <summary>
                /// Provedl
                /// </summary>
                public const String UpdatedBy = "pachatel";
            }

            // FORM ONLY ============================================

            /// <summary>
            /// Vztahy pouze pro formulář.
            /// </summary>
            public class FormOnly
            {
                /// <summary>
                /// Měrná jednotka vlastnosti zkoušky
                /// </summary>
                public const String VlastnostZkouskyMernaJednotka = "vlastnost_zkousky_merna_jednotka";
            }
        }

        /// <summary>
        /// Dynamické vztahy.
        /// </summary>
        public class DynamicRelations
        {
            /// <summary>
            /// Požadovaná hodnota
            /// </summary>
            public const int PozadovanaHodnota = 24996;
        }

        /// <summary>
        /// Editační styly.
        /// </summary>
        public class EditStyles
        {
            /// <summary>
            /// Stav
            /// </summary>
            public class Stav
            {
                /// <summary>
                /// Nezadáno
                /// </summary>
                public const string Nezadano = "N";

                /// <summary>
                /// Zadáno
                /// </summary>
                public const string Zadano = "A";

                /// <summary>
                /// Storno
                /// </summary>
                public const string Storno = "S";
            }

            /// <summary>
            /// Operátor
            /// </summary>
            public class Operator
            {
                /// <summary>
                /// Rovno
                /// </summary>
                public const string Rovno = "E";

                /// <summary>
                /// Větší nebo rovno
                /// </summary>
                public const string VetsiRovno = "R";

                /// <summary>
                /// Menší nebo rovno
                /// </summary>
                public const string MensiRovno = "S";

                /// <summary>
                /// Větší
                /// </summary>
                public const string Vetsi = "G";

                /// <summary>
                /// Menší
                /// </summary>
                public const string Mensi = "L";

                /// <summary>
                /// Interval
                /// </summary>
                public const string Interval = "I";
            }
        }

        #region PSEUDO-PROPERTIES
        /// <summary>
        /// Cache keyed by the record number it was computed for, so the lookup repeats only when
        /// the instance moves to another record. The default pair has key 0, so a record numbered 0
        /// would reuse the default value 0.
        /// </summary>
        private KeyValuePair<int, int> _vlastnostZkouskyPoradacHodnotMereni;
        /// <summary>
        /// Pořadač hodnot měření z vlastnosti zkoušky
        /// </summary>
        protected int VlastnostZkouskyPoradacHodnotMereni
        {
            get
            {
                // Recompute whenever the cached key differs from the current record; otherwise a
                // value from a previously retrieved record would leak into this one.
                if (_vlastnostZkouskyPoradacHodnotMereni.Key != RecordNumber)
                {
                    int poradacHodnotMereni = 0;
                    // Reads the relation from the form row, so an unsaved change of the test
                    // property is seen here, but only on the first access per record number.
                    int vlastnostZkousky = Master.GetRelation(0, StaticRelations.VlastnostZkousky);
                    if (vlastnostZkousky > 0)
                        poradacHodnotMereni = SqlSelect.GetAttribute<int>(VlastnostZkouskyInst.CisloTridy, vlastnostZkousky,
                            VlastnostZkouskyInst.StaticRelations.PoradacHodnotMereni,
                            Classes.AttributeTypes.atKeyMasterRelInt);
                    // The result is cached even when it is 0, so a missing test property or folder
                    // is not queried again for the same record.
                    _vlastnostZkouskyPoradacHodnotMereni = new KeyValuePair<int, int>(RecordNumber, poradacHodnotMereni);
                }
                return _vlastnostZkouskyPoradacHodnotMereni.Value;
            }
        }
        #endregion

        #region TO-Y
        /// <summary>
        /// Nastaví parametry akce poté, co nastane událost WindowParams.
        /// </summary>
        /// <param name="e">Parametry události.</param>
        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            // Both new/duplicate and delete are switched off in this window, which suits records
            // created and removed by the parent test result code.
            Globals.DisableMenuItems(e, Globals.DenyMenu.NewAndDuplicate);
            Globals.DisableMenuItems(e, Globals.DenyMenu.Delete);
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Register item change
        /// </summary>
        /// <param name="e">Event data</param>
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Only these two items raise item-change events: the operator drives which value
            // fields are visible, and the measured result drives the state.
            e.AddItemNames(new string[] { Attributes.Operator, Attributes.VysledekMereni });
        }

        /// <summary>
        /// Process operation <see cref="Instance.FormDataChanged"/> that is executed after retrieving the record in form.
        /// </summary>
        /// <param name="e">NRS C# remoting operation parameter.</param>
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // A missing operator defaults to "equal", so an empty operator shows the prescribed
            // value and hides the min/max pair.
            bool bInterval = Master.GetItem<string>(0, Attributes.Operator, EditStyles.Operator.Rovno) == EditStyles.Operator.Interval;
            // The column list is a comma-separated string of raw names, so renaming the minimum or
            // maximum constants does not update it.
            Master.Form.ColumnInvisible("minimum,maximum", !bInterval);
            Master.Form.ColumnInvisible(Attributes.PozadovanaHodnota, bInterval);
            // State is derived from the entered value or the result value relation, so users may
            // not set it by hand.
            Master.Form.ColumnProtect(Attributes.Stav, true);
            Master.Form.ColumnProtect(Attributes.FormOnly.PozadovaneHodnoty, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.VysledekZkousky, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.Vzorek, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.VlastnostZkousky, true);
            Master.Form.ColumnStaticRelationProtect(StaticRelations.FormOnly.VlastnostZkouskyMernaJednotka, true);
            #region Měřená vlastnost podřízená pořadači (jiné než ostatní)
            // When the test property names a folder of measurement values, the record works in
            // folder mode: the result is picked as a relation into that folder instead of typed,
            // and the required values come from a dynamic relation.
            bool porPodrizeny = VlastnostZkouskyPoradacHodnotMereni > 0;
            // The required-value relation is editable only in folder mode; outside it the relation
            // is protected.
            MasterRelations.Form.ColumnDynamicRelationProtect(DynamicRelations.PozadovanaHodnota, RelationSide.LeftSide, !porPodrizeny);
            Master.Form.ColumnStaticRelationInvisible(StaticRelations.VyslednaHodnota, !porPodrizeny);
            Master.Form.ColumnInvisible(Attributes.FormOnly.PozadovaneHodnoty, !porPodrizeny);
            #endregion
        }

        /// <summary>
        /// Process operation <see cref="Instance.ItemChanged"/> that is executed after changing the item in form.
        /// </summary>
        /// <param name="e">Method parameters.</param>
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.ActualDs == Master)
            {
                switch (e.ActualItem)
                {
                    case Attributes.VysledekMereni:
                        {
                            #region Měřená vlastnost podřízená pořadači (jiné než ostatní)
                            // In folder mode the state follows the result value relation (see
                            // RelationChangedAfter), so a typed value must not overwrite it.
                            if (VlastnostZkouskyPoradacHodnotMereni > 0)
                                return;
                            #endregion
                            // A non-null value sets the state to entered; clearing it back to null
                            // returns the state to not entered.
                            Master.SetItem(0, Attributes.Stav,
                                !e.ActualDs.IsNull(e.ActualRow, e.ActualItem)
                                ? EditStyles.Stav.Zadano
                                : EditStyles.Stav.Nezadano);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Relation data
        /// </summary>
        /// <param name="e">Event data</param>
        protected override void RelationData(RelationDataEventArgs e)
        {
            if (e.ActualDs == Master)
            {
                switch (e.RelationColumnName)
                {
                    case StaticRelations.VyslednaHodnota:
                        {
                            #region Měřená vlastnost podřízená pořadači (jiné než ostatní)
                            // Limits the result value picker to the folder named on the test
                            // property; with no such folder the default folder stays.
                            if (VlastnostZkouskyPoradacHodnotMereni > 0)
                                e.FolderNumber = VlastnostZkouskyPoradacHodnotMereni;
                            #endregion
                        }
                        break;
                }
            }
            else if (e.ActualDs == MasterRelations)
            {
                int vztah = e.RelationNumber;
                switch (vztah)
                {
                    case DynamicRelations.PozadovanaHodnota:
                        {
                            #region Měřená vlastnost podřízená pořadači (jiné než ostatní)
                            // The required-value picker uses the same folder as the result value,
                            // so both choose from one set of values.
                            if (VlastnostZkouskyPoradacHodnotMereni > 0)
                                e.FolderNumber = VlastnostZkouskyPoradacHodnotMereni;
                            #endregion
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Relation fill
        /// </summary>
        /// <param name="e">Event data</param>
        protected override void RelationFill(RelationFillEventArgs e)
        {
        }

        /// <summary>
        /// Relation changed (after)
        /// </summary>
        /// <param name="e">Event data</param>
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if (e.ActualDs == Master)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case StaticRelations.VyslednaHodnota:
                        {
                            // Selecting a result value (insert mode) marks the property entered;
                            // removing it marks it not entered.
                            Master.SetItem(0, Attributes.Stav,
                                e.InsertMode
                                ? EditStyles.Stav.Zadano
                                : EditStyles.Stav.Nezadano);
                        }
                        break;
                }
            }
            else if (e.ActualDs == MasterRelations)
            {
                int vztah = e.RelationData.RelationNumber;
                switch (vztah)
                {
                    case DynamicRelations.PozadovanaHodnota:
                        {
                            // The summary column exists only on the form, so non-form updates skip
                            // building it.
                            if (base.IsForm)
                            {
                                // Joins the names of all linked required values, sorted by their
                                // reference, e.g. references B1, A2 with names "x", "y" give "y,
                                // x".
                                string seznam = string.Join(", ", e.ActualDs.AsEnumerable()
                                    .OrderBy(row => row.GetItem<string>("reference_subjektu"))
                                    .Select(row => row.GetItem<string>("nazev_subjektu")));
                                // Accepting changes keeps this display-only text from marking the
                                // row modified or being sent for save.
                                Master.Rows[0].SetItemAcceptChanges(Attributes.FormOnly.PozadovaneHodnoty, seznam);
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        #region OVERRIDES
        /// <summary>
        /// K nastavení dalších informací po dokončení aktualizace jedné instance v DB.
        /// </summary>
        /// <param name="ea">Parametry události metody Update.</param>
        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            // Runs after every save so that entering the last missing value stamps the parent
            // result's measurement date.
            UpdateVysledekZkouskyDatumMereni();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Aktualizace data měření u výsledku zkoušky, pokud již žádná jeho měřená vlastnost není ve stavu nezadáno.
        /// </summary>
        private void UpdateVysledekZkouskyDatumMereni()
        {
            // Properties not linked to a test result have no date to stamp.
            int vysledekZkousky = Master.GetRelation(0, StaticRelations.VysledekZkousky);
            if (vysledekZkousky <= 0)
                return;
            DbParameter pvysledekZkousky = vysledekZkousky.ToDbParameter("VysledekZkousky");
            DbParameter pstavNezadano = EditStyles.Stav.Nezadano.ToDbParameter("StavNezadano");
            // Looks for any sibling property of the same result still in the not entered state; a
            // row means the result is incomplete.
            string selectNullDatumMereni = string.Format(@"
                SELECT TOP 1
                    0
                FROM {0}
                WHERE {1} = {2}
                    AND {3} = {4}",
                Classes.GetInfo(CisloTridy).MasterTable,
                StaticRelations.VysledekZkousky,
                pvysledekZkousky,
                Attributes.Stav,
                pstavNezadano);
            // The default 1 is returned when no row is found, and a found row yields 0; so 1 means
            // every property is entered or stornoed. This also re-stamps the date on every later
            // save of a complete set.
            bool bExecute = SqlSelect.GetValue<int>(selectNullDatumMereni, 1, pvysledekZkousky, pstavNezadano) == 1;
            if (bExecute)
            {
                // The parent is updated through its instance so its own save logic and events run.
                using (INrsInstance vzpInst = GetInstance(VysledekZkouskyInst.CisloTridy))
                {
                    vzpInst.Retrieve(vysledekZkousky);
                    vzpInst.DataContainer.SetItem(vzpInst.Master, 0, VysledekZkouskyInst.Attributes.DatumMereni, Noris.LCS.Base.Globals.GetDate());
                    vzpInst.Update();
                }
            }
        }
        #endregion
    }
}
