<%@ Page Language="C#" Inherits="Microsoft.MSIT.Ratings.Administration.EditRating" AutoEventWireup="true" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head>
    <title>Edit Rating</title>
    <script type="text/javascript">
        // Closes the pop-up; with refresh 'true' the Find Ratings page behind it searches again.
        function ClosePopUp(refresh) {
            if (window.opener && !window.opener.closed) {
                if (refresh == 'true') {
                    var form = window.opener.document.forms[0];
                    form.hdnRatingRefresh.value = '1';
                    form.submit();
                }
                window.close();
            }
        }
    </script>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:FormDigest runat="server" />
        <table>
            <tr><td><asp:Label ID="lblRatingId" runat="server" Text="Rating ID" /></td><td><asp:Label ID="lblRatingIdValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblNamespace" runat="server" Text="Namespace" /></td><td><asp:Label ID="lblNamespaceValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblItemID" runat="server" Text="Item ID" /></td><td><asp:Label ID="lblItemIDValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblUserName" runat="server" Text="User" /></td><td><asp:Label ID="lblUserNameValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblUserJobRole" runat="server" Text="Job role" /></td><td><asp:Label ID="lblUserJobRoleValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblRating" runat="server" Text="Rating" /></td><td><asp:Label ID="lblRatingValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblCreatedDate" runat="server" Text="Created" /></td><td><asp:Label ID="lblCreatedDateValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblRatingComment" runat="server" Text="Comment" /></td><td><asp:TextBox ID="txtRatingCommentValue" runat="server" TextMode="MultiLine" Rows="6" Columns="50" /></td></tr>
        </table>
        <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" OnClientClick="return confirm('Delete this rating?');" />
        <input type="button" value="Close" onclick="ClosePopUp('false');" />
    </form>
    <script type="text/javascript"><%= PopUpClosure %></script>
</body>
</html>
