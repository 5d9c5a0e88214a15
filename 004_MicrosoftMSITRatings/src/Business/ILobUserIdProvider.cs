/*
 * Exposes one read-only string property, LobUserId, for implementers to supply.
 */
namespace Microsoft.MSIT.Ratings.Business
{
    public interface ILobUserIdProvider
    {
        string LobUserId { get; }
    }
}
