/*
 * Paging contract: read-only total rows and row limit, plus settable sort columns, current page,
 * pagination CSS and paging value.
 */
namespace Microsoft.MSIT.AjaxCommentBoard
{
    public interface IResultsProvider
    {
        int TotalRows { get; }
        int RowLimit { get; }
        string SortColumns { get; set; }
        int CurrentPage { get; set; }
        string PaginationCss { get; set; }
        int ResultsPaging { get; set; }
    }
}
