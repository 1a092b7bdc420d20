/*
 * Wraps a ProductVM so its identity and network fields can be read through this object, while
 * keeping separate editable state for an update: selection, a DHCP flag, a new IP address, state
 * details and a CSS class. The read-only properties are looked up on the wrapped product on every
 * access, so they always show its current values.
 */
using Allanor.RecoveryTool.Data.Udap;

using Blazored.Toast.Services;

using System.Net;

using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Allanor.RecoveryTool.Data
{
    public class ProductUpdateVM
    {
        private ProductVM _product;

        /// <summary>
        /// New instances start selected, unlike ProductVM, whose IsSelected defaults to false.
        /// </summary>
        public bool IsSelected { get; set; }= true;
        public ProductUpdateVM(ProductVM product) 
        {
            _product = product;
            // The DHCP flag is copied once here, so later edits to it stay on this object and
            // never reach the wrapped product.
            IsDhcpEnabled = _product.IsDhcpEnabled;
        }
        public string StateDetails { get; set; }
        public string Model { get => _product.Model; }
        public int Code { get => _product.Code; }

        public string Id { get => _product.Id; }

        public string IPAddress { get => _product.IPAddress; }
        public string FirmwareVersion { get => _product.FirmwareVersion; }
        public string Description { get => _product.Description; }
        public string MACAddress { get => _product.MACAddress; }

        public bool IsDhcpEnabled { get; set; }

        public string ListeningInterfaceIPAddress { get => _product.ListeningInterfaceIPAddress; }
        public string ListeningInterfaceName { get => _product.ListeningInterfaceName; }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public string? NewIPAddress { get; set; }

        //Global var for Loader component, to distinguish in loading (yellow) and loaded (green) icons.
        public string? CssClass { get; set; }
    }
}
