/*
 * Holds settings for a local discovery run: a timeout, a listening port and interface, and a MAC
 * address that defaults to empty.
 */
namespace Allanor.RecoveryTool.Data.Udap;

public class LocalDiscoveryRequest
{
    #region Properties
    public int Timeout_S { get; set; }

    public int ListeningPort { get; set; }

    public string ListeningInterfaceIPAddress { get; set; }

    public string ListeningInterfaceName { get; set; }

    public string MACAddress { get; set; } = "";
    #endregion Properties

}
