/*
 * Tests for reading log4j-style XML events and syslog lines into LogEntry objects, and for saving
 * and reloading them through LoggingEventList, checking that every field survives. They also cover
 * filtering by level and logger, the separated line layouts for files and the clipboard, the
 * date-time forms, and string interning in StringContentDict. Each test builds its input in memory
 * or in a temporary directory. Tests that change the TZ variable or a Settings value restore it in
 * a finally block, so later tests see the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using bravelia.TraceListener;
using Xunit;
using Resources = bravelia.TraceListener.Properties.Resources;
using Settings = bravelia.TraceListener.Properties.Settings;

/// <summary>
/// One test a rule the program's jobs rest on: reading and writing events, syslog lines,
/// filters, text layouts, time forms, interning and loading files.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Decoded once when the class loads and placed in the first three attribute slots of the
    /// locationinfo element below, which the test then reads back as file path, class name and
    /// method name.
    /// </summary>
    private static readonly string AttrFile = StringDecoder.DecodeString(-449272236);
    private static readonly string AttrClass = StringDecoder.DecodeString(-449272288);
    private static readonly string AttrMethod = StringDecoder.DecodeString(-449272269);

    /// <summary>
    /// Turns the XML text into bytes with Encoding.Default and parses it from a MemoryStream, using
    /// a fresh StringContentDict each time so no interned strings leak between tests.
    /// </summary>
    private static IList<LogEntry> Parse(string xml)
    {
        return LogEntry.ParseXmlEntries(null, new MemoryStream(Encoding.Default.GetBytes(xml)), new StringContentDict(), null);
    }

    /// <summary>
    /// Passes the severity through with a fixed second argument of 1 and a fresh StringContentDict,
    /// so each test case only varies the severity and the line text.
    /// </summary>
    private static LogEntry Syslog(int severity, string message)
    {
        return LogEntry.ParseSyslogEntry(null, severity, 1, message, new StringContentDict(), null);
    }

    /// <summary>
    /// An entry with every part set: properties, stack trace, data and location.
    /// </summary>
    private static LogEntry FullEntry()
    {
        // The message, one property value and data contain XML special characters, and one
        // property key contains a space, so a save and reload must escape and unescape them
        // exactly.
        return new LogEntry
        {
            host = "127.0.0.1:5000",
            timestamp = new DateTime(2025, 12, 13, 23, 30, 12, 345),
            level = LogLevel.warn,
            logger = "App.Net",
            thread = "0x4D2",
            message = "hello <world> & \"all\"",
            properties = new Dictionary<string, string> { { "user", "bob" }, { "k 2", "a<\"b\">&" } },
            stacktrace = "at App.Run()\n  at App.Main()",
            data = "ctx & <more>",
            location = new CallSiteInfo { filePath = @"C:\src\App.cs", className = "App.Server", methodName = "Run", lineNumber = 42 },
        };
    }

    [Fact]
    public void XmlStreamYieldsEachEventWithPropertiesLocationAndHexProcessId()
    {
        // The first event carries properties, location, a throwable and an ndc. The second has its
        // processid replaced with a hex string and nothing else added.
        IList<LogEntry> entries = Parse(
            Ui.Event("App", "warn", "one", 1500, string.Format(
                "<log4j:properties><log4j:data n=\"user\" v=\"bob\"/><log4j:data n=\"id\" v=\"7\"/></log4j:properties>"
                + "<log4j:locationinfo {0}=\"C:\\src\\A.cs\" {1}=\"App.Server\" {2}=\"Run\" linenumber=\"42\"/>"
                + "<log4j:throwable><![CDATA[boom]]></log4j:throwable><log4j:ndc>ctx</log4j:ndc>", AttrFile, AttrClass, AttrMethod))
            + Ui.Event("Db", "ERROR", "two").Replace("processid=\"1234\"", "processid=\"0x1f\""));
        Assert.Equal(2, entries.Count);
        LogEntry one = entries[0], two = entries[1];
        Assert.Equal(new[] { "App", "Db" }, entries.Select(e => e.logger));
        Assert.Equal(new[] { LogLevel.warn, LogLevel.error }, entries.Select(e => e.level).ToArray());
        // A timestamp of 1500 counts milliseconds from the Unix epoch, so it gives 1970-01-01
        // 00:00:01.500.
        Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, 500), one.timestamp);
        Assert.Equal("one", one.message);
        // Two data elements become two dictionary pairs, in the order the XML lists them.
        Assert.Equal(new Dictionary<string, string> { { "user", "bob" }, { "id", "7" } }, one.properties);
        Assert.Equal(@"C:\src\A.cs", one.location.filePath);
        Assert.Equal("App.Server", one.location.className);
        Assert.Equal("Run", one.location.methodName);
        Assert.Equal(42u, one.location.lineNumber);
        Assert.Equal("boom", one.stacktrace);
        Assert.Equal("ctx", one.data);
        // The Replace above targets processid "1234". Decimal 1234 is 0x4D2, so an unchanged
        // decimal id shows up as a hex thread.
        Assert.Equal("0x4D2", one.thread);
        // An id that is already hex, 0x1f, is kept as written.
        Assert.Equal("0x1f", two.thread);
        // An event without properties or locationinfo leaves both fields null rather than empty.
        Assert.Null(two.properties);
        Assert.Null(two.location);
    }

    [Fact]
    public void MalformedEventIsDroppedAndTheEarlierOnesKept()
    {
        // The second event closes message with a mismatched tag, which makes the XML invalid from
        // that point on. Parsing must still return the event read before the error.
        IList<LogEntry> entries = Parse(Ui.Event("App", "info", "good") + "<log4j:event loggertype=\"App\" timestamp=\"1\" loglevel=\"info\"><log4j:message>bad</log4j:msg></log4j:event>");
        Assert.Equal(new[] { "good" }, entries.Select(e => e.message));
    }

    [Fact]
    public void SavedListReadsBackTheSame()
    {
        LogEntry full = FullEntry();
        // Unlike the full entry, this one leaves host, thread, message, properties, stack trace,
        // data and location unset, so the round trip must keep them unset too. Its Kind is Local.
        LogEntry bare = new LogEntry { timestamp = new DateTime(2025, 1, 2, 3, 4, 5, 6, DateTimeKind.Local), level = LogLevel.fatal, logger = "sys" };
        string path = Path.Combine(Ui.TempDir(), "saved.xml");
        // A local time (syslog, receive time) keeps its time where local time is not UTC.
        string zone = Environment.GetEnvironmentVariable("TZ");
        // ClearCachedData drops the cached local zone so the new TZ value takes effect. The
        // finally block below does the same again after restoring TZ.
        Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
        TimeZoneInfo.ClearCachedData();
        try
        {
            Ui.Run(main =>
            {
                LoggingEventList list = new LoggingEventList();
                list.AddRange(new[] { full, bare });
                Assert.Equal(path, list.SaveFile(main, path));
            });
            LoggingEventList read = new LoggingEventList();
            // LoadLogFiles returns the number of entries it read.
            Assert.Equal(2, read.LoadLogFiles(path));
            for (int i = 0; i < 2; i++)
            {
                LogEntry expected = i == 0 ? full : bare, actual = read[i];
                Assert.Equal(expected.host, actual.host);
                Assert.Equal(expected.logger, actual.logger);
                Assert.Equal(expected.level, actual.level);
                // Both times are compared in local form, so a difference in DateTimeKind between
                // the saved and read values does not fail the test, but a shift in the actual
                // instant does.
                Assert.Equal(expected.timestamp.ToLocalTime(), actual.timestamp.ToLocalTime());
                Assert.Equal(expected.thread, actual.thread);
                Assert.Equal(expected.message, actual.message);
                Assert.Equal(expected.properties, actual.properties);
                Assert.Equal(expected.stacktrace, actual.stacktrace);
                Assert.Equal(expected.data, actual.data);
                // Locations are compared by their string form. The null-conditional keeps a null
                // location equal to null.
                Assert.Equal(expected.location?.ToString(), actual.location?.ToString());
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    /// <summary>
    /// The cases map severity 7 to debug, 5 and 6 to info, 4 to warn, 3 to error, and 0 through 2
    /// to fatal.
    /// </summary>
    [Theory]
    [InlineData(7, LogLevel.debug)]
    [InlineData(6, LogLevel.info)]
    [InlineData(5, LogLevel.info)]
    [InlineData(4, LogLevel.warn)]
    [InlineData(3, LogLevel.error)]
    [InlineData(2, LogLevel.fatal)]
    [InlineData(1, LogLevel.fatal)]
    [InlineData(0, LogLevel.fatal)]
    public void SyslogSeverityBecomesTheLevel(int severity, LogLevel level)
    {
        Assert.Equal(level, Syslog(severity, "app text").level);
    }

    [Fact]
    public void SyslogLineSplitsIntoTimestampLoggerAndMessage()
    {
        // A single-digit day is padded with a second space. The year is missing from the line, so
        // the current year is expected.
        LogEntry entry = Syslog(6, "Dec  3 01:02:03 app.core hello world");
        Assert.Equal(new DateTime(DateTime.Now.Year, 12, 3, 1, 2, 3), entry.timestamp);
        Assert.Equal("app.core", entry.logger);
        Assert.Equal("hello world", entry.message);

        // When only one word follows the timestamp, it becomes the logger and the message is
        // empty.
        entry = Syslog(6, "Dec 13 23:30:12 lonely");
        Assert.Equal(new DateTime(DateTime.Now.Year, 12, 13, 23, 30, 12), entry.timestamp);
        Assert.Equal("lonely", entry.logger);
        Assert.Equal(string.Empty, entry.message);

        // A line without a parsable timestamp gets the receive time, so the result must lie
        // between the two clock readings. The first word is still taken as the logger.
        DateTime before = DateTime.Now;
        entry = Syslog(6, "app.core no timestamp here");
        Assert.InRange(entry.timestamp, before, DateTime.Now);
        Assert.Equal("app.core", entry.logger);
        Assert.Equal("no timestamp here", entry.message);

        string format = Settings.Default.SysLogTimestampFormat;
        // The timestamp format comes from the settings. Changing it lets a day-first form parse,
        // and finally restores it even if parsing throws.
        Settings.Default.SysLogTimestampFormat = "dd.MM. HH:mm:ss";
        try { entry = LogEntry.ParseSyslogEntry(null, 6, 1, "13.12. 23:30:12 app.core text", new StringContentDict(), null); }
        finally { Settings.Default.SysLogTimestampFormat = format; }
        Assert.Equal(new DateTime(DateTime.Now.Year, 12, 13, 23, 30, 12), entry.timestamp);
        Assert.Equal("app.core", entry.logger);
    }

    /// <summary>
    /// Row by row: an info entry under a warn minimum is dropped even when its logger matches. An
    /// exact logger keeps only that name. A non-exact one also keeps names that extend it after a
    /// dot, such as App.Net.Tcp, but drops the shorter App. An empty exact logger and a null entry
    /// logger both keep the entry.
    /// </summary>
    [Theory]
    [InlineData(LogLevel.warn, null, false, LogLevel.info, "App", true)]
    [InlineData(LogLevel.warn, null, false, LogLevel.warn, "App", false)]
    [InlineData(LogLevel.warn, "App", true, LogLevel.info, "App", true)]
    [InlineData(LogLevel.debug, "App.Net", true, LogLevel.info, "App.Net", false)]
    [InlineData(LogLevel.debug, "App.Net", true, LogLevel.info, "App.Net.Tcp", true)]
    [InlineData(LogLevel.debug, "App.Net", false, LogLevel.info, "App.Net.Tcp", false)]
    [InlineData(LogLevel.debug, "App.Net", false, LogLevel.info, "App", true)]
    [InlineData(LogLevel.debug, "", true, LogLevel.info, "Db", false)]
    [InlineData(LogLevel.debug, "App", true, LogLevel.info, null, false)]
    public void FilterKeepsTheMinimumLevelAndTheLogger(LogLevel min, string logger, bool exact, LogLevel level, string entryLogger, bool filteredOut)
    {
        TraceFilterOptions filter = new TraceFilterOptions();
        filter.SetMinLevel(min);
        filter.SetLogger(logger);
        filter.SetExactMatch(exact);
        Assert.Equal(filteredOut, new LogEntry { level = level, logger = entryLogger }.IsFilteredOut(filter));
    }

    [Fact]
    public void FileAndClipboardLinesPutEachFieldUnderItsHeader()
    {
        LogEntry entry = FullEntry();
        entry.stacktrace = string.Empty;
        // Expected text per header name. Only headers listed here are checked, while Time is
        // checked separately because its precision depends on the receiver type.
        var values = new Dictionary<string, string>
        {
            { "Date", "2025-12-13" }, { "Host", entry.host }, { "Level", "warn" }, { "Logger", entry.logger },
            { "Thread", entry.thread }, { "Message", entry.message }, { "Location", entry.location.ToString() }, { "Exception", "" },
        };
        // Each case holds the header, the formatted line, the separator and the expected time
        // text. Syslog forms show the time to the second, and the others show milliseconds.
        var cases = new[]
        {
            Tuple.Create(Resources.logImportMessage, entry.FormatForReceiver(ReceiverType.UDP), ';', "23:30:12.345"),
            Tuple.Create(Resources.logImportMessage, entry.FormatForReceiver(ReceiverType.TCP), ';', "23:30:12.345"),
            Tuple.Create(UiText.GetEntryHeader(), entry.FormatForClipboard(ReceiverType.UDP), '\t', "23:30:12.345"),
            Tuple.Create(UiText.GetEntryHeader(), entry.FormatForClipboard(ReceiverType.TCP), '\t', "23:30:12.345"),
            Tuple.Create(Resources.logSyslogImportMessage, entry.FormatForReceiver(ReceiverType.SYSLOG), ';', "23:30:12"),
            Tuple.Create(UiText.GetSyslogEntryHeader(), entry.FormatForClipboard(ReceiverType.SYSLOG), '\t', "23:30:12"),
        };
        foreach (var c in cases)
        {
            // Receiver lines use ';' and end with a newline, while clipboard lines use a tab and
            // have none.
            Assert.Equal(c.Item2.EndsWith("\n"), c.Item3 == ';');
            string[] header = c.Item1.Split(c.Item3), fields = c.Item2.TrimEnd('\n').Split(c.Item3);
            // The line must have exactly one field per header, so any unescaped separator or
            // missing field shows up here.
            Assert.Equal(header.Length, fields.Length);
            Assert.Equal(c.Item4, fields[Array.IndexOf(header, "Time")]);
            foreach (int i in Enumerable.Range(0, header.Length).Where(i => values.ContainsKey(header[i])))
            {
                // The message contains '<', '&' and quotes and must appear unchanged here, unlike
                // in the XML form.
                Assert.Equal(values[header[i]], fields[i]);
            }
        }

        // With a stack trace and no location, the UDP layout must leave index 7 empty and carry
        // the stack trace in index 8, in both the receiver and clipboard forms.
        entry.stacktrace = "boom";
        entry.location = null;
        foreach (var line in new[] { entry.FormatForReceiver(ReceiverType.UDP).Split(';'), entry.FormatForClipboard(ReceiverType.UDP).Split('\t') })
        {
            Assert.Equal(string.Empty, line[7]);
            // Contains rather than Equal, so the exception field may wrap the stack trace in more
            // text.
            Assert.Contains("boom", line[8]);
        }
    }

    [Theory]
    [InlineData(DateTimeForm.DateTimeMS, "{0} 22:33:21.456")]
    [InlineData(DateTimeForm.DateTime, "{0} 22:33:21")]
    [InlineData(DateTimeForm.DateTimeNoSeconds, "{0} 22:33")]
    [InlineData(DateTimeForm.TimeMS, "22:33:21.456")]
    [InlineData(DateTimeForm.Time, "22:33:21")]
    [InlineData(DateTimeForm.TimeNoSeconds, "22:33")]
    [InlineData(DateTimeForm.ShortTimeMS, "33:21.456")]
    [InlineData(DateTimeForm.ShortTime, "33:21")]
    public void DateTimeFormShowsItsParts(DateTimeForm form, string expected)
    {
        // Milliseconds of 456 let the MS forms be told apart. The date part comes from
        // ToShortDateString, so the expected text follows the current culture.
        DateTime t = new DateTime(2006, 6, 15, 22, 33, 21, 456);
        Assert.Equal(string.Format(expected, t.ToShortDateString()), LogEntry.FormatDateTime(t, form));
    }

    [Fact]
    public void ContentDictInternsNewStringsUpToItsMaximum()
    {
        // The constructor argument caps the dictionary at two strings.
        StringContentDict dict = new StringContentDict(2);
        string x = "x", copy = new string('x', 1), none = null, z = new string('z', 1), z0 = z;
        // getString returns true only when it stores a new string.
        Assert.True(dict.getString(ref x));
        // An equal but separate instance is not stored again. Instead the ref argument is replaced
        // with the stored instance, which Assert.Same confirms.
        Assert.False(dict.getString(ref copy));
        Assert.Same(x, copy);
        // A null argument returns false and stays null.
        Assert.False(dict.getString(ref none));
        Assert.Null(none);
        string y = "y";
        Assert.True(dict.getString(ref y));
        // With x and y stored, the limit of two is reached. A new string is then refused, and its
        // reference is left as it was.
        Assert.False(dict.getString(ref z));
        Assert.Same(z0, z);
        // Strings stored before the limit was reached are still handed back after it.
        copy = new string('x', 1);
        Assert.False(dict.getString(ref copy));
        Assert.Same(x, copy);
        Assert.Equal(new[] { "x", "y" }, dict.OrderBy(s => s));
    }

    [Fact]
    public void LoadReadsNumberedPredecessorsOldestFirstAndSkipsOtherExtensions()
    {
        string path = Path.Combine(Ui.TempDir(), "app.log");
        // Five files are written, each message naming its own file. Only the base file and the
        // numbered suffixes belong to the log, so .bak must be ignored.
        foreach (string suffix in new[] { ".1", ".10", "", ".2", ".bak" })
        {
            File.WriteAllText(path + suffix, Ui.Event("App", "info", "app.log" + suffix));
        }
        LoggingEventList list = new LoggingEventList();
        Assert.Equal(4, list.LoadLogFiles(path));
        // The numbered files are read by number, not by text order, so .10 comes before .2. Higher
        // numbers are older and come first, and the base file comes last.
        Assert.Equal(new[] { "app.log.10", "app.log.2", "app.log.1", "app.log" }, list.Select(e => e.message));
    }

    [Fact]
    public void LoadedListTellsItsReceiverTypeByTheFirstEntrysThread()
    {
        // An empty list reports UDP.
        Assert.Equal(ReceiverType.UDP, new LoggingEventList().GetReceiverType());
        string dir = Ui.TempDir();
        // The syslog variant is the same event with its processid attribute removed.
        string udp = Ui.Event("App", "info", "udp"), syslog = udp.Replace(" processid=\"1234\"", "");
        // Each file holds both variants in opposite order, so the expected type follows whichever
        // entry comes first.
        var cases = new[] { Tuple.Create(udp + syslog, ReceiverType.UDP), Tuple.Create(syslog + udp, ReceiverType.SYSLOG) };
        foreach (var c in cases)
        {
            // The file is named after the expected type, which gives each case its own file in the
            // shared directory.
            string path = Path.Combine(dir, c.Item2.ToString());
            File.WriteAllText(path, c.Item1);
            LoggingEventList list = new LoggingEventList();
            list.LoadLogFiles(path);
            Assert.Equal(c.Item2, list.GetReceiverType());
        }
    }
}
