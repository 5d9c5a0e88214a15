/*
 * Deploys the solution in a new farm, activates one of its web features and checks what it builds
 * on the portal. Deploy can first copy the package and insert a list definition into its
 * SiteStructure.xml, so a test can add input to the configuration without changing the built
 * package. One test checks the /projects web, its lists, view and navigation heading; the other
 * checks that the welcome page feature picks default.aspx among two pages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>007: the ObviDor web features build a site structure and set a welcome page from their
    /// configuration XML.</summary>
    [TestClass]
    public class SiteProvisioningTests
    {
        /// <summary>A new farm with the solution deployed, from a copy whose site structure gets this list
        /// definition first when one is given; returns the root web.</summary>
        private static SPWeb Deploy(string list = null)
        {
            string farm = TestFarm.Create(), wsp = Path.Combine(farm, "out/wsp/Microsoft.ObviDor.Sharepoint.Solutions.wsp");
            if (list != null)
            {
                // Copies the package into the farm directory so the edit below changes the copy
                // and not the package under out/wsp.
                Process.Start("cp", "-r \"" + wsp + "\" \"" + farm + "\"").WaitForExit();
                wsp = Path.Combine(farm, Path.GetFileName(wsp));
                string config = Path.Combine(wsp, "SiteStructure/SiteStructure.xml");
                // String.Replace puts the list definition first inside each <lists> element of the
                // file.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<lists>", "<lists>" + list));
            }
            SPFarm.Local.Solutions.Add(wsp).Deploy(DateTime.Now, true, true);
            return new SPSite("http://localhost:18080/").RootWeb;
        }

        [TestMethod]
        public void StructureFeatureBuildsWebsListsViewsAndHeadings()
        {
            Guid structure = new Guid("0b1c2d3e-4f5a-4b6c-9d7e-9f0a1b2c3d4e");
            // The Notes definition uses template None, so the list it makes must have no items.
            Deploy("<list value=\"Notes\" template=\"None\" listTemplate=\"Custom List\" />").Features.Add(structure);
            SPWeb projects = new SPSite("http://localhost:18080/").OpenWeb("/projects");
            Assert.AreEqual("Projects", projects.Title);
            Assert.AreEqual(0, projects.Lists["Notes"].ItemCount);
            SPList milestones = projects.Lists["Milestones"];
            Assert.AreEqual(SPFieldType.DateTime, milestones.Fields["Due"].Type);
            // Single() fails unless Milestones holds exactly one item.
            Assert.AreEqual("Kick-off", milestones.Items.Cast<SPListItem>().Single().Title);
            Assert.AreEqual("<OrderBy><FieldRef Name=\"Due\" /></OrderBy>", milestones.DefaultView.Query);
            CollectionAssert.AreEqual(new[] { "Title", "Due", "Owner" }, milestones.DefaultView.ViewFields.ToArray());
            SPNavigationNodeCheck(projects);
        }

        private static void SPNavigationNodeCheck(SPWeb web)
        {
            // Single() requires the web to have exactly one current navigation node, the
            // Milestones heading.
            var heading = PublishingWeb.GetPublishingWeb(web).CurrentNavigationNodes.Cast<Microsoft.SharePoint.Navigation.SPNavigationNode>().Single();
            Assert.AreEqual("Milestones", heading.Title);
            Assert.AreEqual("Heading", heading.Properties["NodeType"]);
        }

        [TestMethod]
        public void WelcomePageFeatureSetsThePageNamedInItsConfiguration()
        {
            SPWeb web = Deploy();
            SPList pages = web.Lists[web.Lists.Add("Pages", "", SPListTemplateType.DocumentLibrary)];
            pages.RootFolder.Files.Add("other.aspx", Encoding.UTF8.GetBytes("other"), true);
            // Two pages exist, so the feature must pick default.aspx by the name in its
            // configuration and not just take the only file.
            pages.RootFolder.Files.Add("default.aspx", Encoding.UTF8.GetBytes("welcome"), true);
            web.Features.Add(new Guid("1c2d3e4f-5a6b-4c7d-8e8f-0a1b2c3d4e5f"));
            // Opens the root web again through a new SPSite before reading the default page the
            // feature set.
            Assert.AreEqual("default.aspx", PublishingWeb.GetPublishingWeb(new SPSite("http://localhost:18080/").RootWeb).DefaultPage.Name);
        }
    }
}
