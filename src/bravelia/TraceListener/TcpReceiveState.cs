using System.Net.Sockets;

namespace bravelia.TraceListener
{
    /// <summary>
    /// State of a TCP receiver: its listener, the accepted connection and the read buffer.
    /// </summary>
    internal sealed class TcpReceiveState
    {
        internal TcpListener TCPListener;
        internal TcpClient Client;
        internal byte[] Buffer;
    }
}
