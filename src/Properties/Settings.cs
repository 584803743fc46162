/*
 * Keeps the viewer's per-user choices in one shared Settings.Default: pane visibility, find
 * options, level filter, time form, colors, fonts, child window layout and column layouts. Each
 * property reads and writes the ApplicationSettingsBase indexer under its own name. When nothing
 * is stored, the base class builds the value from the DefaultSettingValue text, as bool, int,
 * uint, enum, Color, Size or Point. Some objects copy a value when they are built, as
 * TraceFilterOptions does with MinTraceLevelFilter. So a change reaches objects made after it, and
 * the tests restore every value they change.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace bravelia.TraceListener.Properties
{
    /// <summary>
    /// The viewer's user settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so that calls from several threads go through a
        /// lock; every reader shares this object, so a value set anywhere is seen everywhere.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// The save test sets this to true, closes a receiver window holding a new event, and
        /// expects that event written to the file it saved to before; the tests set it back to
        /// false afterwards.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Ask4SavingReceiverLogs { get { return (bool)this["Ask4SavingReceiverLogs"]; } set { this["Ask4SavingReceiverLogs"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LoggerTreeVisible { get { return (bool)this["LoggerTreeVisible"]; } set { this["LoggerTreeVisible"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DetailsViewVisible { get { return (bool)this["DetailsViewVisible"]; } set { this["DetailsViewVisible"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowGridLines { get { return (bool)this["ShowGridLines"]; } set { this["ShowGridLines"] = value; } }

        /// <summary>
        /// With true, found rows are painted in SearchResultForeColor and SearchResultBackColor;
        /// the find test counts grid pixels of that back color with this on and off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MarkSearchResults { get { return (bool)this["MarkSearchResults"]; } set { this["MarkSearchResults"] = value; } }

        /// <summary>
        /// The options dialog turns this on together with the dark back colors in Colors, and its
        /// reset turns it back to false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DarkTheme { get { return (bool)this["DarkTheme"]; } set { this["DarkTheme"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FindMatchCase { get { return (bool)this["FindMatchCase"]; } set { this["FindMatchCase"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FindMatchWholeWord { get { return (bool)this["FindMatchWholeWord"]; } set { this["FindMatchWholeWord"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FindSearchUp { get { return (bool)this["FindSearchUp"]; } set { this["FindSearchUp"] = value; } }

        /// <summary>
        /// With true, the entries of FindWhatList are taken as regular expressions, so "al+pha"
        /// finds "alpha" and "(" is reported as an error.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FindUse { get { return (bool)this["FindUse"]; } set { this["FindUse"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int FindUseIndex { get { return (int)this["FindUseIndex"]; } set { this["FindUseIndex"] = value; } }

        /// <summary>
        /// Has no DefaultSettingValue, so the base class has no text to build it from; the start-up
        /// test expects it to be set once the main window is open, and the find tests put their
        /// search text as its first entry.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public StringCollection FindWhatList { get { return (StringCollection)this["FindWhatList"]; } set { this["FindWhatList"] = value; } }

        /// <summary>
        /// Parsed from the text "debug", which must match a LogLevel member name exactly;
        /// TraceFilterOptions copies this value into each new filter, so a change reaches windows
        /// opened later but not filters that already exist.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("debug")]
        public LogLevel MinTraceLevelFilter { get { return (LogLevel)this["MinTraceLevelFilter"]; } set { this["MinTraceLevelFilter"] = value; } }

        /// <summary>
        /// Parsed from the member name DateTimeMS; the options dialog lists the DateTimeForm values
        /// in a combo box, one index per value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("DateTimeMS")]
        public DateTimeForm DateTimeForm { get { return (DateTimeForm)this["DateTimeForm"]; } set { this["DateTimeForm"] = value; } }

        /// <summary>
        /// Application-scoped, so one value serves every user. The pattern fits a syslog stamp such
        /// as "Dec 13 23:30:12", which carries no year.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("MMM d HH:mm:ss")]
        public string SysLogTimestampFormat { get { return (string)this["SysLogTimestampFormat"]; } set { this["SysLogTimestampFormat"] = value; } }

        /// <summary>
        /// A uint, so it can't go negative. With 1000, the tests expect a window to keep 1100
        /// events after 1200 arrive, the oldest 100 gone.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100000")]
        public uint MaxEventsPerView { get { return (uint)this["MaxEventsPerView"]; } set { this["MaxEventsPerView"] = value; } }

        /// <summary>
        /// A folder, not a program: the file name from UiText.GetNotepadPlusPlusExe is joined onto
        /// it when an event's source file is opened.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue(@"C:\Program Files\Notepad++")]
        public string PathToNPP { get { return (string)this["PathToNPP"]; } set { this["PathToNPP"] = value; } }

        /// <summary>
        /// Like FindWhatList and Colors, this carries no default text and is expected to be set at
        /// start-up; assigning a new font changes the font of grids that are already open.
        /// </summary>
        [UserScopedSetting]
        public Font ViewLogFont { get { return (Font)this["ViewLogFont"]; } set { this["ViewLogFont"] = value; } }

        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public ForeBackColorArray Colors { get { return (ForeBackColorArray)this["Colors"]; } set { this["Colors"] = value; } }

        /// <summary>
        /// The find test compares this color with bitmap pixels as ARGB numbers, because Color
        /// equality also compares names, and a named color never equals a color read from a pixel.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Black")]
        public Color SearchResultForeColor { get { return (Color)this["SearchResultForeColor"]; } set { this["SearchResultForeColor"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Cyan")]
        public Color SearchResultBackColor { get { return (Color)this["SearchResultBackColor"]; } set { this["SearchResultBackColor"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public FormWindowState ChildWindowState { get { return (FormWindowState)this["ChildWindowState"]; } set { this["ChildWindowState"] = value; } }

        /// <summary>
        /// Width 900 and height 500 for child windows; the layout test closes a window at 640 by
        /// 420 and expects the next window it opens to have that size.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("900, 500")]
        public Size ChildSize { get { return (Size)this["ChildSize"]; } set { this["ChildSize"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public Point ChildLocation { get { return (Point)this["ChildLocation"]; } set { this["ChildLocation"] = value; } }

        /// <summary>
        /// Pixel distances of the child window's two splitters, kept like its size and location.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("320")]
        public int ChildHorizontalSplitterDistance { get { return (int)this["ChildHorizontalSplitterDistance"]; } set { this["ChildHorizontalSplitterDistance"] = value; } }

        [UserScopedSetting, DefaultSettingValue("180")]
        public int ChildVerticalSplitterDistance { get { return (int)this["ChildVerticalSplitterDistance"]; } set { this["ChildVerticalSplitterDistance"] = value; } }

        // Column layouts (display index, width, visibility) of the log4x and the syslog windows.
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSenderConf { get { return (string)this["colSenderConf"]; } set { this["colSenderConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colLevelConf { get { return (string)this["colLevelConf"]; } set { this["colLevelConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colTimestampConf { get { return (string)this["colTimestampConf"]; } set { this["colTimestampConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colLoggerConf { get { return (string)this["colLoggerConf"]; } set { this["colLoggerConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colThreadConf { get { return (string)this["colThreadConf"]; } set { this["colThreadConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colMessageConf { get { return (string)this["colMessageConf"]; } set { this["colMessageConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colLocationConf { get { return (string)this["colLocationConf"]; } set { this["colLocationConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colThrowableConf { get { return (string)this["colThrowableConf"]; } set { this["colThrowableConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colNDCConf { get { return (string)this["colNDCConf"]; } set { this["colNDCConf"] = value; } }
        /// <summary>
        /// The SL names repeat the set above for the syslog window. The layout test sets
        /// colLoggerConf back to an empty string to undo the column change it made.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLSenderConf { get { return (string)this["colSLSenderConf"]; } set { this["colSLSenderConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLLevelConf { get { return (string)this["colSLLevelConf"]; } set { this["colSLLevelConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLTimestampConf { get { return (string)this["colSLTimestampConf"]; } set { this["colSLTimestampConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLLoggerConf { get { return (string)this["colSLLoggerConf"]; } set { this["colSLLoggerConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLThreadConf { get { return (string)this["colSLThreadConf"]; } set { this["colSLThreadConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLMessageConf { get { return (string)this["colSLMessageConf"]; } set { this["colSLMessageConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLLocationConf { get { return (string)this["colSLLocationConf"]; } set { this["colSLLocationConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLThrowableConf { get { return (string)this["colSLThrowableConf"]; } set { this["colSLThrowableConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")]
        public string colSLNDCConf { get { return (string)this["colSLNDCConf"]; } set { this["colSLNDCConf"] = value; } }
    }
}
