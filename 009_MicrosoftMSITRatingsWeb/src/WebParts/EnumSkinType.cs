/*
 * Names two skin kinds, Comment and Rating, as an internal enum.
 */
namespace Microsoft.MSIT.Ratings.Web.WebParts
{
    enum EnumSkinType { Comment, Rating }
}
