/*
 * Holds the upload state that passes between this control and the host page as XML: three text
 * settings, a processed flag and the list of file entries. Serialize writes a FileXml root with
 * one child element per setting and a Files element that holds one File element per entry.
 * Deserialize reads that shape back. It falls back to empty text or false for any missing or
 * unreadable setting, but throws if Files or any File attribute is missing. Clone copies the
 * settings and builds a new list that refers to the same FileData objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Silverlight.FileUpload
{
	public class FileXml
	{
		public string UploadLocationPrefix { get; set; }
		public bool Processed { get; set; }
		public string ItemRelativeFolderUrl { get; set; }
        public string TotalFilesSizeInKb { get; set; }

		private List<FileData> files = new List<FileData>();
		public List<FileData> Files
		{
			get { return this.files; }
		}

		public FileXml()
		{
		}

        public FileXml(string uploadLocationPrefix, string itemRelativeFolderUrl, bool processed, string totalFilesSizeInKb)
		{
			this.UploadLocationPrefix = uploadLocationPrefix;
			this.Processed = processed;
			this.ItemRelativeFolderUrl = itemRelativeFolderUrl;
            this.TotalFilesSizeInKb = totalFilesSizeInKb;
		}

		public static string Serialize(FileXml fileXml)
		{
			var xFileXml = new XElement("FileXml",
					new XElement("UploadLocationPrefix", fileXml.UploadLocationPrefix),
					new XElement("Processed", fileXml.Processed),
					new XElement("ItemRelativeFolderUrl", fileXml.ItemRelativeFolderUrl),
                    new XElement("TotalFilesSizeInKb", fileXml.TotalFilesSizeInKb)
				);

			var xFiles = new XElement("Files");
			xFileXml.Add(xFiles);

			foreach (var f in fileXml.Files)
			{
				// The file name is stored as the element's text and the other fields as
				// attributes. The enums are written by name, and Deserialize parses those names
				// back while ignoring case.
				xFiles.Add(new XElement("File",
									new XAttribute("IsPrimary", f.IsPrimary),
									new XAttribute("FileType", f.FileType),
									new XAttribute("FileAction", f.FileAction),
									new XAttribute("FileSize", f.FileSize),
									new XText(f.FileName)));
			}

			var doc = new XDocument();
			doc.Add(xFileXml);

			// XDocument.ToString writes the XML without an XML declaration.
			return doc.ToString();
		}

		public static FileXml Deserialize(string fileXml)
		{
			var fileXmlData = new FileXml();
			var xFileXml = XDocument.Parse(fileXml);

			try
			{
				// Element returns null when the element is missing, so reading .Value throws and
				// the catch block supplies the default.
				fileXmlData.UploadLocationPrefix = xFileXml.Root.Element("UploadLocationPrefix").Value;
			}
			catch
			{
				fileXmlData.UploadLocationPrefix = String.Empty;
			}

			try
			{
				fileXmlData.Processed = Convert.ToBoolean(xFileXml.Root.Element("Processed").Value);
			}
			catch
			{
				fileXmlData.Processed = false;
			}

			try
			{
				fileXmlData.ItemRelativeFolderUrl = xFileXml.Root.Element("ItemRelativeFolderUrl").Value;
			}
			catch
			{
				fileXmlData.ItemRelativeFolderUrl = String.Empty;
			}

            try
            {
                fileXmlData.TotalFilesSizeInKb = xFileXml.Root.Element("TotalFilesSizeInKb").Value;
            }
            catch
            {
                fileXmlData.TotalFilesSizeInKb = String.Empty;
            }

			var xFiles = xFileXml.Root.Element("Files").Elements("File");
			FileData fileData;
			foreach (var xFile in xFiles)
			{
				fileData = new FileData();
				fileData.IsPrimary = Convert.ToBoolean(xFile.Attribute("IsPrimary").Value);
                fileData.FileType = (FileType)Enum.Parse(typeof(FileType), xFile.Attribute("FileType").Value, true);
                fileData.FileAction = (FileAction)Enum.Parse(typeof(FileAction), xFile.Attribute("FileAction").Value, true);
				fileData.FileSize = xFile.Attribute("FileSize").Value;
				// The element's Value is its whole text content, which is the file name that
				// Serialize wrote.
				fileData.FileName = xFile.Value;
				fileXmlData.Files.Add(fileData);
			}

			return fileXmlData;
		}

		public FileXml Clone()
		{
			// ToList makes a new list, so adding or removing entries in the clone leaves this list
			// unchanged. Changing a field of a shared entry still affects both.
			return new FileXml()
			{
				UploadLocationPrefix = this.UploadLocationPrefix,
				Processed = this.Processed,
                TotalFilesSizeInKb = this.TotalFilesSizeInKb,
                ItemRelativeFolderUrl = this.ItemRelativeFolderUrl,
				files = files.ToList()
			};
		}
	}
}
