namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Reads lists of ratings for items in the store's namespace: all of them, a page at a time, or
    /// filtered by user.
    /// </summary>
    public class RatingCollectionDataService : DataService
    {
        public RatingCollectionDataService(RatingStore store) : base(store)
        {
        }

        /// <summary>
        /// Gets a DataTable of all ratings for the specified item
        /// </summary>
        /// <param name="itemId">Item to get ratings for</param>
        public DataTable GetRatings(string itemId)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId
                },
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50)
                {
                    Value = itemId
                }
            };

            return FillTable("dbo.Ratings_Get", procParams);
        }

        #region members

        /// <summary>
        /// Element values to be used when ordering ratings table
        /// </summary>
        public enum RatingsOrderBy
        {
            CreatedDesc = 1,
            CreatedAsc = 2,
            RatingDesc = 3,
            RatingAsc = 4
        }
        #endregion

        /// <summary>
        /// Apply the specified member of <see cref="RatingsOrderBy"/> enumeration to generate SP.
        /// </summary>
        /// <param name="ratingsOrderBy">
        /// A value of <see cref="RatingsOrderBy"/> enumeration.
        /// </param>
        /// <returns>
        /// A string containing the ORDER BY clause
        /// </returns>
        private static string ApplyRatingsOrderBy(RatingsOrderBy ratingsOrderBy)
        {
            switch (ratingsOrderBy)
            {
                case RatingsOrderBy.CreatedAsc:
                    return "Created ASC, RatingId ASC";
                case RatingsOrderBy.CreatedDesc:
                    return "Created DESC, RatingId DESC";
                case RatingsOrderBy.RatingAsc:
                    return "Rating ASC, RatingId ASC";
                case RatingsOrderBy.RatingDesc:
                    return "Rating DESC, RatingId DESC";
                default:
                    // Undefined enum values fall back to newest first; RatingId breaks ties so
                    // that pages do not overlap.
                    return "Created DESC, RatingId DESC";
            }
        }

        /// <summary>
        /// Gets a DataTable of ratings for the specified item
        /// </summary>
        /// <param name="itemId">
        /// Item to get ratings for
        /// </param>
        /// <param name="page">
        /// Current Page
        /// </param>
        /// <param name="rowCount">
        /// No of rows to be considered for each page
        /// </param>
        /// <param name="ratingsOrderBy">
        /// Enumeration value to sort the result table
        /// </param>
        /// <param name="totalRows">
        /// Total no of rows in the resut set
        /// </param>
        public DataTable GetRatings(string itemId, Int32 page, Int32 rowCount,
                                    RatingsOrderBy ratingsOrderBy, out Int32 totalRows)
        {
            // For example, page 2 with rowCount 25 gives startRow 26 and endRow 50.
            Int32 startRow = ((page - 1) * rowCount) + 1; //calculate the start row no
            Int32 endRow = (page * rowCount);  //calculate the end row no


            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId
                },
                new SqlParameter("@ItemId", SqlDbType.VarChar, 1000)
                {
                    Value = itemId
                },
                new SqlParameter("@OrderBy", SqlDbType.VarChar, 1000)
                {
                    Value = ApplyRatingsOrderBy(ratingsOrderBy)
                },
                new SqlParameter("@StartRow", SqlDbType.Int)
                {
                    Value = startRow
                },
                new SqlParameter("@EndRow", SqlDbType.Int)
                {
                    Value = endRow
                },
                new SqlParameter("@TotalRows", SqlDbType.Int, 4)
                {
                    Direction = ParameterDirection.Output
                }
            };

            DataTable ratingsTable = FillTable("dbo.Ratings_GetPage", procParams);
            totalRows = (int)procParams[5].Value; //store the no of rows in the result table
            return ratingsTable;
        }

        /// <summary>
        /// Gets a DataTable of all ratings for user with specific list item identifier in list 
        /// </summary>
        /// <param name="lobUserId">LOB User Id</param>
        /// <param name="itemIds">Comma-separated item ids</param>
        public DataTable GetRatingsByItemIdList(string lobUserId, string itemIds)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId
                },
                new SqlParameter("@ItemIds", SqlDbType.VarChar, 4000)
                {
                    Value = GenerateIdXml(itemIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                },
                new SqlParameter("@LobUserId", SqlDbType.VarChar, 50)
                {
                    Value = lobUserId
                }
            };

            return FillTable("dbo.Ratings_GetByItemIdList", procParams);
        }

        /// <summary>
        /// Gets a DataTable of all ratings for user with specific list item identifier in list 
        /// </summary>
        /// <param name="lobUserId">LOB User Id</param>
        /// <param name="itemId">Item to get ratings for</param>
        public DataTable GetRatingsByLobUserId(string lobUserId, string itemId)
        {
            SqlParameter[] procParams = new SqlParameter[]{
                new SqlParameter("@namespace", SqlDbType.VarChar, 255)
                {
                    Value = this.Store.ContentSourceId
                },
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50)
                {
                    Value = itemId
                },
                new SqlParameter("@LobUserId", SqlDbType.VarChar, 50)
                {
                    Value = lobUserId
                }
            };

            return FillTable("dbo.Rating_GetByLobUserId", procParams);
        }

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
                    {"JobRole", Type.GetType("System.String")}}
            };
        }

        /// <summary>
        /// Builds &lt;ROOT&gt;&lt;item id="..."/&gt;&lt;/ROOT&gt; with trimmed, escaped ids; an
        /// empty array gives just &lt;ROOT&gt;&lt;/ROOT&gt;, and the result goes into a
        /// 4000-character VarChar parameter.
        /// </summary>
        private static String GenerateIdXml(string[] ids)
        {
            StringBuilder sb = new StringBuilder("<ROOT>");
            foreach (string Id in ids)
            {
                sb.Append("<item id=\"");
                sb.Append(SecurityElement.Escape(Id.Trim()));
                sb.Append("\" />");
            }
            sb.Append("</ROOT>");
            return sb.ToString();
        }
    }
}
