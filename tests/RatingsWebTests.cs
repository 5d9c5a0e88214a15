/*
 * Drives the ratings web service, its pages and its features over HTTP as two accounts, Alice and
 * Bob, and checks the XML, markup and status codes that come back. Every service call goes through
 * Get and Post, which add the base URL in Service; each Post first loads a page to read a fresh
 * form digest for the same user. Most tests first make a rated item under a random source name
 * with NewItem, so runs against the same farm do not see each other's ratings. Later tests build a
 * separate farm or change list and web-part settings, and then read the result back through pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>009's ratings service and features and 005's administration pages, through the web host
    /// after the product is installed, as two users.</summary>
    [TestClass]
    public class RatingsWebTests : InstalledFarmTests
    {
        private const string Alice = "BACKEND\\alice";
        private const string Bob = "BACKEND\\bob";
        /// <summary>
        /// Base of every service path; helpers append paths such as "rateditems/{source}/{item}" to
        /// it.
        /// </summary>
        private const string Service = "http://localhost:18080/_layouts/Service.Ratings/";

        /// <summary>The form digest a page of the web gives its user.</summary>
        private static string Digest(string user)
        {
            // Loads EditRating.aspx as the given user and takes its hidden __REQUESTDIGEST, so
            // each digest belongs to the account that sends the post.
            return TestFarm.HiddenFields(TestFarm.Http("http://localhost:18080/_layouts/EditRating.aspx", user).Body)["__REQUESTDIGEST"];
        }

        private static (int Status, string Location, string Body) Post(string path, string user, string xml)
        {
            // Every call asks for a new digest, so each Post makes two requests: one for the page
            // and one that sends the form fields "__REQUESTDIGEST" and "xml".
            return TestFarm.Http(Service + path, user, new Dictionary<string, string> { { "__REQUESTDIGEST", Digest(user) }, { "xml", xml } });
        }

        private static XmlDocument Get(string path, string user)
        {
            var response = TestFarm.Http(Service + path, user);
            // A status other than 200 fails the test with the response body as its message, before
            // any XML parsing.
            Assert.AreEqual(200, response.Status, response.Body);
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(response.Body);
            return xml;
        }

        private static string Rating(int ratingId, int value, string comment)
        {
            // Builds the XML by plain concatenation, so a comment is sent as written; a ratingId
            // of 0 posts a new rating, and an existing id changes that rating.
            return "<Rating><ratingid>" + ratingId + "</ratingid><rating>" + value + "</rating><comment>" + comment + "</comment></Rating>";
        }

        private static string NewItem(string source)
        {
            // Creates the item "ep1" under the given source as Alice and then returns the path of
            // that item, not the path it was posted to.
            Assert.AreEqual(200, Post("rateditems/" + source + "/x", Alice, "<RatedItem><itemId>ep1</itemId><title>Episode 1</title><url>/ep1</url><rollUp></rollUp></RatedItem>").Status);
            return "rateditems/" + source + "/ep1";
        }

        private static int RatingId(string body)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(body);
            // Reads the id from the Rating XML that the service returns after a post.
            return int.Parse(xml.SelectSingleNode("/Rating/ratingid").InnerText);
        }

        [TestMethod]
        public void ItemsAreRatedOncePerUserAndOnlyByTheirOwnerChanged()
        {
            // A random source name gives this test an item with no ratings yet.
            string item = NewItem("web-" + Guid.NewGuid().ToString("N"));
            Assert.AreEqual("Episode 1", Get(item, Bob).SelectSingleNode("/RatedItem/title").InnerText);
            var alices = Post(item + "/x", Alice, Rating(0, 5, "great"));
            Assert.AreEqual(200, alices.Status, alices.Body);
            Assert.AreEqual(200, Post(item + "/x", Bob, Rating(0, 2, "meh")).Status);
            // A second new rating from the same user is refused with 405, and so is a change to
            // another user's rating.
            Assert.AreEqual(405, Post(item + "/x", Bob, Rating(0, 3, "twice")).Status);
            Assert.AreEqual(405, Post(item + "/x", Bob, Rating(RatingId(alices.Body), 1, "not mine")).Status);
            Assert.AreEqual(200, Post(item + "/x", Alice, Rating(RatingId(alices.Body), 4, "good")).Status);

            // Alice changed her 5 to 4 and Bob gave 2, so the average is (4 + 2) / 2 = 3.
            Assert.AreEqual("3", Get(item, Bob).SelectSingleNode("/RatedItem/averageRating").InnerText);
            Assert.AreEqual(2, Get(item + "/", Bob).SelectNodes("//Rating").Count);
            Assert.AreEqual("good", Get(item + "/user", Alice).SelectSingleNode("/Rating/comment").InnerText);
            // With size 1, sorted by rating ascending, page 1 holds only the lowest rating, Bob's
            // 2 with "meh".
            XmlDocument page = Get(item + "/x?page=1&size=1&sort=rating&dir=asc", Bob);
            Assert.AreEqual(1, page.SelectNodes("//Rating").Count);
            Assert.AreEqual("meh", page.SelectSingleNode("//Rating/comment").InnerText);

            // The helper resolves a service URL of either scheme to the ratings, not to a file.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost:18080/default.aspx", ""), new System.Web.HttpResponse(new StringWriter()))
                { User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(Bob), null) };
            // The context above carries Bob as its user, so his "meh" comment must be in the
            // response even though the URL uses https.
            StringAssert.Contains(Microsoft.MSIT.Ratings.Web.RatingsFieldHelper.GetWebResponse("https://localhost:18080/_layouts/Service.Ratings/" + item + "/"), "<comment>meh</comment>");
        }

        [TestMethod]
        public void RatingsAreCommentedAndEvaluated()
        {
            string item = NewItem("web-" + Guid.NewGuid().ToString("N"));
            // Alice rates the item, and Bob then adds two comments to that rating.
            int ratingId = RatingId(Post(item + "/x", Alice, Rating(0, 4, "rated")).Body);
            string rating = item + "/" + ratingId;
            foreach (string text in new[] { "first", "second" })
            {
                var comment = Post(rating + "/x", Bob, "<RatingComment><commentid>0</commentid><comment>" + text + "</comment></RatingComment>");
                Assert.AreEqual(200, comment.Status, comment.Body);
            }
            Assert.AreEqual(2, Get(rating + "/x", Alice).SelectNodes("//RatingComment").Count);
            // Two comments at size 1 make two pages, so page 2 holds exactly one.
            Assert.AreEqual(1, Get(rating + "/x?page=2&size=1&sort=created&dir=asc", Alice).SelectNodes("//RatingComment").Count);

            // Alice cannot evaluate her own rating, Bob can evaluate it once, and his second
            // evaluation is refused, which leaves one positive evaluation.
            Assert.AreEqual(405, Post(rating + "/x/true", Alice, "").Status);
            Assert.AreEqual(200, Post(rating + "/x/true", Bob, "").Status);
            Assert.AreEqual(405, Post(rating + "/x/false", Bob, "").Status);
            Assert.AreEqual("1", Get(item + "/user", Alice).SelectSingleNode("/Rating/positiveevals").InnerText);
        }

        [TestMethod]
        public void UsersSkinsAndConfigurationAreServedAndBadCallsRefused()
        {
            // Any user id in the path returns the account that made the request.
            Assert.AreEqual("BACKEND\\bob", Get("users/anything", Bob).SelectSingleNode("/UserAccount/lobUserId").InnerText);
            StringAssert.Contains(Get("skins/Raters/Default.htm", Bob).SelectSingleNode("/Skin/html").InnerText, "ratings-rater");
            Assert.AreEqual("Default.htm", Get("config/AnyList", Bob).SelectSingleNode("//setting[@key='RaterSkin']").InnerText);
            // A source with no item id is a bad request (400), an unknown item is 404, and the
            // users path takes no POST (405).
            Assert.AreEqual(400, TestFarm.Http(Service + "rateditems/source", Bob).Status);
            Assert.AreEqual(404, TestFarm.Http(Service + "rateditems/source/missing-item", Bob).Status);
            Assert.AreEqual(405, Post("users/anything", Bob, "").Status);
        }

        [TestMethod]
        public void RatingPagesLoadTheRatingsClient()
        {
            string page = TestFarm.Http("http://localhost:18080/RatingsDemo.aspx?cs=demo&item=ep1", Alice).Body;
            // The call holds the query parameter names 'cs' and 'item', not their values "demo"
            // and "ep1".
            StringAssert.Contains(page, "LoadContentRatingReview('@DefaultSettings$','Combined','Review','cs','item',null,null,null,null);");
            StringAssert.Contains(page, "var _servicePrefix = '/_layouts/Service.Ratings';");
            StringAssert.Contains(page, "src=\"/ContentRatingResourceFiles/Scripts/Ratings.js\"");
            StringAssert.Contains(TestFarm.Http("http://localhost:18080/ContentRatingResourceFiles/Scripts/Ratings.js", Alice).Body, "function LoadContentRatingReview(");
        }

        [TestMethod]
        public void ToolPaneSettingsChangeWhatTheRaterReads()
        {
            string pane = "http://localhost:18080/RatingsDemo.aspx?ToolPaneView=2&MSOTlPn_SelectedWpId=Review";
            string form = TestFarm.Http(pane, Alice).Body;
            StringAssert.Contains(form, "<option selected=\"selected\" value=\"@DefaultSettings$\">");
            Dictionary<string, string> fields = TestFarm.HiddenFields(form);
            // Captures the names of the text inputs in page order; the first two take the source
            // and item settings that are then posted back with the hidden fields.
            var texts = System.Text.RegularExpressions.Regex.Matches(form, "<input type=\"text\" value=\"[^\"]*\" name=\"([^\"]+)\"");
            fields[texts[0].Groups[1].Value] = "source";
            fields[texts[1].Groups[1].Value] = "episode";
            TestFarm.Http(pane, Alice, fields);
            // After the tool pane post, the page's call carries the new values where 'cs' and
            // 'item' stood before.
            StringAssert.Contains(TestFarm.Http("http://localhost:18080/RatingsDemo.aspx", Alice).Body, "'Review','source','episode',null,null,null,null);");
        }

        private const string Pages = "c0746c88-1a9d-4842-9d01-5cca78ce90ab";
        private const string Episode = "http://localhost:18080/SitePages/Episode.aspx";

        [TestMethod]
        public void PagesOfARatedLibraryAreRatedAsTheirItem()
        {
            string source = "{d8cfad81-49b8-4a7a-92ee-e01c7ad29702}@{" + Pages + "}";
            string item = "rateditems/" + source + "/1";
            // Creates the item only when it is absent, so the test can run again on a farm that
            // already holds it.
            if (TestFarm.Http(Service + item, Bob).Status == 404)
                Assert.AreEqual(200, Post("rateditems/" + source + "/x", Bob, "<RatedItem><itemId>1</itemId><title>Episode 1</title><url>/SitePages/Episode.aspx</url><rollUp></rollUp></RatedItem>").Status);
            var own = TestFarm.Http(Service + item + "/user", Bob);
            // When Bob already has a rating, its id is reused so the post changes it; a second new
            // rating would be refused with 405.
            var rated = Post(item + "/x", Bob, Rating(own.Status == 200 ? RatingId(own.Body) : 0, 4, ""));
            Assert.AreEqual(200, rated.Status, rated.Body);
            XmlDocument ratedItem = Get(item, Bob);
            // Rewrites the average with two decimals in the invariant culture, for example 4
            // becomes "4.00", to match the page's markup.
            string average = double.Parse(ratedItem.SelectSingleNode("/RatedItem/averageRating").InnerText, System.Globalization.CultureInfo.InvariantCulture).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            StringAssert.Contains(TestFarm.Http(Episode, Alice).Body, "LoadContentRatingReview('@DefaultSettings$','Rating','Rater','','','" + source + "','1','"
                + average + "','" + ratedItem.SelectSingleNode("/RatedItem/totalRatings").InnerText + "');");
        }

        [TestMethod]
        public void ListFormsLoadTheRatingsClientThroughThePageHead()
        {
            string form = TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + Pages + "&ID=1&ControlMode=Display", Alice).Body;
            StringAssert.Contains(form, "var _servicePrefix = '/_layouts/Service.Ratings';");
            // The script tag must come before the first renderListRatingControl call in the form.
            Assert.IsTrue(form.IndexOf("src=\"/ContentRatingResourceFiles/Scripts/Ratings.js\"") < form.IndexOf("renderListRatingControl('{" + Pages + "}'"));
            StringAssert.Contains(form, "ctx = new ContextInfo();ctx.listName = '{" + Pages + "}';");
        }

        [TestMethod]
        public void RoleBrokerShowsItsPartsToItsGroupsOnly()
        {
            // Before the broker is set up on Episode.aspx, Alice sees Reviews and Bob does not see
            // Rater.
            StringAssert.Contains(TestFarm.Http(Episode, Alice).Body, "<div id=\"Reviews\"");
            Assert.IsFalse(TestFarm.Http(Episode, Bob).Body.Contains("<div id=\"Rater\""));

            // The same page with the broker placed after the parts it lists, not yet set up.
            string markup = File.ReadAllText(Path.Combine(farm, "webapps/portal/SitePages/Episode.aspx")), broker = "<ratings:RoleBrokerWebPart ID=\"Broker\" runat=\"server\" />";
            // Removes the broker tag and puts it again just before the zone's closing tag, so that
            // it comes after the parts it lists.
            File.WriteAllText(Path.Combine(farm, "webapps/portal/SitePages/BrokerLast.aspx"), markup.Replace(broker, "").Replace("</SharePoint:WebPartZone>", broker + "</SharePoint:WebPartZone>"));
            string last = "http://localhost:18080/SitePages/BrokerLast.aspx";
            // Before it is set up, the broker placed last still lets Bob see Reviews.
            StringAssert.Contains(TestFarm.Http(last, Bob).Body, "<div id=\"Reviews\"");
            foreach (string page in new[] { Episode, last })
            {
                string pane = page + "?ToolPaneView=2&MSOTlPn_SelectedWpId=Broker";
                string form = TestFarm.Http(pane, Alice).Body;
                Dictionary<string, string> fields = TestFarm.HiddenFields(form);
                // The first two textareas of the broker's pane take a part id and a group name.
                var boxes = System.Text.RegularExpressions.Regex.Matches(form, "<textarea[^>]* name=\"([^\"]+)\"");
                fields[boxes[0].Groups[1].Value] = "Reviews";
                fields[boxes[1].Groups[1].Value] = "Episode Reviewers";
                TestFarm.Http(pane, Alice, fields);
                string bobs = TestFarm.Http(page, Bob).Body;
                // Once set up, Bob sees Rater and not Reviews while Alice still sees Reviews, in
                // both layouts, so the broker's place in the zone must not change the result.
                Assert.IsTrue(bobs.Contains("<div id=\"Rater\"") && !bobs.Contains("<div id=\"Reviews\""), bobs);
                StringAssert.Contains(TestFarm.Http(page, Alice).Body, "<div id=\"Reviews\"");
            }
        }

        [TestMethod]
        public void RatingsAreEnabledAndDisabledForAList()
        {
            // A request context is needed for SPContext.Current to resolve the web at that URL.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost:18080/default.aspx", ""), new System.Web.HttpResponse(new StringWriter()));
            SPWeb web = SPContext.Current.Web;
            // Lists.Add returns the new list's Guid, which then indexes the collection; the random
            // name keeps runs apart.
            SPList list = web.Lists[web.Lists.Add("Episodes " + Guid.NewGuid().ToString("N"), "", SPListTemplateType.GenericList)];
            Microsoft.MSIT.Ratings.Web.RatingsFieldHelper.EnableRatingsForList(list, true, true, "Podcasts");
            // Reads the list again by its ID before the fields added by the helper are checked.
            list = web.Lists[list.ID];
            Assert.IsInstanceOfType(list.Fields.GetFieldByInternalName("Rating"), typeof(Microsoft.MSIT.Ratings.Web.RatingsField));
            Assert.IsTrue(list.DefaultView.ViewFields.Exists("AverageRating"));
            Assert.AreEqual("Podcasts", Microsoft.MSIT.Ratings.Web.RatingsFieldHelper.GetCurrentListConfiguration(list));
            SPListItem item = list.Items.Add();
            item["Title"] = "Episode 1";
            item.Update();
            string form = TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + item.ID + "&ControlMode=Display", Alice).Body;
            // The title is sent URL-encoded, with the space as %20.
            StringAssert.Contains(form, "renderListRatingControl('{" + list.ID + "}','','" + item.ID + "',\"Episode%201\",'Lists/");
            StringAssert.Contains(form, "','Podcasts','{" + web.ID + "}');");
            item["Rating"] = "it's <b>";
            item.Update();
            StringAssert.Contains(TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + item.ID + "&ControlMode=Display", Alice).Body,
                "renderListRatingControl('{" + list.ID + "}','it\\u0027s \\u003cb\\u003e','");

            // After disabling, the Rating field is gone and the list has no configuration left.
            Microsoft.MSIT.Ratings.Web.RatingsFieldHelper.DisableRatingsForList(list, true, true);
            Assert.IsFalse(web.Lists[list.ID].Fields.ContainsField("Rating"));
            Assert.IsNull(Microsoft.MSIT.Ratings.Web.RatingsFieldHelper.GetCurrentListConfiguration(list));
        }

        [TestMethod]
        public void FarmFeatureKeepsTheStoreConfigurationAnAdministratorEntered()
        {
            // A separate farm built for this test, in which the solution is deployed again.
            string own = TestFarm.Create();
            SPFarm.Local.Solutions.Add(Path.Combine(own, "out/wsp/Microsoft.MSIT.Ratings.Web.wsp")).Deploy(DateTime.Now, true, true);
            Assert.IsNotNull(SPFarm.Local.Features[new Guid("6f7a8b9c-0d1e-4f2a-9b3c-4d5e6f7a8b9c")]);
            SPListItemCollection settings = new SPSite("http://localhost:18090/").RootWeb.Lists["Content Rating Store Configuration Settings"].Items;
            // The settings list must hold four entries, and the first value must keep the data
            // source that was entered.
            Assert.AreEqual(4, settings.Count);
            StringAssert.StartsWith((string)settings[0]["Value"], "Data Source=127.0.0.1,14330;");
        }

        [TestMethod]
        public void WebApplicationFeatureRegistersTheServiceInItsOwnWebApplicationOnly()
        {
            string own = TestFarm.Create();
            SPFarm.Local.Solutions.Add(Path.Combine(own, "out/wsp/Microsoft.MSIT.Ratings.Web.wsp")).Deploy(DateTime.Now, true, true);
            Guid services = new Guid("7a8b9c0d-1e2f-4a3b-8c4d-5e6f7a8b9c0d");
            SPWebApplication.Lookup(new Uri("http://localhost:18080/")).Features.Add(services);
            // Activation on the portal web application must not write the mapping into the central
            // web.config.
            Assert.IsFalse(File.ReadAllText(Path.Combine(own, "webapps/central/web.config")).Contains("*.Ratings/*"));
            SPWebApplication central = SPWebApplication.Lookup(new Uri("http://localhost:18090/"));
            central.Features.Add(services);
            // Activation and removal on central must leave the portal's mapping in place.
            central.Features.Remove(services);
            StringAssert.Contains(File.ReadAllText(Path.Combine(own, "webapps/portal/web.config")), "*.Ratings/*");
        }

        [TestMethod]
        public void ListFormsOfASubWebOpenUnderItsUrl()
        {
            SPList talks = new SPSite("http://localhost:18080/").OpenWeb("/talks").Lists["Talks"];
            string form = "/_layouts/listform.aspx?List=" + talks.ID + "&ID=1&ControlMode=Display";
            // The form opened under the /talks URL carries the ID of the list's parent web.
            StringAssert.Contains(TestFarm.Http("http://localhost:18080/talks" + form, Alice).Body, "','@DefaultSettings$','{" + talks.ParentWeb.ID + "}');");
            // The same form opened from the root web's URL must not return 200.
            Assert.AreNotEqual(200, TestFarm.Http("http://localhost:18080" + form, Alice).Status);
        }

        [TestMethod]
        public void AdministratorsFindEditAndDeleteRatings()
        {
            // A unique word lets the search find only this test's rating.
            string word = Guid.NewGuid().ToString("N");
            string source = "admin-" + word;
            string item = NewItem(source);
            int ratingId = RatingId(Post(item + "/x", Bob, Rating(0, 2, "findme " + word)).Body);

            string find = "http://localhost:18080/_layouts/FindRatings.aspx";
            // Hidden fields from a first GET are sent back with the search fields as a post-back.
            Dictionary<string, string> search = TestFarm.HiddenFields(TestFarm.Http(find, Alice).Body);
            search["hdnSearch"] = "1";
            search["txtCommentData"] = word;
            search["txtUserData"] = "bob";
            search["btnSearch"] = "Search";
            string found = TestFarm.Http(find, Alice, search).Body;
            StringAssert.Contains(found, "EditRating.aspx?RatingId=" + ratingId);

            string edit = "http://localhost:18080/_layouts/EditRating.aspx?RatingId=" + ratingId + "&Namespace=" + source;
            string form = TestFarm.Http(edit, Alice).Body;
            StringAssert.Contains(form, "findme " + word);
            Dictionary<string, string> save = TestFarm.HiddenFields(form);
            save["txtRatingCommentValue"] = "edited " + word;
            save["btnSubmit"] = "Save";
            // ClosePopUp('true') in the response marks a successful save.
            StringAssert.Contains(TestFarm.Http(edit, Alice, save).Body, "ClosePopUp('true');");
            Assert.AreEqual("edited " + word, Get(item + "/user", Bob).SelectSingleNode("/Rating/comment").InnerText);

            Dictionary<string, string> delete = TestFarm.HiddenFields(TestFarm.Http(edit, Alice).Body);
            delete["btnDelete"] = "Delete";
            // The copy without the digest must not delete; totalRatings still being 1 shows the
            // rating survived before the real delete brings it to 0.
            Dictionary<string, string> forged = new Dictionary<string, string>(delete);
            forged.Remove("__REQUESTDIGEST");
            Assert.IsFalse(TestFarm.Http(edit, Alice, forged).Body.Contains("ClosePopUp('true');"));
            Assert.AreEqual("1", Get(item, Alice).SelectSingleNode("/RatedItem/totalRatings").InnerText);
            StringAssert.Contains(TestFarm.Http(edit, Alice, delete).Body, "ClosePopUp('true');");
            Assert.AreEqual("0", Get(item, Alice).SelectSingleNode("/RatedItem/totalRatings").InnerText);
        }
    }
}
