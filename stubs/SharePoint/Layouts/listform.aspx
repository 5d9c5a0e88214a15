<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebControls.ListFormPage" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's list forms: listform.aspx?List={list id}[&ID=item id]&ControlMode=New|Edit|Display. --%>
<html>
<head runat="server">
    <title>List item</title>
    <script type="text/javascript" src="/_layouts/1033/core.js"></script>
    <SharePoint:DelegateControl runat="server" ControlId="AdditionalPageHead" AllowMultipleControls="true" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:FormDigest runat="server" />
        <input type="hidden" name="__LASTFOCUS" id="__LASTFOCUS" value="" />
        <asp:PlaceHolder ID="Fields" runat="server" />
    </form>
</body>
</html>
