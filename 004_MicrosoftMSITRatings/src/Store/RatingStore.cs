/*
 * Holds the content source id and connection string that the data services read through their
 * store, and acts as a factory for those services. Each service property builds a new instance
 * bound to this store on every read. StoreConnection likewise returns a new, unopened
 * SqlConnection each time, so the caller owns it and must dispose it. The properties are virtual
 * so that a subclass such as MossRatingStore can supply its own services.
 */
namespace Microsoft.MSIT.Ratings.Store
{
    using System.Data.SqlClient;

    /// <summary>
    /// A class for handling connections to a content source
    /// </summary>
    public class RatingStore
    {
        #region Members

        /// <summary>
        /// These readonly fields are fixed at construction, so every service built from one store
        /// uses the same namespace and database.
        /// </summary>
        private readonly string _contentSourceId;
        private readonly string _connectionString;

        #endregion Members
        #region Constructor

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="contentSourceId"></param>
        /// <param name="connectionString"></param>
        public RatingStore(string contentSourceId, string connectionString)
        {
            _contentSourceId = contentSourceId;
            _connectionString = connectionString;
        }

        #endregion Constructor
        #region Properties

        public string ContentSourceId
        {
            get
            {
                return _contentSourceId;
            }
        }

        public SqlConnection StoreConnection
        {

            get
            {
                return new SqlConnection(_connectionString);
            }
        }

        internal virtual ItemDataService ItemDataService
        {
            get
            {
                return new ItemDataService(this);
            }
        }

        internal virtual ItemCollectionDataService ItemsDataService
        {
            get
            {
                return new ItemCollectionDataService(this);
            }
        }

        internal virtual RatingCollectionDataService RatingCollectionDataService
        {
            get
            {
                return new RatingCollectionDataService(this);
            }
        }

        /// <summary>
        /// This is the only public service factory; the others are internal, so code outside the
        /// assembly reaches only the rating service this way.
        /// </summary>
        public virtual RatingDataService RatingDataService
        {
            get
            {
                return new RatingDataService(this);
            }
        }

        internal virtual RatingCommentCollectionDataService RatingCommentCollecitionDataService
        {
            get
            {
                return new RatingCommentCollectionDataService(this);
            }
        }

        internal virtual RatingCommentDataService RatingCommentDataService
        {
            get
            {
                return new RatingCommentDataService(this);
            }
        }

        internal virtual UserAccountDataService UserAccountDataService
        {
            get
            {
                return new UserAccountDataService(this);
            }
        }

        #endregion Properties
    }

}
