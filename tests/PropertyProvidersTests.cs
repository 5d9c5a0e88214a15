/*
 * Checks three providers that add DisplayName and JobRole to a dictionary for an account: one
 * reading a directory database over SQL, one reading user profiles written into the test farm's
 * farm.xml, and one using the current request's user. A lookup of an unknown account is expected
 * to throw a RatingServiceException with the InvalidLogon number. ErrorOf turns that exception
 * into its number and returns 0 when nothing is thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Xml.Linq;
using Microsoft.MSIT.Ratings;
using Microsoft.MSIT.Ratings.PropertyProviders;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>001: the providers that fill an account's DisplayName and JobRole.</summary>
    [TestClass]
    public class PropertyProvidersTests
    {
        /// <summary>
        /// Both the test's inserts and the provider connect to the directory database with this
        /// string.
        /// </summary>
        private const string Eds = "Data Source=127.0.0.1,14330;Initial Catalog=EDS;User ID=ratings;Password=ratings;";

        private static void Request(string user)
        {
            // Request builds a request context for default.aspx whose user is a
            // Basic-authenticated identity with no roles.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost:18080/default.aspx", ""), new HttpResponse(new StringWriter()));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user, "Basic"), new string[0]);
        }

        /// <summary>
        /// Other exception types propagate and fail the test.
        /// </summary>
        private static int ErrorOf(Action action)
        {
            try { action(); }
            catch (RatingServiceException e) { return e.RatingErrorNumber; }
            return 0;
        }

        [TestMethod]
        public void EdsProviderReadsTheDirectory()
        {
            // A random personnel number gives each run a fresh row, so rows left by earlier runs
            // don't collide with it.
            int number = new Random().Next(1, int.MaxValue);
            string email = "user" + number;
            using (SqlConnection connection = new SqlConnection(Eds))
            {
                connection.Open();
                // The person and position rows share the personnel number, which is how the name
                // and the job title belong to one account.
                SqlCommand insert = new SqlCommand("insert into HC01Person (PersonnelNumber, EmailName, FirstName, LastName) values (@n, @e, 'Ada', 'Lovelace'); " +
                    "insert into HC01PersonPosition (PersonnelNumber, JobTitleName) values (@n, 'Analyst')", connection);
                insert.Parameters.AddWithValue("@n", number);
                insert.Parameters.AddWithValue("@e", email);
                insert.ExecuteNonQuery();
            }
            EDSPropertyProvider provider = new EDSPropertyProvider();
            provider.Properties.Add("connectionString", Eds);
            // The query is the default from the Store namespace's provider, so this provider runs
            // the same SQL that one carries.
            provider.Properties.Add("query", new Microsoft.MSIT.Ratings.Store.EDSPropertyProvider().Properties["query"]);
            Dictionary<string, string> bag = new Dictionary<string, string>();
            provider.AddUserAttributes(bag, email);
            // DisplayName is the first and last name joined by a space.
            Assert.AreEqual("Ada Lovelace", bag["DisplayName"]);
            Assert.AreEqual("Analyst", bag["JobRole"]);
            // No row has this email name, so the lookup fails.
            Assert.AreEqual((int)RatingMessages.InvalidLogon, ErrorOf(() => provider.AddUserAttributes(new Dictionary<string, string>(), "nobody" + number)));
        }

        [TestMethod]
        public void ProfileProviderReadsTheUserProfileOfTheGivenUser()
        {
            string farm = TestFarm.Create();
            XDocument doc = XDocument.Load(Path.Combine(farm, "farm.xml"));
            // The profile is written into farm.xml and saved before the provider reads it.
            doc.Root.Add(new XElement("UserProfile", new XAttribute("AccountName", "BACKEND\\grace"),
                new XElement("Property", new XAttribute("Name", "PersonnelNumber"), new XAttribute("Value", "7")),
                new XElement("Property", new XAttribute("Name", "PreferredName"), new XAttribute("Value", "Grace Hopper")),
                new XElement("Property", new XAttribute("Name", "JobRole"), new XAttribute("Value", "Admiral"))));
            doc.Save(Path.Combine(farm, "farm.xml"));
            // The requesting user differs from the account looked up, so the values must come from
            // the given account, not from the request.
            Request("BACKEND\\someone");

            Dictionary<string, string> bag = new Dictionary<string, string>();
            new SPProfilePropertyProvider().AddUserAttributes(bag, "BACKEND\\grace");
            // DisplayName is taken from the PreferredName profile property.
            Assert.AreEqual("Grace Hopper", bag["DisplayName"]);
            Assert.AreEqual("Admiral", bag["JobRole"]);
            Assert.AreEqual((int)RatingMessages.InvalidLogon, ErrorOf(() => new SPProfilePropertyProvider().AddUserAttributes(new Dictionary<string, string>(), "BACKEND\\nobody")));
        }

        [TestMethod]
        public void GenericProviderNamesTheRequestsUser()
        {
            Request("BACKEND\\dave");
            Dictionary<string, string> bag = new Dictionary<string, string>();
            // The account argument is ignored: the name comes from the request's user, and JobRole
            // is left empty.
            new GenericPropertyProvider().AddUserAttributes(bag, "ignored");
            Assert.AreEqual("BACKEND\\dave", bag["DisplayName"]);
            Assert.AreEqual("", bag["JobRole"]);
        }
    }
}
