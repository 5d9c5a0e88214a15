<%@ Control Language="C#" Inherits="Microsoft.MSIT.AjaxCommentBoard.AjaxCommentSortControl" AutoEventWireup="true" %>
<div class="ajaxcommentboard-sort">
    Sort by <asp:DropDownList ID="discussionSelect" runat="server" CssClass="ajaxcommentboard-sortcolumn" />
    <asp:HyperLink ID="discussionSortAsc" runat="server" NavigateUrl="javascript:" CssClass="ajaxcommentboard-sortasc" Text="Ascending" />
    <asp:HyperLink ID="discussionSortDesc" runat="server" NavigateUrl="javascript:" CssClass="ajaxcommentboard-sortdesc" Text="Descending" />
</div>
