using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using AppBase;
using bravelia.TraceListener.Properties;

namespace bravelia.TraceListener
{
    /// <summary>
    /// Log event list
    /// </summary>
    sealed class LoggingEventList : List<LogEntry>, IDisposable
    {
        #region Fields

        static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(LoggingEventList));
        static readonly Regex _syslogEvtPattern = new Regex(@"^<(\d+)>(.*)", RegexOptions.IgnoreCase);

        static readonly string OBJECT_SEP = "</log4j:event>";
        static readonly IPAddress _multicastAddress = IPAddress.Parse(@"224.0.0.118");

        #endregion

        #region Events

        /// <summary>
        /// Handler that the parser calls with each new logger name
        /// </summary>
        private LogMessageHandler _newLoggerHandler;

        internal void AddHandler(LogMessageHandler handler)
        {
            LogMessageHandler oldHandler;
            LogMessageHandler newHandler;
            do
            {
                oldHandler = this._newLoggerHandler;
                newHandler = (LogMessageHandler)System.Delegate.Combine(oldHandler, handler);
            }
            // Delegates are immutable, so this retries until no other thread has replaced
            // _newLoggerHandler between the read and the exchange. No concurrent add or remove is
            // lost.
            while ((System.Object)System.Threading.Interlocked.CompareExchange<LogMessageHandler>(ref this._newLoggerHandler, newHandler,
            oldHandler) != (System.Object)oldHandler);
        }

        internal void RemoveHandler(LogMessageHandler handler)
        {
            LogMessageHandler oldHandler;
            LogMessageHandler newHandler;
            do
            {
                oldHandler = this._newLoggerHandler;
                newHandler = (LogMessageHandler)System.Delegate.Remove(oldHandler, handler);
            }
            // This is the same compare-and-swap retry as AddHandler, so a concurrent add is never
            // overwritten.
            while ((System.Object)System.Threading.Interlocked.CompareExchange<LogMessageHandler>(ref this._newLoggerHandler, newHandler,
            oldHandler) != (System.Object)oldHandler);
        }

        #endregion

        #region Public

        internal ListenerSettings GetConfig() { return _receiver; }

        /// <summary>
        /// Returns true if Receiver is listening
        /// </summary>
        internal bool IsListening() { return _udpClient != null || _tcpListener != null; }

        /// <summary>
        /// Is set on new log entries received.
        /// </summary>
        internal bool HasChanges() { return _hasChanges; }
        internal void SetHasChanges(bool value) { _hasChanges = value; }

        /// <summary>
        /// Is set while receiving is paused.
        /// </summary>
        internal bool IsPaused() { return _isPaused; }
        internal void SetPaused(bool value) { _isPaused = value; }

        /// <summary>
        /// Returns the receiver type, if no receiver has been set the Receiver Type will be assumed form existing List entries.
        /// </summary>
        internal ReceiverType GetReceiverType()
        {
            // Without a receiver the list was loaded from a file, so the type is inferred. Syslog
            // entries carry no thread name, and an empty list defaults to UDP.
            if (_receiver == null)
            {
                if (Count == 0)
                    return ReceiverType.UDP;
                if (string.IsNullOrEmpty(this[0].thread))
                    return ReceiverType.SYSLOG;
                else
                    return ReceiverType.UDP;
            }
            return _receiver.Type;
        }

        internal int GetFirstNewIndex()
        {
            return _firstNewIndex;
        }

        internal void SetFirstNewIndex(int value)
        {
            _firstNewIndex = value;
        }

        internal void ResetFirstNewIndex()
        {
            _firstNewIndex = -1;
        }

        internal LogEntry GetEvent(int index)
        {
            return this[index];
        }

        #endregion

        #region ctor

        internal LoggingEventList()
        {
        }

        /// <param name="receiver">Defines the receiver being used to aggregate log entries.</param>
        internal LoggingEventList(ListenerSettings receiver)
        {
            _receiver = receiver;
            ReceiverReset();
        }

        #endregion

        #region Private

        /// <summary>
        /// Resets the receiver object
        /// </summary>
        private void ReceiverReset()
        {
            switch (_receiver.Type)
            {
                case ReceiverType.TCP:
                    {
                        // Listen for incoming TCP connection on port 
                        _tcpListener = new TcpListener(IPAddress.Any, _receiver.Port);
                        _tcpListener.Start();
                        TcpReceiveState state = new TcpReceiveState
                        {
                            TCPListener = _tcpListener
                        };
                        // Only one connection is accepted at a time. Accepting resumes only after
                        // ClientReset stops this listener and ReceiverReset creates a new one.
                        state.TCPListener.BeginAcceptTcpClient(new AsyncCallback(OnConnectRequest), state);
                        break;
                    }
                case ReceiverType.UDP:
                    {
                        _udpClient = new UdpClient();
                        _udpClient.Client.EnableBroadcast = true;
                        // ReuseAddress is set before Bind so the port can be shared with other
                        // listeners on the same host.
                        _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        IPEndPoint ep = new IPEndPoint(IPAddress.Any, _receiver.Port);
                        _udpClient.Client.Bind(ep);
                        UdpTarget udpState = new UdpTarget
                        {
                            RemoteEndPoint = ep,
                            Client = _udpClient
                        };
                        _udpClient.BeginReceive(new AsyncCallback(OnUDPMessage), udpState);
                        break;
                    }
                case ReceiverType.SYSLOG:
                    {
                        Open_UDP_Syslog();
                        NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
                        NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(AddressChangedCallback);
                        break;
                    }
            }
        }

        private void Open_UDP_Syslog()
        {
            UdpClient client = null;
            try
            {
                // Setting _syslogclosing makes the pending receive callback on the old client stop
                // instead of re-arming BeginReceive on a closed socket.
                lock (this)
                {
                    if (_udpClient != null)
                    {
                        try { _udpClient.Close(); }
                        catch { }
                        _syslogclosing = true;
                        _udpClient = null;
                    }
                }

                client = new UdpClient();
                client.Client = NewSyslogSocket();
                // The socket is bound to a 192.168.* interface and joined to the multicast group
                // when possible. Otherwise it falls back to listening on all addresses.
                IPEndPoint endPoint = TryBindMulticast(client, _receiver.Port);
                if (endPoint == null)
                {
                    endPoint = new IPEndPoint(IPAddress.Any, _receiver.Port);
                    client.Client.Bind(endPoint);
                }
                // Callbacks of the old client that complete after this see that it is no longer
                // _udpClient and stop.
                lock (this) { _udpClient = client; }

                _syslogclosing = false;
                UdpTarget udpState = new UdpTarget { RemoteEndPoint = endPoint, Client = client };
                _udpClient.BeginReceive(new AsyncCallback(OnSyslogUDPMessage), udpState);
            }
            catch
            {
                // The socket that could not be opened is released, and the caller is told.
                if (client != null) client.Close();
                throw;
            }
        }

        /// <summary>
        /// On an address or availability change the socket is rebuilt so it binds to the current
        /// interface address.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            try { Open_UDP_Syslog(); }
            catch { }
        }

        /// <summary>
        /// An unbound syslog socket that takes broadcasts and shares its port.
        /// </summary>
        private static Socket NewSyslogSocket()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            return socket;
        }

        private static IPEndPoint TryBindMulticast(UdpClient client, int port)
        {
            foreach (var netInterface in IPHelper.getEthernetInterfaces(true))
            {
                // Only interfaces with a 192.168.* address are tried. The first one that accepts
                // both the bind and the group join is used.
                if (netInterface.Key.ToString().StartsWith("192.168."))
                {
                    try
                    {
                        var endPoint = new IPEndPoint(netInterface.Key, port);
                        client.Client.Bind(endPoint);
                        client.JoinMulticastGroup(_multicastAddress, netInterface.Key);
                        return endPoint;
                    }
                    catch
                    {
                        // A bound socket cannot be bound again, so one whose join failed is
                        // replaced by a new one.
                        if (client.Client.IsBound)
                        {
                            client.Client.Close();
                            client.Client = NewSyslogSocket();
                        }
                    }
                }
            }
            // null tells the caller to bind to IPAddress.Any instead.
            return null;
        }

        /// <summary>
        /// Writes the log entry list to xml.
        /// </summary>
        /// <param name="filename">defines full file path</param>
        private bool SaveToFile(string filename)
        {
            // The lock keeps receive callbacks from adding or trimming entries while the list is
            // written.
            lock (this)
            {
                // Specifying Encoding is important!
                using (XmlTextWriter xtw = new XmlTextWriter(filename, Encoding.Default))
                {
                    // Good to adjust your xmlwriter-Settings
                    xtw.Namespaces = true;
                    xtw.Formatting = Formatting.None;
                    xtw.Indentation = 0;
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].WriteXml(xtw);
                    }
                    return true;
                }
            }
        }

        #endregion

        StringContentDict _loggerNames = new StringContentDict();
        TraceFilterOptions _filter = new TraceFilterOptions();
        private int _leftoverLength = 0;
        private bool _exiting;
        private bool _hasChanges;
        private bool _syslogclosing;
        private bool _isPaused;
        private string _currentFile;
        private int _firstNewIndex = -1;
        private ListenerSettings _receiver;
        UdpClient _udpClient = null;
        private TcpListener _tcpListener = null;
        private TcpClient _tcpClient = null;

        /// <summary>
        /// fetch next UDP message
        /// </summary>
        private void OnUDPMessage(IAsyncResult ar)
        {
            if (_exiting) return;
            UdpClient c = ((UdpTarget)ar.AsyncState).Client;
            IPEndPoint currentEndPoint = ((UdpTarget)ar.AsyncState).RemoteEndPoint;
            try
            {
                var received = c.EndReceive(ar, ref currentEndPoint);
                ProcessXmlMessage(currentEndPoint, received);
            }
            catch (ObjectDisposedException)
            {
                // Listener was stopped
            }
            catch { }
            finally
            {
                // set up to fetch next UDP message
                if (!_exiting) c.BeginReceive(new AsyncCallback(OnUDPMessage), ar.AsyncState);
            }
        }

        /// <summary>
        /// fetch next syslog UDP message
        /// </summary>
        private void OnSyslogUDPMessage(IAsyncResult ar)
        {
            if (_syslogclosing) return;
            UdpClient c = ((UdpTarget)ar.AsyncState).Client;
            IPEndPoint currentEndPoint = ((UdpTarget)ar.AsyncState).RemoteEndPoint;
            try
            {
                var received = c.EndReceive(ar, ref currentEndPoint);
                ProcessSyslogUDPMessage(currentEndPoint, received);
            }
            catch (ObjectDisposedException)
            {
                // Listener was stopped
            }
            catch { }
            finally
            {
                // set up to fetch next UDP message
                if (!_syslogclosing && c == _udpClient) c.BeginReceive(new AsyncCallback(OnSyslogUDPMessage), ar.AsyncState);
            }
        }

        /// <summary>
        /// handles the XML events of a UDP datagram or of a TCP read
        /// </summary>
        private void ProcessXmlMessage(IPEndPoint remoteEndPoint, byte[] bytes)
        {
            // While paused, incoming datagrams are dropped, not queued.
            if (IsPaused())
                return;
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                _hasChanges = true;

                // The lock keeps network callbacks and SaveToFile from changing or enumerating the
                // list at the same time.
                lock (this)
                {
                    IList<LogEntry> list = LogEntry.ParseXmlEntries(remoteEndPoint, ms, _loggerNames, _newLoggerHandler);
                    if (list.Count == 0) return;

                    // -1 means no new entries since the last reset. Otherwise this is the index of
                    // the first entry added since then, and it is captured before the add.
                    if (_firstNewIndex == -1)
                    {
                        _firstNewIndex = Count;
                    }

                    AddRange(list);

                    // Trimming runs in blocks of 10 % rather than per entry. Example: with
                    // MaxEventsPerView 1000, lessEntries is 100, nothing is removed until Count
                    // exceeds 1100, and then the oldest 100 are removed.
                    int lessEntries = (int)(Settings.Default.MaxEventsPerView * 0.1);
                    if (Count > Settings.Default.MaxEventsPerView + lessEntries)
                    {
                        RemoveRange(0, lessEntries);
                        // Every entry has moved, so the view rebuilds from the first one.
                        _firstNewIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// handles processing of syslog UDP messages
        /// </summary>
        private void ProcessSyslogUDPMessage(IPEndPoint hostUDPEndpoint, byte[] bytes)
        {
            if (IsPaused())
                return;

            _hasChanges = true;

            var dataStr = Encoding.Default.GetString(bytes);
            var match = _syslogEvtPattern.Match(dataStr);
            // PRI = facility * 8 + severity. Example: <134> gives severity 134 & 7 = 6 and
            // facility 134 >> 3 = 16. A datagram without a leading <n> leaves the group empty,
            // Parse throws, the caller's catch swallows it, and no entry is added.
            var pri = uint.Parse(match.Groups[1].Value);
            var severity = (int)pri & 7;
            var facility = (int)pri >> 3;
            var le = LogEntry.ParseSyslogEntry(hostUDPEndpoint, severity, facility, dataStr.Substring(match.Groups[2].Index), _loggerNames, _newLoggerHandler);
            lock (this)
            {
                if (_firstNewIndex == -1)
                {
                    _firstNewIndex = Count;
                }

                Add(le);

                int lessEntries = (int)(Settings.Default.MaxEventsPerView * 0.1);
                if (Count > Settings.Default.MaxEventsPerView + lessEntries)
                {
                    RemoveRange(0, lessEntries);
                    _firstNewIndex = 0;
                }
            }
        }

        /// <summary>
        /// handles receipt of new connections
        /// </summary>
        private void OnConnectRequest(IAsyncResult ar)
        {
            TcpReceiveState state = ar.AsyncState as TcpReceiveState;
            TcpListener listener = state.TCPListener;
            try
            {
                state.Client = _tcpClient = listener.EndAcceptTcpClient(ar);
                // The buffer matches the socket's receive buffer size and is reused for every read
                // on this connection.
                state.Buffer = new byte[state.Client.Client.ReceiveBufferSize];
                state.Client.GetStream().BeginRead(state.Buffer, 0, state.Buffer.Length, new AsyncCallback(OnRead), state);
            }
            catch (ObjectDisposedException) { } // Listener closed but waiting for tcp client... abort the process
        }

        /// <summary>
        /// resets the state of a tcp client
        /// </summary>
        private void ClientReset(TcpReceiveState state)
        {
            state.Client.Close();
            state.TCPListener.Stop();
            try
            {
                ReceiverReset();
            }
            catch { }
        }

        /// <summary>
        /// handle processing received xml via tcp
        /// </summary>
        private void OnRead(IAsyncResult ar)
        {
            if (_exiting) return;
            TcpReceiveState state = ar.AsyncState as TcpReceiveState;
            NetworkStream strm = state.Client.GetStream();
            try
            {
                // _leftoverLength holds the count of leftover bytes kept at the start of the
                // buffer from the previous read, so nrRead is the total valid length. If EndRead
                // returns 0, nrRead equals the offset, which means the peer closed the connection.
                int nrRead = strm.EndRead(ar) + _leftoverLength;
                if (nrRead == _leftoverLength)
                {
                    // connection has been closed; an unfinished event is dropped with it
                    _leftoverLength = 0;
                    strm.Close();
                    ClientReset(state);

                    return;
                }
                // The whole buffer is decoded, including the zeroed tail, so only the last closing
                // event tag marks where complete events end.
                string xmlMessage = Encoding.Default.GetString(state.Buffer);
                int tailPosition = xmlMessage.LastIndexOf(OBJECT_SEP);
                byte[] workbuffer;
                if (tailPosition > -1)
                {
                    // Any text after the last closing tag is the start of an unfinished event. It
                    // is moved to the front of the buffer and the next read appends after it.
                    // Example: 300 valid bytes with the last tag ending at 250 leaves a 50-byte
                    // remainder and sets the offset to 50.
                    if (xmlMessage.Length > tailPosition + OBJECT_SEP.Length)
                    {
                        int tailLength = tailPosition + OBJECT_SEP.Length;
                        workbuffer = Encoding.Default.GetBytes(xmlMessage.Substring(0, tailLength));
                        // The remainder is counted in bytes, as a character may take more than one.
                        int remainderLength = nrRead - workbuffer.Length;
                        Array.Copy(state.Buffer, workbuffer.Length, state.Buffer, 0, remainderLength);
                        // A one-byte remainder is dropped and reading restarts at offset 0.
                        _leftoverLength = 1 == remainderLength ? 0 : remainderLength;
                    }
                    else
                    {
                        workbuffer = Encoding.Default.GetBytes(xmlMessage);
                        _leftoverLength = 0;
                    }
                    ProcessXmlMessage((IPEndPoint)state.Client.Client.RemoteEndPoint, workbuffer);
                }
                else
                {
                    // There is no complete event yet, so everything read is kept and the next read
                    // appends after it. A full buffer is doubled for an event larger than it.
                    _leftoverLength = nrRead;
                    if (nrRead == state.Buffer.Length) Array.Resize(ref state.Buffer, nrRead * 2);
                }
                ReadNext(strm, state);
            }
            catch (IOException)
            {
                // The offset is shared by the list, so it is reset before the listener is rebuilt
                // to keep the next connection from starting with old leftover bytes.
                _leftoverLength = 0;
                // remote party closed the connection
                strm.Close();
                ClientReset(state);
            }
            catch (ObjectDisposedException) { } // Receiver was stopped
            catch
            {
                // An event the parser rejects drops what this read completed; reading goes on.
                ReadNext(strm, state);
            }
        }

        /// <summary>
        /// Reads on after the kept leftover at the start of the buffer.
        /// </summary>
        private void ReadNext(NetworkStream strm, TcpReceiveState state)
        {
            // Zeroing the unused part keeps stale bytes from an earlier read out of the next
            // decode of the whole buffer.
            Array.Clear(state.Buffer, _leftoverLength, state.Buffer.Length - _leftoverLength);
            strm.BeginRead(state.Buffer, _leftoverLength, state.Buffer.Length - _leftoverLength, new AsyncCallback(OnRead), state);
        }

        internal StringContentDict GetContentDict()
        {
            return _loggerNames;
        }

        internal TraceFilterOptions GetFilter()
        {
            return _filter;
        }

        #region IDisposable Members

        internal bool StopListening()
        {
            bool rtValue = false;
            lock (this)
            {
                // The flags are set before closing so callbacks that complete with
                // ObjectDisposedException do not start another receive. The method returns true if
                // any socket was open.
                _exiting = _syslogclosing = true;
                if (_udpClient != null)
                {
                    rtValue = true;
                    _udpClient.Close();
                }
                if (_tcpListener != null)
                {
                    rtValue = true;
                    _tcpListener.Server.Close();
                    _tcpListener.Stop();
                    if (_tcpClient != null) _tcpClient.Close();
                }
            }
            return rtValue;
        }

        internal void ExportLog(string fullFilename)
        {
            ReceiverType rt = GetReceiverType();
            using (StreamWriter sr = new StreamWriter(fullFilename))
            {
                switch (rt)
                {
                    case ReceiverType.TCP:
                    case ReceiverType.UDP:
                        {
                            sr.WriteLine(Resources.logImportMessage);
                            break;
                        }
                    case ReceiverType.SYSLOG:
                        {
                            sr.WriteLine(Resources.logSyslogImportMessage);
                            break;
                        }
                    default:
                        throw new NotSupportedException(string.Format("Logging receiver type {0} not supported", _receiver.Type));
                }
                for (int i = 0; i < Count; i++)
                {
                    sr.Write(this[i].FormatForReceiver(rt));
                }
            }
        }

        public void Dispose()
        {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(AddressChangedCallback);
            NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(AddressChangedCallback);
            StopListening();
        }

        internal string SaveFile(IWin32Window context, string filename)
        {
            string rtValue = null;
            // A null filename opens the dialog. Cancelling returns null and leaves _hasChanges and
            // _currentFile unchanged.
            if (filename == null)
            {
                SaveFileDialog saveFileDialog = ApplicationPaths.getSaveFileDlg();
                saveFileDialog.Title = Resources.MsgCaptionSaveAs;
                saveFileDialog.DefaultExt = @"txt";
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Filter = Resources.MsgFilterSaveAs;

                if (DialogResult.OK != saveFileDialog.ShowDialog(context))
                {
                    return null;
                }

                filename = saveFileDialog.FileName;
            }
            MainForm mainForm = Application.OpenForms[0] as MainForm;
            try
            {
                mainForm.SetStatusMessage(string.Format(Resources.strStatusSaveMessage, filename));
                // DoEvents lets the status text repaint before the synchronous save blocks the UI
                // thread.
                Application.DoEvents();
                mainForm.Cursor = Cursors.WaitCursor;
                SaveToFile(filename);
                rtValue = _currentFile = filename;
                _hasChanges = false;
            }
            finally
            {
                mainForm.SetStatusMessage(AppBase.Properties.Resources.strStatusReady);
                mainForm.Cursor = Cursors.Default;
            }
            return rtValue;
        }

        /// <summary>
        /// append the content of a log file and its numbered predecessors
        /// </summary>
        internal int LoadLogFiles(string fullFilename)
        {
            // Rotated files are named "<name>.<n>". A non-numeric extension is skipped, and
            // extensions that parse to the same number (".01" and ".1") keep only the last file
            // found.
            string[] files = Directory.GetFiles(Path.GetDirectoryName(fullFilename), Path.GetFileName(fullFilename) + @".*", System.IO.SearchOption.TopDirectoryOnly);

            var fileEntries = new Dictionary<uint, string>();
            foreach (var file in files)
            {
                string strNr = Path.GetExtension(file);
                uint nr;

                if (!string.IsNullOrEmpty(strNr) && uint.TryParse(strNr.Substring(1), out nr))
                {
                    fileEntries[nr] = file;
                }
            }
            // A higher number means an older file, so descending order loads the oldest first, and
            // the base file, loaded last, is the newest.
            foreach (var item in fileEntries.OrderByDescending(x => x.Key))
            {
                _logger.Info(@"Import file: " + item.Value);
                // FileShare.ReadWrite allows reading files that a logger still has open for
                // writing.
                using (FileStream fileStream = new FileStream(item.Value, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite, 1024 * 1024))
                {
                    AddRange(LogEntry.ParseXmlEntries(null, fileStream, _loggerNames, null));
                }
            }

            _logger.Info(@"Import file: " + fullFilename);
            using (FileStream fileStream = new FileStream(fullFilename, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite, 1024 * 1024))
            {
                AddRange(LogEntry.ParseXmlEntries(null, fileStream, _loggerNames, null));
            }
            _currentFile = fullFilename;
            return Count;
        }

        /// <summary>
        /// removes all entries from the given list that are filtered out
        /// </summary>
        internal void RemoveFiltered(List<LogEntry> entries)
        {
            // Iterating backwards keeps RemoveAt from shifting indices that have not been checked
            // yet.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (entries[i].IsFilteredOut(_filter))
                {
                    entries.RemoveAt(i);
                }
            }
        }
        #endregion
    }
}
