/*
 * Returns the shared SPEnvironment singleton as the program's IEnvironment.
 */
namespace Microsoft.MSIT.DownloadTracker.Global
{
    public static class EnvironmentFactory
    {
        public static IEnvironment GetEnvironment()
        {
            return SPEnvironment.Instance;
        }
    }
}
