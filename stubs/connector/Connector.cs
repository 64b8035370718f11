// Stand-in for the connector's local API, the program that the console (jamcApiUrl) and the
// service's CheckJamc (http://localhost:12350) talk to. It is not the real connector and reaches no
// printer or cloud: it listens on 127.0.0.1, keeps its own state (registered or not, the keys it
// issued, auto-update, the queued upgrade) and answers from it. Registration takes only a GUID key,
// as the portal issues GUIDs, and returns a new API key and connector id; api/deviceConfigData needs
// that API key and answers each device with an id made from its addresses and the config items
// asked for. The status it reports before and after registration is given on its command line,
// since the console and the service use different status names.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Connector
{
    public class ConnectorServer : LoopbackServer
    {
        public const string Version = "1.0.0";
        private readonly string _statusBefore;
        private readonly string _statusAfter;
        private int _lastConnectorId = 1000;

        public bool Registered { get; private set; }
        public string RegistrationKey { get; private set; }
        public string ApiKey { get; private set; }
        public bool? AutoUpdate { get; private set; }
        public string QueuedVersion { get; private set; }

        /// <summary>Where each call is written, when set.</summary>
        public TextWriter Trace { get; set; }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 12350;
            var before = args.Length > 1 ? args[1] : "NotRegistered";
            var after = args.Length > 2 ? args[2] : "OK";
            using (new ConnectorServer(port, before, after) { Trace = Console.Out })
            {
                Console.WriteLine("Connector stand-in on http://127.0.0.1:{0}/ reporting {1}, then {2} once registered", port, before, after);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public ConnectorServer(int port, string statusBefore, string statusAfter)
        {
            _statusBefore = statusBefore;
            _statusAfter = statusAfter;
            // The service's CheckJamc asks for localhost, the console's settings for 127.0.0.1.
            Start(string.Format("http://127.0.0.1:{0}/", port), string.Format("http://localhost:{0}/", port));
        }

        protected override void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status;
            JToken answer;
            lock (this)
            {
                answer = Answer(context.Request, body, out status);
            }
            response.StatusCode = status;
            if (Trace != null)
            {
                Trace.WriteLine("{0} {1} -> {2} {3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status, body);
            }
            if (answer != null)
            {
                response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        private JToken Answer(HttpListenerRequest request, string body, out int status)
        {
            status = 200;
            var call = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            switch (call)
            {
                case "GET /api/state":
                    return new JObject { ["status"] = Registered ? _statusAfter : _statusBefore, ["version"] = Version };
                case "GET /api/diagnostics/connectiontest":
                    return new JObject { ["Result"] = "OK", ["Action"] = "None" };
                case "POST /api/settings/isv":
                    return Register(JObject.Parse(body), out status);
                case "POST /api/settings":
                    return new JObject();
            }

            if (!Registered || request.Headers["X-API-KEY"] != ApiKey)
            {
                status = 401;
                return new JObject { ["message"] = "X-API-KEY is not the key this connector issued" };
            }
            switch (call)
            {
                case "POST /api/deviceconfigdata":
                    return new JObject { ["Results"] = new JArray(JArray.Parse(body).Select(device => Describe((JObject)device))) };
                case "PUT /api/customerpreferences":
                    AutoUpdate = JObject.Parse(body).Value<bool>("autoUpdate");
                    status = 204;
                    return null;
                case "POST /api/queueupgradeconnector":
                    QueuedVersion = JObject.Parse(body).Value<string>("Version");
                    status = 204;
                    return null;
            }
            status = 404;
            return null;
        }

        private JObject Register(JObject registration, out int status)
        {
            Guid key;
            if (!Guid.TryParse(registration.Value<string>("RegistrationKey"), out key))
            {
                status = 400;
                return new JObject { ["message"] = "The registration key is not valid" };
            }
            status = 200;
            Registered = true;
            RegistrationKey = key.ToString();
            ApiKey = Guid.NewGuid().ToString("N");
            return new JObject
            {
                ["registrationKey"] = RegistrationKey,
                ["version"] = Version,
                ["apiKey"] = ApiKey,
                ["connectorGuid"] = Guid.NewGuid().ToString(),
                ["connectorId"] = ++_lastConnectorId
            };
        }

        /// <summary>
        /// The device as asked, with an id from its addresses, and the config items asked for.
        /// </summary>
        private static JObject Describe(JObject device)
        {
            var identifier = (JObject)device["DeviceIdentifier"];
            var addressing = identifier["Addressing"];
            var addresses = string.Join("|", new[] { "IPAddress", "SerialNumber", "MacAddress" }.Select(a => addressing.Value<string>(a)));
            using (var md5 = MD5.Create())
            {
                identifier["DeviceIdentity"] = new JObject { ["DeviceId"] = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(addresses))).ToString() };
            }
            return new JObject { ["DeviceIdentifier"] = identifier, ["ConfigItems"] = device["ConfigItems"] };
        }
    }
}
