<%@ Control Language="C#" Inherits="Microsoft.MSIT.AjaxCommentBoard.AjaxCommentResults" AutoEventWireup="true" %>
<asp:HiddenField ID="HiddenXSL" runat="server" />
<div id="DisplaySpan" runat="server" class="ajaxcommentboard-results"></div>
