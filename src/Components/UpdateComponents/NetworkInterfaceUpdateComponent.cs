/*
 * Renders a form that gives a batch of products new network settings: a DHCP switch, a starting
 * IPv4 address, mask, gateway, increment and optional password, above a table of products that can
 * be selected and reordered by dragging. The form values live in one view model that is also the
 * EditContext model. Whenever the DHCP switch, starting address, increment, selection or row order
 * changes, RefreshIPAddressAssociations works out each selected row's NewIPAddress for the table,
 * or "-" under DHCP or an invalid start. Submitting checks the form and the error flags reported
 * by the address inputs, then calls the base class's StartUpdates. SendUpdateRequestsAsync passes
 * the selected rows and the view model to the update service and re-renders on its status events.
 */
using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools;
using Blazored.Toast;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace Allanor.RecoveryTool.Components.UpdateComponents
{
    public class NetworkInterfaceUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Mask put in the form at start and again after every reorder, replacing whatever was
        /// typed.
        /// </summary>
        const string DEFAULT_MASK = "255.255.255.0";
        /// <summary>
        /// Step between successive generated addresses, also restored at start and after every
        /// reorder.
        /// </summary>
        const int DEFAULT_INCREMENT = 1;

        [Inject] private IStringLocalizer<NetworkInterfaceUpdateComponent> _localize { get; set; }
        [Inject] private NetworkInterfaceUpdateService _networkInterfaceUpdateService { get; set; }

        /// <summary>
        /// Ids of the address inputs now reporting an error; being a set, repeated reports from one
        /// input count once.
        /// </summary>
        private readonly HashSet<string> _inputsInError = new HashSet<string>();
        private bool _hasError => _inputsInError.Count > 0;
        /// <summary>
        /// Drives only the header checkbox; it flips on each header click and is not worked out
        /// again from the rows' own flags.
        /// </summary>
        private bool _isAllSelected;

        /// <summary>
        /// Row picked up by the current drag, or null when no drag from this table is under way.
        /// </summary>
        private ProductUpdateVM? _dragFromProductUpdateVM;
        /// <summary>
        /// Holds every form value; as the EditContext model it is what validation checks, and it is
        /// handed as it stands to the update service.
        /// </summary>
        private NetworkInterfaceUpdateVM _networkInterfaceUpdateVM;
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Variable declaration
            _networkInterfaceUpdateVM = new NetworkInterfaceUpdateVM(_localize);
            // BuildRenderTree shows a spinner until this EditContext exists.
            _editContext = new EditContext(_networkInterfaceUpdateVM);

            // Initial config detection
            _networkInterfaceUpdateVM.StartingIPAddress = _productUpdateVMs.First().IPAddress;
            _networkInterfaceUpdateVM.Gateway = GetGateway(_productUpdateVMs.First().IPAddress);
            // With DHCP on, the refresh below sets each selected row's new address to "-" and the
            // static fields render disabled.
            _networkInterfaceUpdateVM.IsDhcpEnabled = true;
            _networkInterfaceUpdateVM.Mask = DEFAULT_MASK;
            _networkInterfaceUpdateVM.Increment = DEFAULT_INCREMENT;

            if (_productUpdateVMs.Any())
            {
                _isAllSelected = true;
            }

            // Fills the New IP Address column before the first render.
            RefreshIPAddressAssociations();
        }

        /// <summary>
        /// Each of the three address inputs reports under its own id, so the flag stays set while
        /// any of them is in error, whichever reported last.
        /// </summary>
        private void OnHasErrorChanged(string inputId, bool hasError)
        {
            if (hasError)
            {
                _inputsInError.Add(inputId);
            }
            else
            {
                _inputsInError.Remove(inputId);
            }
        }

        // Events related to IP Address range input fields
        private void RefreshIPAddressAssociations()
        {
            // Addresses are computed only for a static setup with a parseable start; DHCP on, or a
            // half-typed start such as "192.168.1", takes the reset branch.
            if (!_networkInterfaceUpdateVM.IsDhcpEnabled &&
                IPAddressValidityChecker.IsIPv4AddressValid(_networkInterfaceUpdateVM.StartingIPAddress))
            {
                RefreshNewIPAddressAssociations();
            }
            else
            {
                ResetIPAddresses();
            }
        }

        private void RefreshNewIPAddressAssociations()
        {
            var newIpAddresses = GenerateIPAddresses(IPAddress.Parse(_networkInterfaceUpdateVM.StartingIPAddress),
                _productUpdateVMs.Count, _networkInterfaceUpdateVM.Increment);

            var newIpAdrIndex = 0;
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                if (productUpdateVM.IsSelected)
                {
                    productUpdateVM.NewIPAddress = newIpAddresses[newIpAdrIndex++].ToString();
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Shows "-" on selected rows when no address can be worked out; unselected rows are left
        /// as they are.
        /// </summary>
        private void ResetIPAddresses()
        {
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                if (productUpdateVM.IsSelected)
                {
                    productUpdateVM.NewIPAddress = "-";
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Entry 0 is the start itself. Between entries the same byte array is advanced in place by
        /// increment, so each later entry follows IncrementIPAddress's wrapping rules.
        /// </summary>
        private IPAddress[] GenerateIPAddresses(IPAddress startAddress, int number, int increment)
        {
            var newIPaddresses = new IPAddress[number];
            var startingAddressByte = startAddress.GetAddressBytes();
            for (int i = 0; i < number; i++)
            {
                newIPaddresses[i] = new IPAddress(startingAddressByte);
                IncrementIPAddress(startingAddressByte, increment);
            }

            return newIPaddresses;
        }

        private void IncrementIPAddress(byte[] addressBytes, int increment)
        {
            for (var index = addressBytes.Length - 1; index >= 0; index--)
            {
                var localValue = addressBytes[index] + increment;
                // Because of modulo 254, each byte this loop writes is in 0..253, never 254 or
                // 255.
                addressBytes[index] = (byte)(localValue%254);

                if (localValue < 254)
                {
                    break;
                }

                // Carry for the byte to the left: 250 + 10 = 260 leaves the byte at 6 and carries
                // 1.
                increment = localValue / 254;
            }

            // A last byte of 0 is advanced again by the current increment value. After a carry
            // this is the last carry, not the caller's increment: .0 + 254 wraps to .0 with carry
            // 1, and the extra step makes it .1.
            if (addressBytes[addressBytes.Length - 1] == 0)
            {
                IncrementIPAddress(addressBytes, increment);
            }
        }

        // Events related to DHCP option
        private void HandleDhcpChange(bool newValue)
        {
            // Writes the new switch state to the console output.
            Console.WriteLine($"🔄 Checkbox DHCP changé : {newValue}");

            _networkInterfaceUpdateVM.IsDhcpEnabled = newValue;

            // Turning DHCP on shows "-" for selected rows; turning it off computes addresses from
            // the current start.
            RefreshIPAddressAssociations();

            InvokeAsync(StateHasChanged);
        }

        // Events related to drag items
        private void OnContainerDragEnter(DragEventArgs e, ProductUpdateVM itm)
        {
            // CssClass is appended to "draggable" in the row's class attribute, highlighting the
            // row under the pointer.
            itm.CssClass = "dropover";
        }

        private void OnContainerDragLeave(DragEventArgs e, ProductUpdateVM itm)
        {
            itm.CssClass = "";
        }

        /// <summary>
        /// Moves the dragged row to just before the drop target. Rows A, B, C, D with D dropped on
        /// B: removing D leaves A, B, C, B sits at index 1, and inserting there gives A, D, B, C. A
        /// dropped on C gives B, A, C, D, so the row still lands before its target.
        /// </summary>
        private void OnContainerDrop(DragEventArgs e, ProductUpdateVM dropto)
        {
            // Clears the highlight that OnContainerDragEnter set, whether or not the drop goes on.
            dropto.CssClass = "";
            // Dropping a row onto itself, or dropping something that is not a row of this table
            // being dragged, leaves the order and the form values unchanged.
            if (_dragFromProductUpdateVM == dropto || _dragFromProductUpdateVM == null)
            {
                return;
            }

            // Retirez l'élément de la liste et l'insérez à la nouvelle position
            _productUpdateVMs.Remove(_dragFromProductUpdateVM);
            // Looked up after the removal, so the index is taken from the shortened list.
            var index = _productUpdateVMs.IndexOf(dropto);
            _productUpdateVMs.Insert(index, _dragFromProductUpdateVM);

            // The form is reset from whichever row is now first, discarding the typed start,
            // gateway, mask and increment. The refresh below then hands out addresses in the new
            // order.
            var firstProductVM = _productUpdateVMs.FirstOrDefault();
            if (firstProductVM != null)
            {
                _networkInterfaceUpdateVM.StartingIPAddress = firstProductVM.IPAddress;
                _networkInterfaceUpdateVM.Gateway = GetGateway(firstProductVM.IPAddress);
                _networkInterfaceUpdateVM.Mask = DEFAULT_MASK;
                _networkInterfaceUpdateVM.Increment = DEFAULT_INCREMENT;
            }

            RefreshIPAddressAssociations();

            StateHasChanged();
        }

        /// <summary>
        /// Records the dragged row. OnContainerDrop relies on this being set by a dragstart earlier
        /// in the same drag; the drag's end clears it, so a later drop from outside the table
        /// finds no row.
        /// </summary>
        private void OnItemDragStart(DragEventArgs e, ProductUpdateVM dragfrom)
        {
            _dragFromProductUpdateVM = dragfrom;
        }

        private void OnItemDragEnd(DragEventArgs e)
        {
            _dragFromProductUpdateVM = null;
        }

        /// <summary>
        /// Bound to the EditForm's OnSubmit rather than OnValidSubmit, so it runs the
        /// data-annotation validation itself and also refuses while any address input reports an
        /// error.
        /// </summary>
        protected async Task HandleValidSubmit()
        {
            // Validate is called first and on every submit, so field messages appear even when an
            // input already reports an error.
            var formIsValid = _editContext.Validate() && !_hasError;

            if (formIsValid)
            {
                await StartUpdates();
            }
            else
            {
                _toastService.ShowWarning(_localize["You have to specify a valid configuration"]);
            }

        }

        /// <summary>
        /// Only rows selected at call time are sent; the list is taken once, so selection changes
        /// made during the update do not alter what is sent.
        /// </summary>
        public async override Task SendUpdateRequestsAsync()
        {
            var selectedProductsToUpdate = _productUpdateVMs.Where(pu => pu.IsSelected).ToList();

            // Each status event waits half a second, then re-renders through InvokeAsync, which
            // runs StateHasChanged on the component's dispatcher whatever thread raises the event.
            Func<Task> UpdateHandler = async () =>
            {
                await Task.Delay(500);
                await InvokeAsync(StateHasChanged);
            };

            // The same delegate instance is added here and removed below, which is why it is kept
            // in a local.
            _networkInterfaceUpdateService.UpdateStatusUpdated += UpdateHandler;
            try
            {
                await _networkInterfaceUpdateService.SendUpdateRequestsAsync(selectedProductsToUpdate, _networkInterfaceUpdateVM);
            }
            finally
            {
                // The handler is removed once the service call ends, even when it throws, so later
                // updates from the shared service do not re-render this component.
                _networkInterfaceUpdateService.UpdateStatusUpdated -= UpdateHandler;
            }
        }

        private string GetGateway(string ipAddress)
        {
            var ipAddressParts = ipAddress.Split('.');
            var sb = new StringBuilder();

            for (var i = 0; i < 3; i++)
            {
                sb.Append(ipAddressParts[i]);
                sb.Append('.');
            }

            sb.Append(1);

            return sb.ToString();
        }

        /// <summary>
        /// Applies the flipped header flag to every row. Since the flag starts true when rows
        /// exist, the first click after start clears all selections.
        /// </summary>
        private void OnSelectAllClicked()
        {
            _isAllSelected = !_isAllSelected;

            foreach (var productUpdateVM in _productUpdateVMs)
            {
                productUpdateVM.IsSelected = _isAllSelected;
            }
            RefreshIPAddressAssociations();
            StateHasChanged();
        }

        /// <summary>
        /// Until OnInitialized has created the EditContext, only a spinner is rendered. The form
        /// passes its context to ChildContent, but the lambda ignores it and BuildFormContent reads
        /// the component's own fields.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(209);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "EditContext", _editContext);
            builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the form fields, the product table and the submit button. Each frame keeps a
        /// fixed sequence number, which Blazor's diffing uses to match frames between renders, so
        /// numbers must stay constant per call site.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Checks the view model's data annotations when the form is validated and when fields
            // change; ValidationSummary lists the resulting messages.
            builder.OpenComponent<DataAnnotationsValidator>(4);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(6);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container p-0 overflow-auto");
            builder.OpenElement(10, "fieldset");
            builder.AddAttribute(11, "class", "form-fieldset");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "form-row m-2");

            // DHCP option
            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "for", "dhcpOptionInput");
            builder.AddAttribute(16, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(17, _localize["Automatic (by DHCP)"].Value);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<InputCheckbox>(21);
            builder.AddComponentParameter(22, "Id", "dhcpOptionInput");
            builder.AddComponentParameter(23, "Value", _networkInterfaceUpdateVM.IsDhcpEnabled);
            // The DHCP checkbox writes through HandleDhcpChange instead of plain binding, so the
            // address column refreshes as it toggles.
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, HandleDhcpChange));
            builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<bool>>)(() => _networkInterfaceUpdateVM.IsDhcpEnabled));
            builder.CloseComponent();
            builder.CloseElement();

            // New IP address
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "for", "newIPAddressInput");
            builder.AddAttribute(29, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(30, _localize["New IP address"].Value);
            builder.CloseElement();
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<IPv4AddressInputComponent>(34);
            // Only the start-address input triggers a refresh; mask and gateway do not affect the
            // generated addresses.
            builder.AddComponentParameter(35, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(36, "CssId", "newIPAddressInput");
            builder.AddComponentParameter(37, "CssClass", "form-control");
            // Every static-setup input is disabled while DHCP is on.
            builder.AddComponentParameter(38, "IsDisabled", _networkInterfaceUpdateVM.IsDhcpEnabled);
            // This id is the key OnHasErrorChanged stores; each address input passes its own so
            // their errors are tracked apart.
            builder.AddComponentParameter(39, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, hasError => OnHasErrorChanged("newIPAddressInput", hasError)));
            builder.AddComponentParameter(40, "Value", _networkInterfaceUpdateVM.StartingIPAddress);
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _networkInterfaceUpdateVM.StartingIPAddress = value));
            builder.AddComponentParameter(42, "ValueExpression", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.StartingIPAddress));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(44);
            builder.AddComponentParameter(45, "For", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.StartingIPAddress));
            builder.CloseComponent();
            builder.CloseElement();

            // New mask
            builder.OpenElement(47, "label");
            builder.AddAttribute(48, "for", "newMaskInput");
            builder.AddAttribute(49, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(50, _localize["New mask"].Value);
            builder.CloseElement();
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<IPv4AddressInputComponent>(54);
            builder.AddComponentParameter(55, "CssId", "newMaskInput");
            builder.AddComponentParameter(56, "CssClass", "form-control");
            builder.AddComponentParameter(57, "IsDisabled", _networkInterfaceUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(58, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, hasError => OnHasErrorChanged("newMaskInput", hasError)));
            builder.AddComponentParameter(59, "Value", _networkInterfaceUpdateVM.Mask);
            builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _networkInterfaceUpdateVM.Mask = value));
            builder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.Mask));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(63);
            builder.AddComponentParameter(64, "For", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.Mask));
            builder.CloseComponent();
            builder.CloseElement();

            // New gateway
            builder.OpenElement(66, "label");
            builder.AddAttribute(67, "for", "newGatewayInput");
            builder.AddAttribute(68, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(69, _localize["New gateway"].Value);
            builder.CloseElement();
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<IPv4AddressInputComponent>(73);
            builder.AddComponentParameter(74, "CssId", "newGatewayInput");
            builder.AddComponentParameter(75, "CssClass", "form-control");
            builder.AddComponentParameter(76, "IsDisabled", _networkInterfaceUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(77, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, hasError => OnHasErrorChanged("newGatewayInput", hasError)));
            builder.AddComponentParameter(78, "Value", _networkInterfaceUpdateVM.Gateway);
            builder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _networkInterfaceUpdateVM.Gateway = value));
            builder.AddComponentParameter(80, "ValueExpression", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.Gateway));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(82);
            builder.AddComponentParameter(83, "For", (Expression<Func<string>>)(() => _networkInterfaceUpdateVM.Gateway));
            builder.CloseComponent();
            builder.CloseElement();

            // Increment
            builder.OpenElement(85, "label");
            builder.AddAttribute(86, "for", "incrementInput");
            builder.AddAttribute(87, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(88, _localize["Increment"].Value);
            builder.CloseElement();
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<InputNumber<int>>(92);
            // InputNumber passes unmatched parameters such as onblur, id, class and disabled on to
            // its input element, so the refresh runs when the increment field loses focus rather
            // than on each keystroke.
            builder.AddComponentParameter(93, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(94, "id", "incrementInput");
            builder.AddComponentParameter(95, "class", "form-control");
            builder.AddComponentParameter(96, "disabled", _networkInterfaceUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(97, "Value", _networkInterfaceUpdateVM.Increment);
            builder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _networkInterfaceUpdateVM.Increment = value));
            builder.AddComponentParameter(99, "ValueExpression", (Expression<Func<int>>)(() => _networkInterfaceUpdateVM.Increment));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<int>>(101);
            builder.AddComponentParameter(102, "For", (Expression<Func<int>>)(() => _networkInterfaceUpdateVM.Increment));
            builder.CloseComponent();
            builder.CloseElement();

            // Password
            builder.OpenElement(104, "label");
            builder.AddAttribute(105, "for", "passwordInput");
            builder.AddAttribute(106, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(107, _localize["Password"].Value);
            builder.CloseElement();
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenComponent<PasswordInputComponent>(111);
            builder.AddComponentParameter(112, "CssId", "passwordInput");
            builder.AddComponentParameter(113, "CssClass", "form-control");
            builder.AddComponentParameter(114, "PlaceHolder", _localize["(Optional)"].Value);
            builder.AddComponentParameter(115, "IsDisabled", _networkInterfaceUpdateVM.IsDhcpEnabled);
            // The password has no HasErrorChanged callback, so it never adds to the input error
            // set.
            builder.AddComponentParameter(116, "PasswordValue", _networkInterfaceUpdateVM.Password);
            builder.AddComponentParameter(117, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, value => _networkInterfaceUpdateVM.Password = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the form-row div and the fieldset; the container div stays open around the
            // table.
            builder.CloseElement();
            builder.CloseElement();

            // Products table
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "mt-2");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "overflow-auto");
            builder.AddAttribute(123, "style", "max-height: 450px");
            builder.OpenElement(124, "table");
            builder.AddAttribute(125, "class", "table table-hover");
            builder.OpenElement(126, "thead");
            builder.AddAttribute(127, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(128, "tr");
            builder.OpenElement(129, "th");
            builder.OpenElement(130, "input");
            builder.AddAttribute(131, "type", "checkbox");
            // Reflects _isAllSelected only, not the rows' own flags.
            builder.AddAttribute(132, "checked", _isAllSelected);
            builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAllClicked));
            builder.AddAttribute(134, "style", "margin-right: 5px;");
            builder.CloseElement();
            builder.AddContent(135, _localize["Select All"].Value);
            builder.CloseElement();
            builder.OpenElement(137, "th");
            builder.AddContent(138, _localize["Model"].Value);
            builder.CloseElement();
            builder.OpenElement(140, "th");
            builder.AddContent(141, _localize["Product Id"].Value);
            builder.CloseElement();
            builder.OpenElement(143, "th");
            builder.AddContent(144, _localize["DHCP"].Value);
            builder.CloseElement();
            builder.OpenElement(146, "th");
            builder.AddContent(147, _localize["Old IP address"].Value);
            builder.CloseElement();
            builder.OpenElement(149, "th");
            builder.AddContent(150, _localize["New IP Address"].Value);
            builder.CloseElement();
            builder.OpenElement(152, "th");
            builder.AddContent(153, _localize["Firmware Version"].Value);
            builder.CloseElement();
            builder.OpenElement(155, "th");
            builder.AddContent(156, _localize["Description"].Value);
            builder.CloseElement();
            builder.OpenElement(158, "th");
            builder.AddContent(159, _localize["Result"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(161, "tbody");
            builder.AddAttribute(162, "class", "text-truncate");
            // Rows render in list order, which is also the order addresses are handed out.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(163, "tr");
                builder.AddAttribute(164, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDragEnter(e, productUpdateVM)));
                builder.AddAttribute(165, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDragLeave(e, productUpdateVM)));
                builder.AddAttribute(166, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDrop(e, productUpdateVM)));
                // Inline script that cancels dragover, which HTML drag and drop requires before an
                // element will accept a drop.
                builder.AddAttribute(167, "ondragover", "event.preventDefault();");
                builder.AddAttribute(168, "class", "draggable " + productUpdateVM.CssClass);
                builder.AddAttribute(169, "draggable", "true");
                builder.AddAttribute(170, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, e => OnItemDragStart(e, productUpdateVM)));
                builder.AddAttribute(176, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnItemDragEnd));

                builder.OpenElement(171, "td");
                builder.OpenElement(172, "input");
                builder.AddAttribute(173, "type", "checkbox");
                builder.AddAttribute(174, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                // Two-way binding of the row checkbox through the "checked" attribute. Changing
                // the selection works the addresses out again, as they are handed out in row order
                // to the selected rows only.
                builder.AddAttribute(175, "onchange", EventCallback.Factory.CreateBinder(this, value => { productUpdateVM.IsSelected = value; RefreshIPAddressAssociations(); }, productUpdateVM.IsSelected));
                // Tells the renderer that the onchange handler updates "checked", keeping the
                // browser's checkbox state and the render tree in step.
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(177, "td");
                builder.AddContent(178, productUpdateVM.Model);
                builder.CloseElement();

                builder.OpenElement(180, "td");
                builder.AddContent(181, productUpdateVM.Id);
                builder.CloseElement();

                builder.OpenElement(183, "td");
                // This column is the product's current DHCP state, not the form's switch.
                if (productUpdateVM.IsDhcpEnabled)
                {
                    builder.AddMarkupContent(184, "<i class=\"fa fa-check\" aria-hidden=\"true\"></i>");
                }
                else
                {
                    builder.AddMarkupContent(185, "<i class=\"fa fa-times\" aria-hidden=\"true\"></i>");
                }
                builder.CloseElement();

                builder.OpenElement(187, "td");
                builder.AddContent(188, productUpdateVM.IPAddress);
                builder.CloseElement();

                builder.OpenElement(190, "td");
                // Shows "-" or the address computed for the row; unselected rows keep whatever was
                // last set.
                builder.AddContent(191, productUpdateVM.NewIPAddress);
                builder.CloseElement();

                builder.OpenElement(193, "td");
                builder.AddContent(194, productUpdateVM.FirmwareVersion);
                builder.CloseElement();

                builder.OpenElement(196, "td");
                builder.AddContent(197, productUpdateVM.Description);
                builder.CloseElement();

                builder.OpenElement(199, "td");
                // Status text under the Result heading, re-rendered through the service's status
                // events during an update.
                builder.AddContent(200, productUpdateVM.StateDetails);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Closes the outer container; the submit button follows, still inside the EditForm, so
            // it submits this form.
            builder.CloseElement();

            // Submit button
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(204, "button");
            builder.AddAttribute(205, "class", "btn btn-primary");
            builder.AddAttribute(206, "type", "submit");
            // Disabled while the base class reports an update in progress.
            builder.AddAttribute(207, "disabled", _isUpdateInProgress);
            builder.AddContent(208, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
