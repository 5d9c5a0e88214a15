/*
 * Drives the content query parts on ObviDor.aspx end to end over HTTP. The class installs the
 * product into a test farm once and starts a web host process, then kills that process after every
 * test has run. Part fetches the page as a user and cuts out one part's markup, and Titles pulls
 * the shown item titles from that markup. Edit opens a part's tool pane, scrapes the fields a
 * browser would post, changes some of them and posts the form back. Every test shares the one
 * installed farm and host, so tests that change settings or list data restore them in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>002: the content query parts, their editors, providers and filter/sort links on the example
    /// page ObviDor.aspx, through the web host after the product is installed, over the example farm's
    /// "Catalog" list (alice's Alpha and Delta, bob's Bravo and Charlie) and its "Categories" list.</summary>
    [TestClass]
    public class ObviDorTests
    {
        /// <summary>
        /// Part appends a query string to this address, and Edit appends the tool pane keys to it.
        /// </summary>
        private const string Page = "http://localhost:18080/ObviDor.aspx";
        private const string Alice = "BACKEND\\alice";
        /// <summary>
        /// Set in Install and killed in Stop, so it lives across all tests of the class.
        /// </summary>
        private static Process host;
        /// <summary>
        /// The root web's user id for the bob account, which the carousel test passes as its uid
        /// key.
        /// </summary>
        private static int bob;

        [ClassInitialize]
        public static void Install(TestContext context)
        {
            string farm = TestFarm.Install();
            // EnsureUser makes sure the account exists in the root web and returns its ID, so the
            // id is known before any page is requested.
            bob = new SPSite("http://localhost:18080/").RootWeb.EnsureUser("BACKEND\\bob").ID;
            host = TestFarm.StartWebHost(farm);
        }

        [ClassCleanup]
        public static void Stop()
        {
            // The host is killed outright; nothing waits for requests in flight.
            host.Kill();
        }

        /// <summary>A part's markup on the page requested with this query string.</summary>
        private static string Part(string query, string part, string user = Alice)
        {
            string html = TestFarm.Http(Page + "?" + query, user).Body;
            // The part's body starts at its div with the ms-WPBody class; the assertion message is
            // the whole page, so a failure shows what was served.
            int start = html.IndexOf("<div id=\"" + part + "\" class=\"ms-WPBody\">");
            Assert.IsTrue(start >= 0, html);
            // The search resumes past this part's own opening tag (29 characters plus the id), so
            // the next ms-WPBody marker found belongs to the following part; with none left, the
            // slice runs to the end of the page.
            int end = html.IndexOf("class=\"ms-WPBody\">", start + part.Length + 30);
            return html.Substring(start, (end < 0 ? html.Length : end) - start);
        }

        /// <summary>The titles of the items a query part shows, in order.</summary>
        private static string Titles(string part)
        {
            // Each match is an element whose class ends in cbq-title or carousel-item, and group 2
            // is its trimmed text up to the next tag. For example, class="cbq-title">  Alpha <
            // yields Alpha. No matches give an empty string.
            return string.Join(",", Regex.Matches(part, "(cbq-title|carousel-item)\"[^>]*>\\s*([^<]*?)\\s*<").Cast<Match>().Select(m => m.Groups[2].Value));
        }

        /// <summary>
        /// Base64 output can contain +, / and =, so it is URL-escaped to reach the server intact as
        /// one query value.
        /// </summary>
        private static string Base64(string caml) { return Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(caml))); }

        /// <summary>The fields a browser posts from the page: inputs (checked check boxes only) and selections.</summary>
        private static Dictionary<string, string> Form(string html)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only input tags whose attributes are all written as name="value" pairs are matched,
            // and their values are HTML-decoded.
            foreach (Match input in Regex.Matches(html, "<input((?:\\s+\\w+=\"[^\"]*\")*)\\s*/?>"))
            {
                Dictionary<string, string> a = new Dictionary<string, string>();
                foreach (Match attribute in Regex.Matches(input.Groups[1].Value, "(\\w+)=\"([^\"]*)\"")) a[attribute.Groups[1].Value] = WebUtility.HtmlDecode(attribute.Groups[2].Value);
                // Like a browser, only named text, hidden or checked inputs are posted, so
                // unchecked boxes are dropped; a checked box without a value posts "on". A later
                // input with the same name overwrites an earlier one.
                if (a.ContainsKey("name") && (a["type"] == "text" || a["type"] == "hidden" || a.ContainsKey("checked")))
                    form[a["name"]] = a.ContainsKey("value") ? a["value"] : (a["type"] == "checkbox" ? "on" : "");
            }
            // For each named select, the first option marked selected after it gives the posted
            // value; Singleline lets the match cross line breaks.
            foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]+)\".*?<option selected=\"selected\" value=\"([^\"]*)\"", RegexOptions.Singleline))
                form[select.Groups[1].Value] = select.Groups[2].Value;
            return form;
        }

        /// <summary>Opens the tool pane on a part, changes some fields and posts it (OK); returns the pane's fields before.</summary>
        private static Dictionary<string, string> Edit(string part, params string[] changes)
        {
            // ToolPaneView=2 together with the part id opens the editing tool pane for that one
            // part.
            string url = Page + "?ToolPaneView=2&MSOTlPn_SelectedWpId=" + part;
            // The pane is fetched first so the post carries all of its current fields, including
            // hidden state. The copy keeps the fields from before the changes intact for the
            // caller.
            Dictionary<string, string> before = Form(TestFarm.Http(url, Alice).Body), form = new Dictionary<string, string>(before);
            // Changes come as name and value pairs, so an odd count of arguments throws when the
            // last value is read.
            for (int i = 0; i < changes.Length; i += 2) form[changes[i]] = changes[i + 1];
            // Only a 200 status is checked here; the callers verify the effect by reading the page
            // again.
            Assert.AreEqual(200, TestFarm.Http(url, Alice, form).Status);
            return before;
        }

        [TestMethod]
        public void AnItemAddedThroughTheListFormIsItsAuthorsOwn()
        {
            // The list's new-item form, addressed by the Catalog list's id.
            string form = "http://localhost:18080/_layouts/listform.aspx?List=" + new SPSite("http://localhost:18080/").RootWeb.Lists["Catalog"].ID + "&ControlMode=New";
            // The form's hidden fields are carried into the post, and the visible fields are then
            // set by their control names.
            Dictionary<string, string> fields = TestFarm.HiddenFields(TestFarm.Http(form, Alice).Body);
            fields["Field_Title$TextField"] = "Echo";
            fields["Field_Category$TextField"] = "Music";
            fields["Field_Price$TextField"] = "15";
            fields["Save"] = "Save";
            // Posting as the Alice account makes that account the new item's author.
            TestFarm.Http(form, Alice, fields);
            try
            {
                // The filter is Category equal to Music, sorted by Price descending (SO1=FALSE).
                // Echo, at 15, falls between Bravo and Delta.
                Assert.AreEqual("Bravo,Echo,Delta", Titles(Part("FO1=Eq&FF1=Category&FT1=Text&FV1=Music&SF1=Price&SO1=FALSE", "Results")));
                // Provided shows the requesting user's own items, so Echo joins the Alice
                // account's list while bob's view stays the same.
                Assert.AreEqual("Alpha,Delta,Echo", Titles(Part("", "Provided")));
                Assert.AreEqual("Bravo,Charlie", Titles(Part("", "Provided", "BACKEND\\bob")));
            }
            finally
            {
                // The item is deleted even when an assertion fails, so later tests still see only
                // the four example items.
                new SPSite("http://localhost:18080/").RootWeb.Lists["Catalog"].Items.First(i => i.Title == "Echo").Delete();
            }
        }

        [TestMethod]
        public void OrChosenInTheToolPaneWidensTheProvidedQuery()
        {
            Dictionary<string, string> before = Edit("Logical", "ToolPane$Operation", "OR");
            try
            {
                Assert.AreEqual("AND", before["ToolPane$Operation"]);
                // With OR, the Alice account's own items (Alpha, Delta) are joined by every Books
                // item (Charlie); under AND, only the account's Books items would show.
                Assert.AreEqual("Alpha,Charlie,Delta", Titles(Part("cat=Books", "Provided")));
            }
            finally
            {
                // Restores AND, the value the other tests expect.
                Edit("Logical", "ToolPane$Operation", "AND");
            }
        }

        [TestMethod]
        public void QueryPartsFilterSortAndPageByTheAddress()
        {
            // Sorted by Price descending, Charlie comes before Alpha, so Charlie is the dearer
            // Books item.
            Assert.AreEqual("Charlie,Alpha", Titles(Part("FO1=Eq&FF1=Category&FT1=Text&FV1=Books&SF1=Price&SO1=FALSE", "Results")));
            // ppg is the Paged part's page key: its query string prefix "p" followed by "pg". With
            // two items per page, page 2 holds the third and fourth items, and the pager links
            // page 1 and marks 2 as current.
            string paged = Part("ppg=2", "Paged");
            Assert.AreEqual("Charlie,Delta", Titles(paged));
            StringAssert.Contains(paged, "<a class=\"cbq-page\" href=\"javascript:cbqGoToPage('ppg', 1);\">1</a> <span class=\"cbq-page-current\">2</span>");
        }

        [TestMethod]
        public void EditorPartsShowAndSaveTheQueryViewFieldsXslAndPaging()
        {
            // Raises the page size to 3 and narrows the view fields to Price alone.
            Dictionary<string, string> before = Edit("Paged", "Paged_CBQOverridePropertiesToolPart$txt_pageSize", "3", "Paged_CBQOverrideToolPart$txt_viewFields", "Price,Number");
            try
            {
                // The stored query is CAML that holds a {skip} placeholder, which the part fills
                // from the address.
                StringAssert.Contains(before["Paged_CBQOverrideToolPart$Query_HIDDEN"], "<Value Type='Text'>{skip}</Value>");
                // View fields are Name,Type pairs separated by semicolons.
                Assert.AreEqual("Category,Text;Price,Number", before["Paged_CBQOverrideToolPart$txt_viewFields"]);
                Assert.AreEqual("/Style Library/XSL Style Sheets/CBQOverrideMain.xsl", before["Paged_CBQOverrideToolPart$txt_mainXslLink"]);
                // The prefix the Paged part puts before each address key it reads, as in ppg and
                // pFO1.
                Assert.AreEqual("p", before["Paged_CBQOverridePropertiesToolPart$txt_queryString"]);
                Assert.AreEqual("on", before["Paged_CBQOverridePropertiesToolPart$chk_EnablePaging"]);
                string paged = Part("ppg=2", "Paged");
                // With three items per page, page 2 holds only the fourth item.
                Assert.AreEqual("Delta", Titles(paged));
                // Category is no longer a view field, so no cbq-field-Category markup is rendered.
                Assert.IsFalse(paged.Contains("cbq-field-Category"), paged);
            }
            finally
            {
                // Puts back the page size and view fields that the other tests rely on.
                Edit("Paged", "Paged_CBQOverridePropertiesToolPart$txt_pageSize", "2", "Paged_CBQOverrideToolPart$txt_viewFields", "Category,Text;Price,Number");
            }
        }

        [TestMethod]
        public void CarouselRendersItsProvidersItemsWithTheSettingsOfItsToolPart()
        {
            // uid carries the bob account's id, and the carousel shows that user's items.
            string carousel = Part("uid=" + bob, "Carousel");
            Assert.AreEqual("Bravo,Charlie", Titles(carousel));
            // The \1 back-reference requires the script to construct CarouselClass with the same
            // 32-character id as the items div. The 454px width and the second argument, 2, come
            // from the tool part's settings edited below.
            StringAssert.Matches(carousel, new Regex("<div id=\"(\\w{32})\" class=\"carousel-items\" style=\"width:454px;height:400px;.*new CarouselClass\\('\\1', 2, 3, 4, 3, 3500, 1\\)", RegexOptions.Singleline));
            Dictionary<string, string> before = Edit("Carousel", "txt_numSize", "3", "txt_carouselWidth", "300");
            try
            {
                Assert.AreEqual("2", before["txt_numSize"]);
                Assert.AreEqual("StrongEaseIn", before["list_Easing"]);
                carousel = Part("uid=" + bob, "Carousel");
                StringAssert.Contains(carousel, "width:300px");
                // After txt_numSize is changed to 3, the second constructor argument follows it.
                StringAssert.Contains(carousel, "', 3, 3, 4, 3, 3500, 1)");
            }
            finally
            {
                // Restores the size and width so the earlier assertions hold on the next run.
                Edit("Carousel", "txt_numSize", "2", "txt_carouselWidth", "454");
            }
        }

        [TestMethod]
        public void ProvidersGiveTheConnectedPartsTheirQuery()
        {
            // With no cat key, the part shows only the requesting user's items; cat=Music narrows
            // these to Delta, and bob's Books item is Charlie.
            Assert.AreEqual("Alpha,Delta", Titles(Part("", "Provided")));
            Assert.AreEqual("Delta", Titles(Part("cat=Music", "Provided")));
            Assert.AreEqual("Charlie", Titles(Part("cat=Books", "Provided", "BACKEND\\bob")));
            // The Logical part renders its combined CAML HTML-encoded, with the Category term
            // inside an And.
            StringAssert.Contains(Part("cat=Music", "Logical"), "&lt;And&gt;&lt;Eq&gt;&lt;FieldRef Name=&quot;Category&quot;&gt;");
            // With no uid key, the carousel has no user to select items for and shows nothing.
            Assert.AreEqual("", Titles(Part("", "Carousel")));
        }

        [TestMethod]
        public void FilterSortAndResetLinksShowTheKeysTheQueryPartsRead()
        {
            string filter = Part("", "Filter");
            // A filter link passes field, value, operation and type to addFilterQS, HTML-encoded
            // inside the href.
            StringAssert.Contains(filter, "<div class=\"iscbq-filter-item\"><a href=\"javascript:addFilterQS(&#39;Category&#39;, &#39;Music&#39;, &#39;Eq&#39;, &#39;Text&#39;);\">Music</a></div>");
            StringAssert.Contains(Part("", "Sort"), "<a href=\"javascript:addSortQS('Price', false);\">Price</a>");
            StringAssert.Contains(Part("", "Reset"), "<a href=\"javascript:cleanFilterSortQS('All');\">Reset Filter Options</a>");
            // The script that the links call is served from the web host.
            StringAssert.Contains(TestFarm.Http("http://localhost:18080/scripts/cbqfiltersort.js", Alice).Body, "function addFilterQS(field, value, operation, type)");

            // The address produced by clicking the Music filter and the Price sort: FO, FF, FT and
            // FV give operation, field, type and value, and SF and SO give the sort field and
            // whether the sort is ascending.
            string clicked = "FO1=Eq&FF1=Category&FT1=Text&FV1=Music&SF1=Price&SO1=FALSE";
            // Once the address carries a term, its link is rendered with the selected class, and
            // the sort cell gets a descending image class.
            StringAssert.Contains(Part(clicked, "Filter"), "<div class=\"iscbq-filter-selected\"><a href=\"javascript:addFilterQS(&#39;Category&#39;, &#39;Music&#39;");
            StringAssert.Contains(Part(clicked, "Sort"), "<td class=\"iscbq-sort-selected\"><a href=\"javascript:addSortQS('Price', false);\">Price</a></td><td class=\"iscbq-sort-img-desc\">");
            Assert.AreEqual("Bravo,Delta", Titles(Part(clicked, "Results")));
        }

        [TestMethod]
        public void FilterTermsAreJoinedWithAndAndSortKeysFollowEachOther()
        {
            // Terms with numbers 1 and 2 are joined with AND: only Charlie is a Books item priced
            // at 20 or more.
            Assert.AreEqual("Charlie", Titles(Part("FO1=Eq&FF1=Category&FT1=Text&FV1=Books&FO2=Geq&FF2=Price&FT2=Number&FV2=20", "Results")));
            // Sort keys apply in order: Category ascending puts Books (Charlie, Alpha) before
            // Music (Bravo, Delta), and Price descending orders each group.
            Assert.AreEqual("Charlie,Alpha,Bravo,Delta", Titles(Part("SF1=Category&SO1=TRUE&SF2=Price&SO2=FALSE", "Results")));
            // Paged reads only its p-prefixed keys, so the Music term is not applied: Charlie, a
            // Books item, still shows under Price greater than 10.
            Assert.AreEqual("Bravo,Charlie", Titles(Part("FO1=Eq&FF1=Category&FT1=Text&FV1=Music&pFO1=Gt&pFF1=Price&pFT1=Number&pFV1=10", "Paged")));
            // With FT1 left out, the Music filter still applies.
            Assert.AreEqual("Bravo,Delta", Titles(Part("FO1=Eq&FF1=Category&FV1=Music", "Results")));
        }

        [TestMethod]
        public void FilterGroupsShowTheirOwnListsTitlesAndTheEditorsTextAsText()
        {
            SPWeb web = new SPSite("http://localhost:18080/").RootWeb;
            // A separate list with one untitled item and one titled item, which the second filter
            // group reads.
            SPList cats = web.Lists[web.Lists.Add("Cat", "", SPListTemplateType.GenericList)];
            cats.Items.Add().Update();
            SPListItem tabby = cats.Items.Add();
            tabby["Title"] = "Tabby";
            tabby.Update();
            // Groups are separated by semicolons, and each group is
            // title|list|field|operation|type. The markup in the first title checks that titles
            // are encoded.
            Dictionary<string, string> before = Edit("Filter", "ToolPane$FilterSortParam", "<b>Kinds</b>|Catalog|Title|Eq|Text;Cats|Cat|alogTitle|Eq|Text");
            // The Reset part's parameter is the text of its link.
            Edit("Reset", "ToolPane$FilterSortParam", "<b>Reset</b>");
            try
            {
                string filter = Part("", "Filter");
                // The group title is HTML-encoded, so it shows as text and is not rendered as
                // markup.
                StringAssert.Contains(filter, "<div class=\"iscbq-filter-title\">&lt;b&gt;Kinds&lt;/b&gt;</div>");
                // The markup is split at the second group's title so each group's links can be
                // checked on their own.
                string kinds = filter.Substring(0, filter.IndexOf(">Cats<")), catsGroup = filter.Substring(kinds.Length);
                StringAssert.Contains(kinds, ">Alpha</a>");
                StringAssert.Contains(catsGroup, ">Tabby</a>");
                // The second group lists only its own list's titles and none from Catalog.
                Assert.IsFalse(catsGroup.Contains(">Alpha</a>"), catsGroup);
                StringAssert.Contains(Part("", "Reset"), "cleanFilterSortQS('All');\">&lt;b&gt;Reset&lt;/b&gt;</a>");
            }
            finally
            {
                // Restores the filter groups saved before the edit and the default reset text,
                // then removes the extra list.
                Edit("Filter", "ToolPane$FilterSortParam", before["ToolPane$FilterSortParam"]);
                Edit("Reset", "ToolPane$FilterSortParam", "Reset Filter Options");
                cats.Delete();
            }
        }

        [TestMethod]
        public void AdvancedKeysCarryBase64Caml()
        {
            // SA1 carries a CAML FieldRef as a sort key; Price descending gives the same order as
            // sorting by Price alone.
            Assert.AreEqual("Charlie,Bravo,Alpha,Delta", Titles(Part("SA1=" + Base64("<FieldRef Name='Price' Ascending='FALSE' />"), "Results")));
            // FA1 adds a CAML term to the FO1 term: Price below 15 and Category Music leaves only
            // Delta.
            Assert.AreEqual("Delta", Titles(Part("FO1=Lt&FF1=Price&FT1=Number&FV1=15&FA1=" + Base64("<Eq><FieldRef Name='Category' /><Value Type='Text'>Music</Value></Eq>"), "Results")));
        }

        [TestMethod]
        public void PlaceholdersTakeTheAddressValueAndPagesCountFromOne()
        {
            // The skip value replaces the {skip} placeholder in the stored query; with Music it
            // returns the two Books items.
            Assert.AreEqual("Alpha,Charlie", Titles(Part("skip=Music", "Paged")));
            // A page number of 0 is taken as the first page, which the pager marks as current.
            string first = Part("ppg=0", "Paged");
            Assert.AreEqual("Alpha,Bravo", Titles(first));
            StringAssert.Contains(first, "title=\"4\"><span class=\"cbq-page-current\">1</span>");
            // A page past the last one returns no items.
            Assert.AreEqual("", Titles(Part("ppg=9", "Paged")));
            // The Results part does not read ppg, so all four items show.
            Assert.AreEqual("Alpha,Bravo,Charlie,Delta", Titles(Part("ppg=2", "Results")));
        }
    }
}
