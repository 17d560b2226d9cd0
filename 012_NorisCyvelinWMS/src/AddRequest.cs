using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Request body that sends one or more packages; each package's eid ties it to the response
    /// entry.
    /// </summary>
    public class AddRequest
    {
        public List<AddRequestPackage> packages { get; set; } = new List<AddRequestPackage>();
    }
    public class AddRequestPackage
    {
        /// <summary>
        /// Povinný - interní id polozky
        /// </summary>
        public string eid { get; set; }
        /// <summary>
        /// Povinný - doporučeno, jako minimum se doporučuje posílat: jméno, ulice, město, psč
        /// </summary>
        public string rec_name { get; set; }
        public string rec_firm { get; set; }
        public string rec_phone { get; set; }
        public string rec_email { get; set; }
        /// <summary>
        /// Povinný - doporučeno, jako minimum se doporučuje posílat: jméno, ulice, město, psč
        /// </summary>
        public string rec_street { get; set; }
        /// <summary>
        /// Povinný - doporučeno, jako minimum se doporučuje posílat: jméno, ulice, město, psč
        /// </summary>
        public string rec_city { get; set; }
        /// <summary>
        /// Povinný - doporučeno, jako minimum se doporučuje posílat: jméno, ulice, město, psč
        /// </summary>
        public string rec_zip { get; set; }
        /// <summary>
        /// Povinný - doporučeno, jako minimum se doporučuje posílat: jméno, ulice, město, psč
        /// </summary>
        public string rec_country { get; set; }
        /// <summary>
        /// The nullable fields are left empty when not needed.
        /// </summary>
        public decimal? price { get; set; }
        public decimal? cod_price { get; set; }
        public string cod_currency { get; set; }
        public string ins_currency { get; set; }
        public string service_type { get; set; }
        /// <summary>
        /// Povinný - váha v kg
        /// </summary>
        public decimal? weight { get; set; }
        /// <summary>
        /// Nullable so that it can be left empty.
        /// </summary>
        public int? order_number { get; set; }
        /// <summary>
        /// Variabilní symbol
        /// </summary>
        public string vs { get; set; }
        public string real_order_id { get; set; }
        /// <summary>
        /// Délka v centimetrech
        /// </summary>
        public decimal? length { get; set; }
        /// <summary>
        /// Výška v centimetrech
        /// </summary>
        public decimal? height { get; set; }
        /// <summary>
        /// Šířka v centimetrech
        /// </summary>
        public decimal? width { get; set; }
        public string services { get; set; }
        public string reference { get; set; }
        public string content { get; set; }
        public string branch_id { get; set; }
        public string volume { get; set; }
        /// <summary>
        /// Nepovinný parametr, který specifikuje MU balíku a odesílací technologii - jaký typ palet chcete podat.
        /// 
        /// [ NO_MU | EU_MU | IND_MU | IND_MU_PODL | IND_MU_SYS_STO | NON_REFUND | COMBI | REFUND | CHEMIE_MU | HEAVY_MU | HEAVY_MU_PODL ]
        /// </summary>
        public string mu_type { get; set; }
        /// <summary>
        /// Dates and times are sent as strings, so their format is up to the caller.
        /// </summary>
        public string pickup_date { get; set; }
        public string delivery_date { get; set; }
        public string delivery_time_from { get; set; }
        public string delivery_time_to { get; set; }
        public string generate_invoice { get; set; }
        /// <summary>
        /// "1" asks for the full error list, which AddResponsePackage.errors receives.
        /// </summary>
        public string return_full_errors { get; set; } = "1";
    }
}
