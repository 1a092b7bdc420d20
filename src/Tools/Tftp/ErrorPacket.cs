/*
 * Holds the code and text of a TFTP error; TFTPSession fills one through PacketReader.ReadError
 * and passes both values to TransferFailed.
 */
namespace Allanor.RecoveryTool.Tools.Tftp
{
    public class ErrorPacket
    {
        public short Code
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }


        public ErrorPacket()
        {
        }


        public ErrorPacket(short Code, string Message)
        {
            this.Code = Code;

            this.Message = Message;
        }
    }
}
