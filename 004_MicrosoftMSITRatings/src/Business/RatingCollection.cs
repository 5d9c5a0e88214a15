/*
 * Lazily loads the ratings of one list item from RatingCollectionDataService into a DataTable and
 * a list of Rating objects, and exposes them as a collection, as XML and as a table. Each reading
 * member checks whether the cached list is null and, if so, calls GetRatings. GetRatings fetches
 * either all rows or one page, when a nonzero page number was given, and then turns each row into
 * a Rating. Add, DeleteById and the user-id indexer clear the cache, so the next read reloads from
 * the service. Ratings built from loaded rows forward their OnUpdate events through the
 * collection's own OnUpdate event; the static lookup by item id list builds ratings with no such
 * hook.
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
    /// Collection of Rating objects. Represents a group
    /// of ratings related to a single SharePoint list item.
    /// </summary>
    public class RatingCollection : ICollection, IEnumerable<Rating>, IDisposable
    {
        #region Fields

        /// <summary>
        /// The list doubles as the loaded flag: null means nothing is cached, and the next read
        /// calls GetRatings.
        /// </summary>
        private List<Rating> _ratings;
        private string _itemId;
        private RatingStore _store;
        private RatingCollectionDataService _service;
        /// <summary>
        /// The raw query result the list was built from; AllRatingsTable returns it and Dispose
        /// disposes it.
        /// </summary>
        private DataTable _table;
        private bool _disposed;
        /// <summary>
        /// In paged mode the service sets this through an out parameter, so it can differ from the
        /// number of rows loaded; in unpaged mode it equals the row count.
        /// </summary>
        private int _totalRatings;
        /// <summary>
        /// Zero, the value the two-argument constructor leaves, selects the unpaged query; any
        /// other value pages with _rowLimit and _orderBy.
        /// </summary>
        private int _pageNumber;
        private int _rowLimit;
        private RatingCollectionDataService.RatingsOrderBy _orderBy;

        #endregion

        #region Indexers

        /// <summary>
        /// Obtains the Rating object of the specified index. 
        /// </summary>
        public Rating this[int i]
        {
            get 
            { 
                if(_ratings == null)
                    GetRatings();

                // Indices follow the order in which the service returned the rows; an index out of
                // range throws from the list.
                return _ratings[i]; 
            }
        }

        /// <summary>
        /// Obtains the rating object specified by the associated lobUserId
        /// </summary>
        public Rating this[string lobUserId]
        {
            get 
            { 
                // Clearing the cache means the next positional or enumerating read fetches the
                // collection again; this lookup itself goes straight to the service, not to the
                // cached list.
                _ratings = null;
                // Returns null if the user has no rating on this item.
                return GetRatingByLobUserId(lobUserId); 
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
                // The envelope is written even when there are no ratings, so an empty collection
                // yields only the RatingCollection and ratings tags.
                if(_ratings == null)
                    GetRatings();

                StringBuilder sb = new StringBuilder();

                sb.Append("<RatingCollection><ratings>");

                foreach (Rating rating in _ratings)
                    sb.Append(rating.Xml);

                sb.Append("</ratings></RatingCollection>");

                return sb.ToString();
            }
        }

        /// <summary>
        /// DataTable with contents of the collection readonly.
        /// </summary>
        public DataTable AllRatingsTable
        {
            get
            {
                if (_ratings == null)
                    GetRatings();

                // Loading first keeps the returned table in step with the cached list, since both
                // come from the same GetRatings call.
                return _table;
            }
        }

        public int TotalRatings
        {
            // Only GetRatings sets the total, so it loads the data on first use like the other
            // members.
            get
            {
                if (_ratings == null)
                    GetRatings();

                return _totalRatings;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the changed object as sender and null arguments, either forwarded from a
        /// rating or after DeleteById with the collection as sender.
        /// </summary>
        internal event OnUpdateEventHandler OnUpdate;

        /// <summary>
        /// Attached to each rating made by Add or CreateRating; it passes the rating on as sender.
        /// </summary>
        void rating_OnUpdateEvent(object sender, EventArgs e)
        {
            if (OnUpdate != null)
                OnUpdate(sender, null);
        }

        #endregion

        #region Construct/Destruct
        /// <summary>
        /// Constructor. Uses the static method if possible.
        /// </summary>
        private RatingCollection()
        {
        }


        /// <summary>
        /// Unpaged constructor: _pageNumber stays zero, so GetRatings fetches every rating of the
        /// item.
        /// </summary>
        internal RatingCollection(string itemId, RatingStore ratingStore)
        {
            _store = ratingStore;
            _itemId = itemId;
            _service = _store.RatingCollectionDataService;
        }

        /// <summary>
        /// Paged constructor; page number and row limit go unchanged to the service. sort and
        /// sortDir must not be null, because ConvertOrderBy lowercases them. A page number of zero
        /// still selects the unpaged path.
        /// </summary>
        internal RatingCollection(string itemId, RatingStore ratingStore,
           int pageNumber, int rowLimit, string sort, string sortDir)
        {
            _store = ratingStore;
            _itemId = itemId;
            _service = _store.RatingCollectionDataService;
            _pageNumber = pageNumber;
            _rowLimit = rowLimit;
            _orderBy = ConvertOrderBy(sort, sortDir);
        }

        /// <summary>
        /// Maps the sort text case-insensitively. "created" and any unknown field sort by creation
        /// date, and "rating" sorts by rating value; only a direction of "asc" gives ascending,
        /// anything else gives descending. For example, "Rating" with "ASC" gives RatingAsc, and
        /// "title" with "up" gives CreatedDesc.
        /// </summary>
        private static RatingCollectionDataService.RatingsOrderBy ConvertOrderBy(string sort, string dir)
        {
            sort = sort.ToLower(CultureInfo.InvariantCulture);
            dir = dir.ToLower(CultureInfo.InvariantCulture);

            switch (sort.ToLower(CultureInfo.InvariantCulture))
            {
                case "created":
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCollectionDataService.RatingsOrderBy.CreatedAsc;
                    }
                    else
                    {
                        return RatingCollectionDataService.RatingsOrderBy.CreatedDesc;
                    }
                case "rating":
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCollectionDataService.RatingsOrderBy.RatingAsc;
                    }
                    else
                    {
                        return RatingCollectionDataService.RatingsOrderBy.RatingDesc;
                    }
                default:
                    if (dir.ToLower(CultureInfo.InvariantCulture) == "asc")
                    {
                        return RatingCollectionDataService.RatingsOrderBy.CreatedAsc;
                    }
                    else
                    {
                        return RatingCollectionDataService.RatingsOrderBy.CreatedDesc;
                    }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new Rating for this item and user, built with the short constructor, without
        /// placing it in the cached list. Clearing the cache makes the next read fetch from the
        /// service, and the rating's update events are forwarded.
        /// </summary>
        public Rating Add(string lobUserId)
        {
            _ratings = null;
            Rating rating = new Rating(_store, _itemId, lobUserId);
            rating.OnUpdate += new OnUpdateEventHandler(rating_OnUpdateEvent);
            return rating;
        }

        public void DeleteById(int ratingId)
        {
            // The rating is looked up by id within the store's content source, not within this
            // collection's item.
            Rating rating = RatingContentSource.GetRating(_store.ContentSourceId, ratingId);
            rating.Delete();
            // Drops the cached list so a later read no longer includes the deleted rating.
            _ratings = null;

            if (OnUpdate != null)
                OnUpdate(this, null);
        }

        /// <summary>
        /// Static lookup over several items. It resolves the store for contentSourceId through the
        /// environment, passes lobUserId and itemIds to the service, and builds one Rating per
        /// returned row. These ratings get no event hook, since no collection owns them.
        /// </summary>
        public static IList<Rating> GetRatingsByIdList(
            string itemIds, 
            string contentSourceId, 
            string lobUserId)
        {
            RatingStore store = 
                Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            RatingCollectionDataService service = store.RatingCollectionDataService;
            DataTable table = service.GetRatingsByItemIdList(lobUserId, itemIds);

            List<Rating> ratings = new List<Rating>();
            foreach (DataRow row in table.Rows)
            {
                ratings.Add(CreateRatingWithNoEvent(row, store));
            }

            return ratings;
        }

        #endregion

        #region Private Methods

        // Real entry point to start building the rating collection
        private void GetRatings()
        {
            // A nonzero page number asks the service for one page in _orderBy order, and the
            // service fills _totalRatings through the out parameter.
            if (_pageNumber != 0)
            {
                _table = _service.GetRatings(_itemId,
                    _pageNumber,
                    _rowLimit,
                    _orderBy,
                    out _totalRatings);
            }
            else
            {
                // Unpaged: every row is loaded, so the total is simply the row count.
                _table = _service.GetRatings(_itemId);
                _totalRatings = _table.Rows.Count;
            }
            // LoadList reads _table, so it must run after the table is assigned in either branch.
            LoadList();
        }

        // Call from GetRatings to initialize the list
        private void LoadList()
        {
            // A fresh list is built on each load, so Rating objects from an earlier load are
            // dropped, not reused.
            _ratings = new List<Rating>();
            foreach (DataRow row in _table.Rows)
            {
                _ratings.Add(CreateRating(row, _store));
            }
        }

        /// <summary>
        /// Builds a Rating, with the event hook, from the first returned row only; the cached list
        /// is neither read nor filled.
        /// </summary>
        private Rating GetRatingByLobUserId(string lobUserId)
        {
            DataTable table = _service.GetRatingsByLobUserId(lobUserId, _itemId);
            if (table.Rows.Count == 0)
                return null;

            return CreateRating(table.Rows[0], _store);
        }

        private Rating CreateRating(DataRow row, RatingStore store)
        {
            Rating r = CreateRatingWithNoEvent(row, store);
            r.OnUpdate += new OnUpdateEventHandler(rating_OnUpdateEvent);

            return r;
        }

        /// <summary>
        /// Maps one row by column name. The casts require ItemId, Comment, DisplayName and JobRole
        /// to be strings and the ids and counts to be ints, so a DBNull in any of those columns
        /// throws InvalidCastException. Only LobUserId goes through ToString.
        /// </summary>
        private static Rating CreateRatingWithNoEvent(DataRow row, RatingStore store)
        {
            return new Rating(store, (string)row["ItemId"],
                                    row["LobUserId"].ToString(),
                                    (int)row["Rating"], 
                                    (string)row["Comment"],
                                    (int)row["RatingId"],
                                    (int)row["PositiveEvalCount"],
                                    (int)row["TotalEvalCount"],
                                     (int)row["TotalCommentCount"],
                                    (DateTime)row["Created"],
                                    (int)row["AccountId"],
                                    (string)row["DisplayName"],
                                    (string)row["JobRole"]);
        }

        #endregion

        #region ICollection Interface Implmentation

        /// <summary>
        /// The enumerator walks the list cached at call time; a later member that clears the cache
        /// replaces the field but leaves this list as it is.
        /// </summary>
        public IEnumerator<Rating> GetEnumerator()
        {
            if (_ratings == null)
                GetRatings();

            return _ratings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the loaded ratings into array, starting at index, after loading them if needed.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (_ratings == null)
                GetRatings();

            ((ICollection)_ratings).CopyTo(array, index);
        }

        public int Count
        {
            get 
            {
                if(_ratings == null)
                    GetRatings(); 

                return _ratings.Count; 
            }
        }

        /// <summary>
        /// Reports false in every case, but still loads the ratings first.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                if (_ratings == null)
                    GetRatings();
                
                return false;
            }
        }

        /// <summary>
        /// Callers that need locking lock on the collection object itself.
        /// </summary>
        public Object SyncRoot
        {
            get { return this; }
        }
        #endregion

        #region IDisposable Interface Implmentation

        /// <summary>
        /// Managed members, meaning each cached Rating and the table, are disposed only when called
        /// from Dispose(). The flag is set on every call, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_ratings != null)
                    {
                        foreach (Rating rating in _ratings)
                        {
                            rating.Dispose();
                        }
                    }

                    if (_table != null)
                        _table.Dispose();
                }
            }
            this._disposed = true;
        }

        [SecuritySafeCritical]
        [SecurityPermission(SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        ~RatingCollection()
        {
            // The finalizer passes false, so managed objects that may already be finalized are
            // left untouched.
            this.Dispose(false);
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
