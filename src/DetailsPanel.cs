/*
 * Renders one LogEntry as read-only RTF in the docked rich text box, and opens a source file or
 * other target when a link in it is clicked. ShowEvent stores the entry and renders it through
 * showCurrentEvent unless the view is hidden or a form is minimized. Re-renders triggered by
 * settings changes and all link clicks read that stored mCurrentEvent. The
 * Settings.Default.PropertyChanged handler is subscribed in the constructor and removed in
 * Dispose; it re-renders on visibility, font and theme changes. showCurrentEvent builds the whole
 * document in a StringBuilder, escaping free text with escapeRtf, then restores the zoom and tab
 * stops on the control.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener;
using bravelia.TraceListener.Properties;

internal sealed partial class DetailsPanel : UserControl
{
    /// <summary>
    /// Last entry passed to ShowEvent, kept even when rendering is skipped so that a later settings
    /// change or link click still sees it; null means nothing is shown.
    /// </summary>
    private LogEntry mCurrentEvent;

    internal DetailsPanel()
    {
        InitializeComponent();

        // Theme colors are set here as well as in Settings_PropertyChanged, because the handler
        // only reacts to later changes.
        richTextBoxDetails.BackColor = Settings.Default.DarkTheme ? Color.FromArgb(30, 30, 30) : SystemColors.Window;
        richTextBoxDetails.ForeColor = Settings.Default.DarkTheme ? Color.WhiteSmoke : SystemColors.WindowText;
        // Settings.Default is a shared object that keeps this handler, and so this panel,
        // reachable until Dispose removes it.
        Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);
    }

    /// <summary>
    /// Makes plain text usable inside RTF by escaping the three characters RTF reads as syntax; all
    /// other characters pass through unchanged.
    /// </summary>
    private static string escapeRtf(string input)
    {
        StringBuilder sb = new StringBuilder(input);

        // replace characters
        sb.Replace(@"\", @"\\");
        // Backslashes were doubled first; doing that after this step would also double the
        // backslash added before each brace, so {a} would become \\{a\\} rather than \{a\}.
        sb.Replace(@"{", @"\{");
        sb.Replace(@"}", @"\}");

        return sb.ToString();
    }

    /// <summary>
    /// Wraps each match in an RTF highlight group. Match indices refer to the text before any
    /// insertion, so each earlier match shifts later ones right by wrapStart.Length +
    /// wrapEnd.Length, that is 13 + 1 = 14 characters; the matches must come in ascending order, as
    /// a MatchCollection gives them.
    /// </summary>
    private static void wrapRegexMatches(StringBuilder stringBuilder, MatchCollection matches)
    {
        // \highlight3 selects color table entry 3, which the header in showCurrentEvent sets to
        // 255,255,0 in both themes.
        string wrapStart = "{\\highlight3 ";
        string wrapEnd = "}";

        for (int i = 0; i < matches.Count; i++)
        {
            // Example: matches at index 5 (length 3) and index 20 (length 2) are wrapped at 5..21
            // and 34..49, because the second start is 20 + 1 * 14 = 34 and its end is 34 + 2 + 13.
            int idx = matches[i].Index + (i * (wrapStart.Length + wrapEnd.Length));
            int len = matches[i].Length + wrapStart.Length;
            stringBuilder.Insert(idx, wrapStart);
            // len already counts wrapStart, which the previous Insert placed in front of the
            // match.
            stringBuilder.Insert(idx + len, wrapEnd);
        }
    }

    /// <summary>
    /// A null entry clears the box at once. Otherwise the entry is only stored, without rendering,
    /// while DetailsViewVisible is false or while the containing form or the top-level form is
    /// minimized.
    /// </summary>
    internal void ShowEvent(LogEntry logEntry)
    {
        mCurrentEvent = logEntry;
        // If the entry is null and Text is null, the else branch runs instead, and
        // showCurrentEvent then clears the box with an empty string.
        if (null == mCurrentEvent && richTextBoxDetails.Text != null)
        {
            richTextBoxDetails.Text = null;
            return;
        }
        else
        {
            Form formLog = FindForm();
            Form mainForm = this.TopLevelControl as Form;
            if (!Settings.Default.DetailsViewVisible
                || mainForm.WindowState == FormWindowState.Minimized
                || formLog.WindowState == FormWindowState.Minimized)
            {
                // mCurrentEvent is already updated, so the DetailsViewVisible handler can render
                // it later.
                return;
            }
            // else change text below
        }

        showCurrentEvent();
    }

    /// <summary>
    /// Rebuilds the whole document from mCurrentEvent and replaces the box contents. It does not
    /// check visibility, so its callers decide when it runs. Each row is a label, a \tab and the
    /// value, ended by \par; the tab stop set at the end lines up the values.
    /// </summary>
    private void showCurrentEvent()
    {
        // null event
        if (null == mCurrentEvent)
        {
            richTextBoxDetails.Text = string.Empty;
            return;
        }

        // keep zoom
        float lastZoom = richTextBoxDetails.ZoomFactor;

        StringBuilder sb = new StringBuilder();

        // Opens the RTF document and its color table. The first, empty table entry is the default
        // color, so the listed colors are entries 1 to 5; only the table differs between themes.
        sb.Append(Settings.Default.DarkTheme ? @"{\rtf1\ansi{\colortbl;\red127\green255\blue212;\red255\green0\blue0;\red255\green255\blue0;\red30\green178\blue30;\red30\green30\blue178;}" : @"{\rtf1\ansi{\colortbl;\red0\green0\blue255;\red255\green0\blue0;\red255\green255\blue0;\red0\green255\blue0;\red0\green0\blue255;}");

        //-- logger ---------------------
        string logger = mCurrentEvent.logger;
        if (null == logger) logger = string.Empty;
        sb.Append(StringDecoder.DecodeString(-449267483));
        sb.Append(StringDecoder.DecodeString(-449267470));
        sb.Append(@"\tab ");
        sb.Append(escapeRtf(logger));
        sb.Append(StringDecoder.DecodeString(-449267507));

        //-- timestamp ---------------------
        sb.Append(StringDecoder.DecodeString(-449267495));
        sb.Append(UiText.strTimestamp());
        sb.Append(@"\tab ");
        // The timestamp is converted to local time before formatting.
        sb.Append(escapeRtf(LogEntry.FormatDateTime(mCurrentEvent.timestamp.ToLocalTime(), DateTimeForm.DateTimeMS)));
        sb.Append(@"\par ");

        //-- level --------------------
        sb.Append(StringDecoder.DecodeString(-449267495));
        sb.Append(StringDecoder.DecodeString(-449267534));
        sb.Append(@"\tab ");
        sb.Append(mCurrentEvent.level);
        sb.Append(@"\par ");

        //-- thread --------------------
        if (!string.IsNullOrEmpty(mCurrentEvent.thread))
        {
            sb.Append(StringDecoder.DecodeString(-449267495));
            sb.Append(StringDecoder.DecodeString(-449267523));
            sb.Append(@"\tab ");
            sb.Append(escapeRtf(mCurrentEvent.thread));
            sb.Append(@"\par ");
        }

        //-- message ----------------------
        sb.Append(StringDecoder.DecodeString(-449267495));
        sb.Append(UiText.strMessage());
        sb.Append(@"\tab ");
        // Messages containing any of LogEntry.MessageDelimiters are split on '\n' only. Each line
        // ends in \par, and each line but the last is followed by \tab, so continuation lines
        // start in the value column.
        if (-1 != mCurrentEvent.message.IndexOfAny(LogEntry.MessageDelimiters))
        {
            string[] lines = mCurrentEvent.message.Split(new char[] { '\n' });
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                sb.Append(escapeRtf(line));
                sb.Append(@"\par ");
                if (i < lines.Length - 1)
                {
                    sb.Append(@"\tab ");
                }
            }
        }
        else
        {
            sb.Append(escapeRtf(mCurrentEvent.message));
            sb.Append(@"\par ");
        }

        //-- call stack -----------------
        if (!string.IsNullOrEmpty(mCurrentEvent.stacktrace)) // callstack
        {
            sb.Append(StringDecoder.DecodeString(-449267495));
            sb.Append(UiText.strCallstack());
            sb.Append(StringDecoder.DecodeString(-449267569));
            sb.Append(StringDecoder.DecodeString(-449267563));
            // Each stack line is escaped before it is searched, so the substrings cut from it
            // below are already escaped.
            string[] lines = mCurrentEvent.stacktrace.Split(new char[] { '\n' });
            for (int i = 0; i < lines.Length; i++)
            {
                sb.Append(@"\tab ");
                string line = escapeRtf(lines[i]);
                int idxPos1;
                if (-1 != (idxPos1 = line.LastIndexOf(" @ ")))
                {
                    int idxPos2;
                    if (-1 != (idxPos2 = line.LastIndexOf(" , line ")))
                    {
                        StringBuilder sbLine = new StringBuilder();
                        // idxPos1 + 3 skips the three characters of " @ "; the doubled braces in
                        // the format string produce literal braces.
                        sbLine.AppendFormat(@"{0} {{\ul {{\b {1}\tab {2}\tab {3}}}}}", line.Substring(0, idxPos1), AppBase.Properties.Resources.strFileDoc, line.Substring(idxPos1 + 3, idxPos2 - (idxPos1 + 3)), line.Substring(idxPos2).Replace(StringDecoder.DecodeString(-449268974), string.Empty));
                        line = sbLine.ToString();
                    }
                }
                sb.Append(line);
                sb.Append(@"\par ");
            }
            sb.Append(@"}");
        }

        //-- location ------------
        if (mCurrentEvent.location != null
            && mCurrentEvent.location.IsValid())
        {
            sb.Append(StringDecoder.DecodeString(-449267495));
            sb.Append(UiText.strLocation());
            sb.Append(@"\tab ");
            sb.Append(@"\par ");
            if (!string.IsNullOrEmpty(mCurrentEvent.location.filePath))
            {
                sb.Append(StringDecoder.DecodeString(-449267495));
                sb.Append(UiText.strFile());
                sb.Append(@"\tab ");
                // The strFileDoc prefix marks the path as a file link for
                // richTextBoxDetails_LinkClicked. Because it has no " , line " part, the click
                // takes its line number from location.
                sb.Append(escapeRtf(AppBase.Properties.Resources.strFileDoc + mCurrentEvent.location.filePath));
                sb.Append(@"\par ");
            }
            if (!string.IsNullOrEmpty(mCurrentEvent.location.className))
            {
                sb.Append(StringDecoder.DecodeString(-449267495));
                sb.Append(UiText.strClass());
                sb.Append(@"\tab ");
                sb.Append(escapeRtf(mCurrentEvent.location.className));
                sb.Append(@"\par ");
            }
            if (!string.IsNullOrEmpty(mCurrentEvent.location.methodName))
            {
                sb.Append(StringDecoder.DecodeString(-449267495));
                sb.Append(UiText.strMethod());
                sb.Append(@"\tab ");
                sb.Append(escapeRtf(mCurrentEvent.location.methodName));
                sb.Append(@"\par ");
            }
            sb.Append(StringDecoder.DecodeString(-449267495));
            sb.Append(UiText.strLine());
            sb.Append(@"\tab ");
            sb.Append(escapeRtf(mCurrentEvent.location.lineNumber.ToString()));
            sb.Append(@"\par ");
        }

        //-- data -----------------
        if (!string.IsNullOrEmpty(mCurrentEvent.data))
        {
            sb.Append(StringDecoder.DecodeString(-449267495));
            sb.Append(StringDecoder.DecodeString(-449267634));
            sb.Append(@"\tab ");
            sb.Append(escapeRtf(mCurrentEvent.data));
            sb.Append(@"\par ");
        }

        //-- properties -------------
        if (mCurrentEvent.properties != null
            && mCurrentEvent.properties.Count > 0)
        {
            // Each property becomes its own row, labelled with its escaped key, in the order the
            // collection enumerates.
            foreach (var prop in mCurrentEvent.properties)
            {
                sb.Append(StringDecoder.DecodeString(-449267495));
                sb.Append(escapeRtf(prop.Key));
                sb.Append(@"\tab ");
                sb.Append(escapeRtf(prop.Value));
                sb.Append(@"\par ");
            }
        }

        sb.Append(StringDecoder.DecodeString(-449267621));

        // set text, restore zoom below
        richTextBoxDetails.Rtf = sb.ToString();

        // Assigning 1 first makes the assignment of lastZoom a real change, so the saved zoom is
        // applied again to the newly loaded content; at zoom 1 nothing needs restoring.
        if (lastZoom != 1f)
        {
            richTextBoxDetails.ZoomFactor = 1f;
            richTextBoxDetails.ZoomFactor = lastZoom;
        }

        // reset tabs and caret position
        richTextBoxDetails.SelectionStart = 0;
        // SelectionTabs acts on the selection, so all text is selected to give every paragraph one
        // tab stop at 75 pixels; the selection is then collapsed, leaving the caret at the start.
        richTextBoxDetails.SelectionLength = richTextBoxDetails.TextLength;
        richTextBoxDetails.SelectionTabs = new int[1] { 75 };
        richTextBoxDetails.SelectionLength = 0;
    }

    /// <summary>
    /// Links that start with strFileDoc name a file, optionally followed by " , line " and a
    /// number. With a known line and the executable under PathToNPP present, that executable opens
    /// the file at that line. Other links, and file links with no line or no executable, pass the
    /// raw link text to executeProcess.
    /// </summary>
    private void richTextBoxDetails_LinkClicked(object sender, LinkClickedEventArgs e)
    {
        if (null == mCurrentEvent)
        {
            return;
        }

        if (e.LinkText.StartsWith(AppBase.Properties.Resources.strFileDoc)) // abort, edit source code
        {
            // process params
            string fileName = e.LinkText.Substring(AppBase.Properties.Resources.strFileDoc.Length);
            // uint.MaxValue marks that no line number is known.
            uint line = uint.MaxValue;
            int lidx;
            if (-1 != (lidx = fileName.LastIndexOf(" , line ")))
            {
                // The offset 8 is the length of " , line ". When parsing fails, TryParse sets line
                // to 0, which is not the no-line marker.
                uint.TryParse(fileName.Substring(lidx + 8), out line);
                fileName = fileName.Substring(0, lidx);
            }
            else if (mCurrentEvent.location != null && mCurrentEvent.location.filePath == fileName)
            {
                // A bare path, as written by the location block, takes the entry's line number
                // when it equals location.filePath.
                line = mCurrentEvent.location.lineNumber;
            }

            // file exists
            if (!System.IO.File.Exists(fileName))
            {
                // A missing file only shows a notice; nothing is launched.
                MessageBox.Show(this, string.Format(UiText.strWarningFileName(), fileName), UiText.strFileNotFound(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // npp exists
            string exe = System.IO.Path.Combine(Settings.Default.PathToNPP, UiText.GetNotepadPlusPlusExe());
            if (uint.MaxValue != line && System.IO.File.Exists(exe))
            {
                string file = string.Format(@"""{0}""", exe);
                string arg = string.Format(@"-n{0} ""{1}""", line, fileName);
                Extensions.executeProcess(this, file, arg, ProcessWindowStyle.Normal);
                return;
            }
        }
        Extensions.executeProcess(this, e.LinkText);
    }

    /// <summary>
    /// Visibility and font changes re-render only while the view is visible. A theme change always
    /// recolors the box and re-renders it, because the RTF color table depends on the theme.
    /// </summary>
    private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(Settings.DetailsViewVisible):
            case nameof(Settings.ViewLogFont):
                {
                    if (Settings.Default.DetailsViewVisible)
                    {
                        showCurrentEvent();
                    }
                    break;
                }

            case nameof(Settings.DarkTheme):
                {
                    if (Settings.Default.DarkTheme)
                    {
                        richTextBoxDetails.BackColor = Color.FromArgb(30, 30, 30);
                        richTextBoxDetails.ForeColor = Color.WhiteSmoke;
                    }
                    else
                    {
                        richTextBoxDetails.BackColor = SystemColors.Window;
                        richTextBoxDetails.ForeColor = SystemColors.WindowText;
                    }
                    showCurrentEvent();
                    break;
                }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Removing a new delegate instance works because delegates compare equal by target and
        // method; without this, the static settings object would keep calling into a disposed
        // panel.
        Settings.Default.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);

        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
