/*
 * Uploads a firmware file to a device over a single TCP connection. Connect opens the socket,
 * choosing IPv6 when the address text contains a colon, and sends a VNP header that carries
 * SESSION_PAIR_ID. MediaSessionID must be set before Send, because Send stamps it into the media
 * header that comes ahead of two nested size headers. Send then hands the stream to SendFile
 * through shared fields, and SendFile pushes the body in chunks of up to 8192 bytes. Close
 * releases the socket. IsConnected reads the client, so it needs Connect to have run first.
 */
#region Using

using System;
using System.Net;
using System.Net.Sockets;
using SilverSuite.Network.Interface;
using SilverSuite.Network;
using System.Diagnostics;
using System.IO;
using System.Threading;

#endregion

namespace SELRELIA.DRAMEREL.VNPStreamer
{    
    public class VNPFirmwareUpgradeSession
    {
        /// <summary>
        /// Placed in the header that Connect sends; VNPMediaSession puts 100 in the same slot.
        /// </summary>
        readonly int SESSION_PAIR_ID = 150;

        private int _mediaSessionID;

        private bool _isReady;

        private TCPClient _tcpClient = null;

        /// <summary>
        /// Body length and bytes confirmed so far; SendFile keeps looping while _totalLength is
        /// greater than _sendOffset.
        /// </summary>
        private int _totalLength = 0;
        private int _sendOffset = 0;
        
        
        private FileStream _fs;

        public bool IsConnected
        {
            get { return _tcpClient.IsConnected; }
        }

        public bool IsReady
        {
            set { _isReady = value; }
            get { return _isReady; }
        }

        public int MediaSessionID
        {
            set { _mediaSessionID = value; }
            get { return _mediaSessionID; }
        }

        public int GetSessionPairID()
        {
            return SESSION_PAIR_ID;
        }

        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            Debug.WriteLine("VNP FirmwareUpgradeSessionSession : SERVER IPADDRESS = {0}", ipAddress);

            // The socket family comes from the text: any colon is taken as an IPv6 literal.
            if (ipAddress.Contains(":"))
            {
                _tcpClient = new TCPClient(AddressFamily.InterNetworkV6, true, 0xFF, 65535);
            }
            else
            {
                _tcpClient = new TCPClient(AddressFamily.InterNetwork, true, 0xFF, 65535);
            }
            DnsEndPoint ep = new DnsEndPoint(ipAddress, port);
            _tcpClient.Connect(ep, true);

            byte[] abytObjectID = new byte[10];
            // Uses command CMD_MOTION_RESET, a zeroed ten-byte object ID, the caller's device
            // session ID and the pair ID.
            VNPHeader header = new VNPHeader(2, CommandID.CMD_MOTION_RESET, abytObjectID, abytDeviceSessionID, SESSION_PAIR_ID, 0);
            _tcpClient.Send(header.ToByte());
        }

        public void Send(FileStream fs)
        {
            // Fixed three-second pause before the headers go out; nothing here waits for a reply.
            Thread.Sleep(3000);

            // Each length covers everything after its own header. For a 100000-byte file, the
            // media header declares upload header + file-data header + 100000, the upload header
            // declares file-data header + 100000, and the file-data header declares 100000.
            VNPMediaHeader mediaHeader = new VNPMediaHeader(_mediaSessionID, 0, 1, VNPFirmwareUploadHeader.GetSize() + VNPFileDataHeader.GetSize() + (int)fs.Length);
            _tcpClient.Send(mediaHeader.ToByte());

            VNPFirmwareUploadHeader firmwareUploadHeader = new VNPFirmwareUploadHeader(VNPFileDataHeader.GetSize() + (int)fs.Length);
            _tcpClient.Send(firmwareUploadHeader.ToByte());

            VNPFileDataHeader fileDataHeader = new VNPFileDataHeader((int)fs.Length);
            _tcpClient.Send(fileDataHeader.ToByte());

            // Storing the state in fields lets SendFile resume from _sendOffset.
            _totalLength = (int)fs.Length;
            _sendOffset = 0;
            _fs = fs;
            this.SendFile();
        }

        public void SendFile()
        {
            // Lets the seven-second pause happen only after the first chunk.
            int firstSendDone = 0;
            while (true)
            {
                if (_totalLength > _sendOffset)
                {
                    byte[] buf;

                    while (1 == 1)
                    {
                        // The chunk is the smaller of 8192 and the bytes left; a 20000-byte file
                        // goes out as 8192, 8192 and 3616.
                        buf = new byte[_totalLength - _sendOffset > 8192 ? 8192 : _totalLength - _sendOffset];

                        _fs.Read(buf, 0, buf.Length);

                        AsyncResult result = _tcpClient.Send(buf);
                        if(firstSendDone == 0)
                        {
                            Thread.Sleep(7000);
                        }
                        firstSendDone = 1;
                        // Only AsyncResult.Failed leads to a retry; any other result counts as
                        // sent.
                        if (result != AsyncResult.Failed)
                        {
                            break;
                        }
                        else
                        {
                            Debug.WriteLine("Send Error at " + _sendOffset + ", # of bytes : " + buf.Length);
                            // A dropped connection takes no retry.
                            if (!_tcpClient.IsConnected)
                            {
                                return;
                            }
                            // Rewinds the stream by one chunk so that the retry re-reads the same
                            // bytes; _sendOffset advances only after a send that did not fail.
                            _fs.Seek(-buf.Length, SeekOrigin.Current);
                        }
                    }
                    _sendOffset += buf.Length;
                    Debug.WriteLine("Firmware file sending successful size[{0}]", buf.Length);
                }
                else
                {
                    Debug.WriteLine("Firmware file sending successful total size[{0}]", _fs.Length);
                    break;
                }


                // Adds 50 ms between chunks on top of the send time.
                System.Threading.Thread.Sleep(50);
            }
        }
        
        /// <summary>
        /// Nulls the client after closing, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
        }
        
        
    }
}
