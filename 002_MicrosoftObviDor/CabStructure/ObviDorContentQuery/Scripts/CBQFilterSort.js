// The filter, sort and reset links of the content query filter/sort parts: each writes the address keys
// CBQQueryOverride reads and reloads the page. A filter term is FOn/FFn/FTn/FVn (operation, field,
// type, value; one term per field, terms joined with And); the sort is SF1/SO1 (field, TRUE/FALSE,
// a second click on the same field turns the order round). The parts read the same keys (fv1, sf1, so1).
function cbqReadQS() {
    var list = [], pairs = location.search.substring(1).split('&');
    for (var i = 0; i < pairs.length; i++) {
        if (!pairs[i]) continue;
        var kv = pairs[i].split('=');
        list.push({ key: decodeURIComponent(kv[0]), value: decodeURIComponent((kv[1] || '').replace(/\+/g, ' ')) });
    }
    return list;
}

function cbqWriteQS(list) {
    var parts = [];
    for (var i = 0; i < list.length; i++) parts.push(encodeURIComponent(list[i].key) + '=' + encodeURIComponent(list[i].value));
    location.search = '?' + parts.join('&');
}

function cbqGet(list, key) {
    for (var i = 0; i < list.length; i++) if (list[i].key.toLowerCase() == key.toLowerCase()) return list[i].value;
    return null;
}

function cbqWithout(list, pattern) {
    var kept = [];
    for (var i = 0; i < list.length; i++) if (!pattern.test(list[i].key)) kept.push(list[i]);
    return kept;
}

function addFilterQS(field, value, operation, type) {
    var list = cbqReadQS(), terms = [];
    for (var n = 1; cbqGet(list, 'FO' + n) != null; n++)
        if (cbqGet(list, 'FF' + n) != field) terms.push([cbqGet(list, 'FO' + n), cbqGet(list, 'FF' + n), cbqGet(list, 'FT' + n), cbqGet(list, 'FV' + n)]);
    terms.push([operation, field, type, value]);
    list = cbqWithout(list, /^F[OFTV]\d+$/i);
    for (var i = 0; i < terms.length; i++)
        list.push({ key: 'FO' + (i + 1), value: terms[i][0] }, { key: 'FF' + (i + 1), value: terms[i][1] }, { key: 'FT' + (i + 1), value: terms[i][2] }, { key: 'FV' + (i + 1), value: terms[i][3] });
    cbqWriteQS(list);
}

function addSortQS(field, ascDefault) {
    var list = cbqReadQS(), asc = ascDefault;
    if ((cbqGet(list, 'SF1') || '').toLowerCase() == field.toLowerCase()) asc = String(cbqGet(list, 'SO1')).toLowerCase() != 'true';
    list = cbqWithout(list, /^S[FOA]\d+$/i);
    list.push({ key: 'SF1', value: field }, { key: 'SO1', value: asc ? 'TRUE' : 'FALSE' });
    cbqWriteQS(list);
}

function cleanFilterSortQS(type) {
    var list = cbqReadQS();
    if (type == 'Filter' || type == 'All') list = cbqWithout(list, /^F[OFTVA]\d+$/i);
    if (type == 'Sort' || type == 'All') list = cbqWithout(list, /^S[FOA]\d+$/i);
    cbqWriteQS(list);
}
