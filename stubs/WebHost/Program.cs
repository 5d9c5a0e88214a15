// Stands in for IIS and SharePoint's web front end. For each WebApplication of the farm file named by
// SHAREPOINT_FARM (or the first argument) it listens on 127.0.0.1/localhost at the port of its Url and hands
// every request to Mono's own System.Web over the web application's Folder (web.config, bin/, _layouts/, ...).
// The user is the HTTP Basic user name (the password is not checked), else appSettings DefaultUser.
//   usage: SHAREPOINT_FARM=farm.xml mono WebHost.exe        (stops on SIGTERM or Ctrl+C)
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Web.Hosting;
using System.Xml.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace WebHost
{
    public static class Program
    {
        static string defaultUser;

        public static int Main(string[] args)
        {
            string farm = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
            if (string.IsNullOrEmpty(farm) || !File.Exists(farm))
            {
                Console.Error.WriteLine("usage: SHAREPOINT_FARM=<farm.xml> mono WebHost.exe   (farm file not found: '" + farm + "')");
                return 2;
            }
            defaultUser = ConfigurationManager.AppSettings["DefaultUser"];
            farm = Path.GetFullPath(farm);

            var apps = new List<WebApp>();
            var ports = new HashSet<int>();
            foreach (XElement e in XDocument.Load(farm).Descendants("WebApplication"))
            {
                var url = new Uri((string)e.Attribute("Url"));
                string folder = ((string)e.Attribute("Folder")).Replace('\\', '/');
                folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(farm), folder));
                if (!ports.Add(url.Port)) { Console.Error.WriteLine("WebHost: port " + url.Port + " is used twice, skipping " + url); continue; }
                var app = new WebApp((string)e.Attribute("Name") ?? url.ToString(), url.Port, folder, farm, (string)e.Attribute("ID"));
                try { app.Start(); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("WebHost: cannot start " + url + " (" + folder + "): " + ex.Message);
                    return 1;
                }
                apps.Add(app);
            }
            if (apps.Count == 0) { Console.Error.WriteLine("WebHost: no WebApplication in " + farm); return 1; }
            Console.WriteLine("WebHost: ready (default user: " + (string.IsNullOrEmpty(defaultUser) ? "anonymous" : defaultUser) + ")");

            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
            Console.WriteLine("WebHost: stopping");
            foreach (var app in apps) app.Stop();
            return 0;
        }

        /// <summary>One web application: its listener and its ASP.NET AppDomain.</summary>
        sealed class WebApp
        {
            readonly string name, folder, farm, id;
            readonly int port;
            readonly HttpListener listener = new HttpListener();
            readonly ReaderWriterLockSlim gate = new ReaderWriterLockSlim();  // requests read, Reload writes
            AppHost host;
            AppDomain domain;
            volatile bool stale;  // web.config or bin/ changed
            DateTime changed;
            readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

            public WebApp(string name, int port, string folder, string farm, string id)
            {
                this.name = name; this.port = port; this.folder = folder; this.farm = farm; this.id = id;
            }

            public void Start()
            {
                // ApplicationHost loads the host type from the application's bin/.
                string bin = Path.Combine(folder, "bin");
                Directory.CreateDirectory(bin);
                string self = typeof(Program).Assembly.Location, copy = Path.Combine(bin, Path.GetFileName(self));
                if (!File.Exists(copy) || !File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(self)))
                    File.Copy(self, copy, true);
                Reload();
                Watch(folder, "web.config", true);
                Watch(bin, "*.dll", false);

                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                foreach (string p in listener.Prefixes) Console.WriteLine("WebHost: listening on " + p + "  (" + name + ": " + folder + ")");
                new Thread(Accept) { IsBackground = true, Name = "accept " + port }.Start();
            }

            public void Stop()
            {
                try { listener.Close(); } catch (Exception) { }
            }

            void Watch(string dir, string filter, bool subdirs)
            {
                var w = new FileSystemWatcher(dir, filter) { IncludeSubdirectories = subdirs };
                FileSystemEventHandler changed = (s, e) => { this.changed = DateTime.UtcNow; stale = true; };
                w.Changed += changed; w.Created += changed; w.Deleted += changed; w.Renamed += (s, e) => changed(s, e);
                w.EnableRaisingEvents = true;
                watchers.Add(w);
            }

            // IIS recycles the application when web.config or bin/ changes. Mono's System.Web would unload its
            // AppDomain itself, but Mono 6.8 crashes when that happens with requests under way (AppHost turns
            // it off); so here new requests wait, those under way finish, the old AppDomain is unloaded from
            // outside and a new one is made.
            void Reload()
            {
                // (Bounded: a request that calls its own web application again must not wait for itself.)
                if (!gate.TryEnterWriteLock(TimeSpan.FromSeconds(10))) return;
                try
                {
                    if (host != null && !stale) return;
                    while (DateTime.UtcNow - changed < TimeSpan.FromMilliseconds(300)) Thread.Sleep(100);  // let copies end
                    stale = false;
                    if (domain != null)
                    {
                        Console.WriteLine("WebHost: " + name + " changed, restarting it");
                        try { AppDomain.Unload(domain); } catch (Exception e) { Console.Error.WriteLine("WebHost: unload: " + e.Message); }
                    }
                    host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", folder);
                    domain = host.Domain;
                    // Each CreateApplicationHost empties the temp folder that all the applications share
                    // (compiled pages, shadow copies) unless this is set: only the first may.
                    Environment.SetEnvironmentVariable("MONO_ASPNET_NODELETE", "1");
                }
                finally { gate.ExitWriteLock(); }
            }

            void Accept()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { if (!listener.IsListening) return; continue; }
                    // A thread of its own: the call blocks until System.Web (which uses the pool) is done.
                    new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
                }
            }

            void Handle(HttpListenerContext ctx)
            {
                var watch = Stopwatch.StartNew();
                HttpListenerRequest req = ctx.Request;
                string user = null;
                int status = 500;
                try
                {
                    RequestData data = ToRequestData(req);
                    user = data.User;
                    ResponseData res = Run(data);
                    status = res.Status;
                    Send(ctx.Response, res);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("WebHost: " + req.HttpMethod + " " + req.RawUrl + ": " + e);
                    try
                    {
                        ctx.Response.StatusCode = 500;
                        byte[] text = Encoding.UTF8.GetBytes("WebHost: " + e.Message);
                        ctx.Response.OutputStream.Write(text, 0, text.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + port + " " + req.HttpMethod + " " + req.RawUrl
                    + " [" + (user ?? "anonymous") + "] " + status + " " + watch.ElapsedMilliseconds + "ms");
            }

            ResponseData Run(RequestData data)
            {
                string welcome = WelcomePage(data.Path);
                if (welcome != null)
                {
                    // SharePoint sends a request for a web to its welcome page (a publishing web's, set on it).
                    var moved = new ResponseData { Status = 302, Body = new byte[0] };
                    moved.Headers.Add(new[] { "Location", welcome });
                    return moved;
                }
                string doc = DefaultDocument(data.Path);
                if (doc != null && !data.Path.EndsWith("/"))
                {
                    // IIS's courtesy redirect of a folder to its slashed URL.
                    int q = data.RawUrl.IndexOf('?');
                    var moved = new ResponseData { Status = 301, Body = new byte[0] };
                    moved.Headers.Add(new[] { "Location", q < 0 ? data.RawUrl + "/" : data.RawUrl.Insert(q, "/") });
                    return moved;
                }
                if (doc != null) data.Path += doc;  // IIS's default document; RawUrl stays as sent

                for (int attempt = 0; attempt < 3; attempt++)
                {
                    if (stale) Reload();
                    gate.EnterReadLock();
                    try
                    {
                        ResponseData res = host.Process(data);
                        if (res != null) return res;
                    }
                    catch (Exception e) when (e is AppDomainUnloadedException || e is RemotingException) { }
                    finally { gate.ExitReadLock(); }
                    stale = true;  // the AppDomain unloaded itself after all
                }
                return new ResponseData { Status = 503, Description = "Service Unavailable", Body = new byte[0] };
            }

            static readonly string[] DefaultDocuments = { "default.aspx", "Default.aspx", "default.htm", "index.html", "index.htm" };

            string DefaultDocument(string path)
            {
                string dir = Path.Combine(folder, WorkerRequest.Layouts(path).TrimStart('/'));
                return Directory.Exists(dir) ? DefaultDocuments.FirstOrDefault(d => File.Exists(Path.Combine(dir, d))) : null;
            }

            /// <summary>The server-relative URL of the welcome page of the web at this path (the farm file's
            /// WelcomePage of that Web), or null.</summary>
            string WelcomePage(string path)
            {
                if (Path.GetExtension(path) != "" || path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase) >= 0) return null;
                try
                {
                    XElement web = XDocument.Load(farm).Descendants("WebApplication").Where(a => (string)a.Attribute("ID") == id).Descendants("Web")
                        .FirstOrDefault(w => string.Equals(((string)w.Attribute("ServerRelativeUrl")).TrimEnd('/'), path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                    string page = (string)web?.Attribute("WelcomePage");
                    return string.IsNullOrEmpty(page) ? null : ((string)web.Attribute("ServerRelativeUrl")).TrimEnd('/') + "/" + page;
                }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException) { return null; }  // being written
            }

            RequestData ToRequestData(HttpListenerRequest req)
            {
                string raw = req.RawUrl;
                int q = raw.IndexOf('?');
                var data = new RequestData
                {
                    Method = req.HttpMethod,
                    RawUrl = raw,
                    Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)),
                    Query = q < 0 ? "" : raw.Substring(q + 1),
                    Protocol = "HTTP/" + req.ProtocolVersion,
                    ServerName = req.Url.Host,
                    LocalAddress = req.LocalEndPoint.Address.ToString(),
                    LocalPort = req.LocalEndPoint.Port,
                    RemoteAddress = req.RemoteEndPoint.Address.ToString(),
                    RemotePort = req.RemoteEndPoint.Port,
                    Headers = req.Headers.AllKeys.Select(k => new[] { k, req.Headers[k] }).ToArray(),
                };
                if (req.HasEntityBody)
                    using (var body = new MemoryStream()) { req.InputStream.CopyTo(body); data.Body = body.ToArray(); }

                // IIS authentication: Basic credentials (user name only), else the configured default user.
                string auth = req.Headers["Authorization"];
                if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                        int colon = pair.IndexOf(':');
                        data.User = colon < 0 ? pair : pair.Substring(0, colon);
                        data.AuthType = "Basic";
                    }
                    catch (FormatException) { }
                }
                if (string.IsNullOrEmpty(data.User) && !string.IsNullOrEmpty(defaultUser))
                {
                    data.User = defaultUser;
                    data.AuthType = "NTLM";
                }
                return data;
            }

            static void Send(HttpListenerResponse res, ResponseData data)
            {
                res.StatusCode = data.Status;
                // A reason phrase is one line (HTTP.sys cuts it there), whatever the page set.
                if (!string.IsNullOrEmpty(data.Description)) res.StatusDescription = data.Description.Split('\r', '\n')[0];
                foreach (string[] h in data.Headers)
                {
                    switch (h[0].ToLowerInvariant())
                    {
                        case "content-length": case "transfer-encoding": case "keep-alive": case "date": case "server": break;
                        case "connection": if (h[1].Equals("close", StringComparison.OrdinalIgnoreCase)) res.KeepAlive = false; break;
                        case "content-type": res.ContentType = h[1]; break;
                        case "location": res.RedirectLocation = h[1]; break;
                        default: res.Headers.Add(h[0], h[1]); break;
                    }
                }
                if (data.Status == 401 && res.Headers["WWW-Authenticate"] == null)
                    res.AddHeader("WWW-Authenticate", "Basic realm=\"WebHost\"");  // IIS Basic authentication's challenge
                byte[] body = data.Body ?? new byte[0];
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
        }
    }
}
