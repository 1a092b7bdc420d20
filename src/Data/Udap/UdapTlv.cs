/*
 * Holds one type-length-value item: a one-byte code, a one-byte length named Longueur and a byte
 * array, plus named numeric codes for the argument kinds. The constructor copies the supplied
 * bytes only when their count equals Longueur. Otherwise, Data keeps its default single zero byte.
 */
namespace Allanor.RecoveryTool.Data.Udap
{
    public class UdapTlv
    {
        public const ushort ARGUMENT_MAC_ADDRESS = 1;
        public const ushort ARGUMENT_DEVICE_NAME = 2;
        public const ushort ARGUMENT_DEVICE_TYPE_NAME = 3;
        public const ushort ARGUMENT_DHCP = 4;
        public const ushort ARGUMENT_IP_ADDRESS = 5;
        public const ushort ARGUMENT_SUBNET_MASK = 6;
        public const ushort ARGUMENT_GATEWAY = 7;
        public const ushort ARGUMENT_FIRMWARE_ID = 8;
        public const ushort ARGUMENT_PRODUCT_CODE = 9;
        public const ushort ARGUMENT_STANDARD_NDM = 10;
        public const ushort ARGUMENT_ERROR_CODE = 11;
        public const ushort ARGUMENT_HASH_CODE = 12;
        public const ushort ARGUMENT_USERNAME = 13;
        public const ushort ARGUMENT_PASSWORD = 14;
        public const ushort ARGUMENT_IDEN_PRODUCT = 15;
        public const ushort PASSWORD_LENGTH = 16;
        public const ushort ARGUMENT_ROLE = 17;
        public const ushort ARGUMENT_FLEET = 18;
        public const ushort ARGUMENT_IPV6_ADDRESS = 28;
        public const ushort ARGUMENT_IPV6_MODE = 44;
        public const ushort ARGUMENT_IPV6_PREFIXE = 60;
        public const ushort ARGUMENT_SERIAL_NUMBER = 76;
        public byte Code { get; set; }
        public byte Longueur { get; set; }
        public byte[] Data { get; set; } = new byte[1];
        public UdapTlv()
        {
        }
        public UdapTlv(byte Code, byte Longueur, byte[] Data)
        {
            this.Code = Code;
            this.Longueur = Longueur;
            // A length mismatch skips the copy: Longueur 3 with a 2-byte array leaves Data as one
            // zero byte. A null array throws here.
            if (Data.Length == Longueur)
            {
                // Example: Longueur 4 allocates a 4-byte array. Longueur 0 keeps the default
                // one-byte array, so Data.Length can exceed Longueur.
                if (Longueur > this.Data.Length)
                {
                    this.Data = new byte[Longueur];
                }
                // Copy byte[] 'Data' to property Data
                for (int byteIdx = 0; byteIdx <= Longueur - 1; byteIdx++)
                {
                    this.Data[byteIdx] = Data[byteIdx];
                }
            }
        }
    }
}
