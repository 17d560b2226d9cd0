/*
 * Class that a reply listing carriers is read into, each carrier with a name, slug and endpoint,
 * plus status fields. WhoAmIResponse reuses InfoCarrierResponse for its own carrier list.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class InfoCarriersResponse
    {
        public string status { get; set; }
        public string status_message { get; set; }
        public List<InfoCarrierResponse> carriers { get; set; } = new List<InfoCarrierResponse>();

    }

    public class InfoCarrierResponse
    {
        public string name { get; set; }
        public string slug { get; set; }
        public string endpoint { get; set; }
        
    }
}
