// Stand-in for SharePoint's form.js (a host script under _layouts/1033): the members pages call. The
// comment board's editor (RichTextBox) loads it for SharePoint's rich text editor, which the editor
// starts only where core.js's browseris says the browser has one; here it says none, so pages call
// nothing of it and their text areas stay plain.
