/*
 * Holds the names, paths and file names shared across the feature: the blob column and hidden
 * field, the upload URL, the event log source, and the Silverlight package locations.
 */
using System.Web;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    class Constants
    {
        public const string NFS_XML_BLOB_COLUMN_NAME = "NFS Xml Blob";
        public const string NFS_XML_BLOB_HIDDEN_FIELD_ID = "nfsXmlBlobHiddenField";
        public const string GUID_SEPARATOR = "@";  
        public const string UPLOAD_URL_PATH = "/_layouts/NetworkFileStore/UploadFolder";
        public const string EVENT_LOG_SOURCE = "NetworkFileStore";

        public const string NFS_XAP_FILE_NAME = "Silverlight.FileUpload.xap";
        public const string NFS_XAP_FOLDER_NAME = "NetworkFileStoreResourceFiles";
        public const string NFS_XAP_URL_PATH_RELEASE = "/NetworkFileStoreResourceFiles/Silverlight.FileUpload.xap";
        public const string NFS_XAP_URL_PATH_DEBUG = "/_layouts/NetworkFileStore/Silverlight.FileUpload.xap";
        public const string NFS_XAP_FILE_LAST_TIME_MODIFIED_STRING = "XapFileTimeLastModified";

        /// <summary>
        /// Mapped once, when this type is first initialized, from HttpContext.Current, so first use
        /// must happen during a web request; elsewhere the initializer would fail.
        /// </summary>
        public static readonly string UPLOAD_FOLDER = HttpContext.Current.Server.MapPath(UPLOAD_URL_PATH);
    }
}
