/*
 * MDI child window that shows one LoggingEventList in three docked parts: a logger tree, an event
 * grid and a details panel. The constructor gives the grid the event list and a row list, then
 * wires the handlers. Selecting a grid row shows its entry in the details panel, activating a row
 * selects its logger in the tree, and a tree selection or toggle change rewrites the list's filter
 * and refreshes the grid. Grid row indexes are used directly as indexes into _logEventList.
 * Closing stores the layout in the settings, stops listening, offers to save, and disposes the
 * list and controls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using bravelia.TraceListener;
using Properties = bravelia.TraceListener.Properties;

#region internal sealed class LogViewerForm : MDIChildForm
internal sealed class LogViewerForm : AppBase.MDIChildForm
{
    /// <summary>
    /// Becomes null once OnFormClosing has disposed it. The methods that forward to it must not run
    /// after that point.
    /// </summary>
    LoggingEventList _loggingEvents;
    /// <summary>
    /// The same list given to logGrid.LoadEntries. Row indexes from the grid index straight into
    /// it, so ClearLog clears it together with the grid rows.
    /// </summary>
    List<LogEntry> _logEventList;
    /// <summary>
    /// Stays false until RestoreSplitterPositions has run. The splitter handlers return early until
    /// then.
    /// </summary>
    bool firstShow;
    /// <summary>
    /// The path returned by the last SaveFile call. It is null when nothing was saved or the last
    /// save failed.
    /// </summary>
    string _filePath;
    string _windowTitle;
    System.ComponentModel.IContainer components;
    SplitContainer splitContainerVertical;
    SplitContainer splitContainerHorizontal;
    DetailsPanel loggerDetailsControl;
    LoggerTreeView loggerTreeControl;
    internal LogViewer logGrid;
    #region internal LogViewerForm(LoggingEventList loggingEvents)
    /// <summary>
    /// InitializeComponent must run first, because the controls it creates are used right after.
    /// The tree and details panels start visible, so they are collapsed only when the settings turn
    /// them off.
    /// </summary>
    internal LogViewerForm(LoggingEventList loggingEvents)
    {
        InitializeComponent();
        _loggingEvents = loggingEvents;
        _logEventList = new System.Collections.Generic.List<LogEntry>();
        logGrid.LoadEntries(_loggingEvents, _logEventList);

        logGrid.LogGrid.SelectionChanged += new EventHandler(logGrid_SelectionChanged);
        loggerTreeControl.treeView.AfterSelect += new TreeViewEventHandler(logEventTreeView_AfterSelect);

        loggerTreeControl.AddChangedHandler(toggleButton_CheckedChanged);
        logGrid.AddRowActivatedHandler(logGrid_RowActivated);

        if (!DesignMode)
        {
            if (!Properties.Settings.Default.LoggerTreeVisible) { SetTreeVisible(Properties.Settings.Default.LoggerTreeVisible); }
            if (!Properties.Settings.Default.DetailsViewVisible) { SetDetailsVisible(Properties.Settings.Default.DetailsViewVisible); }
        }
    }
    #endregion
    /// <summary>
    /// Titles the window by receiver type and port. Any other receiver type throws
    /// NotSupportedException after the base constructor has already built the window.
    /// </summary>
    internal LogViewerForm(ListenerSettings settings)
        : this(new LoggingEventList(settings))
    {
        switch (settings.Type)
        {
            case ReceiverType.UDP:
                _windowTitle = StringDecoder.DecodeString(-449273522);
                break;
            case ReceiverType.TCP:
                _windowTitle = StringDecoder.DecodeString(-449273516);
                break;
            case ReceiverType.SYSLOG:
                _windowTitle = StringDecoder.DecodeString(-449273566);
                break;
            default: throw new NotSupportedException(settings.Type.ToString());
        }
        Text = string.Format(UiText.cTitle, _windowTitle, settings.Port);
    }
    #region internal int GetMatchCount()
    internal int GetMatchCount()
    {
        return logGrid.GetMatchCount();
    }
    #endregion
    #region internal string GetSavePath()
    internal string GetSavePath()
    {
        return _filePath;
    }
    #endregion
    #region internal bool SaveLogFile(string filePath)
    /// <summary>
    /// Returns false when SaveFile returns null, and _filePath is then null too. A listening window
    /// keeps its receiver title and appends the saved path. Otherwise the title becomes just the
    /// path.
    /// </summary>
    internal bool SaveLogFile(string filePath)
    {
        _filePath = _loggingEvents.SaveFile(this, filePath);
        if (_filePath == null) { return false; }
        if (IsListening())
        {
            Text = string.Format(UiText.cTitle, _windowTitle, _loggingEvents.GetConfig().Port);
            Text = Text + StringDecoder.DecodeString(-449273555) + _filePath;
        }
        else
        {
            Text = _filePath;
        }
        return true;
    }
    #endregion
    #region internal bool HasUnsavedChanges()
    internal bool HasUnsavedChanges()
    {
        return _loggingEvents.HasChanges();
    }
    #endregion
    #region internal void SetUnsavedChanges(bool value)
    internal void SetUnsavedChanges(bool value)
    {
        _loggingEvents.SetHasChanges(value);
    }
    #endregion
    #region internal bool IsPaused()
    internal bool IsPaused()
    {
        return _loggingEvents.IsPaused();
    }
    #endregion
    #region internal void SetPaused(bool value)
    internal void SetPaused(bool value)
    {
        _loggingEvents.SetPaused(value);
    }
    #endregion
    #region internal void ClearLog()
    /// <summary>
    /// Pauses the list while the grid, the details panel and both lists are emptied. The lock is on
    /// the same object OnFormClosing locks. The pause state from before the call is restored
    /// afterwards, so a paused list stays paused.
    /// </summary>
    internal void ClearLog()
    {
        bool wasPaused = _loggingEvents.IsPaused();
        lock (_loggingEvents)
        {
            _loggingEvents.SetPaused(true);
            logGrid.LogGrid.Rows.Clear();
            logGrid.LogGrid.RowCount = 0;
            loggerDetailsControl.ShowEvent(null);
            _loggingEvents.SetFirstNewIndex(-1);
            _loggingEvents.Clear();
            _logEventList.Clear();
        }
        _loggingEvents.SetPaused(wasPaused);
    }
    #endregion
    #region internal bool IsTreeVisible()
    /// <summary>
    /// The tree lives in Panel1 of the vertical split. The details panel is Panel2 of the
    /// horizontal split.
    /// </summary>
    internal bool IsTreeVisible()
    {
        return !splitContainerVertical.Panel1Collapsed;
    }
    #endregion
    #region internal void SetTreeVisible(bool visible)
    internal void SetTreeVisible(bool visible)
    {
        splitContainerVertical.Panel1Collapsed = !visible;
    }
    #endregion
    #region internal bool IsDetailsVisible()
    internal bool IsDetailsVisible()
    {
        return !splitContainerHorizontal.Panel2Collapsed;
    }
    #endregion
    #region internal void SetDetailsVisible(bool visible)
    internal void SetDetailsVisible(bool visible)
    {
        splitContainerHorizontal.Panel2Collapsed = !visible;
    }
    #endregion
    #region protected override void OnLoad(EventArgs e)
    /// <summary>
    /// The tree is filled only after the base load has run, from the same event list the grid
    /// shows.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);            
        loggerTreeControl.LoadLoggers(_loggingEvents);

    }
    #endregion
    /// <summary>
    /// Saved size and location are applied only if the window is still Normal after the saved state
    /// is set, so a maximized window keeps its own bounds.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (WindowState==FormWindowState.Normal)
        {
            if (WindowState != Properties.Settings.Default.ChildWindowState)
            {
                WindowState = Properties.Settings.Default.ChildWindowState;
            }
            if (WindowState == FormWindowState.Normal)
            {
                Size = Properties.Settings.Default.ChildSize;
                Location = Properties.Settings.Default.ChildLocation;
            }
        }
    }
    #region private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
    void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
    {
        if (!firstShow) { return; }
    }
    #endregion
    #region private void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
    void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
    {
        if (!firstShow) { return; }
    }
    #endregion
    #region internal void RestoreSplitterPositions()
    /// <summary>
    /// SplitterDistance throws when the saved value does not fit the current size and minimum panel
    /// sizes. Each assignment has its own try, so one failure keeps the current distance without
    /// blocking the other.
    /// </summary>
    internal void RestoreSplitterPositions()
    {
        try
        {
        splitContainerHorizontal.SplitterDistance = Properties.Settings.Default.ChildHorizontalSplitterDistance;
        }
        catch
        {
        }
        try
        {
        splitContainerVertical.SplitterDistance = Properties.Settings.Default.ChildVerticalSplitterDistance;
        }
        catch
        {
        }
        firstShow = true;
    }
    #endregion
    #region protected override void OnFormClosing(FormClosingEventArgs e)
    /// <summary>
    /// Does nothing further when the base class or a handler cancelled the close. Otherwise the
    /// splitter distances are stored while the controls still exist, and the handlers are removed
    /// before anything is disposed. The list stops listening before the save question, grid rows
    /// are cleared before the list is disposed, and any exception in these steps is swallowed.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        if (e.Cancel) { return; }

        try
        {
            AppBase.FormBase.CreatingOrDisposeMDIChild = true;
            Properties.Settings.Default.ChildVerticalSplitterDistance = splitContainerVertical.SplitterDistance;
            Properties.Settings.Default.ChildHorizontalSplitterDistance = splitContainerHorizontal.SplitterDistance;
            logGrid.LogGrid.SelectionChanged -= new EventHandler(logGrid_SelectionChanged);
            logGrid.RemoveRowActivatedHandler(logGrid_RowActivated);                

            loggerTreeControl.treeView.AfterSelect -= new TreeViewEventHandler(logEventTreeView_AfterSelect);
            loggerTreeControl.RemoveChangedHandler(toggleButton_CheckedChanged);

            splitContainerVertical.SplitterMoved -= new SplitterEventHandler(splitContainer1_SplitterMoved);
            splitContainerHorizontal.SplitterMoved -= new SplitterEventHandler(splitContainer2_SplitterMoved);

            // The value StopListening returns decides, together with unsaved changes and the
            // Ask4SavingReceiverLogs setting, whether SaveLogFile runs.
            bool isNeedSaveToFile = _loggingEvents.StopListening();
            if (_loggingEvents.HasChanges())
            {
                if (isNeedSaveToFile)
                {
                    if (Properties.Settings.Default.Ask4SavingReceiverLogs) { SaveLogFile(_filePath); }
                }
            }

            Properties.Settings.Default.ChildWindowState = WindowState;
            // Bounds are stored only from the Normal state, so a maximized or minimized window
            // does not overwrite the saved size and location.
            if (WindowState == FormWindowState.Normal)
            {
                Properties.Settings.Default.ChildSize = Size;
                Properties.Settings.Default.ChildLocation = Location;
            }

            logGrid.SaveColumnConfig();

            logGrid.LogGrid.Rows.Clear();
            logGrid.LogGrid.RowCount = 0;

            // Locks the same object as ClearLog, so a clear cannot run while the list is disposed
            // and set to null.
            lock (_loggingEvents)
            {
                _loggingEvents.Dispose();
                _loggingEvents = null;
            }
            loggerTreeControl.Dispose();
            loggerDetailsControl.Dispose();
            logGrid.Dispose();

            splitContainerHorizontal.Dispose();
            splitContainerVertical.Dispose();

            base.Dispose();

            GC.Collect();
        }
        catch { }
    }
    #endregion
    #region internal bool IsListening()
    internal bool IsListening()
    {
        return _loggingEvents.IsListening();
    }
    #endregion
    #region internal LoggingEventList GetLoggingEvents()
    internal LoggingEventList GetLoggingEvents()
    {
        return _loggingEvents;
    }
    #endregion
    #region internal int GetEntryCount()
    internal int GetEntryCount()
    {
        return _logEventList.Count;
    }
    #endregion
    #region internal string GetSelectedDuration()
    /// <summary>
    /// Returns null unless exactly two rows are selected, so zero, one or three or more selected
    /// rows all give null. The difference is taken in absolute value, so row order does not matter.
    /// </summary>
    internal string GetSelectedDuration()
    {
        int index = logGrid.LogGrid.Rows.GetFirstRow(DataGridViewElementStates.Selected);
        if (-1 == index) { return null; }
        int nextIndex = logGrid.LogGrid.Rows.GetNextRow(index, DataGridViewElementStates.Selected);
        if (-1 == nextIndex) { return null; }
        int thirdIndex = logGrid.LogGrid.Rows.GetNextRow(nextIndex, DataGridViewElementStates.Selected);
        if (-1 != thirdIndex) { return null; }
        LogEntry le1 = _logEventList[index];
        LogEntry le2 = _logEventList[nextIndex];
        TimeSpan ts = le1.timestamp > le2.timestamp ? le1.timestamp - le2.timestamp : le2.timestamp - le1.timestamp;
        // Days are not part of the text. Example: a 1 h 2 min 3.050 s gap gives "1:2:3.050".
        return string.Format("{0}:{1}:{2}.{3:000}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
    }
    #endregion
    #region private void logGrid_SelectionChanged(object sender, EventArgs e)
    /// <summary>
    /// The details panel shows the first selected row. With no selection it keeps whatever it
    /// showed before.
    /// </summary>
    void logGrid_SelectionChanged(object sender, EventArgs e)
    {
        int index = logGrid.LogGrid.Rows.GetFirstRow(DataGridViewElementStates.Selected);
        if (-1 == index) { return; }
        LogEntry le = _logEventList[index];
        loggerDetailsControl.ShowEvent(le);
    }
    #endregion
    #region private void logGrid_RowActivated(object sender, EventArgs e)
    void logGrid_RowActivated(object sender, EventArgs e)
    {
        // The sender carries the row index as a boxed int. It is an index into _logEventList, and
        // the tree path is a fixed prefix followed by the logger name.
        LogEntry le = _logEventList[(int)sender];
        loggerTreeControl.SelectPath(StringDecoder.DecodeString(-449272093) + le.logger);
    }
    #endregion
    #region private void logEventTreeView_AfterSelect(object sender, TreeViewEventArgs e)
    void logEventTreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // Reads SelectedNode rather than e.Node, so toggleButton_CheckedChanged can reuse this
        // handler with freshly built args.
        TreeNode node = loggerTreeControl.treeView.SelectedNode;
        if (node == null) { return; }
        StringBuilder sb = new StringBuilder(node.FullPath);
        // A path shorter than 5 characters clears the logger filter text. Otherwise every
        // occurrence of the prefix is removed from the path, leaving the logger name.
        if (sb.Length < 5) { sb.Remove(0, sb.Length); }
        else
        {
            sb.Replace(StringDecoder.DecodeString(-449272093), string.Empty);
        }

        TraceFilterOptions filter = _loggingEvents.GetFilter();
        filter.SetLogger(sb.ToString());
        // An unchecked toggle asks for an exact logger match. A checked toggle uses the prefix
        // match in LogEntry.IsFilteredOut, which also keeps child loggers.
        filter.SetExactMatch(!loggerTreeControl.toggleButton.Checked);
        logGrid.RefreshRows(0);
    }
    #endregion
    #region private void toggleButton_CheckedChanged(object sender, EventArgs e)
    void toggleButton_CheckedChanged(object sender, EventArgs e)
    {
        logEventTreeView_AfterSelect(sender, new TreeViewEventArgs(loggerTreeControl.treeView.SelectedNode));
    }
    #endregion
    #region internal void ExportLog(string fileName)
    internal void ExportLog(string fileName)
    {
        _loggingEvents.ExportLog(fileName);
    }
    #endregion
    #region internal int FindNext(bool continueSearch)
    internal int FindNext(bool continueSearch)
    {
        return logGrid.FindNext(continueSearch);
    }
    #endregion
    #region internal string GetSelectedLogger()
    internal string GetSelectedLogger()
    {
        return logGrid.GetSelectedLogger();
    }
    #endregion
    #region internal TreeNode GetSelectedTreeNode()
    internal TreeNode GetSelectedTreeNode()
    {
        return loggerTreeControl.treeView.SelectedNode;
    }
    #endregion
    #region internal void SelectTreeNode(string completeNodeName)
    internal void SelectTreeNode(string completeNodeName)
    {
        loggerTreeControl.SelectPath(completeNodeName);
    }
    #endregion
    #region protected override void Dispose( bool disposing )
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion
    #region private void InitializeComponent()
    /// <summary>
    /// The vertical split holds the tree in its fixed Panel1 and the horizontal split in Panel2.
    /// The horizontal split holds the grid in Panel1 and the details panel in its fixed Panel2.
    /// Because those panels are fixed, resizing the window changes only the grid area. Layout is
    /// suspended while the controls are set up and resumed at the end.
    /// </summary>
    private void InitializeComponent()
    {
        splitContainerVertical = new System.Windows.Forms.SplitContainer();
        splitContainerHorizontal = new System.Windows.Forms.SplitContainer();
        loggerTreeControl = new LoggerTreeView();
        logGrid = new LogViewer();
        loggerDetailsControl = new DetailsPanel();
        splitContainerVertical.Panel1.SuspendLayout();
        splitContainerVertical.Panel2.SuspendLayout();
        splitContainerVertical.SuspendLayout();
        splitContainerHorizontal.Panel1.SuspendLayout();
        splitContainerHorizontal.Panel2.SuspendLayout();
        splitContainerHorizontal.SuspendLayout();
        SuspendLayout();
        // 
        // splitContainerVertical
        // 
        splitContainerVertical.Dock = System.Windows.Forms.DockStyle.Fill;
        splitContainerVertical.Location = new System.Drawing.Point(0, 0);
        splitContainerVertical.Name = StringDecoder.DecodeString(-449272081);
        splitContainerVertical.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        splitContainerVertical.Panel1.Controls.Add(loggerTreeControl);
        splitContainerVertical.Panel1MinSize = 40;
        splitContainerVertical.Panel2.Controls.Add(splitContainerHorizontal);
        splitContainerVertical.Panel2MinSize = 60;
        splitContainerVertical.Size = new System.Drawing.Size(443, 333);
        splitContainerVertical.SplitterDistance = 148;
        splitContainerVertical.TabIndex = 4;
        splitContainerVertical.TabStop = false;
        splitContainerVertical.Text = StringDecoder.DecodeString(-449272066);
        splitContainerVertical.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(splitContainer1_SplitterMoved);
        // 
        // splitContainerHorizontal
        // 
        splitContainerHorizontal.Dock = System.Windows.Forms.DockStyle.Fill;
        splitContainerHorizontal.Location = new System.Drawing.Point(0, 0);
        splitContainerHorizontal.Name = StringDecoder.DecodeString(-449272112);
        splitContainerHorizontal.Orientation = System.Windows.Forms.Orientation.Horizontal;
        splitContainerHorizontal.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
        splitContainerHorizontal.Panel1.Controls.Add(logGrid);
        splitContainerHorizontal.Panel1MinSize = 60;
        splitContainerHorizontal.Panel2.Controls.Add(loggerDetailsControl);
        splitContainerHorizontal.Panel2MinSize = 20;
        splitContainerHorizontal.Size = new System.Drawing.Size(291, 333);
        splitContainerHorizontal.SplitterDistance = 196;
        splitContainerHorizontal.TabIndex = 3;
        splitContainerHorizontal.TabStop = false;
        splitContainerHorizontal.Text = StringDecoder.DecodeString(-449272066);
        splitContainerHorizontal.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(splitContainer2_SplitterMoved);
        // 
        // loggerTreeControl
        // 
        loggerTreeControl.Dock = System.Windows.Forms.DockStyle.Fill;
        loggerTreeControl.Location = new System.Drawing.Point(0, 0);
        loggerTreeControl.Name = StringDecoder.DecodeString(-449272155);
        loggerTreeControl.Size = new System.Drawing.Size(148, 333);
        loggerTreeControl.TabIndex = 0;
        // 
        // logGrid
        // 
        logGrid.Dock = System.Windows.Forms.DockStyle.Fill;
        logGrid.Location = new System.Drawing.Point(0, 0);
        logGrid.Name = StringDecoder.DecodeString(-449272140);
        logGrid.Size = new System.Drawing.Size(291, 196);
        logGrid.TabIndex = 1;
        // 
        // loggerDetailsControl
        // 
        loggerDetailsControl.BackColor = System.Drawing.SystemColors.Control;
        loggerDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
        loggerDetailsControl.Location = new System.Drawing.Point(0, 0);
        loggerDetailsControl.Name = StringDecoder.DecodeString(-449272182);
        loggerDetailsControl.Size = new System.Drawing.Size(291, 133);
        loggerDetailsControl.TabIndex = 2;
        // 
        // LogViewerForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(443, 333);
        Controls.Add(splitContainerVertical);
        Name = StringDecoder.DecodeString(-449272168);
        ShowInTaskbar = false;
        splitContainerVertical.Panel1.ResumeLayout(false);
        splitContainerVertical.Panel2.ResumeLayout(false);
        splitContainerVertical.ResumeLayout(false);
        splitContainerHorizontal.Panel1.ResumeLayout(false);
        splitContainerHorizontal.Panel2.ResumeLayout(false);
        splitContainerHorizontal.ResumeLayout(false);
        ResumeLayout(false);
    }
    #endregion
}
#endregion
