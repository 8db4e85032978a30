// Stand-in for the outside socket library (SilverSuite.Network): only the members the project calls.
using System;
using System.Net.Sockets;

namespace SilverSuite.Network.Interface
{
    public enum AsyncResult
    {
        Completed,
        Failed
    }

    /// <summary>
    /// Received bytes, always at offset 0 of the array; Count 0 means the peer closed.
    /// </summary>
    public class TransportCompletionParameters
    {
        public ArraySegment<byte> Buffer { get; internal set; }
    }

    public delegate void NetworkOperationCompleteArgs(object sender, TransportCompletionParameters completionParameters);

    public delegate void OnError(object sender, SocketError error);
}
