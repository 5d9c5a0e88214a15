/*
 * Converts an upload description (a location prefix, a processed flag, a folder URL, a total size
 * and a list of files) to and from an XML string. Serialize writes the header values as elements,
 * then a Files element with one File element per entry, carrying the flags and size as attributes
 * and the name as text. Deserialize reads that shape back into a fresh instance. Missing header
 * elements fall back to empty strings or false, but the file list is read strictly, so a malformed
 * entry throws. Clone gives a copy whose file list can be changed on its own.
 */
#region Using Directives

using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public class FileXml
    {

        public string UploadLocationPrefix { get; set; }
        public bool Processed { get; set; }
        public string ItemRelativeFolderUrl { get; set; }
        public string TotalFilesSizeInKb { get; set; }
        /// <summary>
        /// Backing list for Files: it starts empty and has no setter, so callers add entries
        /// through the getter, and only Clone replaces it.
        /// </summary>
        List<FileData> files = new List<FileData>();
        public List<FileData> Files
        {
            get
            {
                return files;
            }
        }

        public FileXml()
        {
        }

        /// <summary>
        /// Sets only the header values; the file list starts empty and is filled through Files.
        /// </summary>
        public FileXml(string uploadLocationPrefix, string itemRelativeFolderUrl, bool processed, string totalFilesSizeInKb)
        {
            this.UploadLocationPrefix = uploadLocationPrefix;
            this.Processed = processed;
            this.ItemRelativeFolderUrl = itemRelativeFolderUrl;
            this.TotalFilesSizeInKb = totalFilesSizeInKb;
        }

        /// <summary>
        /// Enum values are written by name, so a reference file gets FileType="Reference", and
        /// booleans as true or false; Deserialize parses both back case-insensitively.
        /// </summary>
        public static string Serialize(FileXml fileXml)
        {
            XElement xmlRoot = new XElement("FileXml", 
                new XElement("UploadLocationPrefix", fileXml.UploadLocationPrefix),
                new XElement("Processed", fileXml.Processed),
                new XElement("ItemRelativeFolderUrl", fileXml.ItemRelativeFolderUrl),
                new XElement("TotalFilesSizeInKb", fileXml.TotalFilesSizeInKb)
            );

            XElement xmlFiles = new XElement("Files");
            xmlRoot.Add(xmlFiles);

            foreach (FileData file in fileXml.Files)
            {
                xmlFiles.Add(
                    new XElement("File",
                        new XAttribute("IsPrimary", file.IsPrimary),
                        new XAttribute("FileType", file.FileType),
                        new XAttribute("FileAction", file.FileAction),
                        new XAttribute("FileSize", file.FileSize),
                        new XText(file.FileName)
                    )
                );                
            }

            XDocument doc = new XDocument();
            doc.Add(xmlRoot);
            return doc.ToString();
        }

        public static FileXml Deserialize(string fileXml)
        {
            FileXml fileXmlObj = new FileXml();
            // Parsing sits outside any try, so text that is not well-formed XML throws to the
            // caller.
            XDocument doc = XDocument.Parse(fileXml);
            


            try
            {
                fileXmlObj.UploadLocationPrefix = doc.Root.Element("UploadLocationPrefix").Value;
            }
            catch
            {
                fileXmlObj.UploadLocationPrefix = string.Empty;
            }

            // A missing element, or a value other than true or false, leaves Processed false.
            try
            {
                fileXmlObj.Processed = bool.Parse(doc.Root.Element("Processed").Value);
            }
            catch
            {
                fileXmlObj.Processed = false;
            }

            try
            {
                fileXmlObj.ItemRelativeFolderUrl = doc.Root.Element("ItemRelativeFolderUrl").Value;
            }
            catch
            {
                fileXmlObj.ItemRelativeFolderUrl = string.Empty;
            }

            try
            {
                fileXmlObj.TotalFilesSizeInKb = doc.Root.Element("TotalFilesSizeInKb").Value;
            }
            catch
            {
                // backward compatiable with old XmlData
                fileXmlObj.TotalFilesSizeInKb = string.Empty;
            }

            // Unlike the header reads, these are unguarded: a missing Files element, a missing
            // attribute or an unknown enum name throws, and no partial object is returned.
            foreach (XElement el in doc.Root.Element("Files").Elements("File"))
            {
                FileData fd = new FileData();

                fd.IsPrimary = bool.Parse(el.Attribute("IsPrimary").Value);
                fd.FileType = (FileType)Enum.Parse(typeof(FileType), el.Attribute("FileType").Value, true);
                fd.FileAction = (FileAction)Enum.Parse(typeof(FileAction), el.Attribute("FileAction").Value, true);
                fd.FileSize = el.Attribute("FileSize").Value;
                fd.FileName = el.Value;

                fileXmlObj.Files.Add(fd);
            }

            return fileXmlObj;
        }

        public FileXml Clone()
        {   
            FileXml xmlClone = new FileXml();
            xmlClone.UploadLocationPrefix = this.UploadLocationPrefix;
            xmlClone.Processed = this.Processed;
            xmlClone.TotalFilesSizeInKb = this.TotalFilesSizeInKb;
            xmlClone.ItemRelativeFolderUrl = this.ItemRelativeFolderUrl;
            // ToList gives the clone its own list, so adding or removing files on one object
            // leaves the other's list unchanged; the entries are carried over as they are.
            xmlClone.files = this.files.ToList();
            
            return xmlClone;
        }

    }

}
