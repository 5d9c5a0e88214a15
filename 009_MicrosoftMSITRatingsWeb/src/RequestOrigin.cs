using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// The context a call is made in, either configuration or a request, for a list or a page.
    /// </summary>
    public enum RequestOrigin { ListConfiguration, PageConfiguration, PageRequest, ListRequest };  // in which context does this code execute
}
