/*
 * Renders a password field with a lock icon that switches the text between masked and plain, and
 * reports each keystroke to the parent. Typing stores the text in PasswordValue and raises
 * PasswordValueChanged, which lets a parent bind the value two-way. Clicking the icon flips a
 * private flag, and the next render changes only the input's type attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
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

        /// <summary>
        /// Starts false, so the field is masked until the first click on the icon. As private state
        /// it is not reset when the parent passes new parameters.
        /// </summary>
        private bool _isPasswordVisible { get; set; }

        private void OnPasswordVisibilityChanged()
        {
            _isPasswordVisible = !_isPasswordVisible;
        }

        private void OnInputChanged(ChangeEventArgs args)
        {
            // Stored here before the parent is notified, so this component's own value already
            // matches what was typed.
            PasswordValue = args.Value!.ToString();
            PasswordValueChanged.InvokeAsync(PasswordValue);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");
            builder.OpenElement(2, "input");
            // This is the only attribute that depends on the visibility flag. Toggling it changes
            // how the text is shown, never the value.
            builder.AddAttribute(3, "type", _isPasswordVisible ? "text" : "password");
            builder.AddAttribute(4, "placeholder", PlaceHolder);
            builder.AddAttribute(5, "id", CssId);
            builder.AddAttribute(6, "class", CssClass);
            builder.AddAttribute(7, "value", PasswordValue);
            builder.AddAttribute(8, "disabled", IsDisabled);
            // oninput fires on every keystroke, unlike onchange, which waits until the field loses
            // focus.
            builder.AddAttribute(9, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnInputChanged));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n	");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "input-group-append");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "input-group-text");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fas fa-lock");
            // Only the icon span toggles visibility. Clicks elsewhere in the input group do
            // nothing.
            builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnPasswordVisibilityChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
