namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;

    /// <summary>
    /// Reads the reply comments that belong to a rating, either all at once or one page at a time.
    /// </summary>
    public class RatingCommentCollectionDataService : DataService
    {
        public RatingCommentCollectionDataService(RatingStore store) : base(store)
        {
        }

        /// <summary>
        /// Use to store value of enumeration type  <see cref="RatingCommentsOrderBy" /> 
        /// </summary>
        /// <remarks>
        ///  User to sort the comments obtained in search result set
        /// </remarks>
        public enum RatingCommentsOrderBy
        {
            CreatedDesc = 1,
            CreatedAsc = 2,
            CommentDesc = 3,
            CommentAsc = 4
        }

        /// <summary>
        /// Use to Get the All comments for corrosponding rating id
        /// </summary>
        /// <param name="ratingId">
        /// Contains the rating id id of the  corrosponding comment to be retrived
        /// </param>
        public DataTable GetRatingComments(Int32 ratingId)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId
                }
            };

            return FillTable("dbo.RatingComments_Get", procParams);
        }

        /// <summary>
        /// Use to apply order by sting to stored procedure result set
        /// </summary>
        /// <param name="commentsOrderBy">
        /// contians the value of enumeration type , used to generate the 
        /// corresponding order by string to the SP
        /// </param>
        /// <returns>
        /// string to be applied for order by clause
        /// </returns>
        private static string ApplyRatingCommentsOrderBy(RatingCommentsOrderBy commentsOrderBy)
        {
            // Only these fixed strings reach @OrderBy, which the procedure presumably splices in;
            // the CommentId tie-breaker keeps the page order stable when sort keys are equal.
            switch (commentsOrderBy)
            {
                case RatingCommentsOrderBy.CreatedAsc:
                    return "Created ASC, CommentId ASC";
                case RatingCommentsOrderBy.CreatedDesc:
                    return "Created DESC, CommentId DESC";
                case RatingCommentsOrderBy.CommentAsc:
                    return "Comment ASC, CommentId ASC";
                case RatingCommentsOrderBy.CommentDesc:
                    return "Comment DESC, CommentId DESC";
                // Undefined enum values, such as a cast 0, fall back to newest first.
                default:
                    return "Created DESC, CommentId DESC";
            }
        }

        /// <summary>
        /// Use to Get the Some comments for corrosponding rating id depending on the page no,rowcount and sortorder
        /// </summary>
        /// <param name="ratingId">
        /// Contains the rating id id of the  corrosponding comment to be retrived
        /// </param>
        /// <param name="page">
        /// Contains the no of page
        /// </param>
        /// <param name="rowCount">
        /// contains the no of row count.
        /// </param>
        /// <param name="commentsOrderBy">
        /// contains the enumeration value, used to sort the result set .
        /// </param>
        /// <param name="totalRows">
        /// Contains the total no of rows in the result set
        /// </param>
        public DataTable GetRatingComments(Int32 ratingId, Int32 page, Int32 rowCount,
                                           RatingCommentsOrderBy commentsOrderBy, out Int32 totalRows)
        {
            // Pages are 1-based with inclusive bounds, so page 3 with rowCount 10 gives rows 21 to
            // 30; page 0 or below gives a non-positive range, and a large product can overflow
            // Int32.
            Int32 startRow = ((page - 1) * rowCount) + 1;
            Int32 endRow = (page * rowCount);

            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@RatingId", SqlDbType.Int, 4){
                    Value = ratingId},
                new SqlParameter("@OrderBy", SqlDbType.VarChar, 1000){
                    Value = ApplyRatingCommentsOrderBy(commentsOrderBy)
                },
                new SqlParameter("@StartRow", SqlDbType.Int, 4){
                    Value = startRow
                },
                new SqlParameter("@EndRow", SqlDbType.Int, 4){
                    Value = endRow
                },
                new SqlParameter("@TotalRows", SqlDbType.Int, 4){
                    Direction = ParameterDirection.Output
                }
            };

            DataTable commentTable = FillTable("dbo.RatingComments_GetPage", procParams);
            // Output parameters are read only after FillTable has run; a DBNull result makes this
            // cast throw.
            totalRows = (int)procParams[4].Value;
            return commentTable;
        }

        protected override DataTable CreateTable()
        {
            return new DataTable("Data")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns = {
                    {"CommentId", Type.GetType("System.Int32")},
                    {"RatingId", Type.GetType("System.Int32")},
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
