/*
 * Bit flags for update behaviour: None is zero, and the other two values combine by OR.
 */
using System;

namespace Microsoft.MSIT.DownloadTracker.Configuration
{
    [Flags]
    public enum ConfigurationUpdateMode
    {
        None = 0,
        KeepCurrent = 1,
        DeleteItemsNotInUpdate = 2,        
    }
}
