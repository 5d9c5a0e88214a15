using System;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.MSIT.AjaxCommentBoard.Properties;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// This skin will be loaded by BasicEditToolPart
    /// </summary>
    public class BasicEditToolPartSkin : UserControl, IToolpartSkin, ISkin
    {
        #region Private Fields

        /// <summary>
        /// Title holder of this skin control
        /// </summary>
        protected HtmlGenericControl titleSpan;

        /// <summary>
        /// Hidden field which stores the configuration
        /// </summary>
        protected HtmlInputHidden tbConfiguration;

        /// <summary>
        /// Button which opens the configuration editor
        /// </summary>
        protected HtmlInputButton btnConfigurationEdit;

        /// <summary>
        /// Button title of this skin control
        /// </summary>
        private string m_strButtonTitle;

        /// <summary>
        /// Title of this skin control
        /// </summary>
        private string m_strTitle;

        #endregion

        #region IToolpartSkin Members
        /// <summary>
        /// Skin control returns itself
        /// </summary>
        public Control SkinControl
        {
            get
            {
                // Returns itself so the tool part can add this control to its own tree.
                return this;
            }
        }

        /// <summary>
        /// 1 way binding to textbox(hidden)'s value
        /// </summary>
        public string Configuration
        {
            get
            {
                // The hidden field's value comes back with the form post, so ApplyChanges reads
                // whatever the client-side editor wrote into it.
                return tbConfiguration.Value;
            }

            set
            {
                tbConfiguration.Value = value;
            }
        }

        /// <summary>
        /// Client ID string of textbox(hidden)
        /// </summary>
        public string ConfigurationID
        {
            get
            {
                // ClientID depends on the control's place in the tree. CreateChildControls adds
                // the skin before it reads this into the script.
                return tbConfiguration.ClientID;
            }
        }

        /// <summary>
        /// Skin title
        /// </summary>
        public string SkinTitle
        {
            get
            {
                // Only null falls back to the default text; an empty string is shown as empty.
                return null != m_strTitle ? m_strTitle : "To change the configuration, click Advanced Search Editor.";
            }

            set
            {
                m_strTitle = value;
            }
        }

        /// <summary>
        /// Button title
        /// </summary>
        public string ButtonTitle
        {
            get
            {
                return null != m_strButtonTitle ? m_strButtonTitle : "Advanced Search Editor...";
            }

            set
            {
                m_strButtonTitle = value;
            }
        }

        public string ButtonHandler
        {
            get
            {
                // Requires a parent. Parent is expected to be the BasicEditToolPart, whose ID
                // suffixes the script function it registers.
                return string.Format("WP_DetectAndLaunchConfigurationEditor_{0}()", Parent.ID);
            }
        }
        #endregion
        #region UI and event handler

        /// <summary>
        /// Set title and button property
        /// It is better to put this work stuff into Page_PreRender
        /// </summary>
        /// <param name="sender">object that cause event to be trigger</param>
        /// <param name="e">Event args</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            titleSpan.InnerText = SkinTitle;
            btnConfigurationEdit.Value = ButtonTitle;
            // Runs on every PreRender, so the handler always reflects the current parent ID.
            btnConfigurationEdit.Attributes.Add("onclick", ButtonHandler);
        }

        #endregion
    }
}
