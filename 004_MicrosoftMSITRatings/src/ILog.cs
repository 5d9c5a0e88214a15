namespace Microsoft.MSIT.Ratings
{
    using System.Diagnostics;

    /// <summary>
    /// Writes a message to the event log under the given source.
    /// </summary>
    public interface ILog
    {
        // ReSharper disable UnusedMember.Global
        void Log(string source, EventLogEntryType entryType, string msg);
        // ReSharper restore UnusedMember.Global
    }

}
