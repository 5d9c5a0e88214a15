// Stand-in for SharePoint's CTP.js (the tool pane's script, a host script under _layouts/1033): the
// members tool parts call. Each opens the builder page (zoombldr.aspx) in a dialog window on a form
// field; the builder shows the field's text in a text area and writes the edited text back on OK.
// The stand-in's tool pane loads it for the property grid's builder buttons too (MSOPGrid_doBuilder).

// The field the open builder edits; the builder reads and writes it through window.opener.
var MSOPGrid_BuilderField = null;

function MSOPGrid_doBuilder(builderUrl, field, features) {
    var size = /dialogHeight:(\d+)px;dialogWidth:(\d+)px/.exec(features || '');
    MSOPGrid_BuilderField = field;
    window.open(builderUrl, 'MSOPGrid_Builder', 'height=' + (size ? size[1] : 340) + ',width=' + (size ? size[2] : 430) + ',resizable=yes');
}

function MsoSimpleFormToolpartBasicEdit(builderUrl, field, error) {
    MSOPGrid_doBuilder(builderUrl, field, null);
}
