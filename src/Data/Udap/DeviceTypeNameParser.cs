/*
 * Splits a device type name at underscores into model, firmware id, version and extension, each of
 * which starts as an empty string.
 */
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Allanor.RecoveryTool.Data.Udap;

public class DeviceTypeNameParser
{
  public string Model { get; set; }
  public string FirmwareId { get; set; }
  public string FirmwareVersion { get; set; }
  public string Extension { get; set; }
  public DeviceTypeNameParser()
  {
    Model = "";
    FirmwareId = "";
    FirmwareVersion = "";
    Extension = "";
  }
  public void SplitInfo(string DeviceTypeName)
  {
    string[] words = DeviceTypeName.Split('_');

    // The fields are set only when there are exactly four parts. For example, "X_Y_Z" or
    // "W_X_Y_Z_Q" leaves the earlier values as they were.
    if(words.Length == 4)
    {
      Model = words[0];
      FirmwareId = words[1];
      FirmwareVersion = words[2];
      Extension = words[3];
    }
  }
}
