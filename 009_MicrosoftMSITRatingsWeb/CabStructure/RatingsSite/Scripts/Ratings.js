// The ratings client: the rating/review web parts call LoadContentRatingReview and the Ratings field
// calls renderListRatingControl. It shows the configured skins for an item of a content source - the
// rater (skin type Rating), the reviews (Comment) or both (Combined) - and posts the user's rating,
// review and helpful votes to the ratings service at _servicePrefix (set by RatingsGenericControl).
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

function RatingsXml(text) {
    return String(text || '').replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;');
}

function RatingsQueryString(name) {
    var match = name && new RegExp('[?&]' + name + '=([^&]*)').exec(window.location.search);
    return match ? decodeURIComponent(match[1]) : null;
}

// Shows the message of a service error (RatingServiceError) in the part; true when the call failed.
function RatingsFailed(container, status, xml) {
    var box = container.querySelector('.ratings-error');
    if (status == 200) {
        if (box) box.textContent = '';
        return false;
    }
    if (!box) {
        box = document.createElement('div');
        box.className = 'ratings-error';
        container.appendChild(box);
    }
    box.textContent = RatingsText(xml, 'message') || ('The ratings service did not answer (' + status + ').');
    return true;
}

// Shows the skins of the configuration in the container and wires them to the item.
function RatingsRender(container, configuration, contentSourceId, itemId, title, url, skinType) {
    var item = '/rateditems/' + contentSourceId + '/' + encodeURIComponent(itemId);
    RatingsRequest('GET', '/config/' + encodeURIComponent(configuration || '@DefaultSettings$'), null, function (status, config) {
        var settings = {};
        var nodes = config ? config.getElementsByTagName('setting') : [];
        for (var i = 0; i < nodes.length; i++) settings[nodes[i].getAttribute('key')] = nodes[i].textContent;
        if (settings.EnableRatings == 'false') return;
        var skins = [];
        if (skinType != 'Comment') skins.push('/skins/Raters/' + (settings.RaterSkin || 'Default.htm'));
        if (skinType == 'Comment' || skinType == 'Combined') skins.push('/skins/Comments/' + (settings.CommentSkin || 'Default.htm'));
        var html = '';
        var next = function (s) {
            if (s == skins.length) return wire();
            RatingsRequest('GET', skins[s], null, function (status, skin) { html += RatingsText(skin, 'html'); next(s + 1); });
        };
        var show = function (rated) {
            var average = container.querySelector('.ratings-average'), total = container.querySelector('.ratings-total');
            if (average && settings.RatingDisplayAverageRating != 'false') average.textContent = Number(RatingsText(rated, 'averageRating')).toFixed(2);
            if (total && settings.RatingDisplayTotalRatings != 'false') total.textContent = '(' + RatingsText(rated, 'totalRatings') + ')';
        };
        var load = function () {
            RatingsRequest('GET', item, null, function (status, rated) {
                if (status == 404) {
                    var register = '<RatedItem><itemId>' + RatingsXml(itemId) + '</itemId><title>' + RatingsXml(title) + '</title><url>' + RatingsXml(url) + '</url><rollUp></rollUp></RatedItem>';
                    RatingsRequest('POST', '/rateditems/' + contentSourceId + '/x', register, function (s, created) { if (!RatingsFailed(container, s, created)) { show(created); reviews(); } });
                } else if (!RatingsFailed(container, status, rated)) {
                    show(rated);
                    reviews();
                }
            });
        };
        // Posts the user's rating: a change of the user's own rating (its id from .../user) or a new one.
        var rate = function (value, comment) {
            RatingsRequest('GET', item + '/user', null, function (status, own) {
                var ratingId = status == 200 ? RatingsText(own, 'ratingid') : '0';
                if (value == null) value = RatingsText(own, 'rating');
                if (comment == null) comment = RatingsText(own, 'comment');
                var rating = '<Rating><ratingid>' + ratingId + '</ratingid><rating>' + value + '</rating><comment>' + RatingsXml(comment) + '</comment></Rating>';
                RatingsRequest('POST', item + '/x', rating, function (s, posted) { if (!RatingsFailed(container, s, posted)) load(); });
            });
        };
        var page = 1, size = parseInt(settings.CommentPageSize, 10) || 5;
        // Shows a page of the item's reviews (its ratings, newest first) through the review template.
        var reviews = function () {
            var list = container.querySelector('.ratings-review-list'), template = container.querySelector('.ratings-review-template');
            if (!list || !template) return;
            RatingsRequest('GET', item + '/x?page=' + page + '&size=' + size + '&sort=created&dir=desc', null, function (status, collection) {
                if (RatingsFailed(container, status, collection)) return;
                var ratings = collection.getElementsByTagName('Rating');
                list.innerHTML = '';
                for (var r = 0; r < ratings.length; r++) {
                    var review = template.firstElementChild.cloneNode(true);
                    var fill = function (cls, text) { var e = review.querySelector(cls); if (e) e.textContent = text; };
                    fill('.ratings-review-rating', RatingsText(ratings[r], 'rating'));
                    fill('.ratings-review-comment', RatingsText(ratings[r], 'comment'));
                    fill('.ratings-review-author', RatingsText(ratings[r], 'displayName'));
                    fill('.ratings-review-role', RatingsText(ratings[r], 'jobRole'));
                    fill('.ratings-review-date', new Date(Number(RatingsText(ratings[r], 'createdDate'))).toLocaleDateString());
                    fill('.ratings-review-positive', RatingsText(ratings[r], 'positiveevals'));
                    fill('.ratings-review-total', RatingsText(ratings[r], 'totalevals'));
                    var helpful = function (ratingId, answer) {
                        return function () {
                            RatingsRequest('POST', '/rateditems/' + contentSourceId + '/x/' + ratingId + '/x/' + answer, '', function (s, evaluated) { if (!RatingsFailed(container, s, evaluated)) reviews(); });
                            return false;
                        };
                    };
                    var yes = review.querySelector('.ratings-review-yes'), no = review.querySelector('.ratings-review-no');
                    if (yes) yes.onclick = helpful(RatingsText(ratings[r], 'ratingid'), true);
                    if (no) no.onclick = helpful(RatingsText(ratings[r], 'ratingid'), false);
                    list.appendChild(review);
                }
                var pageNumber = container.querySelector('.ratings-review-page');
                if (pageNumber) pageNumber.textContent = page;
            });
        };
        var wire = function () {
            container.innerHTML = html;
            var stars = container.querySelectorAll('[data-rating]');
            for (var s = 0; s < stars.length; s++) {
                stars[s].onclick = function () {
                    rate(this.getAttribute('data-rating'), null);
                    return false;
                };
            }
            var submit = container.querySelector('.ratings-review-submit');
            if (submit) submit.onclick = function () {
                var chosen = container.querySelector('select.ratings-review-value');
                rate(chosen && chosen.value ? chosen.value : null, container.querySelector('.ratings-review-text').value);
                return false;
            };
            var previous = container.querySelector('.ratings-review-previous'), following = container.querySelector('.ratings-review-next');
            if (previous) previous.onclick = function () { if (page > 1) { page--; reviews(); } return false; };
            if (following) following.onclick = function () {
                if (container.querySelectorAll('.ratings-review-list > *').length == size) { page++; reviews(); }
                return false;
            };
            load();
        };
        next(0);
    });
}

// Called by the rating/review web parts with their configuration, skin, element id, the query-string
// parameter names and the page's item (content source, item id, average, total) or nulls.
function LoadContentRatingReview(configuration, skinType, clientId, contentSourceParameter, itemParameter, contentSourceId, itemId, average, total) {
    contentSourceId = contentSourceId || RatingsQueryString(contentSourceParameter);
    itemId = itemId || RatingsQueryString(itemParameter);
    var container = document.getElementById(clientId);
    if (container && contentSourceId && itemId) RatingsRender(container, configuration, contentSourceId, itemId, document.title, window.location.pathname, skinType);
}

// Called by the Ratings field on list forms: renders the rater where the field's script stands.
function renderListRatingControl(listId, value, itemId, title, url, configuration, webId) {
    var scripts = document.getElementsByTagName('script');
    var container = document.createElement('span');
    scripts[scripts.length - 1].parentNode.appendChild(container);
    RatingsRender(container, configuration, webId + '@' + listId, itemId, decodeURIComponent(title), url, 'Rating');
}
