namespace Microsoft.MSIT.Ratings.Store
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Security;
    using System.Web;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.MSIT.Ratings.Store;

    /// <summary>
    /// Rating service for list-backed stores: every add, update or delete is followed by copying
    /// the item's new average and count onto the SharePoint list item.
    /// </summary>
    public class InternalRatingDataService : RatingDataService
    {
        /// <summary>
        /// CAML filter on the list item ID; {0} is filled in after XML escaping by GetListItem.
        /// </summary>
        private string _query = "<Where><Eq><FieldRef Name='ID'/><Value Type='Int'>{0}</Value></Eq></Where>";
        public InternalRatingDataService(RatingStore store)
            : base(store)
        {

        }

        /// <summary>
        /// Add rating
        /// </summary>
        public override Int32 AddRating(string itemId, string comment, Int32 rating, Int32 accountId, string site)
        {
            //override passing null value for sit parameter in sp
            Int32 ratingId = base.AddRating(itemId, comment, rating, accountId, null);
            // we want to update sharepoint after adding rating to DB
            UpdateSP(itemId);

            // UpdateSP runs after the row is committed, so if it throws, the rating stays in the
            // database while the list item keeps its old totals.
            return ratingId;
        }

        /// <summary>
        /// Update rating
        /// </summary>
        public override void UpdateRating(Int32 ratingId, string itemId, string comment, Int32 rating, string site)
        {
            //override passing null value for site parameter in sp
            base.UpdateRating(ratingId, itemId, comment, rating, null);

            // The site argument is discarded and null sent instead, just as in AddRating.
            UpdateSP(itemId);
        }

        /// <summary>
        /// Update the average rating and the total ratings of a list item
        /// </summary>
        private void UpdateSP(string itemId)
        {
            // The as cast gives null for a plain RatingStore, so this needs a MossRatingStore; its
            // WebGuid and ListGuid must parse as Guids or the constructors throw.
            MossRatingStore mossStore = this.Store as MossRatingStore;

            Guid siteId = new Guid(mossStore.WebGuid);
            Guid listId = new Guid(mossStore.ListGuid);

            // The site is reopened under the system account token so the list item can be written
            // whatever the current user's rights; this requires an SPContext, that is, an HTTP
            // request.
            using (SPSite thisSite = new SPSite(SPContext.Current.Site.ID, SPContext.Current.Site.SystemAccount.UserToken))
            {
                using (SPWeb thisWeb = thisSite.OpenWeb(siteId))
                {
                    SPList list = thisWeb.Lists[listId];
                    SPListItem listItem = GetListItem(itemId, list);

                    // bug 1312385 
                    // A checked-out file's item is left as it is: the rating change is already
                    // stored, and the next change after check-in writes the current totals.
                    if (listItem != null && listItem.File != null && listItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        return;
                    }

                    // Totals are read back from the database after the write, so the list item
                    // shows the stored aggregate and not one computed here.
                    ItemDataService service = new ItemDataService(this.Store);
                    DataTable table = service.GetItem(itemId);
                    // Assumes GetItem returns at least one row with non-null values; a missing row
                    // throws IndexOutOfRangeException and DBNull throws on the cast.
                    double averageRating = (Double)table.Rows[0]["AverageRating"];
                    int totalRatings = (int)table.Rows[0]["TotalRatings"];

                    UpdateListItem(listItem, averageRating, totalRatings);
                }
            }
        }

        /// <summary>
        /// Update the average rating and the total ratings of a list item
        /// </summary>
        private void UpdateListItem(SPListItem listItem, double averageRating, int totalRatings)
        {

            if (listItem == null)
            {
                throw new ArgumentNullException("listItem", string.Format(CultureInfo.InvariantCulture, Strings.InternalRatingDataService_Error, this.Store.ContentSourceId, Environment.StackTrace));
            }
            // Stored as invariant text, for example 3.666 gives "3.67" and a count of 12 gives
            // "12", so "Rating" becomes "3.67,12".
            listItem["Average Rating"] = averageRating.ToString("0.00", CultureInfo.InvariantCulture);
            listItem["Total Ratings"] = totalRatings.ToString(CultureInfo.InvariantCulture);
            listItem["Rating"] = listItem["Average Rating"].ToString() + "," + listItem["Total Ratings"].ToString();
            // SystemUpdate(false) saves without changing Modified or Editor and without adding a
            // version.
            listItem.SystemUpdate(false);
        }

        /// <summary>
        /// Gets an SPListItem by a search query
        /// </summary>
        private SPListItem GetListItem(string itemId, SPList list)
        {
            // Escaping keeps an itemId with <, & or quotes from breaking the CAML XML.
            string query = string.Format(CultureInfo.InvariantCulture, _query, SecurityElement.Escape(itemId));

            SPQuery spQuery = new SPQuery();
            spQuery.Query = query;
            // RecursiveAll also searches items inside folders, not just the list's root.
            spQuery.ViewAttributes = "Scope=\"RecursiveAll\"";
            SPListItemCollection items = list.GetItems(spQuery);

            // No match returns null; UpdateListItem then throws ArgumentNullException naming the
            // content source.
            if (items.Count == 0)
                return null;
            return items[0];
        }

        /// <summary>
        /// After the delete the totals are recomputed, so removing the last rating writes whatever
        /// GetItem then returns.
        /// </summary>
        internal override void DeleteRatingById(string itemId, Int32 ratingId)
        {
            //Override with base
            base.DeleteRatingById(itemId, ratingId);
            //Update the average rating and the total ratings of a list item
            UpdateSP(itemId);
        }
    }

}
