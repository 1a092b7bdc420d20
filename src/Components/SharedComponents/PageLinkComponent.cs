/*
 * Shows a page size drop-down and a row of page buttons, and reports each choice to the grid that
 * owns it through two callbacks; the component does not page any data itself. The current page is
 * kept here in _currentPage, while the grid passes Total and PageSize back in as parameters.
 * OnParametersSet goes back to the first page when it sees a new Total. Every button click goes
 * through GoToPage, which ignores requests that are out of range or for the page already shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
    /// <summary>
    /// Page size choice and previous / page / next links of a paged grid. Page numbers are
    /// zero-based, as SortingGrid.CurrentPage reads them; a new page size or a new total goes back
    /// to the first page.
    /// </summary>
    public class PageLinkComponent : ComponentBase
    {
        [Parameter]
        public int PageSize { get; set; }

        [Parameter]
        public int Total { get; set; }

        [Parameter]
        public EventCallback<PageNumberChangeEventArgs> OnPageChangeCallback { get; set; }

        [Parameter]
        public EventCallback<PageSizeChangeEventArgs> OnPageSizeChangeCallback { get; set; }

        private int _currentPage;
        /// <summary>
        /// Holds the last Total seen, so the page is reset only when Total changes, not on every
        /// re-render by the parent.
        /// </summary>
        private int _total;

        /// <summary>
        /// Ceiling division with at least one page: 12 products at 10 a page give (12 + 9) / 10 = 2
        /// pages, and 0 products still give one page.
        /// </summary>
        private int PageCount => Math.Max(1, (Total + PageSize - 1) / PageSize);

        protected override void OnParametersSet()
        {
            if (_total != Total)
            {
                _total = Total;
                _currentPage = 0;
            }
        }

        private async Task OnPageSizeChanged(ChangeEventArgs e)
        {
            _currentPage = 0;
            // Each option's value is an integer of ELineNumberperPage, so the parse reads back one
            // of those sizes.
            await OnPageSizeChangeCallback.InvokeAsync(new PageSizeChangeEventArgs(int.Parse(e.Value!.ToString()!)));
        }

        private async Task GoToPage(int page)
        {
            // The disabled class on the « and » items only greys them out. This guard is what
            // makes a click on « at page 0 (page -1), or on » at the last page, do nothing.
            if (page >= 0 && page < PageCount && page != _currentPage)
            {
                _currentPage = page;
                await OnPageChangeCallback.InvokeAsync(new PageNumberChangeEventArgs(page));
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select form-select-sm me-2 w-auto");
            builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChanged));
            foreach (var lineNumber in Enum.GetValues<ELineNumberperPage>())
            {
                builder.OpenElement(3, "option");
                builder.AddAttribute(4, "value", (int)lineNumber);
                builder.AddAttribute(5, "selected", (int)lineNumber == PageSize);
                builder.AddContent(6, (int)lineNumber);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(7, "ul");
            builder.AddAttribute(8, "class", "pagination pagination-sm m-0");
            BuildPageLink(builder, 9, _currentPage - 1, "«", _currentPage == 0 ? " disabled" : "");
            for (int page = 0; page < PageCount; page++)
            {
                BuildPageLink(builder, 10, page, (page + 1).ToString(), page == _currentPage ? " active" : "");
            }
            BuildPageLink(builder, 11, _currentPage + 1, "»", _currentPage == PageCount - 1 ? " disabled" : "");
            builder.CloseElement();
        }

        private void BuildPageLink(RenderTreeBuilder builder, int sequence, int page, string text, string itemClass)
        {
            // The region gives the button's own sequence numbers, 0 to 6, a scope of their own, so
            // every page button in the loop can reuse them.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "page-item" + itemClass);
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "page-link");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
