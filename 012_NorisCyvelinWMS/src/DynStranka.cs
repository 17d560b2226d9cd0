using Noris.Srv;

namespace Noris.Cyvelin.WMS {
    /// <summary>
    /// The page of a Cowley run from a browse: it opens over the Cowley's class and folder. Nothing
    /// else in the code tells what the page shows.
    /// </summary>
    class DynStranka : NrsDynamicPage {
        public DynStranka(NrsCowley owner)
            : base(new Noris.Kernel.OpenBrowseData(owner.ClassNumber, owner.FolderNumber)) {
        }
    }
}
