/*
 * Joins the outer UDAP header and the UCP part into one datagram and splits a received datagram
 * back into them. getBytes takes the 20 bytes from UdapDatagram.GetBytes and appends the UCP bytes
 * chosen by UcpDatagram.MethodeNumber, so both datagrams must be filled before it is called.
 * setBytes gives the first 20 received bytes to UdapDatagram and the rest to UcpDatagram, logging
 * failures instead of throwing. Two helpers list the local machine's addresses from its DNS host
 * entry.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Logging;

namespace Allanor.RecoveryTool.Data.Udap
{
    public class UdapEngine
    {

        //Constantes
        public const UInt16 UDAP_DEFAULT_PORT = 0x4578;
        public const UInt16 UDAP_TYPE_HOMEPLUG = 0x887B;
        public const UInt16 UDAP_TYPE_UCP = 0xC001;
        public const UInt32 UAP_CLASS = 17;

        public const UInt16 UCP_METHOD_DISCOVER = 0x0001;
        public const UInt16 UCP_METHOD_GET_IP = 0x0002;
        public const UInt16 UCP_METHOD_SET_IP = 0x0003;
        public const UInt16 UCP_METHOD_SET_IPV6 = 0x0013;
        public const UInt16 UCP_METHOD_IDEN_PRODUCT = 0x000A;
        public const UInt16 UCP_METHOD_SET_CAT = 0x000B;
        public const UInt16 UCP_METHOD_SET_CAT_LOC = 0x000C;

        public const UInt16 ListenPort = 11000;

        //fields
        private ILogger _logger;

        //Properties
        public UcpDatagram UcpDatagram { get; set; }

        public UdapDatagram UdapDatagram { get; set; }

        public UdapEngine(ILogger logger)
        {
            _logger = logger;
            this.UdapDatagram = new UdapDatagram();
            this.UcpDatagram = new UcpDatagram();
        }

        //Methodes 
        public Byte[] getBytes()
        {
            Byte[] Buf;
            Byte[] Header;
            Byte[] Argument;

            Header = UdapDatagram.GetBytes();

            // Methods 0x000B and 0x000C use the CAT layouts; any other method sends the 7-byte UCP
            // header.
            switch (UcpDatagram.MethodeNumber)
            {
                case UCP_METHOD_SET_CAT:
                    Argument = UcpDatagram.getBytes_CAT();
                    break;

                case UCP_METHOD_SET_CAT_LOC:
                    Argument = UcpDatagram.getBytes_loc_CAT();
                    break;

                default:
                    Argument = UcpDatagram.getBytes();
                    break;
            }

            int i = Header.Length;
            int j = Argument.Length;

            Buf = new Byte[i + j];

            int k = 0;
            for (k = 0; k <= i - 1; k++)
            {
                Buf[k] = Header[k];
            }

            k = 0;
            for (k = 0; k <= j - 1; k++)
            {
                Buf[i + k] = Argument[k];
            }

            return Buf;

        }

        public void setBytes(Byte[] Buffer)
        {
            Byte[] Header = new byte[20];

            // A buffer shorter than 20 bytes is logged and leaves both datagrams unchanged.
            if (Buffer.Length < Header.Length)
            {
                _logger.LogError("Udap error : datagram too short (" + Buffer.Length + " bytes)");
                return;
            }

            Byte[] Data = new byte[Buffer.Length - Header.Length];

            // Errors are logged, not rethrown. UdapDatagram may already be updated when the UCP
            // parse throws, for example on fewer than 7 bytes after the header.
            try
            {
                Array.Copy(Buffer, 0, Header, 0, Header.Length);
                Array.Copy(Buffer, Header.Length, Data, 0, Data.Length);

                UdapDatagram.SetBytes(Header);

                UcpDatagram.SetBytes(Data);
            }
            catch (Exception ex)
            {
                _logger.LogError("Udap error : " + ex.Message);
            }
        }

        public int getMethod()
        {
            return UcpDatagram.MethodeNumber;
        }

        public string getFirstIPAddress()
        {
            string strHostName;
            string strIpAddress;
            strHostName = Dns.GetHostName();
            // Returns the first entry of the host's address list, in whatever family the resolver
            // lists first.
            strIpAddress = Dns.GetHostEntry(strHostName).AddressList[0].ToString();
            return strIpAddress;

        }

        public string[] getIPAddress()
        {
            string strHostName;
            string[] strIpAddress;
            int i = 0;

            strHostName = Dns.GetHostName();
            // The array has one slot more than there are addresses, so its last element stays
            // null.
            strIpAddress = new string[Dns.GetHostEntry(strHostName).AddressList.Length + 1];

            foreach (IPAddress Adr in Dns.GetHostEntry(strHostName).AddressList)
            {
                strIpAddress[i] = Adr.ToString();
                i += 1;
            }
            return strIpAddress;
        }

    }
}
