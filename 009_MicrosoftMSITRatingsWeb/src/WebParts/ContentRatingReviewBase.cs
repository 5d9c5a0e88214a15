using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.MSIT.Ratings.Web;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    /// <summary>
    /// <para>The base class for ContentRatingReview and ContentRatingReviewCombined WebParts.</para>
    /// </summary>   
    [XmlRoot(Namespace = "Microsoft.MSIT.Ratings.Web.WebParts")]
    [ToolboxData("<{0}:RatingsCore runat=server></{0}:RatingsCore>")]
    public class ContentRatingReviewBase : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// These fields back shared-storage properties, so every user of the page sees the same
        /// values.
        /// </summary>
        private string _parentConfiguration;
        internal IWebPartConnection _iWebPartConnection;
        private string _skinType;
        private bool _rateCurrentPage;
        private string _querystringParameterNameContentSourceId;
        private string _querystringParameterNameItemId;

        /// <summary>
        /// Set by ContentRatingReviewCombined before OnInit; it forces the 'Combined' skin and
        /// hides the skin picker in the tool part.
        /// </summary>
        internal bool _combineControls;

        [ConnectionConsumer("webPartId")]
        public void SetConnectionInterface(IWebPartConnection iWebPartConnection)
        {
            _iWebPartConnection = iWebPartConnection;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProviderWebPartId
        {
            get
            {
                if (_iWebPartConnection != null)
                {
                    return _iWebPartConnection.WebPartId;
                }
                return "";
            }
        }

        /// <summary>
        /// <para>Gets or sets the parent configuration profile that has the actual configuration of property providers ,web service for rating and content store provider(provider to write the information inetgrated in ratings)</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Parent Configuration")]
        [Browsable(false)]
        public string ParentConfiguration
        {
            get { return _parentConfiguration; ; }
            set { _parentConfiguration = value; }
        }

        /// <summary>
        /// <para>Gets or sets the skin type that defines the UI controls rendered for ratings web parts.Possible fields are "Rating" ot "Review"</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Skin Type")]
        [Browsable(false)]
        public string SkinType
        {
            get { return _skinType; ; }
            set { _skinType = value; }
        }

        /// <summary>
        /// <para>Gets or sets the content key that represents current page , the feature rates the current page when this property is set to true.</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Rate Current Page")]
        [Browsable(false)]
        public bool RateCurrentPage
        {
            get { return _rateCurrentPage; ; }
            set { _rateCurrentPage = value; }
        }

        /// <summary>
        /// <para>Gets or sets the query parameter name for "contentsource" that is used by the UI javascript to post ratings to the web service while using the service.Ratings class.</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Querystring ParameterName ContentSourceId")]
        [Browsable(false)]
        public string QuerystringParameterNameContentSourceId
        {
            get { return _querystringParameterNameContentSourceId; ; }
            set { _querystringParameterNameContentSourceId = value; }
        }

        /// <summary>
        /// <para>Gets or sets the query parameter name for "Item ID ex: 1 , 2, 3" that is used by the UI javascript to post ratings to the web service while using the service.Ratings class.</para>
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Querystring ParameterName ItemId")]
        [Browsable(false)]
        public string QuerystringParameterNameItemId
        {
            get { return _querystringParameterNameItemId; ; }
            set { _querystringParameterNameItemId = value; }
        }
        

        protected override void OnInit(EventArgs e)
        {
            Page.Error += new EventHandler(Page_Error);
            base.OnInit(e);
        }

        void Page_Error(object sender, EventArgs e)
        {
            //Note that we assume that the system is configured such that the assembly is located in the "/bin" directory.
            Exception ex = Page.Server.GetLastError();

            // Only errors whose Source plus ".dll" equals this module's file name are logged and
            // rethrown; all others pass through.
            if (ex != null && ex.Source.ToLower() + ".dll" == this.GetType().Module.Name.ToLower())
            {
                Utility.Log(System.Diagnostics.EventLogEntryType.Error, string.Format("Message: {0}  Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new SPException(this.ToString() + ": An error in the ratings WebPart has occured.  Please contact the site administrator.");
            }
        }

        protected override void CreateChildControls()
        {
            InitializeUI();
            base.CreateChildControls();
        }


        private void InitializeUI()
        {            
            // Arguments are appended in the order LoadContentRatingReview expects: configuration,
            // skin, client ID, the two query parameter names, then source/item/average/total, then
            // the optional connected web part ID.
            string javaScript = "LoadContentRatingReview('" + ParentConfiguration + "'";

            //pass the skintype
            if (_combineControls)
            {
                javaScript = javaScript + ",'Combined'";
            }
            else
            {
                javaScript = javaScript + ",'" + SkinType + "'";
            }

            javaScript = javaScript + ",'" + this.ClientID + "','" + QuerystringParameterNameContentSourceId + "','" + QuerystringParameterNameItemId + "'";            
            // In design mode this returns null (a label is shown instead), and no script is
            // registered.
            javaScript = AddContentSourceIdItemIdAverageTotal(javaScript);            
            if (javaScript == null) return;
            javaScript = AddWebPartId(javaScript);
            Page.ClientScript.RegisterStartupScript(this.GetType(), "Initialization" + this.ClientID, javaScript, true);
        }

        internal string AddWebPartId(string javaScript)
        {
            //pass the web part id of the  connected part -- value needs to be sent to the common resource
            if (_iWebPartConnection!=null)
            {
                javaScript = javaScript + ",'" + _iWebPartConnection.WebPartId + "'";
            }
            javaScript = javaScript + ");";
            return javaScript;
        }

        /// <summary>
        /// Appends four arguments: "{webId}@{listId}", item ID, average and total. With no item on
        /// the page it appends four nulls.
        /// </summary>
        internal string AddContentSourceIdItemIdAverageTotal(string javaScript)
        {
            //check if the control wants to rate a current SharePoint item
            if (RateCurrentPage && !SPContext.Current.IsDesignTime)
            {
                //check if the SharePoint item is same and pass ListId and ItemID to the listener javascript
                SPListItem  listItem = SPContext.Current.Web.GetListItem(this.Context.Request.Url.AbsoluteUri);
                if (listItem==null)
                {
                    if (this.Page.Request.QueryString["ID"]!=null)
                    {
                        // A non-numeric "ID" makes Int32.Parse throw, and the exception is not
                        // caught here.
                        listItem = SPContext.Current.List.GetItemById(Int32.Parse(this.Page.Request.QueryString["ID"].ToString(System.Globalization.CultureInfo.InvariantCulture)));

                    }
                    
                }

                // When the item has no "Rating" field, nothing at all is appended, so the call
                // receives fewer arguments than usual.
                if (listItem != null && listItem.Fields.ContainsField("Rating"))
                {
                    //make sure to end the javascript with a ; after addContentSourceItemIDAverageTotal finishes up
                    javaScript = javaScript + ",'{" + listItem.ParentList.ParentWeb.ID + "}@{" + listItem.ParentList.ID + "}','" + listItem.ID + "'";

                    if (listItem["Rating"]!= null)
                    {
                        // The Rating field holds "average,total", e.g. "4.5,12" passes '4.5' and
                        // '12'; a value without a comma makes the index [1] throw.
                        javaScript = javaScript + ",'" + listItem["Rating"].ToString().Split(new Char[] { ',' })[0] + "','" + listItem["Rating"].ToString().Split(new Char[] { ',' })[1] + "'";
                    }
                    else
                    {
                        javaScript = javaScript + ",'0','0'";
                    }
                    
                }  
                
            }  
            else if (SPContext.Current.IsDesignTime)
            {
                Label lb = new Label();
                lb.Text = this.Title + " is in SharePoint Designer Mode";
                this.Controls.Add(lb);
                return null;
            }
            else
            {
                javaScript = javaScript + ",null,null" + ",null,null";

            }

            return javaScript;

        }
       
        /// <summary>
        /// <para>Gets the tool parts needed for include custom web part properties</para>
        /// </summary
        public override ToolPart[] GetToolParts()
        {
                ToolPart[] toolParts = base.GetToolParts();
                // The custom tool part is appended after the standard ones so the stock properties
                // appear first in the pane.
                ToolPart[] customToolParts = new ToolPart[toolParts.Length + 1];
                Array.Copy(toolParts, customToolParts, toolParts.Length);
                customToolParts[toolParts.Length] = new ContentRatingReviewCustomSettingsToolPart();
                return customToolParts;
         }

    }
}
