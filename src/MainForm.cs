/*
 * Builds the menus and the status strip in code. Every command acts on ActiveLogForm and does
 * nothing when no log window is active. A 500 ms timer and the opening of each top menu both call
 * UpdateStatus. It polls the active window to enable or check the menu items and to fill the
 * status labels. Log windows are always created inside ShowLogForm, which holds the shared
 * FormBase flag set around creation. Find and the view toggles store their choices in the viewer's
 * Settings.Default before acting on the active window.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using bravelia.TraceListener;
using Properties = bravelia.TraceListener.Properties;

/// <summary>
/// The MDI main window: its menus open, save and steer the log windows, its status strip tells
/// of the active one.
/// </summary>
internal sealed class MainForm : Form
{
    private readonly MenuStrip menuStrip = new MenuStrip();
    private readonly StatusStrip statusStrip = new StatusStrip();
    private readonly ToolStripStatusLabel statusMessage = new ToolStripStatusLabel();
    private readonly ToolStripStatusLabel statusEntries = new ToolStripStatusLabel();
    private readonly ToolStripStatusLabel statusLogger = new ToolStripStatusLabel();
    private readonly ToolStripStatusLabel statusDuration = new ToolStripStatusLabel();
    private readonly ToolStripStatusLabel statusMatches = new ToolStripStatusLabel();
    private readonly Timer statusTimer = new Timer();
    /// <summary>
    /// Kept as fields so that UpdateStatus can enable and check these items on every refresh.
    /// </summary>
    private readonly ToolStripMenuItem saveItem, saveAsItem, exportItem, closeItem, findItem, findNextItem, clearItem;
    private readonly ToolStripMenuItem treeItem, detailsItem, pauseItem, levelItem, selectLoggerItem;

    internal MainForm()
    {
        Name = "ViewerForm";
        // Also used as the caption of the error box in newReceiverMenu_Click.
        Text = Application.ProductName;
        IsMdiContainer = true;
        Size = new Size(1100, 700);

        ToolStripMenuItem file = AddMenu("&File");
        AddItem(file, "&Open...", openMenu_Click, Keys.Control | Keys.O);
        AddItem(file, "&New receiver...", newReceiverMenu_Click, Keys.Control | Keys.N);
        saveItem = AddItem(file, "&Save", saveMenu_Click, Keys.Control | Keys.S);
        saveAsItem = AddItem(file, "Save &as...", saveAsMenu_Click, Keys.None);
        exportItem = AddItem(file, "&Export...", exportMenu_Click, Keys.None);
        closeItem = AddItem(file, "&Close", closeMenu_Click, Keys.None);
        AddItem(file, "E&xit", exitMenu_Click, Keys.None);

        ToolStripMenuItem edit = AddMenu("&Edit");
        findItem = AddItem(edit, "&Find...", findMenu_Click, Keys.Control | Keys.F);
        findNextItem = AddItem(edit, "Find &next", findNextMenu_Click, Keys.F3);
        clearItem = AddItem(edit, "C&lear", clearMenu_Click, Keys.None);

        ToolStripMenuItem view = AddMenu("&View");
        treeItem = AddItem(view, "Logger &tree", treeMenu_Click, Keys.None);
        detailsItem = AddItem(view, "&Details", detailsMenu_Click, Keys.None);
        pauseItem = AddItem(view, "&Pause", pauseMenu_Click, Keys.None);
        // A null click handler, because this item only opens its submenu.
        levelItem = AddItem(view, "&Minimum level", null, Keys.None);
        foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
        {
            // There is one item per LogLevel, and its Tag holds that level. levelMenu_Click and
            // UpdateStatus cast the Tag back to a LogLevel.
            AddItem(levelItem, level.ToString(), levelMenu_Click, Keys.None).Tag = level;
        }

        ToolStripMenuItem window = AddMenu("&Window");
        selectLoggerItem = AddItem(window, "&Select this logger in all windows", selectLoggerMenu_Click, Keys.None);
        // WinForms then lists the open MDI children below the items of this menu.
        menuStrip.MdiWindowListItem = window;

        ToolStripMenuItem tools = AddMenu("&Tools");
        AddItem(tools, "&Options...", optionsMenu_Click, Keys.None);

        statusMessage.Spring = true;
        statusMessage.TextAlign = ContentAlignment.MiddleLeft;
        statusStrip.Items.AddRange(new ToolStripItem[] { statusMessage, statusEntries, statusLogger, statusDuration, statusMatches });
        SetStatusMessage(AppBase.Properties.Resources.strStatusReady);

        MainMenuStrip = menuStrip;
        Controls.Add(statusStrip);
        Controls.Add(menuStrip);

        // A Windows Forms timer, so Tick runs on the UI thread and UpdateStatus may touch controls
        // directly.
        statusTimer.Interval = 500;
        statusTimer.Tick += delegate { UpdateStatus(); };
        statusTimer.Start();
        // Called once here, so the items are right before the first tick.
        UpdateStatus();
    }

    internal void SetStatusMessage(string text)
    {
        statusMessage.Text = text;
    }

    /// <summary>
    /// Opens a log file with its numbered predecessors in a new window.
    /// </summary>
    internal LogViewerForm OpenLogFile(string path)
    {
        LoggingEventList list = new LoggingEventList();
        // The file is loaded before any window exists, so a load that throws creates no window.
        list.LoadLogFiles(path);
        // The window is built through a delegate, so its construction runs while ShowLogForm holds
        // the flag.
        return ShowLogForm(delegate { return new LogViewerForm(list) { Text = path }; });
    }

    /// <summary>
    /// Opens a receiver window; a port that can't be opened throws.
    /// </summary>
    internal LogViewerForm OpenReceiver(ReceiverType type, int port)
    {
        // An exception from the constructor leaves through ShowLogForm, whose finally still clears
        // the flag. newReceiverMenu_Click catches the SocketException case.
        return ShowLogForm(delegate { return new LogViewerForm(new ListenerSettings(type, port)); });
    }

    /// <summary>
    /// The active log window, null where none is open.
    /// </summary>
    private LogViewerForm ActiveLogForm
    {
        get
        {
            LogViewerForm form = ActiveMdiChild as LogViewerForm;
            // A log window without an event list counts as no window, so every command and status
            // update ignores it.
            return form != null && form.GetLoggingEvents() != null ? form : null;
        }
    }

    private LogViewerForm ShowLogForm(Func<LogViewerForm> create)
    {
        // The flag stays set while the child is created, shown and restored. The finally block
        // resets it even when one of these steps throws.
        AppBase.FormBase.CreatingOrDisposeMDIChild = true;
        try
        {
            LogViewerForm form = create();
            form.MdiParent = this;
            form.Show();
            // Called after Show, once the form is already an MDI child of this window.
            form.RestoreSplitterPositions();
            return form;
        }
        finally
        {
            AppBase.FormBase.CreatingOrDisposeMDIChild = false;
        }
    }

    private ToolStripMenuItem AddMenu(string text)
    {
        ToolStripMenuItem menu = new ToolStripMenuItem(text);
        // Refreshing on opening keeps the items right between timer ticks.
        menu.DropDownOpening += delegate { UpdateStatus(); };
        menuStrip.Items.Add(menu);
        return menu;
    }

    private static ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, EventHandler click, Keys shortcut)
    {
        ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
        // Keys.None leaves the item without a shortcut.
        item.ShortcutKeys = shortcut;
        menu.DropDownItems.Add(item);
        return item;
    }

    /// <summary>
    /// Shows the active window's figures and enables the items that apply to it.
    /// </summary>
    private void UpdateStatus()
    {
        LogViewerForm form = ActiveLogForm;
        // Save needs unsaved changes in the window, while the items below only need an active
        // window.
        saveItem.Enabled = form != null && form.HasUnsavedChanges();
        saveAsItem.Enabled = exportItem.Enabled = closeItem.Enabled = form != null;
        findItem.Enabled = findNextItem.Enabled = clearItem.Enabled = selectLoggerItem.Enabled = form != null;
        pauseItem.Enabled = form != null && form.IsListening();
        // pauseItem.Enabled is true only when form is not null, so the && guards the IsPaused
        // call.
        pauseItem.Checked = pauseItem.Enabled && form.IsPaused();
        // With no window open, the checks show the stored defaults that new windows take.
        treeItem.Checked = form != null ? form.IsTreeVisible() : Properties.Settings.Default.LoggerTreeVisible;
        detailsItem.Checked = form != null ? form.IsDetailsVisible() : Properties.Settings.Default.DetailsViewVisible;
        foreach (ToolStripMenuItem item in levelItem.DropDownItems)
        {
            // The level is a single setting shared by all windows, so the check does not depend on
            // the active form.
            item.Checked = (LogLevel)item.Tag == Properties.Settings.Default.MinTraceLevelFilter;
        }
        if (form == null)
        {
            // The labels are cleared and the method returns early, so the code below always has a
            // form.
            statusEntries.Text = statusLogger.Text = statusDuration.Text = statusMatches.Text = string.Empty;
            return;
        }
        // GetEntryCount goes first and the size of the event list second, giving for example "120
        // of 500 entries".
        statusEntries.Text = string.Format("{0} of {1} entries", form.GetEntryCount(), form.GetLoggingEvents().Count);
        statusLogger.Text = form.GetSelectedLogger();
        statusDuration.Text = form.GetSelectedDuration();
        int matches = form.GetMatchCount();
        // A negative count hides the label instead of showing a number.
        statusMatches.Text = matches >= 0 ? string.Format("{0} matches", matches) : string.Empty;
    }

    private void openMenu_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            dialog.Filter = Properties.Resources.MsgFilterSaveAs;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                OpenLogFile(dialog.FileName);
            }
        }
    }

    private void newReceiverMenu_Click(object sender, EventArgs e)
    {
        using (Form dialog = new Form())
        {
            ComboBox typeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 12), Width = 260 };
            foreach (ReceiverType type in Enum.GetValues(typeof(ReceiverType)))
            {
                // Indexing [0] throws unless every ReceiverType member carries a
                // DescriptionAttribute.
                typeBox.Items.Add(((DescriptionAttribute)typeof(ReceiverType).GetField(type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description);
            }
            typeBox.SelectedIndex = 0;
            // The port is limited to 1 through 65535 and starts at 4445.
            NumericUpDown portBox = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 4445, Location = new Point(90, 42), Width = 100 };
            AddDialogControls(dialog, "New receiver", 80,
                new Label { Text = "Receiver:", Location = new Point(12, 15), AutoSize = true }, typeBox,
                new Label { Text = "Port:", Location = new Point(12, 45), AutoSize = true }, portBox);
            if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
            try
            {
                // Items were added in the order GetValues returns, which is sorted by value. The
                // index equals the enum value only when the values run 0, 1, 2 and so on.
                OpenReceiver((ReceiverType)typeBox.SelectedIndex, (int)portBox.Value);
            }
            catch (SocketException ex)
            {
                // Only socket failures are reported here; any other exception propagates.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Lays out a small dialog: the controls, then OK and Cancel below them.
    /// </summary>
    private static void AddDialogControls(Form dialog, string title, int buttonsTop, params Control[] controls)
    {
        // The buttons sit at fixed x positions in a 365 px wide client area. The height is
        // buttonsTop plus 35, so Find gets 96 + 35 = 131.
        Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, buttonsTop) };
        Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, buttonsTop) };
        dialog.Text = title;
        dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
        dialog.StartPosition = FormStartPosition.CenterParent;
        // The chained assignment sets all three properties to false.
        dialog.MinimizeBox = dialog.MaximizeBox = dialog.ShowInTaskbar = false;
        dialog.ClientSize = new Size(365, buttonsTop + 35);
        // Enter triggers OK and Esc triggers Cancel, and both close the modal dialog through the
        // buttons' DialogResult.
        dialog.AcceptButton = ok;
        dialog.CancelButton = cancel;
        dialog.Controls.AddRange(controls);
        dialog.Controls.Add(ok);
        dialog.Controls.Add(cancel);
    }

    private void saveMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        if (form != null) { form.SaveLogFile(form.GetSavePath()); }
    }

    private void saveAsMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        // Differs from Save only in passing null instead of the window's GetSavePath.
        if (form != null) { form.SaveLogFile(null); }
    }

    private void exportMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        if (form == null) { return; }
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                form.ExportLog(dialog.FileName);
            }
        }
    }

    private void closeMenu_Click(object sender, EventArgs e)
    {
        // Closes any active child, including one that ActiveLogForm would ignore.
        if (ActiveMdiChild != null) { ActiveMdiChild.Close(); }
    }

    private void exitMenu_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void findMenu_Click(object sender, EventArgs e)
    {
        // Checked before the dialog opens, so no dialog appears without a window to search.
        if (ActiveLogForm == null) { return; }
        Properties.Settings settings = Properties.Settings.Default;
        using (Form dialog = new Form())
        {
            ComboBox whatBox = new ComboBox { Location = new Point(90, 12), Width = 260 };
            foreach (string text in settings.FindWhatList) { whatBox.Items.Add(text); }
            // The most recent search is first in the list and is preset as the text.
            whatBox.Text = settings.FindWhatList.Count > 0 ? settings.FindWhatList[0] : string.Empty;
            CheckBox matchCase = new CheckBox { Text = "Match case", Checked = settings.FindMatchCase, Location = new Point(90, 40), AutoSize = true };
            CheckBox wholeWord = new CheckBox { Text = "Whole word", Checked = settings.FindMatchWholeWord, Location = new Point(220, 40), AutoSize = true };
            CheckBox regex = new CheckBox { Text = "Regular expression", Checked = settings.FindUse, Location = new Point(90, 64), AutoSize = true };
            CheckBox searchUp = new CheckBox { Text = "Search up", Checked = settings.FindSearchUp, Location = new Point(220, 64), AutoSize = true };
            AddDialogControls(dialog, "Find", 96,
                new Label { Text = "Find what:", Location = new Point(12, 15), AutoSize = true }, whatBox, matchCase, wholeWord, regex, searchUp);
            // An OK with empty text stores nothing and starts no search.
            if (dialog.ShowDialog(this) != DialogResult.OK || whatBox.Text.Length == 0) { return; }
            StringCollection list = settings.FindWhatList;
            list.Remove(whatBox.Text);
            // Remove then Insert keeps the entries unique with the newest first. For example,
            // searching "a" in [b, a] gives [a, b].
            list.Insert(0, whatBox.Text);
            settings.FindWhatList = list;
            settings.FindMatchCase = matchCase.Checked;
            settings.FindMatchWholeWord = wholeWord.Checked;
            settings.FindUse = regex.Checked;
            settings.FindUseIndex = 0;
            settings.FindSearchUp = searchUp.Checked;
        }
        // The dialog is disposed before the search runs, and the active window is read again here.
        ActiveLogForm.FindNext(false);
        UpdateStatus();
    }

    private void findNextMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        // F3 does nothing until some search text has been stored.
        if (form == null || Properties.Settings.Default.FindWhatList.Count == 0) { return; }
        form.FindNext(true);
        UpdateStatus();
    }

    private void clearMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        if (form == null) { return; }
        form.ClearLog();
        // Cleared as well, so Save is disabled again on the next status update.
        form.SetUnsavedChanges(false);
    }

    private void treeMenu_Click(object sender, EventArgs e)
    {
        Properties.Settings.Default.LoggerTreeVisible = !treeItem.Checked;
        if (ActiveLogForm != null) { ActiveLogForm.SetTreeVisible(!treeItem.Checked); }
        UpdateStatus();
    }

    private void detailsMenu_Click(object sender, EventArgs e)
    {
        Properties.Settings.Default.DetailsViewVisible = !detailsItem.Checked;
        if (ActiveLogForm != null) { ActiveLogForm.SetDetailsVisible(!detailsItem.Checked); }
        UpdateStatus();
    }

    private void pauseMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        // Only a window that is listening can be paused or resumed.
        if (form != null && form.IsListening()) { form.SetPaused(!form.IsPaused()); }
        UpdateStatus();
    }

    private void levelMenu_Click(object sender, EventArgs e)
    {
        // The minimum level is one setting shared by all windows, not a property of the active
        // one.
        Properties.Settings.Default.MinTraceLevelFilter = (LogLevel)((ToolStripMenuItem)sender).Tag;
        UpdateStatus();
    }

    private void selectLoggerMenu_Click(object sender, EventArgs e)
    {
        LogViewerForm form = ActiveLogForm;
        // Other windows are matched by the FullPath string, because each window holds its own tree
        // with its own node objects.
        TreeNode node = form != null ? form.GetSelectedTreeNode() : null;
        if (node == null) { return; }
        foreach (Form child in MdiChildren)
        {
            LogViewerForm other = child as LogViewerForm;
            // Skips the source window and windows without an event list.
            if (other != null && other != form && other.GetLoggingEvents() != null) { other.SelectTreeNode(node.FullPath); }
        }
    }

    private void optionsMenu_Click(object sender, EventArgs e)
    {
        using (OptionsDialog dialog = new OptionsDialog())
        {
            // The dialog result is not checked here.
            dialog.ShowDialog(this);
        }
    }
}
