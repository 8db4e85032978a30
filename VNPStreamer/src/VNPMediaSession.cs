/*
 * Receives a device's media stream over TCP and cuts it into video and audio frames. Connect opens
 * the socket and picks one of two receive handlers by FrameExtensionMode. It then sends a VNP
 * header with SESSION_PAIR_ID and starts the receive chain. Each handler appends incoming bytes to
 * _abytBuffer, parses every whole packet from _startBufferOffset, raises OnResponseReceived with
 * each frame's sub-header and body, and moves the unparsed tail to the front. The extended handler
 * also joins video frames that arrive split over several packets. Framing errors reset the
 * offsets, and most of them raise OnDisconnected(1); an exception also clears StreamVideoBuffer
 * and StreamAudioBuffer.
 */
#region Using

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SilverSuite.Network.Interface;
using SilverSuite.Network;
using System.Diagnostics;

#endregion


namespace SELRELIA.DRAMEREL.VNPStreamer
{    
    public class VNPMediaSession
    {
        /// <summary>
        /// Placed in the header that Connect sends; VNPFirmwareUpgradeSession puts 150 in the same
        /// slot.
        /// </summary>
        readonly int SESSION_PAIR_ID = 100;

        
        /// <summary>
        /// Holds received bytes until whole packets can be parsed. Payload lengths are capped so
        /// that one full packet always fits here.
        /// </summary>
        byte[] _abytBuffer = new byte[2000000];
        /// <summary>
        /// Collects the bodies of a split video frame's first and middle packets until its last
        /// packet arrives; _fragmentOffset counts the bytes stored.
        /// </summary>
        byte[] _fragmentBuf = new byte[8000000];
        byte[] _abytVideoHeader = new byte[MediaVideoHeader.GetSize()];
        byte[] _abytAudioHeader = new byte[MediaAudioHeader.GetSize()];

        /// <summary>
        /// Sub-header of a split frame's first packet, reused as the header of the joined frame.
        /// </summary>
        byte[] _fragmentAVHeader;
        int _fragmentOffset = 0;
        
        bool _isFirstTime = true;
        /// <summary>
        /// Set for each video packet in the extended handler; true only for a whole or
        /// just-completed frame, and it gates the event.
        /// </summary>
        bool _isCompletedFrame;

        bool _extensionMode = false;

        /// <summary>
        /// _startBufferOffset marks the next unparsed packet and _bufferOffset the end of received
        /// data; both go back to 0 on errors and in Close.
        /// </summary>
        int _bufferOffset = 0;
        int _startBufferOffset = 0;
        TCPClient _tcpClient = null;
        int _mediaSessionID;

        /// <summary>
        /// Raised on the receive thread with the media type, the sub-header bytes and the frame
        /// body, each a fresh array.
        /// </summary>
        public delegate void OnResponseReceivedEventHandler(MediaType mediaType, byte[] header, byte[] frame);
        public event OnResponseReceivedEventHandler OnResponseReceived;
        
        /// <summary>
        /// Every call in this class passes mode 1.
        /// </summary>
        public delegate void OnDisconnectedEventHandler(int mode);
        public event OnDisconnectedEventHandler OnDisconnected;

        /// <summary>
        /// Body size of the last parsed packet, used only in the exception log line.
        /// </summary>
        int _oneFrameSize = 0;

        public bool IsConnected
        {
            get { return _tcpClient.IsConnected; }            
        }

        int _majorVer = 0;
        int _minorVer = 0;

        #region Properties

        public int MediaSessionID
        {
            set { _mediaSessionID = value; }
            get { return _mediaSessionID; }
        }
        #endregion

        public int GetSessionPairID()
        {
            return SESSION_PAIR_ID;
        }

        /// <summary>
        /// Read in Connect and Close. It must keep the value it had at Connect, so that Close
        /// removes the handler that Connect attached.
        /// </summary>
        public bool FrameExtensionMode
        {
            get { return _extensionMode; }
            set { _extensionMode = value; }
        }
        
        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            Debug.WriteLine("VNP MediaSession : SERVER IPADDRESS = {0}", ipAddress);
            
            if (ipAddress.Contains(":"))
            {
                _tcpClient = new TCPClient(AddressFamily.InterNetworkV6, true, 0xFF, 65535 * 3);
            }
            else
            {
                _tcpClient = new TCPClient(AddressFamily.InterNetwork, true, 0xFF, 65535 * 3);
            }
            DnsEndPoint ep = new DnsEndPoint(ipAddress, port);
            _tcpClient.Connect(ep, true);

            // The handler is bound once, here; later changes to FrameExtensionMode do not switch
            // the running session.
            if (_extensionMode)
                _tcpClient.OnReceive += new NetworkOperationCompleteArgs(_tcpClient_OnReceive_ext);
            else
                _tcpClient.OnReceive += new NetworkOperationCompleteArgs(_tcpClient_OnReceive);

            _tcpClient.OnError += new OnError(_tcpClient_OnError);

            byte[] abytObjectID = new byte[10];
            VNPHeader header = new VNPHeader(2, CommandID.CMD_MOTION_RESET, abytObjectID, abytDeviceSessionID, SESSION_PAIR_ID, 0);
            _tcpClient.Send(header.ToByte());

            // Receiving starts only after the handlers are attached and the opening header has
            // been sent.
            _tcpClient.StartReceiveChain();                      
        }

        /// <summary>
        /// 데이타가 수신되었다
        /// </summary>
        private void _tcpClient_OnReceive(object sender, TransportCompletionParameters CompletionParameters)
        {
                // Bytes are read from index 0 of the array, for Count bytes.
                byte[] abytData      = CompletionParameters.Buffer.Array;
                int nLen = CompletionParameters.Buffer.Count;

                try
                {
                    // A zero-length completion is treated as the peer closing the connection.
                    if (nLen == 0)
                    {
                        Debug.WriteLine("******************** MediaSession was disconnected. ********************");
                        if (OnDisconnected != null)
                            OnDisconnected(1);
                        return;
                    }

                    // The leftover tail plus nLen must fit in the 2000000-byte buffer; if it does
                    // not, the copy throws and the catch path runs.
                    Buffer.BlockCopy(abytData, 0, _abytBuffer, _bufferOffset, nLen);
                    _bufferOffset += nLen;

                    while (true)
                    {

                        // Not yet a full media header, so the loop waits for more data.
                        if (_bufferOffset - _startBufferOffset < VNPMediaHeader.GetSize())
                            break;

                        // The header is checked against this session's ID; a mismatch drops all
                        // buffered bytes and reports a disconnect.
                        if (VNPMediaHeader.CheckValid(_abytBuffer, _startBufferOffset, _mediaSessionID) == false)
                        {
                            Debug.WriteLine("Invalid packet");

                            _bufferOffset = 0;
                            _startBufferOffset = 0;
                            if (OnDisconnected != null)
                                OnDisconnected(1);
                            return;
                        }

                        int nPayloadLength = VNPMediaHeader.GetPayloadLength(_abytBuffer, _startBufferOffset);

                        // The payload must be at least as long as the video or audio sub-header
                        // and must fit in the buffer after the media header. A video payload
                        // shorter than MediaVideoHeader.GetSize() is rejected.
                        if (!IsPayloadLengthValid(nPayloadLength, false))
                        {
                            Debug.WriteLine("Invalid payload length:{0}", nPayloadLength);

                            _bufferOffset = 0;
                            _startBufferOffset = 0;
                            if (OnDisconnected != null)
                                OnDisconnected(1);
                            return;
                        }

                        // The header is here but the payload is still arriving, so the bytes stay
                        // in place for the next receive.
                        if (_bufferOffset - _startBufferOffset < VNPMediaHeader.GetSize() + nPayloadLength)
                        {
                            break;
                        }

                        byte[] header = null;
                        byte[] chunk = null;

                    // A payload is the sub-header followed by the frame body, so the body length
                    // is the payload length minus the sub-header size.
                    if (VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_VIDEO)
                    {
                        header = new byte[MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);
                        chunk = new byte[nPayloadLength - MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaVideoHeader.GetSize(), chunk, 0, chunk.Length);

                        _oneFrameSize = nPayloadLength - MediaVideoHeader.GetSize();
                    }
                    else if (VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_AUDIO)
                    {
                        header = new byte[MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);
                        chunk = new byte[nPayloadLength - MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaAudioHeader.GetSize(), chunk, 0, chunk.Length);
                        _oneFrameSize = nPayloadLength - MediaAudioHeader.GetSize();
                    }
                    else
                    {
                        // An unknown type drops the buffered bytes but, unlike the checks above,
                        // raises no disconnect.
                        Debug.WriteLine("Invalid midia type:{0}", VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset));

                        _bufferOffset = 0;
                        _startBufferOffset = 0;
                        return;
                    }

                        // The event runs synchronously before the offset advances, so an exception
                        // from a subscriber also lands in the catch below.
                        if (OnResponseReceived != null)
                            OnResponseReceived(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset), header, chunk);

                        // Steps past this packet. With a media header of H bytes and a 500-byte
                        // payload, the next packet starts H + 500 bytes later.
                        _startBufferOffset += VNPMediaHeader.GetSize() + nPayloadLength;

                        // Pause of 5 ms after each packet is handed on.
                        System.Threading.Thread.Sleep(5);
                    }
                    // Moves the unparsed bytes to index 0 so that the next receive appends after
                    // them. With _bufferOffset 1200 and _startBufferOffset 1000, 200 bytes move to
                    // the front and _bufferOffset becomes 200.
                    Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, _bufferOffset - _startBufferOffset);
                    _bufferOffset -= _startBufferOffset;
                    _startBufferOffset = 0;
                }
                catch(Exception e)
                {
                    // Any exception also discards the frames queued in both stream buffers.
                    StreamVideoBuffer.Instance.Clear();
                    StreamAudioBuffer.Instance.Clear();

                    Debug.WriteLine("2 : Media Session OnReceive failed ==> StartOffset[{0}] BufferOffset[{1}] One FrameSize=[{2}]", _startBufferOffset, _bufferOffset, _oneFrameSize);
                    Debug.WriteLine(e.ToString());
                    _bufferOffset = 0;
                    _startBufferOffset = 0;
                    _oneFrameSize = 0;

                        // Waits three seconds on the receive thread before reporting the
                        // disconnect.
                        Thread.Sleep(3000);
                        if (OnDisconnected != null)
                            OnDisconnected(1);
                }
        }

        // OnReceive 확장
        // 분할 - 통합
        private void _tcpClient_OnReceive_ext(object sender, TransportCompletionParameters CompletionParameters)
        {
                // Framing is the same as in _tcpClient_OnReceive. Only video differs: the first
                // and last flags in the media header decide how packets are joined.
                byte[] abytData = CompletionParameters.Buffer.Array;
                int nLen = CompletionParameters.Buffer.Count;

                try
                {
                    if (nLen == 0)
                    {
                        Debug.WriteLine("******************** MediaSession was disconnected. ********************");
                        if (OnDisconnected != null)
                            OnDisconnected(1);
                        return;
                    }

                    Buffer.BlockCopy(abytData, 0, _abytBuffer, _bufferOffset, nLen);
                    _bufferOffset += nLen;

                    while (true)
                    {

                        if (_bufferOffset - _startBufferOffset < VNPMediaHeader.GetSize())
                            break;

                        if (VNPMediaHeader.CheckValid(_abytBuffer, _startBufferOffset, _mediaSessionID) == false)
                        {
                            Debug.WriteLine("Invalid packet");

                            _bufferOffset = 0;
                            _startBufferOffset = 0;
                            if (OnDisconnected != null)
                                OnDisconnected(1);
                            return;
                        }

                        int nPayloadLength = VNPMediaHeader.GetPayloadLength(_abytBuffer, _startBufferOffset);

                        // Passing true lets non-first video packets carry no sub-header, so their
                        // minimum payload is 0.
                        if (!IsPayloadLengthValid(nPayloadLength, true))
                        {
                            Debug.WriteLine("Invalid payload length:{0}", nPayloadLength);

                            _bufferOffset = 0;
                            _startBufferOffset = 0;
                            // Also drops any partly joined video frame.
                            _fragmentOffset = 0;
                            if (OnDisconnected != null)
                                OnDisconnected(1);
                            return;
                        }

                        if (_bufferOffset - _startBufferOffset < VNPMediaHeader.GetSize() + nPayloadLength)
                        {
                            break;
                        }

                        byte[] header = null;
                        byte[] chunk = null;

                    if (VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_VIDEO)
                    {
                        // Both flags set means the packet is a whole frame, handled as in the
                        // plain handler.
                        if (VNPMediaHeader.IsFirstPacket(_abytBuffer, _startBufferOffset) && VNPMediaHeader.IsLastPacket(_abytBuffer, _startBufferOffset))
                        {
                            _isCompletedFrame = true;
                            header = new byte[MediaVideoHeader.GetSize()];
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);
                            chunk = new byte[nPayloadLength - MediaVideoHeader.GetSize()];
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaVideoHeader.GetSize(), chunk, 0, chunk.Length);

                            _oneFrameSize = nPayloadLength - MediaVideoHeader.GetSize();
                        }
                        else if (VNPMediaHeader.IsFirstPacket(_abytBuffer, _startBufferOffset) && !VNPMediaHeader.IsLastPacket(_abytBuffer, _startBufferOffset))
                        {
                            // First of several packets: its sub-header is saved in
                            // _fragmentAVHeader, its body is stored in _fragmentBuf, and no event
                            // is raised yet.
                            _isCompletedFrame = false;
                            header = new byte[MediaVideoHeader.GetSize()];
                            _fragmentAVHeader = new byte[MediaVideoHeader.GetSize()];
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);
                            chunk = new byte[nPayloadLength - MediaVideoHeader.GetSize()];
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaVideoHeader.GetSize(), chunk, 0, chunk.Length);
                            if (_fragmentOffset < _fragmentBuf.Length - chunk.Length)
                                Buffer.BlockCopy(chunk, 0, _fragmentBuf, _fragmentOffset, chunk.Length);
                            _fragmentOffset += chunk.Length;
                            _oneFrameSize = nPayloadLength - MediaVideoHeader.GetSize();

                            Buffer.BlockCopy(header, 0, _fragmentAVHeader, 0, header.Length);
                        }
                        else if (!VNPMediaHeader.IsFirstPacket(_abytBuffer, _startBufferOffset) && !VNPMediaHeader.IsLastPacket(_abytBuffer, _startBufferOffset))
                        {
                            // Middle packet: the whole payload is frame data with no sub-header,
                            // appended after the bytes already stored.
                            _isCompletedFrame = false;
                            chunk = new byte[nPayloadLength];
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), chunk, 0, chunk.Length);
                            if (_fragmentOffset < _fragmentBuf.Length - chunk.Length)
                                Buffer.BlockCopy(chunk, 0, _fragmentBuf, _fragmentOffset, chunk.Length);
                            _fragmentOffset += chunk.Length;
                            _oneFrameSize = nPayloadLength;
                        }
                        else
                        {
                            // Last packet: the saved first sub-header is paired with the stored
                            // bodies plus this payload. With 1000 and 1500 bytes stored and a
                            // 700-byte last payload, the frame is 3200 bytes, and _fragmentOffset
                            // returns to 0.
                            _isCompletedFrame = true;
                            header = new byte[MediaVideoHeader.GetSize()];
                            Buffer.BlockCopy(_fragmentAVHeader, 0, header, 0, _fragmentAVHeader.Length);
                            chunk = new byte[nPayloadLength + _fragmentOffset];
                            Buffer.BlockCopy(_fragmentBuf, 0, chunk, 0, _fragmentOffset);
                            Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), chunk, _fragmentOffset, nPayloadLength);
                            _oneFrameSize = nPayloadLength;
                            _fragmentOffset = 0;
                        }
                    }
                    else if (VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_AUDIO)
                    {
                        // Audio is not split in this mode; each packet is a complete frame.
                        _isCompletedFrame = true;
                        header = new byte[MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);
                        chunk = new byte[nPayloadLength - MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaAudioHeader.GetSize(), chunk, 0, chunk.Length);
                        _oneFrameSize = nPayloadLength - MediaAudioHeader.GetSize();
                    }
                    else
                    {
                        Debug.WriteLine("Invalid midia type:{0}", VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset));

                        _bufferOffset = 0;
                        _startBufferOffset = 0;
                        return;
                    }

                    // Only complete frames are raised; first and middle packets are consumed
                    // without an event.
                    if (OnResponseReceived != null && _isCompletedFrame == true)
                    {
                        OnResponseReceived(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset), header, chunk);
                    }

                    _startBufferOffset += VNPMediaHeader.GetSize() + nPayloadLength;

                    System.Threading.Thread.Sleep(5);
                }
                // Moves the unparsed tail to the front, as the plain handler does.
                Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, _bufferOffset - _startBufferOffset);
                _bufferOffset -= _startBufferOffset;
                _startBufferOffset = 0;
            }
            catch (Exception e)
            {
                // Clears both stream buffers, resets the offsets, waits three seconds and reports
                // a disconnect, as the plain handler does.
                StreamVideoBuffer.Instance.Clear();
                StreamAudioBuffer.Instance.Clear();

                Debug.WriteLine("2 : Media Session OnReceive failed ==> StartOffset[{0}] BufferOffset[{1}] One FrameSize=[{2}]", _startBufferOffset, _bufferOffset, _oneFrameSize);
                Debug.WriteLine(e.ToString());
                _bufferOffset = 0;
                _startBufferOffset = 0;
                _oneFrameSize = 0;

                Thread.Sleep(3000);
                if (OnDisconnected != null)
                    OnDisconnected(1);
            }
        }

        /// <summary>
        /// Reads the media type and the first-packet flag at _startBufferOffset, so it must run
        /// while that offset points at the header just checked. The minimum is the sub-header size,
        /// or 0 for a non-first video packet in split mode. An unknown type gets 0 here and is
        /// rejected later by the type check. The maximum is the buffer length minus the media
        /// header.
        /// </summary>
        private bool IsPayloadLengthValid(int nPayloadLength, bool splitFrames)
        {
            int nMinLength = 0;
            MediaType mediaType = VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset);
            if (mediaType == MediaType.MEDIA_VIDEO)
                nMinLength = (splitFrames && !VNPMediaHeader.IsFirstPacket(_abytBuffer, _startBufferOffset)) ? 0 : MediaVideoHeader.GetSize();
            else if (mediaType == MediaType.MEDIA_AUDIO)
                nMinLength = MediaAudioHeader.GetSize();

            return nPayloadLength >= nMinLength && nPayloadLength <= _abytBuffer.Length - VNPMediaHeader.GetSize();
        }

        /// <summary>
        /// Only logs; socket errors do not raise OnDisconnected here.
        /// </summary>
        private void _tcpClient_OnError(object sender, SocketError Error)
        {
            Debug.WriteLine("Socket Err");
            Debug.WriteLine(Error);
        }

        /// <summary>
        /// Detaches the handler chosen by FrameExtensionMode, then resets the offsets so that a
        /// later Connect starts with an empty buffer.
        /// </summary>
        public void Close()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                if (_extensionMode)
                    _tcpClient.OnReceive -= new NetworkOperationCompleteArgs(_tcpClient_OnReceive_ext);
                else
                    _tcpClient.OnReceive -= new NetworkOperationCompleteArgs(_tcpClient_OnReceive);
                _tcpClient.OnError -= new OnError(_tcpClient_OnError);
                _tcpClient = null;
            }

            _bufferOffset = 0;
            _startBufferOffset = 0;

        }
        
        
    }
}
