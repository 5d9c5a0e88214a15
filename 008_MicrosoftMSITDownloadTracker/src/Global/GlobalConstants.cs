/*
 * Names and values shared across the code: the tracker list and its columns, the count fields on
 * tracked lists, the ID separator and the network file store paths.
 */
namespace Microsoft.MSIT.DownloadTracker.Global
{
    /// <summary>
    /// Contains global constant values.
    /// </summary>
    public class GlobalConstants
    {
        public const string DT_TRACKER_LIST_NAME = "Download Tracker Lists Enabled";
        public const string DT_TRACKER_LIST_NAME_DESCRIPTION = "To store download tracker urls";
        public const string DT_TRACKER_LIST_NAME_COLUMN1 = "ListRootFolderServerRelativeUrl";
        public const string DT_TRACKER_LIST_NAME_COLUMN1_INTERNALNAME = "Title";
        public const string DT_TRACKER_LIST_NAME_COLUMN2 = "WebId@ListId";
        /// <summary>
        /// This is the internal name of the "WebId@ListId" column, where '@' is encoded as _x0040_.
        /// </summary>
        public const string DT_TRACKER_LIST_NAME_COLUMN2_INTERNALNAME = "WebId_x0040_ListId";
        public static string DT_CONFIG_LIST_NAME = "Download Tracker Configuration";
        public static string DT_CONFIGURATION_NAME = "DownloadTracker";
        public static string CONNECTION_STRING = "Data Source=<SERVER>;Initial Catalog=<DATABASE>;Integrated Security=True";
        public const string DT_TOTAL_DOWNLOADS_FIELDNAME = "Total Downloads";
        public const string DT_TOTAL_UNIQUE_DOWNLOADS_FIELDNAME = "Total Unique Downloads";
        public static string EVENT_LOG_SOURCE = "Download Tracker";
        /// <summary>
        /// Joins a web ID and a list ID into one tracker entry, which is split on '@' again during
        /// deactivation.
        /// </summary>
        public const string GUID_SEPARATOR = "@";
        /// <summary>
        /// Used both as the request path prefix that NetworkFileStore tests and as the base of
        /// cached network-file-store URLs.
        /// </summary>
        public const string NFS_UPLOAD_URL_PATH = "/_layouts/NetworkFileStore/UploadFolder";
        public const string NFS_XML_BLOB_COLUMN_NAME = "NFS Xml Blob";
        public static string DT_TRACKER_WEB_MOVED_EVENTRECEIVER_NAME = "Download Tracking Web Move Event Receiver";
    }
}
