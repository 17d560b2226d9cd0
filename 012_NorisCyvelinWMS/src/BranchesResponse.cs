/*
 * Class that a reply listing branches for one service type is read into. It holds status and
 * message fields at the top and one BrancheResponse per branch, giving its ids, name, address and
 * type. The branch list starts empty, so a reply without it yields zero branches.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class BranchesResponse
    {
        public string service_type { get; set; }
        public string status { get; set; }
        public string status_message { get; set; }
        public string message { get; set; }
        public List<BrancheResponse> branches { get; set; } = new List<BrancheResponse>();
    }
    public class BrancheResponse
    {
        public string id { get; set; }
        public string branch_uid { get; set; }
        public string branch_id { get; set; }
        public string name { get; set; }
        public string city { get; set; }
        public string street { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string type { get; set; }
    }
}
