/*
 * Builds and parses the UCP part of a datagram. That part starts with a 7-byte header: a flag
 * byte, a big-endian 32-bit interface class and a big-endian 16-bit method number, followed by
 * arguments. SetBytes reads the header and then a run of TLVs, each a one-byte code, a one-byte
 * length and the data, into Arguments. The get methods pick values out of that list, and where a
 * code repeats the last TLV wins. The set methods fill private byte arrays at fixed offsets, and
 * getBytes, getBytes_ident, getBytes_CAT and getBytes_loc_CAT copy those arrays into outgoing
 * bytes, so the set calls must come before the matching build call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace Allanor.RecoveryTool.Data.Udap
{
    public class UcpDatagram
    {
        //Constants
        public const UInt32 UAP_CLASS = 0x00010001;

        /// <summary>
        /// Method numbers go big-endian into header bytes 5 and 6 in getBytes and are read back
        /// from the same place by SetBytes.
        /// </summary>
        public const UInt16 UCP_METHOD_DISCOVER = 0x0001;
        public const UInt16 UCP_METHOD_GET_IP = 0x0002;
        public const UInt16 UCP_METHOD_SET_IP = 0x0003;
        public const UInt16 UCP_METHOD_IDENT_PRODUCT = 0x000A;
        public const UInt16 UCP_METHOD_SET_IPV6 = 0x0013;


        /// <summary>
        /// On the wire each argument code takes one byte, as SetBytes reads it and getBytes_CAT
        /// writes it with a byte cast.
        /// </summary>
        public const UInt16 ARGUMENT_MAC_ADDRESS = 0x0001;
        public const UInt16 ARGUMENT_DEVICE_NAME = 0x0002;
        public const UInt16 ARGUMENT_DEVICE_TYPE_NAME = 0x0003;
        public const UInt16 ARGUMENT_DHCP = 0x0004;
        public const UInt16 ARGUMENT_IP_ADDRESS = 0x0005;
        public const UInt16 ARGUMENT_SUBNET_MASK = 0x0006;
        public const UInt16 ARGUMENT_GATEWAY = 0x0007;
        public const UInt16 ARGUMENT_FIRMWARE_ID = 0x0008;
        public const UInt16 ARGUMENT_PRODUCT_CODE = 0x0009;
        public const UInt16 ARGUMENT_STANDARD_NDM = 0x000A;
        public const UInt16 ARGUMENT_ERROR_CODE = 0x000B;
        public const UInt16 ARGUMENT_HASH_CODE = 0x000C;

        public const UInt16 ARGUMENT_USERNAME = 0x000D;
        public const UInt16 ARGUMENT_PASSWORD = 0x000E;
        public const UInt16 ARGUMENT_IDEN_PRODUCT = 0x000F;
        public const UInt16 PASSWORD_LENGTH = 0x0010;

        public const UInt16 ARGUMENT_ROLE = 0x0011;
        public const UInt16 ARGUMENT_FLEET = 0x0012;

      //fields
        private Byte[] Header;
        /// <summary>
        /// Fixed-layout field block: IP at 0-3, mask at 4-7, gateway at 8-11 and the DHCP byte at
        /// 12. Bytes 13-14 hold either role and fleet (setArgument_CAT) or a username code and
        /// length (setArgument). getBytes_CAT sends bytes 0 to 14.
        /// </summary>
        private Byte[] Argument;
        /// <summary>
        /// Six bytes: argument code, length 4 and a big-endian timeout, filled by setIdent_arg and
        /// sent by getBytes_ident.
        /// </summary>
        private Byte[] Iden_arg;
        /// <summary>
        /// UTF-8 location text from index 0, zero-padded after setLoc_arg clears it;
        /// getBytes_loc_CAT sends the first 33 bytes.
        /// </summary>
        private Byte[] Loc_arg;

        /// <summary>
        /// Shifts the password code, length and data offsets in setArgument and setArgument_CAT.
        /// </summary>
        private int UserNameLength;
        private Byte[] Username;
        /// <summary>
        /// Set by setUsername; once true, the username length is added to the buffer sizes in
        /// getBytes and getBytes_CAT.
        /// </summary>
        private bool UsernameUsed;

        private Byte[] Password;
        /// <summary>
        /// Set by setPassword; once true, a password TLV is counted in getBytes and getBytes_CAT
        /// and written by getBytes_CAT.
        /// </summary>
        private bool PasswordUsed;

        /// <summary>
        /// SetBytes appends here without clearing, so a second parse adds to the earlier TLVs, and
        /// because the getters keep the last match, the newer values are the ones returned.
        /// </summary>
        public List<UdapTlv> Arguments { get; set; } = new List<UdapTlv>();

        //properties  
        public Byte Flags { get; set; }
        public UInt32 InterfaceClassNumber { get; set; }
        public UInt16 MethodeNumber { get; set; }

        /// <summary>
        /// The buffer needs at least 7 bytes, because the header reads sit outside the try and a
        /// shorter buffer throws to the caller.
        /// </summary>
        public void SetBytes(Byte[] Buf)
        {
            int Longueur, Index;
            byte[] Tempo;
            int i, j;

            j = 0;
            //Flags
            this.Flags = Buf[j];

            j++;
            Tempo = new byte[4];
            for (i = 0; i <= 3; i++)
            {
                Tempo[i] = Buf[j + i];
            }


            // Wire order is big-endian, so the bytes are reversed on little-endian hosts before
            // BitConverter reads them; for example 00 01 00 01 gives 0x00010001.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(Tempo);
            }

            this.InterfaceClassNumber = BitConverter.ToUInt32(Tempo, 0);
            //offset
            j = j + 4;

            Tempo = new byte[2];
            for (i = 0; i <= Tempo.Length - 1; i++)
            {
                Tempo[i] = Buf[j + i];
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(Tempo);
            }


            this.MethodeNumber = BitConverter.ToUInt16(Tempo, 0);
            j += 2;
            // Longueur counts the bytes left for TLVs and is recomputed after each one.
            Longueur = Buf.Length - j;

            // Any exception inside the loop also ends parsing silently, and whatever is already in
            // Arguments stays there.
            try
            {
                while (Longueur > 0)
                {
                    // A zero code byte ends the list. For example, after the header, 01 06 plus
                    // six bytes, then 02 03 plus three bytes, then 00 yields two TLVs and stops at
                    // the zero.
                    if (Buf[j] <= 0)
                        break;

                    // If the length byte or the declared data would run past the end, parsing
                    // stops quietly and keeps the TLVs already added.
                    if (j + 2 > Buf.Length || j + 2 + Buf[j + 1] > Buf.Length)
                        break;

                    UdapTlv Temp = new UdapTlv();

                    Temp.Code = Buf[j];
                    j++;
                    Temp.Longueur = Buf[j];
                    j++;
                    Temp.Data = new byte[Temp.Longueur];



                    for (i = 0; i < Temp.Longueur; i++)
                    {
                        Temp.Data[i] = Buf[j + i];
                    }
                    j += Temp.Longueur;
                    Arguments.Add(Temp);
                    Longueur = Buf.Length - j;

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Flag byte 1 marks a discovery request and 0 anything else; getBytes writes 1 for any
        /// non-zero Flags.
        /// </summary>
        public void setFlag(bool RequestDiscovery)
        {
            if (RequestDiscovery)
                this.Flags = Convert.ToByte(0x01);
            else
                this.Flags = Convert.ToByte(0x00);
        }

        public Byte[] getBytes()
        {
            Byte[] Buf;
            Byte[] temp;
            int i = 0;
            int j = 0;
            // The length starts at the 7 header bytes and grows by code byte, length byte and data
            // for a username or password that has been set.
            int Longueur = 7;
            if (UsernameUsed)
                Longueur += Username.Length + 2;

            if (PasswordUsed)
                Longueur += Password.Length + 2;

            Buf = new Byte[Longueur];

            // Header layout: flag at byte 0, class big-endian at bytes 1-4, method big-endian at
            // bytes 5-6.
            if (Flags == 0x00)
            {
                Buf[j] = 0x00;
            }
            else
            {
                Buf[j] = 0x01;
            }

            j++;
            // BitConverter yields host order, so the value is reversed to big-endian; for example
            // class 0x00010001 becomes 00 01 00 01.
            temp = BitConverter.GetBytes(InterfaceClassNumber);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(temp);
            }

            for (i = 0; i <= temp.Length - 1; i++)
            {
                Buf[j] = temp[i];
                j++;
            }

            temp = BitConverter.GetBytes(MethodeNumber);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(temp);
            }
            for (i = 0; i <= temp.Length - 1; i++)
            {
                Buf[j] = temp[i];
                j++;
            }

            return Buf;
        }

        /// <summary>
        /// Copies Header and then the six Iden_arg bytes, so a header of n bytes gives n + 6 bytes.
        /// </summary>
        public Byte[] getBytes_ident()
        {
            Byte[] Buf;
            int Longueur = Header.Length;
            Longueur += 0x06; // longueur de l'argument identification produit

            Buf = new Byte[Longueur];
            int i = 0;
            int j = 0;
            for (j = 0; j <= Header.Length - 1; j++)
            {
                Buf[i] = Header[j];
                i++;
            }

            for (j = 0; j <= 0x05; j++)
            {
                Buf[i] = Iden_arg[j];
                i++;
            }

            return Buf;
        }

        /// <summary>
        /// The buffer holds Header, the 15 fixed Argument bytes, a username TLV and, when set, a
        /// password TLV. For example, a 20-byte header with a 5-byte username and a 16-byte
        /// password gives 20 + 15 + 7 + 18 = 60.
        /// </summary>
        public Byte[] getBytes_CAT()
        {
            Byte[] Buf;
            int Longueur = Header.Length; //longueur de l'entete
            Longueur += 0x0F; // longueur de l'argument CAT

            if (UsernameUsed)
                Longueur += Username.Length + 2;
            else
                Longueur += 0x02; //pour avoir le code ARGUMENT_USERNAME et sa longueur prend 2 octets + la taille du user


            if (PasswordUsed)
                Longueur += Password.Length + 2;

            Buf = new Byte[Longueur + 1];

            int i = 0;
            int j = 0;
            for (j = 0; j <= Header.Length - 1; j++)
            {
                Buf[i] = Header[j];
                i++;
            }

            // Copies Argument[0..14]: IP, mask, gateway, DHCP, and the role and fleet bytes
            // written by setArgument_CAT.
            for (j = 0; j <= 0x0E; j++)
            {
                Buf[i] = Argument[j];
                i++;
            }

            // A username TLV is always sent; without a username it goes out as code 0x0D with
            // length 0.
            if (UsernameUsed)
            {
                Buf[i] = (byte)ARGUMENT_USERNAME;
                i++;
                Buf[i] = Convert.ToByte(Username.Length);
                i++;

                for (j = 0; j <= Username.Length - 1; j++)
                {
                    Buf[i] = Username[j];
                    i++;
                }
            }
            else
            {
                Buf[i] = (byte)ARGUMENT_USERNAME;
                i++;
                Buf[i] = 0x00; //longueur = 0
                i++;
            }

            // The password TLV is sent only after setPassword. Convert.ToByte throws
            // OverflowException for a length above 255.
            if (PasswordUsed)
            {
                Buf[i] = (byte)ARGUMENT_PASSWORD;
                i++;
                Buf[i] = Convert.ToByte(Password.Length);
                i++;

                for (j = 0; j <= Password.Length - 1; j++)
                {
                    Buf[i] = Password[j];
                    i++;
                }
            }

            return Buf;


        }

        /// <summary>
        /// Header is followed by exactly 33 Loc_arg bytes, so longer location text is cut and
        /// shorter text is padded with the zeros left by setLoc_arg.
        /// </summary>
        public Byte[] getBytes_loc_CAT()
        {
            Byte[] Buf;
            int Longueur = Header.Length;
            Longueur += 33; // longueur de l'argument loc_CAT

            Buf = new Byte[Longueur];
            int i = 0;
            int j = 0;
            for (j = 0; j <= Header.Length - 1; j++)
            {
                Buf[i] = Header[j];
                i++;
            }


            for (j = 0; j <= 32; j++)
            {
                Buf[i] = Loc_arg[j];
                i++;
            }

            return Buf;
        }

        /// <summary>
        /// Scans Argument as code/length TLVs. For example, with 05 04 a b c d 0B 01 07 and param
        /// 0x0B, the code 05 skips to index 6, where 0B matches with length 1, giving { 07, 00 }.
        /// </summary>
        private Byte[] getArgument(int param)
        {
            int start = 0;

            if (Argument == null)
                return null;
            if (Argument.Length == 0)
                return null;

            while (start < Argument.Length)
            {
                if (Argument[start] == param)
                {
                    start++;
                    int length = Argument[start];

                    start++;
                    if (Argument.Length < length + start)
                    {
                        // length exceed array bounds
                        return null;
                    }

                    // The result is one byte longer than the data, so it ends in a zero byte.
                    Byte[] phrase = new Byte[length + 1];

                    for (int i = 0; i <= (length - 1); i++)
                    {
                        phrase[i] = Argument[i + start];
                    }

                    return phrase;
                }
                else
                {
                    // Jumps past this TLV using its length byte, and returns null when the next
                    // position would not lie inside the array.
                    if ((start + 1) < Argument.Length && (start + Argument[start + 1] + 2) < Argument.Length)
                        start = start + Argument[start + 1] + 2;
                    else
                        return null;
                }

                if (start < Argument.Length)
                {
                    continue;
                }

                break;
            }

            return null;
        }

        /// <summary>
        /// Returns the UTF-8 text of the last device-name TLV, or "" when there is none.
        /// </summary>
        public string getDeviceName()
        {
            string sDeviceName = "";
            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_DEVICE_NAME)
                    {
                        sDeviceName = System.Text.Encoding.UTF8.GetString(item.Data);
                    }
                }
            }

            return sDeviceName;
        }

        /// <summary>
        /// Same lookup as getDeviceName, for the device-type-name code.
        /// </summary>
        public string getDeviceTypeName()
        {
            string sDeviceName = "";
            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_DEVICE_TYPE_NAME)
                    {
                        sDeviceName = System.Text.Encoding.UTF8.GetString(item.Data);
                    }
                }
            }

            return sDeviceName;
        }

        /// <summary>
        /// Formats the first six data bytes as uppercase hex pairs joined by colons and ignores any
        /// further bytes; it returns "" when no MAC TLV exists.
        /// </summary>
        public string getMacAddress()
        {
            byte[] Phrase;
            System.Text.StringBuilder Buffer = new StringBuilder();
            //Get data from the parsed arguments
            Phrase = Arguments?.LastOrDefault(a => a.Code == ARGUMENT_MAC_ADDRESS)?.Data;
            if (Phrase == null)
                return "";
            string Buf;
            for (int i = 0; i <= 5; i++)
            {
                Buf = Phrase[i].ToString("X02");
                Buffer.Append(Buf);
                if (i != 5)
                    Buffer.Append(":");
            }

            return Buffer.ToString();
        }

        /// <summary>
        /// The last DHCP TLV decides the result: true when its first byte is non-zero, false when
        /// its data is empty or there is no TLV.
        /// </summary>
        public bool IsDhcpEnabled()
        {
            bool DhcpEnabled = false;

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_DHCP)
                    {
                        DhcpEnabled = item.Data != null && item.Data.Length > 0 && item.Data[0] != 0x0;
                    }
                }
            }

            return DhcpEnabled;
        }

        /// <summary>
        /// The result defaults to 0.0.0.0. IPAddress(byte[]) accepts only 4 or 16 bytes and throws
        /// ArgumentException otherwise, unlike the length check in getIp.
        /// </summary>
        public IPAddress getIPAddress()
        {
            byte[] Buf;
            IPAddress Adr = new IPAddress(Buf = new byte[] { 0x0, 0x0, 0x0, 0x0 });

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_IP_ADDRESS)
                    {
                        Adr = new IPAddress(item.Data);
                    }
                }
            }

            return Adr;
        }

        /// <summary>
        /// Returns "" when there is no mask TLV or its data is not 4 or 16 bytes long.
        /// </summary>
        public string getSubnetMask()
        {
            string SubnetMask = "";

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_SUBNET_MASK)
                    {
                        SubnetMask = getIp(item.Data);
                    }
                }
            }

            return SubnetMask;
        }

        /// <summary>
        /// Same rules as getSubnetMask, for the gateway code.
        /// </summary>
        public string getGateway()
        {
            string Gateway = "";
            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_GATEWAY)
                    {
                        Gateway = getIp(item.Data);
                    }
                }
            }

            return Gateway;
        }

        /// <summary>
        /// Only 4-byte (IPv4) or 16-byte (IPv6) buffers are converted; anything else, including
        /// null, gives "".
        /// </summary>
        private string getIp(byte[] buffer)
        {
            string IpAddress = "";
            if (buffer != null && (buffer.Length == 4 || buffer.Length == 16))
            {
                IpAddress = new IPAddress(buffer).ToString();
            }

            return IpAddress;
        }

        /// <summary>
        /// UTF-8 text of the last firmware TLV, or "" when there is none.
        /// </summary>
        public string getFirmwareId()
        {
            string FirmwareId = "";

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_FIRMWARE_ID)
                    {
                        FirmwareId = System.Text.Encoding.UTF8.GetString(item.Data);
                    }
                }
            }

            return FirmwareId;
        }

        /// <summary>
        /// Reads the first two data bytes big-endian; for example 01 02 gives 258. It returns -1
        /// when the TLV is absent or shorter than two bytes.
        /// </summary>
        public int getProductCode()
        {
            int ProductCode = -1;

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_PRODUCT_CODE)
                    {
                        if (item.Data != null && item.Data.Length >= 2)
                            ProductCode = (item.Data[0] << 8) | item.Data[1];
                    }
                }
            }

            return ProductCode;
        }

        /// <summary>
        /// Returns the TLV's own data array rather than a copy, or null when no hash TLV exists.
        /// </summary>
        public Byte[] getHCode()
        {
            return Arguments?.LastOrDefault(a => a.Code == ARGUMENT_HASH_CODE)?.Data;
        }

        /// <summary>
        /// True when the last matching TLV's first byte is non-zero.
        /// </summary>
        public bool IsSupported()
        {
            bool bsupported = false;

            if (Arguments != null)
            {
                foreach (UdapTlv item in Arguments)
                {
                    if (item.Code == ARGUMENT_STANDARD_NDM)
                    {
                        bsupported = System.Convert.ToBoolean(item.Data[0] == 0x0 ? false : true);
                    }
                }
            }

            return bsupported;
        }

        /// <summary>
        /// Returns -1 when no error TLV exists, otherwise its first byte as 0 to 255.
        /// </summary>
        public int getErrorCode()
        {
            Byte[] Err = new byte[1];
            Err = Arguments?.LastOrDefault(a => a.Code == ARGUMENT_ERROR_CODE)?.Data;

            if (Err == null)
            {
                return -1;
            }

            return System.Convert.ToInt32(Err[0]);
        }

        /// <summary>
        /// Writes 1 or 0 into Argument[12] through setArgument.
        /// </summary>
        public void setDhcpEnable(bool bDhcp)
        {
            Byte[] EnableDhcp = new byte[1];
            if (bDhcp)
                EnableDhcp[0] = 0x01;
            else
                EnableDhcp[0] = 0x0;

            setArgument(ARGUMENT_DHCP, EnableDhcp);
        }

        /// <summary>
        /// Packs the timeout big-endian; for example 300 (0x12C) becomes 00 00 01 2C, stored in
        /// Iden_arg[2..5].
        /// </summary>
        public void setIdent_arg(int timeout)
        {
            var Timeout_conv = new Byte[4];
            Timeout_conv[3] = Convert.ToByte((timeout & 0x000000FF));
            Timeout_conv[2] = Convert.ToByte((timeout & 0x0000FF00) >> 8);
            Timeout_conv[1] = Convert.ToByte((timeout & 0x00FF0000) >> 16);
            Timeout_conv[0] = Convert.ToByte((timeout & 0xFF000000) >> 24);

            Iden_arg[0] = (byte)ARGUMENT_IDEN_PRODUCT;
            Iden_arg[1] = 0x04; //longueur de l'argument
            for (int i = 0; i <= 3; i++)
                Iden_arg[i + 2] = Timeout_conv[i];

        }

        /// <summary>
        /// IP, mask, gateway and DHCP are written raw at fixed offsets, with no code or length
        /// bytes. For the password, a UserNameLength of 5 puts the code at 20, the length 0x10 at
        /// 21 and the data from 22.
        /// </summary>
        private void setArgument(int param, Byte[] arg)
        {
            int i = 0;

            switch (param)
            {

                case ARGUMENT_IP_ADDRESS:
                    i = 0;
                    break;
                case ARGUMENT_SUBNET_MASK:
                    i = 4;
                    break;
                case ARGUMENT_GATEWAY:
                    i = 8;
                    break;
                case ARGUMENT_DHCP:
                    i = 12;
                    break;
                case ARGUMENT_USERNAME:
                    Argument[13] = (byte)ARGUMENT_USERNAME;
                    Argument[14] = Convert.ToByte(UserNameLength);
                    i = 15;
                    break;
                case ARGUMENT_PASSWORD:
                    Argument[15 + UserNameLength] = (byte)ARGUMENT_PASSWORD;
                    Argument[16 + UserNameLength] = 0x10;
                    i = 17 + UserNameLength;
                    break;
            }


            for (int j = 0; j <= arg.Length - 1; j++)
            {
                Argument[i + j] = arg[j];
            }

        }

        /// <summary>
        /// The UTF-8 encoding of the location must fit in Loc_arg, or the copy throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void setLoc_arg(string location)
        {
            int i;

            var temp = Encoding.UTF8.GetBytes(location);
            // Clears what a longer earlier location left behind.
            Array.Clear(Loc_arg, 0, Loc_arg.Length);
            for (i = 0; i <= temp.Length - 1; i++)
            {
                Loc_arg[i] = temp[i];
            }

        }

        /// <summary>
        /// Writes Argument[13]; because the array starts zeroed, any role other than 1 sends 0.
        /// </summary>
        public void setRole_CAT(int role)
        {
            Byte[] Role_conv = new byte[1];
            if (role == 1)
                Role_conv[0] = 0x01;
            else if (role == 0)
                Role_conv[0] = 0x0;

            setArgument_CAT(ARGUMENT_ROLE, Role_conv);
        }

        /// <summary>
        /// Writes Argument[14]; because the array starts zeroed, any fleet other than 1 sends 0.
        /// </summary>
        public void setFleet_CAT(int fleet)
        {
            Byte[] fleet_conv = new byte[1];

            if (fleet == 0)
                fleet_conv[0] = 0x0;
            else if (fleet == 1)
                fleet_conv[0] = 0x01;

            setArgument_CAT(ARGUMENT_FLEET, fleet_conv);
        }

        /// <summary>
        /// Splits the text on dots and parses each part as decimal. The number of parts sets how
        /// many bytes go in from offset 0, and a non-numeric part or one above 255 throws.
        /// </summary>
        public void setIPAddress(string ipAddress)
        {
            string[] val;
            Byte[] buf;
            string delim;

            delim = ".";

            val = ipAddress.Split(delim.ToCharArray());
            buf = new Byte[val.Length];

            for (int i = 0; i <= val.Length - 1; i++)
            {
                buf[i] = Convert.ToByte(val[i]);
            }

            setArgument(ARGUMENT_IP_ADDRESS, buf);
        }

        /// <summary>
        /// IPAddress.Parse gives 4 bytes for IPv4, written at Argument[4..7].
        /// </summary>
        public void setSubnetMask(string subnetMask)
        {

            setArgument(ARGUMENT_SUBNET_MASK, ipToByteArray(subnetMask));

        }

        /// <summary>
        /// IPAddress.Parse gives 4 bytes for IPv4, written at Argument[8..11].
        /// </summary>
        public void setGateway(string gateway)
        {

            setArgument(ARGUMENT_GATEWAY, ipToByteArray(gateway));

        }

        /// <summary>
        /// Keeps the caller's array, not a copy, so later changes to it show up in the built bytes.
        /// </summary>
        public void setUsername(Byte[] uname)
        {
            Username = uname;
            UsernameUsed = true;
        }

        public void setPassword(Byte[] pwd)
        {
            Password = pwd;
            PasswordUsed = true;
        }

        /// <summary>
        /// IPAddress.Parse throws FormatException on bad text; GetAddressBytes returns 4 bytes for
        /// IPv4 and 16 for IPv6.
        /// </summary>
        private byte[] ipToByteArray(string ipAddr)
        {
            System.Net.IPAddress retval;
            retval = System.Net.IPAddress.Parse(ipAddr);
            return retval.GetAddressBytes();
        }

        /// <summary>
        /// Role goes to byte 13 and fleet to 14, which moves the username header to 15-16 with its
        /// data from 17 and the password to 17 + n, 18 + n and 19 + n, two bytes later than in
        /// setArgument.
        /// </summary>
        private void setArgument_CAT(int param, Byte[] arg)
        {
            int i = 0;

            switch (param)
            {

                case ARGUMENT_ROLE:
                    i = 13; //ok
                    break;
                case ARGUMENT_FLEET:
                    i = 14; //ok
                    break;
                case ARGUMENT_USERNAME: //formats differents
                    Argument[15] = (byte)ARGUMENT_USERNAME;
                    Argument[16] = Convert.ToByte(UserNameLength);
                    i = 17;
                    break;
                case ARGUMENT_PASSWORD:
                    Argument[17 + UserNameLength] = (byte)ARGUMENT_PASSWORD;
                    Argument[18 + UserNameLength] = 0x10;

                    i = 19 + UserNameLength;
                    break;
            }


            for (int j = 0; j <= arg.Length - 1; j++)
            {
                Argument[i + j] = arg[j];
            }

        }

    }
}
