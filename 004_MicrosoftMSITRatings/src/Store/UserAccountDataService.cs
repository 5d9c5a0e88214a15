/*
 * Reads and creates user account rows through stored procedures, handing each procedure name and
 * its parameter array to the inherited FillTable. GetUserAccount looks an account up by LobUserId
 * and, when none exists, creates one from attributes gathered by an IDecorateAccount provider.
 * GetUserAccountsByItem lists the accounts tied to an item, limited to the owning store's
 * ContentSourceId.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace Microsoft.MSIT.Ratings.Store
{
    public class UserAccountDataService:DataService
    {
        internal UserAccountDataService(RatingStore store) : base(store) {}

        /// <summary>
        /// Get-or-create: a lookup with no rows falls through to AddUserAccount, so the caller
        /// receives the add procedure's table instead of an empty one, and the provider is
        /// consulted only in that case.
        /// </summary>
        public DataTable GetUserAccount(string lobUserId, IDecorateAccount userPropertyProvider)
        {
            SqlParameter[] cmdParms = new SqlParameter[1];
            SqlParameter param = new SqlParameter("@LobUserId", SqlDbType.VarChar, 50);
            param.Value = lobUserId;
            cmdParms[0] = param;

            DataTable ds = FillTable("UserAccount_Get", cmdParms);
            if (ds.Rows.Count == 0)
            {
                ds = AddUserAccount(lobUserId, userPropertyProvider);
            }
            return ds;
        }

        /// <summary>
        /// Gathers attributes from the provider into a fresh dictionary, then calls the add
        /// procedure with the id, display name and job role.
        /// </summary>
        private DataTable AddUserAccount(string lobUserId, IDecorateAccount userPropProvider)
        {
            Dictionary<string, string> userAttributes = new Dictionary<string, string>();
            userPropProvider.AddUserAttributes(userAttributes, lobUserId);
            
            SqlParameter[] cmdParms = new SqlParameter[3];
            SqlParameter param = new SqlParameter("@LobUserId", SqlDbType.VarChar, 50);
            param.Value = lobUserId;
            cmdParms[0] = param;
            param = new SqlParameter("@DisplayName", SqlDbType.NVarChar, 100);
            // The Dictionary indexer throws KeyNotFoundException if the provider added no
            // DisplayName entry; JobRole below has the same requirement.
            param.Value = userAttributes["DisplayName"];
            cmdParms[1] = param;
            param = new SqlParameter("@JobRole", SqlDbType.VarChar, 50);
            param.Value = userAttributes["JobRole"];
            cmdParms[2] = param;

            return FillTable("dbo.UserAccount_Add", cmdParms);
        }

        /// <summary>
        /// Gives the filled table four columns and an invariant locale, so its comparisons and
        /// formatting do not follow the current thread culture.
        /// </summary>
        protected override DataTable CreateTable()
        {
            return new DataTable("Data")
                                      {
                                          Locale = CultureInfo.InvariantCulture,
                                          Columns =
                                                                  {
                                                                      {"AccountId", Type.GetType("System.Int32")},
                                                                      {"LobUserId", Type.GetType("System.String")},
                                                                      {
                                                                          "DisplayName",
                                                                          Type.GetType("System.String")
                                                                      },
                                                                      {"JobRole", Type.GetType("System.String")}
                                                                  }
                                      };
        }


        /// <summary>
        /// Fetches a list of users who have voted for this item
        /// </summary>
        /// <param name="itemId">The id of the rated item</param>
        /// <returns>A table of user accounts</returns>
        internal DataTable GetUserAccountsByItem(string itemId)
        {
            SqlParameter[] cmdParms = new SqlParameter[2];
            SqlParameter param = new SqlParameter("@Namespace", SqlDbType.VarChar, 50);
            // The owning store's ContentSourceId is sent as @Namespace, so only rows for this
            // content source come back for the item.
            param.Value = Store.ContentSourceId;
            cmdParms[0] = param;
            param = new SqlParameter("@ItemId", SqlDbType.VarChar, 50);
            param.Value = itemId;
            cmdParms[1] = param;
            return FillTable("UserAccounts_Get", cmdParms);
        }
    }

}
