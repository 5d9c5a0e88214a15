/*
 * Runs ssm.exe under Mono through TestFarm.Run, each test on a new copy of the example farm from
 * TestFarm.Create, with an action, the package XML and a site URL as arguments. The tests then
 * check what the run left in the farm folder: the portal's web.config, an assembly in its bin
 * folder, ssm.log, and lists on the site at port 18090. Every test makes its own farm, so no test
 * depends on what another one left behind.
 */
using System.IO;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>017 ssm.exe: install and uninstall the product package; usage on bad arguments.</summary>
    [TestClass]
    public class SolutionManagerTests
    {
        private const string Ssm = "017_SharePointSolutionManager/bin/Debug/ssm.exe";
        /// <summary>
        /// The site collection given as the last argument; the failure test passes port 18081
        /// instead, where no site collection exists.
        /// </summary>
        private const string Url = "http://localhost:18080/";

        /// <summary>
        /// The path is absolute and is put in quotes in each argument string, so a repository root
        /// with spaces still reaches ssm.exe as one argument.
        /// </summary>
        private static string Package { get { return Path.Combine(TestFarm.RepoRoot, "017_SharePointSolutionManager/Backend.package.xml"); } }

        /// <summary>
        /// Reads the file again on every call, so each assertion sees the web.config as the last
        /// ssm run left it.
        /// </summary>
        private static string WebConfig(string farm) { return File.ReadAllText(Path.Combine(farm, "webapps/portal/web.config")); }

        [TestMethod]
        public void InstallDeploysSolutionsAndActivatesFeatures()
        {
            string farm = TestFarm.Create();
            // Both lists are deleted first, so the item counts asserted later show that install
            // created them again rather than finding the example farm's copies.
            SPListCollection admin = new SPSite("http://localhost:18090/").RootWeb.Lists;
            admin["Content Rating Store Configuration Settings"].Delete();
            admin["Download Tracker Configuration"].Delete();
            // Run returns standard output followed by standard error, so this text may come from
            // either stream.
            StringAssert.Contains(TestFarm.Run(Ssm, "install \"" + Package + "\" " + Url, farm), "Installation starting");
            StringAssert.Contains(WebConfig(farm), "path=\"ScriptResource.axd\"");
            Assert.IsTrue(File.Exists(Path.Combine(farm, "webapps/portal/bin/Microsoft.MSIT.Foundation.SilverLight.dll")));
            // The farm features, activated as their solutions are deployed, created the lists again.
            admin = new SPSite("http://localhost:18090/").RootWeb.Lists;
            Assert.AreEqual(4, admin["Content Rating Store Configuration Settings"].ItemCount);
            Assert.AreEqual(2, admin["Download Tracker Configuration"].ItemCount);
        }

        [TestMethod]
        public void UninstallTakesEverythingOutAgain()
        {
            string farm = TestFarm.Create();
            TestFarm.Run(Ssm, "install \"" + Package + "\" " + Url, farm);
            TestFarm.Run(Ssm, "uninstall \"" + Package + "\" " + Url, farm);
            // Uninstall must remove the same handler entry and assembly that the install test
            // checks for.
            Assert.IsFalse(WebConfig(farm).Contains("ScriptResource.axd"));
            Assert.IsFalse(File.Exists(Path.Combine(farm, "webapps/portal/bin/Microsoft.MSIT.Foundation.SilverLight.dll")));
            // Case-sensitive match anywhere in the log, so any line containing "Error" from either
            // run fails the test.
            StringAssert.DoesNotMatch(File.ReadAllText(Path.Combine(farm, "ssm.log")), new System.Text.RegularExpressions.Regex("Error"));
        }

        [TestMethod]
        public void FailedStepsAreLoggedAndTheRunGoesOn()
        {
            // No site collection at the URL: each step logs its error and the run still reaches the end.
            string farm = TestFarm.Create();
            // Mono prints "Unhandled" when an exception escapes the program, so its absence shows
            // that every failed step was caught.
            StringAssert.DoesNotMatch(TestFarm.Run(Ssm, "install \"" + Package + "\" http://localhost:18081/", farm), new System.Text.RegularExpressions.Regex("Unhandled"));
            StringAssert.Contains(File.ReadAllText(Path.Combine(farm, "ssm.log")), "Adding web.config keys");
            // A file where a solution's layouts folder goes: its deployment and retraction jobs fail.
            farm = TestFarm.Create();
            // An empty file takes the name that a solution's layouts folder would use, so creating
            // that folder fails during deployment.
            Directory.CreateDirectory(Path.Combine(farm, "webapps/portal/_layouts"));
            File.WriteAllText(Path.Combine(farm, "webapps/portal/_layouts/NetworkFileStore"), "");
            TestFarm.Run(Ssm, "install \"" + Package + "\" " + Url, farm);
            // The web.config change is still applied even though a deployment job failed.
            StringAssert.Contains(WebConfig(farm), "path=\"ScriptResource.axd\"");
            TestFarm.Run(Ssm, "uninstall \"" + Package + "\" " + Url, farm);
            Assert.IsFalse(WebConfig(farm).Contains("ScriptResource.axd"));
            StringAssert.Contains(File.ReadAllText(Path.Combine(farm, "ssm.log")), "The retraction job of Microsoft.MSIT.NetworkFileStore.wsp ended as Failed");
        }

        [TestMethod]
        public void BadArgumentsPrintTheUsage()
        {
            string farm = TestFarm.Create();
            // Four rejected inputs: no URL, a non-HTTP scheme, a package file that does not exist
            // in the farm folder, and an unknown action.
            StringAssert.Contains(TestFarm.Run(Ssm, "install \"" + Package + "\"", farm), "Usage: ssm.exe");
            StringAssert.Contains(TestFarm.Run(Ssm, "install \"" + Package + "\" ftp://localhost/", farm), "Usage: ssm.exe");
            StringAssert.Contains(TestFarm.Run(Ssm, "install missing.xml " + Url, farm), "Usage: ssm.exe");
            StringAssert.Contains(TestFarm.Run(Ssm, "repair \"" + Package + "\" " + Url, farm), "Usage: ssm.exe");
        }
    }
}
