using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
    /// <summary>
    /// Password box with a lock icon that switches the input between masked and plain text.
    /// </summary>
    public class PasswordInputComponent : ComponentBase
    {
        [Parameter]
        public string? CssId { get; set; }

        [Parameter]
        public string? CssClass { get; set; }

        [Parameter]
        public bool IsDisabled { get; set; }

        [Parameter]
        public string? PasswordValue { get; set; }

        [Parameter]
        public EventCallback<string> PasswordValueChanged { get; set; }

        [Parameter]
        public string? PlaceHolder { get; set; }

        private bool _isPasswordVisible { get; set; }

        private void OnPasswordVisibilityChanged()
        {
            _isPasswordVisible = !_isPasswordVisible;
        }

        /// <summary>
        /// Runs on every keystroke ("oninput"), not only on blur. The local copy is updated first
        /// so the next render shows the typed text before the parent re-renders.
        /// </summary>
        private void OnInputChanged(ChangeEventArgs args)
        {
            PasswordValue = args.Value!.ToString();
            PasswordValueChanged.InvokeAsync(PasswordValue);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "input-group");
            __builder.OpenElement(2, "input");
            // Visibility is only a render-time switch of the input type; the value itself is
            // unchanged.
            __builder.AddAttribute(3, "type", _isPasswordVisible ? "text" : "password");
            __builder.AddAttribute(4, "placeholder", PlaceHolder);
            __builder.AddAttribute(5, "id", CssId);
            __builder.AddAttribute(6, "class", CssClass);
            __builder.AddAttribute(7, "value", PasswordValue);
            __builder.AddAttribute(8, "disabled", IsDisabled);
            __builder.AddAttribute(9, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnInputChanged));
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n	");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "input-group-append");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "input-group-text");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "fas fa-lock");
            __builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnPasswordVisibilityChanged));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
