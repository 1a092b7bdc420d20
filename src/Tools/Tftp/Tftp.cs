/*
 * Holds the TFTP data holders and three services. CatalogService loads the product catalog from
 * Catalogs.json in the application folder and decides once whether advanced features are on.
 * DiscoveryService uses that catalog to filter and enrich the products found on the local network.
 * FirmwareUpdateService pushes a firmware file to several products in parallel through one
 * TFTPSession per product. Like the IP service, it reports progress through StateDetails and the
 * UpdateStatusUpdated event.
 */
using Allanor.RecoveryTool.Services;
using Allanor.RecoveryTool.Tools.Tftp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Text;

namespace Allanor.RecoveryTool.Tools.Tftp
{
    /// <summary>
    /// Carries everything that one TFTP firmware push needs for one product.
    /// </summary>
    public class TftpFirmwareUpdateRequest
    {
        public string? ProductIPAddress { get; set; }
        public string? DataPath { get; set; }
        public string? Password { get; set; }
        public bool IsProductInEmergencyUpgrade { get; set; }
    }

    public class TransferOptions
    {
        public TransferType Action { get; set; }
        public string? LocalFilename { get; set; }
        public string? RemoteFilename { get; set; }
        public IPAddress? Host { get; set; }
    }
}

namespace Allanor.RecoveryTool.Services
{
    /// <summary>
    /// Keeps the catalog list in memory. GetProductCatalog and DiscoveryService read that list, and
    /// ReloadCatalogs and TryToUpdateCatalogs replace it.
    /// </summary>
    public class CatalogService
    {
        private const string SERVER_ADVANCED_KEY = "<advanced-features-key>";
        private readonly ILogger<CatalogService> _logger;
        private readonly IStringLocalizer<CatalogService> _localize;
        private readonly string _wmCatalogDataFilename;
        private readonly string _wmCatalogPath;
        private readonly bool _areAdvancedFeaturesActivated;
        private List<Data.Catalog>? _catalogs = default;

        public CatalogService(IConfiguration configuration, ILogger<CatalogService> logger, IStringLocalizer<CatalogService> localize)
        {
            _logger = logger;
            _localize = localize;
            // BaseDirectory ends with a separator, so joining the strings gives a path inside the
            // application folder.
            _wmCatalogPath = AppDomain.CurrentDomain.BaseDirectory;
            _wmCatalogDataFilename = _wmCatalogPath + "Catalogs.json";
            ReloadCatalogs();
            // Advanced features are turned on only when the configured AdvancedFeaturesHash equals
            // the Base64 SHA-256 of the UTF-8 bytes of SERVER_ADVANCED_KEY. This is decided once
            // at construction, so a later change to the configuration has no effect.
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(SERVER_ADVANCED_KEY));
                string secretHash = Convert.ToBase64String(hash);
                string? advancedFeaturesHash = configuration["AdvancedFeaturesHash"];
                if (!string.IsNullOrEmpty(advancedFeaturesHash)
                && advancedFeaturesHash == secretHash)
                {
                    _areAdvancedFeaturesActivated = true;
                }
            }
        }

        public void ReloadCatalogs()
        {
            // A missing file, invalid JSON or a null result all end in the catch and load the
            // built-in defaults, so the service always starts with a list. A null Items list is
            // kept as null, and GetProductCatalog then returns the fallback entry.
            try
            {
                string jsonString = File.ReadAllText(_wmCatalogDataFilename);
                Data.CatalogData? catalogData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data.CatalogData>(jsonString);
                _catalogs = catalogData!.Items;
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot parse catalog file, error " + ex.Message);
                _catalogs = Data.Catalog.GetDefaultValues();
            }
        }

        public Data.Catalog GetProductCatalog(int productCode)
        {
            // The first entry whose code matches wins. An unknown code, or no list at all, gives a
            // new "Unknown" catalog with code -1.
            return _catalogs?.FirstOrDefault(c => c.Code == productCode) ?? new Data.Catalog("Unknown", -1, "unknown");
        }

        public (bool, string) TryToUpdateCatalogs(string catalogFilePath)
        {
            try
            {
                // Unpacks the archive over the application folder and overwrites existing files.
                // If the archive holds no Catalogs.json, the reload simply reads the old file
                // again.
                System.IO.Compression.ZipFile.ExtractToDirectory(catalogFilePath, _wmCatalogPath, true);
                ReloadCatalogs();

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during update product catalog, error: {ex.Message} type {ex.GetType()}");
                return (false, ex.Message);
            }
        }

        public bool AreAdvancedFeaturesActivated()
        {
            return _areAdvancedFeaturesActivated;
        }
    }

    /// <summary>
    /// A discovery run waits DISCOVERY_TIMEOUT_S seconds for answers and never throws: any failure
    /// gives an empty list.
    /// </summary>
    public class DiscoveryService
    {
        private int EMERGENCY_MODE_CODE = 0;
        private readonly ILogger<DiscoveryService> _logger;
        private readonly CatalogService _catalogService;
        private int DISCOVERY_TIMEOUT_S = 2;

        public DiscoveryService(ILogger<DiscoveryService> logger, CatalogService catalogService)
        {
            _logger = logger;
            _catalogService = catalogService;
        }

        public async Task<List<Data.ProductVM>> GetLocalDiscoveredProductsAsync()
        {
            try
            {
                var productList = await Data.Udap.LocalRequestHandler.GetLocalDiscoveredItems(_logger, DISCOVERY_TIMEOUT_S);
                // Without advanced features, only products that answer with code 0 are kept. With
                // them, every discovered product is kept.
                var productVMs = productList.Where(dpi => dpi.Code == EMERGENCY_MODE_CODE || _catalogService.AreAdvancedFeaturesActivated()).Select(item => BuildProduct(item)).ToList();
                // Duplicates are removed after building, using Data.ProductComparer for equality.
                return productVMs.Distinct(new Data.ProductComparer()).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during discovering local products, error: " + ex.Message);
                return new List<Data.ProductVM>();
            }
        }

        /// <summary>
        /// Adds the catalog's model and photo to the product; an unknown code gets the values of
        /// the fallback "Unknown" entry.
        /// </summary>
        private Data.ProductVM BuildProduct(Data.Udap.LocalDiscoveredItem localDiscoveredItem)
        {
            Data.ProductVM product = new(localDiscoveredItem);
            var productCatalog = _catalogService.GetProductCatalog(localDiscoveredItem.Code!);
            product.Model = productCatalog.Model;
            product.Photo = productCatalog.Photo;
            return product;
        }
    }

    /// <summary>
    /// Sends one TFTP transfer per product in parallel and finishes when all of them have ended.
    /// Failures are recorded per product and never thrown to the caller.
    /// </summary>
    public class FirmwareUpdateService
    {
        private const int BAD_FIRMWARE_FILE_ERROR_CODE = 5;
        public event Func<Task>? UpdateStatusUpdated;
        public async Task SendUpdateRequestsAsync(List<Data.ProductUpdateVM> productUpdateVMs, Data.FirmwareUpdateVM firmwareUpdateVM)
        {
            var tasks = productUpdateVMs.Select(pu => Task.Run(() =>
            {
                try
                {
                    pu.StateDetails = "In Progress";
                    UpdateStatusUpdated?.Invoke();
                    TFTPSession session = new();
                    string localErrorMessage = "";
                    // Code 0 marks a product in emergency mode, and the flag is passed on in the
                    // TFTP request.
                    bool isProductInEmergencyUpgrade = pu.Code == 0;
                    try
                    {
                        TFTPSession.TransferFailedHandler? transferFailedHandler = null;
                        // Each handler unsubscribes itself the first time it runs, so a session
                        // reports failure or success at most once through it. Error code 5 is
                        // shown as an incompatible firmware file.
                        transferFailedHandler = new((errorCode, errorMessage) =>
                        {
                            if (errorCode == BAD_FIRMWARE_FILE_ERROR_CODE)
                            {
                                errorMessage = "Incompatible firmware file";
                            }
                            pu.StateDetails = $"Error : {errorMessage} ({errorCode})";
                            UpdateStatusUpdated?.Invoke();
                            session.TransferFailed -= transferFailedHandler;
                        });
                        session.TransferFailed += transferFailedHandler;

                        TFTPSession.TransferFinishedHandler? transferFinishedHandler = null;
                        transferFinishedHandler = new(() =>
                        {
                            pu.StateDetails = "Success";
                            UpdateStatusUpdated?.Invoke();
                            session.TransferFinished -= transferFinishedHandler;
                        });
                        session.TransferFinished += transferFinishedHandler;

                        var request = new TftpFirmwareUpdateRequest()
                        {
                            ProductIPAddress = pu.IPAddress,
                            DataPath = firmwareUpdateVM.FirmwarePath,
                            Password = firmwareUpdateVM.Password,
                            IsProductInEmergencyUpgrade = isProductInEmergencyUpgrade
                        };

                        // Errors can come back through the ref message as well as through the
                        // TransferFailed event. Whichever writes StateDetails last is what the
                        // product ends up showing.
                        session.Transfer(request, ref localErrorMessage);
                        if (!string.IsNullOrEmpty(localErrorMessage))
                        {
                            pu.StateDetails = "Error : " + localErrorMessage;
                            UpdateStatusUpdated?.Invoke();
                        }
                    }
                    catch (Exception internalEx)
                    {
                        pu.StateDetails = "Error : " + internalEx.Message;
                        UpdateStatusUpdated?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    // The outer catch covers failures before the inner try, such as creating the
                    // TFTPSession.
                    pu.StateDetails = "Error : " + ex.Message;
                    UpdateStatusUpdated?.Invoke();
                }
            }));

            await Task.WhenAll(tasks);
        }
    }
}
