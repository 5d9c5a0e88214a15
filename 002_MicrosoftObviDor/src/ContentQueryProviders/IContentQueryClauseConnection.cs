/*
 * Exposes a single read-only CAML clause fragment, which ISLogicalCQP consumes and combines.
 */
namespace Microsoft.ObviDor.ContentQueryProviders
{
    public interface IContentQueryClauseConnection
    {
        string CAMLClause { get; }
    }
}
