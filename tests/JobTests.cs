/*
 * Runs xUnit tests that drive the viewer end to end through MainForm. They open UDP, TCP and
 * syslog receivers on a free local port and send them events, or open log files. They then check
 * grid rows, the logger tree, details, status bar, menus, find, export, clipboard and the options
 * dialog. Menus and context menu items are reached by index, so their order is part of what is
 * checked. Many tests change Settings.Default and restore it in finally blocks, since that one
 * instance is shared by every test and by each window opened afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using bravelia.TraceListener;
using Xunit;
using Settings = bravelia.TraceListener.Properties.Settings;

/// <summary>
/// One test a job of the program, each through MainForm as the program joins its parts.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Put before a logger name, this forms the tree path that SelectTreeNode takes; SelectTreeNode
    /// with an empty string shows every event again.
    /// </summary>
    private static readonly string Separator = StringDecoder.DecodeString(-449272093);

    private static string TempFile(string name)
    {
        // Joins the name onto the directory Ui.TempDir returns; tests reuse fixed names, so each
        // call writes over the file of an earlier test.
        return Path.Combine(Ui.TempDir(), name);
    }

    /// <summary>
    /// A window holding a file of events from the loggers App.Net, App.Net.Tcp and Db.
    /// </summary>
    private static LogViewerForm OpenSample(MainForm main)
    {
        // The three timestamps are 1500 ms and then 500 ms apart, so the third is 2000 ms after
        // the first. Only the first and third messages contain "alpha", and only the third has two
        // lines.
        string path = TempFile("sample.log");
        File.WriteAllText(path, Ui.Event("App.Net", "info", "alpha id", 1765668612000)
            + Ui.Event("App.Net.Tcp", "warn", "user_id beta", 1765668613500)
            + Ui.Event("Db", "error", "alpha line one\nline two", 1765668614000));
        return main.OpenLogFile(path);
    }

    /// <summary>
    /// All events go out concatenated in one UDP send, and the count condition expects exactly as
    /// many entries as events were passed, so each string must hold one event.
    /// </summary>
    private static LogViewerForm OpenReceiverWithEvents(MainForm main, ReceiverType type, out int port, params string[] events)
    {
        port = Ui.FreePort();
        LogViewerForm form = main.OpenReceiver(type, port);
        Ui.SendUdp(port, string.Concat(events));
        Ui.WaitFor(() => form.GetEntryCount() == events.Length);
        return form;
    }

    /// <summary>
    /// menu and item are indexes into the menu bar and its drop-down; an item there that is not a
    /// ToolStripMenuItem makes the cast throw.
    /// </summary>
    private static ToolStripMenuItem MenuItem(MainForm main, int menu, int item)
    {
        Ui.Pump(600); // the status timer enables the items that apply to the active window
        return (ToolStripMenuItem)((ToolStripMenuItem)main.MainMenuStrip.Items[menu]).DropDownItems[item];
    }

    [Fact]
    public void StartOpensTheMainWindowWithMenusStatusAndSettings()
    {
        Ui.Run(main =>
        {
            Assert.Same(main, Application.OpenForms["ViewerForm"]);
            Assert.True(main.IsMdiContainer);
            // The tests reach menus by indexes 1 to 4, so the bar must keep five top-level items
            // in this order.
            Assert.Equal(5, main.MainMenuStrip.Items.Count);
            Assert.NotNull(Ui.Find<StatusStrip>(main));
            Assert.NotNull(Settings.Default.Colors);
            Assert.NotNull(Settings.Default.FindWhatList);
            Assert.NotNull(Settings.Default.ViewLogFont);
        });
    }

    [Fact]
    public void UdpReceiverShowsEventsAndTheirLoggers()
    {
        Ui.Run(main =>
        {
            int port;
            // Both events travel in one datagram, which the receiver splits into two entries.
            LogViewerForm form = OpenReceiverWithEvents(main, ReceiverType.UDP, out port,
                Ui.Event("App.Net", "warn", "hello"), Ui.Event("Db", "error", "world"));
            List<LogEntry> shown = Ui.Shown(form);
            Assert.Equal(new[] { "hello", "world" }, shown.Select(e => e.message));
            Assert.Equal(LogLevel.warn, shown[0].level);
            Assert.StartsWith("127.0.0.1:", shown[0].host);
            TreeView tree = Ui.Find<LoggerTreeView>(form).treeView;
            // The root node gains one child per first logger name part: "App" for App.Net and
            // "Db".
            Ui.WaitFor(() => tree.Nodes[0].Nodes.Count == 2);
            // The current cell follows the newest row, here the second one at index 1.
            Assert.Equal(1, form.logGrid.LogGrid.CurrentCell.RowIndex);
        });
    }

    private static void Send(TcpClient client, string text)
    {
        // Encoding.Default is UTF-8 on .NET Core and later, so ü, ß and ö become two bytes each.
        byte[] bytes = Encoding.Default.GetBytes(text);
        client.GetStream().Write(bytes, 0, bytes.Length);
    }

    [Fact]
    public void TcpReceiverJoinsSplitReadsAndAcceptsANewConnection()
    {
        Ui.Run(main =>
        {
            int port = Ui.FreePort();
            LogViewerForm form = main.OpenReceiver(ReceiverType.TCP, port);
            byte[] bytes = Encoding.Default.GetBytes(Ui.Event("App.Net", "info", "one") + Ui.Event("App.Net", "info", "two"));
            // 3000 lines of 99 'x' and a newline give 300,000 characters, more than one read
            // buffer can take.
            string big = string.Concat(Enumerable.Repeat(new string('x', 99) + "\n", 3000));
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                // The first 100 bytes end inside the first event; the pause lets the receiver read
                // that part alone before the rest arrives, so the two events only come out whole
                // if the parts are joined.
                client.GetStream().Write(bytes, 0, 100);
                Ui.Pump(300);
                client.GetStream().Write(bytes, 100, bytes.Length - 100);
                Ui.WaitFor(() => form.GetEntryCount() == 2);
                // An event the parser rejects is dropped, and the connection goes on reading.
                Send(client, Ui.Event("App.Net", "info", "no timestamp").Replace("timestamp=\"1765668612000\"", ""));
                Ui.Pump(300);
                // Characters of more than one byte keep the next event whole.
                Send(client, Ui.Event("App.Net", "info", "Gr\u00fc\u00dfe aus K\u00f6ln"));
                Ui.WaitFor(() => form.GetEntryCount() == 3);
                Send(client, Ui.Event("App.Net", "info", "three"));
                Ui.WaitFor(() => form.GetEntryCount() == 4);
                // An event larger than the receive buffer arrives whole.
                Send(client, Ui.Event("App.Net", "info", big));
                Ui.WaitFor(() => form.GetEntryCount() == 5);
                // The sender closes in the middle of an event.
                Send(client, Ui.Event("App.Net", "info", "cut off").Substring(0, 60));
                Ui.Pump(300);
            }
            // The first connection is closed here; the next TcpClient only succeeds if the
            // receiver accepts a new connection on the same port.
            Ui.Pump(500);
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                Send(client, Ui.Event("Db", "info", "five"));
                Ui.WaitFor(() => form.GetEntryCount() == 6);
                Send(client, Ui.Event("Db", "info", "six"));
                Ui.WaitFor(() => form.GetEntryCount() == 7);
                // The rejected event and the cut-off event never became entries, so the messages
                // run one, two, the umlaut text, three, then five and six.
                Assert.Equal(new[] { "one", "two", "Gr\u00fc\u00dfe aus K\u00f6ln", "three", "five", "six" }, Ui.Shown(form).Where(e => e.message != big).Select(e => e.message));
                Assert.Equal(big, Ui.Shown(form)[4].message);

                // Closing the window closes the connection, and nothing listens on the port any more.
                form.Close();
                client.ReceiveTimeout = 5000;
                // A Read returning 0 means the other side closed the connection; ReceiveTimeout
                // makes the Read throw instead of blocking forever if it stays open.
                Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
            }
            Ui.Pump(500);
            // Nothing accepts on the port any more, so connecting fails with SocketException.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        });
    }

    [Fact]
    public void SyslogReceiverReadsPriorityTimestampLoggerAndMessage()
    {
        Ui.Run(main =>
        {
            int port;
            // Syslog priority 134 is facility 16 times 8 plus severity 6; severity 6 is
            // informational, which is why the entry's level is info.
            LogViewerForm form = OpenReceiverWithEvents(main, ReceiverType.SYSLOG, out port, "<134>Dec 13 23:30:12 app.core hello world");
            LogEntry entry = Ui.Shown(form)[0];
            Assert.Equal(LogLevel.info, entry.level);
            // The stamp "Dec 13 23:30:12" carries no year, so the expected timestamp takes the
            // current year.
            Assert.Equal(new DateTime(DateTime.Now.Year, 12, 13, 23, 30, 12), entry.timestamp);
            Assert.Equal("app.core", entry.logger);
            Assert.Equal("hello world", entry.message);
        });
    }

    [Fact]
    public void OpenReadsAFileAfterItsNumberedPredecessors()
    {
        Ui.Run(main =>
        {
            string path = TempFile("app.log");
            // app.log.2 is the oldest and app.log the newest; the window reads the numbered files
            // from the highest number down and then the file itself, and titles itself with the
            // given path.
            File.WriteAllText(path + ".2", Ui.Event("App", "info", "oldest"));
            File.WriteAllText(path + ".1", Ui.Event("App", "info", "older"));
            File.WriteAllText(path, Ui.Event("App", "info", "newest"));
            LogViewerForm form = main.OpenLogFile(path);
            Assert.Equal(new[] { "oldest", "older", "newest" }, Ui.Shown(form).Select(e => e.message));
            Assert.Equal(path, form.Text);
        });
    }

    [Fact]
    public void SaveWritesTheEventsAndClosingAsksToSaveNewOnes()
    {
        Ui.Run(main =>
        {
            int port;
            LogViewerForm form = OpenReceiverWithEvents(main, ReceiverType.UDP, out port, Ui.Event("App", "info", "first"));
            // Events that came in by receiver count as unsaved until they are written.
            Assert.True(form.HasUnsavedChanges());
            string path = TempFile("saved.xml");
            // After saving, the title ends with the saved path and the window has nothing left
            // unsaved.
            Assert.True(form.SaveLogFile(path));
            Assert.EndsWith(path, form.Text);
            Assert.False(form.HasUnsavedChanges());

            Ui.SendUdp(port, Ui.Event("App", "info", "second"));
            Ui.WaitFor(() => form.GetEntryCount() == 2);
            Settings.Default.Ask4SavingReceiverLogs = true;
            // The window already saved to a path, so the second event goes into that file on
            // closing; loading the file again must give both events in order.
            try { form.Close(); }
            finally { Settings.Default.Ask4SavingReceiverLogs = false; }
            LoggingEventList saved = new LoggingEventList();
            saved.LoadLogFiles(path);
            Assert.Equal(new[] { "first", "second" }, saved.Select(e => e.message));
        });
    }

    [Fact]
    public void ExportWritesAHeaderAndOneLinePerEvent()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            string path = TempFile("export.txt");
            form.ExportLog(path);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(bravelia.TraceListener.Properties.Resources.logImportMessage, lines[0]);
            // The header ends with ';' like each row, so both split into the same number of parts,
            // and field 6 is the message.
            Assert.Equal(lines[0].Split(';').Length, lines[1].Split(';').Length);
            Assert.Equal("alpha id", lines[1].Split(';')[6]);
            // File.ReadAllLines also splits at the third message's "\n", so lines[3] holds only
            // the first line of that event, which still begins its message field.
            Assert.StartsWith("alpha line one", lines[3].Split(';')[6]);
        });
    }

    [Fact]
    public void DetailsShowTheSelectedEntry()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            form.logGrid.LogGrid.ClearSelection();
            form.logGrid.LogGrid.Rows[2].Selected = true;
            string text = Ui.Find<AppBase.ExRichTextbox>(form).Text;
            Assert.Contains("Db", text);
            Assert.Contains("error", text);
            // Besides logger and level, the details must show this hexadecimal text and both lines
            // of the multi-line message.
            Assert.Contains("0x4D2", text);
            Assert.Contains("alpha line one", text);
            Assert.Contains("line two", text);

            // A call stack line's file and line show as formatted text, not as RTF codes.
            string path = TempFile("stack.log");
            File.WriteAllText(path, Ui.Event("App", "error", "failed", inner: "<log4j:throwable><![CDATA[at App.Run() @ /src/{app}.cs , line 42]]></log4j:throwable>"));
            LogViewerForm stack = main.OpenLogFile(path);
            stack.logGrid.LogGrid.ClearSelection();
            stack.logGrid.LogGrid.Rows[0].Selected = true;
            text = Ui.Find<AppBase.ExRichTextbox>(stack).Text;
            Assert.Contains("/src/{app}.cs", text);
            Assert.DoesNotContain(@"\ul", text);
        });
    }

    [Fact]
    public void LoggerTreeFiltersTheGrid()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            LoggerTreeView tree = Ui.Find<LoggerTreeView>(form);
            form.SelectTreeNode(Separator + "App.Net");
            // With the exact-match default only App.Net passes; App.Net.Tcp only appears once the
            // toggle button is checked.
            Assert.Equal(new[] { "App.Net" }, Ui.Shown(form).Select(e => e.logger));
            tree.toggleButton.Checked = true;
            Assert.Equal(new[] { "App.Net", "App.Net.Tcp" }, Ui.Shown(form).Select(e => e.logger));
            form.SelectTreeNode(string.Empty);
            Assert.Equal(3, form.GetEntryCount());

            form.logGrid.LogGrid.ClearSelection();
            form.logGrid.LogGrid.Rows[2].Selected = true;
            // Context menu item 1 selects the tree node of the selected row's logger, here Db from
            // row 2.
            form.logGrid.LogGrid.ContextMenuStrip.Items[1].PerformClick();
            Assert.Equal("Db", form.GetSelectedTreeNode().Text);

            LogViewerForm other = OpenSample(main);
            form.Activate();
            // Menu 3 item 0 applies the active window's selected logger to the other window, whose
            // grid then shows only Db.
            MenuItem(main, 3, 0).PerformClick();
            Assert.Equal("Db", other.GetSelectedTreeNode().Text);
            Assert.Equal(new[] { "Db" }, Ui.Shown(other).Select(e => e.logger));
        });
    }

    [Fact]
    public void MinimumLevelFiltersOpenAndLaterWindows()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            // The drop-down lists one item per level, ordered by LogLevel value, so the item at
            // (int)LogLevel.warn is the warn item.
            MenuItem(main, 2, 3).DropDownItems[(int)LogLevel.warn].PerformClick();
            try
            {
                Assert.Equal(new[] { "warn", "error" }, Ui.Shown(form).Select(e => e.level.ToString()));
                // The choice is stored in MinTraceLevelFilter, which TraceFilterOptions reads when
                // created, so a window opened afterwards filters the same way; finally sets it
                // back to debug.
                LogViewerForm later = OpenSample(main);
                Assert.Equal(new[] { "warn", "error" }, Ui.Shown(later).Select(e => e.level.ToString()));
            }
            finally { Settings.Default.MinTraceLevelFilter = LogLevel.debug; }
        });
    }

    [Fact]
    public void FindSelectsHitsAndFindNextWraps()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            Settings.Default.FindWhatList = new System.Collections.Specialized.StringCollection { "alpha" };
            Settings.Default.FindUse = Settings.Default.FindMatchCase = Settings.Default.FindMatchWholeWord = Settings.Default.FindSearchUp = false;
            // "alpha" is in rows 0 and 2 but not in "user_id beta"; FindNext returns the hit count
            // and selects the first hit.
            Assert.Equal(2, form.FindNext(false));
            Assert.Equal(2, form.GetMatchCount());
            Assert.Equal(0, form.logGrid.LogGrid.SelectedRows[0].Index);
            // Menu 1 item 1 moves to the next hit, row 2, and a second click wraps round to row 0.
            MenuItem(main, 1, 1).PerformClick();
            Assert.Equal(2, form.logGrid.LogGrid.SelectedRows[0].Index);
            MenuItem(main, 1, 1).PerformClick();
            Assert.Equal(0, form.logGrid.LogGrid.SelectedRows[0].Index);

            Assert.True(HighlightedPixels(form) > 0);
            Settings.Default.MarkSearchResults = false;
            try { Assert.Equal(0, HighlightedPixels(form)); }
            finally { Settings.Default.MarkSearchResults = true; }

            // A regular expression finds the rows the filter shows.
            form.SelectTreeNode(Separator + "Db");
            Settings.Default.FindUse = true;
            Settings.Default.FindWhatList = new System.Collections.Specialized.StringCollection { "al+pha" };
            try
            {
                // "al+pha" means "a", one or more "l", then "pha", so it matches "alpha line one"
                // once.
                Assert.Equal(1, form.FindNext(false));
                Assert.Equal(0, form.logGrid.LogGrid.SelectedRows[0].Index);
                // A pattern that is no regular expression is reported and finds nothing.
                Settings.Default.FindWhatList = new System.Collections.Specialized.StringCollection { "(" };
                Ui.OnDialog<Form>(message => message.Close());
                Assert.Equal(0, form.FindNext(false));
                Ui.CheckDialogs();
            }
            finally { Settings.Default.FindUse = false; }
        });
    }

    /// <summary>
    /// How many pixels of the grid show the search result background.
    /// </summary>
    private static int HighlightedPixels(LogViewerForm form)
    {
        // Draws the grid into a bitmap of its own size and counts pixels in the search result back
        // color, checking each pixel, so the cost grows with the grid's area.
        Control grid = form.logGrid.LogGrid;
        using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
        {
            grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    // Colors are compared as ARGB numbers, since a pixel read from a bitmap never
                    // Equals a named color even with equal channels.
                    if (bitmap.GetPixel(x, y).ToArgb() == Settings.Default.SearchResultBackColor.ToArgb()) { count++; }
                }
            }
            return count;
        }
    }

    [Fact]
    public void PauseDropsEventsAndClearEmptiesTheWindow()
    {
        Ui.Run(main =>
        {
            int port;
            LogViewerForm form = OpenReceiverWithEvents(main, ReceiverType.UDP, out port, Ui.Event("App", "info", "before"));
            // Menu 2 item 2 toggles pause; clicking again resumes, and the event sent in between
            // never becomes an entry.
            MenuItem(main, 2, 2).PerformClick();
            Assert.True(form.IsPaused());
            Ui.SendUdp(port, Ui.Event("App", "info", "dropped"));
            Ui.Pump(600);
            MenuItem(main, 2, 2).PerformClick();
            Ui.SendUdp(port, Ui.Event("App", "info", "after"));
            Ui.WaitFor(() => form.GetEntryCount() == 2);
            Assert.Equal(new[] { "before", "after" }, Ui.Shown(form).Select(e => e.message));

            // Menu 1 item 2 clears the window: no shown rows, no stored events and nothing
            // unsaved.
            MenuItem(main, 1, 2).PerformClick();
            Assert.Equal(0, form.GetEntryCount());
            Assert.Empty(form.GetLoggingEvents());
            Assert.False(form.HasUnsavedChanges());
        });
    }

    [Fact]
    public void StatusBarTellsOfTheActiveWindow()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            form.SelectTreeNode(Separator + "Db");
            form.SelectTreeNode(string.Empty);
            form.logGrid.LogGrid.ClearSelection();
            form.logGrid.LogGrid.Rows[0].Selected = true;
            form.logGrid.LogGrid.Rows[1].Selected = true;
            Ui.Pump(600);
            StatusStrip status = Ui.Find<StatusStrip>(main);
            // Item 1 tells the entry count, 3; item 2 the selected row's logger.
            Assert.Contains("3", status.Items[1].Text);
            Assert.Equal("App.Net", status.Items[2].Text);
            // Rows 0 and 1 are 1765668613500 − 1765668612000 = 1500 ms apart, shown as 0:0:1.500;
            // rows 0 and 2 give 2000 ms, shown as 0:0:2.000.
            Assert.Equal("0:0:1.500", status.Items[3].Text);
            form.logGrid.LogGrid.Rows[1].Selected = false;
            form.logGrid.LogGrid.Rows[2].Selected = true;
            Ui.Pump(600);
            Assert.Equal("0:0:2.000", status.Items[3].Text);
        });
    }

    [Fact]
    public void MostEventsPerViewDropsTheOldestTenth()
    {
        Ui.Run(main =>
        {
            // 1000 is restored to the default 100000 in finally, since the setting is shared with
            // later tests.
            Settings.Default.MaxEventsPerView = 1000;
            try
            {
                int port = Ui.FreePort();
                LogViewerForm form = main.OpenReceiver(ReceiverType.UDP, port);
                for (int batch = 0; batch < 6; batch++)
                {
                    Ui.SendUdp(port, string.Concat(Enumerable.Range(batch * 200, 200).Select(i => Ui.Event("App", "info", i.ToString()))));
                    // Batches of 200 bring the count to 200, 400 and on to 1000; the sixth would
                    // make 1200, and the test expects 1100, so the oldest 100, a tenth of 1000,
                    // are gone.
                    int expected = Math.Min((batch + 1) * 200, 1100);
                    Ui.WaitFor(() => form.GetEntryCount() == expected);
                }
                // Messages are the event numbers, so the first one left is "100" and the last
                // "1199", both in the stored list and in the grid.
                Assert.Equal("100", form.GetLoggingEvents()[0].message);
                Assert.Equal("1199", form.GetLoggingEvents()[1099].message);
                Assert.Equal("100", Ui.Shown(form)[0].message);
                Assert.Equal("1199", Ui.Shown(form)[1099].message);
            }
            finally { Settings.Default.MaxEventsPerView = 100000; }
        });
    }

    [Fact]
    public void CopyPutsTheSelectedRowsOnTheClipboard()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            form.SelectTreeNode(Separator + "App.Net");
            // Context menu item 4 copies the shown rows; with only App.Net shown, that is the
            // header line and one row.
            form.logGrid.LogGrid.ContextMenuStrip.Items[4].PerformClick();
            // The split accepts both line break forms and drops empty parts, so a trailing line
            // break adds no line.
            string[] lines = Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(UiText.GetEntryHeader(), lines[0]);
            Assert.Equal(2, lines.Length);
            Assert.Equal("alpha id", lines[1].Split('\t')[6]);
        });
    }

    [Fact]
    public void ColumnHeaderListFiltersByAValue()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            AppBase.VirtualDataGridView grid = form.logGrid.LogGrid;
            // Column 3 is the logger column; the event asks the grid for the distinct values of
            // that column to offer in the header list.
            AppBase.FilterContentEventArgs contents = new AppBase.FilterContentEventArgs(3);
            grid.onGetFilterContents(contents);
            Assert.Equal(new[] { "App.Net", "App.Net.Tcp", "Db" }, contents.FilterContents.Values);
            // The column's Tag holds the chosen value; onFilterUpdate applies it, and a null Tag
            // shows every row again.
            grid.Columns[3].Tag = "Db";
            grid.onFilterUpdate();
            Assert.Equal(new[] { "Db" }, Ui.Shown(form).Select(e => e.logger));
            grid.Columns[3].Tag = null;
            grid.onFilterUpdate();
            Assert.Equal(3, form.GetEntryCount());
        });
    }

    [Fact]
    public void PanesAndLayoutAreRemembered()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            // Menu 2 items 0 and 1 hide the tree and the details pane; finally clicks them again
            // to show both.
            MenuItem(main, 2, 0).PerformClick();
            MenuItem(main, 2, 1).PerformClick();
            Assert.False(form.IsTreeVisible());
            Assert.False(form.IsDetailsVisible());
            form.logGrid.LogGrid.Columns[3].Width = 222;
            form.logGrid.LogGrid.Columns[3].DisplayIndex = 0;
            int displayIndex = form.logGrid.LogGrid.Columns[3].DisplayIndex;
            Assert.NotEqual(3, displayIndex);
            form.Size = new Size(640, 420);
            form.Close();

            // The reopened window takes pane visibility, column width and display index, and size
            // from the settings the closed window stored.
            LogViewerForm reopened = OpenSample(main);
            try
            {
                Assert.False(reopened.IsTreeVisible());
                Assert.False(reopened.IsDetailsVisible());
                Assert.Equal(222, reopened.logGrid.LogGrid.Columns[3].Width);
                Assert.Equal(displayIndex, reopened.logGrid.LogGrid.Columns[3].DisplayIndex);
                Assert.Equal(new Size(640, 420), reopened.Size);
            }
            finally
            {
                MenuItem(main, 2, 0).PerformClick();
                MenuItem(main, 2, 1).PerformClick();
                // The logger column's layout was changed above, so its setting is emptied to keep
                // later windows at the usual layout.
                Settings.Default.colLoggerConf = string.Empty;
            }
        });
    }

    [Fact]
    public void LogFontSettingChangesTheGridFont()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            Font font = Settings.Default.ViewLogFont;
            Settings.Default.ViewLogFont = new Font(font.FontFamily, 14f);
            // The open grid takes the new font at once; finally restores the old font.
            try { Assert.Equal(14f, form.logGrid.LogGrid.Font.Size); }
            finally { Settings.Default.ViewLogFont = font; }
        });
    }

    [Fact]
    public void OpenInNotepadPlusPlusStartsTheEditorAtTheLine()
    {
        Ui.Run(main =>
        {
            string source = TempFile("Program.cs");
            File.WriteAllText(source, "class Program {}");
            string args = Path.Combine(Path.GetDirectoryName(source), "args.txt");
            // Writes a shell script under the editor's file name next to the source file; it
            // writes the arguments it is started with into args.txt, and chmod makes it
            // executable.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(source), UiText.GetNotepadPlusPlusExe()), "#!/bin/sh\necho \"$@\" > \"" + args + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(Path.GetDirectoryName(source), UiText.GetNotepadPlusPlusExe()) + "\"").WaitForExit();
            string file = TempFile("located.log");
            // The three attribute names come from StringDecoder, with the source path, "Program"
            // and "Main" as their values, and the line number is 42.
            string location = string.Format("<log4j:locationinfo {0}=\"{1}\" {2}=\"Program\" {3}=\"Main\" linenumber=\"42\"/>",
                StringDecoder.DecodeString(-449272236), source, StringDecoder.DecodeString(-449272288), StringDecoder.DecodeString(-449272269));
            File.WriteAllText(file, Ui.Event("App", "info", "located", inner: location));
            LogViewerForm form = main.OpenLogFile(file);
            string path = Settings.Default.PathToNPP;
            Settings.Default.PathToNPP = Path.GetDirectoryName(source);
            try
            {
                // Context menu item 3 starts the editor from PathToNPP for the selected row's
                // source file.
                form.logGrid.LogGrid.ContextMenuStrip.Items[3].PerformClick();
                Ui.WaitFor(() => File.Exists(args) && File.ReadAllText(args).Length > 0);
                // The editor gets "-n42" for the line and then the file path.
                Assert.Equal("-n42 " + source, File.ReadAllText(args).Trim());
            }
            finally { Settings.Default.PathToNPP = path; }
        });
    }

    private static Button DialogButton(Form dialog, AppBase.DialogForm.ButtonsType type)
    {
        // Finds the dialog button whose Tag equals the given ButtonsType value.
        return Ui.Find<Button>(dialog, b => type.Equals(b.Tag));
    }

    [Fact]
    public void OptionsApplyOnOkDropOnCancelResetAndReopenOnTheLastPage()
    {
        Ui.Run(main =>
        {
            LogViewerForm form = OpenSample(main);
            ToolStripMenuItem options = MenuItem(main, 4, 0);
            try
            {
                Ui.OnDialog<OptionsDialog>(dialog =>
                {
                    GeneralOptionsView general = Ui.Find<GeneralOptionsView>(dialog);
                    // The combo box lists the DateTimeForm values in enum order, so the index of
                    // TimeMS selects it; the first check box on the general page is the dark
                    // theme.
                    Ui.Find<ComboBox>(general).SelectedIndex = (int)DateTimeForm.TimeMS;
                    Ui.Find<CheckBox>(general).Checked = true;
                    // Switches to the second page under the root; OK then applies both pages at
                    // once.
                    dialog.treeView.SelectedNode = dialog.treeView.Nodes[0].Nodes[1];
                    Ui.Find<CheckBox>(Ui.Find<ViewOptionsControl>(dialog), c => c.Name == "checkBoxShowGridLines").Checked = false;
                    DialogButton(dialog, AppBase.DialogForm.ButtonsType.OKButton).PerformClick();
                });
                options.PerformClick();
                Ui.CheckDialogs();
                Assert.Equal(DateTimeForm.TimeMS, Settings.Default.DateTimeForm);
                Assert.Equal(12, Ui.Shown(form)[0].FormatTimestamp().Length);
                // Turning on the dark theme also sets the dark back colors, and the open grid's
                // background becomes black.
                Assert.Equal(ForeBackColorArray.mDarkBackColors, Settings.Default.Colors.BackColors);
                Assert.Equal(Color.Black.ToArgb(), form.logGrid.LogGrid.BackgroundColor.ToArgb());
                Assert.False(Settings.Default.ShowGridLines);

                Ui.OnDialog<OptionsDialog>(dialog =>
                {
                    // The dialog reopens on the page selected last, whose name is "Filters".
                    Assert.Equal("Filters", dialog.treeView.SelectedNode.Name);
                    dialog.treeView.SelectedNode = dialog.treeView.Nodes[0];
                    Ui.Find<CheckBox>(Ui.Find<GeneralOptionsView>(dialog)).Checked = false;
                    // Cancel drops the unchecked dark theme, so DarkTheme stays true.
                    DialogButton(dialog, AppBase.DialogForm.ButtonsType.CancelButton).PerformClick();
                });
                options.PerformClick();
                Ui.CheckDialogs();
                Assert.True(Settings.Default.DarkTheme);

                Ui.OnDialog<OptionsDialog>(dialog =>
                {
                    // Reset first asks a question; answering Yes brings back the default theme,
                    // time form, grid lines and back colors.
                    Ui.OnDialog<Form>(question => question.DialogResult = DialogResult.Yes);
                    DialogButton(dialog, AppBase.DialogForm.ButtonsType.ResetButton).PerformClick();
                });
                options.PerformClick();
                Ui.CheckDialogs();
                Assert.False(Settings.Default.DarkTheme);
                Assert.Equal(DateTimeForm.DateTimeMS, Settings.Default.DateTimeForm);
                Assert.True(Settings.Default.ShowGridLines);
                Assert.Equal(ForeBackColorArray.mStdBackColors, Settings.Default.Colors.BackColors);
            }
            finally
            {
                // Reset brings back the DefaultSettingValue values, AppLauncher.InitializeSettings
                // runs as at start, and saving on close is turned off again for the tests that
                // follow.
                Settings.Default.Reset();
                AppLauncher.InitializeSettings();
                Settings.Default.Ask4SavingReceiverLogs = false;
            }
        });
    }
}
