// Stand-in for the outside socket library (SilverSuite.Network): a TCP client over System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SilverSuite.Network.Interface;

namespace SilverSuite.Network
{
    /// <summary>
    /// Connect blocks and never throws; Send is ordered and locked; received data comes to
    /// OnReceive one call at a time on one thread, with a zero-length call once when the peer
    /// closes or the link fails. Nothing is raised after a local Close().
    /// </summary>
    public class TCPClient
    {
        AddressFamily _family;
        bool _noDelay;
        int _receiveBufferSize;
        Socket _socket;
        readonly object _sendLock = new object();
        volatile bool _connected;
        volatile bool _closed;

        public event NetworkOperationCompleteArgs OnReceive;
        public event OnError OnError;

        public TCPClient(AddressFamily family, bool noDelay, int ttl, int receiveBufferSize)
        {
            _family = family;
            _noDelay = noDelay;
            _receiveBufferSize = receiveBufferSize;
        }

        public bool IsConnected
        {
            get { return _connected && !_closed; }
        }

        /// <summary>
        /// Returns once connected or failed (5 s at most); IsConnected tells which.
        /// </summary>
        public void Connect(DnsEndPoint endPoint, bool blocking)
        {
            try
            {
                _socket = new Socket(_family, SocketType.Stream, ProtocolType.Tcp);
                _socket.NoDelay = _noDelay;
                _socket.ReceiveBufferSize = _receiveBufferSize;
                _connected = _socket.ConnectAsync(endPoint).Wait(5000);
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
            if (!_connected && _socket != null)
            {
                _socket.Dispose();
            }
        }

        public AsyncResult Send(byte[] data)
        {
            lock (_sendLock)
            {
                try
                {
                    _socket.Send(data);
                    return AsyncResult.Completed;
                }
                catch (Exception e)
                {
                    _connected = false;
                    RaiseError(e);
                    return AsyncResult.Failed;
                }
            }
        }

        public void StartReceiveChain()
        {
            Thread thread = new Thread(ReceiveLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        void ReceiveLoop()
        {
            byte[] buffer = new byte[_receiveBufferSize];
            int count = 1;
            while (count > 0)
            {
                try
                {
                    count = _socket.Receive(buffer);
                }
                catch (Exception e)
                {
                    RaiseError(e);
                    count = 0;
                }
                if (count == 0)
                {
                    _connected = false;
                }
                if (_closed)
                {
                    return;
                }
                NetworkOperationCompleteArgs handler = OnReceive;
                if (handler != null)
                {
                    handler(this, new TransportCompletionParameters { Buffer = new ArraySegment<byte>(buffer, 0, count) });
                }
            }
        }

        void RaiseError(Exception e)
        {
            SocketException socketException = (e as SocketException) ?? (e.InnerException as SocketException);
            if (!_closed && OnError != null)
            {
                OnError(this, socketException != null ? socketException.SocketErrorCode : SocketError.SocketError);
            }
        }

        public void Close()
        {
            _closed = true;
            _connected = false;
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _socket.Close();
        }
    }
}
