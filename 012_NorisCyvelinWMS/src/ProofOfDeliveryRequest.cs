/*
 * Request body carrying a single id, which the constructor requires.
 */
namespace Noris.Cyvelin.WMS
{
    public class ProofOfDeliveryRequest
    {
        public string id { get; set; }

        public ProofOfDeliveryRequest(string id)
        {
            this.id = id;
        }
    }
}
