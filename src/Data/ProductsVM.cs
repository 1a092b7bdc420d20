/*
 * Read-only interfaces, each exposing one string property, so code can treat any item by its IP
 * address, firmware version or firmware identifier.
 */
using Allanor.RecoveryTool.Components.SharedComponents;
using Microsoft.Extensions.FileSystemGlobbing;
using static System.Net.Mime.MediaTypeNames;

namespace Allanor.RecoveryTool.Data
{
    public interface IHasIp
    {
        string IPAddress { get; }
    }
    public interface IHasFirmwareVersion
    {
        string FirmwareVersion { get; }
    }

    public interface IHasFirmwareId
    {
        string FirmwareId { get; }
    }
}
