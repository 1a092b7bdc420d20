/*
 * Lets the user pick a catalog archive, copies it to a uniquely named local zip file and keeps
 * that path. UpdateCatalog later hands the path to CatalogService and reports the outcome with
 * localized toasts. Only one copy is kept at a time: a new selection deletes the previous file and
 * Dispose deletes the last one. A failed copy clears both the name and the path, so UpdateCatalog
 * warns instead of using an old file.
 */
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Net.Http.Headers;

namespace Allanor.RecoveryTool.Components.Pages
{
    public partial class SettingPage : ComponentBase, IDisposable
    {
        [Inject]
        private IStringLocalizer<SettingPage> _localize { get; set; }
        [Inject]
        private CatalogService _catalogService { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }

        private string _selectedCatalogFileName;
        private string _selectedCatalogPath;
        private bool _isSelectionInProgress;

        private async void OnFileSelection(InputFileChangeEventArgs e)
        {
            // Only the first file is used. GetMultipleFiles throws if more than ten files were
            // picked, and that throw happens before the try block.
            var browserFile = e.GetMultipleFiles(maximumFileCount: 10).FirstOrDefault();

            if (browserFile != null)
            {
                try
                {
                    _isSelectionInProgress = true;
                    // Deletes the earlier copy before it is replaced, so older copies are not left
                    // on disk.
                    if (!string.IsNullOrEmpty(_selectedCatalogPath))
                    {
                        FileUtilities.RemoveFile(_selectedCatalogPath);
                    }

                    _selectedCatalogFileName = browserFile.Name;
                    // Passing the file's own size as the limit lifts the 512,000-byte default cap
                    // of OpenReadStream.
                    using var stream = browserFile.OpenReadStream(browserFile.Size);
                    _selectedCatalogPath = await FileUtilities.SaveAndGetUniqueNamedFilePathAsync(stream: stream, prefix: "Catalogs", extension: "zip");
                }
                catch (Exception ex)
                {
                    // Clearing both fields makes a later UpdateCatalog show the warning instead of
                    // using a path that may be half-written.
                    _selectedCatalogFileName = String.Empty;
                    _selectedCatalogPath = String.Empty;
                    Console.WriteLine($"Cannot select file, error: {ex.Message}");
                }
                finally
                {
                    _isSelectionInProgress = false;
                    // In finally so the progress flag is reset and the page rerenders on success
                    // and on failure alike.
                    StateHasChanged();
                }
            }
        }


        private async void UpdateCatalog()
        {
            if (!string.IsNullOrEmpty(_selectedCatalogPath))
            {
                (var result, var error) = _catalogService.TryToUpdateCatalogs(_selectedCatalogPath);
                // TryToUpdateCatalogs reports success as a flag, with error text returned for the
                // failure toast.
                if (result)
                {
                    _toastService.ShowSuccess(_localize["The products catalog has been successfully update"]);
                }
                else
                {
                    _toastService.ShowError(_localize[$"Failed to update the products catalog, error : {error}"]);
                }
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select a valid products catalog."]);
            }
        }

        public void Dispose()
        {
            // Removes the last saved copy when the page is torn down.
            if (!string.IsNullOrEmpty(_selectedCatalogPath))
            {
                FileUtilities.RemoveFile(_selectedCatalogPath);
            }
        }
    }

}
