/*
 * Direction of a TFTP transfer: Get reads a file, Put writes one.
 */
namespace Allanor.RecoveryTool.Tools.Tftp
{
    
        public enum TransferType
        {
            Get = 1,
            Put = 2
        }

   
}
