<%@ Page Language="C#" Inherits="ALTAVEX.CustomPages.CreateSeriesPage" %>
<!-- Create Series: ?List={library id}&ContentTypeId={content type id}&RootFolder={folder}&Source={return url}[&ShowAllFields=true] -->
<html>
<head>
    <title><%= PageTitle %></title>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <h2 class="ms-pagetitle"><%= PageTitle %></h2>
        <asp:Label ID="lblError" runat="server" CssClass="ms-error" />
        <div class="ms-toolbar">
            <asp:Button ID="btnOkay1" runat="server" Text="OK" />
            <asp:Button ID="btnCancel1" runat="server" Text="Cancel" CausesValidation="false" />
        </div>
        <asp:PlaceHolder ID="ph1" runat="server" />
        <div class="ms-toolbar">
            <asp:Button ID="btnOkay2" runat="server" Text="OK" />
            <asp:Button ID="btnCancel2" runat="server" Text="Cancel" CausesValidation="false" />
        </div>
    </form>
</body>
</html>
