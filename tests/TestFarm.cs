using System;
using System.Diagnostics;
using System.IO;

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

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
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
    }
}
