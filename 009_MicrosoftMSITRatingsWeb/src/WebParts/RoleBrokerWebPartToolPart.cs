/*
 * Lets a page editor edit two string lists of the selected RoleBrokerWebPart as multi-line text
 * boxes, one entry a line. CreateChildControls builds the boxes and fills them through
 * SyncChanges, which joins each list with newlines and shows a null list as an empty box.
 * ApplyChanges splits the text back into trimmed lines and assigns new lists to the web part. Both
 * call EnsureChildControls first, so either finds the boxes created.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    /// <summary>
    /// Edits the role broker's two lists, one entry a line: the IDs of the page's web parts it
    /// shows only to group members, and the names of those groups.
    /// </summary>
    class RoleBrokerWebPartToolPart : ToolPart
    {
        private TextBox _pageWebParts;
        private TextBox _administrationGroups;

        public RoleBrokerWebPartToolPart()
        {
            this.Title = "Role Broker";
        }

        private RoleBrokerWebPart RoleBroker
        {
            get { return ParentToolPane.SelectedWebPart as RoleBrokerWebPart; }
        }

        protected override void CreateChildControls()
        {
            _pageWebParts = new TextBox { ID = "PageWebParts", TextMode = TextBoxMode.MultiLine, Rows = 4 };
            _administrationGroups = new TextBox { ID = "AdministrationGroups", TextMode = TextBoxMode.MultiLine, Rows = 4 };
            this.Controls.Add(new LiteralControl("<div>Web parts (IDs, one a line)</div>"));
            this.Controls.Add(_pageWebParts);
            this.Controls.Add(new LiteralControl("<div>Groups that see them (one a line)</div>"));
            this.Controls.Add(_administrationGroups);
            SyncChanges();
        }

        public override void ApplyChanges()
        {
            EnsureChildControls();
            RoleBroker.PageWebPartCollection = Lines(_pageWebParts.Text);
            RoleBroker.AdministrationGroupCollection = Lines(_administrationGroups.Text);
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            _pageWebParts.Text = string.Join(Environment.NewLine, (RoleBroker.PageWebPartCollection ?? new List<string>()).ToArray());
            _administrationGroups.Text = string.Join(Environment.NewLine, (RoleBroker.AdministrationGroupCollection ?? new List<string>()).ToArray());
        }

        private static List<string> Lines(string text)
        {
            List<string> lines = new List<string>();
            // Splitting on both '\r' and '\n' and dropping empty entries keeps a Windows line
            // break from adding an empty item, but trimming comes after, so "a\r\n  \r\nb" gives
            // "a", "" and "b".
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                lines.Add(line.Trim());
            }
            return lines;
        }
    }
}
