/*
 * A class extender that keeps a weak reference to the NrsInstance passed to Register. It also
 * publishes the UDA attribute names cetnost_mereni and rychle_uvolneni as constants that other
 * code can use instead of string literals.
 */
using System;

using Noris.LCS.Base;
using Noris.Srv;
using static Noris.Repo.Classes;
using static Noris.Repo.Functions;
using static Noris.Repo.Attributes;
using Noris.Cyvelin.Srv.Extensions;


namespace Noris.Cyvelin.Torrador
{
    public class ConstrElementCE : INrsClassExtender, IClassExtenderBase
    {
        /// <summary>
        /// Holding the instance weakly means the extender does not keep it alive. Once the instance
        /// has been collected, Inst yields null.
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        #region Properties

        private NrsInstance Inst
		{
			get
			{
				NrsInstance inst;
				return (this._InstWeakReference.TryGetTarget(out inst) ? inst : null);
			}
		}

        #endregion Properties

        #region Public Methods

        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			NrsInstance instance = sender as NrsInstance;
			if (instance != null)
			{
				this._InstWeakReference = new WeakReference<NrsInstance>(instance);
			}
		}
		#endregion Public Methods

        #region Nested Types

        public class Attributes
        {
            public class UDA
            {
                public const string CetnostMereni = "cetnost_mereni";
                public const string RychleUvolneni = "rychle_uvolneni";
            }
        }

        #endregion
    }
}
