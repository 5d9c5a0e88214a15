/*
 * Defines a number column that is shown only on display and view forms. When the column is added
 * to a list, it registers ItemEventReceiver for ItemDeleting on that list. The file also holds a
 * number control that keeps a reference to its field.
 */
using System.Web.UI.WebControls;
using Microsoft.MSIT.DownloadTracker.Global;
using Microsoft.MSIT.DownloadTracker.CustomFields;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.Data.SqlClient;
using System.Security.Permissions;
using Microsoft.MSIT.DownloadTracker.DataAccess;
using System.Reflection;
using System.Web;
using Microsoft.MSIT.DownloadTracker.Configuration;
using Microsoft.MSIT.DownloadTracker.ErrorHandling;
using Microsoft.MSIT.DownloadTracker.EventReceivers;

namespace Microsoft.MSIT.DownloadTracker.CustomFields
{
    public class TotalDownloadsField : SPFieldNumber
    {
        public TotalDownloadsField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            Init();
        }

        public TotalDownloadsField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            Init();
        }

        public override void OnAdded(SPAddFieldOptions op)
        {
            // Registers the receiver by assembly and type name, so deletes on this list call
            // ItemEventReceiver.ItemDeleting.
            ParentList.EventReceivers.Add(SPEventReceiverType.ItemDeleting, typeof(ItemEventReceiver).Assembly.FullName, typeof(ItemEventReceiver).FullName);
            base.OnAdded(op);
            // Update saves the field after base.OnAdded has run.
            this.Update();
        }
                
        /// <summary>
        /// Hides the field from the new and edit forms and from list settings, and shows it on
        /// display and view forms, so users never type the count in.
        /// </summary>
        private void Init()
        {
            this.ShowInEditForm = false;
            this.ShowInNewForm = false;
            this.ShowInViewForms = true;
            this.ShowInDisplayForm = true;
            this.ShowInListSettings = false;
        }

        public override void OnDeleting()
        {
            base.OnDeleting();
        }
    }

    public class TotalDownloadsFieldControl : NumberField
    {
        private TotalDownloadsField _field;

        public TotalDownloadsFieldControl(TotalDownloadsField parentField)
        {
            _field = parentField;
        }     
    }
}
