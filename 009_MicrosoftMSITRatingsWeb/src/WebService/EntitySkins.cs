/*
 * Serves skin markup by fetching the file that the request path names under the skins folder and
 * wrapping it as XML. The path is first decoded and checked for '..' segments. A rejected path
 * raises the same bad-address exception that HttpHandler answers with 400.
 */
using System;
using System.Web.UI;
using Microsoft.JScript;
using Microsoft.SharePoint;
using Microsoft.MSIT.AjaxCommentBoard;
using Microsoft.MSIT.Ratings.Business;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    public class EntitySkins : Entity
    {
        public EntitySkins(System.Web.HttpContext context) : base(context)
        {
        }

        protected override string ProcessGetRequest()
        {
            if (!IsWithinSkinsPath(_extension))
            {
                throw new MalformedServiceCallException(GlobalConstants.BadAddressError, 3000);
            }
            string skinPath = GlobalConstants.SkinsPath + _extension;
            return GetRatingControlXml(skinPath);
        }

        private static bool IsWithinSkinsPath(string extension)
        {
            // Checking the decoded text also catches encoded forms: '/Raters/%2E%2E/x' decodes to
            // '/Raters/../x' and is rejected, and both '/' and '\' count as separators.
            string decoded = Uri.UnescapeDataString(extension);
            foreach (string segment in decoded.Split('/', '\\'))
            {
                if (segment.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the string representation of the skin at the passed in path.
        /// </summary>
        /// <param name="skinPath">Path of the skin to be serialized as a string.</param>
        /// <returns>String representation of the skin wrapped in a Skin element.</returns>
        public static string GetRatingControlXml(string skinPath)
        {
            // The fetched response text goes inside a CDATA section, so its markup is not parsed
            // as part of the Skin element.
            string skinXml = "<Skin><html><![CDATA[";
            skinXml += RatingsFieldHelper.GetWebResponse(skinPath);
            skinXml += "]]></html></Skin>";
            return skinXml;
        }
        public static string GetRatingControlEscaped(string skinPath)
        {
            return GlobalObject.escape(GetRatingControl(skinPath));
        }
        public static string GetRatingControl(string skinPath)
        {
            Control control = RatingsFieldHelper.LoadControl(skinPath);
            return RatingsFieldHelper.GetRenderedControl(control);
        }
    }
}
