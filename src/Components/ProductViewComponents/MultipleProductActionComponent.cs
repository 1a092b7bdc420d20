using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;


namespace Allanor.RecoveryTool.Components.ProductViewComponents
{
    /// <summary>
    /// A component representing a navigation bar for managing product-related actions.
    /// </summary>
    public class MultipleProductActionComponent : ComponentBase
    {
        private const string DividerMarkup = "<div class=\"dropdown-divider m-0\"></div>";

        [Inject] private IStringLocalizer<MultipleProductActionComponent> _localize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether actions are enabled in the navigation bar.
        /// </summary>
        [Parameter]
        public bool AreActionsEnabled { get; set; }

        /// <summary>
        /// Gets or sets an EventCallback which is triggered when refresh of local discovered products is requested.
        /// </summary>
        [Parameter]
        public EventCallback RefreshLocalDiscoveredProductsRequested { get; set; }

        /// <summary>
        /// Gets or sets an EventCallback which is triggered when updating firmware of the selected product is requested.
        /// </summary>
        [Parameter]
        public EventCallback UpdateSelectedProductFirmwaresRequested { get; set; }

        /// <summary>
        /// Gets or sets an EventCallback which is triggered when updating network interface settings of the selected product is requested.
        /// </summary>
        [Parameter]
        public EventCallback UpdateSelectedProductNetworkInterfaceSettingsRequested { get; set; }

        /// <summary>
        /// Builds a compact menu for small screens and two dropdowns for wide screens.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Compact menu
            builder.OpenElement(0, "div");
            // Shown only below the xl breakpoint; the wide-screen block below uses the opposite
            // classes, so exactly one of the two menus shows.
            builder.AddAttribute(1, "class", "d-xl-none align-items-center ");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dropdown d-bloc align-items-center");
            // In the compact menu the tooltip and label both use the localized "Menu" text, but
            // the visible label here is fixed and not localized.
            BuildDropdownToggle(builder, 4, _localize["Menu"], "Menu");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "dropdown-menu py-0");
            BuildSectionHeader(builder, 7, _localize["Product"]);
            // Each action appears in both menus and must be kept in step in both; the two buttons
            // raise the same callback.
            BuildActionButton(builder, 8, () => RefreshLocalDiscoveredProductsRequested.InvokeAsync(), "fas fa-sync-alt", _localize["Refresh"]);
            BuildSectionHeader(builder, 9, _localize["Configuration"]);
            BuildActionButton(builder, 10, () => UpdateSelectedProductFirmwaresRequested.InvokeAsync(), "fa fa-cog", _localize["Update firmware"]);
            BuildActionButton(builder, 11, () => UpdateSelectedProductNetworkInterfaceSettingsRequested.InvokeAsync(), "fa fa-ethernet fa-lg", _localize["Update network settings"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Wide screen menus
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "align-items-center d-none d-xl-flex");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "dropdown");
            BuildDropdownToggle(builder, 16, _localize["Product management"], _localize["Product"]);
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "dropdown-menu");
            BuildActionButton(builder, 19, () => RefreshLocalDiscoveredProductsRequested.InvokeAsync(), "fas fa-sync-alt", _localize["Refresh"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "dropdown");
            BuildDropdownToggle(builder, 22, _localize["Product configuration"], _localize["Configuration"]);
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "dropdown-menu");
            BuildActionButton(builder, 25, () => UpdateSelectedProductFirmwaresRequested.InvokeAsync(), "fa fa-cog", _localize["Update firmware"]);
            BuildActionButton(builder, 26, () => UpdateSelectedProductNetworkInterfaceSettingsRequested.InvokeAsync(), "fa fa-ethernet fa-lg", _localize["Update network settings"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the button that opens a dropdown.
        /// </summary>
        private static void BuildDropdownToggle(RenderTreeBuilder builder, int sequence, string title, string text)
        {
            // Each helper opens a region, so the sequence numbers inside restart at zero and do
            // not clash with those of the caller.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn border-0 fw-bold dropdown-toggle");
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "data-bs-toggle", "dropdown");
            // Starts collapsed; the Bootstrap dropdown script switches this when the
            // data-bs-toggle button is used.
            builder.AddAttribute(4, "aria-expanded", "false");
            builder.AddAttribute(5, "title", title);
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a section title surrounded by dividers.
        /// </summary>
        private static void BuildSectionHeader(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenRegion(sequence);
            // Dividers sit above and below the title, so two headers in a row give two adjacent
            // dividers.
            builder.AddMarkupContent(0, DividerMarkup);
            builder.OpenElement(1, "h3");
            builder.AddAttribute(2, "class", "fw-bold px-3");
            builder.AddContent(3, title);
            builder.CloseElement();
            builder.AddMarkupContent(4, DividerMarkup);
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a dropdown item that triggers the given action.
        /// </summary>
        private void BuildActionButton(RenderTreeBuilder builder, int sequence, Func<Task> action, string iconClass, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // The lambda is wrapped in an EventCallback bound to this component, so it rerenders
            // after the parent's handler finishes.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.AddAttribute(3, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
            // One flag enables or disables every action button in both menus at once.
            builder.AddAttribute(4, "disabled", !AreActionsEnabled);
            // The icon class is joined straight into raw markup without encoding, so only fixed
            // class strings should be passed here.
            builder.AddMarkupContent(5, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"" + iconClass + "\"></i></div>");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
