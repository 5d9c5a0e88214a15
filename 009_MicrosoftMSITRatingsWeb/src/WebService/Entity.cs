using System;
using System.Web;
using Microsoft.SharePoint;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    /// <summary>
    /// The base of the service's entities: hands a GET or a POST to the entity, with the part of the
    /// address after the entity's name and the request.
    /// </summary>
    public abstract class Entity : IEntity
    {
        protected HttpContext _context;
        protected string _extension;
        protected string _xml;

        protected Entity(HttpContext context)
        {
            _context = context;
            // As RatingsFieldHelper does for sub-webs, the web's path is taken out first, so the
            // entity's name is the fourth segment for every web.
            string url = context.Request.Url.ToString();
            string webUrl = SPContext.Current.Web.ServerRelativeUrl;
            if (webUrl != "/")
            {
                url = url.Replace(webUrl, String.Empty);
            }
            _extension = RatingsFieldHelper.SplitExtension(new Uri(url));
        }

        public string Process()
        {
            switch (_context.Request.HttpMethod)
            {
                case "GET":
                    return ProcessGetRequest();
                case "POST":
                    return ProcessPostRequest();
                default:
                    throw new MethodNotAllowedException(GlobalConstants.MethodNotAllowedExceptionMsg, 2000);
            }
        }

        protected virtual string ProcessGetRequest()
        {
            throw new MethodNotAllowedException(GlobalConstants.MethodNotAllowedExceptionMsg, 2000);
        }

        protected virtual string ProcessPostRequest()
        {
            throw new MethodNotAllowedException(GlobalConstants.MethodNotAllowedExceptionMsg, 2000);
        }
    }
}
