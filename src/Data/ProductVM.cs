/*
 * Turns a LocalDiscoveredItem into a row model for a sortable grid by copying its fields in the
 * constructor. Each property carries a SortingGrid attribute with a label, visibility flags and
 * CSS classes for the table head. ProductComparer makes two products equal exactly when their Id
 * strings match, so hash-based sets and LINQ set operations that use it treat products with the
 * same Id as one.
 */
using Allanor.RecoveryTool.Components.SharedComponents;
using Allanor.RecoveryTool.Data.Udap;

using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

using System.Collections;

namespace Allanor.RecoveryTool.Data
{
    public class ProductVM : IIsSelectable,IHasIp, IHasFirmwareVersion, IHasFirmwareId
    {
        /// <summary>
        /// Model, Photo and FirmwareName are not copied, so they stay null until assigned
        /// elsewhere. IsSelected starts false.
        /// </summary>
        public ProductVM(LocalDiscoveredItem localDiscoveredItem)
        {
            Id = localDiscoveredItem.Id;
            Code = localDiscoveredItem.Code;
            SerialNumber= localDiscoveredItem.SerialNumber;
            IPAddress = localDiscoveredItem.IPAddress;
            FirmwareId = localDiscoveredItem.FirmwareId;
            FirmwareVersion = localDiscoveredItem.FirmwareVersion;
            FirmwareExtension = localDiscoveredItem.FirmwareExtension;
            ListeningInterfaceIPAddress= localDiscoveredItem.ListeningInterfaceIPAddress;
            ListeningInterfaceName = localDiscoveredItem.ListeningInterfaceName;
            MACAddress=localDiscoveredItem.MACAddress;
            Description = localDiscoveredItem.Description;
            IPGateway = localDiscoveredItem.IPGateway;
            IPMask = localDiscoveredItem.IPMask;
            IsDhcpEnabled = localDiscoveredItem.IsDhcpEnabled;
        }

        /// <summary>
        /// The selection column keeps its cell but shows no header.
        /// </summary>
        [SortingGrid(nameof(IsSelected), IsHeaderVisible = false)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Columns marked IsVisible = false keep their data on the object but are flagged as hidden
        /// in the grid.
        /// </summary>
        [SortingGrid(nameof(Code), IsVisible = false)]
        public int Code { get; set; }

        [SortingGrid(nameof(Model), ClassThead = "d-table-cell align-middle")]
        public string Model { get; set; }

        [SortingGrid(nameof(Photo), IsVisible = false)]
        public string? Photo { get; set; }

        /// <summary>
        /// Where the first argument is a literal such as "Product Id", it replaces the property
        /// name as the label.
        /// </summary>
        [SortingGrid("Product Id", ClassThead = "d-table-cell align-middle")]
        public string Id { get; set; }

        /// <summary>
        /// The Bootstrap classes "d-none d-xl-table-cell" hide this header below the xl breakpoint
        /// and show it as a table cell from xl upward. Columns using "d-table-cell" are shown at
        /// every width.
        /// </summary>
        [SortingGrid("Serial Number", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string SerialNumber { get; set; }

        [SortingGrid("IP Address", ClassThead = "d-table-cell align-middle")]
        public string IPAddress { get; set; }

        [SortingGrid(nameof(IPGateway), IsVisible = false)]
        public string IPGateway { get; set; }

        [SortingGrid(nameof(IPMask), IsVisible = false)]
        public string IPMask { get; set; }


        [SortingGrid(nameof(IsDhcpEnabled), IsVisible =false)]
        public bool IsDhcpEnabled { get; set; }
        /// <summary>
        /// FirmwareId is the column labelled "Firmware". FirmwareName, though present, is hidden.
        /// </summary>
        [SortingGrid("Firmware", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string FirmwareId { get; set; }

        [SortingGrid(nameof(FirmwareName), IsVisible = false)]
        public string? FirmwareName { get; set; }

        [SortingGrid("Firmware Version", ClassThead = "d-table-cell align-middle")]
        public string FirmwareVersion { get; set; }

        [SortingGrid(nameof(FirmwareExtension), IsVisible = false)]
        public string FirmwareExtension { get; set; }

        [SortingGrid(nameof(Description), ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string Description { get; set; }

        [SortingGrid (nameof(ListeningInterfaceIPAddress), IsVisible = false)]
        public string ListeningInterfaceIPAddress { get; set; }

        [SortingGrid(nameof(ListeningInterfaceName), IsVisible = false)]
        public string? ListeningInterfaceName { get; set; }

        [SortingGrid(nameof(MACAddress), IsVisible = false)]
        public string MACAddress { get; set; }
    }

    /// <summary>
    /// Equality rests only on Id. For example, two products with Id "A" but different IP addresses
    /// count as equal, and only one of them is kept by Distinct.
    /// </summary>
    public class ProductComparer : IEqualityComparer<ProductVM>
    {
        /// <summary>
        /// Two null references are equal by the first check. A single null is never equal to a
        /// product. Otherwise the Ids are compared with string ==, which is ordinal and
        /// case-sensitive, so "a" and "A" differ.
        /// </summary>
        public bool Equals(ProductVM? x, ProductVM? y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the products' properties are equal.
            return x.Id == y.Id;
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(ProductVM dp)
        {
            //Check whether the object is null
            if (dp is null)
                return 0;

            //Get hash code for the Id field if it is not null.
            var hashProductId = dp.Id is null ? 0 : dp.Id.GetHashCode();

            //Calculate the hash code for the product.
            return hashProductId;
        }
    }
}
