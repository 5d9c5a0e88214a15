// Stand-in for SharePoint's list forms (NewForm/EditForm/DispForm.aspx): _layouts/listform.aspx?List=
// {id}[&ID=n]&ControlMode=New|Edit|Display shows each field of the list through its FieldRenderingControl
// and saves the item on Save (Delete deletes it), as SharePoint's list form web part does.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public partial class ListFormPage : LayoutsPageBase
    {
        protected PlaceHolder Fields;
        private SPListItem item;
        private SPControlMode mode;

        protected override void OnInit(EventArgs e)
        {
            SPList list = SPContext.Current.List;
            mode = (SPControlMode)Enum.Parse(typeof(SPControlMode), Request.QueryString["ControlMode"] ?? "Display", true);
            item = mode == SPControlMode.New ? list.Items.Add() : SPContext.Current.ListItem;
            foreach (SPField field in list.Fields.Where(f => !f.Hidden && !f.ReadOnlyField && f.InternalName != "ContentType"))
            {
                bool? shown = mode == SPControlMode.New ? field.ShowInNewForm : mode == SPControlMode.Edit ? field.ShowInEditForm : field.ShowInDisplayForm;
                if (shown == false) continue;
                BaseFieldControl control = field.FieldRenderingControl;
                control.ID = "Field_" + field.InternalName;
                control.ControlMode = mode;
                control.ListItem = item;
                Fields.Controls.Add(new LiteralControl("<div class=\"ms-formlabel\">" + System.Web.HttpUtility.HtmlEncode(field.Title) + "</div>"));
                Fields.Controls.Add(control);
            }
            if (mode != SPControlMode.Display)
            {
                Button save = new Button { ID = "Save", Text = "Save" };
                save.Click += (sender, args) => Save();
                Fields.Controls.Add(save);
            }
            if (mode == SPControlMode.Edit)
            {
                Button delete = new Button { ID = "Delete", Text = "Delete" };
                delete.Click += (sender, args) => { item.Delete(); Response.Redirect(list.DefaultViewUrl, false); };
                Fields.Controls.Add(delete);
            }
            base.OnInit(e);
        }

        /// <summary>
        /// Unlike SharePoint's Save button, which checks the page's validators and then redirects
        /// to the Source URL or the list's default view, this saves every field control's value
        /// unchecked and leaves the browser on the form.
        /// </summary>
        private void Save()
        {
            foreach (BaseFieldControl control in Fields.Controls.OfType<BaseFieldControl>()) control.UpdateFieldValueInItem();
            item.Update();
        }
    }
}
