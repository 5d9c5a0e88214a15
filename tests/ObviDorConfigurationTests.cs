/*
 * Checks the configuration manager against a fresh test farm. One test deploys the configuration
 * solution, activates two site features by id, reads back the cache duration they stored, and then
 * round-trips a named configuration. The other test shows that, with no HTTP request current, the
 * cached manager returns a value written through a separate, uncached manager. Each test calls
 * TestFarm.Create before opening its site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.ObviDor.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>003: the ObviDor configuration features and the cached configuration manager.</summary>
    [TestClass]
    public class ObviDorConfigurationTests
    {
        [TestMethod]
        public void FeaturesStoreTheirPropertiesAsConfiguration()
        {
            string farm = TestFarm.Create();
            // The solution package is added from the farm folder's out/wsp directory and deployed;
            // this must happen before the feature ids below can be activated on the site.
            SPFarm.Local.Solutions.Add(Path.Combine(farm, "out/wsp/Microsoft.ObviDor.Configuration.wsp")).Deploy(DateTime.Now, true, true);
            // The site collection opened at its sub-web's address keeps its lists in the root web.
            SPSite site = new SPSite("http://localhost:18080/talks");
            site.Features.Add(new Guid("3e4f5a6b-7c8d-4e9f-8a0b-2c3d4e5f6a7b"));
            site.Features.Add(new Guid("4f5a6b7c-8d9e-4f0a-9b1c-3d4e5f6a7b8c"));
            // "10" is the value the activated features stored under the "ObviDor" configuration,
            // so this assertion fails if either activation did not write its properties.
            Assert.AreEqual("10", new ConfigurationManager().GetConfiguration(site, "ObviDor")["ConfigurationCacheDuration"]);
            // The four-argument overload writes the "Colors" configuration into the "Settings"
            // group, and the read that follows uses the same group and name to get it back.
            new ConfigurationManager().SetConfiguration(site, "Settings", "Colors", new Dictionary<string, string> { { "Color", "red" } });
            Assert.AreEqual("red", new ConfigurationManager().GetConfiguration(site, "Settings", "Colors")["Color"]);
        }

        [TestMethod]
        public void CachedManagerOutsideARequestReadsTheListEachTime()
        {
            TestFarm.Create();
            // Clearing the current context puts the cached manager outside any request, which is
            // the case this test is about.
            HttpContext.Current = null;
            SPSite site = new SPSite("http://localhost:18080/");
            CachedConfigurationManager cached = new CachedConfigurationManager();
            cached.SetConfiguration(site, "ConfigurationData", "Colors", ConfigurationUpdateMode.None, new Dictionary<string, string> { { "Color", "red" } });
            Assert.AreEqual("red", cached.GetConfiguration(site, "ConfigurationData", "Colors")["Color"]);
            // The change is written through a separate, uncached manager; if the cached manager
            // kept "red", the next assertion would fail.
            new ConfigurationManager().SetConfiguration(site, "ConfigurationData", "Colors", ConfigurationUpdateMode.None, new Dictionary<string, string> { { "Color", "blue" } });
            Assert.AreEqual("blue", cached.GetConfiguration(site, "ConfigurationData", "Colors")["Color"]);
        }
    }
}
