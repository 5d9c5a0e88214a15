/*
 * Installs the solution package into a new test farm with the command-line tool, then checks the
 * results. Item receivers must land on the PKS podcast list and not on the plain Podcasts list,
 * and the configuration list must exist. The test then uninstalls the package and checks that the
 * receivers are gone and that the farm's log records both the creation and the deactivation.
 */
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>015: the web feature resets the PKS configuration and registers the podcast receivers.</summary>
    [TestClass]
    public class ActivateHandlerTests
    {
        private const string Ssm = "017_SharePointSolutionManager/bin/Debug/ssm.exe";

        [TestMethod]
        public void InstallRegistersReceiversOnPodcastListsOnly()
        {
            string farm = TestFarm.Create();  // with a PKS Podcast list and an ALTAVEX Podcast list
            string package = Path.Combine(TestFarm.RepoRoot, "017_SharePointSolutionManager/Backend.package.xml");
            // The package path is quoted so that a repository path containing spaces stays one
            // argument to the tool.
            TestFarm.Run(Ssm, "install \"" + package + "\" http://localhost:18080/", farm);

            SPWeb web = new SPSite("http://localhost:18080/").OpenWeb();
            // AreEquivalent ignores order, but the list must have exactly these three receiver
            // types: no more and none missing.
            CollectionAssert.AreEquivalent(new[] { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting },
                web.Lists["PKS Podcasts"].EventReceivers.Select(r => r.Type).ToArray());
            Assert.AreEqual(0, web.Lists["Podcasts"].EventReceivers.Count);
            Assert.IsNotNull(web.Lists.TryGetList("PKS Configuration Settings"));
            TestFarm.Run(Ssm, "uninstall \"" + package + "\" http://localhost:18080/", farm);
            // The site is opened again after uninstall so that the list's receivers are read as
            // they now stand.
            Assert.AreEqual(0, new SPSite("http://localhost:18080/").OpenWeb().Lists["PKS Podcasts"].EventReceivers.Count);
            string log = File.ReadAllText(Path.Combine(farm, "logs/uls.log"));
            // Both log lines must appear after a single install and uninstall cycle.
            StringAssert.Contains(log, "Created PKS Configuration Settings");
            StringAssert.Contains(log, "PSMS Item Update handlers deactivated");
        }
    }
}
