/*
 * Runs stored procedures against the rating store's SQL connection for its subclasses. FillTable
 * reads a result set into an empty table that each subclass shapes through CreateTable, while
 * ExecProcedure runs a procedure without reading rows. Both take the connection from
 * Store.StoreConnection on each call and open it and run the command inside
 * SPSecurity.RunWithElevatedPrivileges. Both log a SqlException according to its number, rethrow
 * it, and dispose the command and connection whether or not the call succeeded.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using Microsoft.SharePoint;
using System.Security.Principal;

namespace Microsoft.MSIT.Ratings.Store
{
    /// <summary>
    /// Provides access to the data source 
    /// </summary>
    public abstract class DataService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataService"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public DataService(RatingStore store)
        {
            _store = store;
        }

        #region abstract members

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <returns></returns>
        protected abstract DataTable CreateTable();

        #endregion

        #region protected members

        protected RatingStore Store
        {
            get { return _store; }
            set { _store = value; }
        }

        /// <summary>
        /// Precondition: parameters must not be null, because it is iterated without a check; an
        /// empty array runs the procedure with no arguments. A SqlParameter can belong to only one
        /// command, so callers build new parameter objects for each call, as the subclasses do.
        /// </summary>
        protected virtual DataTable FillTable(string procedure, SqlParameter[] parameters)
        {
            using (SqlConnection conn = _store.StoreConnection)
            {
                SqlCommand cmd = null;
                SqlDataAdapter adapter = null;
                // The table is built before the connection opens, so its columns come from the
                // subclass. Fill matches returned columns to them by name and, by default, adds
                // any column it does not already have.
                DataTable table = CreateTable();

                try
                {
                    // Opening the connection and running the query both happen under SharePoint's
                    // elevated identity rather than the calling user's.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        conn.Open();
                        cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.CommandText = procedure;
                        cmd.CommandType = CommandType.StoredProcedure;

                        foreach (SqlParameter parameter in parameters)
                        {
                            cmd.Parameters.Add(parameter);
                        }

                        adapter = new SqlDataAdapter();
                        adapter.SelectCommand = cmd;
                        adapter.Fill(table);
                    });                    
                }
                catch (SqlException e)
                {
                    string user = WindowsIdentity.GetCurrent().Name;

                    // Numbers 18487 and 18488 are written as failure audits naming the current
                    // Windows user, and 53 as a connection error. Any other number except
                    // UserAlreadyCreatedRating is logged as an error with the procedure, message
                    // and stack trace. The duplicate-rating case is only rethrown, so callers can
                    // handle it without an event log entry.
                    if (e.Number == 18487 || e.Number == 18488)
                    {
                        Utility.Log(EventLogEntryType.FailureAudit, String.Format(CultureInfo.InvariantCulture, Strings.DataService_UserConnectionFailure, user));
                    }
                    else if (e.Number == 53)
                    {
                        Utility.Log(EventLogEntryType.Error, String.Format(CultureInfo.InvariantCulture, Strings.DataService_ConnectionFailure));
                    }
                    else if (e.Number != (int)SqlCustomErrorCodes.UserAlreadyCreatedRating)
                    {
                        Utility.Log(
                            EventLogEntryType.Error,
                            String.Format(CultureInfo.InvariantCulture, Strings.DataService_CustomSqlError, e.Number, procedure, e.Message, e.StackTrace));
                    }

                    // A bare throw keeps the original stack trace. Exceptions other than
                    // SqlException are not logged but still pass through the finally block.
                    throw;
                }
                finally
                {
                    if (adapter != null)
                    {
                        adapter.Dispose();
                    }

                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }

                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Either array may be null and is then skipped. Output parameters are added to the same
        /// command, so after the call returns the caller reads their Value from the objects it
        /// passed, provided it set their Direction beforehand.
        /// </summary>
        protected virtual void ExecProcedure(string procedure, SqlParameter[] input, SqlParameter[] output)
        {           
            using (SqlConnection conn = _store.StoreConnection)
            {
                SqlCommand cmd = null;

                try
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        conn.Open();
                        cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.CommandText = procedure;
                        cmd.CommandType = CommandType.StoredProcedure;

                        if (input != null)
                        {
                            foreach (SqlParameter parameter in input)
                            {
                                cmd.Parameters.Add(parameter);
                            }
                        }

                        if (output != null)
                        {
                            foreach (SqlParameter parameter in output)
                            {
                                cmd.Parameters.Add(parameter);
                            }
                        }

                        cmd.ExecuteNonQuery();
                    });
                }
                catch (SqlException e)
                {
                    string user = WindowsIdentity.GetCurrent().Name;

                    if (e.Number == 18487 || e.Number == 18488)
                    {
                        Utility.Log(EventLogEntryType.FailureAudit, String.Format(CultureInfo.InvariantCulture, Strings.DataService_UserConnectionFailure, user));
                    }
                    else if (e.Number != (int)SqlCustomErrorCodes.UserCannotEvaluateRatingMultipleTimes && e.Number != (int)SqlCustomErrorCodes.EvaluatedByRatingOwner)
                    {
                        Utility.Log(
                            EventLogEntryType.Error,
                            String.Format(CultureInfo.InvariantCulture, Strings.DataService_CustomSqlError, e.Number, procedure, e.Message, e.StackTrace));
                    }

                    throw;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }

                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }
            }
        }
               

        #endregion

        #region private members

        /// <summary>
        /// Being private, it leaves the store-taking constructor as the only one a subclass can
        /// chain to.
        /// </summary>
        private DataService() { }

        private RatingStore _store;
        System.Security.Principal.WindowsImpersonationContext _cxt;

        #endregion

    }
}
