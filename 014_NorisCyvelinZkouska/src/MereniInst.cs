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
    /// Měření
    /// </summary>
    public class MereniInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Číslo třídy
        /// </summary>
        public const int CisloTridy = 22544;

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
            /// Povoleno obsah pro skupinu
            /// </summary>
            public const string PovolenoObj = "povoleno_obj";

            // SYSTEM ===============================================

            /// <summary>
            /// Systémové
            /// </summary>
            /// <remarks>
            /// <para>
            /// cislo_subjektu: _SYSTEM_ (Číslo subjektu) RecordNumber
            /// </para> 
            /// <para>
            /// reference_subjektu: _SYSTEM_ (Reference subjektu) Reference
            /// </para> 
            /// <para>
            /// nazev_subjektu: _SYSTEM_ (Název subjektu) Name
            /// </para> 
            /// <para>
            /// record_period: _SYSTEM_ (__rec_fyper__) ObdobiRoku
            /// </para> 
            /// <para>
            /// cislo_poradace: _SYSTEM_ (Číslo pořadače) Pořadač- VCETNE BUTTNU, Uloz v poradaci, Uloz v poradaci a dalsi, ... tedy celkove <CHECKIN> <CHECKOUT_RECORD> <LOAD> <SAVE> <SAVE_AND_NEW> <TO_ARCHIVATE> <UNLOCK> 
            /// <para>
            /// datum_vzniku: _SYSTEM_ (Datum vzniku) DatumVzniku
            /// </para>
            /// <para>
            /// last_update: _SYSTEM_ (Aktualizováno) LastUpdate
            /// </para>
            /// </remarks>
            public class System
            {
                /// <summary>
                /// Číslo subjektu
                /// </summary>
                /// <remarks>
                /// Position: 3
                /// </remarks>
                public const String CisloSubjektu = "cislo_subjektu";

                /// <summary>
                /// Reference subjektu
                /// </summary>
                /// <remarks>
                /// Position: 4
                /// </remarks>
                public const String ReferenceSubjektu = "reference_subjektu";

                /// <summary>
                /// Název subjektu
                /// </summary>
                /// <remarks>
                /// Position: 5
                /// </remarks>
                public const String NazevSubjektu = "nazev_subjektu";

                /// <summary>
                /// Období
                /// </summary>
                /// <remarks>
                /// Position: 13
                /// </remarks>
                public const String Obdobi = "record_period";

                /// <summary>
                /// Pořadač
                /// </summary>
                /// <remarks>
                /// Position: 18
                /// </remarks>
                public const String Poradac = "cislo_poradace";

                /// <summary>
                /// Datum vzniku
                /// </summary>
                /// <remarks>
                /// Position: 23
                /// </remarks>
                public const String DatumVzniku = "datum_vzniku";

                /// <summary>
                /// Poslední změna
                /// </summary>
                /// <remarks>
                /// Position: 24
                /// </remarks>
                public const String DatumAktualizace = "last_update";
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
        }
        #endregion
    }
}
