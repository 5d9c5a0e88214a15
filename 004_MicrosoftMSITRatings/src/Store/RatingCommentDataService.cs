/*
 * Reads, adds and changes single comments on a rating through stored procedures. Each call builds
 * a typed SqlParameter array and hands it, with this service's store, to the inherited FillTable
 * or ExecProcedure. Comment text added here is HTML-encoded before it is stored, and CreateTable
 * gives the column layout of a comment row.
 */
namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Web;

    public class RatingCommentDataService : DataService
    {
        public RatingCommentDataService(RatingStore store)
            : base(store)
        {

        }

        /// <summary>
        /// Gets a data table for comment with a given commentId
        /// </summary>
        /// <param name="commentId"></param>
        public DataTable GetRatingComment(Int32 commentId, Int32 ratingId)
        {
            // Both the comment id and its rating id are sent to the procedure.
            SqlParameter[] procParams = new SqlParameter[]{
                    new SqlParameter("@CommentId", SqlDbType.Int, 4){
                        Value = commentId
                    },
                    new SqlParameter("@RatingId", SqlDbType.Int, 4){
                        Value = ratingId}
                };

            return FillTable("RatingComment_Get", procParams);
        }

        /// <summary>
        /// Add rating comment
        /// </summary>
        public Int32 AddRatingComment(Int32 ratingId, string comment, Int32 accountId)
        {
            // The comment is HTML-encoded before storage, so markup typed by a user is kept as
            // text; for example, a<b is stored as a&lt;b.
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@AccountId", SqlDbType.Int, 4)
                {
                    Value = accountId
                },
                new SqlParameter("@RatingId", SqlDbType.Int, 4)
                {
                    Value = ratingId
                },
                new SqlParameter("@Comment", SqlDbType.NText)
                {
                    Value = HttpUtility.HtmlEncode(comment)
                }
            };
            // The new comment's id comes back through this output parameter rather than through a
            // result set.
            SqlParameter[] outParams = new SqlParameter[]{
                new SqlParameter("@CommentId", SqlDbType.Int, 4){
                    Direction = ParameterDirection.Output
                }
            };

            ExecProcedure("dbo.RatingComment_Add", procParams, outParams);

            // This is read only after ExecProcedure returns; the cast throws InvalidCastException
            // if the procedure left the output as DBNull.
            return (Int32)outParams[0].Value;
        }

        /// <summary>
        /// Update rating comment
        /// </summary>
        public void UpdateRatingComment(Int32 commentId, string comment)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@CommentId", SqlDbType.Int, 4){
                    Value = commentId
                },
                new SqlParameter("@Comment", SqlDbType.NText)
                {
                    Value = comment
                }
            };
            // An empty output array: the update reads nothing back.
            SqlParameter[] outParams = new SqlParameter[]{
            };
            ExecProcedure("dbo.RatingComment_Update", procParams, outParams); 
        }

        /// <summary>
        /// Locale is invariant, so sorting and comparisons on the table do not depend on the
        /// server's culture.
        /// </summary>
        protected override DataTable CreateTable()
        {
            return new DataTable("Data")
                       {
                           Locale = CultureInfo.InvariantCulture,
                           Columns = {
                                         {"CommentId", Type.GetType("System.Int32")},
                                         {"RatingId", Type.GetType("System.String")},
                                         {"Comment", Type.GetType("System.String")},
                                         {"Created", Type.GetType("System.DateTime")},
                                         {"AccountId", Type.GetType("System.Int32")},
                                         {"LobUserId", Type.GetType("System.String")},
                                         {"DisplayName", Type.GetType("System.String")},
                                         {"JobRole", Type.GetType("System.String")}}

                       };
        }
    }
}
