using System;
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

namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    /// <summary>
    /// <para>The web part intregateds the ContentRatingReview Web Part.</para>
    /// <para>This WebPart includes the combined skintype where both COntentRatingReview and ContentCommentReview (to type of WebParts and their corresponsing connections are rendered on a single page).</para>
    /// </summary>   
    [XmlRoot(Namespace = "Microsoft.MSIT.Ratings.Web.WebParts")]
    [ToolboxData("<{0}:RatingsCore runat=server></{0}:RatingsCore>")]
    public class ContentRatingReviewCombined : ContentRatingReviewBase  
    {
        
        protected override void OnInit(EventArgs e)
        {
            // The flag must be set before base.OnInit, because the base class and its tool part
            // read it while building the script and controls.
            _combineControls = true;
            base.OnInit(e);

        }
                
        
    }
}
