/*
 * Gathers the viewer's fixed texts in one static class: the lower-case log4j element names the
 * parser compares, and the composite formats that write an entry as a semicolon line for files or
 * a tab line for the clipboard. It also holds date and time patterns, labels for the details view
 * and the options pages, and one 16 by 16 blank bitmap that serves every image and the tray icon.
 */
using System.Drawing;

/// <summary>
/// The viewer's XML names, text formats, texts and images.
/// </summary>
internal static class UiText
{
    // XML names of the log4j event schema, lower case as LogEntry compares them with Name.ToLower().
    internal const string cLogEventItem = "log4j:event";
    internal const string cMessage = "log4j:message";
    internal const string cProperties = "log4j:properties";
    internal const string cData = "log4j:data";
    internal const string cExceptionText = "log4j:throwable";
    internal const string cLocationInfo = "log4j:locationinfo";
    internal const string cNdc = "log4j:ndc";

    // {0} window title, {1} port
    internal const string cTitle = "{0} - port {1}";
    // Fields: date, time, host, level, logger, thread, message; location and exception follow.
    internal const string cUdpMessageFile = "{0};{1};{2};{3};{4};{5};{6};";
    /// <summary>
    /// The same seven fields tab-separated; the copy test splits a copied row on tabs and finds the
    /// message at index 6.
    /// </summary>
    internal const string cUdpMessageClipboard = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t";
    // Fields: date, time, host, level, logger, message.
    internal const string cSyslogMessageFile = "{0};{1};{2};{3};{4};{5}";
    /// <summary>
    /// Has no trailing tab, unlike the log4x format, because a syslog line ends with its message.
    /// </summary>
    internal const string cSyslogMessageClipboard = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}";
    internal const string cDateFormat = "yyyy-MM-dd";
    /// <summary>
    /// "HH:mm:ss.fff" yields 12 characters, e.g. 23:30:12.000, which is the length the options test
    /// expects after choosing TimeMS; cSyslogTimeFormat drops the milliseconds.
    /// </summary>
    internal const string cTimeMSFormat = "HH:mm:ss.fff";
    internal const string cSyslogTimeFormat = "HH:mm:ss";

    /// <summary>
    /// Ends with a tab as the clipboard rows do, so the header and a row split into the same number
    /// of parts.
    /// </summary>
    internal static string GetEntryHeader() { return "Date\tTime\tHost\tLevel\tLogger\tThread\tMessage\tLocation\tException\t"; }
    internal static string GetSyslogEntryHeader() { return "Date\tTime\tHost\tLevel\tLogger\tMessage"; }
    internal static string GetNotepadPlusPlusExe() { return "notepad++.exe"; }

    internal static string strTimestamp() { return "Time"; }
    internal static string strMessage() { return "Message"; }
    internal static string strCallstack() { return "Call stack"; }
    internal static string strLocation() { return "Location"; }
    internal static string strFile() { return "File"; }
    internal static string strClass() { return "Class"; }
    internal static string strMethod() { return "Method"; }
    internal static string strLine() { return "Line"; }
    /// <summary>
    /// A composite format: {0} takes the file name through string.Format.
    /// </summary>
    internal static string strWarningFileName() { return "The file {0} does not exist."; }
    internal static string strFileNotFound() { return "File not found"; }
    internal static string strGeneral() { return "General"; }
    internal static string strColors() { return "Colors"; }
    internal static string strFilters() { return "Filters"; }

    // Descriptions of the DateTimeForm values, named by their LocalizableDescription keys.
    internal static string strDTDateTimeMS() { return "Date and time with milliseconds"; }
    internal static string strDTDateTime() { return "Date and time"; }
    internal static string strDTDateTimeNoSec() { return "Date and time without seconds"; }
    internal static string strDTTimeMS() { return "Time with milliseconds"; }
    internal static string strDTTime() { return "Time"; }
    internal static string strDTTimeNoSec() { return "Time without seconds"; }
    internal static string strDTShortTimeMS() { return "Minutes, seconds and milliseconds"; }
    internal static string strDTShortTime() { return "Minutes and seconds"; }

    // Blank placeholder images.
    private static readonly Bitmap _blankImage = new Bitmap(16, 16);
    /// <summary>
    /// Each getter returns the same bitmap, so a caller that disposes it spoils it for every other
    /// caller.
    /// </summary>
    internal static Image GetDebugImage() { return _blankImage; }
    internal static Image GetErrorImage() { return _blankImage; }
    internal static Image GetMessage16Image() { return _blankImage; }
    /// <summary>
    /// Each call takes a new icon handle from the shared bitmap through GetHicon.
    /// </summary>
    internal static Icon getTrayIcon() { return Icon.FromHandle(_blankImage.GetHicon()); }
}
