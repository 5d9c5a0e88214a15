/*
 * Base web part for providers that supply a CAML clause. CAMLQuery puts the subclass's clause in
 * place of $CLAUSE$ in the configured template, and GetCAMLQuery offers the part itself as a
 * connection provider. When ShowClause is set, the part also shows the clause as encoded text.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.ObviDor.ContentQueryProviders
{
    /// <summary>
    /// Base class that serves as the foundation for all content query providers. 
    /// This class is the implement of IContentQueryConnection and IContentQueryClauseConnection 
    /// which defines the helper web parts' connection providers.
    /// </summary>
    public abstract class ISContentQueryProvider : WebPart, IContentQueryConnection, IContentQueryClauseConnection
    {
        #region Abstract Members

        /// <summary>
        /// Subclasses return INVALID_CAML when they cannot build a clause.
        /// </summary>
        public abstract string CAMLClause { get; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // A null template becomes "", so CAMLQuery can call Contains on it. This relies on
            // OnInit having run.
            if (camlTemplate == null)
                camlTemplate = string.Empty;
        }

        #endregion

        #region Content Query Provider

        [WebBrowsable(true), WebDisplayName("CAML Template"), WebDescription("A template for a CAML query."), Personalizable(PersonalizationScope.Shared, true), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Content Query Provider")]
        public string CamlTemplate
        {
            get { return camlTemplate; }
            set { camlTemplate = value; }
        }

        [WebBrowsable(true), WebDisplayName("Show CAML Clause"), WebDescription("Whether the CMAL clause is shown in the web part."), Personalizable(PersonalizationScope.Shared, true), Microsoft.SharePoint.WebPartPages.SPWebCategoryName("Content Query Provider")]
        public bool ShowClause
        {
            get { return showClause; }
            set { showClause = value; }
        }

        [ConnectionProvider("CAML Query", "CAML query generated combining the clause and the template")]
        public virtual IContentQueryConnection GetCAMLQuery()
        {
            return this;
        }

        public string CAMLQuery
        {
            // Example: template "<Where>$CLAUSE$</Where>" with clause "<Eq>…</Eq>" gives
            // "<Where><Eq>…</Eq></Where>". Every placeholder is replaced, and CAMLClause is
            // evaluated twice. Without a placeholder, or with an invalid clause, the result is
            // INVALID_CAML.
            get
            {
                if (camlTemplate.Contains("$CLAUSE$") && !CAMLClause.Equals(INVALID_CAML))
                    return camlTemplate.Replace("$CLAUSE$", CAMLClause);

                return INVALID_CAML;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (this.showClause)
            {
                Label clauseLabel = new Label();
                // Encoded so the CAML shows as text rather than being parsed as markup.
                clauseLabel.Text = HttpUtility.HtmlEncode(this.CAMLClause);
                this.Controls.Add(clauseLabel);
            }
        }

        #endregion

        /// <summary>
        /// Sentinel compared by exact string equality, so a subclass must return this very text to
        /// mark failure.
        /// </summary>
        public const string INVALID_CAML = "Invalid CAML";

        protected string camlTemplate;
        protected bool showClause;
    }
}
