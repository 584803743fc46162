/*
 * Holds one received log event and converts it between its wire forms and its display forms.
 * ParseXmlEntries reads any number of event elements from a stream, and ParseSyslogEntry builds
 * one event from a syslog message. WriteXml writes an event back as the same element structure the
 * XML parser reads. FormatForReceiver and FormatForClipboard produce text lines, IsFilteredOut
 * applies the viewer's level and logger filter, and GetDisplayText/GetField supply grid column
 * values by index. Both parsers pass every string through a StringContentDict by reference. The
 * static _contentDict is shared by all entries, while the logger name goes through the dictionary
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using System.IO;
using System.Net;
using System.Xml;
using System.Globalization;

using bravelia.TraceListener;

using AppBase;
using Properties = bravelia.TraceListener.Properties;

#region internal sealed class LogEntry
internal sealed class LogEntry
{
    /// <summary>
    /// Only stored and returned through SetMatches/GetMatches; nothing else in this class reads it.
    /// </summary>
    private MatchCollection _matches;
    #region members
    internal string host;
    internal DateTime timestamp;
    internal LogLevel level;
    internal CallSiteInfo location;
    internal Dictionary<string, string> properties;
    internal string logger = String.Empty;
    internal string thread = String.Empty;
    internal string message = String.Empty;
    internal string stacktrace = String.Empty;
    internal string data = String.Empty;
    /// <summary>
    /// Shared by every LogEntry on every thread that parses. Thread, message, property, location,
    /// exception, data and syslog host strings are passed through it, while logger names use the
    /// caller's dictionary.
    /// </summary>
    private static StringContentDict _contentDict = new StringContentDict(20000);
    /// <summary>
    /// Used only by ParseXmlEntries, which passes each sender's endpoint to TryAdd together with
    /// the host text built from it.
    /// </summary>
    private static EndPointDictionary _endPoints = new EndPointDictionary();
    #endregion
    /// <summary>
    /// GetDisplayText cuts messages and exception texts at the first of these characters.
    /// </summary>
    internal static readonly char[] MessageDelimiters = new char[] { '\r', '\n' };
    // xml attibutes & properties
    private static readonly string cAttrTimestamp = "timestamp";
    private static readonly string cAttrLogLevel = "loglevel";
    private static readonly string cAttrProcessId = "processid";
    private static readonly string cAttrFilePath = StringDecoder.DecodeString(-449272236);
    private static readonly string cAttrClass = StringDecoder.DecodeString(-449272288);
    private static readonly string cAttrMethod = StringDecoder.DecodeString(-449272269);
    private static readonly string cAttrLineNumber = "linenumber";
    private static readonly string cPropName = "n";
    private static readonly string cPropValue = "v";
    private const string cAttrLoggerName = "loggertype";
    private const string cAttrFile = "file";
    /// <summary>
    /// Has DateTimeKind.Unspecified, so timestamps parsed from XML carry that kind too. WriteXml
    /// converts only Local values to UTC, so those timestamps are written back unchanged.
    /// </summary>
    private static DateTime Epoch = new DateTime(1970, 1, 1);
    /// <summary>
    /// Static parser context shared by all parses. Together with XmlNodeType.Element in
    /// ParseXmlEntries, it lets the reader accept a fragment holding many top-level event elements
    /// without a single root.
    /// </summary>
    private static System.Xml.XmlNamespaceManager _xmlNamespaceManager =
        new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
    private static System.Xml.XmlParserContext _xmlParserContext =
        new System.Xml.XmlParserContext(null, _xmlNamespaceManager, null, System.Xml.XmlSpace.None, System.Text.Encoding.Default);
    /// <summary>
    /// Used only for the date part of the text formats. The time parts use the current culture.
    /// </summary>
    private static CultureInfo _culture = CultureInfo.InvariantCulture;

    #region internal MatchCollection GetMatches()
    internal MatchCollection GetMatches()
    {
        return _matches;
    }
    #endregion
    #region internal void SetMatches(MatchCollection matches)
    internal void SetMatches(MatchCollection matches)
    {
        _matches = matches;
    }
    #endregion
    #region internal String FormatTimestamp()
    /// <summary>
    /// ToLocalTime treats an Unspecified timestamp, as produced by the XML parser, as UTC. A syslog
    /// timestamp is already Local and stays as it is.
    /// </summary>
    internal String FormatTimestamp()
    {
        return FormatDateTime(this.timestamp.ToLocalTime(), Properties.Settings.Default.DateTimeForm);
    } 
    #endregion
    #region internal static String FormatDateTime(DateTime t, DateTimeForm settings)
    /// <summary>
    /// Date parts come from ToShortDateString, so they follow the current culture. An enum value
    /// not listed here throws NotSupportedException.
    /// </summary>
    internal static String FormatDateTime(DateTime t, DateTimeForm settings)
    {
        switch (settings)
        {
            case DateTimeForm.DateTime:  // day 15.06.2006 hours 22:33:21
                return string.Format("{0} {1}", t.ToShortDateString(), t.ToString("HH:mm:ss"));
            case DateTimeForm.DateTimeMS:
                return string.Format("{0} {1}", t.ToShortDateString(), t.ToString("HH:mm:ss.fff")); 
            case DateTimeForm.DateTimeNoSeconds:
                return string.Format("{0} {1}", t.ToShortDateString(), t.ToString("HH:mm"));
            case DateTimeForm.Time:             // 22:33:21
                return t.ToString("HH:mm:ss");   // visible seconds
            case DateTimeForm.TimeMS:
                return t.ToString("HH:mm:ss.fff");
            case DateTimeForm.TimeNoSeconds:
                return t.ToString("HH:mm");
            case DateTimeForm.ShortTime:
                // Minutes and seconds only. The hour is dropped, so times an hour apart look the
                // same.
                return t.ToString("mm:ss");   // visible seconds
            case DateTimeForm.ShortTimeMS:
                return t.ToString("mm:ss.fff");
            default:
                throw new NotSupportedException(Properties.Settings.Default.DateTimeForm.ToString());
        }
    }
    #endregion
    #region internal void WriteXml(XmlTextWriter xtw)
    /// <summary>
    /// Writes attributes first, then the message as CDATA, then the optional properties, exception,
    /// data and location children. The element, attribute and child names match what
    /// ParseXmlEntries reads. Host is written as the file attribute, and thread as the process-id
    /// attribute.
    /// </summary>
    internal void WriteXml(XmlTextWriter xtw)
    {
        xtw.WriteStartElement(UiText.cLogEventItem, String.Empty);
        xtw.WriteAttributeString(cAttrLoggerName, logger);
        if (!string.IsNullOrEmpty(host))
        {
            xtw.WriteAttributeString(cAttrFile, host);
        }
        // Milliseconds since 1970-01-01 UTC; local times (syslog, receive time) are turned to UTC
        // first. Example: 1970-01-01 00:00:01.5 is 15,000,000 ticks, which is written as 1500.
        long ticks = ((timestamp.Kind == DateTimeKind.Local ? timestamp.ToUniversalTime() : timestamp).Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        xtw.WriteAttributeString(cAttrTimestamp, ticks.ToString());
        xtw.WriteAttributeString(cAttrLogLevel, level.ToString());
        xtw.WriteAttributeString(cAttrProcessId, thread);
        xtw.WriteStartElement(UiText.cMessage);
        xtw.WriteCData(message);
        xtw.WriteEndElement();
        // Each property becomes a data element with its key in the n attribute and its value in
        // the v attribute.
        if (properties != null)
        {
            xtw.WriteStartElement(UiText.cProperties);
            foreach (KeyValuePair<string, string> property in properties)
            {
                xtw.WriteStartElement(UiText.cData);
                xtw.WriteAttributeString(cPropName, property.Key);
                xtw.WriteAttributeString(cPropValue, property.Value);
                xtw.WriteEndElement();
            }
            xtw.WriteFullEndElement(); // </properties>
        }

        if (!string.IsNullOrEmpty(stacktrace))
        {
            xtw.WriteStartElement(UiText.cExceptionText);
            xtw.WriteCData(stacktrace);
            xtw.WriteFullEndElement();
        }
        if (!string.IsNullOrEmpty(data))
        {
            xtw.WriteStartElement(UiText.cNdc);
            // WriteValue escapes the text instead of wrapping it in CDATA as message and
            // stacktrace are.
            xtw.WriteValue(data);
            xtw.WriteFullEndElement();
        }

        if (location != null)
        {
            xtw.WriteStartElement(UiText.cLocationInfo);
            xtw.WriteAttributeString(cAttrFilePath, location.filePath);
            xtw.WriteAttributeString(cAttrClass, location.className);
            xtw.WriteAttributeString(cAttrMethod, location.methodName);
            xtw.WriteAttributeString(cAttrLineNumber, location.lineNumber.ToString());
            xtw.WriteEndElement();
        }

        xtw.WriteFullEndElement();
    }
    #endregion
    #region internal String FormatForReceiver(ReceiverType receiverType)
    /// <summary>
    /// UDP and TCP share one line layout through the case fall-through. SYSLOG uses its own layout,
    /// which has no thread, location or exception fields. Any other receiver type yields only the
    /// newline, and every result ends with '\n'.
    /// </summary>
    internal String FormatForReceiver(ReceiverType receiverType)
    {
        StringBuilder sb = new StringBuilder();
        switch (receiverType)
        {
            case ReceiverType.UDP:
            // Empty location or exception fields still emit ';', so every line has the same number
            // of fields.
            case ReceiverType.TCP: sb.AppendFormat(UiText.cUdpMessageFile, timestamp.ToString(UiText.cDateFormat, _culture), timestamp.ToString(UiText.cTimeMSFormat), host, level.ToString(), logger, thread, message);
                if (location != null && location.IsValid())
                {
                    // The location is written through its ToString and closed with ';'.
                    sb.Append(string.Format("{0};", location));
                }
                else { sb.Append(';'); }
                sb.Append(!string.IsNullOrEmpty(stacktrace) ? "ExceptionText: " + stacktrace + StringDecoder.DecodeString(-449271955) : ";");
                break;
            case ReceiverType.SYSLOG: sb.AppendFormat(UiText.cSyslogMessageFile, timestamp.ToString(UiText.cDateFormat, _culture), timestamp.ToString(UiText.cSyslogTimeFormat), host, level.ToString(), logger, message);
                break;
        }
        sb.Append('\n');
        return sb.ToString();
    }
    #endregion
    #region internal String FormatForClipboard(ReceiverType receiverType)
    /// <summary>
    /// Builds the same fields as FormatForReceiver, separated by tabs instead of ';'. Unlike that
    /// method, it adds no trailing newline.
    /// </summary>
    internal String FormatForClipboard(ReceiverType receiverType)
    {
        StringBuilder sb = new StringBuilder();
        switch (receiverType)
        {
            case ReceiverType.UDP:
            case ReceiverType.TCP:
                sb.AppendFormat(UiText.cUdpMessageClipboard, timestamp.ToString(UiText.cDateFormat, _culture),
                    timestamp.ToString(UiText.cTimeMSFormat),
                    host, level.ToString(), logger, thread, message);
                if (location != null && location.IsValid())
                {
                    sb.Append(string.Format("{0}\t", location));
                }
                else { sb.Append('\t'); }
                if (!string.IsNullOrEmpty(stacktrace))
                {
                    sb.Append(StringDecoder.DecodeString(-449272000) + stacktrace + StringDecoder.DecodeString(-449271955));
                }
                else { sb.Append('\t'); }
                break;
            case ReceiverType.SYSLOG: sb.AppendFormat(UiText.cSyslogMessageClipboard, timestamp.ToString(UiText.cDateFormat, _culture), timestamp.ToString(UiText.cSyslogTimeFormat), host, level.ToString(), logger, message);
                break;
        }
        return sb.ToString();
    }
    #endregion
    #region internal static IList<LogEntry> ParseXmlEntries(...)
    /// <summary>
    /// Element names are lower-cased before they are compared with the UiText constants, so
    /// matching ignores case. Each entry is filled from the attributes of its event element, then
    /// from child elements until the matching end element. A missing or non-numeric timestamp
    /// attribute makes ulong.Parse throw out of the whole method, because only XmlException is
    /// caught below.
    /// </summary>
    internal static IList<LogEntry> ParseXmlEntries(IPEndPoint ep, Stream stream, StringContentDict contentDict, LogMessageHandler loggerNameSetter)
    {
        List<LogEntry> xmlLogEvents = new List<LogEntry>();
        using (System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(stream, System.Xml.XmlNodeType.Element, _xmlParserContext))
        {
            xtr.Namespaces = false;
            xtr.XmlResolver = null;
            xtr.WhitespaceHandling = WhitespaceHandling.None;
            while (xtr.Read())
            {
                if (System.Xml.XmlNodeType.Element == xtr.NodeType && UiText.cLogEventItem == xtr.Name.ToLower())
                {
                    LogEntry le = new LogEntry();
                    // A sender endpoint takes priority over the file attribute. The host text is
                    // built from the endpoint's address and port, then handed to
                    // _endPoints.TryAdd.
                    if (ep != null)
                    {
                        le.host = string.Format(StringDecoder.DecodeString(-449273726), ep.Address, ep.Port);
                        _endPoints.TryAdd(ep, out le.host);
                    }
                    else
                    {
                        le.host = xtr.GetAttribute(cAttrFile);
                    }
                    le.logger = xtr.GetAttribute(cAttrLoggerName);
                    // The caller's dictionary decides whether the name is reported.
                    // loggerNameSetter is called only when getString returns true.
                    if (contentDict.getString(ref le.logger))
                    {
                        if (loggerNameSetter != null) loggerNameSetter(le.logger);
                    }
                    // Case-insensitive parse. An unknown or missing level leaves the default enum
                    // value.
                    Enum.TryParse(xtr.GetAttribute(cAttrLogLevel), true, out le.level);
                    ulong ticks = ulong.Parse(xtr.GetAttribute(cAttrTimestamp));
                    // The attribute holds milliseconds since the epoch. Example: 1500 becomes
                    // 1970-01-01 00:00:01.5, with Unspecified kind.
                    le.timestamp = Epoch + new TimeSpan((long)ticks * TimeSpan.TicksPerMillisecond);
                    le.thread = xtr.GetAttribute(cAttrProcessId);
                    try // avoid uint.Parse Exception
                    {
                        if (!string.IsNullOrEmpty(le.thread)
                            && !le.thread.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            // A decimal id becomes hex, e.g. "1234" becomes "0x4D2". Values that
                            // already start with 0x are kept. Values that are not numbers are also
                            // kept, because the exception is swallowed.
                            le.thread = "0x" + uint.Parse(le.thread).ToString("X");
                        }
                    }
                    catch { }
                    _contentDict.getString(ref le.thread);
                    try
                    {
                        while (xtr.Read())
                        {
                            string nodename = xtr.Name.ToLower();
                            if (XmlNodeType.EndElement == xtr.NodeType && UiText.cLogEventItem == nodename) { break; }
                            if (XmlNodeType.Element == xtr.NodeType)
                            {
                                if (UiText.cMessage == nodename)
                                {
                                    // Moves onto the text or CDATA node inside the element, so
                                    // Value is the element's content.
                                    xtr.Read();
                                    le.message = xtr.Value;
                                    _contentDict.getString(ref le.message);
                                }
                                else if (UiText.cProperties == nodename)
                                {
                                    var d = new Dictionary<string, string>();
                                    while (xtr.Read())
                                    {
                                        string datanodename = xtr.Name.ToLower();
                                        if (XmlNodeType.EndElement == xtr.NodeType && UiText.cProperties == datanodename) { break; }
                                        if (XmlNodeType.Element == xtr.NodeType && UiText.cData == datanodename)
                                        {
                                            string key = xtr.GetAttribute(cPropName);
                                            string value = xtr.GetAttribute(cPropValue);
                                            _contentDict.getString(ref key);
                                            _contentDict.getString(ref value);
                                            // A repeated or missing key makes Add throw
                                            // ArgumentException, which the XmlException handler
                                            // does not catch.
                                            d.Add(key, value);
                                        }
                                    }
                                    le.properties = d;
                                }
                                else if (UiText.cLocationInfo == nodename)
                                {
                                    le.location = new CallSiteInfo();
                                    le.location.filePath = xtr.GetAttribute(cAttrFilePath);
                                    _contentDict.getString(ref le.location.filePath);
                                    le.location.className = xtr.GetAttribute(cAttrClass);
                                    _contentDict.getString(ref le.location.className);
                                    le.location.methodName = xtr.GetAttribute(cAttrMethod);
                                    _contentDict.getString(ref le.location.methodName);

                                    // On a missing or invalid value, the line number stays 0.
                                    uint.TryParse(xtr.GetAttribute(cAttrLineNumber), out le.location.lineNumber);
                                }
                                else if (UiText.cExceptionText == nodename)
                                {
                                    xtr.Read();
                                    le.stacktrace = xtr.Value;
                                    _contentDict.getString(ref le.stacktrace);
                                }
                                else if (UiText.cNdc == nodename)
                                {
                                    xtr.Read();
                                    le.data = xtr.Value;
                                    _contentDict.getString(ref le.data);
                                }
                            }
                        }
                        // Also reached when the stream ends before the closing element, so a
                        // truncated last event is still returned.
                        xmlLogEvents.Add(le);
                    }
                    catch (XmlException)
                    {
                        // An XmlException drops only the event being read. Events completed
                        // earlier stay in the list.
                        continue; // skip received invalid xml log-events 
                    }
                }
            }
            return xmlLogEvents;
        }
    }
    #endregion
    #region internal static LogEntry ParseSyslogEntry(...)
    /// <summary>
    /// Maps syslog severities 0 to 7 onto log levels. Any other value leaves the default level. The
    /// host goes through the shared _contentDict, not the contentDict argument.
    /// </summary>
    internal static LogEntry ParseSyslogEntry(IPEndPoint ep, int severity, int facility, string message, StringContentDict contentDict, LogMessageHandler loggerNameSetter)
    {

        LogEntry logEvent = new LogEntry();
        if (ep != null)
        {
            logEvent.host = string.Format(StringDecoder.DecodeString(-449273726), ep.Address, ep.Port);
            _contentDict.getString(ref logEvent.host);
        }
        switch (severity)
        {
            case 7: // debug message => equals log4j.Level.LEVEL_DEBUG
                logEvent.level = LogLevel.debug;
                break;
            case 5:
            case 6: // informational or notice message => equals log4j.Level.LEVEL_INFO
                logEvent.level = LogLevel.info;
                break;
            case 4: // warning message => equals log4j.Level.LEVEL_WARN
                logEvent.level = LogLevel.warn;
                break;
            case 3: // error message => equals log4j.Level.LEVEL_ERROR
                logEvent.level = LogLevel.error;
                break;
            case 0: // emergency => equals log4j.Level.EMERG
            case 1: // alert message => equals log4j.Level.ALERT
            case 2: // critical message => equals log4j.Level.CRIT
                logEvent.level = LogLevel.fatal;
                break;
        }

        int dataStart = 0;

        // parse message
        DateTime timestamp = DateTime.MinValue;
        // The message must be longer than 15 characters. The first 15 characters must parse under
        // the SysLogTimestampFormat setting, and parsed times count as local. Skipping 16 also
        // drops the separator after the stamp.
        if (message.Length > 15 && DateTime.TryParseExact(message.Substring(dataStart, 15), Properties.Settings.Default.SysLogTimestampFormat, _culture
            , DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out timestamp))
        {
            dataStart = dataStart + 16;
        }
        message = message.Substring(dataStart);

        // The first space-separated word is the logger and the rest is the message. Example: "app1
        // disk full" gives logger "app1" and message "disk full". A text without a space gives an
        // empty message.
        logEvent.logger = message.Split(' ')[0];
        logEvent.message = message.Length > logEvent.logger.Length ? message.Substring(logEvent.logger.Length + 1) : string.Empty;

        _contentDict.getString(ref logEvent.message);

        // Without a parsed stamp, the time of parsing is used.
        logEvent.timestamp = dataStart > 0 ? timestamp : DateTime.Now;

        if (contentDict.getString(ref logEvent.logger) && loggerNameSetter != null)
        {
            loggerNameSetter(logEvent.logger);
        }

        return logEvent;
    }
    #endregion
    #region internal bool IsFilteredOut(TraceFilterOptions filter)
    /// <summary>
    /// Returns true to hide the entry. Levels are compared by enum order, so the filter's minimum
    /// level hides every lower level. When either the entry's logger or the filter's logger is
    /// null, only the level counts.
    /// </summary>
    internal bool IsFilteredOut(TraceFilterOptions filter)
    {
        if (filter.GetMinLevel() > level) { return true; }
        if (logger == null || filter.GetLogger() == null) { return false; }
        // Prefix match, so "App.Net" also passes "App.Net.Tcp", unless the filter asks for an
        // exact match.
        if (!filter.GetExactMatch())
        {
            if (!logger.StartsWith(filter.GetLogger())) { return true; }
        }
        else if (logger != filter.GetLogger()) { return true; }
        return false;
    }
    #endregion
    #region internal bool GetDisplayText(int columnIndex, ref String s)
    /// <summary>
    /// Columns 5 (message) and 7 (exception) show only the text before the first '\r' or '\n'.
    /// Example: "a\r\nb" shows "a". A leading line break shows an empty cell. Every other column is
    /// delegated to GetField, and the result is always true.
    /// </summary>
    internal bool GetDisplayText(int columnIndex, ref String s)
    {
        switch (columnIndex)
        {
            case 5: // distinct lines
                if (-1 != message.IndexOfAny(MessageDelimiters))
                {
                    s = message.Split(MessageDelimiters)[0];
                }
                else { s = message; }
                break;
            case 7:
                if (!string.IsNullOrEmpty(stacktrace))
                {
                    if (-1 != stacktrace.IndexOfAny(MessageDelimiters))
                    {
                        s = stacktrace.Split(MessageDelimiters)[0];
                    }
                    else { s = stacktrace; }
                }
                else { s = stacktrace; }
                break;
            default:
                GetField(columnIndex, ref s);
                break;
        }
        return true;
    }
    #endregion
    #region internal bool GetField(int columnIndex, ref String s)
    /// <summary>
    /// Column indexes 0 to 8 map to host, level, formatted time, logger, thread, message, location,
    /// exception and data. Any other index leaves s empty and returns false.
    /// </summary>
    internal bool GetField(int columnIndex, ref String s)
    {
        s = string.Empty;
        switch (columnIndex)
        {
            case 0: // RemoteEndpoint
                s = this.host;
                break;

            case 1:
                s = this.level.ToString();
                break;
            case 2:
                s = this.FormatTimestamp();
                break;
            case 3: // LoggerName
                s = this.logger;
                break;
            case 4: // ProcessId
                s = this.thread;
                break;
            case 5: // Message
                s = this.message;
                break;
            case 6:
                s = this.location != null ? this.location.ToString() : string.Empty;
                break;
            case 7:
                s = this.stacktrace;
                break;
            case 8:
                s = this.data;
                break;
            default:
                return false;
        }
        return true;
    } 
    #endregion
}
#endregion
