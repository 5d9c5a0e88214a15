namespace Microsoft.MSIT.Ratings.Business
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using System.Xml;    
    using Microsoft.Security.Application;
    using Microsoft.MSIT.Ratings.Store;

    /// <summary>
    /// Represents an item that users can rate within a content source.
    /// </summary>
    public class RatedItem : IDisposable
    {
        private RatingStore _store;        
        private ItemDataService _service;
        private string _itemId;
        private string _title;
        private string _url;
        private double _averageRating;
        private int _totalRatings;
        private bool _disposed;
        
        private int _pageNumber;
        private int _rowLimit;
        private string _sort;
        private string _sortDir;
        private string _rollUp;

        private RatingCollection _ratings;
        private bool _collectionChanged;

        private bool _itemExistsInStore;

        /// <summary>
        /// Gets the title to be displayed for the item in the RatingRollUp web part.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Gets url to the item to be hyperlinked in the RatingRollup web part.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }

            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Gets the usual context in which the RatedItem name is meaningful.
        /// </summary>
        public string Namespace
        {
            get
            {
                return _store.ContentSourceId;
            }
        }

        /// <summary>
        /// Gets the unique identifier for the item. This property is the unique identifier for the RatedItem in a Content Source namespace.
        /// </summary>
        public string ItemId
        {
            get
            {
                return _itemId;
            }
        }

        /// <summary>
        /// Gets the unique identifier for the rollup string.
        /// </summary>
        public string RollUp
        {
            get
            {
                return _rollUp;
            }
        }

        /// <summary>
        /// Gets the average rating for the item among all user ratings.
        /// </summary>
        public double AverageRating
        {
            get
            {               
                // The cached average is re-read from the store only after the rating collection
                // has raised OnUpdate. GetRatedItem clears the flag before reading.
                if (_collectionChanged)
                {
                    GetRatedItem();
                }

                return _averageRating;
            }
        }
        
        /// <summary>
        /// Gets total number of ratings for this item.
        /// </summary>
        public int TotalRatings
        {
            get
            {                
                // TotalRatings shares the same dirty flag as AverageRating, so whichever of the
                // two is read first does the single reload for both.
                if (_collectionChanged)
                {
                    GetRatedItem();
                }

                return _totalRatings;
            }
        }

        /// <summary>
        /// Gets the xml represantation of this RatedItem.
        /// </summary>
        public string Xml
        {
            get
            {
                StringBuilder xml = new StringBuilder();
                xml.Append("<RatedItem>");
                // Text fields go through AntiXss.XmlEncode so that titles or urls containing
                // markup cannot break the document.
                xml.AppendFormat(CultureInfo.InvariantCulture, "<contentSourceId>{0}</contentSourceId>", AntiXss.XmlEncode(_store.ContentSourceId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<itemId>{0}</itemId>", AntiXss.XmlEncode(_itemId));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<title>{0}</title>", AntiXss.XmlEncode(_title));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<url>{0}</url>", AntiXss.XmlEncode(_url));
                xml.AppendFormat(CultureInfo.InvariantCulture, "<rollUp>{0}</rollUp>", AntiXss.XmlEncode(_rollUp));
                // Unlike the AverageRating property, this uses the cached fields and does not
                // reload them, so the values can be stale after ratings change. The invariant
                // culture always writes a '.' decimal separator, for example 3.5.
                xml.AppendFormat(CultureInfo.InvariantCulture, "<averageRating>{0}</averageRating>", _averageRating);
                xml.AppendFormat(CultureInfo.InvariantCulture, "<totalRatings>{0}</totalRatings>", _totalRatings);
                xml.Append("</RatedItem>");                
                return xml.ToString();
            }

            set
            {
                // The resolver is cleared for the same reason as in RatingContentSource.AddItem,
                // so external entities are not loaded.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(value);
                
                // only the Item Id cannot be edited once we add this rated item to the datastore
                if (!_itemExistsInStore)
                {
                    _itemId = doc.SelectSingleNode("/RatedItem/itemId").InnerText;
                }

                _title = doc.SelectSingleNode("/RatedItem/title").InnerText;
                _url = doc.SelectSingleNode("/RatedItem/url").InnerText;
                // rollUp must be present in the XML here, unlike AddItem(string). When it is
                // missing, SelectSingleNode returns null and InnerText throws
                // NullReferenceException.
                _rollUp = doc.SelectSingleNode("/RatedItem/rollUp").InnerText;
            }
        }

        /// <summary>
        /// Gets collection of user ratings in the content source namespace for this item.
        /// </summary>
        public RatingCollection Ratings
        {
            get
            {
                // _ratings is null only for items built by the store-less constructors that have
                // not yet been saved with Update, so reading ratings before saving throws.
                if (_ratings == null)
                {
                    throw new RatingServiceException(Strings.RatedItem_ItemNotExists, RatingServiceException.ExceptionNumber.ItemNotFound);
                }

                if (_collectionChanged)
                {
                    // GetRatedItem refreshes the cached average and total and clears the flag, so
                    // later reads return this collection until the next change.
                    GetRatedItem();

                    // The old collection is disposed before it is replaced. The new collection
                    // keeps the paging that the item was loaded with.
                    _ratings.Dispose();

                    // A page number of 0 means the item was not loaded with paging, so the unpaged
                    // collection constructor is used.
                    if (_pageNumber == 0)
                    {
                        _ratings = new RatingCollection(_itemId, _store);
                    }
                    else
                    {
                        _ratings = new RatingCollection(_itemId, _store, _pageNumber, _rowLimit, _sort, _sortDir);
                    }

                    // The rebuilt collection is subscribed like the first one, so updates made
                    // through it set _collectionChanged again.
                    _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
                }

                return _ratings;
            }
        }
        
        /// <summary>
        ///  Initializes RatedItem by store, itemId, title, and url.
        /// </summary>
        /// <param name="store">The RatingStore where the RatedItem is stored.</param>
        /// <param name="itemId">The unqiue identifier of the Item.</param>
        /// <param name="title">The title to be displayed in the RatingRollUp webpart.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        internal RatedItem(RatingStore store, string itemId, string title, string url)
        {
            // _itemExistsInStore stays false, so the first Update inserts the item and the Xml
            // setter may still change the item id. _ratings stays null until Update.
            _itemId = itemId;
            _title = title;
            _url = url;
            _store = store;
            _service = _store.ItemDataService;
        }

        /// <summary>
        ///  Initializes RatedItem by store, itemId, title, url, and rollUp.
        /// </summary>
        /// <param name="store">The RatingStore where the RatedItem is stored.</param>
        /// <param name="itemId">The unqiue identifier of the Item.</param>
        /// <param name="title">The title to be displayed in the RatingRollUp webpart.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        /// <param name="rollUp">The rollUpString that creates a hierarchy of items in the RatingRollUp web part.</param>
        internal RatedItem(RatingStore store, string itemId, string title, string url, string rollUp)
        {
            _itemId = itemId;
            _title = title;
            _url = url;
            _rollUp = rollUp;
            _store = store;
            _service = _store.ItemDataService;
        }

        /// <summary>
        ///  Initializes RatedItem by itemId, title, url, averageRating, totalRatings, and ratingStoreId.
        /// </summary>
        /// <param name="itemId">The unqiue identifier of the Item.</param>
        /// <param name="title">The title to be displayed in the RatingRollUp webpart.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        /// <param name="averageRating">The average rating of the given item.</param>
        /// <param name="totalRatings">The total number of ratings associated with the given item.</param>
        /// <param name="ratingStore">An object that holds the RatingStore information (lobnamespace, lobusername, and storename).</param>
        internal RatedItem(string itemId, string title, string url, double averageRating, int totalRatings, RatingStore ratingStore)
        {
            _itemId = itemId;
            _title = title;
            _url = url;
            _averageRating = averageRating;
            _totalRatings = totalRatings;
            _store = ratingStore;
            _service = _store.ItemDataService;
            // The subscription lets the cached average and total be refreshed lazily after any
            // rating in this item changes.
            _ratings = new RatingCollection(_itemId, _store);
            _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
            _itemExistsInStore = true;
        }

        /// <summary>
        ///  Initializes RatedItem by itemId, title, url, averageRating, totalRatings, and ratingStoreId.
        /// </summary>
        /// <param name="itemId">The unqiue identifier of the Item.</param>
        /// <param name="title">The title to be displayed in the RatingRollUp webpart.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        /// <param name="averageRating">The average rating of the given item.</param>
        /// <param name="totalRatings">The total number of ratings associated with the given item.</param>
        /// <param name="ratingStore">An object that holds the RatingStore information (lobnamespace, lobusername, and storename).</param>
        /// <param name="rollUp">The rollUpString that creates a hierarchy of items in the RatingRollUp web part.</param>
        internal RatedItem(string itemId, string title, string url, double averageRating, int totalRatings, RatingStore ratingStore, string rollUp)
        {
            _itemId = itemId;
            _title = title;
            _url = url;
            _rollUp = rollUp;
            _averageRating = averageRating;
            _totalRatings = totalRatings;
            _store = ratingStore;
            _service = _store.ItemDataService;
            _ratings = new RatingCollection(_itemId, _store);
            _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
            _itemExistsInStore = true;
        }

        /// <summary>
        /// Initializes a new instance of the RatedItem class for internal use.
        /// </summary>
        /// <param name="itemId">A unique identifier for a given item.</param>
        /// <param name="contentSourceId">The name of the Content Source namespace that the item belongs to.</param>
        internal RatedItem(string itemId, string contentSourceId)
        {
            _itemId = itemId;
            _store = Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            _service = _store.ItemDataService;
            _ratings = new RatingCollection(_itemId, _store);
            _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
            // This throws when the item has no row. _itemExistsInStore is only set after a
            // successful load.
            this.GetRatedItem();
            _itemExistsInStore = true;
        }

        /// <summary>
        /// Initializes a new instance of the RatedItem class for internal use.
        /// </summary>
        /// <param name="itemId">A unique identifier for a given item.</param>
        /// <param name="contentSourceId">The name of the Content Source namespace that the item belongs to.</param>
        /// <param name="pageNumber">Page number of the ratings that will be displayed.</param>
        /// <param name="rowLimit">Total number of ratings that will be displayed on a page.</param>
        /// <param name="sort">Column to sort by.</param>
        /// <param name="sortDir">Direction to sort by; default is Ascending.</param>
        internal RatedItem(string itemId, string contentSourceId, int pageNumber, int rowLimit, string sort, string sortDir)
        {
            _itemId = itemId;
            _pageNumber = pageNumber;
            _rowLimit = rowLimit;
            _sort = sort;
            _sortDir = sortDir;
            _store = Utility.RatingStoreEnvironment.GetRatingStore(contentSourceId);
            _service = _store.ItemDataService;
            _ratings = new RatingCollection(_itemId, _store, pageNumber, rowLimit, sort, sortDir);
            _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
            this.GetRatedItem();
            _itemExistsInStore = true;
        }

        /// <summary>
        /// Updates the database with the current information for this RatedItem.
        /// </summary>
        public void Update()
        {
            // A SqlException with the NotAuthorized number becomes a RatingServiceException; any
            // other is rethrown, so the rating collection is only rebuilt after a save.
            try
            {
                if (_itemExistsInStore)
                {
                    // An empty or null roll-up is treated as "no roll-up", so the overload without
                    // a rollUp argument is used. That overload leaves the stored roll-up as the
                    // data service handles it.
                    if (string.IsNullOrEmpty(_rollUp))
                    {
                        _service.UpdateItem(_itemId, _title, _url);
                    }
                    else
                    {
                        _service.UpdateItem(_itemId, _title, _url, _rollUp);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(_rollUp))
                    {
                        // New items are recorded along with the current site path from
                        // RatingStoreEnvironment.
                        _service.AddItem(_itemId, _title, _url, Utility.RatingStoreEnvironment.SitePath);
                    }
                    else
                    {
                        _service.AddItem(_itemId, _title, _url, Utility.RatingStoreEnvironment.SitePath, _rollUp);
                    }
                }
            }
            catch (SqlException sqlex)
            {
                if (sqlex.Number == (int)RatingDataServiceException.NotAuthorized)
                {
                    // The number is compared against the custom NotAuthorized code raised by the
                    // database, and it is reported as access denied to this content source.
                    throw new RatingServiceException(string.Format(CultureInfo.InvariantCulture, Strings.RatedItem_AccessDeniedToContentSource, _store.ContentSourceId), RatingServiceException.ExceptionNumber.GeneralException, sqlex);
                }

                throw;
            }

            // Once inserted the item is in the store, so calling Update again on the same
            // instance updates it.
            _itemExistsInStore = true;
            _ratings = new RatingCollection(_itemId, _store);
            _ratings.OnUpdate += new OnUpdateEventHandler(this.ratings_OnUpdateEvent);
        }

        /// <summary>
        /// Updates helper class variables with rated item properties.
        /// </summary>
        private void GetRatedItem()
        {
            // The flag is cleared before the read. If GetItem throws, the cached values stay stale
            // but are not retried on the next read.
            _collectionChanged = false;
            DataTable table = _service.GetItem(_itemId);

            if (table.Rows.Count == 0)
            {
                throw new RatingServiceException(Strings.RatedItem_RatingDoesNotExist, RatingServiceException.ExceptionNumber.ItemNotFound);
            }

            this.LoadItem(table);
        }

        /// <summary>
        /// Loads the rated item.
        /// </summary>
        /// <param name="table">The table for the rated item.</param>
        private void LoadItem(DataTable table)
        {
            // The casts require AverageRating to be a non-null float column and TotalRatings to be
            // a non-null int column. Title, url and roll-up are overwritten with the stored
            // values, which discards any unsaved edits.
            _averageRating = (double)table.Rows[0]["AverageRating"];
            _totalRatings = (int)table.Rows[0]["TotalRatings"];
            _title = table.Rows[0]["Title"].ToString();
            _url = table.Rows[0]["Url"].ToString();
            _rollUp = table.Rows[0]["RollUp"].ToString();
        }

        /// <summary>
        /// Performs an event on update.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">Additional Event Arguments.</param>
        private void ratings_OnUpdateEvent(object sender, EventArgs e)
        {
            // Only a flag is set here. The reload is deferred until AverageRating, TotalRatings or
            // Ratings is read next.
            _collectionChanged = true;
        }

        /// <summary>
        /// releases resources and perform other cleanup operations before the RatedItem
        /// is reclaimed by garbage collection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Reviewed")]
        ~RatedItem()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// releases all resources used by this RatedItem
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// releases unmanaged and - optionally - managed resources for the RatedItem
        /// </summary>
        /// <param name="disposing">Determines whether or not to dispose of objects.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _ratings != null)
                {
                    _ratings.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
