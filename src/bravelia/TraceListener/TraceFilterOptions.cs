namespace bravelia.TraceListener
{
    /// <summary>
    /// A window's filter: minimum level, logger, and whether the logger must match exactly.
    /// </summary>
    internal sealed class TraceFilterOptions
    {
        private LogLevel _minLevel = Properties.Settings.Default.MinTraceLevelFilter;
        private string _logger;
        private bool _exactMatch;

        internal LogLevel GetMinLevel() { return _minLevel; }
        internal void SetMinLevel(LogLevel value) { _minLevel = value; }

        /// <summary>
        /// The logger; null (set as null or empty) passes every logger.
        /// </summary>
        internal string GetLogger() { return _logger; }
        internal void SetLogger(string value) { _logger = string.IsNullOrEmpty(value) ? null : value; }

        /// <summary>
        /// True: only the logger itself passes; false: every logger that starts with it.
        /// </summary>
        internal bool GetExactMatch() { return _exactMatch; }
        internal void SetExactMatch(bool value) { _exactMatch = value; }
    }
}
