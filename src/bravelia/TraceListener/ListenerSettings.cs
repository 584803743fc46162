namespace bravelia.TraceListener
{
    /// <summary>
    /// A receiver's type and port.
    /// </summary>
    internal sealed class ListenerSettings
    {
        internal readonly ReceiverType Type;
        internal readonly int Port;

        internal ListenerSettings(ReceiverType type, int port)
        {
            Type = type;
            Port = port;
        }
    }
}
