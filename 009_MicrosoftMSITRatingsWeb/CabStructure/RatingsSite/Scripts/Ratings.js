// The ratings client: the rating/review web parts call LoadContentRatingReview and the Ratings field
// calls renderListRatingControl. It shows the configured rater skin for an item of a content source
// and posts the user's rating to the ratings service at _servicePrefix (set by RatingsGenericControl).
function RatingsRequest(method, path, xml, done) {
    var request = new XMLHttpRequest();
    request.open(method, _servicePrefix + path, true);
    request.onreadystatechange = function () {
        if (request.readyState == 4) done(request.status, request.responseXML);
    };
    if (method == 'POST') {
        var digest = document.getElementById('__REQUESTDIGEST');
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        request.send('xml=' + encodeURIComponent(xml || '') + '&__REQUESTDIGEST=' + encodeURIComponent(digest ? digest.value : ''));
    } else {
        request.send(null);
    }
}

function RatingsText(xml, name) {
    var node = xml && xml.getElementsByTagName(name)[0];
    return node ? node.textContent : '';
}

function RatingsQueryString(name) {
    var match = name && new RegExp('[?&]' + name + '=([^&]*)').exec(window.location.search);
    return match ? decodeURIComponent(match[1]) : null;
}

// Shows the rater skin of the configuration in the container and wires its stars to rate the item.
function RatingsRender(container, configuration, contentSourceId, itemId, title, url) {
    RatingsRequest('GET', '/config/' + encodeURIComponent(configuration || '@DefaultSettings$'), null, function (status, config) {
        var settings = {};
        var nodes = config ? config.getElementsByTagName('setting') : [];
        for (var i = 0; i < nodes.length; i++) settings[nodes[i].getAttribute('key')] = nodes[i].textContent;
        if (settings.EnableRatings == 'false') return;
        RatingsRequest('GET', '/skins/Raters/' + (settings.RaterSkin || 'Default.htm'), null, function (status, skin) {
            container.innerHTML = RatingsText(skin, 'html');
            var show = function (item) {
                var average = container.querySelector('.ratings-average'), total = container.querySelector('.ratings-total');
                if (average && settings.RatingDisplayAverageRating != 'false') average.textContent = RatingsText(item, 'averageRating');
                if (total && settings.RatingDisplayTotalRatings != 'false') total.textContent = '(' + RatingsText(item, 'totalRatings') + ')';
            };
            var load = function () {
                RatingsRequest('GET', '/rateditems/' + contentSourceId + '/' + encodeURIComponent(itemId), null, function (status, item) {
                    if (status == 404) {
                        var register = '<RatedItem><itemId>' + itemId + '</itemId><title>' + (title || '') + '</title><url>' + (url || '') + '</url><rollUp></rollUp></RatedItem>';
                        RatingsRequest('POST', '/rateditems/' + contentSourceId + '/x', register, function (s, created) { show(created); });
                    } else {
                        show(item);
                    }
                });
            };
            var stars = container.querySelectorAll('[data-rating]');
            for (var s = 0; s < stars.length; s++) {
                stars[s].onclick = function () {
                    var rating = '<Rating><ratingid>0</ratingid><rating>' + this.getAttribute('data-rating') + '</rating><comment></comment></Rating>';
                    RatingsRequest('POST', '/rateditems/' + contentSourceId + '/' + encodeURIComponent(itemId) + '/x', rating, function () { load(); });
                    return false;
                };
            }
            load();
        });
    });
}

// Called by the rating/review web parts with their configuration, skin, element id, the query-string
// parameter names and the page's item (content source, item id, average, total) or nulls.
function LoadContentRatingReview(configuration, skinType, clientId, contentSourceParameter, itemParameter, contentSourceId, itemId, average, total) {
    contentSourceId = contentSourceId || RatingsQueryString(contentSourceParameter);
    itemId = itemId || RatingsQueryString(itemParameter);
    var container = document.getElementById(clientId);
    if (container && contentSourceId && itemId) RatingsRender(container, configuration, contentSourceId, itemId, document.title, window.location.pathname);
}

// Called by the Ratings field on list forms: renders the rater where the field's script stands.
function renderListRatingControl(listId, value, itemId, title, url, configuration, webId) {
    var scripts = document.getElementsByTagName('script');
    var container = document.createElement('span');
    scripts[scripts.length - 1].parentNode.appendChild(container);
    RatingsRender(container, configuration, webId + '@' + listId, itemId, decodeURIComponent(title), url);
}
