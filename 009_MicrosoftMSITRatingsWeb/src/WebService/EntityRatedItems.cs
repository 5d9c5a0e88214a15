/*
 * Serves rated items, their ratings, comments and evaluations over the ratings web service and
 * returns business-object XML. The request path below the entity name is split on '/', and the
 * number of parts picks the operation. For GET, three, four or five parts select an item, its
 * ratings or a rating's comments, and a non-empty query string switches to the paged or
 * multi-object variant. For POST, three to six parts select item, rating, comment or evaluation
 * creation. Every handler stores part 1 in _contentSourceId as the content source before its
 * lookup, and errors surface as exceptions that HttpHandler turns into status codes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    internal class EntityRatedItems : Entity
    {
        private string _contentSourceId;
        
        public EntityRatedItems(System.Web.HttpContext context) : base(context)
        {
        }

        protected override string ProcessGetRequest()
        {
            // For an extension such as '/src/42' the split gives '', 'src', '42': three parts, so
            // part 0 goes unused and part 1 is the content source.
            string[] extentionSplits = _extension.Split('/');

            switch (extentionSplits.Length)
            {
                case 5:
                    // Any query-string parameter at all, even one unrelated to paging, sends the
                    // request to the paged reader.
                    if (_context.Request.QueryString.Count == 0)
                    {
                        return GetComments(extentionSplits);
                    }
                    else
                    {
                        return GetCommentsPage(extentionSplits);
                    }
                case 4:
                    if (_context.Request.QueryString.Count == 0)
                    {
                        return GetRatings(extentionSplits);
                    }
                    else
                    {
                        return GetRatingsPage(extentionSplits);
                    }
                case 3:
                    if (_context.Request.QueryString.Count == 0)
                    {
                        return GetItem(extentionSplits);
                    }
                    else
                    {
                        // With parameters present, the item id in part 2 is ignored and GetObjects
                        // reads its ids from the query string instead.
                        return GetObjects(extentionSplits);
                    }
                default:
                    // Fewer than three or more than five parts are rejected here, which
                    // HttpHandler answers with 400.
                    throw new MalformedServiceCallException(GlobalConstants.BadAddressError, 3000);
            }
        }
        protected override string ProcessPostRequest()
        {
            // Validate the form digest.
            SPWeb web = SPContext.Current.Web;
            // The form digest is checked before anything is read or written; a failed check
            // becomes error 4004, which HttpHandler answers with status 405.
            try
            {
                web.ValidateFormDigest();
            }
			catch (SPException spException)
			{
				throw new RatingWebServiceException(spException.Message, 4004, spException);
            }

            // The entity body comes from the form field named xml, not from the raw request
            // stream; each Post method parses or passes on this string.
            _xml = _context.Request.Form["xml"];

            string[] extentionSplits = _extension.Split('/');

            switch (extentionSplits.Length)
            {
                // An evaluation takes six parts, e.g. '/src/42/7/x/true' splits into '', 'src',
                // '42', '7', 'x', 'true', where part 3 is the rating id and part 5 the vote; part
                // 4 is not read.
                case 6: //Eval
                    return PostEval(extentionSplits);
                case 5: //Comment
                    return PostComment(extentionSplits);
                case 4: // Rating
                    return PostRating(extentionSplits);
                case 3: //Item
                    return PostItem(extentionSplits);
                default:
                    throw new MalformedServiceCallException(GlobalConstants.BadAddressError, 3000);
            }
        }

        private string PostEval(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            // Convert.ToInt32 throws on text that is not a number, which HttpHandler reports as a
            // 500.
            int ratingId = Convert.ToInt32(extentionSplits[3], CultureInfo.InvariantCulture);
            // bool.Parse accepts only 'true' or 'false', in any casing; any other text throws.
            bool eval = bool.Parse(extentionSplits[5]);

            string userId = Utility.LobUserIdProvider.LobUserId;

            using (Rating rating = RatingContentSource.GetRating(_contentSourceId, ratingId))
            {
                // The evaluation is recorded under the current user's id, and the rating's XML is
                // read after adding it.
                rating.AddEvaluation(eval, userId);
                return rating.Xml;
            }
        }
        private string PostItem(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            // The content source is created and disposed here, while the item built from the
            // posted XML is saved by Update before its XML is returned.
            using (RatingContentSource ratingContentSource = new RatingContentSource(_contentSourceId))
            {
                using (RatedItem item = ratingContentSource.AddItem(_xml))
                {
                    item.Update();
                    return item.Xml;
                }
            }		    
		}
        private string PostRating(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            string itemId = extentionSplits[2];

            string userId = Utility.LobUserIdProvider.LobUserId;

            string returnValue;

            XmlDocument rating = new XmlDocument();
            rating.LoadXml(_xml);

            // The posted rating must contain /Rating/ratingid: a value above zero updates an
            // existing rating, while zero or less creates a new one.
            int ratingId = int.Parse(rating.SelectSingleNode("/Rating/ratingid").InnerText, CultureInfo.InvariantCulture);
       
            if (ratingId > 0)
            {
                using (Rating existingRating = RatingContentSource.GetRating(_contentSourceId, ratingId))
                {
                    // Only the rating's owner may change it; the comparison ignores case, so 'ABC'
                    // and 'abc' count as the same user.
                    if (string.Compare(existingRating.Account.LobUserId, userId, true, CultureInfo.InvariantCulture) != 0)
                    {
                        throw new RatingWebServiceException(GlobalConstants.EntityRatedItem_RatingAccessError, 4001);
                    }

                    // The posted XML is applied and then saved, and the returned XML is read after
                    // Update.
                    existingRating.Xml = _xml;
                    existingRating.Update();
                    returnValue = existingRating.Xml;
                }
            }
            else
            {
                using (RatedItem ratedItem = RatingContentSource.GetItem(_contentSourceId, itemId))
                {
                    // The new rating is created for the current user id taken from the provider.
                    using (Rating newRating = ratedItem.Ratings.Add(Utility.LobUserIdProvider.LobUserId))
                    {
                        newRating.Xml = _xml;
                        try
                        {
                            newRating.Update();
                        }
                        catch (System.Data.SqlClient.SqlException sqlException)
                        {
                            // The database reports a second rating by the same user as a custom
                            // SQL error number; that case becomes error 1030, which HttpHandler
                            // answers with 405, while any other SQL error is rethrown unchanged.
                            if (sqlException.Number == (int)SqlCustomErrorCodes.UserAlreadyCreatedRating)
                            {
                                throw new RatingServiceException(GlobalConstants.IndexViolationError, 1030);
                            }
                            throw;
                        }
                        returnValue = newRating.Xml;
                    }
                }
            }

            return returnValue;
        }
        private string PostComment(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            int ratingId = Convert.ToInt32(extentionSplits[3], CultureInfo.InvariantCulture);
            string userId = Utility.LobUserIdProvider.LobUserId;

            XmlDocument comment = new XmlDocument();
            comment.LoadXml(_xml);

            // A commentid above zero would be an edit, and comments can only be added, so such a
            // request fails with error 2000.
            int commentId = int.Parse(comment.SelectSingleNode("/RatingComment/commentid").InnerText, CultureInfo.InvariantCulture);

            if (commentId > 0)
            {
                throw new MethodNotAllowedException(GlobalConstants.EntityRatedItem_UpdateNotAllowed, 2000);
            }
            else
            {
                using (Rating rating = RatingContentSource.GetRating(_contentSourceId, ratingId))
                {
                    // The comment is created under the current user's id on the rating named by
                    // part 3.
                    RatingComment newComment = rating.RatingComments.Add(userId);
                    newComment.Xml = _xml;
                    newComment.Update();
                    return newComment.Xml;
                }
            }
        }
        private string GetItem(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            string itemId = extentionSplits[2];

            using (RatedItem ratedItem = RatingContentSource.GetItem(_contentSourceId, itemId))
            {
                return ratedItem.Xml;
            }
        }
        private string GetComments(string[] extentionSplits)
        {
            _contentSourceId = extentionSplits[1];
            int ratingId = Convert.ToInt32(extentionSplits[3], CultureInfo.InvariantCulture);
            using (Rating rating = RatingContentSource.GetRating(_contentSourceId, ratingId))
            {
                return rating.RatingComments.Xml;
            }
        }
        private string GetCommentsPage(string[] extentionSplits)
        {

            _contentSourceId = extentionSplits[1];
            // A missing page or size value reaches Convert.ToInt32 as null and becomes 0; sort and
            // dir pass through as raw strings, possibly null.
            string pageStr = _context.Request.QueryString["page"];
            string sizeStr = _context.Request.QueryString["size"];
            string sortStr = _context.Request.QueryString["sort"];
            string dirStr = _context.Request.QueryString["dir"];

            int page = Convert.ToInt32(pageStr, CultureInfo.InvariantCulture);
            int size = Convert.ToInt32(sizeStr, CultureInfo.InvariantCulture);
            int ratingId = Convert.ToInt32(extentionSplits[3], CultureInfo.InvariantCulture);

            using (Rating rating = RatingContentSource.GetRating(_contentSourceId, ratingId, page, size, sortStr, dirStr))
            {
                return rating.RatingComments.Xml;
            }
        }
        private string GetObjects(string[] extentionSplits)
        {
            // The object parameter picks the shape: 'rateditem' returns rated item XML, while any
            // other value or none returns ratings looked up by the id list and the current user's
            // id.
            string type = _context.Request.QueryString["object"];
            _contentSourceId = extentionSplits[1];
            string itemIds = _context.Request.QueryString["itemids"];
            string rollUpKey = _context.Request.QueryString["rollUp"];

            switch (type)
            {
                case "rateditem":
                    using (RatingContentSource ratingContentSource = new RatingContentSource(_contentSourceId))
                    {
                        // An empty or missing rollUp parameter selects lookup by the itemids list;
                        // otherwise the roll-up key decides and itemids is not used.
                        if (string.IsNullOrEmpty(rollUpKey))
                        {
                            return ratingContentSource.GetRatedItemCollectionXml(itemIds);
                        }
                        else
                        {
                            return ratingContentSource.GetRatedItemCollectionByRollUpXml(rollUpKey);
                        }
                    }
                default:
                    // The rating list is wrapped in a RatingCollection element by Serialize.
                    return Serialize(RatingCollection.GetRatingsByIdList(itemIds, _contentSourceId, Utility.LobUserIdProvider.LobUserId));
            }
        }
        public string GetRatings(string[] extentionSplits)
        {
            string itemId = extentionSplits[2];

            string userId = Utility.LobUserIdProvider.LobUserId;
            _contentSourceId = extentionSplits[1];

            // An empty part 3, as in '/src/42/', returns the rating collection of item 42. The
            // literal 'user', compared case-sensitively, returns the current user's rating. Any
            // other text is taken as the user id whose rating is returned.
            if (string.IsNullOrEmpty(extentionSplits[3]))
            {
                using (RatedItem ratedItem = RatingContentSource.GetItem(_contentSourceId, itemId))
                {
                    return ratedItem.Ratings.Xml;
                }
            }
            else
            {
                if (string.Compare(extentionSplits[3], "user", false, CultureInfo.InvariantCulture) != 0)
                {
                    userId = extentionSplits[3];
                }

                using (RatedItem ratedItem = RatingContentSource.GetItem(_contentSourceId, itemId))
                {
                    // The rating is looked up by user id through the collection's indexer.
                    using (Rating rating = ratedItem.Ratings[userId])
                    {
                        return rating.Xml;
                    }
                }
            }

        }
        private string GetRatingsPage(string[] extentionSplits)
        {
            string itemId = extentionSplits[2];

            string userId = Utility.LobUserIdProvider.LobUserId;
            _contentSourceId = extentionSplits[1];

            string pageStr = _context.Request.QueryString["page"];
            string sizeStr = _context.Request.QueryString["size"];
            string sortStr = _context.Request.QueryString["sort"];
            string dirStr = _context.Request.QueryString["dir"];

            // As in GetCommentsPage, a missing page or size value becomes 0, and sort and dir are
            // passed on unchanged.
            int page = Convert.ToInt32(pageStr, CultureInfo.InvariantCulture);
            int size = Convert.ToInt32(sizeStr, CultureInfo.InvariantCulture);

            using (RatedItem ratedItem = RatingContentSource.GetItem(_contentSourceId, itemId, page, size, sortStr, dirStr))
            {
                return ratedItem.Ratings.Xml;
            }
        }
        /// <summary>
        /// Concatenates each rating's XML between fixed RatingCollection and ratings tags; an empty
        /// list gives
        /// '&lt;RatingCollection&gt;&lt;ratings&gt;&lt;/ratings&gt;&lt;/RatingCollection&gt;'.
        /// </summary>
        private string Serialize(System.Collections.Generic.IList<Rating> ratings)
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("<RatingCollection><ratings>");
            foreach (Rating rating in ratings)
            {
                returnValue.Append(rating.Xml);
            }
            returnValue.Append("</ratings></RatingCollection>");

            return returnValue.ToString();
        }
    }
}
