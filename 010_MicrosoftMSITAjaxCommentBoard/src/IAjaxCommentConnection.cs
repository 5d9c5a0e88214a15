/*
 * Contract exposing a read-only results web part id and three read-write string settings.
 */
namespace Microsoft.MSIT.AjaxCommentBoard
{
    public interface IAjaxCommentConnection
    {
        string ResultsWebpartId { get; }
        string AnonymousJS { get; set; }
        string ListName { get; set; }
        string IdentifierArgumentName { get; set; }
    }
}
