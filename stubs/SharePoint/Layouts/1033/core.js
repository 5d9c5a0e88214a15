// Stand-in for SharePoint's core.js (a host script under _layouts): the members product pages call.
// No rich text editor here: browseris says so, and pages fall back to plain text areas.
var browseris = { ie5up: false, win32: false };
function IsAccessibilityFeatureEnabled() { return false; }
function HelpWindowKey(key) { }
// The list context a page's scripts fill in (ctx.listName, ctx.HttpPath).
function ContextInfo() { }
