/*
 * Named values for a file's kind and its action, with fixed integers so stored numbers stay
 * stable.
 */
namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public enum FileType
    {
        Local = 0,
        Reference = 1
    };

    public enum FileAction
    {
        Save = 0,
        Delete = 1,
        Saved = 3
    }

   
}
