using System.Text;

namespace Allanor.RecoveryTool.Tools.Tftp
{
    /// <summary>
    /// Builds the TFTP packets that TFTPSession sends (RFC 1350), with the blksize, tsize and
    /// timeout options of RFC 2347, 2348 and 2349 on the request.
    /// </summary>
    public class PacketBuilder
    {
        /// <summary>
        /// Read or write request: opcode, file name, mode, then each option name and value, every
        /// string ending in a zero byte.
        /// </summary>
        public byte[] Request(TFTPSession.OpCodes opCode, string fileName, TFTPSession.Modes mode, int blockSize, long transferSize, int timeout)
        {
            var packet = new List<byte> { 0, (byte)opCode };
            foreach (var field in new[] { fileName, mode.ToString().ToLowerInvariant(), "blksize", blockSize.ToString(), "tsize", transferSize.ToString(), "timeout", timeout.ToString() })
            {
                packet.AddRange(Encoding.ASCII.GetBytes(field));
                packet.Add(0);
            }
            return packet.ToArray();
        }

        /// <summary>
        /// DATA packet: opcode 3, the block number as its high and low bytes, then the data.
        /// </summary>
        public byte[] Data(byte[] data, int blockHigh, int blockLow)
        {
            var packet = new byte[data.Length + 4];
            packet[1] = (byte)TFTPSession.OpCodes.DATA;
            packet[2] = (byte)blockHigh;
            packet[3] = (byte)blockLow;
            data.CopyTo(packet, 4);
            return packet;
        }

        /// <summary>
        /// Writes into block the number that follows the one acknowledged, as its high and low
        /// bytes; after 65535 it starts again at 0.
        /// </summary>
        public int[] IncrementBock(byte[] ack, int[] block)
        {
            int next = (((ack[2] << 8) | ack[3]) + 1) & 0xFFFF;
            block[0] = next >> 8;
            block[1] = next & 0xFF;
            return block;
        }
    }
}
