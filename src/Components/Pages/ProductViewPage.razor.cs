/*
 * Loads the locally discovered products from DiscoveryService into _products when the page starts,
 * and backs a paged, sortable grid in which rows can be selected. A refresh clears the list,
 * pauses, reloads it and resets paging to the first page. Selection lives on each ProductVM's
 * IsSelected flag. The two update handlers collect the selected products into an array and open a
 * modal with it, or show a localized warning when nothing is selected. Page and page-size handlers
 * only change fields and rerender.
 */
using Allanor.RecoveryTool.Components.ProductViewComponents;
using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Components.UpdateComponents;
using Allanor.RecoveryTool.Data;
using Allanor.RecoveryTool.Helpers;
using Allanor.RecoveryTool.Services;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Reflection.Metadata;

namespace Allanor.RecoveryTool.Components.Pages
{
    public partial class ProductViewPage
    {
        [Inject]
        private IStringLocalizer<ProductViewPage> _localize { get; set; }
        [Inject]
        private DiscoveryService _discoveryService { get; set; }
        [Inject]
        private IModalService _modalService { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }

        private List<ProductVM> _products;

        private SortingGrid<ProductVM> _sortingGrid;
        private bool _isDiscoveryInProgress;
        int _currentPage;
        int _totalSize;
        private int _pageSize = 20;

        private bool _isAllSelected;


        protected override async Task OnInitializedAsync()
        {
            await RefreshLocalDiscoveredProductsAsync();
        }



        /// <summary>
        /// Chooses the ordering by column name: three columns use SortingGridHelper, and every
        /// other column is ordered by reflection on the property with that name.
        /// </summary>
        private IEnumerable<ProductVM> GetSortedProducts(string columnName, bool isSortedAscending, IEnumerable<ProductVM> productVMs)
        {

            switch (columnName)
            {
                case "IPAddress":
                    // The helper is given _products rather than the productVMs argument. Its items
                    // come back under another type, so each one is cast back to ProductVM.
                    return SortingGridHelper.SortByIp(isSortedAscending, _products)
                        .Select(s => (ProductVM)s);
                case "FirmwareVersion":
                    return SortingGridHelper.SortByVersion(isSortedAscending, _products)
                       .Select(s => (ProductVM)s);
                case "FirmwareId":
                    return SortingGridHelper.SortByFirmware(isSortedAscending, _products)
                       .Select(s => (ProductVM)s);
                default:
                    {
                        // Any other column is ordered by the raw value of the property with the
                        // same name; as in SortingGridHelper, false sorts ascending.
                        if (!isSortedAscending)
                            productVMs =
                                productVMs.OrderBy(x => x.GetType().GetProperty(columnName)
                                .GetValue(x, null));
                        else
                            productVMs =
                                productVMs.OrderByDescending(x => x.GetType().GetProperty(columnName)
                                .GetValue(x, null));
                    }
                    break;
            }

            return productVMs;
        }

        private async Task RefreshLocalDiscoveredProductsAsync()
        {
            // Set before the first await so that a render during the delay and the load can show
            // that discovery is running.
            _isDiscoveryInProgress = true;

            // Null-conditional because on the first call, from OnInitializedAsync, _products has
            // not been assigned yet.
            _products?.Clear();

            await Task.Delay(500);

            _products = await _discoveryService.GetLocalDiscoveredProductsAsync();
            // Back to the first page, because the new list may be shorter than the old page
            // offset.
            _currentPage = 0;
            _totalSize = _products.Count();

            _isDiscoveryInProgress = false;
            // Explicit rerender, since this also runs from an async void handler outside the
            // normal event flow.
            StateHasChanged();
        }


        private void OnSelectAllClicked(ChangeEventArgs e)
        {
            Console.WriteLine("OnSelectAllClicked");
            // The handler ignores the checkbox value in e and flips the stored flag instead. After
            // every row is selected, the next click clears them all.
            _isAllSelected = !_isAllSelected;

            // Applies to every loaded product, including those on other pages than the current
            // one.
            _products.ForEach(product => product.IsSelected = _isAllSelected);
            StateHasChanged();
        }

        private void OnPageChanged(PageNumberChangeEventArgs args)
        {
            _currentPage = args.CurrentPage;
            StateHasChanged();
        }

        private async void OnPageSizeChanged(PageSizeChangeEventArgs args)
        {
            // Resets the page index because the old one may not exist at the new size. With 150
            // products, page 4 at size 20 is past the end once the size is 100, which leaves only
            // pages 0 and 1.
            _currentPage = 0;
            _pageSize = args.PageSize;
            StateHasChanged();
        }

        private async void OnRefreshLocalDiscoveredProductsRequested()
        {
            await RefreshLocalDiscoveredProductsAsync();
        }


        /// <summary>
        /// Where is lazy, so Any and ToArray each run the filter. The array fixes the selection
        /// passed to the modal under "Products". Awaiting Result blocks until the modal closes, and
        /// its outcome is discarded.
        /// </summary>
        private async void OnUpdateSelectedProductFirmwaresRequested()
        {
            var selectedProducts = _products.Where(p => p.IsSelected);
            if (selectedProducts.Any())
            {
                var parameters = new ModalParameters();
                parameters.Add("Products", selectedProducts.ToArray());
                await _modalService.Show<FirmwareUpdateComponent>(_localize["Update firmware for the selected products"], parameters).Result;
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select at one product to perform this action"]);
            }
        }

        private async void OnUpdateSelectedProductNetworkInterfaceSettingsRequested()
        {
            Console.WriteLine("OnUpdateSelectedProductNetworkInterfaceSettingsRequested");
            // Same flow as the firmware handler, but it opens the network interface update modal.
            var selectedProducts = _products.Where(p => p.IsSelected);
            if (selectedProducts.Any())
            {
                var parameters = new ModalParameters();
                parameters.Add("Products", selectedProducts.ToArray());
                await _modalService.Show<NetworkInterfaceUpdateComponent >(_localize["Update network interface for the selected products"], parameters).Result;
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select at one product to perform this action"]);
            }
        }
    }
}
