/*
 * Client proxy for a SOAP web service with four operations: LogOn, ProcessXml, LogOff and
 * KeepAlive. Each operation has a blocking method plus a Begin/End pair for asynchronous use.
 * Every call goes through the inherited Invoke or BeginInvoke, so each HTTP request gets the
 * Keep-Alive flag and the fixed 600000 ms timeout from MySoapHttpClientProtocol. LogOn takes
 * profile, user, password, language and options, while the other three operations take a
 * sessionToken. Every operation returns a single string.
 */
namespace XmlCommunicator.WsServiceGate {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategory("code")]
    [WebServiceBindingAttribute(Name="ServiceGateSoap", Namespace="http://elrolia.cz/webservices/")]
    public class ServiceGate : MySoapHttpClientProtocol {
        
        /// <remarks/>
        public ServiceGate() {
            // Sets the default endpoint. Callers can set Url before any call to point the proxy at
            // another server.
            this.Url = "http://erp-server.example/app/servicegate.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/LogOn", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LogOn(string profile, string username, string password, string language, string options) {
            // Invoke finds the web method by this name among the methods carrying
            // SoapDocumentMethodAttribute, so the string must match the C# method name. The array
            // must keep the parameter order, because each value is written as the wrapped element
            // at its position.
            object[] results = this.Invoke("LogOn", new object[] {
                        profile,
                        username,
                        password,
                        language,
                        options});
            // Element 0 holds the operation's return value. A null result stays null, and a value
            // that is not a string makes the cast throw.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogOn(string profile, string username, string password, string language, string options, System.AsyncCallback callback, object asyncState) {
            // Sends the same wrapped request without blocking. The callback runs when the call
            // completes, and asyncState is handed back through the returned IAsyncResult.
            return this.BeginInvoke("LogOn", new object[] {
                        profile,
                        username,
                        password,
                        language,
                        options}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndLogOn(System.IAsyncResult asyncResult) {
            // Takes the IAsyncResult returned by BeginLogOn. It blocks until the response arrives
            // and rethrows any fault raised by the call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/ProcessXml", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ProcessXml(string sessionToken, string inputXml) {
            // The XML document travels as a string parameter, so the serializer escapes it inside
            // the SOAP body rather than embedding it as markup.
            object[] results = this.Invoke("ProcessXml", new object[] {
                        sessionToken,
                        inputXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginProcessXml(string sessionToken, string inputXml, System.AsyncCallback callback, object asyncState) {
            // Pass the result to EndProcessXml to get the response string or any exception from
            // the call.
            return this.BeginInvoke("ProcessXml", new object[] {
                        sessionToken,
                        inputXml}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndProcessXml(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/LogOff", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LogOff(string sessionToken) {
            // Takes the same sessionToken that ProcessXml and KeepAlive take.
            object[] results = this.Invoke("LogOff", new object[] {
                        sessionToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogOff(string sessionToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LogOff", new object[] {
                        sessionToken}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndLogOff(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/KeepAlive", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string KeepAlive(string sessionToken) {
            // A separate SOAP operation that takes the session token. It is unrelated to the
            // static KeepAlive field, which controls HTTP connection reuse for every request.
            object[] results = this.Invoke("KeepAlive", new object[] {
                        sessionToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginKeepAlive(string sessionToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("KeepAlive", new object[] {
                        sessionToken}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndKeepAlive(System.IAsyncResult asyncResult) {
            // Must be given the IAsyncResult returned by BeginKeepAlive on this same proxy
            // instance.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
