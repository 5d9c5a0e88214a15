using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>012: the chunked upload page, through the web host after the product is installed, with
    /// requests shaped as the Silverlight client (016) sends them.</summary>
    [TestClass]
    public class NetworkFileStoreTests
    {
        private const string Page = "http://localhost:18080/_layouts/NetworkFileStore/UploadHandler.aspx";

        /// <summary>One chunk, its body written as the client writes it (not URL-encoded).</summary>
        private static string Chunk(string digest, string fileName, byte[] data, int offset, bool eof, bool overwrite = false)
        {
            string body = string.Format("fileName={0}&data={1}&offset={2}&isEof={3}&overwrite={4}&__REQUESTDIGEST={5}",
                fileName, Convert.ToBase64String(data), offset, eof.ToString().ToLower(), overwrite.ToString().ToLower(), digest);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Page);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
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
            string farm = TestFarm.Create();
            TestFarm.Run("017_SharePointSolutionManager/bin/Debug/ssm.exe", "install \"" + Path.Combine(TestFarm.RepoRoot, "017_SharePointSolutionManager/Backend.package.xml") + "\" http://localhost:18080/", farm);
            Process host = TestFarm.StartWebHost(farm);
            try
            {
                string digest = TestFarm.HiddenFields(TestFarm.Http("http://localhost:18080/_layouts/EditRating.aspx", "BACKEND\\alice").Body)["__REQUESTDIGEST"];
                string prefix = Guid.NewGuid().ToString();
                byte[] first = Encoding.UTF8.GetBytes("first part+/=, ");
                byte[] second = Encoding.UTF8.GetBytes("second part");
                Assert.AreEqual("success=true&nextOffset=" + first.Length, Chunk(digest, prefix + "/doc.txt", first, 0, false));
                Assert.AreEqual("success=true&nextOffset=" + first.Length, Chunk(digest, prefix + "/doc.txt", first, 0, false));
                Assert.AreEqual("success=true&nextOffset=" + (first.Length + second.Length), Chunk(digest, prefix + "/doc.txt", second, first.Length, true));
                Assert.AreEqual("first part+/=, second part", File.ReadAllText(Path.Combine(Path.GetTempPath(), prefix, "doc.txt")));
                Assert.IsFalse(File.Exists(Path.Combine(Path.GetTempPath(), prefix, "doc.txt.tmp")));
                StringAssert.StartsWith(Chunk(digest, "../outside.txt", first, 0, true), "success=false&error=");
            }
            finally
            {
                host.Kill();
            }
        }
    }
}
