using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.MSIT.Ratings;

namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    /// <summary>
    /// <para>The web part intregateds the privilages to view/act on ratings portlets (ContentRatingCount, ContentRatingForm,ContentRatingListing,.RoleBrokerWebPart,Etc.)</para>
    /// </summary>   
    [XmlRoot(Namespace = "Microsoft.MSIT.Ratings.Web.WebParts")]
    [ToolboxData("<{0}:RatingsCore runat=server></{0}:RatingsCore>")]
    public class RoleBrokerWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        private List<string> _pageWebPartCollection;
        private List<string> _administrationGroupCollection;

        /// <summary>
        /// <para>Gets or sets the page web part collection. Each web part in this collection is hidden or shown based on the privilages to the user object based on AdministrationGroup collection.</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Page WebPart Collection")]
        [Browsable(false)]
        public List<string> PageWebPartCollection
        {
            get { return _pageWebPartCollection; ; }
            set { _pageWebPartCollection = value; }
        }

        /// <summary>
        /// <para>Gets or sets the administration group collection. The groups if the user exists the webparts in the PageWebPartCollection is hidden by default. If teh group pasted in this collection matches the pages then the webpart(s) are shown.</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Administration Group")]
        [Browsable(false)]
        public List<string> AdministrationGroupCollection
        {
            get { return _administrationGroupCollection; ; }
            set { _administrationGroupCollection = value; }
        }

        /// <summary>
        /// <para>Shows or hides the page web parts according to the current user's administration group membership before any part renders.</para>
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            Control controlManager = null;

            // A collection not yet set is taken as empty, so a newly added part changes nothing.
            foreach (string pageWebPart in PageWebPartCollection ?? new List<string>())
            {
                // Entries are control IDs looked up through the WebPartManager; IDs that are not
                // found are skipped.
                controlManager = this.WebPartManager.FindControl(pageWebPart);

                if (controlManager != null)
                {
                    // A part becomes visible as soon as the user is in any listed group; otherwise
                    // it ends hidden. An empty group list leaves visibility unchanged.
                    foreach (string webGroup in AdministrationGroupCollection ?? new List<string>())
                    {
                        if (UserIsInGroup(webGroup))
                        {
                            controlManager.Visible = true;
                            break;
                        }
                        else
                        {
                            controlManager.Visible = false;
                        }
                    }
                }
            }
            base.OnPreRender(e);
        }

        private static bool UserIsInGroup(string administrationGroup)
        {
            // An empty group name matches every user, so one blank entry makes all listed parts
            // visible.
            if (String.IsNullOrEmpty(administrationGroup))
            {
                //if no administration group then return true
                return true;
            }
            
            try
            {
                //get a ref to the current web and then call this method
                SPWeb rootWeb = SPContext.Current.Web;
                // SiteGroups throws for an unknown group name; the catch treats that, and any
                // other failure, as "not a member".
                SPGroup oSPGroup = rootWeb.SiteGroups[administrationGroup];
                return oSPGroup.ContainsCurrentUser;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// <para>Gets the tool parts needed for include custom web part properties</para>
        /// </summary
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolParts = base.GetToolParts();
            ToolPart[] customToolParts = new ToolPart[toolParts.Length + 1];
            Array.Copy(toolParts, customToolParts, toolParts.Length);
            customToolParts[toolParts.Length] = new RoleBrokerWebPartToolPart();
            return customToolParts;
        }
        
    }
}
