namespace bravelia.TraceListener.Properties
{
    /// <summary>
    /// The viewer's texts for export and saving.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Header lines of an exported log, one name per field of LogEntry.FormatForReceiver.
        /// </summary>
        internal static string logImportMessage { get { return "Date;Time;Host;Level;Logger;Thread;Message;Location;Exception;"; } }
        internal static string logSyslogImportMessage { get { return "Date;Time;Host;Level;Logger;Message"; } }
        internal static string MsgCaptionSaveAs { get { return "Save log as"; } }
        internal static string MsgFilterSaveAs { get { return "XML log files (*.xml)|*.xml|All files (*.*)|*.*"; } }
        internal static string strStatusSaveMessage { get { return "Saving {0}..."; } }
    }
}
