/*
 * Class that a reply is read into, with one entry per package giving its carrier id, a status and
 * the URL of its delivery proof file. The list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// /packagesProofOfDeliveryFile
    /// </summary>
    public class ProofOfDeliveryResponse : BalikobotResponse
    {
        public List<ProofOfDeliveryPackage> packages { get; set; } = new List<ProofOfDeliveryPackage>();
    }

    public class ProofOfDeliveryPackage
    {
        public string carrier_id { get; set; }
        public string status { get; set; }
        public string file_url { get; set; }
    }
}
