/*
 * Installs the product and checks the download tracker from end to end. Enabling tracking on a
 * library adds count columns and a receiver and records the list in a tracking list. Downloads
 * served by the web host are then counted per item, moving a web rewrites the recorded addresses,
 * and the site, web and configuration features set up or remove their parts. In-process calls into
 * the tracker run under a fake HttpContext built by Request, which must be set before
 * SPContext.Current is read. It is cleared before the separate web host serves requests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>008: the download tracker's module, features, field type and receivers, after the
    /// product is installed.</summary>
    [TestClass]
    public class DownloadTrackerTests
    {
        /// <summary>
        /// Id of the site-scoped feature that the tests remove and add again. Removing it takes
        /// tracking out of the site.
        /// </summary>
        private static readonly Guid SiteFeature = new Guid("4b5c6d7e-8f9a-4b0c-9d1e-3f4a5b6c7d8e");

        private static string Install()
        {
            string farm = TestFarm.Install();
            // Sets a request on the root site's default page so that SPContext.Current resolves
            // inside the test process.
            Request("http://localhost:18080/default.aspx");
            return farm;
        }

        /// <summary>A request to this address, as the pages that call the tracker's public calls run in.</summary>
        private static void Request(string url)
        {
            // Replaces the current HttpContext, so every later call in this test sees this address
            // as the request being served, until Request is called again or the context is
            // cleared.
            HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            // The request runs as an administrator identity with no roles and Basic
            // authentication.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("BACKEND\\administrator", "Basic"), new string[0]);
        }

        private static SPList Library(SPWeb web, string title, string file)
        {
            // Lists.Add returns the new list's id, which is then used to fetch the list.
            SPList library = web.Lists[web.Lists.Add(title, "", SPListTemplateType.DocumentLibrary)];
            // Overwrite is true, so a repeated file name replaces the existing file instead of
            // failing.
            library.RootFolder.Files.Add(file, Encoding.UTF8.GetBytes("content of " + file), true);
            return library;
        }

        [TestMethod]
        public void DownloadsOfTrackedFilesAreCountedOnTheirItem()
        {
            string farm = Install();
            SPWeb web = SPContext.Current.Web;
            SPList docs = Library(web, "Docs", "report.pdf");
            // This file has no extension and is still counted, as the check on the second item
            // shows.
            docs.RootFolder.Files.Add("README", Encoding.UTF8.GetBytes("no extension"), true);
            GlobalFunctions.EnableDownloadTracking(docs);
            // This library is left untracked, so it must not receive the count column.
            Library(web, "Other", "free.pdf");
            // Cleared before the web host takes over; the HTTP requests below do not use this
            // process's context.
            HttpContext.Current = null;

            Process host = TestFarm.StartWebHost(farm);
            try
            {
                // Two downloads by one user and one by another give 3 total and 2 unique, as
                // asserted below.
                foreach (string user in new[] { "BACKEND\\alice", "BACKEND\\alice", "BACKEND\\bob" })
                    Assert.AreEqual(200, TestFarm.Http("http://localhost:18080/Docs/report.pdf", user).Status);
                Assert.AreEqual(200, TestFarm.Http("http://localhost:18080/Other/free.pdf", "BACKEND\\bob").Status);
                Assert.AreEqual(200, TestFarm.Http("http://localhost:18080/Docs/README", "BACKEND\\bob").Status);
            }
            finally
            {
                host.Kill();
            }
            SPWeb after = new SPSite("http://localhost:18080/").RootWeb;
            SPListItem item = after.Lists["Docs"].Items[0];
            Assert.AreEqual(3.0, item["Total Downloads"]);
            Assert.AreEqual(2.0, item["Total Unique Downloads"]);
            // The file without an extension was downloaded once.
            Assert.AreEqual(1.0, after.Lists["Docs"].Items[1]["Total Downloads"]);
            Assert.IsFalse(after.Lists["Other"].Fields.ContainsField("Total Downloads"));

            // The module is registered in the web application that has the feature, and only there.
            Guid module = new Guid("3a4b5c6d-7e8f-4a9b-8c0d-2e3f4a5b6c7d");
            // Reads a web application's web.config on disk and looks for the module entry.
            Func<string, bool> registered = app => File.ReadAllText(Path.Combine(farm, "webapps", app, "web.config")).Contains("DownloadTrackerHttpModule");
            Assert.IsFalse(registered("central"));
            // Activating the module feature on the central administration application and removing
            // it from the portal moves the registration. The entry appears in the central config
            // and leaves the portal one.
            SPWebService.ContentService.WebApplications.Single(a => a.IsAdministrationWebApplication).Features.Add(module);
            SPWebApplication.Lookup(new Uri("http://localhost:18080/")).Features.Remove(module);
            Assert.IsTrue(registered("central"));
            Assert.IsFalse(registered("portal"));
        }

        [TestMethod]
        public void TrackingIsEnabledAndDisabledOnAList()
        {
            Install();
            SPWeb web = SPContext.Current.Web;
            SPList docs = Library(web, "Docs", "a.pdf");
            GlobalFunctions.EnableDownloadTracking(docs);
            docs = web.Lists["Docs"];
            // Enabling tracking adds the count column to the default view as well as to the list.
            Assert.IsTrue(docs.DefaultView.ViewFields.Exists("Total Downloads"));
            // Single() requires that enabling adds exactly one receiver, and that it is
            // ItemDeleting.
            Assert.AreEqual(SPEventReceiverType.ItemDeleting, docs.EventReceivers.Cast<SPEventReceiverDefinition>().Single().Type);
            SPList tracked = web.Lists["Download Tracker Lists Enabled"];
            Assert.AreEqual("/Docs", tracked.Items[0]["Title"]);
            // The tracking list identifies each list by its web id and list id joined with "@".
            Assert.AreEqual(web.ID + "@" + docs.ID, tracked.Items[0]["WebId@ListId"]);

            SPList store = web.Lists[web.Lists.Add("Reports", "", SPListTemplateType.GenericList)];
            store.Fields.Add(new SPField(store.Fields, "UploadFilesField", "Files"));
            GlobalFunctions.EnableDownloadTracking(web.Lists["Reports"]);
            // A list with the upload field is recorded by its file-store folder address, not by
            // its list address.
            string storeUrl = "/_layouts/NetworkFileStore/UploadFolder/" + web.ID + "/" + store.ID;
            Assert.AreEqual(storeUrl, web.Lists["Download Tracker Lists Enabled"].Items[1]["Title"]);

            GlobalFunctions.DisableDownloadTracking(docs);
            GlobalFunctions.DisableDownloadTracking(web.Lists["Reports"]);
            Assert.IsFalse(web.Lists["Docs"].Fields.ContainsField("Total Downloads"));
            Assert.AreEqual(0, web.Lists["Download Tracker Lists Enabled"].ItemCount);
            // Disabling also removes the folder address from the site's cached tracking list, not
            // only from the list.
            CollectionAssert.DoesNotContain(Cache.GetCacheTrackingList(SPContext.Current.Site), storeUrl);
        }

        [TestMethod]
        public void MovingAWebRewritesItsTrackedUrls()
        {
            Install();
            SPWeb root = SPContext.Current.Web;
            SPWeb sub = root.Webs.Add("podcasts", "Podcasts", "", 1033, "STS#0", false, false);
            root.Webs.Add("podcastsx", "Podcasts X", "", 1033, "STS#0", false, false);
            // Removing and adding the feature again runs its activation once more, which gives the
            // subweb created above its receiver.
            new SPSite("http://localhost:18080/").Features.Remove(SiteFeature);
            new SPSite("http://localhost:18080/").Features.Add(SiteFeature);
            Assert.AreEqual(1, new SPSite("http://localhost:18080/").OpenWeb("/podcasts").EventReceivers.Count);
            // "podcastsx" starts with "podcasts", so moving the first web must leave the second
            // web's recorded address unchanged.
            foreach (string url in new[] { "podcasts", "podcastsx" })
            {
                Request("http://localhost:18080/" + url + "/default.aspx");
                // Each pass sets the request to that subweb, so the Episodes library is created
                // and tracked in that web.
                GlobalFunctions.EnableDownloadTracking(Library(SPContext.Current.Web, "Episodes", "e1.mp3"));
            }

            sub = new SPSite("http://localhost:18080/").OpenWeb("/podcasts");
            // Setting ServerRelativeUrl and calling Update moves the web. Only /podcasts/Episodes
            // becomes /shows/Episodes.
            sub.ServerRelativeUrl = "/shows";
            sub.Update();
            SPListItemCollection tracked = new SPSite("http://localhost:18080/").RootWeb.Lists["Download Tracker Lists Enabled"].Items;
            CollectionAssert.AreEquivalent(new[] { "/shows/Episodes", "/podcastsx/Episodes" }, tracked.Cast<SPListItem>().Select(i => i["Title"]).ToArray());
        }

        [TestMethod]
        public void SiteAndWebFeaturesSetUpConfigurationAndNewWebs()
        {
            Install();
            SPSite site = new SPSite("http://localhost:18080/");
            site.Features.Add(new Guid("6d7e8f9a-0b1c-4d2e-9f3a-5b6c7d8e9f0a"));
            site.Features.Add(new Guid("7e8f9a0b-1c2d-4e3f-8a4b-6c7d8e9f0a1b"));
            // The empty OptOutFileExtensions value shows that activation seeded a DownloadTracker
            // entry in the configuration.
            Assert.AreEqual("", new Microsoft.MSIT.DownloadTracker.Configuration.ConfigurationManager().GetConfiguration(site, "DownloadTracker")["OptOutFileExtensions"]);
            // Read through the second web application, the configuration holds a single name,
            // DownloadTracker.
            Assert.AreEqual("DownloadTracker", new Microsoft.MSIT.DownloadTracker.Configuration.ConfigurationManager().GetDistinctConfigurationNamesKeys(new SPSite("http://localhost:18090/"), "Download Tracker Configuration").Keys.Single());

            SPWeb web = SPContext.Current.Web.Webs.Add("news", "News", "", 1033, "STS#0", false, false);
            web.Features.Add(new Guid("5c6d7e8f-9a0b-4c1d-8e2f-4a5b6c7d8e9f"));
            // Activating the web feature on a new subweb adds exactly one receiver, for WebMoved;
            // deactivating it removes that receiver.
            Assert.AreEqual(SPEventReceiverType.WebMoved, new SPSite("http://localhost:18080/").OpenWeb("/news").EventReceivers.Cast<SPEventReceiverDefinition>().Single().Type);
            new SPSite("http://localhost:18080/").OpenWeb("/news").Features.Remove(new Guid("5c6d7e8f-9a0b-4c1d-8e2f-4a5b6c7d8e9f"));
            Assert.AreEqual(0, new SPSite("http://localhost:18080/").OpenWeb("/news").EventReceivers.Count);

            // The configuration feature activated on a web creates the missing list in the site's root web.
            new SPSite("http://localhost:18080/").RootWeb.Lists["ConfigurationData"].Delete();
            new SPSite("http://localhost:18080/").OpenWeb("/news").Features.Add(new Guid("7e8f9a0b-1c2d-4e3f-8a4b-6c7d8e9f0a1b"));
            // Read through the site object opened before the delete, the recreated list is seeded
            // again.
            Assert.AreEqual("", new Microsoft.MSIT.DownloadTracker.Configuration.ConfigurationManager().GetConfiguration(site, "DownloadTracker")["OptOutFileExtensions"]);
        }

        [TestMethod]
        public void SiteFeatureDeactivationTakesTrackingOut()
        {
            Install();
            SPWeb web = SPContext.Current.Web;
            GlobalFunctions.EnableDownloadTracking(Library(web, "Docs", "a.pdf"));
            new SPSite("http://localhost:18080/").Features.Remove(SiteFeature);
            web = new SPSite("http://localhost:18080/").RootWeb;
            // Deactivating the site feature deletes the tracking list, removes the column from
            // enabled libraries and drops the root web's receivers.
            Assert.IsNull(web.Lists.TryGetList("Download Tracker Lists Enabled"));
            Assert.IsFalse(web.Lists["Docs"].Fields.ContainsField("Total Downloads"));
            Assert.AreEqual(0, web.EventReceivers.Count);
        }
    }
}
