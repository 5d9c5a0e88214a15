/*
 * Drives the comment board over HTTP as several users. It posts comments to the handler, reads
 * them back one page at a time, and checks that the board page shows stored comments escaped,
 * along with its display and post scripts. It also edits the board's XSL, row limit and paging
 * through the web part tool pane. Fields builds the form the board's script would post, and takes
 * a new request digest from the board page on every call. Xml parses handler replies so that
 * assertions can select their nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    /// <summary>010: the comment handler, the comment board page and its tool pane, through the web host
    /// after the product is installed.</summary>
    [TestClass]
    public class CommentBoardTests : InstalledFarmTests
    {
        private const string Handler = "http://localhost:18080/_layouts/AjaxCommentBoard/PostAjaxComments.ashx?RType=";
        private const string Board = "http://localhost:18080/CommentBoard.aspx";

        /// <summary>The fields the board's script posts, with the digest of the board page.</summary>
        private static Dictionary<string, string> Fields(string user, string article, params string[] more)
        {
            // The board page is fetched as the posting user, so the digest belongs to that user's
            // request. The posted XSL is the file in the farm's skin folder.
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "__REQUESTDIGEST", TestFarm.HiddenFields(TestFarm.Http(Board, user).Body)["__REQUESTDIGEST"] },
                { "Web", "/" }, { "ListName", "_default_" },
                { "xsl", File.ReadAllText(Path.Combine(farm, "webapps/portal/Skins/AjaxCommentBoard/AjaxCommentBoard_BaseXsl.xsl")) }
            };
            // Extra arguments are read as name, value pairs. For example,
            // ("CommentBody","First!","Anonymous","false") sets two fields. A repeated name, or a
            // base field name, is overwritten by the later value. An odd count throws on the last
            // name.
            for (int i = 0; i < more.Length; i += 2) fields[more[i]] = more[i + 1];
            return fields;
        }

        private static XmlDocument Xml(string body)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(body);
            return xml;
        }

        [TestMethod]
        public void CommentsArePostedAndPagedForTheirArticle()
        {
            // A new GUID in the article address keeps this run's comments apart from earlier ones,
            // so the total of two checked below holds.
            string article = "http://localhost:18080/Article" + Guid.NewGuid().ToString("N") + ".aspx";
            var first = TestFarm.Http(Handler + "postcomments", "BACKEND\\alice", Fields("BACKEND\\alice", article, "CommentBody", "First!", "Anonymous", "false"), article);
            Assert.AreEqual(200, first.Status, first.Body);
            // The result HTML names the posting account when Anonymous is false.
            StringAssert.Contains(Xml(first.Body).SelectSingleNode("//resultHtml").InnerText, "BACKEND\\alice");
            var second = TestFarm.Http(Handler + "postcomments", "BACKEND\\bob", Fields("BACKEND\\bob", article, "CommentBody", "Second", "Anonymous", "true"), article);
            // totalNoRows counts both comments on this article, one from each user.
            Assert.AreEqual("2", Xml(second.Body).SelectSingleNode("//totalNoRows").InnerText);

            // With RowLimit 1, sorted by Created ascending, page 2 holds only the later comment.
            // That is the anonymous "Second", not "First!".
            var page = TestFarm.Http(Handler + "getcomments", "BACKEND\\carol", Fields("BACKEND\\carol", article, "SortColumn", "Created", "SortType", "asc", "RowLimit", "1", "CurrentPage", "2"), article);
            string html = Xml(page.Body).SelectSingleNode("/AjaxCommentDisplayObject/resultHtml").InnerText;
            StringAssert.Contains(html, "Second");
            StringAssert.Contains(html, "Anonymous");
            Assert.IsFalse(html.Contains("First!"));

            // A post that carries only Web, with no digest, list or XSL, is refused with status
            // 500 and an error element in the body.
            var forged = TestFarm.Http(Handler + "getcomments", "BACKEND\\carol", new Dictionary<string, string> { { "Web", "/" } }, article);
            Assert.AreEqual(500, forged.Status);
            StringAssert.Contains(forged.Body, "<AjaxCommentBoardError>");
        }

        [TestMethod]
        public void BoardPageShowsItsCommentsAndThePostArea()
        {
            TestFarm.Http(Handler + "postcomments", "BACKEND\\alice", Fields("BACKEND\\alice", Board, "CommentBody", "On the board", "Anonymous", "false"), Board);
            // Markup in a comment body comes back HTML-escaped, both in the handler's result and
            // later on the rendered board page.
            var bold = TestFarm.Http(Handler + "postcomments", "BACKEND\\alice", Fields("BACKEND\\alice", Board, "CommentBody", "Plain <b>bold</b>", "Anonymous", "false"), Board);
            StringAssert.Contains(Xml(bold.Body).SelectSingleNode("//resultHtml").InnerText, "Plain &lt;b&gt;bold&lt;/b&gt;");
            string page = TestFarm.Http(Board, "BACKEND\\bob").Body;
            StringAssert.Contains(page, "On the board");
            StringAssert.Contains(page, "Plain &lt;b&gt;bold&lt;/b&gt;");
            // These script calls and element ids show that both the display part and the post
            // part, with its editor and anonymous box, are on the page.
            StringAssert.Contains(page, "CommentComments.InitDisplayWebpart('','/','Comments');");
            StringAssert.Contains(page, "CommentPost.InitPostWebpart('','/','False','Post','Comments');");
            StringAssert.Contains(page, "__txtEditor__");
            StringAssert.Contains(page, "Post_DiscussionPost___anonyCheck");
        }

        [TestMethod]
        public void ToolPaneEditorChangesTheBoardsXslAndTheChangeIsKept()
        {
            // ToolPaneView=2 together with the web part id opens the tool pane for the Comments
            // part.
            string pane = Board + "?ToolPaneView=2&MSOTlPn_SelectedWpId=Comments";
            string html = TestFarm.Http(pane, "BACKEND\\alice").Body;
            StringAssert.Contains(html, "onclick=\"WP_DetectAndLaunchConfigurationEditor_Comments_editorCommentBoardPart1()\"");
            // Group 1 captures the posted name of the configuration box, whose middle segment is
            // generated and matched by \w+. Group 2 captures its current XSL, which is
            // HTML-encoded in the value attribute.
            Match xsl = Regex.Match(html, "name=\"(Comments_editorCommentBoardPart1\\$\\w+\\$tbConfiguration)\"[^>]*value=\"([^\"]*)\"");
            Dictionary<string, string> fields = TestFarm.HiddenFields(html);
            // The XSL is decoded and the account name is wrapped in <b>, so the edit shows up on
            // the board afterwards.
            fields[xsl.Groups[1].Value] = WebUtility.HtmlDecode(xsl.Groups[2].Value).Replace("<xsl:value-of select=\"DiscussionCreatedAccount\" />", "<b><xsl:value-of select=\"DiscussionCreatedAccount\" /></b>");
            fields["ToolPane$RowLimit"] = "1";
            fields["ToolPane$ResultsPaging"] = "0";
            // The value contains an apostrophe; the check below requires that it never appears
            // inside a quoted script string.
            fields["ToolPane$IdentifierArgumentName"] = "record's";
            Assert.AreEqual(200, TestFarm.Http(pane, "BACKEND\\alice", fields).Status);

            // Three posts against a row limit of 1 mean the board needs a pager, which the pager
            // control id below shows.
            for (int i = 0; i < 3; i++) TestFarm.Http(Handler + "postcomments", "BACKEND\\alice", Fields("BACKEND\\alice", Board, "CommentBody", "In bold", "Anonymous", "false"), Board);
            string board = TestFarm.Http(Board, "BACKEND\\bob").Body;
            StringAssert.Contains(board, "<b>BACKEND\\alice</b>");
            StringAssert.Contains(board, "id=\"Comments_2__PAGERCONTROL__\"");
            Assert.IsFalse(board.Contains("'record's'"));

            // Row limit, paging and identifier are put back to 5, 5 and empty from a freshly
            // loaded pane; the edited XSL stays in place.
            fields = TestFarm.HiddenFields(TestFarm.Http(pane, "BACKEND\\alice").Body);
            fields["ToolPane$RowLimit"] = "5";
            fields["ToolPane$ResultsPaging"] = "5";
            fields["ToolPane$IdentifierArgumentName"] = "";
            Assert.AreEqual(200, TestFarm.Http(pane, "BACKEND\\alice", fields).Status);
        }
    }
}
