/*
 * Formats a size given in kilobytes as short text in bytes, KB, MB or GB; for example, 0.5 gives
 * "512 Bytes" and 2048 gives "2 MB".
 */
namespace Silverlight.FileUpload
{
	public static class ExtensionMethods
	{
		public static string ToFileSize(this double d)
		{
			if (d < 1)
			{
				// < 1kb
				double bytes = d * 1024;
				return bytes.ToString("# Bytes");
			}
			else if (d < 1024)
			{
				// < 1MB
				return d.ToString("# KB");
			}
			else if (d < 1048576)
			{
				return (d / 1024).ToString("#.# MB");
			}
			else
			{
				return (d / 1048576).ToString("#.# GB");
			}
		}
	}
}
