/*
 * Declares access to the shared Logger that pages use to write errors.
 */
#region Using Directives

using Microsoft.MSIT.NetworkFileStore.ErrorHandling;

#endregion Using Directives

namespace Microsoft.MSIT.NetworkFileStore.Global
{
    public interface IEnvironment
    {
        Logger ErrorLogger { get; }
    }
}
