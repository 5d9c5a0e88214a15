using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;

// Each test class that starts the web host stops it before the next class starts its own.
[assembly: Microsoft.VisualStudio.TestTools.UnitTesting.ClassCleanupExecution(Microsoft.VisualStudio.TestTools.UnitTesting.ClassCleanupBehavior.EndOfClass)]

namespace Backend.Tests
{
    /// <summary>A fresh copy of the example farm for a test, named by SHAREPOINT_FARM for this process and
    /// for the programs it starts, and a way to run those programs under Mono as a user would.</summary>
    public static class TestFarm
    {
        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Backend.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        /// <summary>Copies example/ to a new folder, points SHAREPOINT_FARM at it and returns the folder,
        /// which also sees the built solution packages (out/) as the repository's root does.</summary>
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(RepoRoot, "example"), dir);
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", Path.Combine(dir, "farm.xml"));
            Process.Start("ln", "-s \"" + Path.Combine(RepoRoot, "out") + "\" \"" + Path.Combine(dir, "out") + "\"").WaitForExit();
            return dir;
        }

        /// <summary>A new farm (Create) with the product installed by ssm, as the start command installs it.</summary>
        public static string Install()
        {
            string farm = Create();
            Run("017_SharePointSolutionManager/bin/Debug/ssm.exe", "install \"" + Path.Combine(RepoRoot, "017_SharePointSolutionManager/Backend.package.xml") + "\" http://localhost:18080/", farm);
            return farm;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string sub in Directory.GetDirectories(from)) Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
        }

        /// <summary>Runs a built program of the repository (path relative to its root) in workDir and
        /// returns what it printed.</summary>
        public static string Run(string program, string arguments, string workDir, string input = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, program) + "\" " + arguments)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                if (!process.WaitForExit(120000)) process.Kill();
                return output;
            }
        }
    
        /// <summary>Starts the web host (the IIS stand-in) on the farm's web applications, their bin/
        /// holding the host's stand-in libraries as the start command lays them out; kill it after use.</summary>
        public static Process StartWebHost(string farm)
        {
            foreach (string app in Directory.GetDirectories(Path.Combine(farm, "webapps")))
            {
                Directory.CreateDirectory(Path.Combine(app, "bin"));
                foreach (string library in new[] { "Microsoft.SharePoint.dll", "Replacements.dll" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, library), Path.Combine(app, "bin", library), true);
                Copy(Path.Combine(RepoRoot, "stubs/SharePoint/Layouts"), Path.Combine(app, "_layouts"));
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(RepoRoot, "stubs/WebHost/bin/Debug/WebHost.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process host = Process.Start(start);
            string line;
            while ((line = host.StandardOutput.ReadLine()) != null && !line.StartsWith("WebHost: ready")) { }
            host.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            return host;
        }

        /// <summary>An HTTP request as the given user (Basic); returns the status, the Location header and the body.</summary>
        public static (int Status, string Location, string Body) Http(string url, string user, IDictionary<string, string> form = null, string referer = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            request.Referer = referer;
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":x"));
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return ((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
        }

        /// <summary>The hidden fields (view state, event validation, form digest) of a page, to post it back.</summary>
        public static Dictionary<string, string> HiddenFields(string html)
        {
            return Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        }
    }

    /// <summary>A test class whose tests run against one farm with the product installed, served by the
    /// web host for as long as the class runs.</summary>
    public abstract class InstalledFarmTests
    {
        protected static string farm;
        private static Process host;

        [ClassInitialize(InheritanceBehavior.BeforeEachDerivedClass)]
        public static void InstallAndServe(TestContext context)
        {
            farm = TestFarm.Install();
            host = TestFarm.StartWebHost(farm);
        }

        [ClassCleanup(InheritanceBehavior.BeforeEachDerivedClass)]
        public static void StopServing()
        {
            host.Kill();
        }

        [TestInitialize]
        public void UseTheClassFarm()
        {
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", Path.Combine(farm, "farm.xml"));
        }
    }
}
