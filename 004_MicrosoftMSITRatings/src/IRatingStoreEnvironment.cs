/*
 * Supplies what a rating store depends on: provider class and assembly names, a user property
 * provider, the site path and a RatingStore for each content source id.
 */
using Microsoft.MSIT.Ratings.Store;

namespace Microsoft.MSIT.Ratings
{
    public interface IRatingStoreEnvironment
    {
        string LobUserProviderClass { get; }

        string LobUserProviderAssemblyName { get; }
        IDecorateAccount UserPropertyProvider { get; }
        RatingStore GetRatingStore(string contentSourceId);
        string SitePath { get; }
    }
}
