// Stand-in for the vendor web services (driver API, licence server, update/broadcast pages,
// file downloads): a small loopback HTTP server whose answers are computed from the request
// and the catalogue JSON (stubs/data/catalogue.json), re-read on every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Program
    {
        static string catalogPath;
        static string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        static readonly object logLock = new object();

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Server.exe <port> [catalogue.json]");
                return 2;
            }
            catalogPath = args.Length > 1 ? Path.GetFullPath(args[1]) : FindCatalogue();
            if (catalogPath == null || !File.Exists(catalogPath))
            {
                Console.Error.WriteLine("catalogue not found: " + (catalogPath ?? "data/catalogue.json above " + exeDir));
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Log("listening on http://127.0.0.1:" + port + "/ catalogue " + catalogPath);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        // Walks up from the exe's folder to the first folder holding data/catalogue.json
        // (for stubs/Server/bin/Debug/net48 that is stubs/).
        static string FindCatalogue()
        {
            for (var dir = new DirectoryInfo(exeDir); dir != null; dir = dir.Parent)
            {
                string p = Path.Combine(dir.FullName, "data", "catalogue.json");
                if (File.Exists(p)) return p;
            }
            return null;
        }

        static void Log(string line)
        {
            lock (logLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            try
            {
                string body;
                using (var r = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8))
                    body = r.ReadToEnd();
                Log(req.HttpMethod + " " + req.RawUrl + " " + body.Replace("\r", "").Replace("\n", " "));
                try
                {
                    Route(req, res, body);
                }
                catch (JsonException e)
                {
                    Send(res, 400, "text/plain", Encoding.UTF8.GetBytes("bad request: " + e.Message));
                }
            }
            catch (Exception e)
            {
                Log("error: " + e.Message);
                try { Send(res, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        static void Route(HttpListenerRequest req, HttpListenerResponse res, string body)
        {
            string path = req.Url.AbsolutePath.ToLowerInvariant();
            bool get = req.HttpMethod == "GET", post = req.HttpMethod == "POST";
            string baseUrl = req.Url.GetLeftPart(UriPartial.Authority);

            if (get && (path.EndsWith(".exe") || path.EndsWith(".msi")))
            {
                Send(res, 200, "application/octet-stream", SetupBytes());
                return;
            }
            if (get && path.EndsWith(".zip"))
            {
                Send(res, 200, "application/zip", UpdateZip());
                return;
            }

            JObject cat = LoadCatalogue();
            JObject drivers = cat["drivers"] as JObject ?? new JObject();

            if (post && path == "/api/driver-dump")
            {
                string ids = (string)JObject.Parse(body)["hardware_id"] ?? "";
                var items = new JArray();
                var seen = new HashSet<string>();
                foreach (string id in SplitIds(ids))
                {
                    JProperty entry = FindExact(drivers, id);
                    if (entry == null || !seen.Add(entry.Name)) continue;
                    items.Add(new JObject(
                        new JProperty("hardware_id", entry.Name),
                        new JProperty("latest_version", entry.Value["latest_version"]),
                        new JProperty("version_date", entry.Value["version_date"]),
                        new JProperty("manufacturer", entry.Value["manufacturer"]),
                        new JProperty("driver_class", entry.Value["driver_class"])));
                }
                SendJson(res, new JObject(new JProperty("data", items.Count > 0 ? (JToken)items : false)));
            }
            else if (post && path == "/api/hardware-detail")
            {
                string id = (string)JObject.Parse(body)["hardware_id"] ?? "";
                JProperty entry = FindExact(drivers, id);
                string file = entry == null ? null : (string)entry.Value["file"];
                if (string.IsNullOrEmpty(file))
                {
                    SendJson(res, new JObject(new JProperty("success", false)));
                    return;
                }
                // Key order matters: the app reads data.First.First.First.First as the link
                // and data.First.First.First.Next.Next as the INF.
                var driver = new JObject(
                    new JProperty("download_url", baseUrl + "/files/" + Uri.EscapeDataString(file)),
                    new JProperty("file_size", (string)entry.Value["file_size"] ?? ""),
                    new JProperty("default_inf", (string)entry.Value["default_inf"] ?? ""));
                SendJson(res, new JObject(
                    new JProperty("success", true),
                    new JProperty("data", new JObject(new JProperty("driver", driver)))));
            }
            else if (post && path == "/api/parent-categories")
            {
                string ids = (string)JObject.Parse(body)["hardware_id"] ?? "";
                var arr = new JArray(SplitIds(ids)
                    .Select(id => drivers.Properties().FirstOrDefault(p => id.StartsWith(p.Name, StringComparison.OrdinalIgnoreCase)))
                    .Where(entry => entry != null)
                    .GroupBy(entry => (string)entry.Value["driver_class"] ?? "")
                    .Select(g => new JObject(new JProperty("category_name", g.Key), new JProperty("no_of_drivers", g.Count()))));
                SendJson(res, new JObject(new JProperty("success", true), new JProperty("categories", arr)));
            }
            else if (post && path == "/api/check-license-key")
            {
                SendJson(res, new JObject(
                    new JProperty("status", "False"),
                    new JProperty("message", "The licence key is not valid.")));
            }
            else if (get && path == "/api/license-remaining")
            {
                SendJson(res, new JObject(
                    new JProperty("status", "disabled"),
                    new JProperty("message", "The licence is not active."),
                    new JProperty("license_remaining", "")));
            }
            else if (post && path == "/api/version")
            {
                SendJson(res, new JObject(
                    new JProperty("status", "success"),
                    new JProperty("version", (string)cat["version"] ?? ""),
                    new JProperty("url", baseUrl + "/files/update.zip")));
            }
            else if (get && path == "/showongui.aspx")
            {
                JToken b = cat["broadcast"] ?? new JObject();
                string text = string.Join("\n", new[] { "id", "title", "text", "url" }
                    .Select(k => ((string)b[k] ?? "").Replace("\r", " ").Replace("\n", " ")));
                Send(res, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
            }
            else if (get && path == "/showonlytfn.aspx")
            {
                Send(res, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes((string)cat["tollfree"] ?? ""));
            }
            else if (post && (path == "/api/install-software" || path == "/api/install" || path == "/api/ignore-list"))
            {
                SendJson(res, new JObject(new JProperty("status", "success")));
            }
            else
            {
                Send(res, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
        }

        static JObject LoadCatalogue()
        {
            try { return JObject.Parse(File.ReadAllText(catalogPath)); }
            catch (JsonException e) { throw new InvalidDataException("catalogue " + catalogPath + ": " + e.Message); }
        }

        static IEnumerable<string> SplitIds(string ids)
        {
            return ids.Split(',').Select(s => s.Trim()).Where(s => s != "");
        }

        static JProperty FindExact(JObject drivers, string id)
        {
            return drivers.Properties().FirstOrDefault(
                p => string.Equals(p.Name, id.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        static byte[] SetupBytes()
        {
            return File.ReadAllBytes(Path.Combine(exeDir, "Setup.exe"));
        }

        static byte[] UpdateZip()
        {
            byte[] setup = SetupBytes();
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var s = zip.CreateEntry("RenraToSetup_STD.exe").Open())
                    s.Write(setup, 0, setup.Length);
                return ms.ToArray();
            }
        }

        static void SendJson(HttpListenerResponse res, JObject o)
        {
            Send(res, 200, "application/json; charset=utf-8",
                Encoding.UTF8.GetBytes(o.ToString(Formatting.None)));
        }

        static void Send(HttpListenerResponse res, int status, string type, byte[] bytes)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.OutputStream.Close();
        }
    }
}
