/*
 * A class extender that remembers the NrsInstance it extends through a weak reference set in
 * Register. It also exposes the number of the AtestRem master UDA dynamic relation as a constant.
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
    public class CustomerOrderCE : INrsClassExtender, IClassExtenderBase
    {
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

        /// <summary>
        /// Senders that are not an NrsInstance are ignored, and the weak reference is left unset.
        /// </summary>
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
        public class DynamicRelations
        {
            public class Master
            {
                public class UDA
                {
                    public const int AtestRem = 25082;
                }
            }
        }
        #endregion
    }
}
