<%@ Page Language="C#" %>
<%@ Register TagPrefix="ratings" Namespace="Microsoft.MSIT.Ratings.Web" Assembly="Microsoft.MSIT.Ratings.Web" %>
<%@ Register TagPrefix="ratings" Namespace="Microsoft.MSIT.Ratings.Web.WebParts" Assembly="Microsoft.MSIT.Ratings.Web" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Example page of the web application: the ratings script bootstrap (a page-head control) and the combined rating/review
     web part, rating the item named by the query string: RatingsDemo.aspx?cs=<content source>&item=<item id>;
     SharePoint's tool pane edits the part (?ToolPaneView=2&MSOTlPn_SelectedWpId=Review). --%>
<html>
<head runat="server">
    <title>Ratings</title>
    <SharePoint:DelegateControl runat="server" ControlId="AdditionalPageHead" AllowMultipleControls="true" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:FormDigest runat="server" />
        <h1>Ratings</h1>
        <SharePoint:WebPartZone ID="Zone" runat="server">
            <ratings:ContentRatingReviewCombined ID="Review" runat="server" ParentConfiguration="@DefaultSettings$"
                QuerystringParameterNameContentSourceId="cs" QuerystringParameterNameItemId="item" />
        </SharePoint:WebPartZone>
        <SharePoint:ToolPane ID="ToolPane" runat="server" />
    </form>
</body>
</html>
