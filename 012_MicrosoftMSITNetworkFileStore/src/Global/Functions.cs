/*
 * Collects helpers for the feature. Column helpers add and remove the hidden note column that
 * stores the attachment XML. Dispose helpers release SPWeb and SPSite objects unless they belong
 * to the current context. GetXapFileUrl builds the Silverlight package URL and caches it for an
 * hour. The file also defines an XML-serializable dictionary and the FileData record that
 * describes one attachment in the blob.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Linq;
using System.Web.Caching;
using Microsoft.MSIT.NetworkFileStore.ErrorHandling;

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    class Functions
    {
        public static void AddXmlBlobColumn(SPList list)
        {
            // The column is created under the NFS_XML_BLOB_COLUMN_NAME display name;
            // RemoveXmlBlobColumn and the readers all use that same name.
            SPField field = new SPField(list.Fields, "Note", Constants.NFS_XML_BLOB_COLUMN_NAME);

            // Every Show flag is off, so the column never appears in forms, views, settings or
            // version history, and is reached only through code.
            field.Type = SPFieldType.Note;
            field.ShowInEditForm = false;
            field.ShowInNewForm = false;
            field.ShowInViewForms = false;
            field.ShowInDisplayForm = false;
            field.ShowInListSettings = false;
            field.ShowInVersionHistory = false;
    
            list.Fields.Add(field);
        }

        public static void RemoveXmlBlobColumn(SPList list)
        {
            // Deleting a column the list does not have is skipped, so repeat calls are harmless.
            if (list.Fields.ContainsField(Constants.NFS_XML_BLOB_COLUMN_NAME))
            {
                list.Fields.Delete(Constants.NFS_XML_BLOB_COLUMN_NAME);
            }
        }

        public static void DisposeWeb(SPWeb web)
        {
            if (web != null)
            {
                // The context's own web belongs to SharePoint and must stay open for the rest of
                // the request; other webs, or any web when there is no context, are disposed.
                if ((SPContext.Current != null && !web.Equals(SPContext.Current.Web)) || SPContext.Current == null)
                {
                    web.Dispose();
                }
            }
        }

        public static void DisposeSite(SPSite site)
        {
            if (site != null)
            {
                // Same rule as DisposeWeb, applied to SPSite.
                if ((SPContext.Current != null && !site.Equals(SPContext.Current.Site)) || SPContext.Current == null)
                {
                    site.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the root-web-relative URL of the Silverlight package with a last-modified query
        /// string. The cache key is the same for every site, so within one application domain the
        /// first result is reused by all requests until it expires.
        /// </summary>
        internal static string GetXapFileUrl()
        {
            string xapFileUrl = null;
            string webRelativeUrl = null;
            SPSite site = null;
            SPWeb rootWeb = null;

            // check to see if it is already in the cache
            if (HttpContext.Current.Cache["XapFileUrl"] == null)
            {
                try
                {
                    string xapFileQueryString = string.Empty;

                    // Opened under the system account token so the root web's resource folder can
                    // be read regardless of the current user.
                    site = new SPSite(SPContext.Current.Site.Url, SPContext.Current.Site.SystemAccount.UserToken);

                    // We may be deployed to a site collection using root web app's web
                    rootWeb = site.RootWeb;

                    webRelativeUrl = rootWeb.ServerRelativeUrl;

                    // A root web at "/sites/a" gives
                    // "/sites/a/NetworkFileStoreResourceFiles/Silverlight.FileUpload.xap"; a root
                    // web at "/" gives the constant alone, which avoids a double slash.
                    if (!string.IsNullOrEmpty(webRelativeUrl) && webRelativeUrl != "/")
                    {
                        xapFileUrl = webRelativeUrl + Constants.NFS_XAP_URL_PATH_RELEASE;
                    }
                    else
                    {
                        xapFileUrl = Constants.NFS_XAP_URL_PATH_RELEASE;
                    }

                    // to bust the browser's cache
                    try
                    {
                        // The file's last-modified time becomes part of the URL, so a new upload
                        // of the package changes the URL and browsers fetch it again.
                        xapFileQueryString = "?" + Constants.NFS_XAP_FILE_LAST_TIME_MODIFIED_STRING + "=" + HttpContext.Current.Server.UrlEncode(rootWeb.Folders[Constants.NFS_XAP_FOLDER_NAME].Files[Constants.NFS_XAP_FILE_NAME].TimeLastModified.ToString());
                    }
                    catch (Exception ex)
                    {
                        // If the folder or file cannot be read, the error is logged and the URL is
                        // used without a query string.
                        EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, ex.ToString());
                    }

                    // Probably an update... last modified will be new so no harm to leave this in - it will force a reload from the source and not from browser cache
                    xapFileUrl += xapFileQueryString;

                    // now put it into the cache
                    HttpContext.Current.Cache.Add("XapFileUrl",
                               xapFileUrl,
                               null, // No dependencies since the value is never suppose to change unless a refresh occurs
                               DateTime.Now.AddHours(1d), // Set an absolute expiration date
                               System.Web.Caching.Cache.NoSlidingExpiration, // Ensure the cache is expired at the absolute expiration date
                               CacheItemPriority.Normal,
                               null); // No removal callback

                }
                finally 
                {
                    // No need to use this site anymore
                    Functions.DisposeWeb(rootWeb);
                    // Disposed in finally so the elevated site is released even when building the
                    // URL throws; the helpers leave context-owned objects alone.
                    Functions.DisposeSite(site);
                }
            }

            // Read back from the cache, so a freshly computed value and a cached one follow the
            // same path.
            xapFileUrl = HttpContext.Current.Cache["XapFileUrl"].ToString();

            return xapFileUrl;
        }  
    }

    /// <summary>
    /// A dictionary that XmlSerializer can handle, since Dictionary itself cannot be serialized
    /// that way. Each entry is written as item, key and value elements inside a root element, with
    /// keys and values serialized by their own XmlSerializer.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {

        }

        /// <summary>
        /// Fills the dictionary from XML text by running ReadXml over a reader created on that
        /// text.
        /// </summary>
        public SerializableDictionary(string xmlText)
        {
            StringReader stringReader = new StringReader(xmlText);

            XmlReaderSettings readerSettings = new XmlReaderSettings();            
            XmlReader reader = XmlReader.Create(stringReader, readerSettings);

            ReadXml(reader);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The first element read is an outer wrapper; when it is empty, the dictionary stays
            // empty.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            reader.MoveToContent();
            bool rootWasEmpty = reader.IsEmptyElement;
            // An empty root element also means no entries.
            reader.ReadStartElement("root");

            if (rootWasEmpty)
                return;

            // Reads item elements until the closing root tag; a duplicate key makes Add throw.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                // Closes the item element; MoveToContent then skips whitespace so the loop test
                // sees the next item or the closing tag.
                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the root element and its items; the outer dictionary element comes from
        /// whatever serializer calls this.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            writer.WriteStartElement("root");

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Produces an XML document string with a declaration followed by the root element from
        /// WriteXml.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            System.Xml.XmlWriter xmlDictionaryWriter = System.Xml.XmlWriter.Create(sb);

            xmlDictionaryWriter.WriteStartDocument ();
            this.WriteXml(xmlDictionaryWriter);
            xmlDictionaryWriter.Flush();
            xmlDictionaryWriter.Close();            

            return sb.ToString();
        }
    }

    /// <summary>
    /// One attachment in the blob: its name, size, primary flag, whether it is local or a link, and
    /// its pending action.
    /// </summary>
    public class FileData
    {
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public bool IsPrimary { get; set; }
        public FileType FileType { get; set; }
        public FileAction FileAction { get; set; }
    }
}
