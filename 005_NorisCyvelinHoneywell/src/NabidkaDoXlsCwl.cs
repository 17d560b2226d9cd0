/*
 * Service that allows runs only over a single record. Its `Init` rejects larger selections and
 * starts an indeterminate progress; `NabidkaDoXls` has an empty body.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell
{
    #region NabidkaDoXlsCwl Class
    /// <summary>
    ///  NLcsServiceCowley: NabidkaDoXls
    /// </summary>
    public class NabidkaDoXlsCwl : NrsCowley
    {
        const String TEMPLATEFILE = "sablona_cp.XLS";

        #region CowleyMethods
        /// <summary>
        /// Invoked once before the progress starts
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // A selection of two or more records is refused here, before any work starts.
            if (this.RecordNumbers.Count > 1) Message.Error("Funkce nemůže být spuštěna pro více záznamů součastně.");
            this.Progress.Init();
        }
        #endregion

        #region NabidkaDoXlsCwl Methods
        public void NabidkaDoXls()
        {
        }

        #endregion

    } 
    #endregion

}
