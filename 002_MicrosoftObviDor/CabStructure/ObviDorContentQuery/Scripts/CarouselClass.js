// The content query parts' script. CarouselClass runs a carousel the carousel XSL wrote (its div of
// "carousel-item" frames): numSize frames at a time, moved by one every autoScrollTimer ms, stopping at
// the ends for the linear scroll type (2) and wrapping round otherwise. cbqGoToPage is the page links'
// call: it sets a part's page key in the address. EnablePaging is the paging check box's call in the
// part's editor: the page size is editable only with paging on.
function CarouselClass(divId, numSize, scrollSpeed, easing, scrollType, autoScrollTimer, randomAutoStart) {
    var self = this, items = [], first = 0, nodes = document.getElementById(divId).childNodes;
    for (var i = 0; i < nodes.length; i++) if (nodes[i].className == 'carousel-item') items.push(nodes[i]);
    if (randomAutoStart && items.length > 0) first = Math.floor(Math.random() * items.length);
    this.show = function () {
        for (var i = 0; i < items.length; i++) items[i].style.display = (i - first + items.length) % items.length < numSize ? '' : 'none';
    };
    this.move = function (step) {
        if (items.length == 0) return;
        first = scrollType == 2 ? Math.max(0, Math.min(first + step, items.length - numSize)) : (first + step + items.length) % items.length;
        self.show();
    };
    this.show();
    if (autoScrollTimer > 0 && items.length > numSize) setInterval(function () { self.move(1); }, autoScrollTimer);
}

function cbqGoToPage(key, page) {
    var kept = [], pairs = location.search.substring(1).split('&');
    for (var i = 0; i < pairs.length; i++)
        if (pairs[i] && decodeURIComponent(pairs[i].split('=')[0]).toLowerCase() != key.toLowerCase()) kept.push(pairs[i]);
    kept.push(encodeURIComponent(key) + '=' + page);
    location.search = '?' + kept.join('&');
}

function EnablePaging(checkBoxId, panelId) {
    var box = document.getElementById(panelId + '_' + checkBoxId), size = document.getElementById(panelId + '_txt_pageSize');
    if (box && size) size.disabled = !box.checked;
}
