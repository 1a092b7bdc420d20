using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using Allanor.RecoveryTool.Data;
using System.Threading.Tasks;
using System.Linq;

namespace Allanor.RecoveryTool.Components.UpdateComponents;

/// <summary>
/// <para>Class name:     <see cref="Components.UpdateComponents.BaseUpdateComponent"/></para>
/// <para>Creation:       2024/12/17</para>
/// <para>Description:    See <see cref="Components.UpdateComponents.BaseUpdateComponent"/></para>
/// <para>Update:         2024/12/17</para>
/// </summary>
public abstract class BaseUpdateComponent : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Products to update
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter] public ProductVM[] Products { get; set; }

    /// <summary>
    /// <see cref="Blazored.Toast.Services.ToastService"/> injection
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    protected IToastService _toastService { get; set; }

    /// <summary>
    /// Localization injection
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    protected IStringLocalizer<BaseUpdateComponent> _localize { get; set; }

    /// <summary>
    /// Emergency updates
    /// </summary>
    protected List<ProductUpdateVM> _productUpdateVMs;

    protected EditContext _editContext;
    protected bool _isUpdateInProgress;

    /// <summary>
    /// Every product passed in starts selected; Products must be set before initialization or
    /// Select throws.
    /// </summary>
    protected override void OnInitialized()
    {
        _productUpdateVMs = Products.Select(p => new ProductUpdateVM(p) { IsSelected = true }).ToList();
    }

    /// <summary>
    /// End of wizard
    /// </summary>
    protected async Task HandleValidSubmit()
    {
        // _editContext must be assigned by the derived component before submit, otherwise this
        // dereferences null.
        bool isFormValid = _editContext.Validate();

        if (isFormValid)
        {
            await StartUpdates();
        }
    }

    public async Task StartUpdates()
    {
        // With nothing selected no request is sent and a warning toast is shown instead.
        if (_productUpdateVMs.Any(x => x.IsSelected))
        {
            // Disable x buttons 
            _isUpdateInProgress = true;

            // We need to do that to refrsh the scope
            await Task.Delay(500);

            // If this throws, _isUpdateInProgress stays true, because it is not reset in a finally
            // block.
            await SendUpdateRequestsAsync();

            _isUpdateInProgress = false;
        }
        else
        {
            _toastService.ShowWarning(_localize["You have to select at least one product to update"]);
        }
    }

    /// <summary>
    /// Check each Selected Products if they are in the product catalog, and update them
    /// </summary>
    public abstract Task SendUpdateRequestsAsync();

}
