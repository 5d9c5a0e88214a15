// The client side of the AJAX comment board web parts: DisplayComments creates an
// AjaxCommentDisplayObject (paging and sorting), PostComments an AjaxCommentPostObject (posting).
// Both call PostAjaxComments.ashx (RType=getcomments / postcomments) with the page's form digest.
var AjaxCommentBoardDisplays = {};

function AjaxCommentBoardElement(clientId, suffix) {
    var all = document.getElementsByTagName('*');
    for (var i = 0; i < all.length; i++) {
        var id = all[i].id || '';
        if (id.indexOf(clientId) == 0 && id.length >= suffix.length && id.substr(id.length - suffix.length) == suffix) return all[i];
    }
    return null;
}

function AjaxCommentBoardSend(web, type, fields, done) {
    var digest = document.getElementById('__REQUESTDIGEST');
    fields.__REQUESTDIGEST = digest ? digest.value : '';
    var body = [];
    for (var key in fields) body.push(encodeURIComponent(key) + '=' + encodeURIComponent(fields[key] == null ? '' : fields[key]));
    var request = new XMLHttpRequest();
    request.open('POST', (web == '/' ? '' : web) + '/_layouts/AjaxCommentBoard/PostAjaxComments.ashx?RType=' + type, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.onreadystatechange = function () {
        if (request.readyState != 4) return;
        var xml = request.responseXML;
        if (request.status != 200 || !xml) {
            var message = xml && xml.getElementsByTagName('message')[0];
            alert('The comments could not be loaded: ' + (message ? message.textContent : request.status));
            return;
        }
        done(xml.getElementsByTagName('resultHtml')[0].textContent, parseInt(xml.getElementsByTagName('totalNoRows')[0].textContent, 10));
    };
    request.send(body.join('&'));
}

function AjaxCommentDisplayObject() {
    this.sortType = 'desc';
}

AjaxCommentDisplayObject.prototype.InitDisplayWebpart = function (listName, web, clientId) {
    var self = this;
    this.listName = listName || '_default_';
    this.web = web;
    this.clientId = clientId;
    AjaxCommentBoardDisplays[clientId] = this;
    var select = AjaxCommentBoardElement(clientId, 'discussionSelect');
    if (select) select.onchange = function () { self.Load(1); };
    var ascending = AjaxCommentBoardElement(clientId, 'discussionSortAsc');
    if (ascending) ascending.onclick = function () { self.sortType = 'asc'; self.Load(1); return false; };
    var descending = AjaxCommentBoardElement(clientId, 'discussionSortDesc');
    if (descending) descending.onclick = function () { self.sortType = 'desc'; self.Load(1); return false; };
    this.BindPager();
};

AjaxCommentDisplayObject.prototype.Value = function (suffix) {
    var element = AjaxCommentBoardElement(this.clientId, suffix);
    return element ? element.value : '';
};

AjaxCommentDisplayObject.prototype.Pages = function () {
    return Math.max(1, Math.ceil((parseInt(this.Value('__TOTAL__'), 10) || 0) / (parseInt(this.Value('__ROWLIMIT__'), 10) || 1)));
};

// The pager's links are First/Prev/1..n/Next/Last, ids ending in __PAGERCONTROL__ (top) or _B_ (bottom);
// the server renders at least a fixed number of page links: those past the last page are hidden.
AjaxCommentDisplayObject.prototype.BindPager = function () {
    var self = this;
    var links = document.getElementsByTagName('a');
    for (var i = 0; i < links.length; i++) {
        var id = links[i].id || '';
        if (id.indexOf(this.clientId) != 0 || id.indexOf('__PAGERCONTROL__') < 0) continue;
        links[i].onclick = (function (name) {
            return function () {
                var current = parseInt(self.Value('__CURRENTPAGE__'), 10) || 1;
                var pages = self.Pages();
                var page = name == 'FIRST' ? 1 : name == 'LAST' ? pages : name == 'PREV' ? current - 1 : name == 'NEXT' ? current + 1 : parseInt(name, 10);
                self.Load(Math.min(Math.max(page, 1), pages));
                return false;
            };
        })(id.substr(this.clientId.length + 1).split('__PAGERCONTROL__')[0]);
    }
    this.ShowPageLinks();
};

AjaxCommentDisplayObject.prototype.ShowPageLinks = function () {
    var links = document.getElementsByTagName('a'), pages = this.Pages();
    for (var i = 0; i < links.length; i++) {
        var id = links[i].id || '';
        var number = parseInt(id.substr(this.clientId.length + 1), 10);
        if (id.indexOf(this.clientId) == 0 && id.indexOf('__PAGERCONTROL__') > 0 && !isNaN(number)) links[i].style.display = number <= pages ? '' : 'none';
    }
};

AjaxCommentDisplayObject.prototype.Fields = function (page) {
    var select = AjaxCommentBoardElement(this.clientId, 'discussionSelect');
    var fields = {
        Web: this.web, ListName: this.listName, xsl: this.Value('HiddenXSL'),
        SortColumn: select ? select.value : '', SortType: this.sortType,
        CurrentPage: page, RowLimit: this.Value('__ROWLIMIT__')
    };
    if (typeof _recordIdentifierName != 'undefined' && _recordIdentifierName) {
        var match = new RegExp('[?&]' + _recordIdentifierName + '=([^&]*)').exec(window.location.search);
        if (match) {
            fields.IdentifierArgument = _recordIdentifierName;
            fields.IdentifierValue = decodeURIComponent(match[1]);
        }
    }
    return fields;
};

AjaxCommentDisplayObject.prototype.Show = function (page, html, total) {
    AjaxCommentBoardElement(this.clientId, 'DisplaySpan').innerHTML = html;
    AjaxCommentBoardElement(this.clientId, '__CURRENTPAGE__').value = page;
    AjaxCommentBoardElement(this.clientId, '__TOTAL__').value = total;
    this.ShowPageLinks();
};

AjaxCommentDisplayObject.prototype.Load = function (page) {
    var self = this;
    AjaxCommentBoardSend(this.web, 'getcomments', this.Fields(page), function (html, total) { self.Show(page, html, total); });
};

function AjaxCommentPostObject() {
}

AjaxCommentPostObject.prototype.InitPostWebpart = function (listName, web, anonymousDefault, clientId, resultsWebpartId) {
    var self = this;
    this.listName = listName || '_default_';
    this.web = web;
    this.clientId = clientId;
    this.resultsWebpartId = resultsWebpartId;
    var button = AjaxCommentBoardElement(clientId, '__postButton');
    if (button) button.onclick = function () { self.Post(); };
};

AjaxCommentPostObject.prototype.Post = function () {
    var text = AjaxCommentBoardElement(this.clientId, '__txtEditor__');
    var anonymous = AjaxCommentBoardElement(this.clientId, '__anonyCheck');
    if (!text || !text.value) return;
    var display = AjaxCommentBoardDisplays[this.resultsWebpartId];
    var fields = display ? display.Fields(1) : { Web: this.web, ListName: this.listName };
    fields.CommentBody = text.value;
    fields.Anonymous = anonymous && anonymous.checked ? 'true' : 'false';
    if (anonymous && anonymous.checked && this.ReplaceAnonymous) this.ReplaceAnonymous();
    AjaxCommentBoardSend(this.web, 'postcomments', fields, function (html, total) {
        text.value = '';
        if (display) display.Show(1, html, total);
    });
};
