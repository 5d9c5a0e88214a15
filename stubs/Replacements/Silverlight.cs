// Small replacement for the ASP.NET Silverlight server control (System.Web.Silverlight, not served
// here): renders the plug-in's object tag for the XAP at Source with its InitParameters.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.SilverlightControls
{
    public class Silverlight : WebControl
    {
        public string Source { get; set; }
        public string InitParameters { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<object id=\"" + ClientID + "\" data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"" + Width + "\" height=\"" + Height + "\">");
            writer.Write("<param name=\"source\" value=\"" + HttpUtility.HtmlAttributeEncode(Source) + "\" />");
            writer.Write("<param name=\"initParams\" value=\"" + HttpUtility.HtmlAttributeEncode(InitParameters) + "\" />");
            writer.Write("</object>");
        }
    }
}
