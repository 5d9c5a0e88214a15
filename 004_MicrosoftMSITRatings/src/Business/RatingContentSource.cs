namespace Microsoft.MSIT.Ratings.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Xml;   
    using Microsoft.MSIT.Ratings.Store;

    /// <summary>
    /// Rating content source to manage all ratings for one content source.
    /// </summary>
    public class RatingContentSource : IDisposable
    {
        private RatingStore _store;
        private ItemCollectionDataService _service;
        private List<RatedItem> _itemList;
        private bool _disposed;
        
        /// <summary>
        /// Initializes a new instance of the RatingContentSource class.
        /// </summary>
        private RatingContentSource() 
        {                 
        }

        /// <summary>
        /// Initializes a new instance of the RatingContentSource class.
        /// </summary>
        /// <param name="contentSource">Content source to manage ratings for</param>
        public RatingContentSource(string contentSource)
        {
            _store = Utility.RatingStoreEnvironment.GetRatingStore(contentSource);
            _service = _store.ItemsDataService;
        }

        /// <summary>
        /// Gets id of content source.
        /// </summary>
        public string ContentSourceId
        {
            get
            {
                return _store.ContentSourceId;
            }
        }

        /// <summary>
        /// Adds an item to the rating collection
        /// </summary>
        /// <param name="itemId">Unique identifier for the item.</param>
        /// <param name="title">Title to be displayed for the item in the RatingRollUp web part.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        /// <returns>Object of type RatedItem</returns>
        public RatedItem AddItem(string itemId, string title, string url)
        {
            // create a new RatedItem
            return new RatedItem(_store, itemId, title, url);
        }

        /// <summary>
        /// Adds an item to the rating collection
        /// </summary>
        /// <param name="itemId">Unique identifier for the item.</param>
        /// <param name="title">Title to be displayed for the item in the RatingRollUp web part.</param>
        /// <param name="url">The URL that links the header in the RatingRollUp web part to the page for the item.</param>
        /// <param name="rollUp">The rollUpString that creates a hierarchy of items in the RatingRollUp web part.</param>
        /// <returns>Object of type RatedItem</returns>
        public RatedItem AddItem(string itemId, string title, string url, string rollUp)
        {
            // create a new RatedItem
            return new RatedItem(_store, itemId, title, url, rollUp);
        }

        /// <summary>
        /// Adds an item to the rating collection
        /// </summary>
        /// <param name="xml">Xml to form item</param>
        /// <returns>Object of type RatedItem</returns>
        public RatedItem AddItem(string xml)
        {
            // load xmldocument to parse xml
            XmlDocument xmlDoc = new XmlDocument();
            // Clearing the resolver keeps LoadXml from fetching external DTDs or entities named in
            // the caller's XML, so parsing never reaches out to other resources.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            RatedItem item;

            // check for rollUp xml element and create RatedItem
            if (xmlDoc.GetElementsByTagName("rollUp").Count == 0)
            {
                // The item is only built in memory against this store; nothing is written until
                // the caller runs Update on the returned RatedItem.
                item = new RatedItem(_store, 
                                     xmlDoc.SelectSingleNode("/RatedItem/itemId").InnerText, 
                                     xmlDoc.SelectSingleNode("/RatedItem/title").InnerText, 
                                     xmlDoc.SelectSingleNode("/RatedItem/url").InnerText);
            }
            else
            {
                item = new RatedItem(_store, 
                                    xmlDoc.SelectSingleNode("/RatedItem/itemId").InnerText, 
                                    xmlDoc.SelectSingleNode("/RatedItem/title").InnerText, 
                                    xmlDoc.SelectSingleNode("/RatedItem/url").InnerText,
                                    xmlDoc.SelectSingleNode("/RatedItem/rollUp").InnerText);
            }

            return item;
        }

        /// <summary>
        /// Gets a Rated Item from the RatedItem collection given the item id.
        /// </summary>
        /// <param name="itemId">Unique identifier of the item.</param>
        /// <returns>RatedItem</returns>
        public RatedItem GetItem(string itemId)
        {
            // This constructor loads the item from the store right away and throws
            // RatingServiceException when no row exists for the id.
            return new RatedItem(itemId, _store.ContentSourceId);
        }

        /// <summary>
        /// Gets a collection of Rated Items. 
        /// </summary>
        /// <param name="itemIds">Comma-seperated list of item ids.</param>
        /// <returns>Collection of RatedItems.</returns>
        public IList<RatedItem> GetRatedItems(string itemIds)
        {            
            // Each call replaces _itemList with a new list. Items from the previous call are no
            // longer disposed by this source and become the caller's responsibility.
            LoadList(_service.GetItems(itemIds));
            return _itemList;
        }

        /// <summary>
        /// Gets a collection of RatedItems by RollUpString.
        /// </summary>
        /// <param name="rollUp">Rollup hierarchy.</param>
        /// <returns>Collection of RatedItems.</returns>
        public IList<RatedItem> GetRatedItemsByRollUp(string rollUp)
        {
            LoadList(_service.GetItemsByRollUp(rollUp));
            return _itemList;
        }

        /// <summary>
        /// Gets the collection of Rated Items in xml format. 
        /// This method is an easy way to create xml data to plug in to the RatingRollUp webpart.
        /// </summary>
        /// <param name="itemIds">Comma-seperated list of item ids.</param>
        /// <returns>String of the collection of ratings in xml format.</returns>
        public string GetRatedItemCollectionXml(string itemIds)
        {
            // _itemList is loaded for these itemIds on every call, so an earlier Get... call on
            // this instance does not decide the result.
            GetRatedItems(itemIds);

            StringBuilder xml = new StringBuilder();
            // Each item's Xml escapes its own text, so plain concatenation still gives well-formed
            // XML. An empty list produces only the wrapper elements.
            xml.Append("<RatedItemCollection><ratedItems>");

            foreach (RatedItem item in _itemList)
            {
                xml.Append(item.Xml);
            }

            xml.Append("</ratedItems></RatedItemCollection>");
            return xml.ToString();
        }

        /// <summary>
        /// Gets the collection of RatedItems in xml format.
        /// This method is an easy way to create xml data to plug in to the RatingRollUp webpart.
        /// </summary>
        /// <param name="rollUp">Rollup hierarchy.</param>
        /// <returns>String of the collection of ratings in xml format.</returns>
        public string GetRatedItemCollectionByRollUpXml(string rollUp)
        {
            // The list is loaded for this rollUp on every call, the same way as in
            // GetRatedItemCollectionXml.
            GetRatedItemsByRollUp(rollUp);

            StringBuilder xml = new StringBuilder();
            xml.Append("<RatedItemCollection><ratedItems>");

            foreach (RatedItem item in _itemList)
            {
                xml.Append(item.Xml);
            }

            xml.Append("</ratedItems></RatedItemCollection>");
            return xml.ToString();
        }

        /// <summary>
        /// Gets a RatedItem from the database
        /// </summary>
        /// <param name="contentSourceId">Unique identifier of the content source of the item.</param>
        /// <param name="itemId">Unique identifier of the item.</param>
        /// <returns>RatedItem</returns>
        public static RatedItem GetItem(string contentSourceId, string itemId)
        {
            // This performs the same database load as the instance GetItem, but it finds the store
            // by content source id, so no RatingContentSource has to be created first.
            return new RatedItem(itemId, contentSourceId);
        }

        /// <summary>
        /// Gets a RatedItem from the database with its associated ratings.  The ratings are displayed according to the parameters: pageNumber, rowLimit, sort, and sortDir.
        /// </summary>
        /// <param name="contentSourceId">Unique identifier of the content source of the item.</param>
        /// <param name="itemId">Unique identifier of the content source of the item.</param>
        /// <param name="pageNumber">Page number of the RatedItem with its ratings that will be displayed.</param>
        /// <param name="rowLimit">Number of RatedItems with their ratings that will be displayed on the specified page.</param>
        /// <param name="sort">Column to sort by.</param>
        /// <param name="sortDir">Direction to sort by; default is Ascending.</param>
        /// <returns>RatedItem</returns>
        public static RatedItem GetItem(string contentSourceId, string itemId, int pageNumber, int rowLimit, string sort, string sortDir)
        {
            // pageNumber 0 means no paging. RatedItem.Ratings rebuilds the unpaged collection when
            // the page number is zero.
            return new RatedItem(itemId, contentSourceId, pageNumber, rowLimit, sort, sortDir);
        }

        /// <summary>
        /// Gets a Rating for a given Rating Id, based on a given contentsource.
        /// </summary>
        /// <param name="contentSourceId">Unique identifier of the content source of the rating.</param>
        /// <param name="ratingId">Unique identifier of a rating.</param>
        /// <returns>Object of type Rating</returns>
        public static Rating GetRating(string contentSourceId, int ratingId)
        {
            return new Rating(ratingId, contentSourceId);
        }

        /// <summary>
        /// Gets a Rating from the database with its associated comments.  The comments are displayed according to the parameters: pageNumber, rowLimit, sort, and sortDir.
        /// </summary>
        /// <param name="contentSourceId">Unique identifier of the content source of the item.</param>
        /// <param name="ratingId">Unique identifier of a rating.</param>
        /// <param name="pageNumber">Page number of the RatedItem with its ratings that will be displayed.</param>
        /// <param name="rowLimit">Number of RatedItems with their ratings that will be displayed on the specified page.</param>
        /// <param name="sort">Column to sort by.</param>
        /// <param name="sortDir">Direction to sort by; default is Ascending.</param>
        /// <returns>RatedItem</returns>
        public static Rating GetRating(string contentSourceId, int ratingId, int pageNumber, int rowLimit, string sort, string sortDir)
        {
            return new Rating(ratingId, contentSourceId, pageNumber, rowLimit, sort, sortDir);
        }

        /// <summary>
        /// Gets a Rating given the itemId and userId.  
        /// </summary>
        /// <param name="contentSourceId">Unique identifier of the content source of the rating.</param>
        /// <param name="itemId">Unique identifier of the item.</param>
        /// <param name="lobUserId">Unique identifier of the user.</param>
        /// <returns>Object of type Rating</returns>
        public static Rating GetRating(string contentSourceId, string itemId, string lobUserId)
        {
            // The whole item is loaded so its rating collection can be indexed by user. The lookup
            // result for a user with no rating is whatever the RatingCollection indexer returns.
            RatedItem item = new RatedItem(itemId, contentSourceId);
            return item.Ratings[lobUserId];
        }

        /// <summary>
        /// releases resources and perform other cleanup operations before the RatingContentSource
        /// is reclaimed by garbage collection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Reviewed")]
        ~RatingContentSource()
        {
            // The finalizer passes false, so only the flag is set. The items in the list are
            // managed objects and are not touched during finalization.
            this.Dispose(false);
        }

        /// <summary>
        /// releases all resources used by this RatingContentSource
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// loads the RatedItem Collection.
        /// </summary>
        /// <param name="table">The RatedItem table from the database.</param>
        private void LoadList(DataTable table)
        {
            // A fresh list replaces the old one on every load, so rows from an earlier query never
            // mix with the new ones.
            _itemList = new List<RatedItem>();
 
            foreach (DataRow dr in table.Rows)
            {
                // The seven-argument constructor marks each item as already in the store, so
                // Update will save changes instead of inserting. The direct casts throw
                // InvalidCastException if AverageRating is not a float column, TotalRatings is not
                // an int column, or either value is DBNull.
                _itemList.Add(new RatedItem(
                                dr["ItemId"].ToString(),
                                dr["Title"].ToString(), 
                                dr["Url"].ToString(), 
                                (double)dr["AverageRating"], 
                                (int)dr["TotalRatings"],
                                _store,
                                dr["RollUp"].ToString()));
            }
        }

        /// <summary>
        /// releases unmanaged and - optionally - managed resources for the RatingContentSource
        /// </summary>
        /// <param name="disposing">Determines whether or not to dispose of objects.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the items from the latest load are disposed here. Lists that LoadList
                // replaced earlier are not tracked.
                if (disposing && _itemList != null)
                {
                    foreach (RatedItem item in _itemList)
                    {
                        item.Dispose();
                    }
                }

                // Setting the flag makes later calls to Dispose do nothing, so items are never
                // disposed twice.
                _disposed = true;
            }
        }
    }
}
