/*
 * Action codes and storage kinds recorded for each file entry.
 */
namespace Silverlight.FileUpload 
{
    public enum FileAction 
    {
        Save = 0,
        Delete = 1,
        Saved = 3
    };

    public enum FileType 
    {
        Local = 0,
        Reference = 1
    };
}
