/*
 * Runs the TFTP code against devices: a device in the test network namespace that refuses the
 * transfer, a loopback socket that stops answering partway through, and PacketBuilder's
 * block-number arithmetic. The first two read Devices.Store, so outside that namespace they fail
 * with a hint; the last needs no network.
 */
using System.Net;
using System.Net.Sockets;
using Allanor.RecoveryTool.Tools.Tftp;

namespace Allanor.RecoveryTool.Tests;

public class TftpTests
{
    [Fact]
    public void TheDevicesErrorPacketFailsTheTransferWithItsCodeAndMessage()
    {
        // Throws unless RT_DEVICE_STORE is set, naming the command that sets it.
        _ = Devices.Store;
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[100]);
        var session = new TFTPSession();
        (short, string)? failure = null;
        session.TransferFailed += (code, message) => failure = (code, message);
        string error = "";

        // Out of emergency mode, the locked device refuses TFTP until tftp_enable.cgi opens it.
        bool transferred = session.Transfer(new TftpFirmwareUpdateRequest { ProductIPAddress = "10.77.0.42", DataPath = file, IsProductInEmergencyUpgrade = true }, ref error);

        // Code 2 and the text come from the device's ERROR packet through PacketReader.ReadError;
        // a time-out would give the internal error code instead.
        Assert.Equal(((short)2, "TFTP not enabled"), failure);
        Assert.False(transferred);
    }

    [Fact]
    public async Task ATransferWhoseLastBlockGoesUnansweredFails()
    {
        _ = Devices.Store;
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[2000]);
        // A device that goes silent after the first of the two blocks, as when it loses power.
        // It answers on a thread of its own at once, within the session's one-second time-out.
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 69));
        // Bounds each Receive, so if the session never sends, the thread throws and the await
        // below fails the test rather than hanging.
        device.Client.ReceiveTimeout = 10000;
        var silentDevice = Task.Factory.StartNew(() =>
        {
            IPEndPoint? client = null;
            device.Receive(ref client);
            // Opcode 6 is the RFC 2347 option acknowledgement, which answers the write request so
            // the session starts sending DATA.
            device.Send([0, 6], 2, client);
            device.Receive(ref client);
            // Acknowledges block 1 only; the second block then gets no reply and times out.
            device.Send([0, 4, 0, 1], 4, client);
        }, TaskCreationOptions.LongRunning);
        var session = new TFTPSession { TimeOut = 1 };
        bool finished = false;
        session.TransferFinished += () => finished = true;

        Assert.False(session.Put(file, "", IPAddress.Loopback));
        Assert.False(finished);
        // Awaiting the device task brings any exception from its thread, such as a receive
        // time-out, into the test.
        await silentDevice;
    }

    [Fact]
    public void BlockNumbersCarryIntoTheHighByteAndWrapAfter65535()
    {
        var builder = new PacketBuilder();
        byte[] Ack(int high, int low) => [0, 4, (byte)high, (byte)low];

        // 0x00FF + 1 = 256 gives high 1, low 0. 0xFFFF + 1 = 65536, masked with 0xFFFF, gives 0,
        // 0.
        Assert.Equal(new[] { 1, 0 }, builder.IncrementBock(Ack(0, 255), new int[2]));
        Assert.Equal(new[] { 0, 0 }, builder.IncrementBock(Ack(255, 255), new int[2]));
        // Zero byte, opcode 3, block bytes 1 and 0, then the payload.
        Assert.Equal(new byte[] { 0, 3, 1, 0, 7 }, builder.Data([7], 1, 0));
    }
}
