using System.Linq;
using Noris.Repo;
using Noris.Srv;
using Noris.Srv.Cryptography;

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        /// <summary>Values of the host's custom configuration (major key, minor key) read as the callers need them.</summary>
        public static partial class CustomConfig
        {
            /// <summary>"A", "1" or "true" reads as true; a missing key as defaultValue.</summary>
            public static bool GetItemBool(string majorKey, string minorKey, bool defaultValue)
            {
                string value = Noris.LCS.Helios.CustomConfig.GetStringValue(majorKey, minorKey, null);
                if (string.IsNullOrWhiteSpace(value)) return defaultValue;
                value = value.Trim().ToUpperInvariant();
                return value == "A" || value == "1" || value == "TRUE";
            }

            /// <summary>The numbers of a comma- or semicolon-separated value; empty when the key is missing.</summary>
            public static Int32Array GetItemInt32Array(string majorKey, string minorKey)
            {
                string value = Noris.LCS.Helios.CustomConfig.GetStringValue(majorKey, minorKey, "");
                return new Int32Array(value.Split(',', ';').Select(v => v.Trim()).Where(v => v.Length > 0).Select(int.Parse));
            }
        }

        /// <summary>
        /// Time-stamps the files of the DMS document when its folder is among allowedFolders (all
        /// folders when none are given), at the authority that the folder's configuration names.
        /// </summary>
        public static void TimeStampEdmFiles(int recordNumber, NrsCowley cowley, Int32Array allowedFolders)
        {
            int folderNumber = SqlSelect.GetFolderNumber(recordNumber);
            if (allowedFolders != null && allowedFolders.Count > 0 && !allowedFolders.Contains(folderNumber)) return;
            InstanceConfiguration config = Folders.GetConfiguration(folderNumber);
            Pkcs.ParamsForFileTimeStamp parameters = new Pkcs.ParamsForFileTimeStamp
            {
                TsaUrl = config.GetItem("tsa_sever_url", string.Empty),
                TsaLoginUser = config.GetItem("tsa_login", string.Empty),
                TsaLoginPassword = Crypto.Decrypt(config.GetItem("tsa_password", string.Empty)),
                HashAlg = config.GetItem("hash_alg", 1),
                Oid = config.GetItem("policy_oid", string.Empty)
            };
            Pkcs.TimeStampEdmDocument(recordNumber, parameters);
        }
    }
}
