using Allanor.RecoveryTool.Tools.Tftp;

namespace Allanor.RecoveryTool.Tests;

public class TftpTests
{
    [Fact]
    public void TheDevicesErrorPacketFailsTheTransferWithItsCodeAndMessage()
    {
        _ = Devices.Store;
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[100]);
        var session = new TFTPSession();
        (short, string)? failure = null;
        session.TransferFailed += (code, message) => failure = (code, message);
        string error = "";

        // Out of emergency mode, the locked device refuses TFTP until tftp_enable.cgi opens it.
        session.Transfer(new TftpFirmwareUpdateRequest { ProductIPAddress = "10.77.0.42", DataPath = file, IsProductInEmergencyUpgrade = true }, ref error);

        Assert.Equal(((short)2, "TFTP not enabled"), failure);
    }

    [Fact]
    public void BlockNumbersCarryIntoTheHighByteAndWrapAfter65535()
    {
        var builder = new PacketBuilder();
        byte[] Ack(int high, int low) => [0, 4, (byte)high, (byte)low];

        Assert.Equal(new[] { 1, 0 }, builder.IncrementBock(Ack(0, 255), new int[2]));
        Assert.Equal(new[] { 0, 0 }, builder.IncrementBock(Ack(255, 255), new int[2]));
        Assert.Equal(new byte[] { 0, 3, 1, 0, 7 }, builder.Data([7], 1, 0));
    }
}
