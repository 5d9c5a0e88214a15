using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Internal data service for directly interacting with HRS_ITEM.
    /// </summary> 
    public class InternalItemDataService : ItemDataService
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalItemDataService"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public InternalItemDataService(RatingStore store)
            : base(store)
        {
        } 

        /// <summary>
        /// Adds a new item to the rating store.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The URL.</param>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        public override DataTable AddItem(string itemId, string title, string url, string site)
        {
            // Internal items allow a 100-character site, twice the public service's limit, and are
            // flagged with @Internal true.
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000),
                new SqlParameter("@Site", SqlDbType.VarChar, 100),
                new SqlParameter("@Internal", SqlDbType.Bit)
            };

            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;
            parameters[4].Value = site;
            parameters[5].Value = true;
            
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
        public override DataTable AddItem(string itemId, string title, string url, string site, string rollUp)
        {
            SqlParameter [] parameters = new SqlParameter[]
            {
                new SqlParameter("@Namespace", SqlDbType.VarChar, 255), 
                new SqlParameter("@ItemId", SqlDbType.VarChar, 50),
                new SqlParameter("@Title", SqlDbType.NVarChar, 500),
                new SqlParameter("@URL", SqlDbType.VarChar, 1000),
                new SqlParameter("@Site", SqlDbType.VarChar, 100),
                new SqlParameter("@Internal", SqlDbType.Bit),
                new SqlParameter("@RollUp", SqlDbType.VarChar, 250)
            };

            string rollUpValue = null;

            // The content source id is expected as text@guid; the part after the first '@' is
            // taken as the list id, so an id without '@' throws IndexOutOfRangeException.
            string guid = (string)Store.ContentSourceId.Split('@').GetValue(1);
            // This needs a SharePoint request context; outside one SPContext.Current is null.
            SPList list = SPContext.Current.Web.Lists[new System.Guid(guid)];
            // The item id must parse as an integer list item id, or Convert throws.
            SPListItem item = list.GetItemById(System.Convert.ToInt32(itemId));

            try
            {
                // An unknown field name throws ArgumentException, which is swallowed so the item
                // is stored with a null roll-up; an empty field value gives an empty roll-up.
                rollUpValue = System.Convert.ToString(item[item.Fields[rollUp].InternalName]);
            }
            catch (System.ArgumentException)
            {
               
            }

            parameters[0].Value = Store.ContentSourceId;
            parameters[1].Value = itemId;
            parameters[2].Value = title;
            parameters[3].Value = url;
            parameters[4].Value = site;
            parameters[5].Value = true;
            parameters[6].Value = rollUpValue;

            return FillTable("dbo.RatedItem_Add", parameters);
        }
    }
}
