/*
 * Uploads a file or stream to a device with TFTP write requests over UDP port 69, reporting
 * progress and outcome through events. Transfer can first enable TFTP on the device with an HTTP
 * or HTTPS request. The stream Put drives a stop-and-wait loop: it handles the last received
 * packet, chooses the next packet, sends it and blocks for the reply. The loop ends when a short
 * final block is acknowledged, an error packet arrives, a timeout or exception occurs, or BCancel
 * is set. The smaller Put overloads fill gaps from the Mode, BlockSize, TimeOut and Host
 * properties. Instance state such as _CptMaj, BlockSize and BCancel carries over between calls on
 * the same object.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Allanor.RecoveryTool.Tools.Tftp
{
    public class TFTPSession
    {
        /// <summary>
        /// Block size requested in the write request and used for every data block once the server
        /// answers with OACK.
        /// </summary>
        private const int TAILLEBLOCK = 1468;
        /// <summary>
        /// Counts acknowledged blocks since the last Transferring event; the event fires on every
        /// 201st block, and the count is not reset between Put calls.
        /// </summary>
        private int _CptMaj;
        private PacketReader _packetReader = new PacketReader();
        private PacketBuilder _packetBuilder = new PacketBuilder();
        public event TFTPSession.ConnectedHandler Connected;

        public event TFTPSession.TransferringHandler Transferring;

        public event TFTPSession.TransferFailedHandler TransferFailed;

        public event TFTPSession.TransferFinishedHandler TransferFinished;

        public event TFTPSession.TransferCanceledHandler TransferCanceled;

        public event TFTPSession.DisconnectedHandler Disconnected;

        /// <summary>
        /// Passed as the TransferFailed code when the failure comes from an exception rather than a
        /// server error packet; the int constant converts to short because -1 fits.
        /// </summary>
        public const int INTERNAL_TFTP_SESSION_ERROR = -1;

        /// <summary>
        /// Starts at 512; the stream Put overwrites it with TAILLEBLOCK when an OACK arrives, so
        /// later calls through the property-based overloads use 1468.
        /// </summary>
        public int BlockSize
        {
            get;
            set;
        }

        //
        // Résumé :
        //     Gets or sets the timeout, in seconds, of the transfer operation.
        public int TimeOut
        {
            get;
            set;
        }

        //
        // Résumé :
        //     Gets or sets the IP address of the server that the Allanor.RecoveryTool.Tools.Tftp.TFTPSession
        //     will open a data connection to in order to transfer data.
        public IPAddress Host
        {
            get;
            set;
        }

        //
        // Résumé :
        //     Gets or sets the transfer mode to use when transferring data.
        public TFTPSession.Modes Mode
        {
            get;
            set;
        }
        /// <summary>
        /// Read at the top of every loop pass, so setting it from another thread stops the upload
        /// after the current reply; nothing in this class sets it back to false after a cancel.
        /// </summary>
        public bool BCancel { get; set; }
        public TFTPSession()
        {
            Mode = TFTPSession.Modes.OCTET;

            BlockSize = 512;

            TimeOut = 30;

            BCancel = false;

            _CptMaj = 0;
        }

        //
        // Résumé :
        //     Sends data to a Trivial File Transfer Protocol (TFTP) server.
        //
        // Paramètres :
        //   LocalFile:
        //     The local name of the sent file.
        //
        //   RemoteFile:
        //     The remote file to write.
        //
        //   Host:
        //     The host to connect to.
        //
        //   Mode:
        //     The mode of TFTP to use.
        //
        //   BlockSize:
        //     The block size TFTP should use.
        //
        //   Timeout:
        //     Time-out value for the transfer, in seconds.
        //
        // Retours :
        //     true if the transfer operation completed successfully; otherwise, false.
        //
        // Remarques :
        //     Remarque pour les appelants :
        //       Cette méthode s'exécute de manière synchrone.
        public bool Put(string LocalFile, string RemoteFile, IPAddress Host, TFTPSession.Modes Mode, int BlockSize, int Timeout)
        {
            // The stream overload closes this file when it closes its BinaryReader.
            FileStream transferStream = new FileStream(LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Put(transferStream, RemoteFile, Host, Mode, BlockSize, Timeout);
        }


        //
        // Résumé :
        //     Sends data to a server using the Trivial File Transfer Protocol (TFTP).
        //
        // Paramètres :
        //   fs:
        //     The stream to send.
        //
        //   RemoteFile:
        //     The remote file to write.
        //
        //   Host:
        //     The host to connect to.
        //
        //   Mode:
        //     The mode of TFTP to use.
        //
        //   BlockSize:
        //     The block size TFTP should use.
        //
        //   Timeout:
        //     Time-out value for the transfer, in seconds.
        //
        // Retours :
        //     true if the transfer operation completed successfully; otherwise, false.
        //
        // Remarques :
        //     Remarque pour les appelants :
        //       Cette méthode s'exécute de manière synchrone.
        public bool Put(Stream fs, string RemoteFile, IPAddress Host, TFTPSession.Modes Mode, int BlockSize, int Timeout)
        {

            // High and low bytes of the current block number; sentBlockNumber is high * 256 + low,
            // so [1, 4] is block 260.
            int[] blockNumber = new int[2];
            int currentBlockSize = BlockSize;
            long totalBytesToSend;
            long TotalBytesSentSoFar = 0L;
            // Block number of the data packet last sent; it starts at 0 so that an ACK of block 0
            // to the write request is accepted as the go-ahead.
            long sentBlockNumber = 0L;
            // Keeps the first block from being read twice if the server sends more than one OACK.
            bool isFirstBlockRead = false;


            BinaryReader binaryReader = new BinaryReader(fs);
            TFTPSession.OpCodes opCodes;
            // Requests go to the standard TFTP port 69; after each reply the port is replaced by
            // the one the server answered from, so later packets go to its transfer port.
            IPEndPoint hostEndPoint = new IPEndPoint(Host, 69);
            EndPoint replyEndPoint = hostEndPoint;
            Socket socket = new Socket(hostEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            totalBytesToSend = fs.Length;
            // The request carries the file name, mode, the TAILLEBLOCK size, the stream length and
            // the timeout, packed by PacketBuilder.Request.
            byte[] sendBytes = _packetBuilder.Request(TFTPSession.OpCodes.WRQ, RemoteFile, Mode, TAILLEBLOCK, totalBytesToSend, Timeout);
            // Sized from BlockSize until an OACK switches it to TAILLEBLOCK.
            byte[] receivedBytes = new byte[currentBlockSize];
            try
            {
                // Lets large data datagrams be fragmented by IP rather than refused.
                socket.DontFragment = false;
                // TimeOut is in seconds; a receive that waits longer throws a SocketException,
                // which ends the transfer through the catch blocks below.
                socket.ReceiveTimeout = Timeout * 1000;
                socket.SendTo(sendBytes, hostEndPoint);
                // The first reply (OACK, ACK or error) is handled by the switch on the loop's
                // first pass.
                socket.ReceiveFrom(receivedBytes, ref replyEndPoint);
                hostEndPoint.Port = ((IPEndPoint)replyEndPoint).Port;
                isFirstBlockRead = false;
                // Raised as soon as any first reply arrives, before its op code is checked, so it
                // also fires when that reply is an error.
                this.Connected?.Invoke();
                // Each pass looks at the last received packet and decides what sendBytes should
                // hold; the shared send and receive at the bottom then transmits it and waits for
                // the next reply.
                for (; ; )
                {
                    if (BCancel)
                    {
                        this.TransferCanceled?.Invoke();
                        break;
                    }
                    opCodes = _packetReader.ReadOpCode(receivedBytes);
                    switch (opCodes)
                    {
                        case TFTPSession.OpCodes.ACK:
                            // An ACK for any other block leaves sendBytes unchanged, so the
                            // previous data packet is sent again.
                            if (_packetReader.ReadNumBlock(receivedBytes) == sentBlockNumber)
                            {
                                blockNumber = _packetBuilder.IncrementBock(receivedBytes, blockNumber);
                                // ReadBytes returns fewer bytes, or none, at the end of the
                                // stream, which is what makes the final block short.
                                sendBytes = binaryReader.ReadBytes(currentBlockSize);
                                TotalBytesSentSoFar += sendBytes.Length;
                                ++_CptMaj;
                                if (_CptMaj > 200)
                                {
                                    // Progress is reported before the block is sent, so the count
                                    // includes bytes not yet acknowledged.
                                    this.Transferring?.Invoke(TotalBytesSentSoFar, totalBytesToSend);
                                    _CptMaj = 0;
                                }
                                sendBytes = _packetBuilder.Data(sendBytes, blockNumber[0], blockNumber[1]);
                                // A data packet is a 4-byte header plus payload, so anything
                                // shorter than block size + 4 is the last block. With 1468-byte
                                // blocks, a 3000-byte file has payloads of 1468, 1468 and 64
                                // bytes, and the 68-byte third packet ends the transfer; a file
                                // that is an exact multiple ends with an empty 4-byte packet.
                                if (sendBytes.Length < currentBlockSize + 4)
                                {
                                    // The last block gets its own send loop, repeated until
                                    // CompareBlocks accepts the reply against the sent packet, so
                                    // success waits for a matching final acknowledgment.
                                    do
                                    {
                                        try
                                        {
                                            sentBlockNumber = blockNumber[0] * 256 + blockNumber[1];
                                            socket.SendTo(sendBytes, hostEndPoint);
                                            socket.ReceiveFrom(receivedBytes, ref replyEndPoint);
                                            hostEndPoint.Port = ((IPEndPoint)replyEndPoint).Port;
                                            // receivedBytes[1] is the low byte of the two-byte op
                                            // code, compared here with the Error value.
                                            if (receivedBytes[1] == (byte)TFTPSession.OpCodes.Error)
                                            {
                                                ErrorPacket errorPacket = _packetReader.ReadError(receivedBytes);
                                                binaryReader.Close();
                                                socket.Close();
                                                TransferFailed?.Invoke(errorPacket.Code, errorPacket.Message);
                                                Disconnected?.Invoke();
                                                return false;
                                            }
                                        }
                                        catch
                                        {
                                            // Any exception in the final send loop, including a
                                            // receive timeout, fails the transfer; the code and
                                            // message are read from whatever the buffer last held.
                                            ErrorPacket errorPacket = _packetReader.ReadError(receivedBytes);
                                            binaryReader.Close();
                                            socket.Close();
                                            TransferFailed?.Invoke(errorPacket.Code, errorPacket.Message);
                                            Disconnected?.Invoke();
                                            return false;
                                        }
                                    }
                                    while (!_packetReader.CompareBlocks(sendBytes, receivedBytes));
                                    // Success is reported only when the reply that ended the loop
                                    // is not an error packet.
                                    if (receivedBytes[1] != (byte)TFTPSession.OpCodes.Error)
                                    {
                                        try
                                        {
                                            binaryReader.Close();
                                            socket.Close();
                                        }
                                        catch
                                        {
                                        }
                                        TransferFinished?.Invoke();
                                        Disconnected?.Invoke();
                                        return true;
                                    }
                                }
                            }
                            break;
                        case TFTPSession.OpCodes.OACK:
                            // The server's OACK switches the block size to TAILLEBLOCK whatever
                            // options it echoed, and the receive buffer is resized to match.
                            BlockSize = TAILLEBLOCK;
                            currentBlockSize = BlockSize;
                            receivedBytes = new byte[currentBlockSize];
                            if (!isFirstBlockRead)
                            {
                                // The first data block is block 1 ([0, 1]); it is built here and
                                // transmitted by the shared send at the bottom of the loop.
                                sendBytes = binaryReader.ReadBytes(currentBlockSize);
                                isFirstBlockRead = true;
                                TotalBytesSentSoFar = sendBytes.Length;
                                this.Transferring?.Invoke(TotalBytesSentSoFar, totalBytesToSend);
                                blockNumber[0] = 0;
                                blockNumber[1] = 1;
                                sendBytes = _packetBuilder.Data(sendBytes, blockNumber[0], blockNumber[1]);
                            }
                            break;
                        // A server error packet at any point closes the reader and socket and
                        // reports the server's own code and message.
                        case TFTPSession.OpCodes.Error:
                            {
                                ErrorPacket errorPacket = _packetReader.ReadError(receivedBytes);
                                binaryReader.Close();
                                socket.Close();
                                TransferFailed?.Invoke(errorPacket.Code, errorPacket.Message);
                                Disconnected?.Invoke();
                                return false;
                            }
                    }
                    // Reached for handled cases that did not return and for op codes the switch
                    // ignores, which resend the current sendBytes.
                    sentBlockNumber = blockNumber[0] * 256 + blockNumber[1];
                    socket.SendTo(sendBytes, hostEndPoint);
                    socket.ReceiveFrom(receivedBytes, ref replyEndPoint);
                    hostEndPoint.Port = ((IPEndPoint)replyEndPoint).Port;
                }
                // Reached after a cancel breaks out of the loop; errors while closing are ignored.
                try
                {
                    binaryReader.Close();
                    socket.Close();
                }
                catch
                {
                }
                Disconnected?.Invoke();
            }
            catch (SocketException ex)
            {
                // A SocketException whose code is Success skips this branch, and the method
                // returns false below without raising TransferFailed.
                if (ex.SocketErrorCode != 0 && ex.SocketErrorCode != SocketError.Success)
                {
                    binaryReader.Close();
                    socket.Close();
                    TransferFailed?.Invoke(INTERNAL_TFTP_SESSION_ERROR, ex.Message);
                    Disconnected?.Invoke();
                    return false;
                }
            }
            catch (Exception ex)
            {
                binaryReader.Close();
                socket.Close();
                TransferFailed?.Invoke(INTERNAL_TFTP_SESSION_ERROR, ex.Message);
                Disconnected?.Invoke();
                return false;
            }
            // Reached only when the transfer was canceled or stopped on a socket error without a
            // code: it did not complete.
            return false;
        }


        /// <summary>
        /// Throws InvalidCastException when the argument is not a TransferOptions; only its file
        /// names and host are used, while mode, block size and timeout come from the properties.
        /// </summary>
        public bool Put(object TransferOptions)
        {
            var transferOptions = (TransferOptions)TransferOptions;
            return this.Put(transferOptions.LocalFilename, transferOptions.RemoteFilename, transferOptions.Host, Mode, BlockSize, TimeOut);
        }

        /// <summary>
        /// Uses the same name locally and remotely and sends to the Host property.
        /// </summary>
        public bool Put(string File)
        {
            return this.Put(File, File, Host, Mode, BlockSize, TimeOut);
        }


        public bool Put(string File, IPAddress Host)
        {
            return this.Put(File, File, Host, Mode, BlockSize, TimeOut);
        }

        public bool Put(string LocalFile, string RemoteFile, IPAddress Host)
        {
            return this.Put(LocalFile, RemoteFile, Host, Mode, BlockSize, TimeOut);
        }
        /// <summary>
        /// Unless the product is in emergency upgrade, first enables TFTP on it with an HTTP(S) GET
        /// carrying a hashed password; an empty response body is the go-ahead, and the firmware at
        /// DataPath is then uploaded with an empty remote name. In emergency upgrade the web step
        /// is skipped and res stays empty, so the upload starts at once. MsgError is set only for a
        /// non-empty body or an exception; a failed Put returns false and leaves MsgError as it
        /// was.
        /// </summary>
        public bool Transfer(TftpFirmwareUpdateRequest tftpFirmwareUpdateRequest, ref string MsgError)
        {
            string res = "";
            HttpWebRequest webReq;

            var Ret = true;
            string md5_password = "";
            try
            {
                if (!tftpFirmwareUpdateRequest.IsProductInEmergencyUpgrade)
                {
                    // The key is the password with "T" appended, hashed with MD5 over its UTF-8
                    // bytes and written as 32 uppercase hex digits by ByteArrayToHex.
                    string strKey = tftpFirmwareUpdateRequest.Password + "T";
                    byte[] keyBytes = Encoding.UTF8.GetBytes(strKey);
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    Byte[] keyHash = md5.ComputeHash(keyBytes);
                    md5_password = NetworkTools.ByteArrayToHex(ref keyHash);

                    // ServicePointManager is process-wide, so this TLS 1.2 setting applies to
                    // every later HttpWebRequest in the app.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    // HTTPS is used when the probe gets a response over it; otherwise the same
                    // request is sent over plain HTTP.
                    if (TestHttps(tftpFirmwareUpdateRequest.ProductIPAddress))
                    {
                        webReq = (HttpWebRequest)HttpWebRequest.Create(new Uri(@"https://" + tftpFirmwareUpdateRequest.ProductIPAddress + "/tftp_enable.cgi?pwd=" + md5_password));
                    }
                    else
                    {
                        webReq = (HttpWebRequest)HttpWebRequest.Create(new Uri(@"http://" + tftpFirmwareUpdateRequest.ProductIPAddress + "/tftp_enable.cgi?pwd=" + md5_password));
                    }

                    webReq.Timeout = 5000;
                    // The product's own certificate is accepted for this request only; other
                    // connections of the process keep the default validation.
                    webReq.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    using WebResponse responseReboot = webReq.GetResponse();

                    Stream RecStream = responseReboot.GetResponseStream();
                    using StreamReader sr = new StreamReader(RecStream, Encoding.UTF8);

                    res = sr.ReadToEnd();
                    // The response has already been read at this point, so the upload starts no
                    // sooner than 5 seconds after the device answered.
                    Thread.Sleep(5000);
                    sr.Close();
                    responseReboot.Close();
                    webReq.Abort();
                    webReq = null;


                }
                var transferOptions = new TransferOptions();
                // Any text returned by the enable request is taken as the device's error message.
                if (res != "")
                {
                    MsgError = String.Format("Upgrade Error : {0}", res);
                    Ret = false;
                }
                else
                {
                    transferOptions.LocalFilename = tftpFirmwareUpdateRequest.DataPath;
                    transferOptions.RemoteFilename = "";
                    // An unparsable address makes IPAddress.Parse throw, and the general catch
                    // turns that into MsgError.
                    transferOptions.Host = IPAddress.Parse(tftpFirmwareUpdateRequest.ProductIPAddress);
                    transferOptions.Action = TransferType.Put;
                    Ret = Put(transferOptions);
                }


            }
            catch (WebException e)
            {
                // Connection failures and timeouts get readable messages; any other status uses
                // its enum name.
                switch (e.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        MsgError = String.Format("Upgrade Error : {0}", "Connection Failure");
                        break;
                    case WebExceptionStatus.Timeout:
                        MsgError = String.Format("Upgrade Error : {0}", "Time Out");
                        break;
                    default:
                        MsgError = String.Format("Upgrade Error : {0}", e.Status.ToString());
                        break;
                }
                Ret = false;
            }
            catch (Exception e)
            {
                MsgError = String.Format("Upgrade Error : {0}", e.Message);
                Ret = false;
            }

            return Ret;

        }

        /// <summary>
        /// Probes the product's HTTPS root with a 2.5-second timeout and returns true on any
        /// successful response. GetResponse also throws WebException for HTTP error statuses, so
        /// such a reply counts as false; exceptions of other types propagate to Transfer.
        /// </summary>
        private bool TestHttps(string productIPAddress)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                var webReq = (HttpWebRequest)HttpWebRequest.Create(new Uri(@"https://" + productIPAddress));
                webReq.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                webReq.Timeout = 2500;
                using WebResponse responseReboot = webReq.GetResponse();

                return true;
            }
            catch (WebException )
            {
                return false;
            }
        }


        //
        // Résumé :
        //     The modes TFTP supports for reading and writing files to remote TFTP servers.
        public enum Modes
        {
            /// <summary>
            /// Either value is passed to PacketBuilder.Request with the write request; the
            /// constructor selects OCTET.
            /// </summary>
            NETASCII,
            OCTET
        }

        //
        // Résumé :
        //     The op codes for the actions TFTP can take when carrying out a request.
        public enum OpCodes
        {//
         // Résumé :
         //     Read request.
            RRQ = 1,
            //
            // Résumé :
            //     Write request.
            WRQ = 2,
            //
            // Résumé :
            //     Data packet.
            DATA = 3,
            //
            // Résumé :
            //     Acknowledgment packet.
            ACK = 4,
            //
            // Résumé :
            //     Error packet.
            Error = 5,
            //
            // Résumé :
            //     Option acknowledgment packet.
            OACK = 6
        }

        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.Connected
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void ConnectedHandler();


        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.Transferring
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void TransferringHandler(long BytesTransferred, long BytesTotal);


        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.TransferFailed
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void TransferFailedHandler(short ErrorCode, string ErrorMessage);


        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.TransferFinished
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void TransferFinishedHandler();


        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.TransferCanceled
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void TransferCanceledHandler();


        //
        // Résumé :
        //     Represents the method that will handle the Allanor.RecoveryTool.Tools.Tftp.TFTPSession.Disconnected
        //     event of a Allanor.RecoveryTool.Tools.Tftp.TFTPSession object.
        public delegate void DisconnectedHandler();
    }
}
