/*
 * Client-side SOAP proxy for an update web service. ClientUpdate sends requests for a client
 * manifest, update information, single files, plugin and client files, and localized messages, and
 * the three descriptor classes hold the replies. Each operation has a blocking form, which calls
 * Invoke and casts the first result element, and a Begin/End pair, which starts the call with
 * BeginInvoke and finishes it with EndInvoke on the returned IAsyncResult. Binary payloads travel
 * as base64 text in the XML and reach callers as byte arrays.
 */
namespace WMSDownloader.WsUpdate {
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ClientUpdateSoap", Namespace="http://elrolia.cz/webservices/")]
    public partial class ClientUpdate : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ClientUpdate() {
            // The constructor fixes the endpoint, so a caller that needs a different server must
            // assign Url after construction and before the first request.
            this.Url = "http://update-server.example/Develop42A/ClientUpdate.asmx";
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/GetClientManifestInfo", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ClientManifestDescriptor GetClientManifestInfo(string clientAuthor, string clientName) {
            // Invoke finds the proxy method by this name string and uses its SoapDocumentMethod
            // attribute to build a wrapped, literal request. Renaming the C# method without
            // changing the string breaks the call. The argument array must follow the parameter
            // order, because values are matched to parameters by position.
            object[] results = this.Invoke("GetClientManifestInfo", new object[] {
                        clientAuthor,
                        clientName});
            // Index 0 holds the deserialized return value. A SOAP fault makes Invoke throw a
            // SoapException, so this cast runs only on a normal reply.
            return ((ClientManifestDescriptor)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetClientManifestInfo(string clientAuthor, string clientName, System.AsyncCallback callback, object asyncState) {
            // BeginInvoke returns at once. The callback runs when the reply arrives, and
            // asyncState comes back unchanged through IAsyncResult.AsyncState so the caller can
            // link the reply to its request.
            return this.BeginInvoke("GetClientManifestInfo", new object[] {
                        clientAuthor,
                        clientName}, callback, asyncState);
        }

        /// <remarks/>
        public ClientManifestDescriptor EndGetClientManifestInfo(System.IAsyncResult asyncResult) {
            // EndInvoke waits for the call if it has not finished yet, and it rethrows any fault
            // or transport error that happened during the call. Each Begin call therefore needs
            // exactly one matching End call on the same IAsyncResult.
            object[] results = this.EndInvoke(asyncResult);
            // The cast type must match the return type of the synchronous method, since both read
            // the same deserialized response.
            return ((ClientManifestDescriptor)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/GetClientUpdateInfo", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ClientUpdateDescriptor GetClientUpdateInfo(string platform) {
            // Platform is the only argument, so the request wrapper holds a single child element.
            object[] results = this.Invoke("GetClientUpdateInfo", new object[] {
                        platform});
            // The descriptor carries update XML as bytes plus two arrays, Names and Modified, and
            // the caller has to interpret them.
            return ((ClientUpdateDescriptor)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetClientUpdateInfo(string platform, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetClientUpdateInfo", new object[] {
                        platform}, callback, asyncState);
        }

        /// <remarks/>
        public ClientUpdateDescriptor EndGetClientUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ClientUpdateDescriptor)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/LoadFile", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoadClientFileDescriptor LoadFile(string platform, string file, string flags) {
            // The three strings are sent as given in the order platform, file, flags. Flags is
            // also echoed back in the descriptor's Flags property.
            object[] results = this.Invoke("LoadFile", new object[] {
                        platform,
                        file,
                        flags});
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginLoadFile(string platform, string file, string flags, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadFile", new object[] {
                        platform,
                        file,
                        flags}, callback, asyncState);
        }

        /// <remarks/>
        public LoadClientFileDescriptor EndLoadFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/LoadPluginFile", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoadClientFileDescriptor LoadPluginFile(string clientAuthor, string clientName, string pluginAuthor, string pluginName, string fileName, string flags) {
            // Six arguments are sent in the order clientAuthor, clientName, pluginAuthor,
            // pluginName, fileName, flags. Swapping two strings of the same type still compiles
            // but sends the wrong values.
            object[] results = this.Invoke("LoadPluginFile", new object[] {
                        clientAuthor,
                        clientName,
                        pluginAuthor,
                        pluginName,
                        fileName,
                        flags});
            // Plugin files come back in the same LoadClientFileDescriptor shape as LoadFile and
            // LoadClientFile, so one handler can process all three replies.
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginLoadPluginFile(string clientAuthor, string clientName, string pluginAuthor, string pluginName, string fileName, string flags, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadPluginFile", new object[] {
                        clientAuthor,
                        clientName,
                        pluginAuthor,
                        pluginName,
                        fileName,
                        flags}, callback, asyncState);
        }

        /// <remarks/>
        public LoadClientFileDescriptor EndLoadPluginFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/LoadClientFile", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoadClientFileDescriptor LoadClientFile(string clientAuthor, string clientName, string fileName, string flags) {
            // This call takes the same arguments as LoadPluginFile minus the two plugin
            // identifiers.
            object[] results = this.Invoke("LoadClientFile", new object[] {
                        clientAuthor,
                        clientName,
                        fileName,
                        flags});
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginLoadClientFile(string clientAuthor, string clientName, string fileName, string flags, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LoadClientFile", new object[] {
                        clientAuthor,
                        clientName,
                        fileName,
                        flags}, callback, asyncState);
        }

        /// <remarks/>
        public LoadClientFileDescriptor EndLoadClientFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LoadClientFileDescriptor)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://elrolia.cz/webservices/GetMessages", RequestNamespace="http://elrolia.cz/webservices/", ResponseNamespace="http://elrolia.cz/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetMessages(string[] codes, string language) {
            // Codes is sent as an XML array of string elements, and language goes alongside it in
            // the same wrapper.
            object[] results = this.Invoke("GetMessages", new object[] {
                        codes,
                        language});
            // The reply array is cast directly, and nothing here checks that it has one entry per
            // requested code.
            return ((string[])(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetMessages(string[] codes, string language, System.AsyncCallback callback, object asyncState) {
            // The codes array is captured in the argument list when the call starts, so changing
            // it before the request is sent can change what gets serialized.
            return this.BeginInvoke("GetMessages", new object[] {
                        codes,
                        language}, callback, asyncState);
        }

        /// <remarks/>
        public string[] EndGetMessages(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elrolia.cz/webservices/")]
    public partial class ClientManifestDescriptor {
        /// <summary>
        /// This flag is set from the reply's WasError element. Reading Data without checking it
        /// first may mean treating an error reply as a manifest.
        /// </summary>
        private bool wasErrorField;

        /// <summary>
        /// The Data property declares base64Binary, so the serializer decodes the element text into
        /// this array.
        /// </summary>
        private byte[] dataField;

        /// <remarks/>
        public bool WasError {
            get {
                return this.wasErrorField;
            }
            set {
                this.wasErrorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data {
            get {
                // The getter returns the stored array reference, not a copy, so a caller that
                // edits it edits this descriptor.
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elrolia.cz/webservices/")]
    public partial class LoadClientFileDescriptor {
        /// <summary>
        /// This field holds the file content, decoded from base64 through the Data property's
        /// XmlElement attribute.
        /// </summary>
        private byte[] dataField;

        private string nameField;

        /// <summary>
        /// DateTime is a value type, so this field reads DateTime.MinValue until it is set,
        /// including when the reply has no Modified element.
        /// </summary>
        private System.DateTime modifiedField;

        /// <summary>
        /// Only carried here. Nothing in this class unpacks Data, so any handling that depends on
        /// this flag happens in the caller.
        /// </summary>
        private bool zipUsedField;

        /// <summary>
        /// The reply's error text is kept as plain text, separate from Data, so callers can test it
        /// before using the payload.
        /// </summary>
        private string errorMessageField;

        /// <summary>
        /// This is the flags string as returned with the file, matching the flags argument the load
        /// methods send.
        /// </summary>
        private string flagsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }

        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        /// <remarks/>
        public System.DateTime Modified {
            get {
                return this.modifiedField;
            }
            set {
                this.modifiedField = value;
            }
        }

        /// <remarks/>
        public bool ZipUsed {
            get {
                return this.zipUsedField;
            }
            set {
                this.zipUsedField = value;
            }
        }

        /// <remarks/>
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }

        /// <remarks/>
        public string Flags {
            get {
                return this.flagsField;
            }
            set {
                this.flagsField = value;
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elrolia.cz/webservices/")]
    public partial class ClientUpdateDescriptor {
        /// <summary>
        /// These are raw bytes decoded from base64. Turning them into an XML document is left to
        /// the caller.
        /// </summary>
        private byte[] xmlField;

        /// <summary>
        /// Names and Modified are separate arrays, and nothing here ties their lengths together, so
        /// a caller pairing them by index should check both lengths.
        /// </summary>
        private string[] namesField;

        /// <summary>
        /// The element type is DateTime, so each entry is a value, and unset entries read
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime[] modifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Xml {
            get {
                return this.xmlField;
            }
            set {
                this.xmlField = value;
            }
        }

        /// <remarks/>
        public string[] Names {
            get {
                return this.namesField;
            }
            set {
                this.namesField = value;
            }
        }

        /// <remarks/>
        public System.DateTime[] Modified {
            get {
                // The getter returns the stored array itself, so changes made by the caller are
                // visible through this descriptor.
                return this.modifiedField;
            }
            set {
                // The setter replaces the whole array reference, and any earlier array the caller
                // still holds stays unchanged.
                this.modifiedField = value;
            }
        }
    }
}
