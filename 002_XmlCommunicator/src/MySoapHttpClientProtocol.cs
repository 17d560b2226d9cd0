using System.Net;
using System.Web.Services.Protocols;
using System.ComponentModel;

namespace XmlCommunicator
{
    /// <summary>
    /// Modified SoapHttpClientProtocol with a static member to set Keep-Alive and a fixed TimeOut.
    /// </summary>
    [DesignerCategory("Code")]
    public class MySoapHttpClientProtocol : SoapHttpClientProtocol
    {
        /// <summary>
        /// Keep-Alive value used for requests. TimeOut is always 600000 (10 minutes).
        /// </summary>
        public static bool KeepAlive = false;

        /// <summary>
        /// Returns modified request.
        /// </summary>
        /// <param name="uri">uri of the connection.</param>
        /// <returns>WebRequest.</returns>
        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            HttpWebRequest req = (HttpWebRequest) base.GetWebRequest(uri);
            // The static field is read for every new request, so changing it affects every proxy
            // instance and every later call.
            req.KeepAlive = KeepAlive;
            // The value is in milliseconds: 600000 is ten minutes, for long server-side XML
            // processing.
            req.Timeout = 600000;
            return req;
        }
    }
}
