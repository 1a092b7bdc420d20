using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
namespace Allanor.RecoveryTool.Components.SharedComponents
{
    /// <summary>
    /// Represents an input component for an IPv4 address.
    /// </summary>
    public class IPv4AddressInputComponent : ComponentBase
    {
        // Styles of the component layout
        private const string ComponentStyle = "<style>\r\n    .form-group {\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n\r\n    .input-container {\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: flex-start;\r\n    }\r\n\r\n    .error-message {\r\n        /* margin-top: 0.5em; /* Ajustez cette valeur selon vos besoins */\r\n        margin-bottom: -0.4em;\r\n        height: 0em;\r\n    }\r\n</style>";

        // Backing field for the value of the component
        private string val = "";

        /// <summary>
        /// Error message of the component
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Boolean indicating if the component has an error
        /// </summary>
        private bool HasError;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// Error message of the component
        /// </summary>
        [Parameter]
        public string  ErrorMessage
        {
            get => _errorMessage; set
            {
                // Callbacks fire only on a real change, so rerendering with the same message does
                // not loop back through the parent.
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    // HasError follows the message: null or empty means no error.
                    HasError = !String.IsNullOrEmpty(value);
                    // Raised from inside a setter, so the returned tasks are not awaited and an
                    // exception in a handler is not observed here.
                    ErrorMessageChanged.InvokeAsync(value);
                    HasErrorChanged.InvokeAsync(HasError);

                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Handler for error message value change event.
        /// </summary>
        [Parameter]
        public EventCallback<string> ErrorMessageChanged { get; set; }

        /// <summary>
        /// Handler for HasError value change event.
        /// </summary>
        [Parameter]
        public EventCallback<bool> HasErrorChanged { get; set; }


        /// <summary>
        /// Handler for value change event.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnValueChanged { get; set; }

        /// <summary>
        /// Value of the component.
        /// </summary>
        [Parameter]
        public string Value
        {
            get
            {
                return val;
            }
            set
            {
                // ValueChanged fires only on a change, which keeps a two-way binding from echoing
                // the same value back.
                if (val != value)
                {
                    val = value;
                    if (ValueChanged.HasDelegate)
                    {
                        ValueChanged.InvokeAsync(val);
                    }
                }
            }
        }

        /// <summary>
        /// CSS class of the component.
        /// </summary>
        [Parameter] 
        public string CssClass { get; set; }

        /// <summary>
        /// CSS id of the component.
        /// </summary>
        [Parameter] 
        public string CssId { get; set; }

        /// <summary>
        /// Handler for value change event.
        /// </summary>
        [Parameter] 
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Handler for input change event.
        /// </summary>
        [Parameter] 
        public EventCallback<ChangeEventArgs> OnChange { get; set; }

        /// <summary>
        /// Expression representing the value of the component.
        /// </summary>
        [Parameter] 
        public Expression<Func<string>> ValueExpression { get; set; }

        /// <summary>
        /// Handler for blur event.
        /// </summary>
        [Parameter]
        public EventCallback<FocusEventArgs> OnBlur { get; set; }

        /// <summary>
        /// Disable input
        /// </summary>
        [Parameter]
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Builds the input field with its error message area.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-container");

            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "text");
            // Adds a bare "ip-mask" attribute for script or styles to select this input.
            builder.AddAttribute(6, "ip-mask");
            builder.AddAttribute(7, "id", CssId);
            builder.AddAttribute(8, "class", CssClass);
            builder.AddAttribute(9, "value", Value);
            // Input is handled on every keystroke, not on change, so the error message updates
            // while typing.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
            builder.AddAttribute(11, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddAttribute(12, "disabled", IsDisabled);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "error-message");
            // The error area div is always rendered, even when empty, and its zero height keeps
            // the layout from moving when a message appears.
            if (!String.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "style", "color: red;");
                builder.AddContent(17, ErrorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The style block is emitted with every instance, after the field, and its rules apply
            // to the whole page.
            builder.AddMarkupContent(18, ComponentStyle);
        }

        /// <summary>
        /// Method to be invoked when input value changes.
        /// </summary>
        public void OnInputChanged(ChangeEventArgs args)
        {
            string newValue = args.Value.ToString();
            // Set first so the binding sees the typed text even when it is invalid; validation
            // only sets the error and never rejects the value.
            Value = newValue;

            // Order matters: a well-formed address ending in ".255" gets the specific message,
            // while "1.2.3" gets the format message.
            if (!IsValidIPAddress(newValue))
            {
                ErrorMessage = "Invalid IP address format.";
            }
            else if (newValue.EndsWith(".255"))
            {
                ErrorMessage = "IP address cannot end with 255";
            }
            else
            {
                // Assigning an empty string clears the error through the ErrorMessage setter,
                // which also resets HasError and raises both change callbacks.
                ErrorMessage = String.Empty; // clear error message if the IP address is valid
            }

            if (OnChange.HasDelegate)
            {
                OnChange.InvokeAsync(args);
            }


            StateHasChanged();
        }

        private bool IsValidIPAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }
            // "1.2.3.4." splits into five parts and "1..2.3" gives an empty part, so both fail.
            string[] ipParts = ipAddress.Split('.');
            if (ipParts.Length != 4)
            {
                return false;
            }
            foreach (string part in ipParts)
            {
                // int.TryParse accepts a sign and surrounding whitespace, so "+1" or " 1" count as
                // valid octets; "-0" parses to zero and passes.
                if (!int.TryParse(part, out int number) || number < 0 || number > 255)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// HasError is already reset by the setter; setting it again also covers the case where the
        /// message was already empty and the setter did nothing.
        /// </summary>
        public void ClearErrorMessage()
        {
            ErrorMessage = String.Empty;
            HasError = false;
            StateHasChanged();
        }
    }
}
