/*
 * Renders a list item's rating cell as a script call and, on postback, writes the rating it read
 * back to the item. CreateChildControls reads the item's Rating column, looks up the list's
 * configuration name and emits a call to the client function renderListRatingControl with the
 * list, item and web identifiers. Dispose later writes the captured value back to the item. Both
 * steps log a failure to the event log and rethrow it as an SPException with a generic message.
 */
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Diagnostics;
using System.Security.Permissions;

namespace Microsoft.MSIT.Ratings.Web
{
	    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level=AspNetHostingPermissionLevel.Minimal)]
	    [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel=true)]
	    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel=true)]
	    [AspNetHostingPermission(SecurityAction.LinkDemand, Level=AspNetHostingPermissionLevel.Minimal)]
        public class RatingsFieldControl : TextField
        {
            private RatingsField _field;
            /// <summary>
            /// Holds the Rating column's text as read in CreateChildControls; it stays null when
            /// the column is empty, and then Dispose skips the write-back.
            /// </summary>
            private string _fieldValue;

            public RatingsFieldControl(RatingsField parentField)
            {
                _field = parentField;
            }
            protected override void CreateChildControls()
            {
                try
                {
                    if (ListItem["Rating"] != null)
                    {
                        _fieldValue = ListItem["Rating"].ToString();
                    }
                    string listConfigName = RatingsFieldHelper.FetchListConfigurationName(Web.ID, ListId);

                    // The title is URI-encoded (the script decodes it); the other text values are
                    // written as JavaScript string contents so quotes and markup stay inside them.
                    string result = "<script>" +
                        "renderListRatingControl('{" + ListId + "}','" + HttpUtility.JavaScriptStringEncode(_fieldValue) + "','" + ItemId + "',\"" +
                        Microsoft.JScript.GlobalObject.encodeURIComponent(ListItem["Title"]) + "\",'" + HttpUtility.JavaScriptStringEncode(ListItem.Url) + "','" +
                        HttpUtility.JavaScriptStringEncode(listConfigName) + "','{" + Web.ID + "}');" + 
                        "</script>";
                    // Argument order: the list id in braces, the rating value, the item id, the
                    // URI-encoded title in double quotes, the item URL, the configuration name and
                    // the web id in braces.
                    Controls.Add(new LiteralControl(result));
                }
                catch (Exception e)
                {
                    Utility.Log(EventLogEntryType.Error, string.Format("Message: {0}  Stack trace: {1}", e.Message, e.StackTrace));
                    // The original exception is kept as the inner exception, while the page only
                    // sees "Error in RatingsFieldControl.".
                    throw new SPException(string.Format(Microsoft.MSIT.Ratings.Web.GlobalConstants.GenericCodeBehindError, "RatingsFieldControl"), e);
                }
            }

            public override void Dispose()
            {
                try
                {
                    if(Page.IsPostBack)
                    {
                        if (_fieldValue != null)
                        {
                            if (Fields.ContainsField("Rating"))
                            {
                                ListItem["Rating"] = _fieldValue;
                                // SystemUpdate(false) saves the column without adding a list item
                                // version and without changing the item's modified-by and
                                // modified-time fields.
                                ListItem.SystemUpdate(false);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.Log(EventLogEntryType.Error, string.Format("Message: {0}  Stack trace: {1}", e.Message, e.StackTrace));
                    throw new SPException(string.Format(Microsoft.MSIT.Ratings.Web.GlobalConstants.GenericCodeBehindError, "RatingsFieldControl"), e);
                }
                // Base disposal runs only after the write-back succeeds, because a failure is
                // rethrown before this line.
                base.Dispose();
            }
        }
}
