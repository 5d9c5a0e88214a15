/*
 * Defines a URL-type list column that displays as an image and uses UploadFilesFieldControl as its
 * form control. When the column is added to a list, it creates the hidden note column that holds
 * the attachment XML and registers ItemEventReceiver for the ItemDeleting, ItemAdded and
 * ItemUpdated events. When the column is deleted, it removes that note column again. Setup
 * failures are logged through the environment's error logger instead of being thrown, and the base
 * SharePoint handler runs afterwards either way.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Diagnostics;
using Microsoft.MSIT.NetworkFileStore.Global;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.MSIT.NetworkFileStore.CustomFields
{
    public class UploadFilesFieldBase : SPFieldUrl
    {
        /// <summary>
        /// Holds the control built by the most recent FieldRenderingControl read; each read
        /// replaces it with a new instance.
        /// </summary>
        UploadFilesFieldControl _uploadFilesFieldControl;

        public UploadFilesFieldBase(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            // Image format makes the stored URL render as a picture; the form control sets that
            // URL to an attachment icon when the item has files.
            DisplayFormat = SPUrlFieldFormatType.Image;
        }

        public UploadFilesFieldBase(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            DisplayFormat = SPUrlFieldFormatType.Image;
        }

        public override  BaseFieldControl FieldRenderingControl
        {
            get
            {
                _uploadFilesFieldControl = new UploadFilesFieldControl(this);
                _uploadFilesFieldControl.FieldName = InternalName;
                return _uploadFilesFieldControl;
            }
        }     

        public override void OnAdded(SPAddFieldOptions op)
        {
            try
            {
                // The note column is created before the receivers are registered, because
                // ItemEventReceiver reads and writes that column on each event it handles.
                Microsoft.MSIT.NetworkFileStore.Global.Functions.AddXmlBlobColumn(ParentList);

                ParentList.EventReceivers.Add(SPEventReceiverType.ItemDeleting, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).Assembly.FullName, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).FullName);
                ParentList.EventReceivers.Add(SPEventReceiverType.ItemAdded, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).Assembly.FullName, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).FullName);
                ParentList.EventReceivers.Add(SPEventReceiverType.ItemUpdated, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).Assembly.FullName, typeof(Microsoft.MSIT.NetworkFileStore.Global.ItemEventReceiver).FullName); 
            }
            catch (Exception ex)
            {
                Microsoft.MSIT.NetworkFileStore.Global.EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }

            // Reached even when setup failed, because the exception is caught and only logged.
            base.OnAdded(op);
        }

        public override void OnDeleting()
        {
            try
            {               
                // RemoveXmlBlobColumn checks for the column first, so deleting a list that never
                // received it does not fail here.
                Microsoft.MSIT.NetworkFileStore.Global.Functions.RemoveXmlBlobColumn(ParentList);
            }
            catch (Exception ex)
            {
                Microsoft.MSIT.NetworkFileStore.Global.EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());               
            }

            base.OnDeleting();
        }    
    }
}
