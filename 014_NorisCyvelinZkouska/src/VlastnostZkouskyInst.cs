using Noris.Cyvelin.Srv;
using Noris.Kernel;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;
using System;

namespace Noris.Cyvelin.Zkouska
{
    /// <summary>
    /// Vlastnost zkoušky
    /// </summary>
    public class VlastnostZkouskyInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Číslo třídy
        /// </summary>
        public const int CisloTridy = 22646;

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
            /// Označení
            /// </summary>
            public const String Oznaceni = "oznaceni";

            /// <summary>
            /// Zadávat měření i hodnoty
            /// </summary>
            public const string ZadavatMereniAHodnoty = "zadavat_mereni_hodnoty";

            // SYSTEM ===============================================

            /// <summary>
            /// Systémové
            /// </summary>
            /// <remarks>
            /// <para>
            /// cislo_subjektu: Číslo subjektu
            /// </para> 
            /// <para>
            /// reference_subjektu: _SYSTEM_ (Reference subjektu) Reference
            /// </para> 
            /// <para>
            /// nazev_subjektu: _SYSTEM_ (Název subjektu) Name
            /// </para> 
            /// <para>
            /// cislo_poradace: _SYSTEM_ (Číslo pořadače) - pouze READONLY, FolderNumber
            /// </para> 
            /// <para>
            /// record_period: __rec_fyper__ RecordPeriod
            /// </para> 
            /// <para>
            /// datum_vzniku: Created
            /// </para> 
            /// <para>
            /// last_update: LastUpdate
            /// </para>
            /// </remarks>
            public class System
            {
                /// <summary>
                /// Číslo subjektu
                /// </summary>
                public const String RecordNumber = "cislo_subjektu";

                /// <summary>
                /// Reference subjektu
                /// </summary>
                public const String Reference = "reference_subjektu";

                /// <summary>
                /// Název subjektu
                /// </summary>
                public const String Name = "nazev_subjektu";

                /// <summary>
                /// Pořadač
                /// </summary>
                public const String FolderNumber = "cislo_poradace";

                /// <summary>
                /// Období
                /// </summary>
                public const String RecordPeriod = "record_period";

                /// <summary>
                /// Datum vzniku
                /// </summary>
                public const String Created = "datum_vzniku";

                /// <summary>
                /// Poslední změna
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
            /// Zkouška
            /// </summary>
            public const String Zkouska = "zkouska";

            /// <summary>
            /// Měrná jednotka
            /// </summary>
            public const String MernaJednotka = "merna_jednotka";

            /// <summary>
            /// Pořadač hodnot
            /// </summary>
            public const String PoradacHodnotMereni = "poradac_hodnot_mereni";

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
                public const String UpdatedBy = "pachatel";

                /// <summary>
                /// Vytvořil
                /// </summary>
                public const String CreatedBy = "created_by";
            }
        }

        /// <summary>
        /// Dynamický vztah.
        /// </summary>
        public class DynamicRelations
        {
            /// <summary>
            /// Norma
            /// </summary>
            public const int Norma = 24981;

            /// <summary>
            /// Provedení měření
            /// </summary>
            public const int ProvedeniMereni = 24982;
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Process operation <see cref="Instance.RelationFill"/> that is executed after relation data are received.
        /// </summary>
        /// <param name="e">NRS C# remoting operation parameter.</param>
        protected override void RelationFill(RelationFillEventArgs e)
        {
            // Dynamic relation pickers are narrowed to records of the same test; this needs the
            // test set first.
            switch (e.RelationData.RelationNumber)
            {
                case DynamicRelations.Norma:
                    {
                        int zkouska = Master.GetRelation(0, StaticRelations.Zkouska);
                        // The error is raised before the filter is built, so a picker without a
                        // test gets no test-less filter.
                        if (zkouska <= 0)
                            Message.Error("'Zkouška' musí být vyplněná.");
                        // Standards are filtered by the test column in the UDA table of class 605,
                        // not its master table.
                        string tableNormy = Classes.GetInfo(605).MasterTableUDA + ".zkouska";
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0,
                            Relations.GetNumber(605, tableNormy),
                            tableNormy,
                            "=",
                            zkouska);

                    }
                    break;
                case DynamicRelations.ProvedeniMereni:
                    {
                        int zkouska = Master.GetRelation(0, StaticRelations.Zkouska);
                        if (zkouska <= 0)
                            Message.Error("'Zkouška' musí být vyplněná.");
                        // Measurement types are filtered by the test column on the master table of
                        // the measurement class.
                        string tablePM = Classes.GetInfo(MereniInst.CisloTridy).MasterTable + ".zkouska";
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0,
                            Relations.GetNumber(MereniInst.CisloTridy, tablePM),
                            tablePM,
                            "=",
                            zkouska);
                    }
                    break;
            }
            // Checked separately from the relation number, because static relations are identified
            // by column name.
            switch (e.RelationData.RelationColumnName)
            {
                case StaticRelations.PoradacHodnotMereni:
                    // The folder picker offers only folders of class 22664, the class whose
                    // folders hold measurement values.
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0,
                        6259,
                        "lcs.poradace.cislo_tridy",
                        "=",
                        HodnotaMereniInst.CisloTridy);
                    break;
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Načte číslo pořadače hodnot měření nastavené ve vlastnosti zkoušky.
        /// </summary>
        /// <param name="vlastnostZkousky">Vlastnost zkoušky.</param>
        /// <returns>Číslo pořadače nebo null.</returns>
        public static int? GetPoradacHodnotMereni(int vlastnostZkousky)
        {
            // A missing test property yields null without a query, so callers can tell "none" from
            // a folder number.
            if (vlastnostZkousky <= 0)
                return null;
            return SqlSelect.GetAttribute<int?>(CisloTridy, vlastnostZkousky,
                StaticRelations.PoradacHodnotMereni, Classes.AttributeTypes.atKeyMasterRelInt);
        }
        #endregion
    }
}
