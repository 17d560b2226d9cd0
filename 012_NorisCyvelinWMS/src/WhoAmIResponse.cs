/*
 * Class that a reply describing the calling account is read into. It holds the account's contact
 * details and address, whether it is a live account, status fields and a carrier list of
 * InfoCarrierResponse entries. account stays null until deserialization fills it, live_account
 * reads false when absent, and the carrier list starts empty.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class WhoAmIResponse
    {
        public WhoAmIResponseAccount account { get; set; }
        public bool live_account { get; set; }
        public string status { get; set; }
        public string status_message { get; set; }
        public List<InfoCarrierResponse> carriers { get; set; } = new List<InfoCarrierResponse>();
    }
    public class WhoAmIResponseAccount
    {
        public string name { get; set; }
        public string contact_person { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string email { get; set; }
        public string url { get; set; }
        public string phone { get; set; }
    }
}
