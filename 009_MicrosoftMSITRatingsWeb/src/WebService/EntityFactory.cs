/*
 * Maps a lower-case entity name taken from the service URL to the entity that handles it, passing
 * the HTTP context through. Any other name yields null.
 */
using System.Web;
namespace Microsoft.MSIT.Ratings.Web.WebService
{
    public static class EntityFactory
    {
        public static IEntity GetEntity(string name, HttpContext context)
        {
            IEntity returnValue = null;

            // The match is ordinal and case-sensitive; HttpHandler lower-cases the name before
            // calling.
            switch (name)
            {
                case "rateditems":
                    returnValue = new EntityRatedItems(context);
                    break;
                case "users":
                    returnValue = new EntityUser(context);
                    break;
                case "config":
                    returnValue = new EntityConfigs(context);
                    break;
                case "skins":
                    returnValue = new EntitySkins(context);
                    break;
                default:
                    break;
            }

            return returnValue;
        }
    }
}
