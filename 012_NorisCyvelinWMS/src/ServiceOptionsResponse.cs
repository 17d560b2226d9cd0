/*
 * Class that a reply is read into, with status and message fields and a list of ServiceOptionType
 * entries that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class ServiceOptionsResponse
    {
        public string status { get; set; }
        public string status_message { get; set; }
        public string message { get; set; }
        public List<ServiceOptionType> service_types { get; set; } = new List<ServiceOptionType>();
    }
}
