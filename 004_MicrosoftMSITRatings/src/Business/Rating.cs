using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.Security.Application;
using Microsoft.MSIT.Ratings.Store;

namespace Microsoft.MSIT.Ratings.Business
{
    /// <summary>
    /// Represents a rating. Aggregates RatingComments via a RatingCommentCollection.
    /// </summary>
    public class Rating : IDisposable
    {
        private string _itemId;
        private int _rating;
        private int _ratingId;
        private string _comment;        
        private int _positiveEvalCount;
        private int _totalEvalCount;
        private int _totalCommentCount;
        private DateTime _createdDate;
        private RatingStore _store;
        private RatingDataService _service;

        private UserAccount _ratingOwner; 
        private RatingCommentCollection _ratingComments;

        private bool _thisChanged;
        private bool _collectionChanged;
        private string _lobUserId;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the Rating class.
        /// </summary>
        private Rating() 
        {    
        }

        /// <summary>
        /// Initializes a new instance of the Rating class.
        /// </summary>
        /// <param name="itemId">Rating's itemId</param>
        /// <param name="rating">User's Rating</param>
        /// <param name="ratingId">Ratings's Id</param>
        /// <param name="comment">User's Comment of Rating</param>
        /// <param name="positiveEvals">Number of positive evaluations</param>
        /// <param name="totalEvals">Total number of evaluations</param>
        /// <param name="totalCommentCount">Number of comments for rating</param>
        /// <param name="created">Date rating is created</param>
        /// <param name="accountId">User Account Id</param>
        /// <param name="displayName">User Display Name</param>
        /// <param name="jobRole">User Job Role</param>
        internal Rating(RatingStore ratingStore, string itemid, string lobUserId, int rating, string comment, int ratingId, int positiveEvals, int totalEvals, int totalCommentCount, DateTime created, int accountId, string displayName, string jobRole)
        {
            // This constructor builds a rating from row data that is already loaded, so there is
            // no database call apart from creating the comments collection.
            this._itemId = itemid;
            this._rating = rating;
            this._ratingId = ratingId;
            this._positiveEvalCount = positiveEvals;
            this._totalEvalCount = totalEvals;
            this._totalCommentCount = totalCommentCount;
            this._comment = comment;
            this._store = ratingStore;
            this._createdDate = created;
            this._lobUserId = lobUserId;
            _ratingOwner = new UserAccount(_store, accountId, lobUserId, displayName, jobRole);
            this._service = _store.RatingDataService;
            _ratingComments = new RatingCommentCollection(this._store, this._ratingId);
            _ratingComments.OnUpdate += new OnUpdateEventHandler(this.ratingComments_OnUpdateEvent);
        }

        /// <summary>
        /// Initializes a new instance of the Rating class.
        /// </summary>
        /// <param name="ratingStore">RatingStore Object</param>
        /// <param name="itemId">Rating's ItemId</param>
        /// <param name="lobUserId">User Id</param>
        internal Rating(RatingStore ratingStore, string itemId, string lobUserId)
        {
            _itemId = itemId;
            _lobUserId = lobUserId;
            _store = ratingStore;
            this._service = _store.RatingDataService;
            // The owner's account is looked up in the database now, which throws if the user has
            // no account row.
            GetUserAccount();
            // The id -1 stands in for a rating that does not exist yet. AddRating replaces this
            // collection once the database has issued the real id.
            _ratingComments = new RatingCommentCollection(_store, -1);
        }

        /// <summary>
        /// Initializes a new instance of the Rating class.
        /// </summary>
        /// <param name="ratingId">Rating Id</param>
        /// <param name="contentSourceId">Content Source Id</param>
        internal Rating(int ratingId, string contentSourceId)
        {
            this._store = Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            this._service = this._store.RatingDataService;
            GetRating(ratingId);
        }

        /// <summary>
        /// Initializes a new instance of the Rating class.
        /// </summary>
        /// <param name="ratingId">Rating Id</param>
        /// <param name="contentSourceId">Content Source Id</param>
        /// <param name="pageNumber">Page number of the ratings that will be displayed.</param>
        /// <param name="rowlimit">Total number of ratings that will be displayed on a page.</param>
        /// <param name="sort">Column to sort by.</param>
        /// <param name="sortDir">Direction to sort by; default is Ascending.</param>
        internal Rating(int ratingId, string contentSourceId, int pageNumber, int rowlimit, string sort, string sortDir)
        {
            this._store = Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            this._service = this._store.RatingDataService;
            GetRating(ratingId, pageNumber, rowlimit, sort, sortDir);
        }

        /// <summary>
        /// Represent's namespace(LOBNamespace) which this rating is stored in.
        /// </summary>
        public string Namespace
        {
            get
            { 
                return _store.ContentSourceId;
            }
        }

        /// <summary>
        /// Identifier for item user is rating.  Stored as string in database.
        /// </summary>
        public string ItemId
        {
            get
            { 
                return _itemId; 
            }
        }

        /// <summary>
        /// Identitifer of rating to user is creating (itemId, rating, ratingId, comment = NULL) -
        /// when updating (itemId, rating, ratingId, comment) - when deleting (itemId, ratingId) -
        /// when evaluating (itemId, ratingId, evaluation, comment = NULL, typeOfRating = NULL)
        /// </summary>
        public int RatingId
        {
            get 
            {
                return _ratingId;
            }
        }

        /// <summary>
        /// Represents user's actual rating.
        /// </summary>
        public int RatingValue 
        {
            get
            {
                return _rating;
            }

            set
            {
                _rating = value; 
            }
        }

        /// <summary>
        /// Represents user's rating comment for item.
        /// </summary>
        public string Comment
        {
            get
            {
                return _comment;
            }

            set
            {
                _comment = value;
            }
        }

        /// <summary>
        /// Total number of comments for rating.
        /// </summary>
        public int TotalCommentCount
        {
            get
            {
                // A comment change only sets _collectionChanged, so the comment count is reloaded
                // while the evaluation counts wait for _thisChanged.
                if (_collectionChanged)
                {
                    // Reloading also replaces RatingComments with a new, unpaged collection and
                    // overwrites any unsaved RatingValue or Comment edits.
                    GetRating(_ratingId);
                }

                return _totalCommentCount;
            }
        }

        /// <summary>
        /// Date rating is created.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return _createdDate;
            }
        }

        /// <summary>
        /// Number of positive evaluations for given rating.
        /// </summary>
        public int PositiveEvalCount
        {
            get
            {
                // _thisChanged is set only by AddEvaluation, so the evaluation counts are re-read
                // just after this instance has recorded an evaluation.
                if (_thisChanged)
                {
                    GetRating(_ratingId);
                }

                return _positiveEvalCount;
            }
        }
        
        /// <summary>
        /// Total number of evaluations for given rating.
        /// </summary>
        public int TotalEvalCount
        {
            get
            {
                if (_thisChanged)
                {
                    GetRating(_ratingId);
                }

                return _totalEvalCount;
            }
        }

        /// <summary>
        /// Gets the useraccount of the rating owner.
        /// </summary>
        public UserAccount Account
        {
            get
            {
                if (_ratingOwner == null)
                {
                    this.GetUserAccount();
                }

                return _ratingOwner;
            }
        }

        /// <summary>
        /// Gets collection of comments for this rating.
        /// </summary>
        public RatingCommentCollection RatingComments
        {
            get
            {
                return _ratingComments;
            }
        }

        /// <summary>
        /// Gets the xml represantation of this Rating.
        /// </summary>
        public string Xml
        {
            get
            {
                // The refresh comes before serializing so that the counts include this instance's
                // own recent evaluation.
                if (_thisChanged)
                {
                    GetRating(_ratingId);
                }

                StringBuilder xml = new StringBuilder();
                xml.Append("<Rating>");
                xml.AppendFormat(CultureInfo.InvariantCulture, "<contentSourceId>{0}</contentSourceId>", AntiXss.XmlEncode(_store.ContentSourceId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<itemId>{0}</itemId>", AntiXss.XmlEncode(_itemId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<ratingid>{0}</ratingid>", _ratingId);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<rating>{0}</rating>", _rating);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<comment>{0}</comment>", AntiXss.XmlEncode(_comment));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<positiveevals>{0}</positiveevals>", _positiveEvalCount);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<totalevals>{0}</totalevals>", _totalEvalCount);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<totalcomments>{0}</totalcomments>", _totalCommentCount);                
                // The created date is written as whole milliseconds since 1970-01-01 UTC. For
                // example, 1970-01-02 00:00 UTC becomes 86400000.
                xml.AppendFormat(CultureInfo.InvariantCulture, "<createdDate>{0}</createdDate>", Rating.ConvertToUTC(_createdDate));
                
                xml.Append("<userAccount>");
                // _ratingOwner is read directly, so it must already be set. Ratings built from a
                // row id or by user have it set, because their constructors fill it.
                xml.AppendFormat(CultureInfo.InvariantCulture, "<accountId>{0}</accountId>", _ratingOwner.AccountId);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<lobUserId>{0}</lobUserId>", AntiXss.XmlEncode(_ratingOwner.LobUserId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<displayName>{0}</displayName>", AntiXss.XmlEncode(_ratingOwner.DisplayName));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<jobRole>{0}</jobRole>", AntiXss.XmlEncode(_ratingOwner.JobRole));
                xml.Append("</userAccount>");

                xml.Append("</Rating>");                
                return xml.ToString();
            }

            set
            {
                // The resolver is cleared so that external entities in the supplied XML are not
                // resolved.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(value);

                // ratingid must be an integer. Convert.ToInt32 throws FormatException on other
                // text and OverflowException outside the Int32 range.
                int ratingid = Convert.ToInt32(doc.SelectSingleNode("/Rating/ratingid").InnerText, CultureInfo.InvariantCulture);

                // we cannot change a rating id after it has been added to the rating store
                if (ratingid == 0)
                {
                    _comment = doc.SelectSingleNode("/Rating/comment").InnerText;
                    _rating = Convert.ToInt32(doc.SelectSingleNode("/Rating/rating").InnerText, CultureInfo.InvariantCulture);
                }
                else
                {
                    _ratingId = ratingid;
                    _comment = doc.SelectSingleNode("/Rating/comment").InnerText;
                    _rating = Convert.ToInt32(doc.SelectSingleNode("/Rating/rating").InnerText, CultureInfo.InvariantCulture);
                }
            }
        }

        internal event OnUpdateEventHandler OnUpdate;

        #region Methods

        /// <summary>
        /// Adds the rating when it is new, otherwise saves the changes to it.
        /// </summary>
        public void Update()
        {
            // An id of 0 means the rating has not been stored yet, so it is inserted. Any other id
            // updates the existing row.
            if (_ratingId == 0)
            {
                AddRating();
            }
            else
            {
                UpdateRating();
            }
        }

        /// <summary>
        /// Deletes the rating.
        /// </summary>
        public void Delete()
        {
            _service.DeleteRatingById(_itemId, _ratingId);

            // The handler is checked for null because OnUpdate has no subscribers unless a
            // collection attached one.
            if (OnUpdate != null)
            {
                // null is passed as the EventArgs. The handlers shown only set a flag and never
                // read it.
                OnUpdate(this, null);
            }
        }

        /// <summary>
        /// Adds or updates an evaluation of an existing rating.
        /// </summary>
        /// <param name="eval">Evaluation positive = true, negative = false</param>
        /// <param name="evaluator">lobUserId of evaluator</param>
        public void AddEvaluation(bool eval, string evaluator)
        {
            // This throws if the evaluator has no account row, before any evaluation is written.
            UserAccount user = new UserAccount(_store, evaluator);

            try
            {
                _service.AddEvaluation(user.AccountId, _ratingId, eval, _store.ContentSourceId);
                // The flag is set only after the write succeeds, so a failed evaluation does not
                // cause a reload.
                _thisChanged = true;
            }
            catch (SqlException sqlex)
            {
                // The custom SQL error numbers raised by the database for self-evaluation and for
                // repeated evaluation become typed service exceptions. Other errors are logged and
                // rethrown unchanged.
                if (sqlex.Number == (int)SqlCustomErrorCodes.EvaluatedByRatingOwner)
                {
                    throw new RatingServiceException(sqlex.Message, RatingServiceException.ExceptionNumber.CannotSelfEvaluateRating, sqlex);
                }
                else if (sqlex.Number == (int)SqlCustomErrorCodes.UserCannotEvaluateRatingMultipleTimes)
                {
                    throw new RatingServiceException(sqlex.Message, RatingServiceException.ExceptionNumber.CannotMultipleEvaluateRating, sqlex);
                }
                else
                {
                    Utility.Log(EventLogEntryType.Error, sqlex.Message + "  " + sqlex.StackTrace);
                    throw;
                }
            }
        }

        #endregion

        /// <summary>
        /// Get rating by the rating id.
        /// </summary>
        /// <param name="ratingId">id of the rating</param>
        private void GetRating(int ratingId)
        {
            // The table must have at least one row. An unknown ratingId makes Rows[0] throw
            // IndexOutOfRangeException, not a RatingServiceException.
            RatingDataService service = new RatingDataService(_store);
            DataTable table = service.GetRating(ratingId, _store.ContentSourceId);

            this._itemId = table.Rows[0]["ItemId"].ToString();
            this._rating = (int)table.Rows[0]["Rating"];
            this._ratingId = (int)table.Rows[0]["RatingId"];
            this._positiveEvalCount = (int)table.Rows[0]["PositiveEvalCount"];
            this._totalEvalCount = (int)table.Rows[0]["TotalEvalCount"];
            this._totalCommentCount = (int)table.Rows[0]["TotalCommentCount"];
            this._comment = table.Rows[0]["Comment"].ToString();
            this._lobUserId = table.Rows[0]["LobUserId"].ToString();
            _createdDate = (DateTime)table.Rows[0]["Created"];
            _ratingOwner = new UserAccount(_store, (int)table.Rows[0]["AccountId"], table.Rows[0]["LobUserId"].ToString(), table.Rows[0]["DisplayName"].ToString(), table.Rows[0]["JobRole"].ToString());
            // The previous comments collection is replaced without being disposed, and the new one
            // is unpaged even if this rating was first loaded with paging.
            _ratingComments = new RatingCommentCollection(_store, this._ratingId);
            _ratingComments.OnUpdate += new OnUpdateEventHandler(this.ratingComments_OnUpdateEvent);
            table.Dispose();
            _collectionChanged = false;
            _thisChanged = false;
        }

        /// <summary>
        /// Get rating by the rating id.
        /// </summary>
        /// <param name="ratingId">id of the rating</param>
        /// <param name="pageNumber">pagenumber of the comments</param>
        /// <param name="rowlimit">child rows limit</param>
        /// <param name="sort">name of the column to sort by</param>
        /// <param name="sortDir">direction of the sort</param>
        private void GetRating(int ratingId, int pageNumber, int rowlimit, string sort, string sortDir)
        {
            RatingDataService service = new RatingDataService(_store);
            DataTable table = service.GetRating(ratingId, _store.ContentSourceId);

            this._itemId = table.Rows[0]["ItemId"].ToString();
            this._rating = (int)table.Rows[0]["Rating"];
            this._ratingId = (int)table.Rows[0]["RatingId"];
            this._positiveEvalCount = (int)table.Rows[0]["PositiveEvalCount"];
            this._totalEvalCount = (int)table.Rows[0]["TotalEvalCount"];
            this._totalCommentCount = (int)table.Rows[0]["TotalCommentCount"];
            this._comment = table.Rows[0]["Comment"].ToString();
            this._lobUserId = table.Rows[0]["LobUserId"].ToString();
            _createdDate = (DateTime)table.Rows[0]["Created"];
            _ratingOwner = new UserAccount(_store, (int)table.Rows[0]["AccountId"], table.Rows[0]["LobUserId"].ToString(), table.Rows[0]["DisplayName"].ToString(), table.Rows[0]["JobRole"].ToString());
            // This is the only place where paging is applied to the comments. Later reloads
            // through GetRating(int) drop it.
            _ratingComments = new RatingCommentCollection(_store, this._ratingId, pageNumber, rowlimit, sort, sortDir);
            _ratingComments.OnUpdate += new OnUpdateEventHandler(this.ratingComments_OnUpdateEvent);
            table.Dispose();
            // Both dirty flags are cleared after everything has been reloaded, so the next
            // property read uses these values.
            _collectionChanged = false;
            _thisChanged = false;
        }

        /// <summary>
        /// Convert the given date to UTC.
        /// </summary>
        /// <param name="date">the date to be converted</param>
        /// <returns>UTC of the given date</returns>
        private static long ConvertToUTC(DateTime date)
        {
            // The epoch is built with DateTimeKind.Unspecified and is subtracted as a raw tick
            // value. The result counts milliseconds from midnight 1970-01-01 in the UTC-converted
            // date. A date whose Kind is Unspecified is treated as local by ToUniversalTime.
            return (long)date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        }

        /// <summary>
        /// Saves the rating.
        /// </summary>
        private void UpdateRating()
        {            
            // The rating is saved by _ratingId together with _itemId, so both must refer to the
            // same stored rating.
            _service.UpdateRating(_ratingId, _itemId, _comment, _rating, Utility.RatingStoreEnvironment.SitePath);

            if (OnUpdate != null)
            {
                OnUpdate(this, null);
            }
        }

        /// <summary>
        /// Adds a new rating to the collection.
        /// </summary>
        private void AddRating()
        {
            try
            {
                // Reading Account loads the owner lazily if needed. The returned id replaces 0, so
                // a later Update becomes an UPDATE.
                _ratingId = _service.AddRating(_itemId, _comment, _rating, Account.AccountId, Utility.RatingStoreEnvironment.SitePath);
            }
            catch (SqlException sqlex)
            {
                // The custom code for a duplicate rating by the same user becomes a typed service
                // exception. Other SqlExceptions are rethrown unchanged, and _ratingId stays 0.
                if (sqlex.Number == (int)SqlCustomErrorCodes.UserAlreadyCreatedRating)
                {
                    throw new RatingServiceException(Strings.Rating_RatingExists, RatingServiceException.ExceptionNumber.AlreadyRated, sqlex);
                }

                throw;
            }

            // The placeholder collection with id -1 is replaced by one bound to the new id, and
            // subscribed so comments added through it refresh TotalCommentCount.
            _ratingComments = new RatingCommentCollection(_store, this._ratingId);
            _ratingComments.OnUpdate += new OnUpdateEventHandler(this.ratingComments_OnUpdateEvent);

            if (OnUpdate != null)
            {
                OnUpdate(this, null);
            }
        }

        /// <summary>
        /// Gets the rating owner.
        /// </summary>
        private void GetUserAccount()
        {
            _ratingOwner = new UserAccount(_store, _lobUserId);
        }

        /// <summary>
        /// Sets the bool indicating the collection changed in response to an event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Additional Event Arguments.</param>
        private void ratingComments_OnUpdateEvent(object sender, EventArgs e)
        {
            // Only _collectionChanged is set here, so the next read of TotalCommentCount reloads
            // the whole rating.
            _collectionChanged = true;
        }

        /// <summary>
        /// releases resources and perform other cleanup operations before the Rating
        /// is reclaimed by garbage collection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Reviewed")]
        ~Rating()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// releases all resources used by this Rating
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// releases unmanaged and - optionally - managed resources for the Rating
        /// </summary>
        /// <param name="disposing">Determines whether or not to dispose of objects.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _ratingComments != null)
                {
                    // Only the current comments collection is disposed. Collections replaced
                    // earlier by GetRating or AddRating are not tracked.
                    _ratingComments.Dispose();
                }
                _disposed = true;
            }
        }
    }
} // namespace end
