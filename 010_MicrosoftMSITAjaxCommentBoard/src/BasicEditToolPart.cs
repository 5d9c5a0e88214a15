using System;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Reflection;
using Microsoft.MSIT.AjaxCommentBoard.Properties;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    /// <summary>
    /// Define Tool Part for a web part which has 2 way binding legacy properties,
    /// By using this tool part, a skin will be loaded. And apply 2 way binding on a legacy property.
    /// </summary>
    public class BasicEditToolPart : EditorPart
    {
        #region Private Fields

        /// <summary>
        /// The property on web part to set
        /// </summary>
        private string m_strPropertyToSet;

        /// <summary>
        /// The JS bind to basic edit button
        /// </summary>
        private string m_strBasicEditJS;

        /// <summary>
        /// The skin control
        /// </summary>
        private IToolpartSkin m_SkinControl;

        /// <summary>
        /// Specify skin path
        /// </summary>
        private string m_strSkinPath;

        /// <summary>
        /// If m_SkinControl implements IToolpartSkin, we will set its SkinTitle with m_strSkinTitle when ToolPart create control tree
        /// </summary>
        private string m_strSkinTitle;

        /// <summary>
        /// If m_SkinControl implements IToolpartSkin, we will set its ButtonTitle with m_strButtonTitle when ToolPart create control tree
        /// </summary>
        private string m_strButtonTitle;

        #endregion

        #region Members with Default Setting

        /// <summary>
        /// Specify which property we want to expose to outside world.
        /// </summary>
        public string PropertyToSet
        {
            get
            {
                return m_strPropertyToSet;
            }

            // Set only by the constructor. It names a public settable property of the edited web
            // part, found by reflection in ApplyChanges and SyncChanges.
            private set
            {
                m_strPropertyToSet = value;
            }
        }

        /// <summary>
        /// Specify a skin path to load, its default value is .ascx skin which implements IToolpartSkin
        /// </summary>
        private string SkinPath
        {
            get
            {
                // Only null falls back to the resource default; an empty string is kept as is.
                return null != m_strSkinPath ? m_strSkinPath : Resources.BasicEditToolPart_SkinPath;
            }

            set
            {
                m_strSkinPath = value;
            }
        }

        /// <summary>
        /// Defines skins' path
        /// </summary>
        private string ResourcePath
        {
            get
            {
                // The skin file name is appended after a slash, giving GetCTRLPath +
                // "Skins/AjaxCommentBoard/" + SkinPath.
                return Utility.GetCTRLPath(SPContext.Current) + "Skins/AjaxCommentBoard";
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The first ctor pass 1 member, sepcify the property to set
        /// </summary>
        /// <param name="propertyToSet">We need legacy property to set with ToolPart</param>
        public BasicEditToolPart(string propertyToSet)
            : this(propertyToSet, null, null)
        {
        }

        /// <summary>
        /// The second ctor pass 3 members, sepcify the property to set, the skin title and the button title
        /// </summary>
        /// <param name="propertyToSet">We need legacy property to set with ToolPart</param>
        public BasicEditToolPart(string propertyToSet, string skinTitle, string buttonTitle)
        {
            //We will change tool part title at design time with Title
            Title = Resources.BasicEditToolPart_ToolpartTitle;
            PropertyToSet = propertyToSet;
            // Null titles leave the skin's own default texts in effect, because the skin getters
            // fall back when their field is null.
            m_strSkinTitle = skinTitle;
            m_strButtonTitle = buttonTitle;
        }

        #endregion

        #region Control tree life cycle
        /// <summary>
        /// Make all of child controls will be created before OnLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            //We load the skin control in CreateChildControls
            EnsureChildControls();
        }


        /// <summary>
        /// Load skin control, set its SkinTitle and buttomTitle, build the JS which open a configuration dialog
        /// to handle the basic edit, put the skin control in this part.
        /// </summary>
        protected override void CreateChildControls()
        {
            //Load the skin control
            m_SkinControl = (IToolpartSkin)LoadClassResourceControl(this, ResourcePath + "/" + SkinPath);

            //If null skin control, no configurable property configurable
            if (null != m_SkinControl)
            {
                //Set the skin control with title user pass in
                m_SkinControl.SkinTitle = m_strSkinTitle;
                // Both titles must be set before the skin's Page_PreRender, where they are written
                // into its markup.
                m_SkinControl.ButtonTitle = m_strButtonTitle;

                //Add it in control tree
                Controls.Add(m_SkinControl.SkinControl);

                /* To connected the event to configuration button which on the skin control, we need a Tool Part JS
                 * we call it BasicEditJS , it will call CTP.js's function MsoSimpleFormToolpartBasicEdit, we need to
                 * pass in several params, Data of Form Web Part url, please note, this should be better to use webpart
                 * manager to get form web part actually, but the data of URL is same, so I just write in CTRL_TEMPLATE(12)/layouts as its default value.
                 * We pass out control (the textbox in skin which is hidden control) we will use it to store configuration.
                 * The third one is Error string, if user has any input invalid information, we can pass an error message to the dialog.
                 * By this way , the outer property "PropertyToSet" will bind to 2 way binding. When ToolPart open, we will call SyncChanges function,
                 * the JS will pass the old information to dialog, and the get information from dialog at OK time. regist the JS to this ToolPart.
                 */
                m_strBasicEditJS = @"
                <script src='/_layouts/1033/CTP.js'></script>
                <script type='text/javascript'>
                <!--    
                            function WP_DetectAndLaunchConfigurationEditor_" + ID + @"()
                            {
                                var hiddenField = document.getElementById('" + m_SkinControl.ConfigurationID + @"');
                                var webUrl = '" + SPHttpUtility.EcmaScriptStringLiteralEncode(SPHttpUtility.UrlPathEncode(SPUtility.GetServerRelativeUrlFromPrefixedUrl("/_layouts/zoombldr.aspx"), true)) +
                                                      "';\r\n                                MsoSimpleFormToolpartBasicEdit(webUrl, hiddenField, null);   \r\n                            }\r\n                // -->\r\n                </script>";
                // The script function name ends with this part's ID, and the skin builds its
                // onclick from its parent's ID, so the two match only while the skin stays a
                // direct child of this part. Each editor part therefore needs a distinct ID.
                if (!Page.ClientScript.IsClientScriptBlockRegistered(ID))
                {
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), ID, m_strBasicEditJS);
                }
            }
        }

        /// <summary>
        /// Called by Tool Page Container control at OK button click event, we set the configuration handled by skin control back to propertyToSet of WebPart.
        /// </summary>
        /// <returns>True if OK button click and we set configuration, false if no configuration changed and no reason to set the configuration back</returns>
        public override bool ApplyChanges()
        {
            //Get the WebPart
            WebPart wpActive = WebPartToEdit as WebPart;

            // PropertyToSet must name a public settable property of the web part type that accepts
            // a string, because the skin's Configuration is passed straight to SetValue.
            if (null != wpActive && null != m_SkinControl)
            {
                //Get the PropertyInfo which match the name we want to set.
                PropertyInfo pi = wpActive.GetType().GetProperty(PropertyToSet);

                //Set the configuration, the type is same , string, we can fetch the string via 1 way binding with Configuration property of skin control.
                pi.SetValue(wpActive, m_SkinControl.Configuration, null);
            }
            else
            {
                //Return false, otherwise the Tool Page Container will call SyncChanges(a unnecessary action)
                return false;
            }

            // True whenever a value was written, even if it equals the old one.
            return true;
        }

        /// <summary>
        /// Called by Tool Page Container control , we pass the configuration which web part hold to 
        /// skin control, don't lost the event before we call it at CreateChildControls, because skin control will set JS client side
        /// </summary>
        public override void SyncChanges()
        {
            WebPart wpActive = WebPartToEdit as WebPart;
            
            if (null != wpActive)
            {
                // Relies on CreateChildControls having loaded the skin, which OnInit forces
                // through EnsureChildControls.
                PropertyInfo pi = wpActive.GetType().GetProperty(PropertyToSet);

                // A null property value becomes an empty string; any other value is passed as its
                // ToString.
                m_SkinControl.Configuration = null == pi.GetValue(wpActive, null) ? string.Empty : pi.GetValue(wpActive, null).ToString();
            }
        }

        #endregion

        #region Load Skin from Layout Folder

        /// <summary>
        /// Load a skin(a custom control file with extention .ascx) from layouts folder , handling exception, if load control fail. returns null
        /// </summary>
        /// <param name="control">Parent control for resource config control</param>
        /// <param name="path">Resource path for control config file</param>
        /// <returns>Returns config control</returns>
        private Control LoadClassResourceControl(Control control, string path)
        {
            Control ctrlConfig = null;
            try
            {
                ctrlConfig = control.Page.LoadControl(GetResourcePath(control, path));
            }
            catch (ArgumentNullException nullEx)
            {
                // Only ArgumentNullException is caught. Its message is shown inside the parent
                // control and null is returned, which CreateChildControls treats as no skin. Other
                // exceptions propagate.
                control.Controls.Add(new LiteralControl(nullEx.Message));
            }
            return ctrlConfig;
        }

        /// <summary>
        /// Gets the relative path of the resource found in layout folder, it's conrresponding to custom webpart 
        /// subdir path at layouts. For example: something like /_layouts/wpresources/MSIT.Ratings/RatingsSetting.ascx
        /// </summary>
        /// <param name="control">Parent control for resource config control</param>
        /// <param name="path">Resource path for custom web part setting file</param>
        /// <returns>Returns relative layouts dir path for this custom webpart</returns>
        private static string GetResourcePath(Control control, string path)
        {
            //Gets the base url for wpresources
            Uri uriBase = new Uri(control.Page.Request.Url.GetLeftPart(UriPartial.Authority));
            Uri uriResourceDir = new Uri(uriBase, path.Substring(0, path.LastIndexOf(@"/", StringComparison.InvariantCultureIgnoreCase)) + @"/");
            string strResourceFile = path.Substring(path.LastIndexOf(@"/", StringComparison.InvariantCultureIgnoreCase) + 1);

            // Only the escaped, normalized path and query are returned; scheme and host are
            // dropped, e.g. "/_layouts/a/b.ascx".
            return new Uri(uriResourceDir, strResourceFile).PathAndQuery;
        }
        #endregion
    }
}
