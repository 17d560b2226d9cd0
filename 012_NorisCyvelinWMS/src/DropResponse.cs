/*
 * Class that a reply to a package drop is read into. It holds an overall status, one entry per
 * package with its own status, and a separate error list whose entries name a package id, a status
 * and a message. Both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class DropResponse : BalikobotResponse
    {
        public string status { get; set; }
        public List<DropResponsePackage> packages { get; set; } = new List<DropResponsePackage>();
        public List<DropResponseError> errors { get; set; } = new List<DropResponseError>();
    }
    public class DropResponsePackage
    {
        public string package_id { get; set; }
        public string status { get; set; }
    }

    public class DropResponseError
    {
        public string package_id { get; set; }
        public string status { get; set; }
        public string status_message { get; set; }
    }
}
