/*
 * Calls the ratings store's public types inside request contexts made for the test farm. The class
 * creates one farm, sets the Alice account's name and job title in the User Information List, and
 * re-points SHAREPOINT_FARM at that farm before each test. As switches the request's user, because
 * the store acts for the current user; the Rate helper calls it, so a test's current user is
 * whoever rated last. Each test uses a fresh content source name, so rows left by other tests or
 * runs are not counted.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Xml;
using Microsoft.MSIT.Ratings;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.MSIT.Ratings.Store;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>004: the ratings store's public calls as the ratings service makes them, inside a
    /// request to the example farm, on the RatingStore database behind the SQL Server stand-in.</summary>
    [TestClass]
    public class RatingsStoreTests
    {
        private const string Alice = "BACKEND\\alice";
        private const string Bob = "BACKEND\\bob";

        /// <summary>
        /// Path of this class's farm.xml, kept for resetting the environment variable before each
        /// test.
        /// </summary>
        private static string farm;

        [ClassInitialize]
        public static void StartRequest(TestContext context)
        {
            farm = Path.Combine(TestFarm.Create(), "farm.xml");
            As(Alice);
            // The item for the current user is found by that user's ID in the web's User
            // Information List.
            SPListItem alice = SPContext.Current.Web.Lists["User Information List"].GetItemById(SPContext.Current.Web.CurrentUser.ID);
            alice["Title"] = "Alice Example";
            // The account test expects exactly these two values.
            alice["JobTitle"] = "Engineer";
            alice.Update();
        }

        [TestInitialize]
        public void UseTheClassFarm()
        {
            // The variable is reset before every test so the store and the log test use this
            // class's farm files.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
        }

        /// <summary>A request to the web application by this user, who the site then knows.</summary>
        private static void As(string user)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost:18080/default.aspx", ""), new HttpResponse(new StringWriter()));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user, "Basic"), new string[0]);
            // Opening the web here makes a bad request fail at once rather than inside a store
            // call.
            Assert.IsNotNull(SPContext.Current.Web);
        }

        /// <summary>
        /// "test-" followed by 32 hex digits, a new name on every call.
        /// </summary>
        private static string NewSource() { return "test-" + Guid.NewGuid().ToString("N"); }

        /// <summary>
        /// The item XML carries id, title, URL and an optional roll-up key. Update saves it, and
        /// both objects are disposed afterwards.
        /// </summary>
        private static void AddItem(string source, string itemId, string rollUp = "")
        {
            using (RatingContentSource contentSource = new RatingContentSource(source))
            using (RatedItem item = contentSource.AddItem("<RatedItem><itemId>" + itemId + "</itemId><title>Item " + itemId + "</title><url>/x/" + itemId + "</url><rollUp>" + rollUp + "</rollUp></RatedItem>"))
            {
                item.Update();
            }
        }

        /// <summary>
        /// A ratingid of 0 asks for a new rating, and the id the store assigns is returned for
        /// later lookups.
        /// </summary>
        private static int Rate(string source, string itemId, string user, int value, string comment)
        {
            As(user);
            using (RatedItem item = RatingContentSource.GetItem(source, itemId))
            using (Rating rating = item.Ratings.Add(user))
            {
                rating.Xml = "<Rating><ratingid>0</ratingid><rating>" + value + "</rating><comment>" + comment + "</comment></Rating>";
                rating.Update();
                return rating.RatingId;
            }
        }

        private static int ErrorOf(Action action)
        {
            try { action(); }
            catch (RatingServiceException e) { return e.RatingErrorNumber; }
            return 0;
        }

        [TestMethod]
        public void ItemsAreRegisteredUpdatedAndFound()
        {
            string source = NewSource();
            // A random roll-up key shared by items a and b only.
            string news = Guid.NewGuid().ToString("N");
            AddItem(source, "a", news);
            AddItem(source, "b", news);
            AddItem(source, "c", "other");
            // Adding an existing item id again updates that item's title instead of creating a
            // second row.
            using (RatingContentSource contentSource = new RatingContentSource(source))
            using (RatedItem item = contentSource.AddItem("<RatedItem><itemId>a</itemId><title>Renamed</title><url>/x/a</url><rollUp>" + news + "</rollUp></RatedItem>"))
            {
                item.Update();
            }
            Assert.AreEqual("Renamed", RatingContentSource.GetItem(source, "a").Title);
            using (RatedItem item = new RatingContentSource(source).AddItem("d", "Item d", "/x/d"))
            {
                item.Update();
                // The item stays under id d even though the XML names e, as the lookup below
                // shows; only the title changes.
                item.Xml = "<RatedItem><itemId>e</itemId><title>Renamed d</title><url>/x/d</url><rollUp></rollUp></RatedItem>";
                item.Update();
            }
            Assert.AreEqual("Renamed d", RatingContentSource.GetItem(source, "d").Title);

            RatingContentSource items = new RatingContentSource(source);
            XmlDocument byIds = new XmlDocument();
            // The ids are a comma-separated list, and each id that is found adds one RatedItem
            // node.
            byIds.LoadXml(items.GetRatedItemCollectionXml("c,a"));
            Assert.AreEqual(2, byIds.SelectNodes("//RatedItem").Count);
            byIds.LoadXml(items.GetRatedItemCollectionXml("c"));
            Assert.AreEqual(1, byIds.SelectNodes("//RatedItem").Count);
            XmlDocument byRollUp = new XmlDocument();
            byRollUp.LoadXml(items.GetRatedItemCollectionByRollUpXml(news));
            Assert.AreEqual(2, byRollUp.SelectNodes("//RatedItem").Count);
            Assert.IsNotNull(byRollUp.SelectSingleNode("//RatedItem[itemId='b']"));
            // With a null id the database rejects the save; Assert.Fail throws a different
            // exception type, so the catch doesn't hide it.
            try { new RatingContentSource(source).AddItem(null, "No id", "/x/none").Update(); Assert.Fail("saved without an id"); }
            catch (System.Data.SqlClient.SqlException) { }
            Assert.AreEqual((int)RatingServiceException.ExceptionNumber.ItemNotFound, ErrorOf(() => RatingContentSource.GetItem(source, "missing")));
        }

        [TestMethod]
        public void RatingsAreAddedChangedDeletedAndAveraged()
        {
            string source = NewSource();
            AddItem(source, "a");
            int aliceRating = Rate(source, "a", Alice, 4, "good");
            Rate(source, "a", Bob, 2, "poor");
            // Ratings of 4 and 2 average to 3.0.
            Assert.AreEqual(3.0, RatingContentSource.GetItem(source, "a").AverageRating);
            // A second rating by the same user is refused with AlreadyRated.
            Assert.AreEqual((int)RatingServiceException.ExceptionNumber.AlreadyRated, ErrorOf(() => Rate(source, "a", Bob, 5, "again")));

            using (Rating rating = RatingContentSource.GetRating(source, aliceRating))
            {
                // The XML carries the rating's own id, so Update changes it: (5 + 2) / 2 = 3.5.
                rating.Xml = "<Rating><ratingid>" + aliceRating + "</ratingid><rating>5</rating><comment>better</comment></Rating>";
                rating.Update();
            }
            Assert.AreEqual(3.5, RatingContentSource.GetItem(source, "a").AverageRating);
            Assert.AreEqual("better", RatingContentSource.GetRating(source, aliceRating).Comment);

            RatingCollection ratings = RatingContentSource.GetItem(source, "a").Ratings;
            Assert.AreEqual(2, ratings.Count);
            // DeleteById removes the rating from the collection, and a fresh read of the item
            // shows one rating left with an average of 2.0.
            ratings.DeleteById(aliceRating);
            Assert.AreEqual(1, ratings.Count);
            RatedItem item = RatingContentSource.GetItem(source, "a");
            Assert.AreEqual(1, item.TotalRatings);
            Assert.AreEqual(2.0, item.AverageRating);

            // Ratings added one after another through the item's (rebuilt) collection
            AddItem(source, "b");
            item = RatingContentSource.GetItem(source, "b");
            As(Alice);
            Rating first = item.Ratings.Add(Alice);
            first.Xml = "<Rating><ratingid>0</ratingid><rating>4</rating><comment>one</comment></Rating>";
            first.Update();
            ratings = item.Ratings;
            // The item returns the same collection instance each time, so a rating added through
            // it is counted on this item object.
            Assert.AreSame(ratings, item.Ratings);
            As(Bob);
            Rating second = ratings.Add(Bob);
            second.Xml = "<Rating><ratingid>0</ratingid><rating>2</rating><comment>two</comment></Rating>";
            second.Update();
            // The average on the item read before either rating already reflects both: (4 + 2) / 2
            // = 3.0.
            Assert.AreEqual(3.0, item.AverageRating);
        }

        [TestMethod]
        public void RatingsArePagedAndSorted()
        {
            string source = NewSource();
            AddItem(source, "a");
            Rate(source, "a", Alice, 4, "one");
            Rate(source, "a", Bob, 2, "two");
            Rate(source, "a", "BACKEND\\carol", 5, "three");
            Assert.AreEqual(3, RatingContentSource.GetItem(source, "a").Ratings.Count);
            // The arguments are page, page size, sort field and direction; TotalRatings counts
            // every rating, not just the page.
            Assert.AreEqual(3, RatingContentSource.GetItem(source, "a", 1, 2, "rating", "asc").Ratings.TotalRatings);

            // Descending by rating gives 5, 4, 2, so page 2 with one item per page holds the 4,
            // whose comment is "one".
            RatingCollection page = RatingContentSource.GetItem(source, "a", 2, 1, "rating", "desc").Ratings;
            Assert.AreEqual(1, page.Count);
            Assert.AreEqual("one", page[0].Comment);
            Assert.AreEqual(3, page.TotalRatings);
            Assert.AreEqual("two", RatingContentSource.GetItem(source, "a", 1, 2, "rating", "asc").Ratings[0].Comment);
        }

        [TestMethod]
        public void AUsersRatingsAreFound()
        {
            string source = NewSource();
            AddItem(source, "a");
            AddItem(source, "b");
            Rate(source, "a", Alice, 4, "mine");
            Rate(source, "b", Bob, 1, "his");
            // Indexing by account returns that user's rating, or null when the user has not rated
            // the item.
            Assert.AreEqual("mine", RatingContentSource.GetItem(source, "a").Ratings[Alice].Comment);
            Assert.IsNull(RatingContentSource.GetItem(source, "b").Ratings[Alice]);
            // Only the given user's ratings among the listed items are returned, here the single
            // rating on a.
            CollectionAssert.AreEqual(new[] { "a" }, new[] { RatingCollection.GetRatingsByIdList("a,b", source, Alice)[0].ItemId });
            Assert.AreEqual(1, RatingCollection.GetRatingsByIdList("a,b", source, Alice).Count);
        }

        [TestMethod]
        public void RatingsAreEvaluatedOnceAndNotByTheirOwner()
        {
            string source = NewSource();
            AddItem(source, "a");
            int ratingId = Rate(source, "a", Alice, 4, "helpful?");
            Rating rating = RatingContentSource.GetRating(source, ratingId);
            // The current user is still the owner after Rate, and evaluating one's own rating is
            // refused.
            Assert.AreEqual((int)RatingServiceException.ExceptionNumber.CannotSelfEvaluateRating, ErrorOf(() => rating.AddEvaluation(true, Alice)));
            As(Bob);
            rating.AddEvaluation(true, Bob);
            // The same user evaluating a second time is refused, so the counts below stay at one.
            Assert.AreEqual((int)RatingServiceException.ExceptionNumber.CannotMultipleEvaluateRating, ErrorOf(() => rating.AddEvaluation(false, Bob)));
            rating = RatingContentSource.GetRating(source, ratingId);
            Assert.AreEqual(1, rating.PositiveEvalCount);
            Assert.AreEqual(1, rating.TotalEvalCount);
        }

        [TestMethod]
        public void CommentsAreAddedAndPaged()
        {
            string source = NewSource();
            AddItem(source, "a");
            int ratingId = Rate(source, "a", Alice, 4, "rated");
            foreach (string text in new[] { "first", "second", "third" })
            {
                // Each comment is added on a freshly read rating, and Update assigns a positive
                // comment id.
                RatingComment comment = RatingContentSource.GetRating(source, ratingId).RatingComments.Add(Bob);
                comment.Xml = "<RatingComment><commentid>0</commentid><comment>" + text + "</comment></RatingComment>";
                comment.Update();
                Assert.IsTrue(comment.CommentId > 0);
            }
            Assert.AreEqual(3, RatingContentSource.GetRating(source, ratingId).TotalCommentCount);
            XmlDocument page = new XmlDocument();
            // Page 1 of two comments sorted ascending by text starts with "first".
            page.LoadXml(RatingContentSource.GetRating(source, ratingId, 1, 2, "comment", "asc").RatingComments.Xml);
            Assert.AreEqual(2, page.SelectNodes("//RatingComment").Count);
            Assert.AreEqual("first", page.SelectSingleNode("//RatingComment/comment").InnerText);

            As(Bob);
            using (Rating rating = RatingContentSource.GetItem(source, "a").Ratings.Add(Bob))
            {
                rating.Xml = "<Rating><ratingid>0</ratingid><rating>3</rating><comment>new</comment></Rating>";
                rating.Update();
                RatingComment comment = rating.RatingComments.Add(Alice);
                comment.Xml = "<RatingComment><commentid>0</commentid><comment>on new</comment></RatingComment>";
                comment.Update();
                // The new rating's comment count updates on the same object without reading the
                // rating again.
                Assert.AreEqual(1, rating.TotalCommentCount);
            }
        }

        [TestMethod]
        public void AccountsTakeTheirNameAndRoleFromTheUserInformationList()
        {
            string source = NewSource();
            As(Alice);
            UserAccount account = new UserAccount(source, Alice);
            Assert.AreEqual("Alice Example", account.DisplayName);
            Assert.AreEqual("Engineer", account.JobRole);
            // Building the account again gives the same id, so no second account is created for
            // the user.
            Assert.AreEqual(account.AccountId, new UserAccount(source, Alice).AccountId);
            Assert.AreNotEqual(0, ErrorOf(() => new UserAccount(source, "BACKEND\\nobody")));
        }

        [TestMethod]
        public void RatingsAreSearchedByCommentAndUser()
        {
            string source = NewSource();
            AddItem(source, "a");
            // A unique word, so the search finds only this test's two ratings.
            string word = Guid.NewGuid().ToString("N");
            Rate(source, "a", Alice, 3, "needle " + word);
            Rate(source, "a", Bob, 3, "hay " + word);
            RatingDataService service = new RatingDataService(Utility.RatingStoreEnvironment.GetRatingStore(string.Empty));
            Assert.AreEqual(2, service.SearchRatings(word, "", Utility.RatingStoreEnvironment.SitePath).Rows.Count);
            // The user argument narrows the matches to the bob account's rating, the one with
            // "hay".
            DataTable bobs = service.SearchRatings(word, "bob", Utility.RatingStoreEnvironment.SitePath);
            Assert.AreEqual(1, bobs.Rows.Count);
            StringAssert.Contains((string)bobs.Rows[0]["Comment"], "hay");
        }

        [TestMethod]
        public void ListBackedItemsGetTheirAverageWrittenBack()
        {
            As(Alice);
            SPWeb web = SPContext.Current.Web;
            SPList list = web.Lists[web.Lists.Add("Rated " + Guid.NewGuid().ToString("N"), "", SPListTemplateType.GenericList)];
            // Text fields that the store writes back to the list item.
            foreach (string field in new[] { "Category", "Average Rating", "Total Ratings", "Rating" }) list.Fields.Add(field, SPFieldType.Text, false);
            SPListItem listItem = list.Items.Add();
            listItem["Title"] = "Episode";
            listItem["Category"] = "audio";
            listItem.Update();

            // The content source is named "{web id}@{list id}", which ties rated items to rows of
            // this list.
            string source = "{" + web.ID + "}@{" + list.ID + "}";
            // The roll-up names a list field, and the stored RollUp becomes the item's value in
            // that field, "audio".
            AddItem(source, listItem.ID.ToString(), "Category");
            Assert.AreEqual("audio", RatingContentSource.GetItem(source, listItem.ID.ToString()).RollUp);
            Rate(source, listItem.ID.ToString(), Alice, 4, "");
            Rate(source, listItem.ID.ToString(), Bob, 3, "");
            // The item is read again through a new site object, so the values written back are
            // seen.
            listItem = new SPSite("http://localhost:18080/").RootWeb.Lists[list.ID].GetItemById(listItem.ID);
            Assert.AreEqual("3.50", listItem["Average Rating"]);
            // The average of 4 and 3 is written as 3.50, and the Rating field holds the average
            // and the count: "3.50,2".
            Assert.AreEqual("3.50,2", listItem["Rating"]);

            SPListItem untagged = list.Items.Add();
            untagged["Title"] = "Untagged";
            untagged.Update();
            AddItem(source, untagged.ID.ToString(), "Category");
            // An empty field gives an empty RollUp.
            Assert.AreEqual("", RatingContentSource.GetItem(source, untagged.ID.ToString()).RollUp);
        }

        [TestMethod]
        public void LogLinesGoToTheUlsAndEventLogs()
        {
            string word = Guid.NewGuid().ToString("N");
            Utility.Log(System.Diagnostics.EventLogEntryType.Warning, word);
            // The ULS log is the logs/uls.log file next to the farm's farm.xml.
            StringAssert.Contains(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("SHAREPOINT_FARM")), "logs/uls.log")), word);
            Assert.IsTrue(new System.Diagnostics.EventLog("Application").Entries.Cast<System.Diagnostics.EventLogEntry>().Any(e => e.Message.Contains(word)));
            // SitePath is host and port with no scheme in front.
            StringAssert.StartsWith(Utility.RatingStoreEnvironment.SitePath, "localhost:18080");
        }
    }
}
