using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using LorsaRa.Common.Collections;
using Newtonsoft.Json;

namespace LorsaRa.Common.ServerTools
{
    /// <summary>
    /// Calls to the licensing web services. Failures inside the try blocks are logged and turned
    /// into null, false or a result carrying ErrorMessage instead of being thrown; only argument
    /// checks before them reach the caller.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// This is a const, so reading Host from other code does not run the static constructor
        /// below.
        /// </summary>
        public const string Host = "licensing-service.example";

        /// <summary>
        /// ServicePointManager.SecurityProtocol is process-wide. The |= keeps protocols that are
        /// already enabled and adds TLS 1.1 and 1.2. It runs before the first call to any method of
        /// this class.
        /// </summary>
        static Helper()
        {
            //Enable TLS1.1, TLS1.2 (default on .NET4 is TLS1.0 + SSL3).
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Login user using credentials.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">User password.</param>
        /// <returns>Login result or null if request failed.</returns>
        public static async Task<UserLoginResult> LoginUser(string userName, string password, IWebProxy proxy = null)
        {
            //Validate input.
            ValidationHelper.ValidateNonNullOrEmptyArgument(userName, nameof(userName));
            ValidationHelper.ValidateNonNullOrEmptyArgument(password, nameof(password));

            try
            {
                // Both values go into the query string, so characters such as & or = must be
                // escaped or they would split the parameters.
                userName = Uri.EscapeDataString(userName);
                password = Uri.EscapeDataString(password);

                //Get result.
                string resultString = await GetResponseAsync($"https://{Host}/api/users/login/?userName={userName}&password={password}", proxy);

                //Convert to data.
                var resultData = JsonConvert.DeserializeObject<UserLoginResult>(resultString);

                // Null when the service returns an empty body or the JSON literal null.
                return resultData;
            }
            catch (Exception e)
            {
                // ProcessException logs the error; the form error text it returns is not used
                // here.
                ProcessException(e);

                return null; ;
            }
        }

        /// <summary>
        /// Add web service call exception text to application log and returns webservice exception text.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <returns>Additional error text.</returns>
        public static string ProcessException(Exception e)
        {
            //Add to application log.
            ApplicationLog.Instance.AddException(e);

            //Append webservice error pagge.
            string propertyFormErrors = string.Empty;
            // Only a 406 response is read for an XML form error document; any other failure yields
            // an empty string.
            if (e is WebException)
            {
                var webException = e as WebException;

                if (webException.Response is HttpWebResponse && (webException.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotAcceptable) //406 - error occurred
                {
                    try
                    {
                        using (StreamReader errReader = new StreamReader(webException.Response.GetResponseStream()))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // With a null resolver, loading does not fetch external DTDs or
                            // entities referenced by the response.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(errReader);

                            //Append form errors.
                            propertyFormErrors = TryAppendErrorText(xmlDoc);
                        }
                    }
                    catch (Exception e1)
                    {
                        // An unreadable error body is logged and not rethrown, so the method still
                        // returns the empty text.
                        ApplicationLog.Instance.AddException(e1);
                    }
                }
            }

            // Either empty or text that starts with a line break, ready to be appended to another
            // message.
            return propertyFormErrors;
        }

        /// <summary>
        /// Sends finish user password reset request.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="id">Password reset request id.</param>
        /// <param name="newPassword">New password.</param>
        /// <returns>Returns webserver result.</returns>
        public static ResetStatusResult FinishResetPassword(WebClient webClient, string id, string newPassword)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullArgument(id, nameof(id));
            ValidationHelper.ValidateNonNullArgument(newPassword, nameof(newPassword));

            //Prepare culture.
            CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;

            //Prepare request.
            webClient.Headers.Clear();

            //Add request parameters.
            NameValueCollection requestData = new NameValueCollection(3);
            // Headers were cleared above because the shared WebClient may still hold the text/xml
            // Content-Type and Authorization headers set by DeleteUser, and UploadValues throws
            // when Content-Type is anything other than form-urlencoded.
            requestData["id"] = id;
            requestData["password"] = newPassword;
            // The LCID tells the service which culture to use; InvariantCulture is sent when there
            // is no culture selector.
            requestData["cultureLCID"] = culture.LCID.ToString();

            try
            {
                // UploadValues posts the collection form-encoded and throws WebException on an
                // error status, which the catch turns into ErrorMessage.
                byte[] response = webClient.UploadValues("https://licensing-service.example/api/users/confirmreset", requestData);
                string responseString = Encoding.UTF8.GetString(response);
                return JsonConvert.DeserializeObject<ResetStatusResult>(responseString);
            }
            catch (Exception e)
            {
                // The message is the form errors from a 406 body, if any, followed by a line with
                // the exception text.
                string text = ProcessException(e);
                text += Environment.NewLine + "- " + Common.Helper.ToText(e);

                //Return reset status result.
                return new ResetStatusResult() { ErrorMessage = text };
            }
        }

        /// <summary>
        /// Sends user registration request.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="input">Registration input data.</param>
        /// <returns>Returns webserver result.</returns>
        public static UserRegistrationResult RegisterUser(WebClient webClient, UserRegistrationData input)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullArgument(input, nameof(input));

            //Prepare culture.
            CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;

            //Prepare request.
            webClient.Headers.Clear();

            //Add request parameters.
            NameValueCollection requestData = new NameValueCollection(6);
            // These three values are percent-escaped here and then form-encoded by UploadValues;
            // changing either step changes what the service receives.
            requestData["userName"] = Uri.EscapeDataString(input.UserName ?? string.Empty);
            requestData["password"] = Uri.EscapeDataString(input.DecryptedPassword ?? string.Empty);
            requestData["email"] = Uri.EscapeDataString(input.Email ?? string.Empty);
            requestData["agreementTicks"] = input.AgreementDateTicks.ToString();
            requestData["cultureLCID"] = culture.LCID.ToString();
            // The newsletter field is omitted rather than sent empty when there is no agreement
            // date.
            if (input.NewsletterAgreementDateTicks.HasValue)
            {
                requestData["newsletterAgreementTicks"] = input.NewsletterAgreementDateTicks.ToString();
            }

            try
            {
                byte[] response = webClient.UploadValues("https://licensing-service.example/api/users/register", requestData);
                string responseString = Encoding.UTF8.GetString(response);
                return JsonConvert.DeserializeObject<UserRegistrationResult>(responseString);
            }
            catch (Exception e)
            {
                string text = ProcessException(e);
                text += Environment.NewLine + "- " + Common.Helper.ToText(e);

                //Return user registration result.
                return new UserRegistrationResult() { UserName = input.UserName, ErrorMessage = text };
            }
        }

        /// <summary>
        /// Return user registration status.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="registrationId">Registration id.</param>
        /// <returns>User registration result.</returns>
        public static UserRegistrationResult RegistrationStatus(string userName, string registrationId, IWebProxy proxy = null)
        {
            //Validate.
            ValidationHelper.ValidateNonNullOrEmptyArgument(userName, nameof(userName));
            ValidationHelper.ValidateNonNullOrEmptyArgument(registrationId, nameof(registrationId));

            try
            {
                //Get text.
                CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;
                // Synchronous call that blocks the calling thread until the service answers.
                string resultText = GetResponse($"https://{Host}/api/users/registrationstatus/?userName={userName}&id={registrationId}&cultureLCID={culture.LCID}", proxy);

                //Deserialize and return.
                var result = JsonConvert.DeserializeObject<UserRegistrationResult>(resultText);
                return result;
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                ApplicationLog.Instance.AddEntry("User registration status request failed. User: " + userName + ", Id: " + registrationId);

                // Null means the request failed; the details are only in the log.
                return null;
            }
        }

        /// <summary>
        /// Return collection of reset progress data.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="userName">User name.</param>
        /// <param name="roles">Roles to reset.</param>
        /// <returns>Collection of reset progress data for each role.</returns>
        public static LicenseResetData[] ResetLicenses(WebClient webClient, string userName, string roles)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullOrEmptyArgument(userName, nameof(userName));
            ValidationHelper.ValidateNonNullOrEmptyArgument(roles, nameof(roles));

            //Prepare request.
            webClient.Headers.Clear();

            //Post request.
            NameValueCollection requestData = new NameValueCollection(2);
            requestData["userName"] = userName;
            requestData["roles"] = roles;

            try
            {
                byte[] response = webClient.UploadValues("https://licensing-service.example/api/licenses/reset", requestData);
                string responseString = Encoding.UTF8.GetString(response);
                var result = JsonConvert.DeserializeObject<LicenseResetData[]>(responseString);

                return result;
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddEntry("User role reset failed. User: " + userName + ", Roles: " + roles);
                ApplicationLog.Instance.AddException(e);
            }

            // Reached only from the catch, so null means the reset request failed.
            return null;
        }

        /// <summary>
        /// Sends user password reset request.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="userNameOrEmail">User name, or an email can be used instead of user name.</param>
        /// <returns>Returns webserver result.</returns>
        public static PasswordResetRequest ResetPassword(WebClient webClient, string userNameOrEmail)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullOrEmptyArgument(userNameOrEmail, nameof(userNameOrEmail));

            //Prepare culture.
            CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;

            //Prepare request.
            webClient.Headers.Clear();

            //Post request.
            NameValueCollection requestData = new NameValueCollection(2);
            requestData["userNameOrEmail"] = userNameOrEmail;
            requestData["cultureLCID"] = culture.LCID.ToString();

            try
            {
                byte[] response = webClient.UploadValues("https://licensing-service.example/api/users/resetPassword", requestData);
                string responseString = Encoding.UTF8.GetString(response);
                var result = JsonConvert.DeserializeObject<PasswordResetRequest>(responseString);

                return result;
            }
            catch (Exception e)
            {
                string text = ProcessException(e);
                text += Environment.NewLine + "- " + Common.Helper.ToText(e);

                //Return user registration result.
                return new PasswordResetRequest() { ErrorMessage = text };
            }
        }

        /// <summary>
        /// Return password reset status.
        /// </summary>
        /// <returns>Password reset status or null if request failed.</returns>
        public static async Task<ResetStatusResult> ResetStatus(string registrationId, IWebProxy proxy = null)
        {
            //Validate.
            ValidationHelper.ValidateNonNullOrEmptyArgument(registrationId, nameof(registrationId));

            try
            {
                //Get text.
                CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;
                string resultText = await GetResponseAsync($"https://{Host}/api/users/resetstatus/?id={registrationId}&cultureLCID={culture.LCID}", proxy);

                //Deserialize and return.
                var result = JsonConvert.DeserializeObject<ResetStatusResult>(resultText);
                return result;
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                ApplicationLog.Instance.AddEntry("User reset status request failed. Id: " + registrationId);

                return null;
            }
        }

        /// <summary>
        /// Delete user with given name.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="userName">User name to remove.</param>
        /// <param name="credentials">Administrators credentilas.</param>
        /// <returns>True if removed.</returns>
        public static bool DeleteUser(WebClient webClient, string userName, string credentials)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullOrEmptyArgument(userName, nameof(userName));

            //Get uid from name.
            webClient.Headers.Clear();

            //Get server srenders.
            webClient.Headers.Set(HttpRequestHeader.ContentType, "text/xml");
            webClient.Headers.Set(HttpRequestHeader.Accept, "text/xml");
            // credentials is appended after "Basic " unchanged, so it must already be the Base64
            // form of user:password that the Basic scheme expects. These headers stay on webClient
            // after the call.
            webClient.Headers.Set(HttpRequestHeader.Authorization, "Basic " + credentials);

            //Get client uid by name.
            string userQuery = $"https://license-admin.example/licenses/user?parameters[name]={Uri.EscapeDataString(userName)}";
            try
            {
                // Deleting takes two requests: the admin service is queried by name for the uid,
                // and then that uid is deleted.
                byte[] xmlDataArray = webClient.DownloadData(new Uri(userQuery));

                using (StringReader contentReader = new StringReader(Encoding.UTF8.GetString(xmlDataArray)))
                {
                    //Read response.
                    XmlDocument responseDoc = new XmlDocument();
                    responseDoc.XmlResolver = null;
                    responseDoc.Load(contentReader);
                    // Only the first matching item is used. If no user has the name, nothing is
                    // deleted and false is returned.
                    XmlNode uidNode = responseDoc.SelectSingleNode("/result/item/uid");
                    if (uidNode == null)
                    {
                        return false;
                    }

                    // DeleteUserUid sets the same headers itself, so webClient can be passed on as
                    // it is.
                    return DeleteUserUid(webClient, uidNode.InnerText, credentials);
                }
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);

                // False covers both "not found or not deleted" and "request failed"; callers
                // cannot tell them apart.
                return false;
            }
        }

        /// <summary>
        /// Checks roles of user on web service.
        /// </summary>
        /// <param name="userRoleData">User name, role names and application data.</param>
        /// <returns>Verification result for each role.</returns>
        public static async Task<RoleVerificationResultData[]> CheckUserRole(UserRoleData userRoleData, IWebProxy proxy = null)
        {
            //Check that user role data is not null.
            ValidationHelper.ValidateNonNullArgument(userRoleData, nameof(userRoleData));

            RoleVerificationResultData[] results;
            try
            {
                string strRoles = userRoleData.RoleNames.ToText(null, ";");

                //Get result.
                string prefix = $"https://{Host}/api/licenses/";
                // A null ApplicationName makes Uri.EscapeDataString throw, and the catch then
                // marks every role as failed.
                string query = $"byUserName?userName={Uri.EscapeDataString(userRoleData.UserName ?? string.Empty)}&roles={strRoles}&applicationName={Uri.EscapeDataString(userRoleData.ApplicationName)}&applicationLanguage={userRoleData.ApplicationLanguage}";
                if (userRoleData.SerialIds != null)
                {
                    // A null serial id is written as a single space rather than being dropped.
                    var name = userRoleData.SerialIds.ToText((id) => id ?? " ", ";");
                    query += $"&serialIds={name}";
                }
                string resultString = await GetResponseAsync(prefix + query, proxy);

                //Convert into class.
                results = JsonConvert.DeserializeObject<RoleVerificationResultData[]>(resultString);
            }
            catch (Exception e)
            {
                //Log exception.
                ApplicationLog.Instance.AddEntry($"User role verification failed. User: {userRoleData.UserName}, Roles: {userRoleData.RoleNames}");
                ApplicationLog.Instance.AddException(e);

                //Webservice request failed.
                results = userRoleData.RoleNames.Select(name => new RoleVerificationResultData(name, RoleVerificationResult.VerificationFailed, 0)).ToArray();
            }

            // A failed request never yields null: each requested role gets VerificationFailed with
            // 0, one entry per role name.
            return results;
        }

        /// <summary>
        /// Gets price from web service.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="roleName">Role name.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="numberOfPurchasedLicences">Number of purchased licenses. Must be > 0.</param>
        /// <returns>Price.</returns>
        public static RolePrice GetRolePrice(string userName, string roleName, string currency, int numberOfPurchasedLicences, IWebProxy proxy = null)
        {
            //Validate input.
            ValidationHelper.ValidateNonNullOrEmptyArgument(roleName, nameof(roleName));
            ValidationHelper.ValidateNonNullOrEmptyArgument(userName, nameof(userName));
            ValidationHelper.ValidateNonNullOrEmptyArgument(currency, nameof(currency));
            ValidationHelper.ValidateArgument(numberOfPurchasedLicences, 1, ComparisonOperators.GT, nameof(numberOfPurchasedLicences));

            try
            {
                //Build address.
                CultureInfo culture = CultureSelector.Instance?.Culture ?? CultureInfo.InvariantCulture;
                string prefix = $"https://licensing-service.example/api/prices/";
                string suffix = $"getprice?userName={Uri.EscapeDataString(userName)}&roleName={Uri.EscapeDataString(roleName)}&currency={Uri.EscapeDataString(currency)}&cultureLCID={culture.LCID}&numberOfPurchasedLicences={numberOfPurchasedLicences}";

                //Get result.
                string resultString = GetResponse(prefix + suffix, proxy);

                //Convert into class.
                var resultData = JsonConvert.DeserializeObject<RolePrice>(resultString);

                // Null when the service returns an empty body; the catch also returns null on
                // failure.
                return resultData;
            }
            catch (Exception e)
            {
                //Log exception.
                ApplicationLog.Instance.AddEntry("Get role price failed. User: " + userName + ", RoleName: " + roleName + ", Currency: " + currency);
                ApplicationLog.Instance.AddException(e);

                return null;
            }
        }

        /// <summary>
        /// Gets response from given url pointing to web service.
        /// </summary>
        /// <param name="requestUri">Request URI.</param>
        /// <returns>Reponse of web service call.</returns>
        public static async Task<string> GetResponseAsync(string requestUri, IWebProxy proxy = null, string referrer = null)
        {
            //Validate.
            ValidationHelper.ValidateNonNullOrEmptyArgument(requestUri, nameof(requestUri));

            //Create and handler and add propxy.
            HttpClientHandler httpHandler = new HttpClientHandler();
            httpHandler.Proxy = proxy;

            //Get response.
            using (HttpClientHandler handler = httpHandler)
            using (HttpClient client = new HttpClient(handler))
            {
                // No-cache and no-store ask caches and proxies not to serve or keep a stored copy,
                // so each call reaches the service.
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true, NoStore = true };
                if (referrer != null)
                {
                    // referrer must be an absolute URI; a relative one makes the Uri constructor
                    // throw.
                    client.DefaultRequestHeaders.Referrer = new Uri(referrer);
                }

                // GetStringAsync throws HttpRequestException on a non-success status. The handler
                // and client are disposed only after the await completes.
                return await client.GetStringAsync(requestUri);
            }
        }

        /// <summary>
        /// Returns webservice response for request to given Uri.
        /// </summary>
        /// <param name="requestUri">Request Uri.</param>
        /// <returns>Webservice response returned for input request.</returns>
        public static string GetResponse(string requestUri, IWebProxy proxy = null)
        {
            //Validate arguments.
            ValidationHelper.ValidateNonNullOrEmptyArgument(requestUri, nameof(requestUri));

            //Return response.
            var request = WebRequest.Create(requestUri);
            request.Proxy = proxy;
            // The current Windows user's credentials are sent when the server asks for them;
            // PreAuthenticate then sends them with later requests without waiting for a challenge.
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            // GetResponse throws WebException for error statuses, so a returned string always
            // comes from a successful response.
            using (Stream stream = request.GetResponse().GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // The body is decoded as UTF-8 whatever charset the response declares.
                return reader.ReadToEnd();
            }
        }
        #region PRIVATE METHODS

        /// <summary>
        /// Delete user with given user uid.
        /// </summary>
        /// <param name="webClient">Web client.</param>
        /// <param name="userUid">User uid.</param>
        /// <param name="credentials">Administrators credentilas.</param>
        /// <returns>True if removed.</returns>
        private static bool DeleteUserUid(WebClient webClient, string userUid, string credentials)
        {
            //Validate.
            ValidationHelper.ValidateNonNullArgument(webClient, nameof(webClient));
            ValidationHelper.ValidateNonNullOrEmptyArgument(userUid, nameof(userUid));

            //Get uid from name.
            webClient.Headers.Clear();

            //Get server srenders.
            webClient.Headers.Set(HttpRequestHeader.ContentType, "text/xml");
            webClient.Headers.Set(HttpRequestHeader.Accept, "text/xml");
            webClient.Headers.Set(HttpRequestHeader.Authorization, "Basic " + credentials);

            //Delete client by uid.
            string deleteClientQuery = $"https://license-admin.example/licenses/user/{Uri.EscapeDataString(userUid)}";
            try
            {
                // WebClient has no delete method, so UploadData sends an empty body with the
                // DELETE verb.
                byte[] xmlDataArray = webClient.UploadData(new Uri(deleteClientQuery), "DELETE", new byte[] { });

                using (StringReader contentReader = new StringReader(Encoding.UTF8.GetString(xmlDataArray)))
                {
                    //Return true if something has been removed.
                    XmlDocument responseDoc = new XmlDocument();
                    responseDoc.XmlResolver = null;
                    responseDoc.Load(contentReader);
                    XmlNode removeStatusNode = responseDoc.SelectSingleNode("/result");
                    // Only a /result text of exactly "1" counts as removed; any other content
                    // means nothing was deleted.
                    if (removeStatusNode != null && removeStatusNode.InnerText == "1")
                    {
                        return true;
                    }

                    return false;
                }

            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);

                return false;
            }
        }

        /// <summary>
        /// Returns form error messages found in the document.
        /// </summary>
        /// <param name="xmlDoc">XmlDocument.</param>
        /// <returns>Error text, empty if there are no form errors.</returns>
        private static string TryAppendErrorText(XmlDocument xmlDoc)
        {
            //Append form error text.
            XmlNode formErrorsNode = xmlDoc.SelectSingleNode("/result/form_errors");
            string text = string.Empty;
            // An absent or empty form_errors element yields an empty string.
            if (formErrorsNode != null && formErrorsNode.ChildNodes.Count > 0)
            {
                // The extra leading break separates the list from the text it is appended to. For
                // example, one error gives a newline, another newline, then "- Name is required".
                text = text + Environment.NewLine;

                foreach (XmlNode node in formErrorsNode.ChildNodes)
                {
                    // InnerText already drops child elements. This strips tags that arrive as
                    // escaped text, so "&lt;b&gt;Name&lt;/b&gt; is required" becomes "Name is
                    // required". The lazy .*? stops at the first >.
                    string errorText = Regex.Replace(node.InnerText, "<.*?>", string.Empty);
                    text = text + Environment.NewLine + "- " + errorText;
                }
            }

            return text;
        }
        #endregion
    }
}
