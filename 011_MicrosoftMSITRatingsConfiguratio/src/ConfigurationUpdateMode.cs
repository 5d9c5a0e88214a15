using System;

namespace Microsoft.MSIT.Ratings.Configuration
{
    /// <summary>
    /// The values are single bits, so combining them with | keeps both behaviours.
    /// </summary>
    [Flags]
    public enum ConfigurationUpdateMode
    {
        /// <summary>
        /// Default behavior is to update existing items and create new items.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Flag that specifies current items should not be updated.
        /// </summary>
        KeepCurrent = 0x1,

        /// <summary>
        /// Flag that specifies items in the list should be deleted if they
        /// are not included in the configurationData dictionary.
        /// </summary>
        DeleteItemsNotInUpdate = 0x2
    }
}
