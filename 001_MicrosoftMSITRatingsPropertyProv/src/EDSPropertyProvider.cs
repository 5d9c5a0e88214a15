/*
 * Looks up a user's DisplayName and JobRole with a SQL query taken from the provider's own
 * properties and copies them into the caller's attribute bag. AddUserAttributes calls GetTable,
 * which reads the "connectionString" and "query" entries, so both must be set in Properties before
 * use. The query runs under SharePoint elevated privileges with the user id bound as a parameter.
 * An empty result is reported as an invalid logon.
 */
namespace Microsoft.MSIT.Ratings.PropertyProviders
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Globalization;
    using Microsoft.MSIT.Ratings.Store;
    using Microsoft.SharePoint;
    using System.Security.Principal;

    /// <summary>
    /// Decorates account information with properties coming from the Employee Directory Service (EDS).
    /// </summary>
    public class EDSPropertyProvider : IDecorateAccount
    {
        private List<IDecorateAccount> _decorators = new List<IDecorateAccount>();

        /// <summary>
        /// Configuration read by GetTable: "connectionString" opens the database and "query" is the
        /// SQL text run for each lookup.
        /// </summary>
        private Dictionary<string,string> _properties = new Dictionary<string,string>();

        private WindowsImpersonationContext _cxt;

        /// <summary>
        /// Gets the list of decorators for the account
        /// </summary>
        public IList<IDecorateAccount> Decorators
        {
            get
            {
                return this._decorators;
            }
        }

        /// <summary>
        /// Gets the name-value set of properties for the decorator
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Adds user information from EDS to the current attribute set, by using a straight lookup. This
        /// lookup runs the configured query against the EDS database.
        /// </summary>
        /// <param name="attributeBag">The set of name-value pairs of the account attributes</param>
        /// <param name="lobUserId">A LOB user id that is resonsible for building this account</param>
        public void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId)
        {
            DataTable table = GetTable(lobUserId);

            // Zero rows means the id is unknown; if several rows come back, only the first is used
            // by UpdateBag.
            if (table.Rows.Count == 0)
            {
                throw new RatingServiceException(Strings.PropertyProvider_InvalidLoginAccount, (int)RatingMessages.InvalidLogon);
            }

            try
            {
                // The query's result must have columns named exactly DisplayName and JobRole, or
                // the row lookup throws.
                UpdateBag(attributeBag, "DisplayName", table);
                UpdateBag(attributeBag, "JobRole", table);
            }
            finally
            {
                // Values are already copied into the bag as strings, so the table can be released
                // here.
                table.Dispose();
            }
        }

        /// <summary>
        /// Overwrites an existing key instead of calling Add, so a bag that already holds the
        /// attribute from another decorator does not raise a duplicate-key error. A DBNull cell
        /// becomes an empty string through ToString.
        /// </summary>
        private static void UpdateBag(IDictionary<string, string> attributeBag, string attributeName, DataTable table)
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
            SPSecurity.CodeToRunElevated elevatedCode = null;
            {
                SqlConnection conn = null;

                // Without a connection string the lookup fails at once, before any connection is
                // created.
                if (_properties.ContainsKey("connectionString"))
                {
                    conn = new SqlConnection(_properties["connectionString"]);
                }
                else
                {
                    Utility.Log(EventLogEntryType.Error, "No connection string property for the EDS property provider.");

                    throw new RatingServiceException("No connection string property for the EDS property provider.", (int)RatingMessages.GeneralError);
                }

                DataTable table = null;

                try
                {
                    if (elevatedCode == null)
                    {
                        // The delegate captures conn, lobUserId and table; assigning table inside
                        // it is how the result gets out of the elevated call.
                        elevatedCode = () =>
                        {
                            conn.Open();

                            SqlCommand command = new SqlCommand();
                            command.Connection = conn;
                            command.CommandText = _properties["query"];
                            command.CommandType = CommandType.Text;

                            // The query text must refer to the user id as @LobUserId, sent as a
                            // VarChar of size 50.
                            SqlParameter param = new SqlParameter("@LobUserId", SqlDbType.VarChar, 50);
                            param.Value = lobUserId;

                            command.Parameters.Add(param);

                            SqlDataAdapter dataAdapter = new SqlDataAdapter();
                            dataAdapter.SelectCommand = command;

                            DataSet ds = new DataSet();

                            dataAdapter.Fill(ds);

                            // Only the first result set is kept.
                            table = ds.Tables[0];

                            ds.Dispose();
                            dataAdapter.Dispose();
                            command.Dispose();
                        };
                    }

                    // Only a SqlException is logged and wrapped below; any other exception
                    // propagates unchanged.
                    SPSecurity.RunWithElevatedPrivileges(elevatedCode);
                }
                catch (SqlException ex)
                {
                    Utility.Log(EventLogEntryType.Error, string.Format(CultureInfo.InvariantCulture, "Call to EDS failed.  Errro msg: {0} Statck trace: {1}", ex.Message, ex.StackTrace));

                    throw new RatingServiceException("Call to EDS failed - no user properties available.", (int)RatingMessages.GeneralError, ex);
                }
                finally
                {
                    // The connection is disposed whether or not the query succeeded; the filled
                    // table is disconnected and stays usable.
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }

                return table;
            }


        }


    }
}
