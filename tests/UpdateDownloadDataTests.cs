/*
 * Runs the 018 tool with its menu choice written to standard input: "1" copies the Podcasts counts
 * into an archive list and "2" writes them back. The backup test traces one item with counts 120
 * and 45 through both runs.
 */
using System.IO;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>018: back up and restore the download counts of podcast lists.</summary>
    [TestClass]
    public class UpdateDownloadDataTests
    {
        private const string Tool = "018_UpdateDownloadData/bin/Debug/UpdateDownloadData.exe";

        /// <summary>
        /// Update saves all three fields in one write.
        /// </summary>
        private static void SetCounts(SPListItem item, int total, int unique)
        {
            item["Title"] = "Episode";
            item["Total Downloads"] = total;
            item["Total Unique Downloads"] = unique;
            item.Update();
        }

        [TestMethod]
        public void BackupThenRestoreTheDownloadCounts()
        {
            string farm = TestFarm.Create();  // its Podcasts list has the podcast content type and download counts
            TestFarm.Run(Tool, "", farm, "1\n");
            SPWeb web = new SPSite("http://localhost:18080/").OpenWeb();
            SPListItem archived = web.Lists["Archivedownloaddata_Podcasts"].Items[0];
            Assert.AreEqual("1", archived["Title"]);
            // The archive returns the counts as strings, while after a restore the Podcasts fields
            // return doubles such as 120.0.
            Assert.AreEqual("120", archived["Total Downloads"]);
            Assert.AreEqual("45", archived["Unique Downloads"]);

            // Zeroing both counts means the restore has to write 120 and 45 back for the
            // assertions below to pass.
            SetCounts(web.Lists["Podcasts"].GetItemById(1), 0, 0);
            TestFarm.Run(Tool, "", farm, "2\n");
            // The site is opened again so the values written by the second run are read.
            web = new SPSite("http://localhost:18080/").OpenWeb();
            SPListItem restored = web.Lists["Podcasts"].GetItemById(1);
            Assert.AreEqual(120.0, restored["Total Downloads"]);
            Assert.AreEqual(45.0, restored["Total Unique Downloads"]);
            StringAssert.Contains(File.ReadAllText(Path.Combine(farm, "Upgrade.log")), "is updated Successfully");
        }

        [TestMethod]
        public void AnyOtherChoiceIsWrong()
        {
            string farm = TestFarm.Create();
            // Any choice other than 1 or 2 prints "wrong choice".
            StringAssert.Contains(TestFarm.Run(Tool, "", farm, "3\n\n"), "wrong choice");
        }
    }
}
