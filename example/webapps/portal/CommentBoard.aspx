<%@ Page Language="C#" %>
<%@ Register TagPrefix="cb" Namespace="Microsoft.MSIT.AjaxCommentBoard" Assembly="Microsoft.MSIT.AjaxCommentBoard" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Example page of the web application: the comment board's two web parts, placed as SharePoint's
     web part page would place them, with the base XSL where the part has none saved and the post part
     connected to the display part; the tool pane edits a part (?ToolPaneView=2&MSOTlPn_SelectedWpId=Comments). --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(Comments.Xsl)) Comments.Xsl = System.IO.File.ReadAllText(Server.MapPath("~/Skins/AjaxCommentBoard/AjaxCommentBoard_BaseXsl.xsl"));
        Post.GetDiscussionResultsControls(Comments);
    }
</script>
<html>
<head runat="server">
    <title>Comments</title>
    <SharePoint:DelegateControl runat="server" ControlId="AdditionalPageHead" AllowMultipleControls="true" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:FormDigest runat="server" />
        <h1>Comments</h1>
        <SharePoint:WebPartZone ID="Zone" runat="server">
            <cb:DisplayComments ID="Comments" runat="server" SortColumns="Created" RowLimit="5" ResultsPaging="5" DisplayPagination="true" DisplaySorting="true" />
            <cb:PostComments ID="Post" runat="server" ShowAnonymousCheckBox="true" />
        </SharePoint:WebPartZone>
        <SharePoint:ToolPane ID="ToolPane" runat="server" />
    </form>
</body>
</html>
