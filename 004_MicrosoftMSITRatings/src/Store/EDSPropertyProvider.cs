using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Provides a property provider based on the EDS ODS databases.
    /// </summary>
    public class EDSPropertyProvider : IDecorateAccount
    {
        private WindowsImpersonationContext _cxt;
        private List<IDecorateAccount> _decorators = new List<IDecorateAccount>();
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Creates an EDSPropertyProvider object.
        /// </summary>
        public EDSPropertyProvider()
        {
            // The query takes one parameter, @LobUserId, matched to EmailName; GetTable binds it
            // as VarChar(50).
            _properties.Add("query", "select JobTitleName as JobRole, FirstName + ' ' + LastName as DisplayName from HC01Person p inner join HC01PersonPosition pp on p.PersonnelNumber = pp.PersonnelNumber where EmailName = @LobUserId");
        }
        #region IDecorateAccount Members

        /// <summary>
        /// Property bag of EDS properties that can be decorated.
        /// </summary>
        public IList<IDecorateAccount> Decorators
        {
            get { return _decorators; }
        }

        /// <summary>
        /// Property bag for the EDS property provider.
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Adds EDS user attributes to the supplied attribute bag
        /// </summary>
        /// <param name="attributeBag">Dictionary of user properties.</param>
        /// <param name="lobUserId">User id for which to lookup data in EDS.</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag,
            string lobUserId)
        {
            DataTable table = GetTable(lobUserId);

            // No directory row for the user is an error, not a blank name and role.
            if (table.Rows.Count == 0)
                throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount,
                    1000);

            try
            {
                UpdateBag(attributeBag, "DisplayName", table);
                UpdateBag(attributeBag, "JobRole", table);
            }
            finally
            {
                // The table is disposed whether or not copying the values succeeds.
                table.Dispose();
            }
        }

        /// <summary>
        /// Takes the value from the first row and overwrites any entry already in the bag.
        /// </summary>
        private static void UpdateBag(IDictionary<string, string> attributeBag,
            string attributeName, DataTable table)
        {
            if (attributeBag.ContainsKey(attributeName))
            {
                attributeBag[attributeName] = table.Rows[0][attributeName].ToString();
            }
            else
            {
                attributeBag.Add(attributeName, table.Rows[0][attributeName].ToString());
            }

        }

        private DataTable GetTable(string lobUserId)
        {
            SqlConnection conn = null;

            // Get EDS connection
            if (_properties.ContainsKey("connectionString"))
            {
                conn = new SqlConnection(_properties["connectionString"]);
            }
            // No way to get connection, log and fail
            else
            {
                Utility.Log(EventLogEntryType.Error, "No connection string property for the EDS property provider.");

                throw new RatingServiceException("No connection string property for the EDS property provider.", 1000);
            }

            DataTable table = null;
            // The connection is disposed when the block ends, including when the query throws.
            using (conn)
            {
                try
                {
                    // Run elevated so that the EDS query will succeed from within a web part
                    // or the service
                    SPSecurity.RunWithElevatedPrivileges(
                        delegate()
                        {
                            // Populate the table with data from the database.
                            conn.Open();
                            SqlCommand cmd = new SqlCommand();
                            cmd.Connection = conn;
                            cmd.CommandText = _properties["query"];
                            cmd.CommandType = CommandType.Text;

                            SqlParameter p = new SqlParameter("@LobUserId", SqlDbType.VarChar, 50);
                            p.Value = lobUserId;
                            cmd.Parameters.Add(p);

                            SqlDataAdapter adp = new SqlDataAdapter();
                            adp.SelectCommand = cmd;
                            DataSet ds = new DataSet();
                            adp.Fill(ds);
                            // The table is used after the DataSet is disposed; disposing the set
                            // does not clear the tables it holds.
                            table = ds.Tables[0];
                            ds.Dispose();
                            adp.Dispose();
                            cmd.Dispose();
                        }
                    );
                }
                catch (SqlException e)
                {
                    Utility.Log(EventLogEntryType.Error,
                        string.Format(CultureInfo.InvariantCulture,
                        "Call to EDS failed.  Errro msg: {0} Statck trace: {1}", e.Message, e.StackTrace));
                    throw new RatingServiceException("Call to EDS failed - no user properties available.",
                        1000, e);
                }
            }
            return table;
        }
        #endregion
    }
}
