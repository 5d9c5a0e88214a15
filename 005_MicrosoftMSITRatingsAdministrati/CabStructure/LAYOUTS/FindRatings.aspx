<%@ Page Language="C#" Inherits="Microsoft.MSIT.Ratings.Administration.FindRatings" AutoEventWireup="true" %>
<html>
<head>
    <title>Find Ratings</title>
    <script type="text/javascript">
        function SearchRatings() { document.getElementById('hdnSearch').value = '1'; }
        function EditRating(ratingId, ratingNamespace) {
            window.open('EditRating.aspx?RatingId=' + ratingId + '&Namespace=' + encodeURIComponent(ratingNamespace), 'EditRating', 'width=600,height=500,resizable=yes');
            return false;
        }
    </script>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <input type="hidden" name="hdnSearch" id="hdnSearch" value="0" />
        <input type="hidden" name="hdnRatingRefresh" id="hdnRatingRefresh" value="0" />
        <h2>Find Ratings</h2>
        <table>
            <tr><td>Comment contains</td><td><asp:TextBox ID="txtCommentData" runat="server" /></td></tr>
            <tr><td>User</td><td><asp:TextBox ID="txtUserData" runat="server" /></td></tr>
        </table>
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" OnClientClick="SearchRatings();" />
        <asp:DataGrid ID="dgReportData" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnPageIndexChanged="dgReportData_PageIndexChanged" PagerStyle-Mode="NumericPages">
            <Columns>
                <asp:TemplateColumn HeaderText="Rating">
                    <ItemTemplate>
                        <a href="EditRating.aspx?RatingId=<%# Eval("RatingId") %>&amp;Namespace=<%# HttpUtility.UrlEncode((string)Eval("Namespace")) %>"
                            onclick="return EditRating('<%# Eval("RatingId") %>', '<%# HttpUtility.JavaScriptStringEncode((string)Eval("Namespace")) %>');"><%# Eval("RatingId") %></a>
                    </ItemTemplate>
                </asp:TemplateColumn>
                <asp:TemplateColumn HeaderText="Item">
                    <ItemTemplate><%# Truncate(Convert.ToString(Eval("Title")), 40) %></ItemTemplate>
                </asp:TemplateColumn>
                <asp:TemplateColumn HeaderText="User">
                    <ItemTemplate><%# Truncate(Convert.ToString(Eval("DisplayName")), 40) %></ItemTemplate>
                </asp:TemplateColumn>
                <asp:BoundColumn DataField="Rating" HeaderText="Value" />
                <asp:TemplateColumn HeaderText="Comment">
                    <ItemTemplate><%# Truncate(Convert.ToString(Eval("Comment")), 100) %></ItemTemplate>
                </asp:TemplateColumn>
                <asp:BoundColumn DataField="Created" HeaderText="Created" DataFormatString="{0:d}" />
            </Columns>
        </asp:DataGrid>
    </form>
</body>
</html>
