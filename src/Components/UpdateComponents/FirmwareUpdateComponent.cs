/*
 * A Blazor form for pushing a firmware image to chosen products: the user uploads a .bin file,
 * enters a password, ticks rows in a product table and presses Start. Each upload is saved to a
 * uniquely named file whose path is kept in the view model. The previous file is deleted on each
 * new pick, and the last one is deleted when the component is disposed. Sending passes the ticked
 * products and the view model to the injected service and re-renders on its status events. The
 * markup is built by hand with fixed sequence numbers, so later edits must keep them unique and
 * stable.
 */
using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.RecoveryTool.Components.UpdateComponents
{
    public class FirmwareUpdateComponent : BaseUpdateComponent, IDisposable
    {
        #region variables
        /// <summary>
        /// Added as a valueless attribute on every element this component emits, so CSS selectors
        /// keyed on this attribute also match the hand-built markup.
        /// </summary>
        private const string CssScope = "b-in401m49fu";

        [Inject]
        protected FirmwareUpdateService _firmwareUpdateService { get; set; } = default!;

        /// <summary>
        /// Holds the saved firmware path and the password, and backs the EditContext. It is created
        /// in OnInitialized, so it is unset until then.
        /// </summary>
        private FirmwareUpdateVM _firmwareUpdateVM = default!;
        /// <summary>
        /// Text of the label next to the picker; a failed save resets it to empty.
        /// </summary>
        private string _selectedFileName = default!;
        /// <summary>
        /// True from the start of a file save until it ends; it disables both the picker and the
        /// Start button.
        /// </summary>
        private bool _isSelectionInProgress = false;
        /// <summary>
        /// Tracks only the header toggle. Ticking or unticking single rows does not change it, so
        /// the header can disagree with the rows.
        /// </summary>
        private bool _isAllSelected = false;
        #endregion

        #region Override method

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The EditContext wraps the view model so that the DataAnnotationsValidator in the
            // form checks its properties.
            _firmwareUpdateVM = new FirmwareUpdateVM(_localize);
            _editContext = new EditContext(_firmwareUpdateVM);
        }

        #endregion

        #region method
        public override async Task SendUpdateRequestsAsync()
        {
            // With no saved file the method returns without sending anything and without raising
            // an error.
            if (!string.IsNullOrEmpty(_firmwareUpdateVM.FirmwarePath))
            {
                // Each status event waits 500 ms and then re-renders through InvokeAsync, because
                // the event may be raised off the renderer's synchronization context.
                Func<Task> UpdateHandler = async () =>
                {
                    await Task.Delay(500);
                    await InvokeAsync(StateHasChanged);
                };

                // The handler is attached only for this run and detached afterwards, even when the
                // run throws, so later status events from the shared service do not re-render this
                // component.
                _firmwareUpdateService.UpdateStatusUpdated += UpdateHandler;
                try
                {
                    // Only rows whose IsSelected is true are sent. ToList fixes that set when the
                    // call starts, so ticking rows during the run does not change it.
                    await _firmwareUpdateService.SendUpdateRequestsAsync(_productUpdateVMs.Where(pu => pu.IsSelected == true).ToList(), _firmwareUpdateVM);
                }
                finally
                {
                    _firmwareUpdateService.UpdateStatusUpdated -= UpdateHandler;
                }
            }
        }

        /// <summary>
        /// An async void handler: the form re-renders at its first await, so the explicit
        /// StateHasChanged in finally is what shows the final result. Only the first picked file is
        /// used.
        /// </summary>
        private async void OnFileSelection(InputFileChangeEventArgs e)
        {
            var file = e.GetMultipleFiles(10).FirstOrDefault();
            if (file != null)
            {
                try
                {
                    _isSelectionInProgress = true;
                    // Deleting the earlier upload first leaves at most one saved firmware file per
                    // component.
                    if (!string.IsNullOrEmpty(_firmwareUpdateVM.FirmwarePath))
                    {
                        FileUtilities.RemoveFile(_firmwareUpdateVM.FirmwarePath);
                    }
                    _selectedFileName = file.Name;
                    // Passing the file's own size as the limit lifts the default maximum read size
                    // of OpenReadStream, so large images can be read.
                    using (Stream stream = file.OpenReadStream(file.Size))
                    {
                        // The upload is stored with a name built from "Firmware" and the "bin"
                        // extension, and the returned path becomes the path later sent to the
                        // service.
                        _firmwareUpdateVM.FirmwarePath = await FileUtilities.SaveAndGetUniqueNamedFilePathAsync(stream, "Firmware", "bin");
                    }
                }
                catch (Exception exc)
                {
                    // Clearing the path on failure makes SendUpdateRequestsAsync skip the send. If
                    // an earlier file was already deleted above, no file remains selected.
                    _selectedFileName = string.Empty;
                    _firmwareUpdateVM.FirmwarePath = string.Empty;
                    Console.WriteLine($"Cannot select file, error: {exc.Message}");
                }
                finally
                {
                    // Re-enables the picker and Start whether the save succeeded or not.
                    _isSelectionInProgress = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Flips the header state and copies it to every row. For example, if two of five rows are
        /// ticked and the header is off, one click ticks all five.
        /// </summary>
        private void OnSelectAllClicked()
        {
            _isAllSelected = !_isAllSelected;
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                productUpdateVM.IsSelected = _isAllSelected;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Removes the last saved upload so it does not outlive the component.
        /// </summary>
        public void Dispose()
        {
            if (!string.IsNullOrEmpty(_firmwareUpdateVM.FirmwarePath))
            {
                FileUtilities.RemoveFile(_firmwareUpdateVM.FirmwarePath);
            }
        }
        #endregion

        #region rendering
        /// <summary>
        /// A spinner shows until OnInitialized has created the EditContext.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, "EditContext", _editContext);
            // OnSubmit is used instead of OnValidSubmit, so EditForm runs no validation of its own
            // before calling HandleValidSubmit.
            builder.AddComponentParameter(3, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored; BuildFormContent reads the component's fields
            // directly.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // These display the validation messages for the view model's data annotations.
            builder.OpenComponent<DataAnnotationsValidator>(10);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(11);
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "container p-0 overflow-auto");
            builder.AddAttribute(14, CssScope);

            BuildSettingsFieldset(builder);
            BuildProductTable(builder);

            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mt-3 d-flex justify-content-center");
            builder.AddAttribute(17, CssScope);
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "btn btn-primary");
            builder.AddAttribute(20, "type", "submit");
            // Start stays disabled while an update runs or a file is still being saved.
            builder.AddAttribute(21, "disabled", _isUpdateInProgress || _isSelectionInProgress);
            builder.AddAttribute(22, CssScope);
            builder.AddContent(23, _localize["Start"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one form row that holds the file picker, a label showing the chosen file's name,
        /// and the password input.
        /// </summary>
        private void BuildSettingsFieldset(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "fieldset");
            builder.AddAttribute(101, "class", "form-fieldset");
            builder.AddAttribute(102, CssScope);

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "form-row m-2");
            builder.AddAttribute(105, CssScope);

            builder.OpenElement(106, "label");
            builder.AddAttribute(107, "for", "inputNewElementFile");
            builder.AddAttribute(108, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddAttribute(109, CssScope);
            builder.AddContent(110, _localize["Select a firmware file (.bin)"]);
            builder.CloseElement();

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "col-md-4 mb-0 mb-md-2");
            builder.AddAttribute(113, CssScope);
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "input-group");
            builder.AddAttribute(116, CssScope);
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "custom-file");
            builder.AddAttribute(119, "id", "inputNewElementFile");
            builder.AddAttribute(120, CssScope);

            builder.OpenComponent<InputFile>(121);
            // Keys that InputFile does not declare as parameters, such as class and
            // aria-describedby, reach the rendered input element as attributes.
            builder.AddComponentParameter(122, "class", "custom-file-input");
            builder.AddComponentParameter(123, "aria-describedby", "inputGroupFileAddon01");
            builder.AddComponentParameter(124, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelection));
            // The picker is locked while a save or an update is running, so a second selection
            // cannot delete or replace the file mid-write or while the devices receive it.
            builder.AddComponentParameter(125, "disabled", _isSelectionInProgress || _isUpdateInProgress);
            builder.CloseComponent();

            builder.OpenElement(126, "label");
            builder.AddAttribute(127, "class", "custom-file-label");
            builder.AddAttribute(128, "style", "overflow: hidden;");
            builder.AddAttribute(129, CssScope);
            // The chosen name is shown here instead of the browser's own file label.
            builder.AddContent(130, _selectedFileName);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(131, "label");
            builder.AddAttribute(132, "for", "inputNewElementPassword");
            builder.AddAttribute(133, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddAttribute(134, CssScope);
            builder.AddContent(135, _localize["Password"]);
            builder.CloseElement();

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "col-md-4 mb-0 mb-md-2");
            builder.AddAttribute(138, CssScope);
            builder.OpenComponent<PasswordInputComponent>(139);
            builder.AddComponentParameter(140, "CssId", "inputNewElementPassword");
            builder.AddComponentParameter(141, "CssClass", "form-control");
            builder.AddComponentParameter(142, "PlaceHolder", (string)_localize["Password"]);
            builder.AddComponentParameter(143, "PasswordValue", _firmwareUpdateVM.Password);
            // Each password change is written straight into the view model, so the value sent with
            // the update is whatever was typed last.
            builder.AddComponentParameter(144, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                _firmwareUpdateVM.Password = value;
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a scrolling table, at most 450 px high, with a header checkbox and one row per
        /// product.
        /// </summary>
        private void BuildProductTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "mt-2");
            builder.AddAttribute(202, CssScope);
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "overflow-auto");
            builder.AddAttribute(205, "style", "max-height: 450px");
            builder.AddAttribute(206, CssScope);
            builder.OpenElement(207, "table");
            builder.AddAttribute(208, "class", "table table-hover");
            builder.AddAttribute(209, CssScope);

            builder.OpenElement(210, "thead");
            builder.AddAttribute(211, "class", "table-light no-wrap text-truncate");
            builder.AddAttribute(212, CssScope);
            builder.OpenElement(213, "tr");
            builder.AddAttribute(214, CssScope);

            builder.OpenElement(215, "th");
            builder.AddAttribute(216, CssScope);
            builder.OpenElement(217, "input");
            builder.AddAttribute(218, "type", "checkbox");
            // The header checkbox mirrors _isAllSelected, not the rows' actual state.
            builder.AddAttribute(219, "checked", _isAllSelected);
            builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnSelectAllClicked()));
            builder.AddAttribute(221, "style", "margin-right: 5px;");
            builder.AddAttribute(222, CssScope);
            builder.CloseElement();
            builder.AddContent(223, _localize["Select All"]);
            builder.CloseElement();

            builder.OpenElement(224, "th");
            builder.AddAttribute(225, CssScope);
            builder.AddContent(226, _localize["Model"]);
            builder.CloseElement();

            builder.OpenElement(227, "th");
            builder.AddAttribute(228, CssScope);
            builder.AddContent(229, _localize["Product Id"]);
            builder.CloseElement();

            builder.OpenElement(230, "th");
            builder.AddAttribute(231, CssScope);
            builder.AddContent(232, _localize["IP Address"]);
            builder.CloseElement();

            builder.OpenElement(233, "th");
            builder.AddAttribute(234, CssScope);
            builder.AddContent(235, _localize["Firmware Version"]);
            builder.CloseElement();

            builder.OpenElement(236, "th");
            builder.AddAttribute(237, CssScope);
            builder.AddContent(238, _localize["Description"]);
            builder.CloseElement();

            builder.OpenElement(239, "th");
            builder.AddAttribute(240, CssScope);
            builder.AddContent(241, _localize["Result"]);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(242, "tbody");
            builder.AddAttribute(243, "class", "text-truncate");
            builder.AddAttribute(244, CssScope);
            // Every row reuses the same sequence numbers and has no key set, so rows are matched
            // by their position when the table is diffed.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                BuildProductRow(builder, productUpdateVM);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one table row; its checkbox is bound two-way to IsSelected, and the remaining
        /// cells are read-only text.
        /// </summary>
        private void BuildProductRow(RenderTreeBuilder builder, ProductUpdateVM productUpdateVM)
        {
            builder.OpenElement(300, "tr");
            builder.AddAttribute(301, CssScope);

            builder.OpenElement(302, "td");
            builder.AddAttribute(303, CssScope);
            builder.OpenElement(304, "input");
            builder.AddAttribute(305, "type", "checkbox");
            // FormatValue, CreateBinder and SetUpdatesAttributeName together do the work of @bind
            // on checked, so the checkbox the browser shows stays in step with IsSelected.
            builder.AddAttribute(306, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
            builder.AddAttribute(307, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value => productUpdateVM.IsSelected = value, productUpdateVM.IsSelected));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(308, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(309, "td");
            builder.AddAttribute(310, CssScope);
            builder.AddContent(311, productUpdateVM.Model);
            builder.CloseElement();

            builder.OpenElement(312, "td");
            builder.AddAttribute(313, CssScope);
            builder.AddContent(314, productUpdateVM.Id);
            builder.CloseElement();

            builder.OpenElement(315, "td");
            builder.AddAttribute(316, CssScope);
            builder.AddContent(317, productUpdateVM.IPAddress);
            builder.CloseElement();

            builder.OpenElement(318, "td");
            builder.AddAttribute(319, CssScope);
            builder.AddContent(320, productUpdateVM.FirmwareVersion);
            builder.CloseElement();

            builder.OpenElement(321, "td");
            builder.AddAttribute(322, CssScope);
            builder.AddContent(323, productUpdateVM.Description);
            builder.CloseElement();

            builder.OpenElement(324, "td");
            builder.AddAttribute(325, CssScope);
            // The Result column reads StateDetails on each render, so the delayed re-renders
            // during an update show its current value.
            builder.AddContent(326, productUpdateVM.StateDetails);
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion
    }
}
