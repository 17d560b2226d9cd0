/*
 * A SOAP client proxy for one web-service operation, GetInfo, which sends two strings and returns
 * a string. The synchronous call and the Begin/End pair each pass the operation name and the two
 * arguments, in order, to the inherited invoke methods. Each takes the first returned object as
 * the string result.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace XmlCommunicator.WsData {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DataSoap", Namespace="http://elrolia.cz/webservices/")]
    public class Data : MySoapHttpClientProtocol {
        
        public Data() {
            // Sets the default endpoint address; Url can be changed before a call to target
            // another server.
            this.Url = "http://erp-server.example/erp/data.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/GetInfo", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetInfo(string myCode, string myValue) {
            object[] results = this.Invoke("GetInfo", new object[] {
                        myCode,
                        myValue});
            // The cast throws InvalidCastException if the first result is not a string.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetInfo(string myCode, string myValue, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetInfo", new object[] {
                        myCode,
                        myValue}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetInfo(System.IAsyncResult asyncResult) {
            // asyncResult must be the object that BeginGetInfo returned.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
