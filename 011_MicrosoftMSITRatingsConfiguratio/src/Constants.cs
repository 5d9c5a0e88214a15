namespace Microsoft.MSIT.Ratings.Configuration
{
    /// <summary>
    /// Storage for Configuration Framework specific constants.
    /// </summary>
    internal class Constants
    {
        // The lists immutable identifier.
        internal const string ConfigurationList = "ConfigurationData";

        // Column Name for list titles (which are configuration names)
        internal const string ConfigurationNameField = "Title";

        // Column display name
        internal const string ConfigurationNameFieldDisplayName = "ConfigurationName";
        /// <summary>
        /// These internal names are used both in CAML and as item indexers, so renaming them breaks
        /// existing lists.
        /// </summary>
        internal const string ConfigurationValueField = "Value";
        internal const string ConfigurationKeyField = "Key";
        /// <summary>
        /// The duration is given in minutes.
        /// </summary>
        internal const int DefaultCacheDurationMinutes = 10; // 600 seconds / 10 minutes.
        internal const string ConfigurationCacheDurationKey = "ConfigurationCacheDuration";
    }
}
