/*
 * One file entry as FileXml stores and serializes it, with FileSize kept as text.
 */
namespace Silverlight.FileUpload
{
	public class FileData
    {
		public string FileName { get; set; }
		public string FileSize { get; set; }
		public bool IsPrimary { get; set; }
		public FileType FileType { get; set; }
		public FileAction FileAction { get; set; }
    }
}
