/*
 * Reads several rated items at once from the rating store through DataService.FillTable. It finds
 * them either by a comma-separated list of ids within the store's content source or by a roll-up
 * value. Both queries fill the same nine-column table that CreateTable defines.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Public API for accessing multiple items data
    /// </summary>
    public class ItemCollectionDataService : DataService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemCollectionDataService"/> class.
        /// </summary>
        /// <param name="ratingStore">The rating store.</param>
        internal ItemCollectionDataService(RatingStore ratingStore)
            : base(ratingStore)
        {                
        }       

        #region public methods
        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="itemIds">The item ids.</param>
        /// <returns></returns>
       public DataTable GetItems(string itemIds)
        {
            // Empty entries are dropped before the XML is built. For example, "a, b,,c" splits
            // into "a", " b" and "c" and becomes <ROOT><item id="a" /><item id="b" /><item id="c"
            // /></ROOT>. A null itemIds throws here, and an empty string yields <ROOT></ROOT>.
            string ids = GenerateIdXml(itemIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemIds", SqlDbType.VarChar, 4000)
            };

            parameters[0].Value = this.Store.ContentSourceId;
            // The whole XML list goes as one VarChar value declared with size 4000, which bounds
            // how much of it is sent.
            parameters[1].Value = ids;

            return FillTable("dbo.RatedItems_Get", parameters);
        }

       /// <summary>
       /// Gets the items by roll-up.
       /// </summary>
       /// <param name="rollUp">The roll up.</param>
       /// <returns></returns>
       public DataTable GetItemsByRollUp(string rollUp)
       {
           // Only the roll-up is passed. Unlike GetItems, no @Namespace is sent, so the store's
           // content source does not narrow this query from this side.
           SqlParameter [] parameters = new SqlParameter[]
           {
               new SqlParameter("@RollUp", SqlDbType.VarChar, 250)
           };

           parameters[0].Value = rollUp;

           return FillTable("RatedItems_GetByRollUp", parameters);
       }       
       #endregion

        #region protected methods
        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <returns></returns>
        protected override DataTable CreateTable()
        {
            // Column names and types must agree with what both procedures return. The invariant
            // locale keeps the table's string comparisons and sorting independent of the server
            // culture.
            return new DataTable("Data")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns = {
                        { "Namespace", System.Type.GetType("System.String") },
                        { "ItemId", System.Type.GetType("System.String") },                       
                        { "Title", System.Type.GetType("System.String") },
                        { "Url", System.Type.GetType("System.String") },
                        { "RollUp", System.Type.GetType("System.String") },
                        { "AverageRating", System.Type.GetType("System.Double") },                       
                        { "TotalRatings", System.Type.GetType("System.Int32") },
                        { "Terms", System.Type.GetType("System.String") },
                        { "Created", System.Type.GetType("System.DateTime") }
                    }
                };
        }
        #endregion

        #region private methods
        /// <summary>
        /// Each id is trimmed and placed in the id attribute as it stands, with the input order and
        /// any duplicates kept.
        /// </summary>
        private static string GenerateIdXml(string [] ids)
        {
            StringBuilder builder = new StringBuilder("<ROOT>");

            foreach (string id in ids)
            {
                builder.Append("<item id=\"");                
                builder.Append(id.Trim());
                builder.Append("\" />");
            }
            builder.Append("</ROOT>");

            return builder.ToString();
        }
        #endregion
    }
}
