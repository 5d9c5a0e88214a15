/*
 * Keeps the files on disk in step with list items that carry the attachment blob. After an item is
 * added or updated, a blob whose Processed flag is false has its uploaded files moved from a temp
 * folder named by the upload prefix into UPLOAD_FOLDER\web\list\itemId. Files the blob no longer
 * lists are deleted, and the blob is rewritten with final paths. When an item is being deleted,
 * its whole upload folder is removed. Every file operation runs elevated, and IsInsideFolder
 * confines each path to its expected root.
 */
using System;
using System.Web;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.MSIT.NetworkFileStore.Global;
using System.IO;
using Microsoft.MSIT.NetworkFileStore.CustomFields;
using System.Collections.Generic;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public class ItemEventReceiver : SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                // ListItem can be null for some events, which is why it is checked before use.
                SPListItem listItem = properties.ListItem;
                if (listItem != null)
                { 
                    if (listItem[Constants.NFS_XML_BLOB_COLUMN_NAME] != null)
                    {
                        // The files are only relative paths. Need fill in the rest to get the full url namely the uploadFolder path and the guid of the row
                        FileXml fileXml = FileXml.Deserialize(HttpUtility.HtmlDecode(listItem[Constants.NFS_XML_BLOB_COLUMN_NAME].ToString()));
                        // Turns the stored URL into a disk path:
                        // "/_layouts/NetworkFileStore/UploadFolder/w/l/5/" becomes UPLOAD_FOLDER
                        // followed by "\w\l\5\".
                        string destinationFolder = fileXml.ItemRelativeFolderUrl.Replace(Constants.UPLOAD_URL_PATH, Constants.UPLOAD_FOLDER).Replace('/', '\\');

                        SPSecurity.RunWithElevatedPrivileges(delegate ()
                        {
                            // We're going to delete the entire folder here instead of each file explicitly because there might be other file saved.
                            // For example... someone make a quick insert without saving the item and our process runs leaving residue that
                            // we'll never get to...
                            if (IsInsideFolder(Constants.UPLOAD_FOLDER, destinationFolder))
                            {
                                // Recursive, so any leftover files in the item's folder go too,
                                // not only the listed ones.
                                Directory.Delete(destinationFolder, true);
                            }
                        });
                    } 
                }
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }

            // Runs even after a failure here, so the deletion itself is not blocked.
            base.ItemDeleting(properties);
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            MoveUploadedFiles(properties);
            base.ItemUpdated(properties);
        }

        public override void ItemAdded(SPItemEventProperties properties)
        {
            MoveUploadedFiles(properties);
            base.ItemAdded(properties);
        }

        /// <summary>
        /// Does nothing unless the blob exists, is non-empty and is not yet Processed. The blob is
        /// marked Processed and saved first, then the files are moved, and the blob is saved again
        /// with the final paths.
        /// </summary>
        private static void MoveUploadedFiles(SPItemEventProperties properties)
        {
            string srcFolderName;
            string actualItemRowId;
            string siteId;
            string listId;

            try
            {
                SPListItem listItem = properties.ListItem;

                if (listItem != null)
                {
                    if (listItem[Constants.NFS_XML_BLOB_COLUMN_NAME] != null && !String.IsNullOrEmpty(listItem[Constants.NFS_XML_BLOB_COLUMN_NAME].ToString()))
                    {
                        FileXml fileXml = FileXml.Deserialize(HttpUtility.HtmlDecode(listItem[Constants.NFS_XML_BLOB_COLUMN_NAME].ToString()));

                        if (!fileXml.Processed)
                        {
                            // Saved before any file work, so the event raised by this Update finds
                            // Processed set and returns without moving anything.
                            fileXml.Processed = true;
                            // Must serialize here to prevent re-processing when event is triggered again from listItem.Update ();
                            listItem[Constants.NFS_XML_BLOB_COLUMN_NAME] = FileXml.Serialize(fileXml);                           
                            listItem.Update();

                            // The GUID set by the form control; the uploader saved the files under
                            // the temp path joined with this name.
                            srcFolderName = fileXml.UploadLocationPrefix; 
                            actualItemRowId = listItem.ID.ToString(); // get the actual unique id of the base/parent table of the list item.
                            // ItemRelativeFolderUrl is "webId/listId" here, as set in
                            // UploadFilesFieldControl.Dispose; fewer than two parts would throw
                            // and be logged below.
                            siteId = fileXml.ItemRelativeFolderUrl.Split('/')[0];
                            listId = fileXml.ItemRelativeFolderUrl.Split('/')[1];
                            // From now on the prefix and URL point at the item's own folder, so
                            // later displays and deletes find the files there.
                            fileXml.UploadLocationPrefix = actualItemRowId;
                            fileXml.ItemRelativeFolderUrl = string.Format("/_layouts/NetworkFileStore/UploadFolder/{0}/{1}/{2}/", siteId, listId, actualItemRowId);                       

                            var srcRootSaveFolder = Path.Combine(Path.GetTempPath(), srcFolderName);
                            var desRootSaveFolder = String.Format(Constants.UPLOAD_FOLDER + "\\{0}\\{1}\\{2}", siteId, listId, actualItemRowId);
                            // Checked once up front; if the temp source escapes the temp path, no
                            // file is moved and the temp folder is not deleted.
                            bool srcFolderInTemp = IsInsideFolder(Path.GetTempPath(), srcRootSaveFolder);

                            SPSecurity.RunWithElevatedPrivileges(delegate()
                            {
                                // Move the files read from the actual item columns to the real directory so we can access it later into the real directory
                                foreach (var f in fileXml.Files)
                                {
                                    // Computed for every file, but used below only for files
                                    // marked Save.
                                    var destinationFile = Path.Combine(desRootSaveFolder, f.FileName);

                                    // Save when all is good
                                    if (f.FileAction == FileAction.Save)
                                    {
                                        var srcTempFile = Path.Combine(srcRootSaveFolder, f.FileName);

                                        // Each file must stay inside both its source and
                                        // destination folders and must exist, so a name with ".."
                                        // or a missing upload is skipped.
                                        if (srcFolderInTemp &&
                                            IsInsideFolder(srcRootSaveFolder, srcTempFile) &&
                                            IsInsideFolder(desRootSaveFolder, destinationFile) &&
                                            File.Exists(srcTempFile))
                                        {
                                            Directory.CreateDirectory(desRootSaveFolder);

                                            // Any file already at the destination is deleted
                                            // first, because File.Move will not overwrite.
                                            File.Delete(destinationFile);
                                            File.Move(srcTempFile, destinationFile);
                                        }

                                        // Marked Saved even when the move was skipped, so it is
                                        // not tried again.
                                        f.FileAction = FileAction.Saved;
                                    }
                                }

                                // Delete all items in that folder no longer used
                                List<string> fileDeleteNames = new List<string>();
                                // Every file on disk that the blob does not list, compared by name
                                // ignoring case, is collected for deletion.
                                string[] destSavedFiles = Directory.Exists(desRootSaveFolder) ? Directory.GetFiles(desRootSaveFolder) : null;

                                if (destSavedFiles != null && destSavedFiles.Length > 0)
                                {
                                    bool allowDelete;
                                    foreach (var inUploadPathFile in destSavedFiles)
                                    {
                                        allowDelete = true;

                                        foreach (var fd in fileXml.Files)
                                        {
                                            if (string.Equals(Path.GetFileName(inUploadPathFile), fd.FileName, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                allowDelete = false;
                                                break;
                                            }
                                        }

                                        if (allowDelete) { fileDeleteNames.Add(inUploadPathFile); }
                                    }

                                    foreach (var fn in fileDeleteNames)
                                    {
                                        // fn is already a full path, and Path.Combine returns its
                                        // second argument unchanged when that argument is rooted.
                                        var fileToDeletePath = Path.Combine(desRootSaveFolder, fn);

                                        if (File.Exists(fileToDeletePath))
                                        {
                                            File.Delete(fileToDeletePath);
                                        }
                                    }
                                }

                                // The temp upload folder is removed after its files have been
                                // moved.
                                if (srcFolderInTemp && Directory.Exists(srcRootSaveFolder))
                                {
                                    Directory.Delete(srcRootSaveFolder, true);
                                }

                                if (fileXml.Files.Count > 0)
                                {
                                    listItem[Constants.NFS_XML_BLOB_COLUMN_NAME] = FileXml.Serialize(fileXml);
                                }
                                else
                                {
                                    // An empty file list clears the column, which
                                    // RenderFieldForDisplay shows as "No Attachment".
                                    listItem[Constants.NFS_XML_BLOB_COLUMN_NAME] = null;
                                }
                            });

                            // Reupdating to serialize the FileXml objects back to the SPListData thus the code must appear here
                            listItem.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Compares full paths ignoring case, with a separator added to the base. With base
        /// "C:\Up", "C:\Up\a\b.txt" is inside, while "C:\Upload\x" and "C:\Up" itself are not.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
