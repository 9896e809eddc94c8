/*
 * Calls two operations of a SOAP web service and declares the cart item type they exchange. Each
 * method packs its arguments into an object array in parameter order, hands it to the base class's
 * Invoke under the operation name, and casts the returned array's elements by position to the
 * declared results. TalratixWebshopService first gets a token from get_shop_login_token and then
 * passes that token to create_shop_cart.
 */
namespace CalreLor.Core.com.talratix.ws {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the common web service, at the address in Properties.Settings.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "CommonWebServiceObj", Namespace = TalratixCommonWebService.Ns)]
    public partial class TalratixCommonWebService : SoapHttpClientProtocol {
        /// <summary>
        /// Request, response and XML type namespace shared by the binding, both operations and
        /// shopCartItem; element names are matched within it, so it has to equal the service's
        /// namespace.
        /// </summary>
        internal const string Ns = "urn:ServicePortal:CommonWebService";

        /// <summary>
        /// The address is read from the application settings when the client is constructed;
        /// setting Url afterwards redirects later calls on this instance.
        /// </summary>
        public TalratixCommonWebService() {
            this.Url = global::CalreLor.Core.Properties.Settings.Default.CalreLor_Core_com_talratix_ws_TalratixCommonWebService;
        }

        /// <summary>
        /// Document/literal wrapped: the arguments become child elements named after the parameters
        /// inside an element named after the operation, and the response's token element is the
        /// single result.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("token")]
        public string get_shop_login_token(string user_name, string password, string country) {
            // Index 0 of Invoke's array is the token; the caller treats a null or empty token as a
            // refused login and does not go on to the cart call.
            return (string)this.Invoke("get_shop_login_token", new object[] { user_name, password, country })[0];
        }

        /// <summary>
        /// The XmlElement attribute on items sends each cart item as a repeated item element, with
        /// no wrapping array element.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("exit_code")]
        public int create_shop_cart(string token, string country, [XmlElement("item")] shopCartItem[] items, out string exit_msg) {
            // Only the three inputs are sent; exit_msg is an output and comes back in the
            // response.
            object[] results = this.Invoke("create_shop_cart", new object[] { token, country, items });
            // The response holds the exit code first and the message second; the caller counts
            // exit code 0 as success and logs both values otherwise.
            exit_msg = (string)results[1];
            return (int)results[0];
        }
    }

    [XmlType(Namespace = TalratixCommonWebService.Ns)]
    public partial class shopCartItem {
        /// <summary>
        /// TalratixWebshopService fills these from the switchgear item's export rows, using the
        /// catalogue number as sku and the row quantity as qty, and leaves out rows whose catalogue
        /// number is empty.
        /// </summary>
        public string sku { get; set; }
        public double qty { get; set; }
    }

    public partial class userInfo { }
    public partial class companyInfo { }
    public partial class get_drum_avail_tt_drumRow { }
    public partial class get_drum_avail_tt_possibledrumRow { }
    public partial class get_item_price_avail_tt_availRow { }
    public partial class ship_order_tt_wwsorderRow { }
    public partial class ship_order_tt_wwsposRow { }

    public partial class create_shop_cartCompletedEventArgs : AsyncCompletedEventArgs { internal create_shop_cartCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_datanormCompletedEventArgs : AsyncCompletedEventArgs { internal get_datanormCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_order_responseCompletedEventArgs : AsyncCompletedEventArgs { internal get_order_responseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_shop_login_tokenCompletedEventArgs : AsyncCompletedEventArgs { internal get_shop_login_tokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class get_warehouse_infosCompletedEventArgs : AsyncCompletedEventArgs { internal get_warehouse_infosCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class helloCompletedEventArgs : AsyncCompletedEventArgs { internal helloCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    public partial class insert_update_orderCompletedEventArgs : AsyncCompletedEventArgs { internal insert_update_orderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
}
