/*
 * Requires implementers to expose a read-only string named WebPartId.
 */
namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    public interface IWebPartConnection
    {
        string WebPartId
        {
            get;
        }
    }
}
