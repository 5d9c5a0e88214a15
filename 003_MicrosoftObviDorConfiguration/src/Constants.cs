using System;

namespace Microsoft.ObviDor.Configuration {
    /// <summary>
    /// Specifies how a configuration should be updated
    /// </summary>
    [Flags]
    public enum ConfigurationUpdateMode {
        /// <summary>
        /// Keys and values will be added to and overwritten in an existing configuration.
        /// </summary>
        None = 0,
        /// <summary>
        /// New keys will be added, but no existing values will be overwritten.
        /// </summary>
        KeepCurrent = 1,

        /// <summary>
        /// Existing keys not included in the update data will be removed from the configuration.
        /// </summary>
        DeleteItemsNotInUpdate = 2
    }

    /// <summary>
    /// Name, Key and Value are the internal field names used in queries and item access, so
    /// changing them breaks lists that already exist.
    /// </summary>
    internal class Constants {
        internal const string ConfigurationList = "ConfigurationData";

        internal const string ConfigurationNameField = "Title";
        internal const string ConfigurationNameFieldDisplayName = "ConfigurationName";
        internal const string ConfigurationValueField = "Value";
        internal const string ConfigurationKeyField = "Key";

        /// <summary>
        /// Used when the configuration has no parsable cache-duration setting.
        /// </summary>
        internal const int DefaultCacheDurationMinutes = 10;
        internal const string ConfigurationCacheDurationKey = "ConfigurationCacheDuration";

    }
}
