/*
 * During its Init event, this control adds a literal child to itself containing a script block and
 * a script include. The block defines two client globals: the current web's server-relative URL
 * and the URL prefix of the Service.Ratings endpoint under that web's _layouts. The include loads
 * Ratings.js from the site collection root, so every subweb shares one copy. A root URL of "/" is
 * handled on its own to avoid a doubled slash. Errors are logged, and the control then renders
 * without the scripts.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data.OleDb;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// <para>This is a general control and includes the Ratings.js(common JavaScript methods called while rating or reviewing the items) and Service.Ratings(Web Service needed in SharePoint for rating).</para>
    /// </summary>   
    public class RatingsGenericControl : WebControl
    {

        /// <summary>
        /// <para>Initializes a new instance of the "RatingsGenericControl" class</para>
        /// </summary>
        public RatingsGenericControl()
        {
            // Init is hooked in the constructor so the script literal is in place as a child
            // before rendering.
            Init += new EventHandler(RatingsGenericControl_Init);
        }

        private void RatingsGenericControl_Init(object sender, EventArgs e)
        {
            try
            {
                // Callback requests do not render the page, so the script block is built only for
                // normal requests.
                if (!Page.IsCallback && !Page.ClientScript.IsClientScriptIncludeRegistered(this.GetType(), this.UniqueID.ToString()))
                {
                    //Use server relative urls to deal with SharePoint virtual paths

                    string webServerRelativeUrl = SPContext.Current.Web.ServerRelativeUrl;
                    string servicePrefix = string.Empty;
                    // For a web at "/", the prefix is "/_layouts/Service.Ratings". For a web at
                    // "/sites/team", it is "/sites/team/_layouts/Service.Ratings".
                    if (webServerRelativeUrl == "/")
                    {
                        servicePrefix = "/_layouts/Service.Ratings";
                    }
                    else
                    {
                        servicePrefix = @webServerRelativeUrl + "/_layouts/Service.Ratings";
                    }

                    // The script path uses the site collection's URL, not the web's. For a site at
                    // "/sites/team", it is
                    // "/sites/team/ContentRatingResourceFiles/Scripts/Ratings.js".
                    string siteServerRelativeUrl = SPContext.Current.Site.ServerRelativeUrl;
                    string javaScriptUrl = string.Empty;
                    if (siteServerRelativeUrl == "/")
                    {

                        javaScriptUrl = "/ContentRatingResourceFiles/Scripts/Ratings.js";
                    }
                    else
                    {
                        javaScriptUrl = @siteServerRelativeUrl + "/ContentRatingResourceFiles/Scripts/Ratings.js";

                    }

                    StringBuilder resourceList = new StringBuilder();
                    resourceList.Append("<script language='JavaScript'>\r\n");
                    // The globals are written before the include tag, so they already exist when
                    // Ratings.js loads and runs.
                    resourceList.Append(string.Format("var _ratingsWebRelativeURL = '{0}';", webServerRelativeUrl));
                    resourceList.Append(string.Format("var _servicePrefix = '{0}';", servicePrefix));
                    resourceList.Append("</script>\r\n");
                    resourceList.Append("<script src=\"" + javaScriptUrl + "\" type=\"text/javascript\"></script>");
                    string pageScript = resourceList.ToString();

                    // A LiteralControl renders the text exactly as given, so the script tags reach
                    // the page unchanged.
                    LiteralControl resourceControl = new LiteralControl(pageScript);

                    this.Controls.Add(resourceControl);


                }
            }
            catch (Exception exe)
            {
                // When this catch runs, no child has been added, so the control renders empty.
                Utility.Log(System.Diagnostics.EventLogEntryType.Error, string.Format("Message: {0}  Stack trace: {1}", exe.Message, exe.StackTrace));
            }

        }
    }
}
