/*
 * Returns the XML of a user account in a content source, defaulting to the current user. The path
 * gives the content source id and, as a second part, an optional user id. With one part, or more
 * than two, the current user's id set in the constructor stays in place.
 */
using System;
using System.Web;
using Microsoft.MSIT.Ratings.Business;
namespace Microsoft.MSIT.Ratings.Web.WebService
{
    internal class EntityUser: Entity
    {
        private string _lobUserId;
        private string _contentSourceId;

        public EntityUser(System.Web.HttpContext context) : base(context)
        {
            _lobUserId = Utility.LobUserIdProvider.LobUserId;
        }

        protected override string ProcessGetRequest()
        {
            string[] tokens = _extension.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            _contentSourceId = tokens[0];
            if (tokens.Length == 2)
            {
                _lobUserId = tokens[1];
            }
            if (string.IsNullOrEmpty(_lobUserId))
            {
                _lobUserId = Utility.LobUserIdProvider.LobUserId;
            }
            UserAccount user = new UserAccount(_contentSourceId, _lobUserId);
            return user.Xml; 
        }
    }
}
