/*
 * Checks list-backed configuration on a fresh farm: how updates merge under each update mode, how
 * configurations are found by name, value or name prefix, and what the two features do when
 * activated. Data builds the dictionaries that are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MSIT.Ratings.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>011: list-backed configuration and its two feature receivers.</summary>
    [TestClass]
    public class RatingsConfigurationTests
    {
        private static readonly Guid ListFeature = new Guid("1a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d");
        private static readonly Guid DataFeature = new Guid("2b3c4d5e-6f7a-4b8c-9d0e-1f2a3b4c5d6e");

        /// <summary>
        /// Builds a dictionary from key and value pairs; a repeated key makes Add throw.
        /// </summary>
        private static Dictionary<string, string> Data(params string[] pairs)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) data.Add(pairs[i], pairs[i + 1]);
            return data;
        }

        [TestMethod]
        public void SetConfigurationHonoursTheUpdateModes()
        {
            TestFarm.Create();
            SPSite site = new SPSite("http://localhost:18080/");
            ConfigurationManager manager = new ConfigurationManager();
            // The three-argument overload stores the configuration where the later four-argument
            // calls on the "ConfigurationData" list find it.
            manager.SetConfiguration(site, "Skin", Data("A", "1", "B", "2"));
            // KeepCurrent keeps B at "2" and adds only the new key C.
            manager.SetConfiguration(site, "ConfigurationData", "Skin", ConfigurationUpdateMode.KeepCurrent, Data("B", "changed", "C", "3"));
            Dictionary<string, string> kept = manager.GetConfiguration(site, "Skin");
            // The lowercase key finds "B", so the dictionary returned matches keys without regard
            // to case.
            Assert.AreEqual("2", kept["b"]);
            Assert.AreEqual("3", kept["C"]);

            // DeleteItemsNotInUpdate removes A and C and stores B's new value.
            manager.SetConfiguration(site, "ConfigurationData", "Skin", ConfigurationUpdateMode.DeleteItemsNotInUpdate, Data("B", "changed"));
            CollectionAssert.AreEquivalent(new[] { "B" }, new List<string>(manager.GetConfiguration(site, "Skin").Keys));
            Assert.AreEqual("changed", manager.GetConfiguration(site, "Skin")["B"]);
        }

        [TestMethod]
        public void ConfigurationsAreFoundByNameValueAndPrefix()
        {
            TestFarm.Create();
            SPSite site = new SPSite("http://localhost:18080/");
            ConfigurationManager manager = new ConfigurationManager();
            manager.SetConfiguration(site, "Lists", "{web}@{one}", Data("Default", "x"));
            manager.SetConfiguration(site, "Lists", "{web}@{two}", Data("Other", "y"));
            manager.SetConfiguration(site, "Lists", "Test", Data("Other", "z"));

            // true matches names by prefix, which finds two; false needs the whole name, so
            // "{web}@" alone matches none.
            Assert.AreEqual(2, manager.GetConfiguration(site, "Lists", "{web}@", true).Count);
            Assert.AreEqual(0, manager.GetConfiguration(site, "Lists", "{web}@", false).Count);
            // This overload also requires the value to be among the configuration's values: "y"
            // matches, while "z" belongs only to "Test".
            Assert.AreEqual("y", manager.GetConfiguration(site, "Lists", "{web}@{two}", "y", false)["Other"]);
            Assert.AreEqual(0, manager.GetConfiguration(site, "Lists", "{web}@{two}", "z", false).Count);
            // The third argument names a configuration to leave out of the result, and the
            // remaining names come back in order.
            CollectionAssert.AreEqual(new[] { "{web}@{one}", "{web}@{two}" }, manager.GetDistinctConfigurationNames(site, "Lists", "Test"));
        }

        [TestMethod]
        public void FeaturesCreateTheListAndStoreTheirProperties()
        {
            string farm = TestFarm.Create();
            SPFarm.Local.Solutions.Add(Path.Combine(farm, "out/wsp/Microsoft.MSIT.Ratings.Configuration.wsp")).Deploy(DateTime.Now, true, true);
            SPSite site = new SPSite("http://localhost:18080/");
            // Activating ListFeature creates the ConfigurationData list in the root web.
            site.Features.Add(ListFeature);
            Assert.IsNotNull(site.RootWeb.Lists.TryGetList("ConfigurationData"));

            // A value written before DataFeature is activated is still there afterwards, and the
            // feature's ConfigurationName property is not stored as a key.
            new ConfigurationManager().SetConfiguration(site, "Ratings", Data("ConfigurationCacheDuration", "30"));
            site.Features.Add(DataFeature);
            Assert.AreEqual("30", new ConfigurationManager().GetConfiguration(site, "Ratings")["ConfigurationCacheDuration"]);
            Assert.IsFalse(new ConfigurationManager().GetConfiguration(site, "Ratings").ContainsKey("ConfigurationName"));
        }
    }
}
