using Allanor.RecoveryTool.Data.Udap;
using Microsoft.Extensions.Logging.Abstractions;

namespace Allanor.RecoveryTool.Tests;

public class UdapTests
{
    [Fact]
    public void AParsedReplyGivesBackItsHeaderAndArguments()
    {
        byte[] reply =
        [
            // Destination: broadcast flag, UDP encoding, 10.77.0.1 port 11000. Source: the
            // product's MAC address. Sequence number 0x0102, type UCP.
            1, 2, 10, 77, 0, 1, 0x2A, 0xF8, 0, 1, 2, 0, 0, 0, 1, 5, 1, 2, 0xC0, 0x01,
            // UCP header (flags, class, set IP), then MAC address, error code and hash code.
            0, 0, 1, 0, 1, 0, 3, 1, 6, 2, 0, 0, 0, 1, 5, 11, 1, 1, 12, 2, 0xAB, 0xCD,
        ];
        var engine = new UdapEngine(NullLogger.Instance);

        engine.setBytes(reply);

        Assert.Equal((true, "10.77.0.1"), (engine.UdapDatagram.BroadcastFlag, engine.UdapDatagram.AdresseDestination));
        Assert.Equal(reply[..20], engine.UdapDatagram.GetBytes());
        Assert.Equal("02:00:00:00:01:05", engine.UcpDatagram.getMacAddress());
        Assert.Equal(1, engine.UcpDatagram.getErrorCode());
        Assert.Equal(new byte[] { 0xAB, 0xCD }, engine.UcpDatagram.getHCode());
    }

    [Fact]
    public void ARawDestinationAddressFollowsItsFlagAndEncoding()
    {
        var datagram = new UdapDatagram();

        datagram.setDestinationAddress(UdapDatagram.AdrEncoding.RAW, "1.2.3.4.5.6", 0, false);

        Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4, 5, 6 }, datagram.GetBytes()[..8]);
    }
}
