/*
 * Binds a rating store to one SharePoint list. Besides the content source and connection string,
 * it keeps the web and list identifiers as plain strings. Its rating service writes each item's
 * new average and count back to that list item after every database change. The strings are parsed
 * with new Guid only at that later write, so a malformed value fails there rather than here.
 */
namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    /// <summary>
    /// A class using to connect to the MOSS content source
    /// </summary>
    public class MossRatingStore : RatingStore
    {
        #region Members
        private String _listGuid;
        private String _webGuid;
        #endregion Members
        #region Properties        
        public string ListGuid
        {
            get
            {
                return _listGuid;
            }
        }

        public string WebGuid
        {
            get
            {
                return _webGuid;
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="contentSourceId"></param>
        /// <param name="webGuid"></param>
        /// <param name="listGuid"></param>
        /// <param name="connectionString"></param>
        public MossRatingStore(string contentSourceId, string connectionString, string listGuid, string webGuid)
            : base(contentSourceId, connectionString)
        {
            // The argument order is list then web, and both strings are stored unchecked.
            _listGuid = listGuid;
            _webGuid = webGuid;
        }
        #endregion Constructor

        #region Methods


        public override RatingDataService RatingDataService
        {
            get
            {
                // A new service on every read; it casts its store back to MossRatingStore to find
                // the web and list through WebGuid and ListGuid.
                return new InternalRatingDataService(this);
            }
        }

        internal override ItemDataService ItemDataService
        {
            get
            {
                return new InternalItemDataService(this);
            }
        }
        #endregion Methods
    }
}
