// Stand-in for the web portal: the server that the service's webServerUrl and the console's --mpsurl
// name. It is not the real portal. It listens on 127.0.0.1 only, keeps every upload as a file in the
// folder it is given, answers GetRunInfo with the runinfo.xml found there, serves the Download* calls
// from the zips there (DownloadAgentUpdate -> AgentUpdate.zip), issues connector registration keys
// and remembers the registration it is sent. Every request is written to requests.log in the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Portal
{
    public class PortalServer : LoopbackServer
    {
        private readonly string _folder;
        private readonly Dictionary<string, string> _issuedKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _registrations = new Dictionary<string, JObject>();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Portal.exe FOLDER [PORT]");
                Environment.Exit(2);
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            using (new PortalServer(args[0], port))
            {
                Console.WriteLine("Portal stand-in on http://127.0.0.1:{0}/ serving {1}", port, Path.GetFullPath(args[0]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public PortalServer(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(_folder);
            Start(string.Format("http://127.0.0.1:{0}/", port));
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            lock (_registrations)
            {
                File.AppendAllText(Path.Combine(_folder, "requests.log"), string.Format("{0} {1}\n", request.HttpMethod, request.Url));
            }

            var name = request.Url.Segments.Last().Trim('/').ToLowerInvariant();
            var answer = Answer(name, request, body);
            // The registration calls answer JSON objects, which the console reads by content type.
            if (answer != null && answer.Length > 0 && answer[0] == '{')
            {
                response.ContentType = "application/json";
            }
            if (answer == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                response.OutputStream.Write(answer, 0, answer.Length);
            }
        }

        /// <summary>
        /// Returns the body to answer with, or null for 404.
        /// </summary>
        private byte[] Answer(string name, HttpListenerRequest request, byte[] body)
        {
            var query = request.QueryString;
            switch (name)
            {
                case "getruninfo":
                    var runInfo = Path.Combine(_folder, "runinfo.xml");
                    return File.Exists(runInfo) ? File.ReadAllBytes(runInfo) : null;
                case "ping":
                    return Text("\"ok\"");
                case "postinfo":
                case "postnetworkdiscovery":
                case "postenvironmentinfo":
                case "sendexplorerlogs":
                    SaveUpload(Path.Combine(_folder, name), request.ContentType, body);
                    return Text("1");
                case "postidentity":
                case "setexploreragentupdatecompleted":
                    return Text("1");
                case "getjamcregistrationkey":
                    var key = Guid.NewGuid().ToString();
                    lock (_registrations)
                    {
                        _issuedKeys[Owner(query["customerCode"], query["explorerDataIdentifier"])] = key;
                    }
                    return Json(new JObject { ["IsValid"] = true, ["Errors"] = new JArray(), ["ReturnValue"] = key });
                case "updatejamcregistration":
                    return Json(UpdateRegistration(JObject.Parse(Encoding.UTF8.GetString(body))));
                case "getjamcregistration":
                    JObject connector;
                    lock (_registrations)
                    {
                        _registrations.TryGetValue(Owner(query["customerCode"], query["explorerDataIdentifier"]), out connector);
                    }
                    return Json(new JObject { ["IsValid"] = true, ["Errors"] = new JArray(), ["Connector"] = connector });
                case "uploadjamchpprinters":
                    var upload = JObject.Parse(Encoding.UTF8.GetString(body));
                    var folder = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
                    File.WriteAllBytes(Path.Combine(folder, string.Format("{0}_{1}_{2}.json",
                        upload.Value<string>("CustomerCode"), upload.Value<string>("ExplorerDataIdentifier"), DateTime.Now.Ticks)), body);
                    return Json(new JObject { ["IsValid"] = true, ["Errors"] = new JArray() });
            }

            if (name.StartsWith("download"))
            {
                var zip = Directory.GetFiles(_folder, "*.zip")
                    .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name.Substring("download".Length), StringComparison.OrdinalIgnoreCase));
                return zip != null ? File.ReadAllBytes(zip) : null;
            }
            return null;
        }

        /// <summary>
        /// Pairs the registration with the key last issued to the same customer and identifier.
        /// </summary>
        private JObject UpdateRegistration(JObject registration)
        {
            var owner = Owner(registration.Value<string>("CustomerCode"), registration.Value<string>("ExplorerDataIdentifier"));
            lock (_registrations)
            {
                string key;
                if (!_issuedKeys.TryGetValue(owner, out key))
                {
                    return new JObject
                    {
                        ["IsValid"] = false,
                        ["Errors"] = new JArray(new JObject { ["Code"] = "NoKey", ["Description"] = "No registration key was issued to " + owner })
                    };
                }
                _registrations[owner] = new JObject
                {
                    ["RegKey"] = key,
                    ["ApiKey"] = registration["ApiKey"],
                    ["ConnectorId"] = registration["ConnectorId"]
                };
            }
            return new JObject { ["IsValid"] = true, ["Errors"] = new JArray() };
        }

        private static string Owner(string customerCode, string identifier)
        {
            return string.Format("{0}|{1}", customerCode, identifier).ToLowerInvariant();
        }

        /// <summary>
        /// Keeps the one file part of a multipart/form-data body under its own file name.
        /// </summary>
        private static void SaveUpload(string folder, string contentType, byte[] body)
        {
            // Latin-1 maps each byte to one char, so indexes in the text are indexes in the body.
            var text = Encoding.GetEncoding(28591).GetString(body);
            var boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + "boundary=".Length);
            var headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var fileName = Regex.Match(text.Substring(0, headerEnd), "filename=\"([^\"]*)\"").Groups[1].Value;
            var start = headerEnd + 4;
            var end = text.IndexOf("\r\n" + boundary, start, StringComparison.Ordinal);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName.Replace('\\', '/'))), body.Skip(start).Take(end - start).ToArray());
        }

        private static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static byte[] Json(JObject value)
        {
            return Text(value.ToString(Formatting.None));
        }
    }
}
