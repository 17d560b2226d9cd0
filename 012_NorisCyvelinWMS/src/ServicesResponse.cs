/*
 * Class that a reply listing service types is read into. Each entry pairs a service_type code with
 * a name, alongside status and message fields; the list starts empty.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class ServicesResponse
    {
        public string status { get; set; }
        public string status_message { get; set; }
        public string message { get; set; }
        public List<ServiceResponse> service_types { get; set; } = new List<ServiceResponse>();
    }
    public class ServiceResponse
    {
        public string service_type { get; set; }
        public string name { get; set; }
    }
}
