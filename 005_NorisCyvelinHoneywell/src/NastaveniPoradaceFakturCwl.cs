/*
 * Service that stores the chosen invoice folder as the "poradac_faktur" attribute on the class 197
 * record numbered as the current folder. It then returns every selected record as the result.
 */
using Noris.Srv;
using Noris.Repo;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell
{
    #region NastaveniPoradaceFakturCwl Class
    /// <summary>
    ///  NLcsServiceCowley: CWLNastaveniPoradaceFaktur
    /// </summary>
    public class NastaveniPoradaceFakturCwl : NrsCowley
    {
        #region CowleyMethods
        /// <summary>
        /// Invoked once before the progress starts
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Only one folder is allowed, because the attribute is written for this.FolderNumber
            // alone.
            if (this.HasMoreFolders) Message.Error("TaldeZo000054");
        }
        #endregion

        #region CWLNastaveniPoradaceFakturCwl Methods
        public void NastaveniPoradaceFaktur()
        {
            // The parameter is nullable, so an empty choice passes null to the attribute.
            SqlSelect.SetAttribute(197, this.FolderNumber, "poradac_faktur", false,
                               Params.GetItem<int?>(0, "poradac_faktur"));
            
            // All selected records go to the result set unchanged.
            for (int rowIndex = 0; rowIndex < this.RecordNumbers.Count; rowIndex++)
                this.ResultSet.Add(this.RecordNumbers[rowIndex]);
        }
        #endregion

    } 
    #endregion

}
