using System.Text;

namespace Allanor.RecoveryTool.Tools.Tftp
{
    /// <summary>
    /// Reads the fields of the TFTP packets that TFTPSession receives (RFC 1350).
    /// </summary>
    public class PacketReader
    {
        public TFTPSession.OpCodes ReadOpCode(byte[] packet)
        {
            return (TFTPSession.OpCodes)((packet[0] << 8) | packet[1]);
        }

        /// <summary>
        /// Block number of a DATA or ACK packet.
        /// </summary>
        public int ReadNumBlock(byte[] packet)
        {
            return (packet[2] << 8) | packet[3];
        }

        /// <summary>
        /// Code and message of an ERROR packet. TFTPSession also calls this after a time-out, with
        /// the last packet it received: anything that is not an error gives the internal error code.
        /// </summary>
        public ErrorPacket ReadError(byte[] packet)
        {
            if (packet.Length < 4 || ReadOpCode(packet) != TFTPSession.OpCodes.Error)
            {
                return new ErrorPacket(TFTPSession.INTERNAL_TFTP_SESSION_ERROR, "Transfer interrupted");
            }
            int end = Array.IndexOf(packet, (byte)0, 4);
            string message = Encoding.ASCII.GetString(packet, 4, (end < 0 ? packet.Length : end) - 4);
            return new ErrorPacket((short)ReadNumBlock(packet), message);
        }

        /// <summary>
        /// True when ack acknowledges the block that data carries.
        /// </summary>
        public bool CompareBlocks(byte[] data, byte[] ack)
        {
            return ReadOpCode(ack) == TFTPSession.OpCodes.ACK && ReadNumBlock(data) == ReadNumBlock(ack);
        }
    }
}
