// Stand-in for the vendor's web services, which cannot be had: it answers, on this machine only, the SOAP calls
// of CalreLor's tools-service client (sign-in, registration, password reset, configuration, article search) and
// common-web-service client (web-shop token and cart), and serves the sample product database (Products.xml)
// that the configuration's "cad_xml" points at, and the translation and update files (UpdateFiles). Users are kept
// in memory and, when a file is given, in that file.
// Under DataAddress (CalreLor's DataPath setting) it serves the catalog's symbol drawings (symbols/*.dxf).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WebServices
{
    public sealed class StandInServer : IDisposable
    {
        public const int DefaultPort = 8731;
        const string ToolsNs = "urn:ServicePortal:ToolsService";
        const string CommonNs = "urn:ServicePortal:CommonWebService";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        readonly HttpListener _listener = new HttpListener();
        readonly string _usersFile;
        readonly object _lock = new object();
        readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, User> _installs = new Dictionary<string, User>();
        readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        readonly List<string> _cartLines = new List<string>();
        readonly byte[] _catalog;
        readonly DateTime _catalogTime;
        readonly List<KeyValuePair<string, string>> _articles = new List<KeyValuePair<string, string>>();
        readonly Dictionary<string, byte[]> _dataFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, KeyValuePair<byte[], DateTime>> _updateFiles = UpdateFiles.Create();
        Thread _thread;

        class User
        {
            public string Email, Password, FirstName, LastName, Country;
            public bool Female;
        }

        /// <param name="usersFile">where registered users and install ids are kept between runs; null keeps them in memory only</param>
        public StandInServer(int port, string usersFile)
        {
            Port = port;
            _usersFile = usersFile;
            _listener.Prefixes.Add(BaseAddress);

            using (var stream = typeof(StandInServer).Assembly.GetManifestResourceStream("Products.xml"))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                _catalog = memory.ToArray();
            }
            // Article search reads the catalog's own texts: description, catalogue number, EAN, product group and the groups' titles.
            var catalog = XDocument.Load(new MemoryStream(_catalog));
            _catalogTime = DateTime.Parse((string)catalog.Root.Attribute("exportdatetime"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            foreach (var article in catalog.Descendants("article").Where(a => a.Element("basedata") != null))
            {
                var basedata = article.Element("basedata");
                var texts = basedata.Elements().Select(e => e.Value)
                    .Concat(article.Ancestors("group").Select(g => (string)g.Attribute("title")));
                _articles.Add(new KeyValuePair<string, string>((string)basedata.Element("catalognr"), string.Join(" ", texts)));
            }

            foreach (var name in typeof(StandInServer).Assembly.GetManifestResourceNames().Where(n => n.StartsWith("symbols/", StringComparison.Ordinal)))
                using (var stream = typeof(StandInServer).Assembly.GetManifestResourceStream(name))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    _dataFiles[name] = memory.ToArray();
                }

            if (_usersFile != null && File.Exists(_usersFile))
                foreach (var line in File.ReadAllLines(_usersFile))
                    Remember(line.Split('\t'));
        }

        public int Port { get; }

        public string BaseAddress => "http://localhost:" + Port + "/";

        public string ToolsServiceAddress => BaseAddress + "ServicePortal/ToolsService";

        public string CommonWebServiceAddress => BaseAddress + "ServicePortal/CommonWebService";

        public string CatalogAddress => BaseAddress + "Products.xml";

        /// <summary>Where the catalog's urls (symbols/….dxf) are found: CalreLor's DataPath setting.</summary>
        public string DataAddress => BaseAddress + "data/";
        public string UpdateAddress => BaseAddress + UpdateFiles.Folder;

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "StandInServer" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _thread?.Join(5000);
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                Console.WriteLine("{0} {1}", request.HttpMethod, path);
                if (request.HttpMethod == "POST" && path.EndsWith("/ToolsService", StringComparison.OrdinalIgnoreCase))
                    AnswerSoap(request, response, ToolsNs, Tools);
                else if (request.HttpMethod == "POST" && path.EndsWith("/CommonWebService", StringComparison.OrdinalIgnoreCase))
                    AnswerSoap(request, response, CommonNs, Common);
                else if (path.Equals("/Products.xml", StringComparison.OrdinalIgnoreCase))
                {
                    response.ContentType = "application/xml";
                    Send(request, response, _catalog, _catalogTime);
                }
                else if (path.StartsWith("/data/", StringComparison.OrdinalIgnoreCase))
                {
                    if (_dataFiles.TryGetValue(path.Substring("/data/".Length), out var file))
                    {
                        response.ContentType = "application/dxf";
                        Send(request, response, file, null);
                    }
                    else
                        response.StatusCode = 404;
                }
                else if (path.StartsWith("/" + UpdateFiles.Folder, StringComparison.OrdinalIgnoreCase))
                {
                    if (_updateFiles.TryGetValue(path.Substring(UpdateFiles.Folder.Length + 1), out var file))
                    {
                        Send(request, response, file.Key, file.Value);
                    }
                    else
                        response.StatusCode = 404;
                }
                else
                    AnswerPage(request, response, path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// A served file: its Last-Modified when it has one, its length and, unless only its head is asked for, its bytes.
        /// </summary>
        static void Send(HttpListenerRequest request, HttpListenerResponse response, byte[] body, DateTime? lastModified)
        {
            if (lastModified != null)
                response.Headers[HttpResponseHeader.LastModified] = lastModified.Value.ToString("R", CultureInfo.InvariantCulture);
            response.ContentLength64 = body.Length;
            if (request.HttpMethod != "HEAD")
                response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// The pages the configuration points at (terms, data protection, shop, videos) are one plain page each; the
        /// shop's page lists the carts received.
        /// </summary>
        void AnswerPage(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            var text = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>Web services stand-in</title></head><body>");
            text.Append("<p>Web services stand-in: ").Append(WebUtility.HtmlEncode(request.Url.PathAndQuery)).Append("</p>");
            if (path.StartsWith("/shop", StringComparison.OrdinalIgnoreCase))
                lock (_lock)
                    foreach (var line in _cartLines)
                        text.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>");
            text.Append("</body></html>");
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        void AnswerSoap(HttpListenerRequest request, HttpListenerResponse response, string ns, Func<string, Func<string, string>, XElement, object[]> operations)
        {
            XElement body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                body = XDocument.Load(reader).Root.Element(Soap + "Body");
            var call = body.Elements().First();
            var operation = call.Name.LocalName;
            Func<string, string> arg = name => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

            XElement answer;
            try
            {
                var content = operations(operation, arg, call);
                if (content == null)
                    throw new SoapFault("Client", "Unknown operation " + operation + ".");
                answer = new XElement(XName.Get(operation + "Response", ns), content);
            }
            catch (SoapFault fault)
            {
                Console.WriteLine("  refused: {0}", fault.Message);
                response.StatusCode = 500;
                answer = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:" + fault.Code),
                    new XElement("faultstring", fault.Message));
            }

            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", answer));
            var bytes = Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + envelope.ToString(SaveOptions.DisableFormatting));
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        object[] Tools(string operation, Func<string, string> arg, XElement call)
        {
            XNamespace ns = ToolsNs;
            switch (operation)
            {
                case "register_new_user_v10":
                {
                    var fields = new[] { "user", arg("email"), arg("password"), arg("female"), arg("first_name"), arg("last_name"), arg("country") };
                    if (string.IsNullOrEmpty(fields[1]) || string.IsNullOrEmpty(fields[2]))
                        throw new SoapFault("Client", "E-mail and password are required.");
                    lock (_lock)
                    {
                        if (_users.ContainsKey(fields[1]))
                            throw new SoapFault("Client", "A user with this e-mail address is already registered.");
                        Store(fields);
                        return new object[] { new XElement(ns + "result", NewInstall(fields[1])) };
                    }
                }
                case "register_existing_user_v10":
                    lock (_lock)
                    {
                        var user = SignIn(arg("user_name"), arg("password"));
                        return new object[] { new XElement(ns + "result", NewInstall(user.Email)) };
                    }
                case "reset_password_v10":
                    lock (_lock)
                        return new object[] { new XElement(ns + "result", _users.ContainsKey(arg("email") ?? "") ? "success" : "unknown_email") };
                case "get_tool_config_v10":
                    lock (_lock)
                    {
                        if (!_installs.TryGetValue(arg("install_id") ?? "", out var user))
                            throw new SoapFault("Client", "Unknown installation.");
                        return Configuration(ns, user.Country, user);
                    }
                case "get_anonymous_tool_config_v10":
                    return Configuration(ns, arg("country"), null);
                case "search_articles_v10":
                {
                    lock (_lock)
                        if (!_installs.ContainsKey(arg("install_id") ?? ""))
                            throw new SoapFault("Client", "Unknown installation.");
                    var words = (arg("search_text") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var compare = CultureInfo.InvariantCulture.CompareInfo;
                    var skus = _articles
                        .Where(a => words.All(w => compare.IndexOf(a.Value, w, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0))
                        .Select(a => a.Key)
                        .Skip(int.TryParse(arg("offset"), out var offset) ? offset : 0)
                        .Take(int.TryParse(arg("limit"), out var limit) ? limit : int.MaxValue);
                    return new object[] { new XElement(ns + "articles", skus.Select(s => new XElement(ns + "sku", s))) };
                }
            }
            return null;
        }

        object[] Common(string operation, Func<string, string> arg, XElement call)
        {
            XNamespace ns = CommonNs;
            switch (operation)
            {
                case "get_shop_login_token":
                    lock (_lock)
                    {
                        var user = SignIn(arg("user_name"), arg("password"));
                        var token = Guid.NewGuid().ToString("N");
                        _tokens[token] = user;
                        return new object[] { new XElement(ns + "token", token) };
                    }
                case "create_shop_cart":
                    lock (_lock)
                    {
                        if (!_tokens.TryGetValue(arg("token") ?? "", out var user))
                            return new object[] { new XElement(ns + "exit_code", 1), new XElement(ns + "exit_msg", "Unknown shop token.") };
                        var items = call.Elements().Where(e => e.Name.LocalName == "item")
                            .Select(i => i.Elements().FirstOrDefault(e => e.Name.LocalName == "qty")?.Value + " x " + i.Elements().FirstOrDefault(e => e.Name.LocalName == "sku")?.Value);
                        _cartLines.Add(string.Format("{0:u} cart of {1} ({2}): {3}", DateTime.UtcNow, user.Email, arg("country"), string.Join(", ", items)));
                        return new object[] { new XElement(ns + "exit_code", 0), new XElement(ns + "exit_msg", "") };
                    }
            }
            return null;
        }

        /// <summary>
        /// The out values of get_tool_config_v10 and its config map, with the keys that
        /// TalratixServerConfigurationService reads; addresses point at this stand-in.
        /// </summary>
        object[] Configuration(XNamespace ns, string country, User user)
        {
            var map = new Dictionary<string, string>
            {
                ["country"] = string.IsNullOrEmpty(country) ? "CZ" : country,
                ["terms_of_use"] = BaseAddress + "terms_of_use.html",
                ["general_terms"] = BaseAddress + "general_terms.html",
                ["data_protection"] = BaseAddress + "data_protection.html",
                ["support_email"] = "support@localhost",
                ["contact_email"] = "contact@localhost",
                ["shop"] = BaseAddress + "shop/",
                ["shop_search"] = BaseAddress + "shop/search?q=",
                ["cad_xml"] = CatalogAddress,
                ["Tutorial-Video"] = BaseAddress + "tutorials.html?support={0}",
                ["introvideo"] = BaseAddress + "introvideo.html",
            };
            if (user != null)
            {
                map["user.firstname"] = user.FirstName;
                map["user.lastname"] = user.LastName;
                map["user.email"] = user.Email;
                map["company.name"] = "";
            }
            return new object[]
            {
                new XElement(ns + "terms_of_use", map["terms_of_use"]),
                new XElement(ns + "eula", map["general_terms"]),
                new XElement(ns + "language", "cs"),
                new XElement(ns + "name", user == null ? "" : (user.FirstName + " " + user.LastName).Trim()),
                new XElement(ns + "config_map", map.Select(e => new XElement(ns + "configMapEntry", new XElement(ns + "key", e.Key), new XElement(ns + "value", e.Value ?? ""))))
            };
        }

        User SignIn(string email, string password)
        {
            if (email == null || !_users.TryGetValue(email, out var user) || user.Password != password)
                throw new SoapFault("Client", "Wrong user name or password.");
            return user;
        }

        string NewInstall(string email)
        {
            var installId = Guid.NewGuid().ToString();
            Store(new[] { "install", installId, email });
            return installId;
        }

        void Store(string[] fields)
        {
            Remember(fields);
            if (_usersFile != null)
                File.AppendAllLines(_usersFile, new[] { string.Join("\t", fields.Select(f => (f ?? "").Replace('\t', ' ').Replace('\n', ' '))) });
        }

        /// <summary>
        /// A "user" line: e-mail, password, female, first name, last name, country; an "install" line: install id, e-mail.
        /// </summary>
        void Remember(string[] fields)
        {
            if (fields[0] == "user" && fields.Length >= 7)
                _users[fields[1]] = new User { Email = fields[1], Password = fields[2], Female = fields[3] == "true", FirstName = fields[4], LastName = fields[5], Country = fields[6] };
            else if (fields[0] == "install" && fields.Length >= 3 && _users.TryGetValue(fields[2], out var user))
                _installs[fields[1]] = user;
        }

        class SoapFault : Exception
        {
            public SoapFault(string code, string message) : base(message) { Code = code; }
            public string Code { get; }
        }
    }
}
