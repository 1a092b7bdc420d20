// Stand-in for the Blazored.Modal package, which the NuGet registry does not serve: only the
// members that the recovery tool calls, written from those calls.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazored.Modal
{
    /// <summary>
    /// The package's ModalSize has more members than Automatic; this stub declares only that one.
    /// </summary>
    public enum ModalSize
    {
        Automatic
    }

    public enum ModalPosition
    {
        Middle
    }

    /// <summary>
    /// Renders its child content and, over it, the dialog opened through IModalService: a title,
    /// a close button and the shown component with its parameters.
    /// </summary>
    public class CascadingBlazoredModal : ComponentBase, IDisposable
    {
        [Inject] private IModalService ModalService { get; set; } = default!;

        [Parameter] public ModalSize? Size { get; set; }

        [Parameter] public ModalPosition? Position { get; set; }

        [Parameter] public RenderFragment? ChildContent { get; set; }

        private ModalReference? _modalReference;

        protected override void OnInitialized()
        {
            ((ModalService)ModalService).Shown += OnShown;
        }

        private void OnShown(ModalReference modalReference)
        {
            _modalReference = modalReference;
            InvokeAsync(StateHasChanged);
        }

        private void Close()
        {
            _modalReference?.Close();
            _modalReference = null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
            if (_modalReference == null)
            {
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal d-block");
            builder.AddAttribute(3, "role", "dialog");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog" + (Position == ModalPosition.Middle ? " modal-dialog-centered" : ""));
            // Automatic size: the dialog is as wide as its content, within the window.
            builder.AddAttribute(6, "style", Size == ModalSize.Automatic ? "width: fit-content; max-width: 95vw;" : null);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title");
            builder.AddContent(13, _modalReference.Title);
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "btn-close");
            builder.AddAttribute(17, "aria-label", "Close");
            // Close here completes Result without a value, whereas the package's Result carries a
            // ModalResult.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "modal-body");
            builder.OpenComponent<DynamicComponent>(21);
            builder.AddComponentParameter(22, "Type", _modalReference.ComponentType);
            builder.AddComponentParameter(23, "Parameters", _modalReference.Parameters);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // This stub's backdrop has no click handler, so a click outside the dialog leaves it
            // open, whereas the package by default closes a dialog on a background click.
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "modal-backdrop show");
            builder.CloseElement();
        }

        public void Dispose()
        {
            ((ModalService)ModalService).Shown -= OnShown;
        }
    }
}
