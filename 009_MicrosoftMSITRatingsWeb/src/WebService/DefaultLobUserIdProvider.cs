using System.Web;
using Microsoft.MSIT.Ratings.Business;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    /// <summary>
    /// The LOB user id of the current request: the name of the user the web server authenticated,
    /// as the site's User Information List holds it.
    /// </summary>
    public class DefaultLobUserIdProvider : ILobUserIdProvider
    {
        public string LobUserId
        {
            get
            {
                return HttpContext.Current.User.Identity.Name;
            }
        }
    }
}
