/*
 * Deploys the SilverLight foundation solution in a new farm, then activates and removes its web
 * application feature on the portal while a web.config change owned by another owner is
 * registered. The web.config on disk is read after each step: the ScriptResource.axd handler must
 * appear exactly once, and afterwards must be gone while the other entry stays.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>006: the web application feature adds and removes the ScriptResource.axd handler.</summary>
    [TestClass]
    public class SilverLightFoundationTests
    {
        private static readonly Guid Feature = new Guid("d5bda42c-14e2-4cee-aa37-4bcd6f74673e");

        [TestMethod]
        public void FeatureAddsTheHandlerOnceAndRemovesOnlyItsOwn()
        {
            string farm = TestFarm.Create();
            SPFarm.Local.Solutions.Add(Path.Combine(farm, "out/wsp/Microsoft.MSIT.Foundation.SilverLight.wsp")).Deploy(DateTime.Now, true, true);
            // An unrelated change under a different owner, so the test can show that removal
            // leaves changes the feature does not own.
            SPWebService.ContentService.WebConfigModifications.Add(new SPWebConfigModification("add[@name=\"Other\"]", "configuration/system.web/httpModules")
            {
                Owner = "Other",
                Value = "<add name=\"Other\" type=\"Other\" />"
            });
            SPWebApplication app = new SPSite("http://localhost:18080/").WebApplication;
            app.Features.Add(Feature);
            string config = File.ReadAllText(Path.Combine(farm, "webapps/portal/web.config"));
            // A count of exactly 1 shows the handler is not added twice.
            Assert.AreEqual(1, Regex.Matches(config, "path=\"ScriptResource.axd\"").Count);

            app.Features.Remove(Feature);
            config = File.ReadAllText(Path.Combine(farm, "webapps/portal/web.config"));
            Assert.IsFalse(config.Contains("ScriptResource.axd"));
            // The other owner's entry must still be in web.config after the feature is removed.
            StringAssert.Contains(config, "name=\"Other\"");
        }
    }
}
