/*
 * Class that a reply is read into, with one tracking entry per package giving its carrier id, a
 * status, a status id and its text. The list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class TrackstatusResponse : BalikobotResponse
    {
        public List<TrackstatusPackage> packages { get; set; } = new List<TrackstatusPackage>();
    }
    public class TrackstatusPackage
    {
        public string carrier_id { get; set; }
        public string status { get; set; }
        public string status_id { get; set; }
        public string status_text { get; set; }
    }
}
