// Stands in for IIS's ASP.NET application host (the w3wp side): the object that lives in a web application's
// AppDomain (made by Mono's System.Web.Hosting.ApplicationHost) and runs requests through Mono's HttpRuntime,
// and the module that makes the IIS-authenticated user HttpContext.User, as IIS Windows/Basic authentication does.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace WebHost
{
    public sealed class AppHost : MarshalByRefObject
    {
        // Mono's HttpRuntime sets this (internal) flag when it starts unloading the AppDomain (it still may,
        // e.g. after many recompilations); from then on it drops new requests without answering them.
        static readonly PropertyInfo domainUnloading =
            typeof(HttpRuntime).GetProperty("DomainUnloading", BindingFlags.NonPublic | BindingFlags.Static);

        public AppHost()
        {
            // Mono 6.8 has .NET 4.5's HttpApplication.RegisterModule and (unlike .NET) accepts it outside
            // PreApplicationStartMethod: it works as long as no HttpApplication has been created yet in this
            // AppDomain, which is so here, before the first request. No web.config entry is needed.
            try { HttpApplication.RegisterModule(typeof(UserModule)); HttpApplication.RegisterModule(typeof(HandlerModule)); }
            catch (Exception e) { Console.Error.WriteLine("WebHost: cannot register the user module: " + e.Message); }

            // No self-recycling on changes to web.config or bin/ (Program.WebApp.Reload does it): set the flag
            // with which Mono's HttpApplicationFactory marks that it has already begun to shut down.
            typeof(HttpRuntime).Assembly.GetType("System.Web.HttpApplicationFactory")
                ?.GetField("app_shutdown", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, true);
        }

        public AppDomain Domain => AppDomain.CurrentDomain;

        public override object InitializeLifetimeService() => null;  // lives as long as its AppDomain

        static bool Unloading => domainUnloading != null && (bool)domainUnloading.GetValue(null);

        /// <summary>Runs one request; null when this AppDomain is unloading (the caller asks a new one).</summary>
        public ResponseData Process(RequestData data)
        {
            if (Unloading) return null;
            var wr = new WorkerRequest(data);
            HttpRuntime.ProcessRequest(wr);  // may finish on another thread
            var watch = Stopwatch.StartNew();
            while (!wr.Done.WaitOne(250))
            {
                if (!wr.Started && Unloading) return null;  // dropped by HttpRuntime
                if (watch.Elapsed.TotalMinutes > 10)
                    return new ResponseData { Status = 504, Description = "Gateway Timeout", Body = new byte[0] };
            }
            return wr.Response;
        }
    }

    /// <summary>Sets HttpContext.User from the worker request's user at AuthenticateRequest.</summary>
    /// <remarks>
    /// Mono's System.Web never builds a user from the worker request: its WindowsAuthenticationModule is
    /// not implemented (Init throws), GetUserToken and GetServerVariable("LOGON_USER") are not consulted,
    /// and its DefaultAuthenticationModule puts an anonymous GenericPrincipal in place only when User is
    /// still null after AuthenticateRequest. Mono's Request.ServerVariables["AUTH_USER"]/["AUTH_TYPE"] are
    /// read from HttpContext.User; LOGON_USER and REMOTE_USER come from the worker request.
    /// </remarks>
    public sealed class UserModule : IHttpModule
    {
        public void Init(HttpApplication app) => app.AuthenticateRequest += OnAuthenticate;
        public void Dispose() { }

        static void OnAuthenticate(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            var wr = ((IServiceProvider)context).GetService(typeof(HttpWorkerRequest)) as WorkerRequest;
            if (wr == null || string.IsNullOrEmpty(wr.User)) return;
            if (context.User != null && context.User.Identity.IsAuthenticated) return;  // e.g. a Forms ticket
            context.User = new GenericPrincipal(new GenericIdentity(wr.User, wr.AuthType), new string[0]);
            Thread.CurrentPrincipal = context.User;
        }
    }

    /// <summary>Maps a request to the httpHandlers entry whose path list matches it, as ASP.NET does.</summary>
    /// <remarks>
    /// Mono's HttpHandlerAction.PathMatches looks only at the last pattern of a comma-separated path list,
    /// and Mono tries the machine's entries (such as *.ashx) before the web application's, so an entry
    /// such as path="*.Ratings/*,*.Ratings/*/*" would fall to another handler. Here the web application's
    /// own entries (its web.config) are tried first, as ASP.NET does, in order, each pattern against the
    /// request path (a pattern without '/' against its last segment); when one matches and names a handler
    /// (not a factory), that handler serves the request.
    /// </remarks>
    public sealed class HandlerModule : IHttpModule
    {
        // A handler set before Mono maps the request is the one it uses.
        public void Init(HttpApplication app) => app.PostResolveRequestCache += OnMapped;
        public void Dispose() { }

        static bool Matches(string pattern, string path)
        {
            pattern = pattern.Trim();
            string target = pattern.Contains("/") ? path : path.Substring(path.LastIndexOf('/') + 1);
            return Regex.IsMatch(target, "(^|/)" + Regex.Escape(pattern.TrimStart('/')).Replace("\\*", "[^/]*") + "$", RegexOptions.IgnoreCase);
        }

        static void OnMapped(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            var config = XDocument.Load(System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "web.config"));
            foreach (var action in config.Root.Elements("system.web").Elements("httpHandlers").Elements("add"))
            {
                string verbs = (string)action.Attribute("verb") ?? "*", paths = (string)action.Attribute("path") ?? "";
                bool verb = verbs == "*" || verbs.Split(',').Any(v => v.Trim().Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase));
                if (!verb || !paths.Split(',').Any(p => Matches(p, context.Request.Path))) continue;
                Type type = Type.GetType((string)action.Attribute("type"), true);
                if (typeof(IHttpHandler).IsAssignableFrom(type)) context.Handler = (IHttpHandler)Activator.CreateInstance(type);
                return;
            }
        }
    }
}
