// Stands in for the ERP application server: the function of its repository that 013 runs on each packed issue document (class 211, "B10243").
using NorisHost;
using Noris.Srv;

namespace Noris.LCS.Base
{
    /// <summary>
    /// The repository function B10243 of issue documents. The sources hold only its name: the
    /// stand-in notes each run, with the record and folder, in NorisHost.Database.Changes.
    /// </summary>
    public partial class RepositoryFunctionB10243Cwl : NrsCowley
    {
        public void B10243()
        {
            foreach (int record in RecordNumbers)
                Database.Changes.Add("B10243 " + ClassNumber + ":" + record + " in folder " + FolderNumber);
        }
    }
}
