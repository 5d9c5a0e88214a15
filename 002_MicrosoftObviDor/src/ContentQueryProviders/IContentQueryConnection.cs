/*
 * Exposes a CAML query string through a single read-only property.
 */
namespace Microsoft.ObviDor.ContentQueryProviders
{
    public interface IContentQueryConnection
    {
        string CAMLQuery { get; }
    }
}
