using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.SharePoint;
using System;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Public data service for item data.
    /// </summary>
    public class ItemDataService : DataService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDataService"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        internal ItemDataService(RatingStore store)
            : base(store)
        {
        }
        #region public methods

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns></returns>
        public DataTable GetItem(string itemId)
        {
            // Lookup takes up to 4000 characters of item id, while add and update send only 50, so
            // longer ids can be fetched but are cut on write.
            SqlParameter [] parameters = new SqlParameter[] 
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 4000)
            };

            // Every item call is scoped by the store's content source id, passed as the namespace.
            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;                       

            return FillTable("dbo.RatedItem_Get", parameters);
        }
        
        /// <summary>
        /// Adds a new item to the rating store.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The URL.</param>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        public virtual DataTable AddItem(string itemId, string title, string url, string site)
        {
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000),
                new SqlParameter("@Site", SqlDbType.VarChar, 50),
                new SqlParameter("@Internal", SqlDbType.Bit)
            };

            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;
            parameters[4].Value = site;
            // Items added through this service are marked as not internal; InternalItemDataService
            // sends true.
            parameters[5].Value = false;

            return FillTable("dbo.RatedItem_Add", parameters);
        }

        /// <summary>
        /// Adds a new item to the rating store.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The URL.</param>
        /// <param name="site">The site.</param>
        /// <param name="rollUp">The roll up.</param>
        /// <returns></returns>
        public virtual DataTable AddItem(string itemId, string title, string url, string site, string rollUp)
        {
            // Here rollUp is stored as given; the internal override instead treats it as a field
            // name and stores that field's value.
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000),
                new SqlParameter("@Site", SqlDbType.VarChar, 50),
                new SqlParameter("@Internal", SqlDbType.Bit),
                new SqlParameter("@RollUp", SqlDbType.VarChar, 250)
            };
            
            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;
            parameters[4].Value = site;
            parameters[5].Value = false;
            parameters[6].Value = rollUp;

            return FillTable("dbo.RatedItem_Add", parameters);
        }

        /// <summary>
        /// Updates an item in the rating store.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The URL.</param>
        /// <param name="rollUp">The roll up.</param>
        /// <returns></returns>
        public DataTable UpdateItem(string itemId, string title, string url, string rollUp)
        {
            // The four-argument overload omits @RollUp, so the procedure's default applies to it
            // rather than an explicit value.
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000),
                new SqlParameter("@RollUp", SqlDbType.VarChar, 250)
            };

            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;
            parameters[4].Value = rollUp;

            return FillTable("dbo.RatedItem_Update", parameters);
        }

        /// <summary>
        /// Updates an item in the rating store.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public DataTable UpdateItem(string itemId, string title, string url)
        {
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000)                
            };

            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;

            return FillTable("dbo.RatedItem_Update", parameters);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Creates a new data table matching the schema in HRS_ITEM.
        /// </summary>
        /// <returns></returns>
        protected override DataTable CreateTable()
        {
            // Column names and types must match what dbo.RatedItem_Get, _Add and _Update return,
            // because Fill maps result columns onto them by name.
            DataTable table = new DataTable("Data");
            table.Locale = CultureInfo.InvariantCulture;
            // The locale is set twice; one assignment is enough.
            table.Locale = CultureInfo.InvariantCulture;

            // Initializes with Columns
            table.Columns.Add("Namespace", System.Type.GetType("System.String"));
            table.Columns.Add("ItemId", System.Type.GetType("System.String"));
            table.Columns.Add("Title", System.Type.GetType("System.String"));
            table.Columns.Add("Url", System.Type.GetType("System.String"));
            table.Columns.Add("RollUp", System.Type.GetType("System.String"));
            table.Columns.Add("AverageRating", System.Type.GetType("System.Double"));            
            table.Columns.Add("TotalRatings", System.Type.GetType("System.Int32"));
            table.Columns.Add("Terms", System.Type.GetType("System.String"));
            table.Columns.Add("Created", System.Type.GetType("System.DateTime"));          
           
            return table;
        }
        #endregion
    }
}
