/*
 * Defines two request bodies, OrderRequest and DropRequest, each carrying a package_ids list that
 * starts empty rather than null.
 */
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base;
using System.Collections.Generic;
using System.Net.Http;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.WMS
{
    public class OrderRequest
    {
        public List<string> package_ids { get; set; } = new List<string>();
    }

    public class DropRequest
    {
        public List<string> package_ids { get; set; } = new List<string>();
    }

}
