/*
 * Each filter maps the current request to a tracked list item, or returns null when it does not
 * apply.
 */
using Microsoft.SharePoint;

namespace Microsoft.MSIT.DownloadTracker.TrackingFilter
{
    interface IFilter
    {
        SPListItem GetListItem();
    }
}
