/*
 * Reads and writes single ratings through stored procedures. Each method fills a typed
 * SqlParameter array and passes it to the inherited FillTable or ExecProcedure; where a procedure
 * takes a namespace, the value usually comes from the store's content source id. AddRating,
 * UpdateRating and DeleteRatingById are virtual. The SharePoint subclass calls them with a null
 * site and then copies the item's new average and count onto its list item, so in that subclass
 * the database write comes first.
 */
namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Web;

    public class RatingDataService : DataService
    {
        public RatingDataService(RatingStore store) : base(store)
        {
        }

        /// <summary>
        /// Gets a DataTable for upon rating
        /// </summary>
        public DataTable GetRating(Int32 ratingId, string contentSourceId)
        {
            // Here the content source is a caller's argument rather than this.Store, so the
            // namespace searched is whatever the caller passes.
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId},
                new SqlParameter("@namespace", SqlDbType.VarChar, 255){
                   Value = contentSourceId}
            };

            return FillTable("dbo.Rating_Get", procParams);
        }


        public DataTable SearchRatings(string commentName, string userName, string hostName)
        {
            // The parameters start with no Value. A filter that stays null is not sent by
            // SqlClient, so the procedure's own default applies to it.
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@CommentText", SqlDbType.NVarChar, 4000){
                    },
                new SqlParameter("@UserNameText", SqlDbType.VarChar, 1000)
                {

                },
                new SqlParameter("@HostName", SqlDbType.VarChar, 200)
                {
                }
            };
            // IsNullOrEmpty drops both null and empty filters; for example, ("x", "", null) sets
            // only @CommentText.
            if (!String.IsNullOrEmpty(commentName))
            {
                procParams[0].Value = commentName;
            }
            if (!String.IsNullOrEmpty(userName))
            {
                procParams[1].Value = userName;
            }
            if (!String.IsNullOrEmpty(hostName))
            {
                procParams[2].Value = hostName;
            }
            return FillTable("dbo.SearchRatingData", procParams);
        }

        /// <summary>
        /// Add rating
        /// </summary>
        public virtual Int32 AddRating(string itemId, string comment, Int32 rating, Int32 accountId, string site)
        {
            // The namespace comes from this.Store, so the rating is filed under the store's
            // content source; @Site may be null, as the SharePoint subclass passes it.
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId
                },
                new SqlParameter("@ItemId", SqlDbType.VarChar, 4000)
                {
                    Value = itemId
                },
                new SqlParameter("@Comment", SqlDbType.NText)
                {
                    Value = HttpUtility.HtmlEncode(comment) //we need to do encoding for stuff that is added by end users, since RatingComment and Comment are edited by end users.
                },
                new SqlParameter("@Rating", SqlDbType.Int, 4)
                {
                    Value = rating
                },
                new SqlParameter("@AccountId", SqlDbType.Int, 4)
                {
                    Value = accountId
                },
                new SqlParameter("@Site", SqlDbType.VarChar, 50)
                {
                    Value = site
                }
            };
            // The new rating's id returns through this output parameter, which ExecProcedure
            // receives in a separate array from the inputs.
            SqlParameter[] outParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4)
                {
                    Direction = ParameterDirection.Output
                }
            };

            ExecProcedure("dbo.Rating_Add", procParams, outParams);

            // The cast throws InvalidCastException if the procedure leaves @RatingId as DBNull.
            return (Int32)outParams[0].Value;
        }
        /// <summary>
        /// This is virtual, so a subclass can substitute the site value and act after the update;
        /// the namespace is again taken from the store.
        /// </summary>
        public virtual void UpdateRating(Int32 ratingId,
                                         string itemId,
                                         string comment,
                                         Int32 rating,
                                         string site)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId
                },
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId},
                new SqlParameter("@ItemId", SqlDbType.VarChar, 4000)
                {
                    Value = itemId
                },
                new SqlParameter("@Comment", SqlDbType.NText)
                {
                    Value = comment
                },
                new SqlParameter("@Rating", SqlDbType.Int, 4)
                {
                    Value = rating},
                new SqlParameter("@Site", SqlDbType.VarChar, 50)
                {
                    Value = site
                }
            };

            // An empty output array: nothing is read back from the update.
            SqlParameter[] outParams = new SqlParameter[]{
            };


            ExecProcedure("dbo.Rating_Update", procParams, outParams);
        }

        /// <summary>
        /// Saves comment text for a rating through its own procedure, passing null for the outputs
        /// instead of an array.
        /// </summary>
        public void UpdateRatingComments(Int32 ratingId,
                      string comment)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId},
                new SqlParameter("@Comment", SqlDbType.NText)
                {
                    Value = comment
                }
            };

            ExecProcedure("dbo.SaveRatingComments", procParams, null);
        }

        public void AddEvaluation(Int32 accountId, Int32 ratingId, Boolean eval, string contentSourceId)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@AccountId", SqlDbType.Int, 4){
                    Value = accountId},
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId
                },
                new SqlParameter("@Eval", SqlDbType.Bit, 1)
                {
                    Value = eval
                },
                new SqlParameter("@ContentSourceId", SqlDbType.VarChar, 200)
                {
                    Value = contentSourceId
                }
            };
            ExecProcedure("dbo.RatingEval_Add", procParams, null);
        }

        /// <summary>
        /// This is the column layout of a rating row, including the evaluation and comment counts
        /// as Int32; an invariant Locale keeps sorting and comparisons independent of the server
        /// culture.
        /// </summary>
        protected override DataTable CreateTable()
        {
            return new DataTable("Data")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns = {
                    {"RatingId", Type.GetType("System.Int32")},
                    {"Namespace", Type.GetType("System.String")},
                    {"ItemId", Type.GetType("System.String")},
                    {"Comment", Type.GetType("System.String")},
                    {"Rating", Type.GetType("System.Int32")},
                    {"Created", Type.GetType("System.DateTime")},
                    {"PositiveEvalCount",Type.GetType("System.Int32")},
                    {"TotalEvalCount", Type.GetType("System.Int32")},
                    {"TotalCommentCount", Type.GetType("System.Int32")},
                    {"AccountId", Type.GetType("System.Int32")},
                    {"LobUserId", Type.GetType("System.String")},
                    {"DisplayName", Type.GetType("System.String")},
                    {"JobRole", Type.GetType("System.String")}
                     }
            };
        }

        //placing this function here so this function can be internal. because we will need to call this function from the business logic layer
        internal virtual void DeleteRatingById(string itemId, Int32 ratingId)
        {
            // The item id is sent alongside the rating id; the SharePoint subclass also uses that
            // item id afterwards to refresh the item's totals.
            SqlParameter[] procParams = new SqlParameter[]{
                    new SqlParameter("@RatingId", SqlDbType.Int, 4){
                        Value = ratingId},
                    new SqlParameter("@ItemId", SqlDbType.VarChar, 4000)
                    {
                        Value = itemId}
                    };
            // An empty output array: the delete returns nothing.
            SqlParameter[] outParams = new SqlParameter[]{

                    };
            ExecProcedure("dbo.Rating_Delete", procParams, outParams);
        }
    }
}
