// Stands in for the ERP application server: its signing, time-stamping and secret storage (Noris.Srv.Cryptography); no certificate store is to be had here.
using System;
using System.Text;

namespace Noris.Srv.Cryptography
{
    /// <summary>PDF signing and checks. The stand-in has no certificate store, so signing ends with NrsException.</summary>
    public static partial class Pkcs
    {
        public partial class ParamsForSignPdf
        {
            public ParamsForSignPdf(string fileName, string certificateId, string storeName, string storeLocation)
            {
                FileName = fileName;
                CertificateId = certificateId;
                StoreName = storeName;
                StoreLocation = storeLocation;
            }

            public string FileName { get; }
            public string CertificateId { get; }
            public string StoreName { get; }
            public string StoreLocation { get; }
        }

        public partial class ParamsForFileTimeStamp
        {
            public string TsaUrl { get; set; }
            public string TsaLoginUser { get; set; }
            public string TsaLoginPassword { get; set; }
            public string CertId { get; set; }
            public string CertSl { get; set; }
            public string CertSn { get; set; }
            public int HashAlg { get; set; }
            public string Oid { get; set; }
        }

        public static void SignPdf(ParamsForSignPdf parameters) => throw NoStore(parameters.FileName);

        public static void SignPdf(string fileName) => throw NoStore(fileName);

        private static NrsException NoStore(string fileName) => new NrsException("No certificate store is available to sign " + fileName + ".");

        /// <summary>Whether the bytes are a PDF with at least one page.</summary>
        public static bool CheckContentOfPdf(byte[] content)
        {
            if (content == null || content.Length < 5) return false;
            string text = Encoding.ASCII.GetString(content);
            return text.StartsWith("%PDF-") && text.Contains("/Page");
        }
    }

    public partial class CertificateInfo
    {
        public string Id { get; set; }
        public string StoreName { get; set; }
        public string Location { get; set; }
    }

    public static partial class Certificates
    {
        public static CertificateInfo GetCertificateInfo(int recordNumber) => throw new NrsException("No certificate store is available (certificate " + recordNumber + ").");
    }

    public static partial class Crypto
    {
        /// <summary>Secrets stored by the stand-in are plain text.</summary>
        public static string Decrypt(string value) => value;
    }
}

namespace Noris.Srv.Cryptography
{
    public static partial class Pkcs
    {
        /// <summary>Time-stamps the files of a DMS document at the authority named in the parameters; the stand-in reaches none.</summary>
        public static void TimeStampEdmDocument(int recordNumber, ParamsForFileTimeStamp parameters) =>
            throw new NrsException("No time-stamp authority is reachable (" + parameters.TsaUrl + ") for document " + recordNumber + ".");
    }
}
