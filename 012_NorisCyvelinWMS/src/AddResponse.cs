/*
 * Classes that a reply to a package add call is read into. The reply holds an overall status and
 * labels URL, plus one AddResponsePackage per sent package with its own status, carrier and
 * package ids, document URLs and a list of per-attribute errors. All lists start empty, so a reply
 * that omits them still iterates without a null check.
 */
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    public class AddResponse : BalikobotResponse
    {
        public string labels_url { get; set; }
        public string status { get; set; }
        public List<AddResponsePackage> packages { get; set; } = new List<AddResponsePackage>();
    }

    public class AddResponsePackage
    {
        public string eid { get; set; }
        /// <summary>
        /// This is non-nullable, so a package that comes back without an order number reads as 0.
        /// </summary>
        public int order_number { get; set; }
        /// <summary>
        /// Interní ID objednávky - reprezentuje zásilku
        /// </summary>
        public string carrier_id { get; set; }
        /// <summary>
        /// ID balíku
        /// </summary>
        public string package_id { get; set; }
        public string label_url { get; set; }
        public string track_url { get; set; }
        /// <summary>
        /// celni prohlaseni
        /// </summary>
        public string customs_url { get; set; }
        public string status { get; set; }
        /// <summary>
        /// chybové hlášení
        /// </summary>
        public List<AddResponsePackageError> errors { get; set; } = new List<AddResponsePackageError>();
    }
    public class AddResponsePackageError
    {
        public string type { get; set; }
        public string attribute { get; set; }
        public string message { get; set; }
    }
}
