/*
 * Renders and collects the attachments for an upload column. In new and edit forms it hosts a
 * Silverlight uploader and a hidden input seeded with a serialized FileXml that carries a fresh
 * GUID upload prefix. On postback the blob comes back in the __LASTFOCUS form field: PreRender
 * copies it into the hidden input, and Dispose writes it into the item's hidden note column with
 * Processed cleared, so that ItemEventReceiver later moves the files. In display mode it
 * deserializes that column and writes one link per file. Each stage logs exceptions instead of
 * throwing them.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts; 
using System.Xml.Serialization;
using System.IO; 
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.SilverlightControls;
using Microsoft.MSIT.NetworkFileStore.Global;

namespace Microsoft.MSIT.NetworkFileStore.CustomFields
{
    public class UploadFilesFieldControl : BaseFieldControl
	{
		private UploadFilesFieldBase _uploadFilesFieldBase;
        /// <summary>
        /// Created only in new and edit modes by CreateChildControls, and stays null in display
        /// mode.
        /// </summary>
        private HtmlInputHidden _htmlInputHiddenXmlBlob;
	    
        public UploadFilesFieldControl(UploadFilesFieldBase parentField)
		{
            this._uploadFilesFieldBase = parentField;
		}

		protected override void OnLoad(EventArgs e)
		{
            try
            {
                string uploadDirectory = Constants.UPLOAD_FOLDER;

                // The Silverlight control needs a ScriptManager on the page, so one is added when
                // the page has none.
                ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
                if (scriptManager == null)
                {
                    scriptManager = new ScriptManager();
                    this.Controls.Add(scriptManager);
                }

                if (ControlMode == SPControlMode.Display)
                {
                    // Appends to the field's title in display mode only.
                    this.Field.Title += " (Attachments)";
                }

                // The hidden input is added to the page, and the posted blob is copied into it, in
                // Page_PreRender.
                this.Page.PreRender += new EventHandler(Page_PreRender);
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }

            base.OnLoad(e);
		}

        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            try
            {
                // A null blob column means no files were ever saved for this item, which leads to
                // the "No Attachment" text.
                if (ListItem[Constants.NFS_XML_BLOB_COLUMN_NAME] != null)
                {
                    FileXml fileXml = FileXml.Deserialize(ListItem[Constants.NFS_XML_BLOB_COLUMN_NAME].ToString());
                    // The path runs web ID, list ID, then item ID, the same order
                    // ItemEventReceiver uses for the final folder.
                    string fileUrlPath = string.Format("/_layouts/NetworkFileStore/UploadFolder/{0}/{1}/{2}/", Web.ID.ToString(), ListId.ToString(), ListItem.ID.ToString());

                    foreach (FileData file in fileXml.Files)
                    {
                        if (file.FileType == FileType.Local)
                        {
                            output.Write("<a target='_blank' href='" + fileUrlPath + HttpUtility.HtmlEncode(file.FileName) + "?siteId=" + HttpUtility.UrlEncode(SPContext.Current.Site.ID.ToString()) + "'>" + HttpUtility.HtmlEncode(file.FileName) + "</a></br>");
                        }
                        else
                        {
                            // This is UNC link
                            if (file.FileName.ToLower().StartsWith("https:") || file.FileName.ToLower().StartsWith("http:"))
                            {
                                // http:// or https:// prefix exists
                                output.Write("<a target='_blank' href='" + HttpUtility.HtmlEncode(file.FileName) + "'>" + HttpUtility.HtmlEncode(file.FileName) + "</a></br>");
                            }
                            else
                            {
                                // http:// prefix not found, add it on display
                                output.Write("<a target='_blank' href='http://" + HttpUtility.HtmlEncode(file.FileName) + "'>" + HttpUtility.HtmlEncode(file.FileName) + "</a></br>");
                            }
                        }
                    } 
                }
                else
                {
                    // Written when the blob column is null; a blob with an empty file list writes
                    // nothing at all.
                    output.Write("No Attachment");
                }              
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }
        }

        protected override void CreateChildControls()
        {
            try
            {
                // The uploader and hidden input exist only on new and edit forms; display mode
                // goes through RenderFieldForDisplay.
                if (this.ControlMode == SPControlMode.New || this.ControlMode == SPControlMode.Edit)
                {
                    // We don't know the guid yet. Need to send something for the directory path
                    string projectedDestinationFolder = Constants.UPLOAD_FOLDER + "\\" + ListId.ToString() + "\\" + Web.ID.ToString() + "\\1234";

                    // Absolute URL of the handler page the Silverlight client posts file data to.
                    string uploadPage = string.Format("{0}/_layouts/NetworkFileStore/UploadHandler.aspx", SPContext.Current.Site.Url);

                    Silverlight silverlight = new Silverlight();
                    silverlight.ID = "SilverlightFileUploadXaml";

                    silverlight.Source = Functions.GetXapFileUrl();

                    silverlight.Width = 400;
                    silverlight.Height = 320;

                    // Only the length of the projected folder is sent, as a placeholder path. It
                    // is the length of UPLOAD_FOLDER plus 79: three backslashes, two 36-character
                    // GUIDs and the four characters "1234".
                    silverlight.InitParameters = string.Format("uploadPage={0},nfsXmlBlobHiddenFieldName={1},projectedDestinationFolderLength={2}", uploadPage, Constants.NFS_XML_BLOB_HIDDEN_FIELD_ID, projectedDestinationFolder.Length);

                    this.Controls.Add(silverlight);

                    _htmlInputHiddenXmlBlob = new HtmlInputHidden();
                    // The uploader is given this ID as nfsXmlBlobHiddenFieldName, so both sides
                    // agree on where the blob lives.
                    _htmlInputHiddenXmlBlob.ID = Constants.NFS_XML_BLOB_HIDDEN_FIELD_ID;

                    // For Edit operation, we need to re-generate a DestinationFolderRelative so the user can add files but ignore the old ones
                    if (ListItem[Constants.NFS_XML_BLOB_COLUMN_NAME] != null)
                    {
                        // The stored blob holds the item's existing files, so editing starts from
                        // the current attachment list.
                        FileXml fileXml = FileXml.Deserialize(ListItem[Constants.NFS_XML_BLOB_COLUMN_NAME].ToString());

                        // Create a new ItemRelativeFolderUrl so the previous attachments will be kept in the hidden input field as ignored...
                        fileXml.UploadLocationPrefix = Guid.NewGuid().ToString(); // not a real location, but we need a valid actual one because the destination folder is populated on the client before the file is uploaded

                        // The stored blob is HTML-encoded before it goes into the input value;
                        // Dispose and ItemEventReceiver HTML-decode before deserializing.
                        _htmlInputHiddenXmlBlob.Value = HttpUtility.HtmlEncode(FileXml.Serialize(fileXml));
                    }
                    else
                    {
                        // A new item gets a fresh GUID as its temporary upload prefix;
                        // ItemEventReceiver later looks for the uploaded files under the temp path
                        // joined with this prefix.
                        string uploadLocationPrefix = Guid.NewGuid().ToString();
                        FileXml fileXml = new FileXml(uploadLocationPrefix, string.Empty, false, string.Empty);

                        _htmlInputHiddenXmlBlob.Value = HttpUtility.HtmlEncode(FileXml.Serialize(fileXml));
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }

            base.CreateChildControls();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            try
            {
                // Null in display mode, so only forms with an uploader get the input.
                if (_htmlInputHiddenXmlBlob != null)
                {
                    // Added to the page's own control collection rather than to this control's
                    // children.
                    this.Page.Controls.Add(_htmlInputHiddenXmlBlob);
                }

                // We use the __LASTFOCUS hidden form field to store the value of our XmlBlob because this hidden form field is always submitted during form postback
                if (HttpContext.Current.Request.Form["__LASTFOCUS"] != null && !string.IsNullOrEmpty(HttpContext.Current.Request.Form["__LASTFOCUS"].ToString()))
                {
                    // Restores the last posted blob after a postback, so files already listed
                    // survive a re-render such as a failed validation.
                    _htmlInputHiddenXmlBlob.Value = HttpContext.Current.Request.Form["__LASTFOCUS"].ToString();
                }
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }
        }

        /// <summary>
        /// The item is saved here at the end of the control's life, after the form's own save has
        /// run.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // A first page load has nothing posted, so nothing is written.
                if (!Page.IsPostBack)
                {
                    return;
                }

                // Any invalid validator means the form was not accepted, and the posted blob is
                // left unsaved.
                if (Page.Validators != null)
                {
                    foreach (IValidator v in Page.Validators)
                    {
                        if (!v.IsValid)
                        {
                            return;
                        }
                    }
                }

                // After the postback check above, the middle test comes down to Page.IsValid. A
                // title is also required, along with a non-empty blob in __LASTFOCUS.
                if (!string.IsNullOrEmpty(this.ListItem.Title) && (!Page.IsPostBack || Page.IsValid) && HttpContext.Current.Request.Form["__LASTFOCUS"] != null && !string.IsNullOrEmpty(HttpContext.Current.Request.Form["__LASTFOCUS"].ToString()))
                {
                    // The client posts the blob HTML-encoded, so it is decoded before
                    // deserializing.
                    FileXml fileXml = FileXml.Deserialize(HttpUtility.HtmlDecode(HttpContext.Current.Request.Form["__LASTFOCUS"].ToString()));

                    // Clearing Processed marks the blob as pending so ItemEventReceiver moves the
                    // files on the next add or update event.
                    fileXml.Processed = false;

                    bool hasActiveFiles = false;
                    foreach (var f in fileXml.Files)
                    {
                        if (f.FileAction != FileAction.Delete) { hasActiveFiles = true; }
                    }

                    // The visible column value becomes the attachment icon when any file is not
                    // marked Delete, and stays empty when every file is, or when there are none.
                    ListItemFieldValue = hasActiveFiles ? "/_layouts/images/attach.gif" : "";

                    // We need the actual item Guid to move the files away from the temp location and put it in the real one
                    fileXml.ItemRelativeFolderUrl = string.Format("{0}/{1}", SPContext.Current.Web.ID.ToString(), SPContext.Current.ListId.ToString());

                    // The ItemRelativeFolderUrl set above is "webId/listId"; MoveUploadedFiles
                    // splits it on '/' into those two parts.
                    ListItem[Constants.NFS_XML_BLOB_COLUMN_NAME] = FileXml.Serialize(fileXml);

                    // This update raises ItemUpdated or ItemAdded, which moves the files out of
                    // the temp folder.
                    this.ListItem.Update();
                }
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }

            // Runs even when saving failed, since the exception is only logged.
            base.Dispose();
        }             
    }
}
