<%@ Page Language="C#" %>
<%@ Register TagPrefix="ratings" Namespace="Microsoft.MSIT.Ratings.Web.WebParts" Assembly="Microsoft.MSIT.Ratings.Web" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Example web part page held by the site's "Site Pages" library (its item 1, which has the Rating column):
     the rater and the reviews rate the page itself (RateCurrentPage); the role broker before them shows
     them only to the groups it lists (saved with the page in example/farm.xml: the "Episode Reviewers"
     site group). SharePoint's tool pane edits a part (?ToolPaneView=2&MSOTlPn_SelectedWpId=Broker). --%>
<html>
<head runat="server">
    <title>Episode 1</title>
    <script type="text/javascript" src="/_layouts/1033/core.js"></script>
    <SharePoint:DelegateControl runat="server" ControlId="AdditionalPageHead" AllowMultipleControls="true" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:FormDigest runat="server" />
        <h1>Episode 1</h1>
        <SharePoint:WebPartZone ID="Zone" runat="server">
            <ratings:RoleBrokerWebPart ID="Broker" runat="server" />
            <ratings:ContentRatingReviewBase ID="Rater" runat="server" ParentConfiguration="@DefaultSettings$" SkinType="Rating" RateCurrentPage="true" />
            <ratings:ContentRatingReviewBase ID="Reviews" runat="server" ParentConfiguration="@DefaultSettings$" SkinType="Comment" RateCurrentPage="true" />
        </SharePoint:WebPartZone>
        <SharePoint:ToolPane ID="ToolPane" runat="server" />
    </form>
</body>
</html>
