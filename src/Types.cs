/*
 * Shared types: a logger-name delegate, severities ordered debug (0) to fatal (4), and a UdpClient
 * paired with its remote endpoint.
 */
using System.Net;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Xml.Serialization;

internal delegate void LogMessageHandler(string loggerName);

public enum LogLevel
{
    debug, info, warn, error, fatal
}

internal struct UdpTarget
{
    internal UdpClient Client;
    internal IPEndPoint RemoteEndPoint;
}
