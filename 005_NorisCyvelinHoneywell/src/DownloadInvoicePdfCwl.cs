/*
 * Remote function that returns an issued invoice's stored PDF as Base64. CheckParams requires
 * InvoiceNumber. DownloadInvoicePdf finds the external file linked to the invoice through relation
 * 10881, optionally narrowed by customer reference. It reports the result and hands the first hit
 * to _DownloadPDFDokumentu, which fills a one-row OutputParams.
 */
using System;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using DbParameter = Noris.Srv.DbParameter;

namespace Noris.Cyvelin.Honeywell
{
    internal class DownloadInvoicePdfCwl : NrsCowley
    {
        /// <summary>
        /// Metoda Download
        /// </summary>
        public void DownloadInvoicePdf()
        {
            string sInvoiceNumber = Params.GetItemString(0, "InvoiceNumber");
            string sCustomerNumber = Params.GetItemString(0, "CustomerNumber");

            string sqlsel = $@"SELECT es.cislo_subjektu, o.reference_subjektu 
FROM lcs.externi_soubor es
JOIN lcs.vztahysubjektu vs on vs.cislo_vztahu = 10881 and vs.cislo_vztaz_subjektu = es.cislo_subjektu
JOIN lcs.faktura_vydana_hlavicka fv on fv.cislo_subjektu = vs.cislo_subjektu
JOIN lcs.organizace o on o.cislo_subjektu = fv.organizace
WHERE fv.nazev_subjektu = {Format.ToSql(sInvoiceNumber)}";

            if (!string.IsNullOrWhiteSpace(sCustomerNumber))
                sqlsel += $@" and o.reference_subjektu = {Format.ToSql(sCustomerNumber)}";

            // The same text serves both outcomes: "PDF found for invoice No. X and customer No.
            // Y." on success, and "No PDF found for invoice No. X." when nothing matches and no
            // customer was given.
            string sMessage = $"PDF found for invoice No. {sInvoiceNumber}";
            if (!string.IsNullOrWhiteSpace(sCustomerNumber))
                sMessage += $" and customer No. {sCustomerNumber}";
            sMessage += ".";

            Noris.Srv.Datastore ds = VD.VD.SqlSelect_CreateDatastore(sqlsel);
            int cnt = ds.Retrieve();
            if (cnt == 0)
            {
                Message.Error($"No {sMessage}");
            }
            else
            {
                // With several matches only the first row is used; the query has no ORDER BY, so
                // which one is not fixed.
                int externiSoubor = ds.GetItemInt32(0, "cislo_subjektu");
                // CustomerNumber in the output is the reference read from the database, so it is
                // filled even when the caller gave none.
                string sCustomerNum = ds.GetItemString(0, "reference_subjektu");

                Message.InfoWithContext(145, 0, externiSoubor, sMessage);

                _DownloadPDFDokumentu(sInvoiceNumber, sCustomerNum, externiSoubor);
            }
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Params.GetItemString(0, "InvoiceNumber")))
                Message.Error("Invoice number is mandaory parametre."); 
        }

        protected void _DownloadPDFDokumentu(string InvoiceNumber, string CustomerNumber, int externiSoubor)
        {
            Noris.Srv.ExternalDocumentItem item = Noris.Srv.ExternalDocument.GetContent(externiSoubor);
            string file64 = Convert.ToBase64String(item.Content);
            OutputParams = VD.VD.DataStore_CreateDatastore("InvoiceNumber,string,CustomerNumber,string,PDFinBase64,string");
            OutputParams.InsertRow();
            OutputParams.SetItem(0, "InvoiceNumber", InvoiceNumber);
            OutputParams.SetItem(0, "CustomerNumber", CustomerNumber);
            OutputParams.SetItem(0, "PDFinBase64", file64);
        }
    }
}
