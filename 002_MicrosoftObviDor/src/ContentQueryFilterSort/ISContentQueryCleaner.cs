/*
 * Renders one link whose href calls the client function cleanFilterSortQS with the chosen clean-up
 * type. The link text is the display message kept in FilterSortParam.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.ObviDor.ContentQueryFilterSort
{
    public class ISContentQueryCleaner : ISCBQFilterSortBase
    {
        public enum CleanUpType
        {
            Filter =0,
            Sort =1,
            All =2
        }

        /// <summary>
        /// {0} receives the CleanUpType name, not its number.
        /// </summary>
        private static string _js = "javascript:cleanFilterSortQS('{0}');";

        /// <summary>
        /// {0} is the javascript href and {1} the encoded message.
        /// </summary>
        private static string _html = "<div class=\"iscbq-cleaner\"><span class=\"iscbq-cleaner-txt\"><a href=\"{0}\">{1}</a></span></div>";

        private string _message;
        private CleanUpType _cleanType;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Literal cleanerWrap = new Literal();
            // The type goes to the script by enum name ("Filter", "Sort" or "All"), so renaming a
            // member changes what the script receives; the message is HTML-encoded.
            cleanerWrap.Text = string.Format(_html, string.Format(_js, CleanType.ToString()), HttpUtility.HtmlEncode(FilterSortParam));
            this.Controls.Add(cleanerWrap);            
        }

        /// <summary>
        /// Here the parameter string is only the display message, so it is returned unchanged.
        /// </summary>
        protected override string GetCurrentParamStr()
        {
            return FilterSortParam;
        }

        [WebBrowsable(true), WebDisplayName("Display Message"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Cleaner Properties"), WebDescription("Specify the display message for the cleaner"), Personalizable(PersonalizationScope.Shared, true)]
        public override string FilterSortParam
        {
            get
            {
                // If nothing was ever set, the default message is shown.
                if (string.IsNullOrEmpty(_message))
                    return DefaultCleanerMessage;
                else
                    return _message;
            }
            set
            {
                // A null value throws on Trim. A blank value stores the default message, so the
                // getter never returns an empty string.
                if (string.IsNullOrEmpty(value.Trim()))
                    _message = DefaultCleanerMessage;
                else
                    _message = value.Trim();
            }
        }

        [WebBrowsable(true), WebDisplayName("Clean Up Type"), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Cleaner Properties"), WebDescription("What kind of query string will be cleaned up"), Personalizable(PersonalizationScope.Shared, true)]
        public CleanUpType CleanType
        {
            // If never set, the type is Filter, the enum's zero value.
            get
            {
                return _cleanType;
            }
            set
            {
                _cleanType = value;
            }
        }
    }
}
