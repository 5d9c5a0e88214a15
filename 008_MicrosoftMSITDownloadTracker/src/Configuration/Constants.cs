/*
 * Holds the names shared by the configuration code: the default list title, the internal names of
 * its Title, Key and Value columns, the display name given to Title, and cache settings.
 */
namespace Microsoft.MSIT.DownloadTracker.Configuration
{
    internal class Constants
    {
        //List-related constants
        internal const string ConfigurationList = "ConfigurationData";
        internal const string ConfigurationNameField = "Title";
        internal const string ConfigurationNameFieldDisplayName = "ConfigurationName";
        internal const string ConfigurationValueField = "Value";
        internal const string ConfigurationKeyField = "Key";

        //Cache-related constants
        internal const int DefaultCacheDurationMinutes = 10;
        internal const string ConfigurationCacheDurationKey = "ConfigurationCacheDuration";
    }
}
