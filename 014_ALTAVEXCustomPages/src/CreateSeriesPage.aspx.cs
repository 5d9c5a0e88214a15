/*
 * Builds a SharePoint layouts page that shows a new-item form for one content type of a document
 * library and, when confirmed, creates a series page in that library. On each request,
 * CreateChildControls calls WritePage, which reads the List and ContentTypeId query values and
 * fills the placeholder with HTML literals and one field control per shown field. The OK buttons
 * run CreateItem, which reads those controls back by their ID prefix. It copies a layout .aspx
 * from the root web's master page gallery into the folder named by RootFolder, using a name built
 * from the title, and then writes the field values onto the new item. Cancel and a successful save
 * both go through RedirectToSource, which only redirects to URLs on this server.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Microsoft.Security.Application;
using Microsoft.SharePoint.Utilities;

namespace ALTAVEX.CustomPages
{
    public class CreateSeriesPage : LayoutsPageBase
    {
        /// <summary>
        /// Prepended to each field's internal name to form its control ID; CreateItem relies on
        /// this prefix to tell field controls from literals in ph1 and to map each control back to
        /// its field.
        /// </summary>
        private const string ctrlPrefix = "tsc5282FBB87B8F44bfA1B81C2F65F616DE_";

        /// <summary>
        /// Receives the messages set by ThrowError and is cleared at the start of every
        /// CreateChildControls.
        /// </summary>
        protected Label lblError;
        protected PlaceHolder ph1;
        /// <summary>
        /// The page has two OK and two Cancel buttons, wired to the same two handlers.
        /// </summary>
        protected Button btnOkay1;
        protected Button btnOkay2;
        protected Button btnCancel1;
        protected Button btnCancel2;

        #region Properties
        /// <summary>
        /// the title displayed on the page
        /// </summary>
        protected string PageTitle
        {
            get
            {
                return "Create Series";
            }
        }

        /// <summary>
        /// Shows non-required fields.  Note: The title field is always shown on a create page
        /// </summary>
        protected bool ShowAllFields
        {
            get
            {
                // A missing or unparseable value yields false; "True" or "true" gives true, while
                // "yes" or "1" gives false.
                return Request.QueryString["ShowAllFields"] != null ? 
                    (bool.TryParse(Request.QueryString["ShowAllFields"], out bool result) ? result : false) : false;
            }
        }

        /// <summary>
        /// the document library ID.  Optional parameter.
        /// </summary>
        protected string List
        {
            get
            {
                // The value is URL-encoded and then URL-decoded, and an absent value becomes an
                // empty string; RetrieveList later requires it to parse as a Guid.
                return string.IsNullOrEmpty(Request.QueryString["List"]) == false ? 
                    HttpUtility.UrlDecode(AntiXss.UrlEncode(Request.QueryString["List"])) : "";
            }
        }

        /// <summary>
        /// the source to redirect to when submitted
        /// or cancelled
        /// </summary>
        protected string Source
        {
            get
            {
                // An explicit Source query value takes precedence over the RootFolder fallback.
                if (string.IsNullOrEmpty(Request.QueryString["Source"]) == false)
                {
                    return HttpUtility.UrlDecode(AntiXss.UrlEncode(Request.QueryString["Source"]));
                }

                string retVal = RootFolder;
                if (string.IsNullOrEmpty(retVal))
                {
                    return "~/";
                }

                // The RootFolder fallback has backslashes turned into slashes and a leading slash
                // added, so "Docs\Sub" becomes "/Docs/Sub".
                retVal = retVal.Replace("\\", "/");

                if (!retVal.StartsWith("/"))
                {
                    retVal = "/" + retVal;
                }

                return retVal;
            }
        }

        /// <summary>
        /// The root folder of the document library
        /// </summary>
        protected string RootFolder
        {
            get
            {
                // Used both as the redirect fallback in Source and as the folder path walked in
                // CreateItem.
                return string.IsNullOrEmpty(Request.QueryString["RootFolder"]) == false ?
                    HttpUtility.UrlDecode(AntiXss.UrlEncode(Request.QueryString["RootFolder"])) : "";
            }
        }

        /// <summary>
        /// the content type ID.  Optional parameter.
        /// </summary>
        protected string ContentTypeId
        {
            get
            {
                return string.IsNullOrEmpty(Request.QueryString["ContentTypeId"]) == false ?
                    HttpUtility.UrlDecode(AntiXss.UrlEncode(Request.QueryString["ContentTypeId"])) : "";
            }
        }
        #endregion

        #region Page Events
        /// <summary>
        /// The field treated as the title: it is rendered first, kept out of the general field
        /// loop, must have a value, and names the created file.
        /// </summary>
        Guid titleGuid = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");

        /// <summary>
        /// The form is rebuilt on every request before postback events fire, so the field controls
        /// exist again with the same IDs and pick up their posted values before the click handlers
        /// read them.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            lblError.Text = "";

            WritePage();

            btnOkay1.Click += new EventHandler(btnOkay_Click);
            btnOkay2.Click += new EventHandler(btnOkay_Click);
            btnCancel1.Click += new EventHandler(btnCancel_Click);
            btnCancel2.Click += new EventHandler(btnCancel_Click);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            RedirectToSource();
        }

        private void btnOkay_Click(object sender, EventArgs e)
        {
            CreateItem();
        }
        #endregion

        #region Logic
        /// <summary>
        /// redirects to the source
        /// </summary>
        protected void RedirectToSource()
        {
            string target = Source;
            // A non-local target falls back to the site root instead.
            Response.Redirect(IsLocalRedirectUrl(target) ? target : "~/");
        }

        /// <summary>
        /// true when the url points to this server (relative or same host)
        /// </summary>
        private bool IsLocalRedirectUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            string u = url.Trim().Replace('\\', '/');
            // Backslashes are normalized first, so both "//host" and "\\host" are rejected as
            // protocol-relative; tab, CR and LF also cause rejection.
            if (u.Length == 0 || u.StartsWith("//") || u.IndexOfAny(new char[] { '\t', '\r', '\n' }) >= 0)
            {
                return false;
            }

            Uri target;
            // Absolute URIs fail the relative parse and fall through to the check below; a
            // relative path such as "/Docs/Forms" is accepted here.
            if (Uri.TryCreate(u, UriKind.Relative, out target))
            {
                return true;
            }

            return Uri.TryCreate(u, UriKind.Absolute, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replace non-alphanumeric characters to make safe for file names
        /// </summary>
        protected string CreateSafeFileName(string f)
        {
            // Each character that is not a letter or digit becomes an underscore, so the length is
            // kept: "Q3 Report!" becomes "Q3_Report_". Null or empty input returns "".
            if (string.IsNullOrEmpty(f))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < f.Length; i++)
            {
                char ch = f[i];

                if (char.IsLetterOrDigit(ch))
                {
                    sb.Append(ch.ToString());
                }
                else
                {
                    sb.Append("_");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Saves the item and redirects to the source
        /// </summary>
        protected void CreateItem()
        {

            // Ensures ph1 holds the field controls before they are read; IsValid reflects the
            // page's validators.
            EnsureChildControls();

            if (!IsValid)
            {
                return;
            }

            // A list that is not a document library fails this cast; a null result passes through
            // and is reported below.
            SPDocumentLibrary myList = (SPDocumentLibrary)RetrieveList();

            if (myList == null)
            {
                ThrowError("Document Library Not Found: " + RootFolder + " (" + List + ")");
                return;
            }

            SPContentType ct = RetrieveContentType();

            if (ct == null)
            {
                ThrowError("Content Type Not Found: " + ContentTypeId);
                return;
            }

            SPFile aspxpage = null;

            try
            {
                // Searches the root web's master page gallery for the first file matching any of
                // the four accepted layout names, ignoring case. Any exception leaves aspxpage
                // null, and that case is reported just after.
                SPWeb rw = Web.Site.RootWeb;
                SPFolder fold = rw.Folders["_catalogs"].SubFolders["masterpage"];
                foreach (SPFile f in fold.Files)
                {
                    if (string.Equals(f.Name, "PSSSeriesLayoutPage.aspx", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(f.Name, "PSMSSeriesLayoutPage.aspx", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(f.Name, "ALTAVEXSeriesLayoutPage.aspx", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(f.Name, "ALTAVEX.SeriesLayoutPage.aspx", StringComparison.InvariantCultureIgnoreCase))
                    {
                        aspxpage = f;
                        break;
                    }
                }
            }
            catch { }

            if (aspxpage == null)
            {
                ThrowError("Could not find \"_catalogs/masterpage/PSSSeriesLayoutPage.aspx\", \"_catalogs/masterpage/PSMSSeriesLayoutPage.aspx\", \"_catalogs/masterpage/ALTAVEXSeriesLayoutPage.aspx\", or \"_catalogs/masterpage/ALTAVEX.SeriesLayoutPage.aspx\", please ensure that a valid layout file exists.");
                return;
            }
            
            // The layout file's bytes become the content of the new page.
            Byte[] SeriesLayoutText = aspxpage.OpenBinary();

            string strTitle = "";

            // First pass: this only looks for the title value. If the title field's control holds
            // null, it stops with an error before anything is written.
            foreach(System.Web.UI.Control ctrl in ph1.Controls)
            {
                if (ctrl.ID.StartsWith(ctrlPrefix))
                {
                    BaseFieldControl baseFCtrl = (BaseFieldControl)ctrl;
                    foreach (SPField field in ct.Fields)
                    {
                        if (string.Equals(ctrlPrefix + field.InternalName, ctrl.ID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (field.Id == this.titleGuid)
                            {
                                if (baseFCtrl.Value == null)
                                {
                                    ThrowError("Please supply a title.");
                                    return;
                                }
                                else
                                {
                                    strTitle = baseFCtrl.Value.ToString();
                                }
                            }
                        }
                    }
                }
            }

            // For example, the title "Q3 Report!" gives "Q3_Report_.aspx".
            string LayoutFileName = CreateSafeFileName(strTitle) + ".aspx";

            SPFolder fld = myList.RootFolder;
            // Segments from index 1 onward are looked up among the current folder's subfolders,
            // ignoring case. For "/Docs/Sub" the split is ["", "Docs", "Sub"], so "Docs" and then
            // "Sub" are searched. A segment with no match leaves fld unchanged, and the next
            // segment is searched from there.
            string[] ss = RootFolder.Split(new char[] { '/' });
            if (ss != null && ss.Length > 1)
            {
                for (int cnt = 1; cnt < ss.Length; cnt++)
                {
                    foreach (SPFolder fldsub in fld.SubFolders)
                    {
                        if (string.Equals(fldsub.Name, ss[cnt],StringComparison.InvariantCultureIgnoreCase))
                        {
                            fld = fldsub;
                            break;
                        }
                    }
                }
            }

            // An existing page of the same name is kept: the error is shown and nothing is created.
            SPFile newPage;
            try
            {
                // The overwrite flag is false, so an existing file raises SPException, whose
                // message is shown.
                newPage = fld.Files.Add((fld.Url + "/" + LayoutFileName), SeriesLayoutText, false);
            }
            catch (SPException ex)
            {
                ThrowError(ex.Message);
                return;
            }
            fld.Update();

            // The list item behind the new file is fetched by the file's UniqueId.
            SPListItem item = myList.Items[newPage.UniqueId];

            // The content type is set before the field values are copied.
            item["ContentTypeId"] = ct.Id;

            // Second pass: every matched control's value, including the title, is copied into the
            // item by field ID.
            foreach (System.Web.UI.Control ctrl in ph1.Controls)
            {
                if (ctrl.ID.StartsWith(ctrlPrefix))
                {
                    BaseFieldControl baseFCtrl = (BaseFieldControl)ctrl;
                    foreach (SPField field in ct.Fields)
                    {
                        if (string.Equals(ctrlPrefix + field.InternalName, ctrl.ID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            item[field.Id] = baseFCtrl.Value;
                            break;
                        }
                    }
                }
            }

            // A single Update saves the content type and all field values; only then does the page
            // redirect away.
            item.Update();

            RedirectToSource();
        }

        /// <summary>
        /// throws an error to ErrorLabel
        /// </summary>
        private void ThrowError(string Error)
        {
            // This only sets the label text and throws nothing, so each caller returns right after
            // calling it.
            lblError.Text = Error;
        }
        #endregion

        #region Functions and Subs
        /// <summary>
        /// Returns null for an empty or non-Guid List value; otherwise it searches the current
        /// web's lists linearly. Guid.Empty never matches.
        /// </summary>
        protected SPList RetrieveList()
        {
            if (string.IsNullOrEmpty(List) == true)
            {
                return null;
            }

            Guid ListId = Guid.Empty;

            if (string.IsNullOrEmpty(List) == false)
            {
                try
                {
                    ListId = new Guid(List);
                }

                catch 
                {
                    return null;
                }
            }

            foreach (SPList list in Web.Lists)
            {
                if (list.ID == ListId && ListId != Guid.Empty)
                {
                    return list;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the query value against the string form of each of the list's content type IDs,
        /// ignoring case.
        /// </summary>
        protected SPContentType RetrieveContentType()
        {
            if (string.IsNullOrEmpty(ContentTypeId) == true)
            {
                return null;
            }

            SPList myList = RetrieveList();

            foreach (SPContentType ct in myList.ContentTypes)
            {
                if (string.Equals(ct.Id.ToString(), ContentTypeId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ct;
                }
            }
            return null;
        }

        protected void Cls()
        {
            EnsureChildControls();
            // Empties the placeholder so the form is written from scratch.
            ph1.Controls.Clear();
        }

        protected void WriteLiteral(string s)
        {
            Literal l = new Literal();
            l.Text = s;
            // Each literal gets a fresh Guid as its ID; it will not start with ctrlPrefix, so
            // CreateItem skips it.
            l.ID = System.Guid.NewGuid().ToString();
            ph1.Controls.Add(l);
        }

        /// <summary>
        /// Writes one table row with the HTML-encoded field title on the left and the field's
        /// SharePoint rendering control in New mode on the right. The control's ID is the prefix
        /// plus the internal name, and view state stays on so posted values survive for CreateItem.
        /// </summary>
        protected void WriteField(SPField f)
        {
            //open tr
            WriteLiteral("<tr>");

            //Left side
            WriteLiteral("<td nowrap=\"true\" valign=\"top\" width=\"190px\" class=\"ms-formlabel\"><h3 class=\"ms-standardheader\"><nobr>");
            WriteLiteral(AntiXss.HtmlEncode(f.Title));
            //Close left side, open right side
            WriteLiteral("</nobr></h3></td><td valign=\"top\" class=\"ms-formbody\">");

            BaseFieldControl fldCtrl = f.FieldRenderingControl;
            fldCtrl.ID = ctrlPrefix + f.InternalName.ToString();
            fldCtrl.ControlMode = SPControlMode.New;
            fldCtrl.EnableViewState = true;

            ph1.Controls.Add(fldCtrl);

            WriteLiteral("</td>");

            //Close Right side
            //Close tr
            WriteLiteral("</tr>");
        }

        /// <summary>
        /// Used for the title field; a content type without that field throws here while the form
        /// is being built.
        /// </summary>
        protected void WriteField(Guid Id, SPFieldCollection fc)
        {
            foreach (SPField field in fc)
            {
                if (field.Id == Id)
                {
                    WriteField(field);
                    return;
                }
            }

            throw new Exception("Field not found: " + Id.ToString());
        }

        protected void WritePage()
        {
            Cls();

            SPList myList = RetrieveList();

            if (myList == null)
            {
                ThrowError("Document Library Not Found: " + RootFolder + " (" + List + ")");
                return;
            }

            SPContentType ct = RetrieveContentType();

            if (ct == null)
            {
                ThrowError("Content Type Not Found: " + ContentTypeId);
                return;
            }

            // Fields never rendered by the loop: the title, which is written separately first, and
            // two more fixed field IDs.
            List<Guid> ignoreFields = new List<Guid>();
            ignoreFields.Add(titleGuid);
            ignoreFields.Add(new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d"));
            ignoreFields.Add(new Guid("8553196d-ec8d-4564-9861-3dbe931050c8"));

            WriteLiteral("<table class=\"ms-formtable\" style=\"margin-top: 8px;\" border=0 cellpadding=0 id=\"formTbl\" cellspacing=0 width=100%>");

            WriteField(titleGuid, ct.Fields);
            
            bool showAllFields = this.ShowAllFields;

            foreach (SPField field in ct.Fields)
            {
                // A field is shown when it is editable, not hidden and not ignored, and either
                // ShowInNewForm is explicitly true, ShowAllFields is set, or the field is
                // required. A required field with ShowInNewForm false is still shown, while a
                // non-required field with ShowInNewForm unset appears only with ShowAllFields.
                if (((!field.ReadOnlyField) && (!field.Hidden) && (!ignoreFields.Contains(field.Id))) &&
                    (((field.ShowInNewForm.HasValue) && (field.ShowInNewForm.Value)) || (showAllFields) || (field.Required)))
                {
                    WriteField(field);
                }
            }

            WriteLiteral("</table>");
        }
        #endregion
    }
}
