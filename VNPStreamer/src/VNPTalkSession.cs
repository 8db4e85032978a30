#region Using

using System;
using System.Net;
using System.Net.Sockets;
using SilverSuite.Network;
using System.Diagnostics;

#endregion

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The talk session: paired to the device session like the media session, it only sends.
    /// Each talk packet goes out as one audio packet of the talk media session.
    /// </summary>
    public class VNPTalkSession
    {
        readonly int SESSION_PAIR_ID = 200;

        TCPClient _tcpClient = null;
        int _mediaSessionID;

        public bool IsConnected
        {
            get { return _tcpClient != null && _tcpClient.IsConnected; }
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
            Debug.WriteLine("VNP TalkSession : SERVER IPADDRESS = " + ipAddress);

            _tcpClient = new TCPClient(ipAddress.Contains(":") ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, true, 0xFF, 65535);
            _tcpClient.Connect(new DnsEndPoint(ipAddress, port), true);

            VNPHeader header = new VNPHeader(2, CommandID.CMD_MOTION_RESET, new byte[10], abytDeviceSessionID, SESSION_PAIR_ID, 0);
            _tcpClient.Send(header.ToByte());
        }

        public void Send(byte[] abytTalkPacket)
        {
            // Until the TALK reply names the media session, the camera would take the packet as invalid.
            if (_mediaSessionID == 0)
                return;
            VNPMediaHeader header = new VNPMediaHeader(_mediaSessionID, (int)MediaType.MEDIA_AUDIO,
                VNPMediaHeader.FIRST_PACKET | VNPMediaHeader.LAST_PACKET, abytTalkPacket.Length);
            byte[] abytPacket = new byte[VNPMediaHeader.GetSize() + abytTalkPacket.Length];
            header.ToByte().CopyTo(abytPacket, 0);
            abytTalkPacket.CopyTo(abytPacket, VNPMediaHeader.GetSize());
            _tcpClient.Send(abytPacket);
        }

        public void Close()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
        }
    }
}
