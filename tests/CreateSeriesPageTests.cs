/*
 * Installs the product, then drives the Create Series layouts page on a running web host. Without
 * query parameters the page reports a missing library, and an empty title is rejected. Cancel
 * redirects to the Source address without creating anything, OK creates the page and redirects,
 * and repeating the same title is refused. After the host is stopped, the test checks the series
 * page file on disk and the single list item, with its Speaker, empty Season and content type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>014: the Create Series page, through the web host after the product is installed.</summary>
    [TestClass]
    public class CreateSeriesPageTests
    {
        [TestMethod]
        public void CreatesASeriesPageWithTheEnteredValues()
        {
            string farm = TestFarm.Install();
            SPList library = new SPSite("http://localhost:18080/").OpenWeb().Lists["Series"];
            SPContentType series = library.ContentTypes["Series"];
            // The page needs the list id, the content type id, the root folder and a Source
            // address to redirect back to.
            string page = "http://localhost:18080/_layouts/CreateSeriesPage.aspx?List=" + library.ID + "&ContentTypeId=" + series.Id + "&RootFolder=/Series&Source=/Series/Forms/AllItems.aspx";

            Process host = TestFarm.StartWebHost(farm);
            try
            {
                StringAssert.Contains(TestFarm.Http("http://localhost:18080/_layouts/CreateSeriesPage.aspx", "BACKEND\\alice").Body, "Document Library Not Found");
                string form = TestFarm.Http(page, "BACKEND\\alice").Body;
                StringAssert.Contains(form, "Speaker");
                Dictionary<string, string> fields = TestFarm.HiddenFields(form);
                // The OK post is built on a copy, so the shared fields dictionary stays free of
                // button values for the next steps.
                StringAssert.Contains(TestFarm.Http(page, "BACKEND\\alice", new Dictionary<string, string>(fields) { { "btnOkay1", "OK" } }).Body, "Please supply a title.");
                fields["tsc5282FBB87B8F44bfA1B81C2F65F616DE_Title$TextField"] = "My Series #1";
                fields["tsc5282FBB87B8F44bfA1B81C2F65F616DE_Speaker$TextField"] = "Ada";
                // Cancel gets its own copy before OK is added, so the two posts differ only in
                // which button is pressed.
                Dictionary<string, string> cancel = new Dictionary<string, string>(fields) { { "btnCancel1", "Cancel" } };
                fields["btnOkay1"] = "OK";

                Assert.AreEqual("/Series/Forms/AllItems.aspx", TestFarm.Http(page, "BACKEND\\alice", cancel).Location);
                // The title "My Series #1" maps to the file name My_Series__1.aspx; the file must
                // not exist after Cancel.
                Assert.IsFalse(File.Exists(Path.Combine(farm, "webapps/portal/Series/My_Series__1.aspx")));
                var created = TestFarm.Http(page, "BACKEND\\alice", fields);
                // The response body is passed as the failure message so that a server error page
                // is visible when the 302 is missing.
                Assert.AreEqual(302, created.Status, created.Body);
                Assert.AreEqual("/Series/Forms/AllItems.aspx", created.Location);
                // The same title again: the page is kept and the form shows why nothing was created.
                StringAssert.Contains(TestFarm.Http(page, "BACKEND\\alice", fields).Body, "already exists");
            }
            finally
            {
                // Killing the host in finally means no web host process is left running when an
                // assertion fails.
                host.Kill();
            }
            StringAssert.Contains(File.ReadAllText(Path.Combine(farm, "webapps/portal/Series/My_Series__1.aspx")), "<h1>Series</h1>");
            // Single() also proves that the repeated title created no second item.
            SPListItem item = new SPSite("http://localhost:18080/").OpenWeb().Lists["Series"].Items.Single();
            Assert.AreEqual("Ada", item["Speaker"]);
            // Season was never entered, so the field stays null.
            Assert.IsNull(item["Season"]);
            Assert.AreEqual(series.Id.ToString(), item["ContentTypeId"]);
        }
    }
}
