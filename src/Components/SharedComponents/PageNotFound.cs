/*
 * Redirects to the application root as soon as it initializes, using in-app navigation rather than
 * a full page reload.
 */
using Microsoft.AspNetCore.Components;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
    public class PageNotFound : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        protected override void OnInitialized()
        {
            Navigation.NavigateTo("/", forceLoad:false);
        }
    }
}
