// Stands in for IIS's side of the ASP.NET worker request: one HTTP request as Mono's System.Web sees it
// (method, URL, headers, form body, the authenticated user's server variables) and the response it sends
// back (status, headers, body), buffered and handed back to the listener in the main AppDomain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Microsoft.Win32.SafeHandles;

namespace WebHost
{
    /// <summary>An HTTP request, copied across the AppDomain boundary.</summary>
    [Serializable]
    public sealed class RequestData
    {
        public string Method, Path, Query, RawUrl, Protocol, ServerName, LocalAddress, RemoteAddress;
        public int LocalPort, RemotePort;
        public string[][] Headers;     // { name, value }
        public byte[] Body;
        public string User, AuthType;  // null User: anonymous
    }

    /// <summary>The response System.Web produced, copied back.</summary>
    [Serializable]
    public sealed class ResponseData
    {
        public int Status = 200;
        public string Description;
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    /// <summary>The worker request Mono's HttpRuntime processes (the part IIS plays in ASP.NET).</summary>
    public sealed class WorkerRequest : SimpleWorkerRequest
    {
        readonly RequestData req;
        readonly string filePath, pathInfo;
        readonly MemoryStream body = new MemoryStream();
        public readonly ResponseData Response = new ResponseData();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(RequestData req) : base("", "", TextWriter.Null)
        {
            this.req = req;
            SplitPath(req.Path, out filePath, out pathInfo);
        }

        public string User => req.User;
        public string AuthType => req.AuthType;

        // SharePoint serves its _layouts folder under every web: /<web>/_layouts/x is the web application's
        // /_layouts/x, run with that web as SPContext.Current.Web (which comes from the request URL).
        public override string MapPath(string path) => base.MapPath(Layouts(path));

        internal static string Layouts(string path)
        {
            int i = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
            return i > 0 ? path.Substring(i) : path;
        }

        // "/a/b.asmx/Method": the file path is the first prefix that is a file; the rest is path info.
        void SplitPath(string path, out string file, out string info)
        {
            file = path; info = "";
            for (int i = path.IndexOf('/', 1); i > 0; i = path.IndexOf('/', i + 1))
                if (File.Exists(MapPath(path.Substring(0, i)))) { file = path.Substring(0, i); info = path.Substring(i); return; }
        }

        public bool Started { get; private set; }  // HttpRuntime has begun with it

        public override string GetUriPath() { Started = true; return req.Path; }
        public override string GetFilePath() => filePath;
        public override string GetFilePathTranslated() => MapPath(filePath);
        public override string GetPathInfo() => pathInfo;
        public override string GetQueryString() => req.Query;
        public override string GetRawUrl() => req.RawUrl;
        public override string GetHttpVerbName() { Started = true; return req.Method; }
        // The whole response is collected and sent with its length, so System.Web must not frame a
        // flushed response in HTTP/1.1 chunks: it is told the request is HTTP/1.0.
        public override string GetHttpVersion() => "HTTP/1.0";
        public override string GetServerName() => req.ServerName;
        public override string GetLocalAddress() => req.LocalAddress;
        public override int GetLocalPort() => req.LocalPort;
        public override string GetRemoteAddress() => req.RemoteAddress;
        public override int GetRemotePort() => req.RemotePort;

        public override string GetServerVariable(string name)
        {
            switch (name)
            {
                case "AUTH_USER": case "LOGON_USER": case "REMOTE_USER": return req.User ?? "";
                case "AUTH_TYPE": return req.User == null ? "" : req.AuthType;
                case "SERVER_SOFTWARE": return "Microsoft-IIS/7.0 (WebHost stand-in)";
                case "HTTPS": return "off";
                default: return "";
            }
        }

        string Header(string name)
        {
            foreach (var h in req.Headers)
                if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)) return h[1];
            return null;
        }

        public override string GetKnownRequestHeader(int index) => Header(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => Header(name);
        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            foreach (var h in req.Headers)
                if (GetKnownRequestHeaderIndex(h[0]) < 0) list.Add(h);
            return list.ToArray();
        }

        // The whole body was read by the listener, so all of it is "preloaded".
        public override byte[] GetPreloadedEntityBody() => req.Body;
        public override int GetPreloadedEntityBodyLength() => req.Body?.Length ?? 0;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int GetTotalEntityBodyLength() => req.Body?.Length ?? 0;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
            Response.Description = statusDescription;
        }
        public override void SendKnownResponseHeader(int index, string value) =>
            Response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
        public override void SendUnknownResponseHeader(string name, string value) =>
            Response.Headers.Add(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => body.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename)) Copy(f, offset, length);
        }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var f = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read)) Copy(f, offset, length);
        }
        void Copy(Stream f, long offset, long length)
        {
            f.Seek(offset, SeekOrigin.Begin);
            var buf = new byte[81920];
            for (long left = length < 0 ? long.MaxValue : length; left > 0;)
            {
                int n = f.Read(buf, 0, (int)Math.Min(buf.Length, left));
                if (n <= 0) break;
                body.Write(buf, 0, n);
                left -= n;
            }
        }

        // Mono ends a normal request with EndOfRequest, an early failure with FlushResponse(true) only.
        public override void FlushResponse(bool finalFlush) { if (finalFlush) Finish(); }
        public override void EndOfRequest() => Finish();
        void Finish()
        {
            Response.Body = body.ToArray();
            Done.Set();
        }
    }
}
