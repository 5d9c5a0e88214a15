<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's zoom builder (_layouts/zoombldr.aspx): opened by CTP.js on a field of the
     page that opened it, it shows the field's text in a text area and writes the edited text back on OK. --%>
<html>
<head>
    <title>Edit</title>
</head>
<body>
    <textarea id="BuilderText" rows="14" cols="60" style="width:100%"></textarea><br />
    <input type="button" id="BuilderOK" value="OK" onclick="opener.MSOPGrid_BuilderField.value = document.getElementById('BuilderText').value; window.close();" />
    <input type="button" id="BuilderCancel" value="Cancel" onclick="window.close();" />
    <script type="text/javascript">document.getElementById('BuilderText').value = opener.MSOPGrid_BuilderField.value;</script>
</body>
</html>
