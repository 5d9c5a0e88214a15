/*
 * Supplies a CAML clause that matches items whose Author lookup id equals the current user's ID.
 */
using System;
using  Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.ObviDor.ContentQueryProviders
{
    public class ISCurrentUserCQP : ISContentQueryProvider
    {
        #region Content Query Provider

        public override string CAMLClause
        {
            get
            {
                // Any exception, such as having no current user, leaves INVALID_CAML as the
                // result.
                string temp = INVALID_CAML;               
                try
                {
                    SPUser user = SPContext.Current.Site.RootWeb.CurrentUser;
                    temp = string.Format("<Eq><FieldRef Name='Author' LookupId='TRUE' /><Value Type='integer'>{0}</Value></Eq>", user.ID); 
                }
                catch
                {
                }

                return temp;
            }
        }

        /// <summary>
        /// Exposes the same instance as the clause connection.
        /// </summary>
        [ConnectionProvider("CAML Clause", "Generate CAML clause to filter the list items created by current user")]
        public virtual IContentQueryClauseConnection GetCAMLClause()
        {
            return this;
        }     

        #endregion
    }
}
