/*
 * Values the code reads from its environment: a connection string, excluded file extensions and
 * the error logger.
 */
using Microsoft.MSIT.DownloadTracker.ErrorHandling;

namespace Microsoft.MSIT.DownloadTracker.Global
{
    public interface IEnvironment
    {
        string ConnectionString { get; }
        string OptOutFileExtensions { get; }
        ErrorHandling.Logger ErrorLogger { get; }
    }
}
