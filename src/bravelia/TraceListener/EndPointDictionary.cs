using System.Collections.Generic;
using System.Net;

namespace bravelia.TraceListener
{
    /// <summary>
    /// One host text ("address:port") per end point.
    /// </summary>
    internal sealed class EndPointDictionary
    {
        private readonly Dictionary<IPEndPoint, string> _hosts = new Dictionary<IPEndPoint, string>();

        /// <summary>
        /// Sets host to the end point's text. Returns true when the end point was new.
        /// </summary>
        internal bool TryAdd(IPEndPoint endPoint, out string host)
        {
            lock (_hosts)
            {
                if (_hosts.TryGetValue(endPoint, out host)) { return false; }
                host = string.Format("{0}:{1}", endPoint.Address, endPoint.Port);
                _hosts.Add(new IPEndPoint(endPoint.Address, endPoint.Port), host);
                return true;
            }
        }
    }
}
