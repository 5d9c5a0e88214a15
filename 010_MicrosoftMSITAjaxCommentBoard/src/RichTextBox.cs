/*
 * Wraps a multiline TextBox in a div and, at pre-render, emits client script that turns that
 * textarea into a rich text editor. Text, Columns and Rows call EnsureChildControls and go
 * straight to the inner TextBox, while the sizing, Mode and EditSource settings are only stored in
 * fields and used when the script is formatted. OnPreRender reads the TextBox ClientID, so the
 * child controls must exist by then. Shared script and stylesheet tags go into the page header
 * once per page, and the conversion script is added once per instance.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    [ToolboxData("<{0}:RichTextBox runat=server></{0}:RichTextBox>"), DefaultProperty("Text")]
    public class RichTextBox : CompositeControl
    {
        /// <summary>
        /// Created only in CreateChildControls; every member that touches it calls
        /// EnsureChildControls first, so it is not null when used.
        /// </summary>
        TextBox _txtEditor;
        /// <summary>
        /// The settings from here down are not checked and are not copied to the TextBox; they
        /// reach the client only as arguments to the script written in OnPreRender, so a minimum
        /// larger than its maximum passes through unchanged.
        /// </summary>
        bool _fUseDynamicHeightSizing=false;
        int _iMaxHeightSize = 10;
        int _iMinHeightSize = 5;
        bool _fUseDynamicWidthSizing = false;
        int _iMaxWidthSize = 10;
        int _iMinWidthSize = 5;
        /// <summary>
        /// Backs the EditSource property and fills the {8} placeholder of the editor script.
        /// </summary>
        bool _fEnforceAccessibilityMode = false;
        string _strMode = "FullHtml";

        [
        Category("Appearance"),
        DefaultValue(""),
        Bindable(true),
        Localizable(true)
        ]
        public string Text
        {
            get
            {
                EnsureChildControls();
                return _txtEditor.Text;
            }
            set
            {
                EnsureChildControls();
                _txtEditor.Text = value;
            }
        }

        [DefaultValue(20),
        Localizable(true),
        Bindable(true),
        Category("Appearance")]
        public int Columns
        {
            get
            {
                EnsureChildControls();
                return _txtEditor.Columns;
            }
            set
            {
                EnsureChildControls();
                _txtEditor.Columns = value;
            }
        }

        [
        Localizable(true),
        Bindable(true),
        Category("Appearance"),
        DefaultValue(6)
        ]
        public int Rows
        {
            get
            {
                EnsureChildControls();
                return _txtEditor.Rows;
            }
            set
            {
                EnsureChildControls();
                _txtEditor.Rows = value;
            }
        }
        
        [
	    Category("Appearance"),
        Bindable(true),
        Localizable(true),
        DefaultValue(false)
        ]
        public bool UseDynamicHeightSizing
        {
            get
            {
                return _fUseDynamicHeightSizing;
            }
            set
            {
                _fUseDynamicHeightSizing = value;
            }

        }

        [
        Localizable(true),
        Category("Appearance"),
        Bindable(true),
        DefaultValue(10)
        ]
        public int MaxHeightSize
        {
            get
            {
                    return _iMaxHeightSize;
            }
            set
            {
                _iMaxHeightSize = value;
            }

        }

        [
	    Category("Appearance"),
        DefaultValue(5),
        Localizable(true),
        Bindable(true)
        ]
        public int MinHeightSize
        {
            get
            {
                    return _iMinHeightSize;
            }
            set
            {
                _iMinHeightSize = value;
            }

        }

        [
        Bindable(true),
        Localizable(true),
        Category("Appearance"),
	    DefaultValue(false)
        ]
        public bool UseDynamicWidthSizing
        {
            get
            {
                return _fUseDynamicWidthSizing;
            }
            set
            {
                _fUseDynamicWidthSizing = value;
            }

        }

        [
        Bindable(true),
	    Category("Appearance"),
	    DefaultValue(10),
        Localizable(true)
        ]
        public int MaxWidthSize
        {
            get
            {
                    return _iMaxWidthSize;
            }
            set
            {
                _iMaxWidthSize = value;
            }

        }

        [
        Localizable(true),
	    Category("Appearance"),
        DefaultValue(5),
        Bindable(true)
        ]
        public int MinWidthSize
        {
            get
            {
                    return _iMinWidthSize;
            }
            set
            {
                _iMinWidthSize = value;
            }

        }

        [
	    Category("Appearance"),
        DefaultValue(false),
        Bindable(true),
        Localizable(true)
        ]
        public bool EditSource
        {
            get
            {
                return _fEnforceAccessibilityMode;
            }
            set
            {
                _fEnforceAccessibilityMode = value;
            }

        }

        [
        Bindable(true),
        Localizable(true),
        DefaultValue("FullHtml"),
	    Category("Appearance")
        ]
        public string Mode
        {
            get
            {
                return _strMode;
            }
            set
            {

                _strMode = value;

            }

        }

        /// <summary>
        /// Renders the outer element as a div instead of the span a WebControl uses by default.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Several instances can share a page, so the header is scanned for the literal an
            // earlier instance added, and only the first instance adds the shared tags.
            // Page.Header must exist, which needs a head element with runat=server.
            bool fRegistered = false;
            foreach (Control ctl in Page.Header.Controls)
            {
                if (ctl.ID == "RichTextBoxScripts")
                {
                    fRegistered = true;
                }
            }

            if (!fRegistered)
            {
                Literal litScripts = new Literal();
                litScripts.ID = "RichTextBoxScripts";

                string strSiteInfo = Microsoft.SharePoint.SPContext.Current.Site.ServerRelativeUrl;
                // A root site collection reports "/", which would give "//_layouts/..."; clearing
                // it keeps paths rooted, while "/sites/team" gives
                // "/sites/team/_layouts/1033/core.js".
                if (strSiteInfo.Length == 1) strSiteInfo = string.Empty;

                StringBuilder strbScript = new StringBuilder();
                // The layouts paths name the 1033 folder directly, as does the "1033" argument in
                // the editor script below.
                strbScript.Append("<script type=\"text/javascript\" language=\"javascript\" src='" + strSiteInfo + "/_layouts/1033/core.js'></script>");
                strbScript.AppendLine();
                strbScript.Append("<script type=\"text/javascript\" language=\"javascript\" src='" + strSiteInfo + "/_layouts/1033/form.js'></script>");
                strbScript.AppendLine();
                strbScript.Append("<script type=\"text/javascript\" language=\"javascript\" src='"+strSiteInfo+"/scripts/AjaxCommentBoard.js'></script>");
                strbScript.AppendLine();
                strbScript.Append("<link rel=\"stylesheet\" type=\"text/css\" href='"+strSiteInfo+"/Style Library/en-us/Custom Styles/AjaxCommentBoard/CommentBoard.css'/>");
                strbScript.AppendLine();

                litScripts.Text = strbScript.ToString();
                Page.Header.Controls.Add(litScripts);
            }
            // This block is not deduplicated: each instance gets its own, tied to its own textarea
            // by ClientID.
            Literal litScript = new Literal();
            // The verbatim string goes through string.Format: doubled quotes become one quote, and
            // {{ and }} become literal braces, so only {0} to {8} are replaced. On IE5 or later
            // under Win32 with accessibility off, the textarea is converted to a rich editor;
            // otherwise a help link is written instead.
            litScript.Text = @"<script>
                      if (browseris.ie5up && browseris.win32 && !IsAccessibilityFeatureEnabled()) {{
                        RTE_ConvertTextAreaToRichEdit_CUSTOM(""{0}"", true, false, """", ""1033"", null, null, {1}, {2}, {3},""{4}"", ""\u002f"",null,null,null,null,{5},{6},{7},{8},null,null,null);
                      }}
                      else {{
                        document.write(""&nbsp;<br><SPAN class='ms-formdescription'><a href='javascript:HelpWindowKey(\""nsfullrichtext\"")'>Click for help about adding HTML formatting.</a></SPAN>&nbsp;<br>"");
                      }}
                    </script>";
            // {0} is the textarea ClientID, {1} to {3} are the height flag, max and min, {4} is
            // Mode, {5} to {7} are the width flag, max and min, and {8} is EditSource. Booleans
            // are lowercased because bool.ToString gives "True", which is not a JavaScript
            // literal.
            litScript.Text = string.Format(litScript.Text, _txtEditor.ClientID, UseDynamicHeightSizing.ToString().ToLower(), MaxHeightSize, MinHeightSize, Mode, UseDynamicWidthSizing.ToString().ToLower(), MaxWidthSize, MinWidthSize, EditSource.ToString().ToLower());
            // It is added after the TextBox, so it renders after the textarea inside the div, and
            // the element with that id already exists when the script runs.
            Controls.Add(litScript);
        }

        protected override void CreateChildControls()
        {

            base.CreateChildControls();

            _txtEditor = new TextBox();
            // A fixed ID works for several instances because CompositeControl is a naming
            // container and prefixes the ClientID with this control's own id.
            _txtEditor.ID = "__txtEditor__";
            _txtEditor.TextMode = TextBoxMode.MultiLine;
            _txtEditor.Columns = Columns;
            _txtEditor.Rows = Rows;
            _txtEditor.CssClass = "ms-long";
            _txtEditor.Attributes.Add("dir", "none");
            
            Controls.Add(_txtEditor);
        }


    }
}
