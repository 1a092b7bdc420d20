using System.Net;

namespace Allanor.RecoveryTool.Data.Udap;

/// <summary>
/// Identification information
/// </summary>
public class LocalDiscoveredItem
{
    #region Properties

    /// <summary>
    /// Gets or sets the id.
    /// </summary>
    /// <value>
    /// The id.
    /// </value>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the products code.
    /// </summary>
    /// <value>
    /// The code.
    /// </value>
    public int Code { get; set; }

    /// <summary>
    /// Properties below carry no defaults, so strings stay null unless the discovery reply sets
    /// them.
    /// </summary>
    public string SerialNumber { get; set; }

    public string IPAddress { get; set; }

    public string MACAddress { get; set; }

    public string Description { get; set; }

    public string IPGateway { get; set; }

    public string IPMask { get; set; }

    public bool IsDhcpEnabled { get; set; }

    public string FirmwareId { get; set; }

    /// <summary>
    /// Not copied into ProductVM, which leaves its own FirmwareName unset.
    /// </summary>
    public string FirmwareName { get; set; }

    public string FirmwareVersion { get; set; }
    public string FirmwareExtension { get; set; }

    public string ListeningInterfaceIPAddress { get; set; }

    public string ListeningInterfaceName { get; set; }

    /// <summary>
    /// Kept on the discovered item only; ProductVM does not carry it.
    /// </summary>
    public int BrokerPort { get; set; }

    #endregion

    public LocalDiscoveredItem()
    {
    }
}
