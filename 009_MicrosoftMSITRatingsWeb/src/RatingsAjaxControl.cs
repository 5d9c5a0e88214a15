using System;
using System.Web.UI;
using Microsoft.SharePoint;
using System.Collections.Generic;
using Microsoft.MSIT.Ratings.Business;

namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// Overrides Control. Adds the relevant script nodes to the beginning of the document.
    /// </summary>
    public class RatingsAjaxControl : Control
    {
        /// <summary>
        /// Adds the relevant script to the top of the document.
        /// </summary>
        /// <param name="e">Event parameters from the control containing the RatingsAjaxControl.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Keyed by type and "RatingsScript", so the block is emitted once per page however
            // many of these controls are on it.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(GetType(), "RatingsScript"))
            {
                string result = string.Empty;
                
                try
                {
					// Reading the current list can throw outside a list context; the catch below
					// turns that into an empty script.
					SPList list = SPContext.Current.List;

					if (list != null)
					{
						// The list GUID is wrapped in braces to give the "{guid}" form.
						result += "<script>ctx = new ContextInfo();" +
							"ctx.listName = '{" + list.ID.ToString() + "}';" +
							"ctx.HttpPath = '" + list.ParentWeb.ServerRelativeUrl + "/_vti_bin';</script>";
					}
                }
                catch
                {
					//Swallow this exception. We may not have a valid SPListId/SPList, if so continue on.
                }
				// Registered even when empty, so the key is claimed and later controls skip the
				// lookup.
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "RatingsScript", result);
            }
        }
    }
}
