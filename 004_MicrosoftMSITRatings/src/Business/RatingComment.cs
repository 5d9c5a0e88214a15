/*
 * Holds one comment on a rating, together with its owner as a UserAccount, and saves it through
 * RatingCommentDataService. The long constructor builds a comment whole from row values; the short
 * one starts a new comment with only the user, store and rating id, to be filled in through
 * Comment. Update inserts while the comment id is still zero, resolving the owner account first if
 * needed, and otherwise updates the text. Both paths raise OnUpdate, which the collections
 * forward. Xml renders the comment with encoded text and a millisecond timestamp, and its setter
 * reads back only the id and the text.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.MSIT.Ratings.Store;
using Microsoft.Security.Application;

namespace Microsoft.MSIT.Ratings.Business
{
    /// <summary>
    /// Comment on a rating. Member objects are
    /// a variety of scalar properties and the owning UserAccount.
    /// </summary>
    public class RatingComment
    {
        #region Fields

        /// <summary>
        /// Zero means the comment is not yet stored; AddRatingComment replaces it with the id the
        /// service returns.
        /// </summary>
        private int _commentId;
        private int _ratingId;
        private string _lobUserId;
        private string _comment;
        private DateTime _createdDate;
        private RatingStore _store;
        private RatingCommentDataService _service;
        /// <summary>
        /// Null after the short constructor until AddRatingComment loads it. The Xml getter reads
        /// it, so a comment made with the short constructor needs Update before Xml is read.
        /// </summary>
        private UserAccount _commentOwner;

        #endregion

        #region Properties

        /// <summary>  
        /// CommentId readonly.  
        /// </summary>  
        public int CommentId { get { return _commentId; } }

        /// <summary>  
        /// RatingId readonly.  
        /// </summary>  
        public int RatingId { get { return _ratingId; } }

        /// <summary>  
        /// Comment read/write.  
        /// </summary>  
        public string Comment { get { return _comment; } set { _comment = value; } }

        /// <summary>  
        /// LobUserId readonly.  
        /// </summary>  
        public string LobUserId { get { return _lobUserId; } }

        /// <summary>
        /// CommentOwner readonly.
        /// </summary>
        public UserAccount CommentOwner { get { return _commentOwner; } }

        /// <summary>
        /// CreatedDate readonly.
        /// </summary>
        public DateTime CreatedDate
        {
            get { return _createdDate; }
        }

        /// <summary>
        /// Xml content of the object readonly.
        /// </summary>
        public string Xml
        {
            // Comment text, display name and job role are XML-encoded with AntiXss, while ids and
            // lobUserId are written as they are. The date is written as UTC milliseconds since
            // 1970 through ConvertToUTC.
            get
            {
                StringBuilder rtn = new StringBuilder();

                rtn.Append("<RatingComment>");
                rtn.AppendFormat(CultureInfo.InvariantCulture,"<commentid>{0}</commentid>", _commentId);
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<ratingid>{0}</ratingid>", _ratingId);
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<comment>{0}</comment>", AntiXss.XmlEncode(_comment));
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<createdDate>{0}</createdDate>", ConvertToUTC(_createdDate));
                rtn.Append("<userAccount>");
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<accountId>{0}</accountId>", _commentOwner.AccountId);
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<lobUserId>{0}</lobUserId>", _commentOwner.LobUserId);
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<displayName>{0}</displayName>", AntiXss.XmlEncode(_commentOwner.DisplayName));
                rtn.AppendFormat(CultureInfo.InvariantCulture, "<jobRole>{0}</jobRole>", AntiXss.XmlEncode(_commentOwner.JobRole));
                rtn.Append("</userAccount>");
                rtn.Append("</RatingComment>");

                return rtn.ToString();
            }
            // With the resolver set to null, no external resources are fetched while parsing. Only
            // commentid and comment are read, and a missing node makes SelectSingleNode return
            // null, so the access throws.
            set
            {
                // Set the Rating bases on the Xml file contents.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(value);
                _commentId = int.Parse(doc.SelectSingleNode("/RatingComment/commentid").InnerText, CultureInfo.InvariantCulture);
                _comment = doc.SelectSingleNode("/RatingComment/comment").InnerText;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with this comment as sender and null arguments after each insert or update.
        /// </summary>
        internal event OnUpdateEventHandler OnUpdate;

        #endregion  

        #region Construct/Destruct

        /// <summary>
        /// Constructor.
        /// </summary>
        internal RatingComment(int commentId, 
            RatingStore ratingStore,
            int ratingId,
            string comment,
            DateTime created,
            int accountId, 
            string lobUserId, 
            string displayName,
            string jobRole)
        {
            _commentId = commentId;
            _ratingId = ratingId;
            _comment = comment;
            _createdDate = created;
            _store = ratingStore;
            _service = _store.RatingCommentDataService;
            _lobUserId = lobUserId;
            // The owner is built from the same row values, so saving later needs no account
            // lookup.
            _commentOwner = new UserAccount(_store, accountId, lobUserId, displayName, jobRole);
        }

        /// <summary>
        /// A comment made this way has id zero and no owner, so Update inserts it and fetches the
        /// account first.
        /// </summary>
        internal RatingComment(string lobUserId, RatingStore ratingStore, int ratingId)
        {
            _lobUserId = lobUserId;
            _store = ratingStore;
            _service = _store.RatingCommentDataService;
            _ratingId = ratingId;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Insert or update is chosen by _commentId. An insert stores the returned id, so a second
        /// Update on the same object updates instead of inserting again.
        /// </summary>
        public void Update()
        {
            if (_commentId == 0)
            {
                AddRatingComment();
            }
            else
            {
                UpdateRatingComment();
            }
        }

        #endregion

        #region Private Methods

        private void GetRatingComment(int commentId)
        {
            RatingCommentDataService service = new RatingCommentDataService(_store);
            DataTable table = service.GetRatingComment(commentId, _ratingId);

            _commentId = (int)table.Rows[0]["CommentId"];
            _ratingId = (int)table.Rows[0]["RatingId"];
            _comment = table.Rows[0]["Comment"].ToString();
            _createdDate = (DateTime)table.Rows[0]["Created"];
            _lobUserId = table.Rows[0]["LobUserId"].ToString();
            _commentOwner = new UserAccount(_store, (int)table.Rows[0]["AccountId"], table.Rows[0]["LobUserId"].ToString(),
                table.Rows[0]["DisplayName"].ToString(), table.Rows[0]["JobRole"].ToString()); 
        }

        private void UpdateRatingComment()
        {
            _service.UpdateRatingComment(_commentId, _comment);
            if (OnUpdate != null)
                OnUpdate(this, null);
        }

        private void AddRatingComment()
        {
            if (_commentOwner == null)
            {
                GetUserAccount();
            }
            // The insert needs the owner's account id, which is why the account is fetched
            // beforehand when missing.
            _commentId = _service.AddRatingComment(_ratingId, _comment, _commentOwner.AccountId);
            if (OnUpdate != null)
                OnUpdate(this, null);
        }

        /// <summary>
        /// Uses the first row the account service returns for _lobUserId, passing the environment's
        /// property provider; an empty result throws on Rows[0].
        /// </summary>
        private void GetUserAccount()
        {
            UserAccountDataService service = _store.UserAccountDataService;
            IDecorateAccount propertyProvider = Utility.RatingStoreEnvironment.UserPropertyProvider;

            DataTable table = service.GetUserAccount(_lobUserId, propertyProvider);
            _commentOwner = new UserAccount(_store, (int)table.Rows[0]["AccountId"], table.Rows[0]["LobUserId"].ToString(),
                    table.Rows[0]["DisplayName"].ToString(), table.Rows[0]["JobRole"].ToString());            
        }


        /// <summary>
        /// Converts to UTC first and then takes the milliseconds since 1970; a date of unspecified
        /// kind is treated as local time by ToUniversalTime. For example, one day after the epoch
        /// in UTC gives 86400000, and the cast truncates any fraction.
        /// </summary>
        private static Int64 ConvertToUTC(DateTime date)
        {
            TimeSpan span = date.ToUniversalTime() - new DateTime(1970, 1, 1);
            return (Int64)span.TotalMilliseconds;

        }

        #endregion
    }
}
