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
    /// Podmínka měření
    /// </summary>
    public class PodminkaMereniInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Číslo třídy
        /// </summary>
        public const int CisloTridy = 22545;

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
