using System.Web;
using System.Web.UI;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;


namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// This Web Part accepts comments from user and post it. It communicates
    /// with Discussion List Web Part using connections.It uses the ResultsWebpartId 
    /// to find the results control it nees to notify.It generates a javascript object.
    /// Note that in order to use the Anonymous feature, the features to be activated
    /// are:
    /// 1. Anonymous Account Login - (to be activated by the administrator).
    /// 2. Association, Group and Role Manager - Pre-Requisite for the same.
    /// A list called AjaxCommentBoardList is to be created with permissions set as
    /// "Contributor can edit only own items" and permission level for all users are
    /// set as "Contributor". And original author permissions are set as NONE.
    /// </summary>
    public class PostComments : System.Web.UI.WebControls.WebParts.WebPart
    {
        #region Members
        private string               _listName;
        private string               _resultsWebpartId;
        protected AjaxCommentPostControl _discussionPostctrl;
        /// <summary>
        /// Defaults to true until the property is set.
        /// </summary>
        private bool                 _showAnonymousCheckBox=true;
        private bool                 _anonymousCheckBoxDefaultValue;

        private string _warningTextAnonymousPosting;
        private string _warningTextNoAnonymousPosting;
        private string _anonymousJS;
        private string _identifierArgName;
        #endregion

        #region Public Members

        /// <summary>
        /// The Show Anonymous CheckBox property of the webpart, which is used to specify wehter 
        /// the user can post comments anonymously for other users not logged in. 
        /// The default value for this property is true.
        /// </summary>
        [WebDisplayName("Show Anonymous CheckBox")]
        [SPWebCategoryName("Custom Settings")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public bool ShowAnonymousCheckBox
        {
            get { return _showAnonymousCheckBox; }
            set { _showAnonymousCheckBox = value; }
        }

        /// <summary>
        /// The Anonymous CheckBox Default Value property of the webpart, 
        /// which is used to specify wehter the Anonymous checkbox should be 
        /// checked or not initially 
        /// </summary>
        [WebDisplayName("Anonymous CheckBox Default Value")]
        [SPWebCategoryName("Custom Settings")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public bool AnonymousCheckBoxDefaultValue
        {
            get { return _anonymousCheckBoxDefaultValue; }
            set { _anonymousCheckBoxDefaultValue = value; }
        }

        /// <summary>
        /// The WarningTextAnonymousPosting property of the webpart, 
        /// which is used to specify the Warning text to show for anonymous posting
        /// </summary>
        [WebDisplayName("Warning text to show for anonymous posting")]
        [SPWebCategoryName("Custom Settings")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string WarningTextAnonymousPosting
        {
            get { return _warningTextAnonymousPosting; }
            set { _warningTextAnonymousPosting = value; }
        }

        /// <summary>
        /// The WarningTextNoAnonymousPosting property of the webpart, 
        /// which is used to specify the Warning text
        /// to show for posting showing credentials
        /// </summary>
        [WebDisplayName("Warning text to show for posting showing credentials")]
        [SPWebCategoryName("Custom Settings")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string WarningTextNoAnonymousPosting
        {
            get { return _warningTextNoAnonymousPosting; }
            set { _warningTextNoAnonymousPosting = value; }
        }
        
        /// <summary>
        /// The list name property of the webpart, which is used to override the default list.
        /// </summary>
        [WebDisplayName("Enter to override default list")]
        [SPWebCategoryName("Custom Settings")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public string ListName
        {
            get { return _listName; }
            set { _listName = value; }
        }

        /// <summary>
        /// The results webpart id, used by the post webpart to auto-refresh on a post.
        /// </summary>
        public string ResultsWebpartId
        {
            get { return _resultsWebpartId; }
        }

        public string IdentifierArgumentName
        {
            get { return _identifierArgName; }
        }
        #endregion
        /// <summary>
        /// The client has a algorithm to check whether the user is 
        /// authenticated or anonymous, this method is used to check
        /// the algorithm that has been set up by the administrator.
        /// </summary>
        [ConnectionConsumer("DiscussionResultsControl")]
        public void GetDiscussionResultsControls(IAjaxCommentConnection getResultsControls)
        {
            // Values from the connected results web part replace whatever the ListName property
            // held. ResultsWebpartId, the anonymous script and the identifier name are set only
            // here.
            _resultsWebpartId = getResultsControls.ResultsWebpartId;
            _anonymousJS = getResultsControls.AnonymousJS;
            _listName = getResultsControls.ListName;
            _identifierArgName = getResultsControls.IdentifierArgumentName;
        }

        /// <summary>
        /// Method to create the child controls and generate the JS object which will
        /// be used by the client to post to the server.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The skin control must be of type AjaxCommentPostControl, or the cast throws. The
            // fixed ID "DiscussionPost" lets the child be found under this part.
            _discussionPostctrl = (AjaxCommentPostControl)this.Page.LoadControl(Utility.GetCTRLPath(SPContext.Current) + "Skins/AjaxCommentBoard/AjaxCommentPostControl.ascx");
            if (_discussionPostctrl != null)
            {
                _discussionPostctrl.ID = "DiscussionPost";
                this.Controls.Add(_discussionPostctrl);
            }

           // The anonymous script becomes the body of an anonymous function. With no script this
           // yields "function() {}".
           StringBuilder jsFunctionBuilder = new StringBuilder();
           jsFunctionBuilder.Append("function() {");
           jsFunctionBuilder.Append(this._anonymousJS);
           jsFunctionBuilder.Append("}");

           Literal scriptLiteral = new Literal();

           // Register JavaScript
           scriptLiteral.Text = string.Format("<script>\r\n" +
                                    "                            var Comment{0}=new AjaxCommentPostObject();\r\n" +
                                      "                                Comment{0}.InitPostWebpart('{1}','{2}','{3}','{0}','{4}');\r\n" +
                                      "                                Comment{0}.ReplaceAnonymous ={5}\r\n" +
                               "                        </script>"
                                 , this.ClientID
                                 , SPHttpUtility.EcmaScriptStringLiteralEncode(this.ListName)
                                 , SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.ServerRelativeUrl)
                                 , AnonymousCheckBoxDefaultValue
                                 , SPHttpUtility.EcmaScriptStringLiteralEncode(_resultsWebpartId)
                                 , jsFunctionBuilder.ToString()
                                 );


           // Added after the post control, so the script comes after the control's markup.
           this.Controls.Add(scriptLiteral);
        }
    }
}
