/*
 * Exercises the network file store through the web host. Chunk posts one base64 chunk to the
 * upload page and returns the reply text, so tests can write a file in parts, send a part again,
 * and check where the next offset lands. NewItem adds a list with the upload field and saves a new
 * item through its list form, with the file XML placed in the __LASTFOCUS hidden field. The tests
 * then check where files are stored on disk, how names and links are escaped on display, and that
 * deleting an item removes its folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Microsoft.MSIT.NetworkFileStore.Global;
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>012: the chunked upload page and the upload field on list forms, through the web host
    /// after the product is installed, with requests shaped as the Silverlight client (016) sends them.</summary>
    [TestClass]
    public class NetworkFileStoreTests : InstalledFarmTests
    {
        private const string Page = "http://localhost:18080/_layouts/NetworkFileStore/UploadHandler.aspx";

        private static string Digest()
        {
            // The request digest is taken from a layouts page; the same value is posted with each
            // chunk and with the getFiles request.
            return TestFarm.HiddenFields(TestFarm.Http("http://localhost:18080/_layouts/EditRating.aspx", "BACKEND\\alice").Body)["__REQUESTDIGEST"];
        }

        /// <summary>One chunk, its body written as the client writes it (not URL-encoded).</summary>
        private static string Chunk(string digest, string fileName, byte[] data, int offset, bool eof, bool overwrite = false)
        {
            // Fields are joined without URL encoding, as the client sends them. Any '+', '/' or
            // '=' in the base64 data therefore reaches the server as is, and the upload only
            // round-trips if the page reads it that way.
            string body = string.Format("fileName={0}&data={1}&offset={2}&isEof={3}&overwrite={4}&__REQUESTDIGEST={5}",
                fileName, Convert.ToBase64String(data), offset, eof.ToString().ToLower(), overwrite.ToString().ToLower(), digest);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Page);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The authorization header is built by hand because this request does not go through
            // TestFarm.Http.
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("BACKEND\\alice:x"));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        [TestMethod]
        public void FilesAreUploadedInChunksAndResumed()
        {
            string digest = Digest();
            string prefix = Guid.NewGuid().ToString();
            // The plain text includes "+/=, " so that these characters take part in the content as
            // well as in its base64 form.
            byte[] first = Encoding.UTF8.GetBytes("first part+/=, ");
            byte[] second = Encoding.UTF8.GetBytes("second part");
            // first is 15 bytes, so the reply is nextOffset=15.
            Assert.AreEqual("success=true&nextOffset=" + first.Length, Chunk(digest, prefix + "/doc.txt", first, 0, false));
            // Sending the same chunk at offset 0 again still gives 15, not 30, so a resent chunk
            // is not appended twice.
            Assert.AreEqual("success=true&nextOffset=" + first.Length, Chunk(digest, prefix + "/doc.txt", first, 0, false));
            // The last chunk goes at offset 15 with isEof set; its 11 bytes end at 26 and complete
            // the file.
            Assert.AreEqual("success=true&nextOffset=" + (first.Length + second.Length), Chunk(digest, prefix + "/doc.txt", second, first.Length, true));
            Assert.AreEqual("first part+/=, second part", File.ReadAllText(Path.Combine(Path.GetTempPath(), prefix, "doc.txt")));
            // Once the file is complete, its .tmp working file is gone.
            Assert.IsFalse(File.Exists(Path.Combine(Path.GetTempPath(), prefix, "doc.txt.tmp")));
            // getFiles on the prefix folder lists the finished file.
            StringAssert.Contains(TestFarm.Http(Page + "?action=getFiles&path=" + prefix, "BACKEND\\alice", new Dictionary<string, string> { { "__REQUESTDIGEST", digest } }).Body, "doc.txt");
            // A name that leads out of the upload folder is refused with success=false and an
            // error.
            StringAssert.StartsWith(Chunk(digest, "../outside.txt", first, 0, true), "success=false&error=");
        }

        /// <summary>A list with the upload field, and a new item saved from its list form with the file XML
        /// the client writes into the form's __LASTFOCUS field; returns the list.</summary>
        private static SPList NewItem(string title, FileData file, string prefix)
        {
            SPWeb web = new SPSite("http://localhost:18080/").RootWeb;
            SPList list = web.Lists[web.Lists.Add(title, "", SPListTemplateType.GenericList)];
            list.Fields.Add(new SPField(list.Fields, "UploadFilesField", "Files"));
            // The blob carries the prefix under which Chunk stored the file, so that saving can
            // find the upload.
            FileXml blob = new FileXml(prefix, string.Empty, false, "1");
            blob.Files.Add(file);
            string form = "http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ControlMode=New";
            string html = TestFarm.Http(form, "BACKEND\\alice").Body;
            // The upload field renders no plain text box for Files.
            Assert.IsFalse(html.Contains("Field_Files$TextField"));
            Dictionary<string, string> fields = TestFarm.HiddenFields(html);
            Assert.IsTrue(fields.ContainsKey("__LASTFOCUS"));
            fields["Field_Title$TextField"] = "Quarterly";
            // The serialized XML is HTML-encoded before it goes into the hidden field.
            fields["__LASTFOCUS"] = HttpUtility.HtmlEncode(FileXml.Serialize(blob));
            fields["Save"] = "Save";
            Assert.AreEqual(200, TestFarm.Http(form, "BACKEND\\alice", fields).Status);
            return list;
        }

        [TestMethod]
        public void AttachedFilesAreStoredShownAndDeletedWithTheirItem()
        {
            string prefix = Guid.NewGuid().ToString();
            Chunk(Digest(), prefix + "/report.txt", Encoding.UTF8.GetBytes("the report"), 0, true);
            // A Local entry with the Save action makes saving pick up the chunked file; the item
            // is the first in the new list.
            SPList list = NewItem("Reports", new FileData { FileName = "report.txt", FileSize = "1", FileType = FileType.Local, FileAction = FileAction.Save }, prefix);
            SPWeb web = list.ParentWeb;

            SPListItem item = new SPSite("http://localhost:18080/").RootWeb.Lists["Reports"].Items[0];
            // Saved files move to a folder for each web, list and item id under the portal's
            // upload folder.
            string stored = Path.Combine(farm, "webapps/portal/_layouts/NetworkFileStore/UploadFolder", web.ID.ToString(), list.ID.ToString(), item.ID.ToString());
            Assert.AreEqual("the report", File.ReadAllText(Path.Combine(stored, "report.txt")));
            string display = TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + item.ID + "&ControlMode=Display", "BACKEND\\bob").Body;
            // The display form links to the stored file and adds a siteId query to the link.
            StringAssert.Contains(display, "/_layouts/NetworkFileStore/UploadFolder/" + web.ID + "/" + list.ID + "/" + item.ID + "/report.txt?siteId=");

            string edit = "http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + item.ID + "&ControlMode=Edit";
            Dictionary<string, string> delete = TestFarm.HiddenFields(TestFarm.Http(edit, "BACKEND\\alice").Body);
            delete["Delete"] = "Delete";
            // Pressing Delete on the edit form removes the item and its stored folder.
            TestFarm.Http(edit, "BACKEND\\alice", delete);
            Assert.IsFalse(Directory.Exists(stored));
            // After the item is deleted, the field keeps its display title, Files.
            Assert.AreEqual("Files", new SPSite("http://localhost:18080/").RootWeb.Lists["Reports"].Fields.GetFieldByInternalName("Files").Title);
        }

        [TestMethod]
        public void ItemsWithLinksOnlyAreStored()
        {
            // A Reference entry holds a URL with single quotes, which must show up escaped as
            // &#39; inside the single-quoted href.
            SPList list = NewItem("Links", new FileData { FileName = "http://localhost/a.txt?by='me'", FileSize = "0", FileType = FileType.Reference, FileAction = FileAction.Save }, Guid.NewGuid().ToString());
            SPListItem item = new SPSite("http://localhost:18080/").RootWeb.Lists["Links"].Items[0];
            // For an item that has only links, the stored blob's upload prefix is set to the item
            // id.
            Assert.AreEqual(item.ID.ToString(), FileXml.Deserialize(HttpUtility.HtmlDecode((string)item["NFS Xml Blob"])).UploadLocationPrefix);
            string display = TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + item.ID + "&ControlMode=Display", "BACKEND\\bob").Body;
            StringAssert.Contains(display, "href='http://localhost/a.txt?by=&#39;me&#39;'");

            list = NewItem("Drafts", new FileData { FileName = "draft 'one'.txt", FileSize = "1", FileType = FileType.Local, FileAction = FileAction.Save }, Guid.NewGuid().ToString());
            display = TestFarm.Http("http://localhost:18080/_layouts/listform.aspx?List=" + list.ID + "&ID=" + new SPSite("http://localhost:18080/").RootWeb.Lists["Drafts"].Items[0].ID + "&ControlMode=Display", "BACKEND\\bob").Body;
            // A local file name with apostrophes is escaped in the link text in the same way.
            StringAssert.Contains(display, ">draft &#39;one&#39;.txt</a>");
        }

        [TestMethod]
        public void EmptyDictionaryRoundTrips()
        {
            // An empty dictionary, serialized and read back through the string constructor, has no
            // entries.
            Assert.AreEqual(0, new SerializableDictionary<string, string>(new SerializableDictionary<string, string>().Serialize()).Count);
        }
    }
}
