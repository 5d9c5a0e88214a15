/*
 * Builds a CAML clause from a URL query parameter, matching items whose configured lookup field
 * holds the integer id passed in that parameter. Without the parameter it returns a clause that
 * still parses; without its settings it returns INVALID_CAML.
 */
using System;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.ObviDor.ContentQueryProviders
{
    public class ISQueryStringUserCQP : ISContentQueryProvider
    {
        #region Content Query Provider

        protected string fieldName;
        protected string paramKey;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Nulls become "" so the checks in CAMLClause work before any property is set.
            if (fieldName == null)
                fieldName = string.Empty;
            if (paramKey == null)
                paramKey = string.Empty;

        }

        public override string CAMLClause
        {
            get
            {
                string temp = INVALID_CAML;               

                // If either setting is empty, the result stays INVALID_CAML, so CAMLQuery also
                // returns INVALID_CAML.
                if (!string.IsNullOrEmpty(paramKey) && !string.IsNullOrEmpty(fieldName))
                {
                    // Example: ParamKey "uid", FieldName "Author" and ?uid=12 give <Eq><FieldRef
                    // Name="Author" LookupId="TRUE" /><Value Type="Integer">12</Value></Eq>. The
                    // value is XML-escaped; the field name is inserted as configured.
                    if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[paramKey]))
                    {
                        StringBuilder clause = new StringBuilder();

                        clause.Append("<Eq>");

                        clause.Append("<FieldRef Name=\"");
                        clause.Append(fieldName);
                        clause.Append("\" LookupId=\"TRUE\" />");

                        clause.Append("<Value Type=\"Integer\">");
                        clause.Append(System.Security.SecurityElement.Escape(HttpContext.Current.Request.QueryString[paramKey]));
                        clause.Append("</Value>");

                        clause.Append("</Eq>");

                        temp = clause.ToString();
                    }
                    else
                        temp = "<Eq><FieldRef Name='ContentType' /><Value Type='Text'>ThereIsNoSuchContentTypeAtALL</Value></Eq>";
                }

                return temp;
            }
        }

        #endregion

        #region QueryString User CQP Properties

        [WebBrowsable(true), WebDisplayName("Field Name"), WebDescription("Name of the field you want to filter."), Personalizable(PersonalizationScope.Shared, true), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Content Query Provider")]
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        [WebBrowsable(true), WebDisplayName("Parameter Key"), WebDescription("Key of the parameter in the URL query string that you want to pick."), Personalizable(PersonalizationScope.Shared, true), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Content Query Provider")]
        public string ParamKey
        {
            get { return paramKey; }
            set { paramKey = value; }
        }

        #endregion
    }
}
