<%@ Control Language="C#" Inherits="Microsoft.MSIT.AjaxCommentBoard.AjaxCommentPostControl" %>
<%@ Register TagPrefix="cb" Namespace="Microsoft.MSIT.AjaxCommentBoard" Assembly="Microsoft.MSIT.AjaxCommentBoard" %>
<div class="ajaxcommentboard-post">
    <cb:RichTextBox ID="_rt" runat="server" />
    <div id="rowPostAnonymously" runat="server"><asp:CheckBox ID="anonyCheck" runat="server" Text="Post anonymously" /></div>
    <asp:Label ID="lblWarning" runat="server" Visible="false" CssClass="ms-formdescription" />
    <button id="postButton" runat="server" type="button">Post comment</button>
</div>
