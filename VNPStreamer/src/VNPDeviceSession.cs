/*
 * Runs the client side of a device session over one TCP connection. Connect opens a new socket
 * and, only if it connects, resets the receive buffer, hooks the handlers and starts receiving.
 * Received bytes build up in a growable buffer. Each receive cuts out every whole packet (40-byte
 * header plus its stated payload length), passes each one to OnResponseReceived as its own array,
 * and moves the leftover bytes to the front. Every request method builds a payload and goes
 * through Send, which puts a header with command, sub-command, object ID and device session ID in
 * front of it.
 */
#region Using

using System;
using System.Net;
using System.Net.Sockets;
using SilverSuite.Network.Interface;
using SilverSuite.Network;
using System.Diagnostics;

#endregion

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The device session: login, heartbeats and commands go out on one TCP connection, and the
    /// replies and events that come back are split from the stream into whole packets, header
    /// included, for OnResponseReceived. A drop by the device raises OnDisconnected(1); a local
    /// Close() raises nothing.
    /// </summary>
    public class VNPDeviceSession
    {
        /// <summary>
        /// Written into byte 4 of every outgoing header by Send.
        /// </summary>
        readonly int VERSION = 2;
        /// <summary>
        /// Shared payload for commands without a body; Send then sends a bare 40-byte header whose
        /// payload length is 0.
        /// </summary>
        static readonly byte[] NO_PAYLOAD = new byte[0];

        /// <summary>
        /// Replaced by each Connect; Send and Close need Connect to have run first.
        /// </summary>
        TCPClient _tcpClient = null;
        /// <summary>
        /// Holds received bytes that don't yet form a whole packet; it starts at 65535 bytes and
        /// only grows.
        /// </summary>
        byte[] _abytBuffer = new byte[65535];
        /// <summary>
        /// Count of valid bytes at the front of _abytBuffer; reset on each successful Connect, so a
        /// new connection never sees leftovers from the old one.
        /// </summary>
        int _bufferOffset = 0;

        public delegate void OnResponseReceivedEventHandler(byte[] abytData);
        public event OnResponseReceivedEventHandler OnResponseReceived;

        /// <summary>
        /// mode is 1 both for a close by the device and for an invalid packet.
        /// </summary>
        public delegate void OnDisconnectedEventHandler(int mode);
        public event OnDisconnectedEventHandler OnDisconnected;

        public bool IsConnected
        {
            get { return _tcpClient != null && _tcpClient.IsConnected; }
        }

        /// <summary>
        /// Blocks until connected or failed, on a new socket each time.
        /// </summary>
        public void Connect(string ipAddress, int port)
        {
            Debug.WriteLine("VNP DeviceSession : SERVER IPADDRESS = " + ipAddress);

            // An address containing a colon is treated as IPv6; anything else, host names
            // included, as IPv4.
            _tcpClient = new TCPClient(ipAddress.Contains(":") ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, true, 0xFF, 65535);
            _tcpClient.Connect(new DnsEndPoint(ipAddress, port), true);
            // On failure no handlers are hooked and the buffer count is not reset.
            if (!_tcpClient.IsConnected)
            {
                return;
            }

            _bufferOffset = 0;
            _tcpClient.OnReceive += new NetworkOperationCompleteArgs(_tcpClient_OnReceive);
            _tcpClient.OnError += new OnError(_tcpClient_OnError);
            _tcpClient.StartReceiveChain();
        }

        private void _tcpClient_OnReceive(object sender, TransportCompletionParameters CompletionParameters)
        {
            int nLen = CompletionParameters.Buffer.Count;
            // A zero-length receive is reported as OnDisconnected(1), and any buffered partial
            // packet is left as it is.
            if (nLen == 0)
            {
                Debug.WriteLine("******************** DeviceSession was disconnected. ********************");
                if (OnDisconnected != null)
                    OnDisconnected(1);
                return;
            }

            // Grows to twice the needed size: 60000 buffered plus 10000 received becomes 140000,
            // so a run of large packets doesn't resize the buffer on every receive.
            if (_bufferOffset + nLen > _abytBuffer.Length)
            {
                Array.Resize(ref _abytBuffer, 2 * (_bufferOffset + nLen));
            }
            Buffer.BlockCopy(CompletionParameters.Buffer.Array, CompletionParameters.Buffer.Offset, _abytBuffer, _bufferOffset, nLen);
            _bufferOffset += nLen;

            int startOffset = 0;
            // startOffset marks the first unconsumed byte; the loop needs at least a full header
            // and stops if a handler closed the session.
            while (IsConnected && _bufferOffset - startOffset >= VNPHeader.GetSize())
            {
                // A wrong magic or a negative length leaves no way to find where the next packet
                // starts, so the session is closed and reported as dropped.
                if (!VNPHeader.CheckValid(_abytBuffer, startOffset))
                {
                    Debug.WriteLine("Invalid packet");
                    Close();
                    if (OnDisconnected != null)
                        OnDisconnected(1);
                    return;
                }

                // A header stating a 100-byte payload gives a 140-byte packet.
                int nPacketLength = VNPHeader.GetSize() + VNPHeader.GetPayloadLength(_abytBuffer, startOffset);
                // A partial packet keeps its bytes and waits for the next receive.
                if (_bufferOffset - startOffset < nPacketLength)
                {
                    break;
                }

                // Each packet is copied to its own array, so handlers can keep it after the buffer
                // is reused.
                byte[] abytPacket = new byte[nPacketLength];
                Buffer.BlockCopy(_abytBuffer, startOffset, abytPacket, 0, nPacketLength);
                startOffset += nPacketLength;

                // Handler exceptions are logged and swallowed, so the remaining packets are still
                // delivered and the buffer still compacted.
                try
                {
                    if (OnResponseReceived != null)
                        OnResponseReceived(abytPacket);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Device Session OnResponseReceived failed ==> " + e);
                }
            }
            // Moves the unconsumed tail to the front: 150 bytes buffered with 140 consumed leaves
            // 10 bytes at offset 0.
            Buffer.BlockCopy(_abytBuffer, startOffset, _abytBuffer, 0, _bufferOffset - startOffset);
            _bufferOffset -= startOffset;
        }

        private void _tcpClient_OnError(object sender, SocketError Error)
        {
            Debug.WriteLine("Socket Err");
            Debug.WriteLine(Error);
        }

        public void Close()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
        }

        private void Send(CommandID commandID, int subCommand, byte[] abytObjectID, byte[] abytDeviceSessionID, byte[] abytPayload)
        {
            // The connection pair ID and response code are always 0 from here; ToByte fills in the
            // payload length.
            VNPHeader header = new VNPHeader(VERSION, commandID, abytObjectID, abytDeviceSessionID, 0, 0);
            header.SubCommand = subCommand;
            Debug.WriteLine("VNP DeviceSession Send {0}({1}) : {2} bytes", commandID, subCommand, abytPayload.Length);
            _tcpClient.Send(header.ToByte(abytPayload));
        }

        #region Requests
        public void SendLogInRequest(string username, string password)
        {
            // Login sends zero-filled object and device session IDs of the sizes the header
            // copies, 10 and 2 bytes.
            Send(CommandID.CMD_LOGIN, 0, new byte[10], new byte[2], VNPHeader.LoginToByte(username, password));
        }

        public void SendHeartBeatRequest(byte[] abytObjectID, byte[] abytDeviceSessionID)
        {
            Send(CommandID.CMD_HEARTBEAT, 0, abytObjectID, abytDeviceSessionID, NO_PAYLOAD);
        }

        /// <summary>
        /// Each value is stored as one byte; this overload leaves the event type and both times at
        /// 0.
        /// </summary>
        public void SendMediaRequest(int mode, int connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, int profileID)
        {
            VNPMediaRequest request = new VNPMediaRequest(mode, connPairID, profileID);
            Send(CommandID.CMD_MEDIA_REQUEST, 0, abytObjectID, abytDeviceSessionID, request.ToByte());
        }

        /// <summary>
        /// Start and end times are 8 bytes each, as made by VNPMediaRequest.TimeToByte.
        /// </summary>
        public void SendMediaRequest(int mode, int connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, int profileID, byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            VNPMediaRequest request = new VNPMediaRequest(mode, connPairID, profileID);
            request.StartTime = abytStarttime;
            request.EndTime = abytEndtime;
            request.EventType = eventType;
            Send(CommandID.CMD_MEDIA_REQUEST, 0, abytObjectID, abytDeviceSessionID, request.ToByte());
        }

        public void SendMediaClose(byte[] abytObjectID, byte[] abytDeviceSessionID, int mediaSessionID)
        {
            // A close needs only the media session ID at [96..99]; mode, pair ID and profile stay
            // 0.
            VNPMediaRequest request = new VNPMediaRequest(0, 0, 0);
            request.MediaSessionID = mediaSessionID;
            Send(CommandID.CMD_MEDIA_CLOSE, 0, abytObjectID, abytDeviceSessionID, request.ToByte());
        }

        public void SendMediaSearchPlay(int mediaSessionID, byte[] abytObjectID, byte[] abytDeviceSessionID, byte[] abytStarttime)
        {
            // Play and pause share one block layout and differ only in the SearchControlCommandID.
            VNPSearchControl control = new VNPSearchControl(SearchControlCommandID.PLAY, mediaSessionID, abytStarttime);
            Send(CommandID.CMD_SEARCH_CONTROL, 0, abytObjectID, abytDeviceSessionID, control.ToByte());
        }

        public void SendMediaSearchPause(int mediaSessionID, byte[] abytObjectID, byte[] abytDeviceSessionID, byte[] abytStarttime)
        {
            VNPSearchControl control = new VNPSearchControl(SearchControlCommandID.PAUSE, mediaSessionID, abytStarttime);
            Send(CommandID.CMD_SEARCH_CONTROL, 0, abytObjectID, abytDeviceSessionID, control.ToByte());
        }
        #endregion

        #region PTZ
        public void SendPtzRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, PTZCommand command, int value)
        {
            // The direction goes in the sub-command byte, and value is one int32 after the 10
            // reserved bytes, a 14-byte payload.
            Send(CommandID.CMD_PTZ, (int)command, abytObjectID, abytDeviceSessionID, VNPHeader.ValuesToByte(value));
        }

        public void SendPresetRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, PresetCommand command, int presetIndex, string presetName)
        {
            VNPPresetUnit preset = new VNPPresetUnit(presetIndex, presetName);
            // The preset action goes in the sub-command byte; the index and name go in the
            // payload.
            Send(CommandID.CMD_PRESET, (int)command, abytObjectID, abytDeviceSessionID, preset.ToByte());
        }

        public void SendAutoPanRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, AutoPanCommand command)
        {
            Send(CommandID.CMD_AUTO_PAN, (int)command, abytObjectID, abytDeviceSessionID, NO_PAYLOAD);
        }

        public void SendScanRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, ScanCommand command)
        {
            Send(CommandID.CMD_SCAN, (int)command, abytObjectID, abytDeviceSessionID, NO_PAYLOAD);
        }

        public void SendPatternRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, PatternCommand command)
        {
            Send(CommandID.CMD_PATTERN, (int)command, abytObjectID, abytDeviceSessionID, NO_PAYLOAD);
        }
        #endregion

        #region Area zoom
        public void SendAreazoomMoveRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, int x, int y, int zoom)
        {
            // x, y and zoom go out as three int32 values after the 10 reserved bytes, a 22-byte
            // payload.
            Send(CommandID.CMD_AREA_ZOOM, (int)AreazoomCommand.MOVE_POSITION, abytObjectID, abytDeviceSessionID,
                VNPHeader.ValuesToByte(x, y, zoom));
        }

        /// <summary>
        /// The rectangle is given in screen coordinates and sent in source-picture coordinates,
        /// together with the source size.
        /// </summary>
        public void SendAreazoomMoveRequest2(byte[] abytObjectID, byte[] abytDeviceSessionID, int left, int top, int right, int bottom,
                                             int screenWidth, int screenHeight, int srcWidth, int srcHeight)
        {
            // Integer scaling truncates: left 100 on a 640-wide screen with a 1920-wide source
            // gives 100*1920/640 = 300; a zero screen size throws DivideByZeroException.
            Send(CommandID.CMD_AREA_ZOOM, (int)AreazoomCommand.MOVE_AREA, abytObjectID, abytDeviceSessionID,
                VNPHeader.ValuesToByte(left * srcWidth / screenWidth, top * srcHeight / screenHeight,
                                       right * srcWidth / screenWidth, bottom * srcHeight / screenHeight, srcWidth, srcHeight));
        }

        public void SendAreazoomGetPosRequest(byte[] abytObjectID, byte[] abytDeviceSessionID)
        {
            Send(CommandID.CMD_AREA_ZOOM, (int)AreazoomCommand.GET_POSITION, abytObjectID, abytDeviceSessionID, NO_PAYLOAD);
        }
        #endregion

        public void SendProprietaryMsgRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, int messageRequest)
        {
            VNPProprietaryMsg message = new VNPProprietaryMsg((UpgradeMessage)messageRequest, 0, 0);
            // Proprietary messages travel as CMD_PTZ_MOVE with sub-command 0; messageRequest is
            // cast to UpgradeMessage without a range check, and both other message values are 0.
            Send(CommandID.CMD_PTZ_MOVE, 0, abytObjectID, abytDeviceSessionID, message.ToByte());
        }
    }
}
