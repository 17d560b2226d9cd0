using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Service Options Type.
    /// </summary>
    public class ServiceOptionType
    {
        /// <summary>
        /// Service type.
        /// </summary>
        public string service_type { get; set; }

        /// <summary>
        /// Service type name.
        /// </summary>
        public string service_type_name { get; set; }

        /// <summary>
        /// List of Services.
        /// </summary>
        public List<ServiceOption> services { get; set; } = new List<ServiceOption>();
    }

    /// <summary>
    /// Service Option
    /// </summary>
    public class ServiceOption
    {
        /// <summary>
        /// Code.
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        public string name { get; set; }
    }


    /// <summary>
    /// Response object
    /// </summary>
    public class ManipulationUnitsResponse
    {
        /// <summary>
        /// Service type.
        /// </summary>
        public string service_type { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Status message.
        /// </summary>
        public string status_message { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// List of Services.
        /// </summary>
        public List<ManipulationUnitResponse> units { get; set; } = new List<ManipulationUnitResponse>();
    }

    /// <summary>
    /// Manipulation Unit.
    /// </summary>
    public class ManipulationUnitResponse
    {
        /// <summary>
        /// Code.
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>
    /// BalíkobotResponse
    /// </summary>
    public class BalikobotResponse
    {
        /// <summary>
        /// 200 OK, operace proběhla v pořádku.
        /// 208 položka s doloženým ID již existuje. Data, která jsou navrácena, patří k původnímu záznamu.
        /// 400 operace neproběhla v pořádku, zkontrolujte konkrétní data.
        /// 403 dopravce není pro použité klíče aktivovaný.
        /// 404 zásilka neexistuje, nebo již byla zpracována.
        /// 406 nedorazila žádná data ke zpracování nebo nemůžou být akceptována.
        /// 409 konfigurační soubor daného dopravce nebo profil není vyplněn/ konflikt mezi přijatými daty u zásilky
        /// 413 špatný formát dat.
        /// 423 tato funkce je dostupná jen pro "živé klíče".
        /// 501 technologie toho dopravce ještě není implementována, pro bližší informace sledujte web www.balikobot.cz.
        /// 503 technologie dopravce není dostupná, požadavek bude vyřízen později.
        /// </summary>
        public static string GetReturnCodeText(string returnCode)
        {
            // Unknown codes fall through the switch and keep this default text, which echoes the
            // raw code back so it still shows in the message. A null code gives an empty quote.
            string txt = "Neznámý návratový kód '" + returnCode + "'.";

            // Codes are compared as strings, so the caller must pass the bare status text, such as
            // "400", with no spaces or other number formatting.
            switch (returnCode)
            {
                case "200":
                    txt = "OK, operace proběhla v pořádku.";
                    break;

                // A 208 is not an error. The data returned belongs to the record that already
                // exists under the same ID, so callers may treat it like a 200.
                case "208":
                    txt = "položka s doloženým ID již existuje. Data, která jsou navrácena, patří k původnímu záznamu.";
                    break;

                case "400":
                    txt = "operace neproběhla v pořádku, zkontrolujte konkrétní data.";
                    break;

                case "403":
                    txt = "dopravce není pro použité klíče aktivovaný.";
                    break;

                case "404":
                    txt = "zásilka neexistuje, nebo již byla zpracována.";
                    break;

                case "406":
                    txt = "nedorazila žádná data ke zpracování nebo nemůžou být akceptována.";
                    break;

                case "409":
                    txt = "konfigurační soubor daného dopravce nebo profil není vyplněn/ konflikt mezi přijatými daty u zásilky";
                    break;

                case "413":
                    txt = "špatný formát dat.";
                    break;

                case "423":
                    txt = "tato funkce je dostupná jen pro 'živé klíče'.";
                    break;

                case "501":
                    txt = "technologie toho dopravce ještě není implementována, pro bližší informace sledujte web www.balikobot.cz.";
                    break;

                // A 503 means the request is deferred rather than rejected, so a caller should not
                // treat it as a final failure.
                case "503":
                    txt = "technologie dopravce není dostupná, požadavek bude vyřízen později.";
                    break;
            }

            // The result is always non-null, even for an empty or unknown code.
            return txt;
        }
    }
}
