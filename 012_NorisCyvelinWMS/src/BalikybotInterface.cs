/*
 * Request bodies that hold just a list of package ids or of carrier ids, each starting empty, not
 * null.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class RequestPackageList
    {
        public List<string> package_ids { get; set; } = new List<string>();
    }

    public class RequestCarrierList
    {
        public List<string> carrier_ids { get; set; } = new List<string>();
    }
}
