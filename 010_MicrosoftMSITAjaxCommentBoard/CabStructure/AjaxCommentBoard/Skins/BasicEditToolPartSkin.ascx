<%@ Control Language="C#" Inherits="Microsoft.MSIT.AjaxCommentBoard.BasicEditToolPartSkin" AutoEventWireup="true" %>
<%-- BasicEditToolPart's skin: the title, the property's text in a hidden field and the button that opens
     the editor dialog on it (the tool part's WP_DetectAndLaunchConfigurationEditor_<id>). --%>
<div class="ajaxcommentboard-toolpart">
    <span id="titleSpan" runat="server"></span><br />
    <input type="hidden" id="tbConfiguration" runat="server" />
    <input type="button" id="btnConfigurationEdit" runat="server" />
</div>
