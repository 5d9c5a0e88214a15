/*
 * Lazily loads the comments of one rating from RatingCommentCollectionDataService and exposes them
 * as a collection and as XML. The indexer, Xml, enumeration, CopyTo and Count call
 * GetRatingComments when the cached list is null. GetRatingComments fetches all comments, or one
 * page in the chosen order when a nonzero page number was given, and then builds a RatingComment
 * from each row. Add clears the cache and hands back a new comment whose OnUpdate is forwarded
 * through the collection's OnUpdate. Comments built from loaded rows get no such hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Text;
using Microsoft.MSIT.Ratings.Store;

namespace Microsoft.MSIT.Ratings.Business
{
    /// <summary>
    /// Collection of RatingComment objects. Represents the group
    /// of comments related to a single rating.
    /// </summary>
    public class RatingCommentCollection : ICollection, IEnumerable<RatingComment>, IDisposable
    {
        #region Fields

        private int _ratingId;
        private RatingStore _store;
        private RatingCommentCollectionDataService _service;
        /// <summary>
        /// Null means not loaded; the reading members listed above fill it on demand.
        /// </summary>
        private List<RatingComment> _ratingComments;
        private DataTable _table;
        private bool _disposed = false;
        /// <summary>
        /// Zero, as left by the two-argument constructor, selects the unpaged query.
        /// </summary>
        private int _pageNumber;
        private int _rowLimit;
        /// <summary>
        /// Set only by GetRatingComments: the row count when unpaged, or the out value from the
        /// service when paged.
        /// </summary>
        private int _totalRatingComments;
        private RatingCommentCollectionDataService.RatingCommentsOrderBy _orderBy;

        #endregion

        #region Indexers

        /// <summary>
        /// Returns the RatingComment object in the specified index.
        /// </summary>
        public RatingComment this[int i]
        {
            get
            {
                if (_ratingComments == null)
                    GetRatingComments();
                
                // Indices follow the order in which the service returned the rows.
                return _ratingComments[i]; 
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Xml content of the object readonly.
        /// </summary>
        public string Xml
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if(_ratingComments == null)
                    GetRatingComments();

                sb.Append("<RatingCommentCollection><ratingComments>");

                foreach (RatingComment ratingComment in _ratingComments)
                    sb.Append(ratingComment.Xml);

                sb.Append("</ratingComments></RatingCommentCollection>");

                return sb.ToString();
            }
        }

        /// <summary>
        /// This getter does not load anything, so it returns zero until another member has loaded
        /// the comments.
        /// </summary>
        public int TotalRatingComments
        {
            get { return _totalRatingComments; }
        }

        #endregion

        #region Events

        internal event OnUpdateEventHandler OnUpdate;

        #endregion
        #region Construct/Destruct

        /// <summary>
        /// Constructor. Uses the static method if possible.
        /// </summary>
        private RatingCommentCollection() { }

        /// <summary>
        /// Unpaged constructor: _pageNumber stays zero, so every comment of the rating is loaded.
        /// </summary>
        public RatingCommentCollection(RatingStore ratingStore, int ratingId)
        {
            if (ratingStore == null)
                throw new ArgumentNullException("ratingStore");

            _ratingId = ratingId;
            _store = ratingStore;
            _service =_store.RatingCommentCollecitionDataService;
        }

        /// <summary>
        /// Paged constructor. sort and sortDir must not be null, because ConvertOrderBy lowercases
        /// them.
        /// </summary>
        public RatingCommentCollection(RatingStore ratingStore,
            int ratingId,
            int pageNumber,
            int rowLimit,
            string sort,
            string sortDir)
        {
            if (ratingStore == null)
                throw new ArgumentNullException("ratingStore");

            _ratingId = ratingId;
            _store = ratingStore;
            _service = _store.RatingCommentCollecitionDataService;
            _pageNumber = pageNumber;
            _rowLimit = rowLimit;
            _orderBy = ConvertOrderBy(sort, sortDir);
        }

        /// <summary>
        /// Maps the sort text case-insensitively. "comment" orders by comment text, while "created"
        /// and any other value order by creation date; only "asc" gives ascending. For example,
        /// "Comment" with "desc" gives CommentDesc, and "rating" with "asc" gives CreatedAsc.
        /// </summary>
        private static RatingCommentCollectionDataService.RatingCommentsOrderBy ConvertOrderBy(string sort, string dir)
        {
            sort = sort.ToLower(CultureInfo.InvariantCulture);
            dir = dir.ToLower(CultureInfo.InvariantCulture);

            switch (sort.ToLower(CultureInfo.InvariantCulture))
            {
                case "created":
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CreatedAsc;
                    }
                    else
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CreatedDesc;
                    }
                case "comment":
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CommentAsc;
                    }
                    else
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CommentDesc;
                    }
                default:
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CreatedAsc;
                    }
                    else
                    {
                        return RatingCommentCollectionDataService.RatingCommentsOrderBy.CreatedDesc;
                    }
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// The new comment is not placed in the cached list; clearing the cache makes the next read
        /// fetch from the service again.
        /// </summary>
        public RatingComment Add(string lobUserId)
        {
            _ratingComments = null;
            RatingComment ratingComment = new RatingComment(lobUserId, _store, _ratingId);
            ratingComment.OnUpdate += new OnUpdateEventHandler(ratingComment_OnUpdateEvent);
            return ratingComment;
        }


        /// <summary>
        /// Passes the comment on as sender, with null arguments.
        /// </summary>
        void ratingComment_OnUpdateEvent(object sender, EventArgs e)
        {
            if (OnUpdate != null)
                OnUpdate(sender, null);
        }

        #endregion
        
        #region Private Methods
        
        // Real entry point to start building the rating comment collection
        private void GetRatingComments()
        {
            // Page number zero loads every row and counts them. Otherwise the service returns one
            // page and sets the total through the out parameter.
            if (_pageNumber == 0)
            {
                _table = _service.GetRatingComments(_ratingId);
                _totalRatingComments = _table.Rows.Count;
            }
            else
            {
                _table = _service.GetRatingComments(_ratingId, _pageNumber, _rowLimit, _orderBy, out _totalRatingComments);
            }
            LoadList();
        }

        // Call from GetRatingComments to initialize the list
        private void LoadList()
        {
            // Rows map by column name. Comment, LobUserId, DisplayName and JobRole go through
            // ToString, while the ids and Created are cast, so a DBNull in those columns throws
            // InvalidCastException.
            _ratingComments = new List<RatingComment>();
            foreach (DataRow row in _table.Rows)
            {
                
                _ratingComments.Add(new RatingComment((int)row["CommentId"],
                    _store,
                    (int)row["RatingId"],
                    row["Comment"].ToString(),
                    (DateTime)row["Created"],
                    (int)row["AccountId"],
                    row["LobUserId"].ToString(),
                    row["DisplayName"].ToString(),
                    row["JobRole"].ToString()));
            }
        }
        #endregion

        #region ICollection Interface Implmentation

        /// <summary>
        /// The returned enumerator walks the list cached at call time.
        /// </summary>
        public IEnumerator<RatingComment> GetEnumerator()
        {
            if(_ratingComments == null)
                GetRatingComments();

            return _ratingComments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            if (_ratingComments == null)
                GetRatingComments();

            ((ICollection)_ratingComments).CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                if(_ratingComments == null)
                    GetRatingComments();

                return _ratingComments.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                // Returns false without loading the comments.
                return false;
            }
        }

        public Object SyncRoot
        {
            get { return this; }
        }
        #endregion

        #region IDisposable Interface Implmentation

        /// <summary>
        /// Only the table is disposed, since RatingComment has no Dispose of its own. The flag is
        /// set on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_table != null)
                        _table.Dispose();   
                }
            }
            _disposed = true;
        }

        [SecuritySafeCritical]
        [SecurityPermission(SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        ~RatingCommentCollection()
        {
            // The finalizer passes false, so managed objects are left untouched.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
