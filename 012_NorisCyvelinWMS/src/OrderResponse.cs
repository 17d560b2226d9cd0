/*
 * Class that a reply to an order call is read into. It holds the order id, URLs of the order file,
 * handover document and labels, and a status with its message.
 */
namespace Noris.Cyvelin.WMS
{
    public class OrderResponse : BalikobotResponse
    {
        /// <summary>
        /// Interní ID objednávky
        /// </summary>
        public string order_id { get; set; }
        public string file_url { get; set; }
        public string handover_url { get; set; }
        public string labels_url { get; set; }
        public string status { get; set; }
        public string status_message { get; set; }
    }
}
