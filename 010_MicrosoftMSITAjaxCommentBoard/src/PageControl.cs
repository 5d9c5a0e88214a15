/*
 * Renders a pager for a parent control that implements IResultsProvider: a div holding First,
 * Prev, numbered page, Next and Last PageLink controls. OnInit creates that div with the
 * provider's pagination CSS class. OnPreRender then reads the current page, row limit and total
 * rows from the provider and builds the links, appending each to the div. OnInit must run first,
 * because the links are added to the div it creates.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Globalization;

namespace Microsoft.MSIT.AjaxCommentBoard
{
    public class PageControl : Control
    {
        protected PageLink _next;
        protected PageLink _prev;
        protected PageLink _first;
        protected PageLink _last;
        protected PageLink[] _links;
        protected Table _table;
        protected HtmlGenericControl _pagingTable;
        protected int _currentPage;
        protected int _totalRows;
        protected int _rowLimit;

        protected IResultsProvider _provider; 

        /// <summary>
        /// The parent must implement IResultsProvider; otherwise _provider is null and reading
        /// PaginationCss throws.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            
            _provider = Parent as IResultsProvider;
            _pagingTable = new HtmlGenericControl();
            _pagingTable.TagName = "div";
            _pagingTable.Attributes.Add("class", _provider.PaginationCss);
            Controls.Add(_pagingTable);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // A negative TotalRows leaves _totalRows at 1, so the page-index math still has a
            // positive count: with RowLimit 10 that gives ceil(0.1) = 1 page.
            _totalRows = 1;
            _currentPage = _provider.CurrentPage;
            _rowLimit = _provider.RowLimit;

            if (_provider.TotalRows >= 0)
            {
                _totalRows = _provider.TotalRows;
            }

            // The call order is the on-screen order, since each method appends its link to
            // _pagingTable.
            RenderFirstLink();
            RenderPrevLink();
            RenderPageIndices();
            RenderNextLink();
            // Uses the provider's raw TotalRows, not _totalRows: 45 rows at RowLimit 10 gives
            // ceil(4.5) = 5. A RowLimit of 0 makes this decimal division throw.
            RenderLastLink((int)Math.Ceiling((decimal)_provider.TotalRows / _rowLimit));

        }

        private void RenderPageIndices()
        {
            // Length is the larger of the page count and ResultsPaging*2+2; with 45 rows, RowLimit
            // 10 and ResultsPaging 2 that is max(5, 6) = 6.
            int length = (Math.Ceiling((double)_totalRows / (double)_rowLimit) > (_provider.ResultsPaging * 2) + 2) ? (int)Math.Ceiling((double)_totalRows / (double)_rowLimit) : ((_provider.ResultsPaging * 2) + 2);
            _links = new PageLink[length];
            // Starting at 1 and stopping before length creates length-1 links, numbered 1 to 5 in
            // that example, and leaves the last array slot null.
            for (int i = 1; i < length; i++)
            {
                PageLink link = new PageLink(i);
                link.EnableViewState = false;
                link.Visible = true;
                link.Text = i.ToString(CultureInfo.InvariantCulture);

                // Adding the _B_ suffix to both the ID and the name gives a pager whose ClientID
                // contains BottomPaging link IDs that differ from another pager's.
                if (ClientID.IndexOf("BottomPaging") != -1)
                {
                    link.ID = i.ToString(CultureInfo.InvariantCulture) + "__PAGERCONTROL__B_";
                    link.Attributes.Add("name", i.ToString(CultureInfo.InvariantCulture) + "__PAGERCONTROL__B_");
                }
                else
                {
                    link.ID = i.ToString(CultureInfo.InvariantCulture) + "__PAGERCONTROL__";
                    link.Attributes.Add("name", i.ToString(CultureInfo.InvariantCulture) + "__PAGERCONTROL__");
                }

                _links[i - 1] = link;
                _pagingTable.Controls.Add(link);
            }
        }

        private void RenderFirstLink()
        {
            _first = new PageLink(1);
            _first.Text = Properties.Resources.PageControl_First;

            if (ClientID.IndexOf("BottomPaging") != -1)
            {
                _first.ID = "FIRST__PAGERCONTROL__B_";
            }
            else
            {
                _first.ID = "FIRST__PAGERCONTROL__";
            }
            _first.Visible = true;
            _first.EnableViewState = false;
            _pagingTable.Controls.Add(_first);
        }

        private void RenderLastLink(int lastPage)
        {
            _last = new PageLink(lastPage);
            _last.Text = Properties.Resources.PageControl_Last;

            if (ClientID.IndexOf("BottomPaging") != -1)
            {
                _last.ID = "LAST__PAGERCONTROL__B_";
            }
            else
            {
                _last.ID = "LAST__PAGERCONTROL__";
            }
            _last.Visible = true;
            _last.EnableViewState = false;
            _pagingTable.Controls.Add(_last);
        }

        private void RenderPrevLink()
        {
            // The target is not bounds-checked: on page 1 it is page 0, and Next on the last page
            // likewise points past the end.
            _prev = new PageLink(_currentPage - 1);
            _prev.Text = Properties.Resources.PageControl_Prev;

            if (ClientID.IndexOf("BottomPaging") != -1)
            {
                _prev.ID = "PREV__PAGERCONTROL__B_";
            }
            else
            {
                _prev.ID = "PREV__PAGERCONTROL__";
            }
            _prev.Visible = true;
            _prev.EnableViewState = false;
            _pagingTable.Controls.Add(_prev);
        }

        private void RenderNextLink()
        {
            _next = new PageLink(_currentPage + 1);
            _next.Text = Properties.Resources.PageControl_Next;

            if (ClientID.IndexOf("BottomPaging") != -1)
            {
                _next.ID = "NEXT__PAGERCONTROL__B_";
            }
            else
            {
                _next.ID = "NEXT__PAGERCONTROL__";
            }
            _next.Visible = true;
            _next.EnableViewState = false;
            _pagingTable.Controls.Add(_next);
        }
    }
}
