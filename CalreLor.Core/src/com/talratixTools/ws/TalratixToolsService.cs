/*
 * Calls six operations of a second SOAP service by name, plus an event-based asynchronous form of
 * the article search. The synchronous methods pack their arguments in parameter order into Invoke
 * and unpack the response array by position, either as a return value or into out parameters. The
 * asynchronous search hands InvokeAsync a callback created on its first use; when the call
 * finishes, the callback wraps the raw results in search_articles_v10CompletedEventArgs and raises
 * search_articles_v10Completed. configMapEntry and articleList carry the service's XML namespace
 * so their elements are read from the responses.
 */
namespace CalreLor.Core.com.talratixTools.ws {
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the tools service, at the address in Properties.Settings.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ToolsServiceObj", Namespace = TalratixToolsService.Ns)]
    public partial class TalratixToolsService : SoapHttpClientProtocol {

        /// <summary>
        /// Namespace shared by the binding, every operation and the result types; it has to equal
        /// the service's namespace for elements to match.
        /// </summary>
        internal const string Ns = "urn:ServicePortal:ToolsService";

        /// <summary>
        /// Created on the first asynchronous search and reused afterwards, so later calls do not
        /// build a new callback.
        /// </summary>
        private SendOrPostCallback search_articles_v10OperationCompleted;

        public TalratixToolsService() {
            // The address is read from the application settings when the client is constructed;
            // setting Url afterwards redirects later calls on this instance.
            this.Url = global::CalreLor.Core.Properties.Settings.Default.CalreLor_Core_com_talratixTools_ws_TalratixToolsService;
        }

        /// <summary>
        /// Raised for each asynchronous search that finishes, fails or is cancelled; handlers read
        /// the result through the articles property, which rethrows the call's error.
        /// </summary>
        public event search_articles_v10CompletedEventHandler search_articles_v10Completed;

        /// <summary>
        /// The single result element of the response is returned as a string.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public string register_existing_user_v10(string user_name, string password, string tool_name) {
            // Index 0 of Invoke's array is the text of the result element.
            return (string)this.Invoke("register_existing_user_v10", new object[] { user_name, password, tool_name })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public string register_new_user_v10(bool female, string first_name, string last_name, string country, string email, string password, string tool_name, string tool_version) {
            // Arguments go out in exactly this order as elements named after the parameters;
            // female is written as an XML boolean.
            return (string)this.Invoke("register_new_user_v10", new object[] { female, first_name, last_name, country, email, password, tool_name, tool_version })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public string reset_password_v10(string tool_name, string tool_version, string email) {
            // Here the tool name and version come before the email, unlike the registration calls,
            // where they come last.
            return (string)this.Invoke("reset_password_v10", new object[] { tool_name, tool_version, email })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void get_tool_config_v10(string tool_name, string tool_version, string install_id, out string terms_of_use, out string eula, out string language, out string name, out configMapEntry[] config_map) {
            // The response array holds the outputs in their declared order, so index 0 is
            // terms_of_use and index 4 the array of key/value configuration entries.
            object[] results = this.Invoke("get_tool_config_v10", new object[] { tool_name, tool_version, install_id });
            terms_of_use = (string)results[0];
            eula = (string)results[1];
            language = (string)results[2];
            name = (string)results[3];
            config_map = (configMapEntry[])results[4];
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void get_anonymous_tool_config_v10(string tool_name, string tool_version, string country, string user_language, out string terms_of_use, out string eula, out string language, out string name, out configMapEntry[] config_map) {
            // The same five outputs as get_tool_config_v10, but the request carries a country and
            // the user's language instead of an install id.
            object[] results = this.Invoke("get_anonymous_tool_config_v10", new object[] { tool_name, tool_version, country, user_language });
            terms_of_use = (string)results[0];
            eula = (string)results[1];
            language = (string)results[2];
            name = (string)results[3];
            config_map = (configMapEntry[])results[4];
        }

        /// <summary>
        /// The XmlIgnore flags follow the XmlSerializer Specified pattern: when offsetSpecified is
        /// false the offset element is left out of the request, and likewise for limit; offset 20
        /// with offsetSpecified true and limitSpecified false sends an offset of 20 and no limit.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("articles")]
        public articleList search_articles_v10(string tool_name, string tool_version, string install_id, string search_text, int offset, [XmlIgnore] bool offsetSpecified, int limit, [XmlIgnore] bool limitSpecified) {
            // The array holds the flags too, in the same positions as their parameters; index 0 of
            // the response is the articles element.
            return (articleList)this.Invoke("search_articles_v10", new object[] { tool_name, tool_version, install_id, search_text, offset, offsetSpecified, limit, limitSpecified })[0];
        }

        public void search_articles_v10Async(string tool_name, string tool_version, string install_id, string search_text, int offset, bool offsetSpecified, int limit, bool limitSpecified, object userState) {
            if (this.search_articles_v10OperationCompleted == null)
                this.search_articles_v10OperationCompleted = new SendOrPostCallback(this.Onsearch_articles_v10OperationCompleted);
            // Same argument array as the synchronous call; userState comes back in the event args
            // and identifies the call to CancelAsync.
            this.InvokeAsync("search_articles_v10", new object[] { tool_name, tool_version, install_id, search_text, offset, offsetSpecified, limit, limitSpecified }, this.search_articles_v10OperationCompleted, userState);
        }

        private void Onsearch_articles_v10OperationCompleted(object arg) {
            // With no handler attached the finished result is dropped; otherwise the base class's
            // results, error, cancel flag and user state are passed on unchanged.
            if (this.search_articles_v10Completed != null) {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.search_articles_v10Completed(this, new search_articles_v10CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Cancels the pending asynchronous call started with the same userState; its completion
        /// then reports it as cancelled.
        /// </summary>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    [XmlType(Namespace = TalratixToolsService.Ns)]
    public partial class configMapEntry {
        /// <summary>
        /// One key/value pair of the configuration map returned by the two configuration
        /// operations.
        /// </summary>
        public string key { get; set; }
        public string value { get; set; }
    }

    [XmlType(Namespace = TalratixToolsService.Ns)]
    public partial class articleList {
        /// <summary>
        /// Each sku is a repeated element directly inside articles, with no wrapping array element.
        /// </summary>
        [XmlElement("sku")]
        public string[] sku { get; set; }
    }

    public partial class search_articles_v10CompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// The raw response array, kept until the articles property reads index 0.
        /// </summary>
        private object[] results;

        internal search_articles_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public articleList articles {
            get {
                // Throws the call's exception, or InvalidOperationException if the call was
                // cancelled, before index 0 is read.
                this.RaiseExceptionIfNecessary();
                return (articleList)this.results[0];
            }
        }
    }

    public partial class confirm_terms_of_use_v10CompletedEventArgs : AsyncCompletedEventArgs { internal confirm_terms_of_use_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_anonymous_tool_config_v10CompletedEventArgs : AsyncCompletedEventArgs { internal get_anonymous_tool_config_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_tool_config_v10CompletedEventArgs : AsyncCompletedEventArgs { internal get_tool_config_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_tool_config_v20CompletedEventArgs : AsyncCompletedEventArgs { internal get_tool_config_v20CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class helloCompletedEventArgs : AsyncCompletedEventArgs { internal helloCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class register_existing_user_v10CompletedEventArgs : AsyncCompletedEventArgs { internal register_existing_user_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class register_new_user_v10CompletedEventArgs : AsyncCompletedEventArgs { internal register_new_user_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class reset_password_v10CompletedEventArgs : AsyncCompletedEventArgs { internal reset_password_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class send_message_v10CompletedEventArgs : AsyncCompletedEventArgs { internal send_message_v10CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
}
