/// <summary>
/// A user control that shows log entries in a virtual-mode grid and adds filtering, text search
/// with highlighting, clipboard copy and live tailing. LoadEntries binds a shared LoggingEventList
/// as the source and a caller-owned List&lt;LogEntry&gt; as the display list, then calls
/// RefreshRows. RefreshRows copies entries out of the source under its lock, drops the ones that
/// the list filter or a column filter rejects, and sets the grid's RowCount. Cell painting,
/// tooltips, menus and search all look up _logEntries by grid row index, so row i always shows
/// entry i. A 400 ms timer appends new entries while the source is listening. The settings
/// PropertyChanged event drives repaints, font changes and refilter passes, and Dispose unhooks it
/// again.
/// </summary>
internal sealed class LogViewer : System.Windows.Forms.UserControl
{
    internal LogViewer()
    {
        this.InitializeComponent();
        // The copy item gets its image here, not from the resources that InitializeComponent
        // applies.
        this.copyEntriesToClipboardToolStripMenuItem.Image = AppBase.Properties.Resources.Copy;
        // Escape in the grid turns off search highlighting (see LogGrid_KeyUp).
        this.LogGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LogGrid_KeyUp);
        // The grid gets the wheel; Ctrl+wheel changes the font in OnMouseWheel.
        this.LogGrid.MouseWheel += delegate (object sender, System.Windows.Forms.MouseEventArgs e) { this.OnMouseWheel(e); };
        // In virtual mode the grid holds no cell values, so each filtered column asks
        // miscColumn_PreferredWidthNeeded to size itself from the entries.
        for (int i = 0; i < this.LogGrid.Columns.Count; i++)
        {
            AppBase.FilteredTextBoxColumn column = this.LogGrid.Columns[i] as AppBase.FilteredTextBoxColumn;
            if (column != null)
            {
                column.PreferredWidthNeeded += new System.EventHandler<AppBase.FilteredTextBoxColumn.DataGridViewPreferredWidthArgs>(this.miscColumn_PreferredWidthNeeded);
            }
        }
        // Font and background start from the saved settings; later changes arrive through
        // Settings_PropertyChanged, which Dispose unhooks.
        this.LogGrid.Font = bravelia.TraceListener.Properties.Settings.Default.ViewLogFont;
        this.LogGrid.BackgroundColor = (bravelia.TraceListener.Properties.Settings.Default.DarkTheme ? System.Drawing.Color.Black : System.Drawing.SystemColors.Window);
        bravelia.TraceListener.Properties.Settings.Default.PropertyChanged += this.Settings_PropertyChanged;
    }

    /// <summary>
    /// Adds a handler without a lock. It reads the current delegate, combines it with the new one
    /// and swaps the result in only if the field still holds what was read. If another thread
    /// changed the field in between, CompareExchange returns the newer value and the loop retries
    /// with it.
    /// </summary>
    internal void AddRowActivatedHandler(System.EventHandler handler)
    {
        System.EventHandler current = this._rowActivated;
        System.EventHandler original;
        do
        {
            original = current;
            System.EventHandler value = (System.EventHandler)System.Delegate.Combine(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this._rowActivated, value, original);
        } while (current != original);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddRowActivatedHandler. Delegate.Remove of a handler that is
    /// not present leaves the value as it was. Removing the last handler sets the field to null,
    /// which copyContentsMenu_Click tests for.
    /// </summary>
    internal void RemoveRowActivatedHandler(System.EventHandler handler)
    {
        System.EventHandler current = this._rowActivated;
        System.EventHandler original;
        do
        {
            original = current;
            System.EventHandler value = (System.EventHandler)System.Delegate.Remove(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref this._rowActivated, value, original);
        } while (current != original);
    }

    /// <summary>
    /// Returns -1 before any search since LoadEntries. After a search it returns 0 or the total
    /// number of regex matches across all entries.
    /// </summary>
    internal int GetMatchCount()
    {
        return this._matchCount;
    }

    /// <summary>
    /// Ctrl+C is caught at command-key level, before the grid handles it, so it copies the selected
    /// entries in the entry format. Returning true marks the key as handled. Any other key goes on
    /// to the base class.
    /// </summary>
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message message, System.Windows.Forms.Keys keyData)
    {
        if (keyData == (System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control))
        {
            this.copyEntryMenu_Click(this, System.EventArgs.Empty);
            return true;
        }
        return base.ProcessCmdKey(ref message, keyData);
    }

    /// <summary>
    /// Must run before anything that touches _loggingEvents or _logEntries, because every handler
    /// here dereferences them. The list passed as logEntries becomes the display list that
    /// RefreshRows clears and refills.
    /// </summary>
    internal void LoadEntries(bravelia.TraceListener.LoggingEventList loggingEvents, System.Collections.Generic.List<LogEntry> logEntries)
    {
        this._loggingEvents = loggingEvents;
        this._logEntries = logEntries;
        // Any receiver type other than UDP, TCP or SYSLOG throws here. The two fields are already
        // assigned by then, but the grid is not touched yet.
        switch (this._loggingEvents.GetReceiverType())
        {
        case bravelia.TraceListener.ReceiverType.UDP:
        case bravelia.TraceListener.ReceiverType.TCP:
            // UDP/TCP and syslog keep separate column layouts; SaveColumnConfig must write the
            // same setting keys that are read here.
            AppBase.ExDataGridView.setColConf(this.senderColumn, bravelia.TraceListener.Properties.Settings.Default.colSenderConf);
            AppBase.ExDataGridView.setColConf(this.levelColumn, bravelia.TraceListener.Properties.Settings.Default.colLevelConf);
            AppBase.ExDataGridView.setColConf(this.timestampColumn, bravelia.TraceListener.Properties.Settings.Default.colTimestampConf);
            AppBase.ExDataGridView.setColConf(this.loggerColumn, bravelia.TraceListener.Properties.Settings.Default.colLoggerConf);
            AppBase.ExDataGridView.setColConf(this.threadColumn, bravelia.TraceListener.Properties.Settings.Default.colThreadConf);
            AppBase.ExDataGridView.setColConf(this.messageColumn, bravelia.TraceListener.Properties.Settings.Default.colMessageConf);
            AppBase.ExDataGridView.setColConf(this.locationColumn, bravelia.TraceListener.Properties.Settings.Default.colLocationConf);
            AppBase.ExDataGridView.setColConf(this.throwableColumn, bravelia.TraceListener.Properties.Settings.Default.colThrowableConf);
            AppBase.ExDataGridView.setColConf(this.ndcColumn, bravelia.TraceListener.Properties.Settings.Default.colNDCConf);
              break;
          case bravelia.TraceListener.ReceiverType.SYSLOG:
            AppBase.ExDataGridView.setColConf(this.senderColumn, bravelia.TraceListener.Properties.Settings.Default.colSLSenderConf);
            AppBase.ExDataGridView.setColConf(this.levelColumn, bravelia.TraceListener.Properties.Settings.Default.colSLLevelConf);
            AppBase.ExDataGridView.setColConf(this.timestampColumn, bravelia.TraceListener.Properties.Settings.Default.colSLTimestampConf);
            AppBase.ExDataGridView.setColConf(this.loggerColumn, bravelia.TraceListener.Properties.Settings.Default.colSLLoggerConf);
            AppBase.ExDataGridView.setColConf(this.threadColumn, bravelia.TraceListener.Properties.Settings.Default.colSLThreadConf);
            AppBase.ExDataGridView.setColConf(this.messageColumn, bravelia.TraceListener.Properties.Settings.Default.colSLMessageConf);
            AppBase.ExDataGridView.setColConf(this.locationColumn, bravelia.TraceListener.Properties.Settings.Default.colSLLocationConf);
            AppBase.ExDataGridView.setColConf(this.throwableColumn, bravelia.TraceListener.Properties.Settings.Default.colSLThrowableConf);
            AppBase.ExDataGridView.setColConf(this.ndcColumn, bravelia.TraceListener.Properties.Settings.Default.colSLNDCConf);
              break;
          default:
            throw new System.NotSupportedException(this._loggingEvents.GetReceiverType().ToString());
        }
        // Search state is reset so that no hit indexes from the previous list survive; a following
        // FindNext(true) with _findIndex -1 does a full search.
        this.LogGrid.ClearSelection();
        this._hitRows.Clear();
        this._matchCount = -1;
        this._findIndex = -1;
        // A full rebuild from row 0 fills the grid.
        this.RefreshRows(0);
        // The timer only tails a source that is still receiving; a closed source is shown once.
        if (this._loggingEvents.IsListening())
        {
            this.timer1.Start();
        }
    }

    /// <summary>
    /// Returns the total match count and selects one hit row. The hit list is rebuilt unless
    /// continueSearch is set and a hit is current. For example, with _hitRows [3, 7, 9] and
    /// _findIndex 2, a downward step goes to 3, wraps to 0 and selects row 3.
    /// </summary>
    internal int FindNext(bool continueSearch)
    {
        // Old selection is dropped and the grid is repainted so that highlight marks follow the
        // new state.
        this.LogGrid.ClearSelection();
        this.LogGrid.Invalidate();
        // With continueSearch set and a current hit, only step through the hits already found,
        // wrapping at either end; anything else rebuilds the hit list from scratch.
        if (continueSearch && this._findIndex != -1)
        {
            // FindSearchUp false moves to higher row indexes.
            if (!bravelia.TraceListener.Properties.Settings.Default.FindSearchUp)
            {
                    this._findIndex++;
                    if (this._findIndex >= this._hitRows.Count)
                    {
                        this._findIndex = 0;
                    }
            }
            else
            {
                    this._findIndex--;
                    if (this._findIndex < 0)
                    {
                        this._findIndex = this._hitRows.Count - 1;
                    }
            }
            // _hitRows holds display-list indexes, which equal grid row indexes.
            this.LogGrid.selectSingleRow(this._hitRows[this._findIndex]);
            return this._matchCount;
        }
        // Full search: every entry gets fresh matches or null, and _hitRows is refilled in
        // ascending row order.
        this._hitRows.Clear();
        this._findIndex = -1;
        this._matchCount = 0;
        // Locked on the source list, as RefreshRows and the timer are, so the entries are not
        // refilled while they are scanned.
        lock (this._loggingEvents)
        {
            // FindUse set means FindWhatList[0] is taken as a regular expression, and FindUseIndex
            // picks the mode; otherwise it is plain text.
            if (bravelia.TraceListener.Properties.Settings.Default.FindUse)
            {
                switch (bravelia.TraceListener.Properties.Settings.Default.FindUseIndex)
                {
                case 0:
                    try
                    {
                        // Match case off adds IgnoreCase; no CultureInvariant flag here, unlike
                        // the plain-text branch.
                        _findRegex = new System.Text.RegularExpressions.Regex(bravelia.TraceListener.Properties.Settings.Default.FindWhatList[0], bravelia.TraceListener.Properties.Settings.Default.FindMatchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }
                    catch (System.ArgumentException ex)
                    {
                        // A pattern that is no valid regular expression finds nothing.
                        System.Windows.Forms.MessageBox.Show(this, ex.Message, System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return 0;
                    }
                    for (int i = 0; i < this._logEntries.Count; i++)
                    {
                        LogEntry entry = this._logEntries[i];
                        System.Text.RegularExpressions.MatchCollection matchCollection;
                        if ((matchCollection = _findRegex.Matches(entry.message)).Count > 0)
                        {
                            // _matchCount counts every match, while _hitRows holds one index
                            // per entry. Two entries with 3 hits each give a count of 6 but only 2
                            // stops.
                            this._matchCount += matchCollection.Count;
                            // Stores this search's matches on the entry. Entries without a hit get
                            // null, so marks from an earlier search do not linger.
                            entry.SetMatches(matchCollection);
                            this._hitRows.Add(i);
                        }
                        else
                        {
                            entry.SetMatches(null);
                        }
                    }
                    break;
                // This mode builds the regex but scans no entries, so _hitRows stays empty
                // and the call returns 0.
                case 1:
                    _findRegex = new System.Text.RegularExpressions.Regex(bravelia.TraceListener.Properties.Settings.Default.FindWhatList[0]);
                    break;
                }
            }
            else
            {
                // Plain text always uses CultureInvariant; IgnoreCase is added when match case is
                // off.
                System.Text.RegularExpressions.RegexOptions options = bravelia.TraceListener.Properties.Settings.Default.FindMatchCase ? System.Text.RegularExpressions.RegexOptions.CultureInvariant : (System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // The search text is escaped so that characters such as '.' or '(' match
                // literally.
                string text = AppBase.Extensions.escapeRegExSearchString(bravelia.TraceListener.Properties.Settings.Default.FindWhatList[0]);
                // For whole-word search the lookarounds reject a hit next to a word character or
                // one of - . _ @ # / ' ’ :. Searching "log" matches in "a log here", but not in
                // "catalog" or "log.txt", because '.' is in the excluded set.
                _findRegex = new System.Text.RegularExpressions.Regex(bravelia.TraceListener.Properties.Settings.Default.FindMatchWholeWord ? string.Format("(?<![-._@#/'’:\\w]){0}(?![-._@#/'’:\\w])", text) : text, options);
                for (int j = 0; j < this._logEntries.Count; j++)
                {
                    LogEntry entry = this._logEntries[j];
                    System.Text.RegularExpressions.MatchCollection matchCollection = _findRegex.Matches(entry.message);
                    if (matchCollection.Count > 0)
                    {
                        this._matchCount += matchCollection.Count;
                        entry.SetMatches(matchCollection);
                        this._hitRows.Add(j);
                    }
                    else
                    {
                        entry.SetMatches(null);
                    }
                }
            }
            // _findIndex is set one step before the first stop so that the recursive
            // FindNext(true) lands on it. Searching down: Count-1, then ++ wraps to 0, the first
            // hit. Searching up: 0, then -- wraps to Count-1, the last hit.
            if (this._hitRows.Count > 0)
            {
                this._findIndex = (bravelia.TraceListener.Properties.Settings.Default.FindSearchUp ? 0 : (this._hitRows.Count - 1));
                // The flag is static, so it switches highlighting on in every LogViewer.
                LogViewer._highlightMatches = true;
                return this.FindNext(true);
            }
        }
        // Also the result when a mode finds no hits; _matchCount is 0 by then.
        return 0;
    }

    /// <summary>
    /// Ctrl+wheel changes the font by 1 point. It shrinks only while the size is above 6 and grows
    /// only while it is below 72, the same bounds as the font dialog. Only the setting is written
    /// here; the ViewLogFont case in Settings_PropertyChanged applies it to the grid.
    /// </summary>
    protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) > System.Windows.Forms.Keys.None)
        {
            if (e.Delta < 0 && this.LogGrid.Font.Size > 6f || e.Delta > 0 && this.LogGrid.Font.Size < 72f)
            {
                bravelia.TraceListener.Properties.Settings.Default.ViewLogFont = new System.Drawing.Font(this.LogGrid.Font.FontFamily, (e.Delta < 0) ? (this.LogGrid.Font.Size - 1f) : (this.LogGrid.Font.Size + 1f));
            }
        }
    }

    /// <summary>
    /// Enables the menu items for the current selection. Grid row indexes are used directly as
    /// indexes into _logEntries.
    /// </summary>
    private void entriesMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
        int firstRow = this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Selected);
        if (firstRow >= 0)
        {
            // A second selected row after the first means a multi-row selection, which disables
            // both single-entry actions.
            bool multipleSelected = -1 != this.LogGrid.Rows.GetNextRow(firstRow, System.Windows.Forms.DataGridViewElementStates.Selected);
            LogEntry entry = this._logEntries[firstRow];
            this.copyContentsToolStripMenuItem.Enabled = (!multipleSelected && !string.IsNullOrEmpty(entry.logger));
            // The file must exist at menu-open time; openInNppMenu_Click checks again when
            // clicked.
            this.openLogFileInNPPToolStripMenuItem.Enabled = (!multipleSelected && entry.location != null && !string.IsNullOrEmpty(entry.location.filePath) && System.IO.File.Exists(entry.location.filePath));
            this.copyEntriesToClipboardToolStripMenuItem.Text = AppBase.Properties.Resources.strCopy;
            this.copyEntriesToClipboardToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
            this.copyEntriesToClipboardToolStripMenuItem.Enabled = true;
            return;
        }
        // With no selection all three entry actions are disabled; the font item stays enabled.
        this.copyContentsToolStripMenuItem.Enabled     =
        this.openLogFileInNPPToolStripMenuItem.Enabled =
        this.copyEntriesToClipboardToolStripMenuItem.Enabled = false;
    }

    /// <summary>
    /// The dialog limits of 6 to 72 points match the wheel range in OnMouseWheel, and the result is
    /// applied through the ViewLogFont setting.
    /// </summary>
    private void viewFontMenu_Click(object sender, System.EventArgs e)
    {
        using (System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog())
        {
            fontDialog.Font = this.LogGrid.Font;
            fontDialog.MaxSize = 72;
            fontDialog.MinSize = 6;
            if (fontDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                bravelia.TraceListener.Properties.Settings.Default.ViewLogFont = fontDialog.Font;
            }
        }
    }

    /// <summary>
    /// Builds a header line for the receiver type, then one formatted line per selected row. Rows
    /// are walked with GetFirstRow/GetNextRow, so they come out in ascending row order, not
    /// selection order. With nothing selected only the header is copied, which can happen through
    /// Ctrl+C.
    /// </summary>
    private void copyEntryMenu_Click(object sender, System.EventArgs e)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        int selectedRowCount = this.LogGrid.SelectedRows.Count;
        switch (this._loggingEvents.GetReceiverType())
        {
        case bravelia.TraceListener.ReceiverType.UDP:
        case bravelia.TraceListener.ReceiverType.TCP:
            stringBuilder.AppendLine(UiText.GetEntryHeader());
                break;
              case bravelia.TraceListener.ReceiverType.SYSLOG:
            stringBuilder.AppendLine(UiText.GetSyslogEntryHeader());
                break;
              default:
                throw new System.NotSupportedException(string.Format("Not implemented for type {0}", this._loggingEvents.GetReceiverType()));
        }
        int row = -1;
        for (int i = 0; i < selectedRowCount; i++)
        {
            // The first pass finds the first selected row, and each later pass continues from the
            // previous row.
            row = ((i == 0) ? this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Selected) : this.LogGrid.Rows.GetNextRow(row, System.Windows.Forms.DataGridViewElementStates.Selected));
            LogEntry entrySafe = this._logEntries[row];
            stringBuilder.Append(entrySafe.FormatForClipboard(this._loggingEvents.GetReceiverType()));
            stringBuilder.AppendLine();
        }
        AppBase.SafeClipboard.SetData(System.Windows.Forms.DataFormats.StringFormat, stringBuilder.ToString());
    }

    /// <summary>
    /// Raises the row-activated handlers with the first selected row index, boxed as the sender,
    /// instead of a control. It does nothing if there is no handler or no selection.
    /// </summary>
    private void copyContentsMenu_Click(object sender, System.EventArgs e)
    {
        if (this._rowActivated == null)
        {
            return;
        }
        int firstRow = this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Selected);
        if (firstRow < 0)
        {
            return;
        }
        this._rowActivated(firstRow, System.EventArgs.Empty);
    }

    /// <summary>
    /// Opens the source file of the first selected entry at its line, or opens just the file when
    /// the editor is not found at PathToNPP.
    /// </summary>
    private void openInNppMenu_Click(object sender, System.EventArgs e)
    {
        int firstRow = this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Selected);
        if (firstRow < 0)
        {
            return;
        }
        string filePath = null;
        uint lineNumber;
        // Location data is read under the source lock, like the other entry accesses that can
        // overlap a refresh.
        lock (this._loggingEvents)
        {
            LogEntry entry = this._logEntries[firstRow];
            lineNumber = entry.location.lineNumber;
            filePath = entry.location.filePath;
        }
        if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
        {
            return;
        }
        // The executable path is the configured directory joined with the name from UiText.
        string path = System.IO.Path.Combine(bravelia.TraceListener.Properties.Settings.Default.PathToNPP, UiText.GetNotepadPlusPlusExe());
        if (System.IO.File.Exists(path))
        {
            string fileName     = string.Format("\"{0}\"", path);
            string arguments   = string.Format("-n{0} \"{1}\"", lineNumber, filePath);
            AppBase.Extensions.executeProcess(this, fileName, arguments, System.Diagnostics.ProcessWindowStyle.Normal);
            return;
        }
        // Fallback when the editor executable is missing: only the file path is passed.
        AppBase.Extensions.executeProcess(this, filePath);
    }

    /// <summary>
    /// Appends newly received entries, but only when the user is likely following the tail. Each
    /// early exit leaves the first-new index untouched, so a later tick picks up the same entries.
    /// </summary>
    private void timer1_Tick(object sender, System.EventArgs e)
    {
        if (-1 == this._loggingEvents.GetFirstNewIndex())
        {
            return;
        }
        // No main form, or a minimized one, means nothing is visible to update.
        System.Windows.Forms.Form mainForm = AppBase.Extensions.getParent<MainForm>(this);
        if (mainForm == null || mainForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
        {
            return;
        }
        System.Windows.Forms.Form logForm = AppBase.Extensions.getParent<LogViewerForm>(this);
        if (logForm != null && logForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
        {
            return;
        }
        // The view counts as near the end if the last shown row plus 10 reaches RowCount. For
        // example, with the first displayed row at 100 and 30 rows shown, the limit is 140; at
        // RowCount 200 the tick skips, and at RowCount 135 it refreshes.
        int displayedRowCount = this.LogGrid.RowCount;
        if (this.LogGrid.FirstDisplayedCell != null)
        {
            displayedRowCount = this.LogGrid.FirstDisplayedCell.RowIndex + this.LogGrid.DisplayedRowCount(true) + 10;
        }
        if (displayedRowCount < this.LogGrid.RowCount)
        {
            return;
        }
        // A pressed mouse button, such as during a drag-select or a scrollbar drag, defers the
        // update.
        if (System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
        {
            return;
        }
        // A zero timeout keeps the UI thread from waiting on the source's lock; the tick just
        // skips. Monitor is reentrant, so the lock inside RefreshRows succeeds while this one is
        // held.
        if (!System.Threading.Monitor.TryEnter(this._loggingEvents, 0))
        {
            return;
        }
        try
        {
            // The selection follows the tail only if there is no current cell or it is on the last
            // row, and the current column is kept.
            bool   moveSelection = this.LogGrid.CurrentCell == null;
            int colIndex     = 0;
            if (!moveSelection)
            {
                moveSelection = (this.LogGrid.CurrentCell.RowIndex == this.LogGrid.RowCount - 1);
                    colIndex      = this.LogGrid.CurrentCell.ColumnIndex;
            }
            // If the display list holds more entries than the source, the source has shrunk and a
            // full rebuild from 0 is done; otherwise only entries from the first new index are
            // appended.
            int surplus = this._logEntries.Count - this._loggingEvents.Count;
            this.RefreshRows((surplus > 0) ? 0 : this._loggingEvents.GetFirstNewIndex());
            if (moveSelection && this._logEntries.Count > 0)
            {
                // Makes the last row current and scrolls so the last rows fill the view; with 500
                // rows and 25 shown, row 475 becomes the first one displayed.
                this.LogGrid.CurrentCell                       = this.LogGrid.Rows[this.LogGrid.RowCount - 1].Cells[colIndex];
                this.LogGrid.FirstDisplayedScrollingColumnIndex = colIndex;
                this.LogGrid.FirstDisplayedScrollingRowIndex    = this.LogGrid.RowCount - this.LogGrid.DisplayedRowCount(true);
            }
        }
        catch (System.InvalidOperationException)
        {
        }
        finally
        {
            // Runs in finally, so new entries are marked as consumed even when an
            // InvalidOperationException cut the update short; then the lock is released.
            this._loggingEvents.ResetFirstNewIndex();
            System.Threading.Monitor.Exit(this._loggingEvents);
        }
    }

    /// <summary>
    /// Reacts to setting changes by name; the case labels must match the settings property names
    /// exactly.
    /// </summary>
    private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
        case "MinTraceLevelFilter":
            // The minimum level goes into the source list's own filter, which RemoveFiltered
            // applies, so the full rebuild shows the new set.
            this._loggingEvents.GetFilter().SetMinLevel(bravelia.TraceListener.Properties.Settings.Default.MinTraceLevelFilter);
            this.RefreshRows(0);
            break;
        case "DateTimeForm":
            this.LogGrid.Invalidate();
            // Timestamp text changes with the format, so the column is refitted to the displayed
            // cells.
            this.LogGrid.AutoResizeColumn(this.timestampColumn.Index, System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells);
            break;
        case "ShowGridLines":
        case "MarkSearchResults":
        case "Colors":
        case "SearchResultForeColor":
        case "SearchResultBackColor":
            this.LogGrid.Invalidate();
            break;
        case "ViewLogFont":
            // A null font is ignored and the grid keeps its current font.
            if (bravelia.TraceListener.Properties.Settings.Default.ViewLogFont == null)
            {
                return;
            }
            this.LogGrid.Font = bravelia.TraceListener.Properties.Settings.Default.ViewLogFont;
            // Column widths come from miscColumn_PreferredWidthNeeded, which has no entries to
            // measure in an empty grid.
            if (this.LogGrid.RowCount > 0)
            {
                this.LogGrid.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells);
            }
            break;
        case "DarkTheme":
            this.LogGrid.BackgroundColor = (bravelia.TraceListener.Properties.Settings.Default.DarkTheme ? System.Drawing.Color.Black : System.Drawing.SystemColors.Window);
            // Background and grid line colours switch together; the grid colour is used for the
            // grid lines drawn in viewDataGrid_CellPainting.
            this.LogGrid.GridColor       = (bravelia.TraceListener.Properties.Settings.Default.DarkTheme ? System.Windows.Forms.ControlPaint.Dark(System.Drawing.Color.DarkGray) : System.Drawing.Color.LightGray);
            break;
        }
    }

    /// <summary>
    /// fromRow 0 rebuilds the whole display list. Any other value appends the source entries from
    /// that index onward, on the assumption that the earlier ones are already shown. Only a full
    /// rebuild shows the status text and wait cursor and saves and restores the selection.
    /// </summary>
    internal void RefreshRows(int fromRow)
    {
    // The main form is looked up by the name "ViewerForm" among the open forms.
    MainForm form = System.Windows.Forms.Application.OpenForms["ViewerForm"] as MainForm;
    if (fromRow == 0)
    {
        form.SetStatusMessage("Populate list...");
        // Pumps messages so the status text is painted before the long rebuild starts.
        System.Windows.Forms.Application.DoEvents();
        form.Cursor = System.Windows.Forms.Cursors.WaitCursor;
    }
    try
    {
        LogEntry[] selectedLogEntries = null;
            int firstDisplayedRow               = -1;
            if (fromRow == 0)
            {
                this._findIndex = -1;
                this._hitRows.Clear();
                // The selection and the first displayed row are captured as entries before the
                // list is replaced, so they can be found again in the rebuilt list at new indexes.
                selectedLogEntries = this.LogGrid.getSelectedEntries<LogEntry>(this._logEntries, ref firstDisplayedRow);
            }
            LogEntry[] copyFrom;
            System.Collections.Generic.List<LogEntry>                 logEntries;
            // Only the copy runs under the source lock; filtering then works on the private copy.
            lock (this._loggingEvents)
            {
                if (fromRow == 0)
                {
                    copyFrom = new LogEntry[this._loggingEvents.Count];
                    this._loggingEvents.CopyTo(copyFrom);
                }
                else
                {
                    // For example, with 120 source entries and fromRow 100, the entries at indexes
                    // 100 to 119 are copied, 20 in all.
                    int count = this._loggingEvents.Count - fromRow;
                    copyFrom = new LogEntry[count];
                    this._loggingEvents.CopyTo(fromRow, copyFrom, 0, count);
                }
            }
            logEntries = new System.Collections.Generic.List<LogEntry>(copyFrom);
            // First the source list's own filter (for example the minimum level) drops entries,
            // then each column filter below does.
            this._loggingEvents.RemoveFiltered(logEntries);
            // A column index i is also the field number passed to GetField, so the column order in
            // InitializeComponent must match the entry's field order. Only columns with a non-null
            // Tag are checked.
            for (int i = 0; i < this.LogGrid.Columns.Count; i++)
            {
                AppBase.FilteredTextBoxColumn filteredTextBoxColumn = this.LogGrid.Columns[i] as AppBase.FilteredTextBoxColumn;
                if (filteredTextBoxColumn != null && filteredTextBoxColumn.Tag != null)
                {
                    // The loop walks backwards so that RemoveAt does not shift entries still to be
                    // checked.
                    for (int j = logEntries.Count - 1; j >= 0; j--)
                    {
                        LogEntry loggingEntry = logEntries[j];
                        string text = string.Empty;
                        loggingEntry.GetField(i, ref text);
                        if (filteredTextBoxColumn.isFiltered(text))
                        {
                            logEntries.RemoveAt(j);
                        }
                    }
                }
            }
            if (fromRow == 0)
            {
                // The rows go first: removing a selected row raises SelectionChanged, whose
                // handler reads the entry of that row.
                this.LogGrid.Rows.Clear();
                this._logEntries.Clear();
            }
            // On a partial refresh the new entries are appended after the existing ones, so their
            // row indexes follow on.
            this._logEntries.AddRange(logEntries);
            // RowCount alone defines how many virtual rows the grid asks to paint.
            this.LogGrid.RowCount = this._logEntries.Count;
            // selectedLogEntries is null on a partial refresh.
            this.LogGrid.setSelectedEntries<LogEntry>(selectedLogEntries, this._logEntries, firstDisplayedRow);
        }
        finally
        {
            // The status is reset even when the refresh throws. The cursor is reset only on a full
            // rebuild, because only a full rebuild set it.
            form.SetStatusMessage(AppBase.Properties.Resources.strStatusReady);
            if (fromRow == 0)
            {
            form.Cursor = System.Windows.Forms.Cursors.Default;
        }
        }
    }

    /// <summary>
    /// Writes the column layout back under the same setting keys that LoadEntries reads for the
    /// receiver type. Other receiver types write nothing.
    /// </summary>
    internal void SaveColumnConfig()
    {
        switch (this._loggingEvents.GetReceiverType())
        {
            case bravelia.TraceListener.ReceiverType.UDP:
            case bravelia.TraceListener.ReceiverType.TCP:
            bravelia.TraceListener.Properties.Settings.Default.colSenderConf      = AppBase.ExDataGridView.getColConf(this.senderColumn);
            bravelia.TraceListener.Properties.Settings.Default.colLevelConf       = AppBase.ExDataGridView.getColConf(this.levelColumn);
            bravelia.TraceListener.Properties.Settings.Default.colTimestampConf   = AppBase.ExDataGridView.getColConf(this.timestampColumn);
            bravelia.TraceListener.Properties.Settings.Default.colThreadConf      = AppBase.ExDataGridView.getColConf(this.threadColumn);
            bravelia.TraceListener.Properties.Settings.Default.colLoggerConf      = AppBase.ExDataGridView.getColConf(this.loggerColumn);
            bravelia.TraceListener.Properties.Settings.Default.colMessageConf     = AppBase.ExDataGridView.getColConf(this.messageColumn);
            bravelia.TraceListener.Properties.Settings.Default.colLocationConf    = AppBase.ExDataGridView.getColConf(this.locationColumn);
            bravelia.TraceListener.Properties.Settings.Default.colThrowableConf   = AppBase.ExDataGridView.getColConf(this.throwableColumn);
            bravelia.TraceListener.Properties.Settings.Default.colNDCConf         = AppBase.ExDataGridView.getColConf(this.ndcColumn);
                break;
              case bravelia.TraceListener.ReceiverType.SYSLOG:
            bravelia.TraceListener.Properties.Settings.Default.colSLSenderConf    = AppBase.ExDataGridView.getColConf(this.senderColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLLevelConf     = AppBase.ExDataGridView.getColConf(this.levelColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLTimestampConf = AppBase.ExDataGridView.getColConf(this.timestampColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLThreadConf    = AppBase.ExDataGridView.getColConf(this.threadColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLLoggerConf    = AppBase.ExDataGridView.getColConf(this.loggerColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLMessageConf   = AppBase.ExDataGridView.getColConf(this.messageColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLLocationConf  = AppBase.ExDataGridView.getColConf(this.locationColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLThrowableConf = AppBase.ExDataGridView.getColConf(this.throwableColumn);
            bravelia.TraceListener.Properties.Settings.Default.colSLNDCConf       = AppBase.ExDataGridView.getColConf(this.ndcColumn);
                break;
        }
    }

    /// <summary>
    /// Returns null when no row is selected.
    /// </summary>
    internal string GetSelectedLogger()
    {
        int firstRow = this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Selected);
        if (-1 == firstRow)
        {
            return null;
        }
        return this._logEntries[firstRow].logger;
    }

    /// <summary>
    /// A changed column filter needs a full rebuild, because entries it now rejects may already be
    /// displayed.
    /// </summary>
    private void viewDataGrid_FilterUpdate(object sender, System.EventArgs e)
    {
        this.RefreshRows(0);
    }

    /// <summary>
    /// Fills the filter choice list from the whole source list, not the display list, so values of
    /// entries already filtered out can still be chosen. Duplicate keys collapse into one choice.
    /// </summary>
    private void viewDataGrid_GetFilterContents(object sender, AppBase.FilterContentEventArgs e)
    {
        for (int i = 0; i < this._loggingEvents.Count; i++)
        {
            LogEntry entrySafe = this._loggingEvents[i];
            string text   = string.Empty;
            entrySafe.GetField(e.ColIndex, ref text);
            // A null field text ends the scan and keeps the choices collected so far.
            if (text == null)
            {
                return;
            }
            if (e.ColIndex == this.timestampColumn.Index)
            {
                // Timestamps are keyed by the timestamp value and the other columns by their text.
                e.FilterContents[entrySafe.timestamp] = text;
            }
            else
            {
                e.FilterContents[text] = text;
            }
        }
    }

    /// <summary>
    /// Draws every body cell itself: the level colours, an optional level icon, the text, the
    /// search highlights and the grid lines.
    /// </summary>
    private void viewDataGrid_CellPainting(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
    {
        // Header cells and rows outside the display list return before the try block, so the grid
        // paints them itself.
        if (e.RowIndex < 0 || e.RowIndex >= this._logEntries.Count || e.ColumnIndex < 0 || (e.State & System.Windows.Forms.DataGridViewElementStates.Displayed) == System.Windows.Forms.DataGridViewElementStates.None || (e.State & System.Windows.Forms.DataGridViewElementStates.Visible) == System.Windows.Forms.DataGridViewElementStates.None)
        {
            return;
        }
        try
        {
            // e.Handled is set in finally, so even when Colors is null and the method returns
            // here, the grid skips its own painting.
            bravelia.TraceListener.ForeBackColorArray colors = bravelia.TraceListener.Properties.Settings.Default.Colors;
            if (colors == null)
            {
                return;
            }
            System.Windows.Forms.DataGridView dataGridView = (System.Windows.Forms.DataGridView)sender;
            LogEntry entrySafe = this._logEntries[e.RowIndex];
            bool selected = (e.State & System.Windows.Forms.DataGridViewElementStates.Selected) > System.Windows.Forms.DataGridViewElementStates.None;
            // Selection swaps the level's colours, so an entry drawn black on white is drawn white
            // on black when selected. Colours are looked up by the numeric level.
            System.Drawing.Color backColor = selected ? colors.getForeColor((int)entrySafe.level) : colors.getBackColor((int)entrySafe.level);
            System.Drawing.Color foreColor = selected ? colors.getBackColor((int)entrySafe.level) : colors.getForeColor((int)entrySafe.level);
            using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(brush, e.CellBounds);
            }
            string text = string.Empty;
            entrySafe.GetDisplayText(e.ColumnIndex, ref text);
            System.Drawing.Image image = null;
            // Only the level column gets an icon, and only for the five levels listed; any other
            // level draws text only.
            if (e.ColumnIndex == this.levelColumn.Index)
            {
                switch (entrySafe.level)
                {
                case LogLevel.debug:
                    image = UiText.GetDebugImage();
                    break;
                case LogLevel.info:
                    image = AppBase.Properties.Resources.message32;
                    break;
                case LogLevel.warn:
                    image = AppBase.Properties.Resources.warning32;
                    break;
                case LogLevel.fatal:
                    image = AppBase.Properties.Resources.error32;
                    break;
                case LogLevel.error:
                    image = UiText.GetErrorImage();
                    break;
                }
            }
            // Empty text leaves just the filled background and grid lines.
            if (!string.IsNullOrEmpty(text))
            {
                System.Drawing.Rectangle cellBounds = e.CellBounds;
                    System.Drawing.Rectangle iconBounds = cellBounds;
                    if (image != null)
                    {
                        // The icon is a square with the cell's height. In an 18 px high, 100 px
                        // wide cell, the icon takes 18 px and the text starts 20 px in with 80 px
                        // left.
                        iconBounds.Width = iconBounds.Height;
                        e.Graphics.DrawImage(image, iconBounds, new System.Drawing.Rectangle(System.Drawing.Point.Empty, image.Size), System.Drawing.GraphicsUnit.Pixel);
                        cellBounds.Offset(iconBounds.Width + 2, 0);
                        cellBounds.Width -= iconBounds.Width + 2;
                    }
                    System.Windows.Forms.TextRenderer.DrawText(e.Graphics, text, dataGridView.Font, cellBounds, foreColor, backColor, LogViewer.TextFlags);
                    // Hits are marked only in the message column of rows that the last search put
                    // in _hitRows, while highlighting is on and MarkSearchResults is set.
                    if (LogViewer._highlightMatches && bravelia.TraceListener.Properties.Settings.Default.MarkSearchResults && e.ColumnIndex == this.messageColumn.Index && bravelia.TraceListener.Properties.Settings.Default.FindWhatList != null && bravelia.TraceListener.Properties.Settings.Default.FindWhatList.Count > 0 && this._hitRows.Contains(e.RowIndex))
                {
                    // Marks come from a case-insensitive substring search of FindWhatList[0], not
                    // from _findRegex, so they ignore the regex, whole-word and match-case
                    // options.
                    string searchText = bravelia.TraceListener.Properties.Settings.Default.FindWhatList[0].ToLower();
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        string lowerText = text.ToLower();
                        // The two colours are swapped for selected rows, and the brush and text
                        // colours below swap them back. So a hit is always drawn in
                        // SearchResultForeColor on SearchResultBackColor, whether the row is
                        // selected or not.
                        System.Drawing.Color color3  = selected ? bravelia.TraceListener.Properties.Settings.Default.SearchResultBackColor : bravelia.TraceListener.Properties.Settings.Default.SearchResultForeColor;
                        System.Drawing.Color color4  = selected ? bravelia.TraceListener.Properties.Settings.Default.SearchResultForeColor : bravelia.TraceListener.Properties.Settings.Default.SearchResultBackColor;
                        int hitIndex = 0;
                        int searchFrom = 0;
                        // The next search starts one character after the last hit, so overlapping
                        // hits are found: "aa" in "aaa" is marked at 0 and at 1.
                        while (-1 != (hitIndex = lowerText.IndexOf(searchText, searchFrom)))
                        {
                            string textBefore = text.Substring(0, hitIndex);
                            // The width of the text before the hit gives the hit's x offset inside
                            // the text rectangle.
                            System.Drawing.Size size   = System.Windows.Forms.TextRenderer.MeasureText(e.Graphics, textBefore, dataGridView.Font, cellBounds.Size, LogViewer.TextFlags);
                            System.Drawing.Rectangle rectangle = cellBounds;
                            rectangle.Offset(size.Width, 0);
                            rectangle.Width -= size.Width;
                            string hitText = text.Substring(hitIndex, searchText.Length);
                            // Mono's TextRenderer leaves the back colour unpainted, so the hit's background is
                            // filled first.
                            using (System.Drawing.Brush hitBrush = new System.Drawing.SolidBrush(selected ? color3 : color4))
                            {
                                e.Graphics.FillRectangle(hitBrush, rectangle.X, cellBounds.Y, System.Windows.Forms.TextRenderer.MeasureText(e.Graphics, hitText, dataGridView.Font, rectangle.Size, LogViewer.TextFlags).Width, cellBounds.Height);
                            }
                            System.Windows.Forms.TextRenderer.DrawText(e.Graphics, hitText, dataGridView.Font, rectangle, selected ? color4 : color3, selected ? color3 : color4, LogViewer.TextFlags);
                            searchFrom = hitIndex + 1;
                        }
                    }
                }
            }
            // The grid's own painting is suppressed, so grid lines are drawn by hand along the
            // bottom and right edges, 1 px inside the cell.
            if (bravelia.TraceListener.Properties.Settings.Default.ShowGridLines)
            {
                using (System.Drawing.Pen pen = new System.Drawing.Pen(dataGridView.GridColor))
                {
                    e.Graphics.DrawLine(pen, new System.Drawing.Point(e.CellBounds.Left, e.CellBounds.Bottom - 1), new System.Drawing.Point(e.CellBounds.Right - 1, e.CellBounds.Bottom - 1));
                    e.Graphics.DrawLine(pen, new System.Drawing.Point(e.CellBounds.Right - 1, e.CellBounds.Top), new System.Drawing.Point(e.CellBounds.Right - 1, e.CellBounds.Bottom - 1));
                }
            }
        }
        finally
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Gives a cell a tooltip when its text is multi-line or too wide for the column. The switch
    /// maps column indexes 0 to 8 to entry fields in the column order used in InitializeComponent.
    /// </summary>
    private void viewDataGrid_CellToolTipTextNeeded(object sender, System.Windows.Forms.DataGridViewCellToolTipTextNeededEventArgs e)
    {
        if (e.RowIndex < 0 || e.RowIndex >= this._logEntries.Count || e.ColumnIndex < 0 || e.ColumnIndex > this.ndcColumn.Index)
        {
            return;
        }
        System.Windows.Forms.DataGridView dataGridView = (System.Windows.Forms.DataGridView)sender;
        LogEntry entrySafe = this._logEntries[e.RowIndex];
        string text = null;
        switch (e.ColumnIndex)
        {
        case 0:
            text = entrySafe.host;
            break;
        case 1:
            text = entrySafe.level.ToString();
            break;
        case 2:
            text = entrySafe.FormatTimestamp();
            break;
        case 3:
            text = entrySafe.logger;
            break;
        case 4:
            text = entrySafe.thread;
            break;
        case 5:
            text = entrySafe.message;
            break;
        case 6:
            text = ((entrySafe.location != null) ? entrySafe.location.ToString() : string.Empty);
            break;
        case 7:
            text = entrySafe.stacktrace;
            break;
        case 8:
            text = entrySafe.data;
            break;
        }
        // Null text clears the tooltip. Text containing CR or LF is always shown, because
        // single-line cell drawing shows only part of it.
        if (text == null || -1 != text.IndexOfAny(new char[]
        {
            '\r',
            '\n'
        }))
        {
            e.ToolTipText = text;
            return;
        }
        System.Drawing.Size size   = System.Windows.Forms.TextRenderer.MeasureText(text, dataGridView.Font);
        int width = dataGridView.Columns[e.ColumnIndex].Width;
        if (e.ColumnIndex == this.levelColumn.Index)
        {
            // The level column, where the icon is drawn, loses the width of the image less 2 px
            // before the comparison.
            width -= UiText.GetMessage16Image().Width - 2;
        }
        // Single-line text gets a tooltip only if it would be cut off; for example, a 250 px text
        // in a 200 px column gets one.
        if (size.Width > width)
        {
            e.ToolTipText = text;
        }
    }

    /// <summary>
    /// Measures the widest display text in a column for auto-sizing. The DisplayedCells modes
    /// measure only displayed rows; every other mode measures all entries.
    /// </summary>
    private void miscColumn_PreferredWidthNeeded(object sender, AppBase.FilteredTextBoxColumn.DataGridViewPreferredWidthArgs e)
    {
        int lastRow = this._logEntries.Count - 1;
        int firstRow = 0;
        switch (e.Mode)
        {
        case System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader:
        case System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells:
            firstRow = this.LogGrid.Rows.GetFirstRow(System.Windows.Forms.DataGridViewElementStates.Displayed);
            lastRow = this.LogGrid.Rows.GetLastRow(System.Windows.Forms.DataGridViewElementStates.Displayed);
            break;
        }
        System.Drawing.Size maxSize = System.Drawing.Size.Empty;
        // With no rows (lastRow -1) e.Width is left unchanged.
        if (lastRow >= 0)
        {
            for (int i = lastRow; i >= firstRow; i--)
            {
                LogEntry entrySafe = this._logEntries[i];
                string   text  = string.Empty;
                entrySafe.GetDisplayText(e.ColumnIndex, ref text);
                System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(text, this.LogGrid.Font);
                if (size.Width > maxSize.Width)
                {
                    maxSize.Width = size.Width;
                }
            }
            // The level column adds the row height for the square icon that
            // viewDataGrid_CellPainting draws to the left of the text.
            e.Width = ((e.ColumnIndex == this.levelColumn.Index) ? (maxSize.Width + this.LogGrid.RowTemplate.Height) : maxSize.Width);
        }
    }

    /// <summary>
    /// Row height follows the header height. The rows are dropped and RowCount is rebuilt because a
    /// changed RowTemplate only applies to rows created afterwards.
    /// </summary>
    private void viewDataGrid_ColumnHeadersHeightChanged(object sender, System.EventArgs e)
    {
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        this.LogGrid.Rows.Clear();
        this.LogGrid.RowCount = 0;
        this.LogGrid.RowTemplate.Height = this.LogGrid.ColumnHeadersHeight;
        this.LogGrid.RowCount = this._logEntries.Count;
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Escape switches highlighting off in every viewer, since the flag is static; the next
    /// FindNext with hits switches it on again.
    /// </summary>
    private void LogGrid_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        if (e.KeyData == System.Windows.Forms.Keys.Escape)
        {
            LogViewer._highlightMatches = false;
              e.Handled  = true;
            this.LogGrid.Invalidate();
        }
    }

    /// <summary>
    /// Settings.Default outlives this control, so its PropertyChanged handler is removed here;
    /// while subscribed, the settings object keeps the control reachable.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            bravelia.TraceListener.Properties.Settings.Default.PropertyChanged -= this.Settings_PropertyChanged;
        }
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the context menu, the 400 ms timer and the virtual-mode grid, and wires the grid and
    /// menu events to the handlers above. The order of the column AddRange fixes the column indexes
    /// 0 to 8 that GetField, the tooltip switch and the filters rely on. The container owns the
    /// timer and the menu, and Dispose releases it.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripSeparator     toolStripSeparator;
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(LogViewer));
            System.Windows.Forms.ContextMenuStrip       contextMenuStrip;
            System.Windows.Forms.DataGridViewCellStyle   dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.copyEntriesToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewLogFontToolStripMenuItem    = new System.Windows.Forms.ToolStripMenuItem();
            this.copyContentsToolStripMenuItem   = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogFileInNPPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1                          = new System.Windows.Forms.Timer(this.components);
            this.LogGrid           = new AppBase.VirtualDataGridView();
            this.senderColumn           = new AppBase.FilteredTextBoxColumn();
            this.levelColumn            = new AppBase.FilteredTextBoxColumn();
            this.timestampColumn        = new AppBase.FilteredTextBoxColumn();
            this.loggerColumn           = new AppBase.FilteredTextBoxColumn();
            this.threadColumn           = new AppBase.FilteredTextBoxColumn();
            this.messageColumn          = new AppBase.FilteredTextBoxColumn();
            this.locationColumn         = new AppBase.FilteredTextBoxColumn();
            this.throwableColumn        = new AppBase.FilteredTextBoxColumn();
            this.ndcColumn              = new AppBase.FilteredTextBoxColumn();
            toolStripSeparator          = new System.Windows.Forms.ToolStripSeparator();
            contextMenuStrip            = new System.Windows.Forms.ContextMenuStrip(this.components);
            contextMenuStrip.SuspendLayout();
            this.LogGrid.BeginInit();
            base.SuspendLayout();
            componentResourceManager.ApplyResources(toolStripSeparator, "toolStripSeparator1");
            toolStripSeparator.Name = "toolStripSeparator1";
            componentResourceManager.ApplyResources(contextMenuStrip, "entriesMenu");
            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
            this.viewLogFontToolStripMenuItem,
            this.copyContentsToolStripMenuItem,
            toolStripSeparator,
            this.openLogFileInNPPToolStripMenuItem,
            this.copyEntriesToClipboardToolStripMenuItem
            });
            contextMenuStrip.Name = "entriesMenu";
            contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.entriesMenu_Opening);
            componentResourceManager.ApplyResources(this.viewLogFontToolStripMenuItem, "viewLogFontToolStripMenuItem");
            this.viewLogFontToolStripMenuItem.Name = "viewLogFontToolStripMenuItem";
            this.viewLogFontToolStripMenuItem.Click += new System.EventHandler(this.viewFontMenu_Click);
            this.copyEntriesToClipboardToolStripMenuItem.Name = "copyEntriesToClipboardToolStripMenuItem";
            this.copyEntriesToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyEntryMenu_Click);
            componentResourceManager.ApplyResources(this.copyContentsToolStripMenuItem, "copyContentsToolStripMenuItem");
            this.copyContentsToolStripMenuItem.Name = "copyContentsToolStripMenuItem";
            this.copyContentsToolStripMenuItem.Click += new System.EventHandler(this.copyContentsMenu_Click);
            componentResourceManager.ApplyResources(this.openLogFileInNPPToolStripMenuItem, "openLogFileInNPPToolStripMenuItem");
            this.openLogFileInNPPToolStripMenuItem.Name = "openLogFileInNPPToolStripMenuItem";
            this.openLogFileInNPPToolStripMenuItem.Click += new System.EventHandler(this.openInNppMenu_Click);
            this.timer1.Interval = 400;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            componentResourceManager.ApplyResources(this.LogGrid, "viewDataGrid");
            this.LogGrid.AllowUserToAddRows = false;
            this.LogGrid.AllowUserToDeleteRows = false;
            this.LogGrid.AllowUserToOrderColumns = true;
            this.LogGrid.AllowUserToResizeRows = false;
            this.LogGrid.AutoSizeModeOnDividerClick = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.LogGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.LogGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.LogGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LogGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[]
            {
            this.senderColumn,
            this.levelColumn,
            this.timestampColumn,
            this.loggerColumn,
            this.threadColumn,
            this.messageColumn,
            this.locationColumn,
            this.throwableColumn,
            this.ndcColumn
            });
            this.LogGrid.ContextMenuStrip = contextMenuStrip;
            this.LogGrid.EnableHeadersVisualStyles = false;
            this.LogGrid.GridColor = System.Drawing.SystemColors.ControlLight;
            this.LogGrid.Name = "viewDataGrid";
            this.LogGrid.ReadOnly = true;
            this.LogGrid.RowHeadersVisible = false;
            this.LogGrid.RowTemplate.Height = 18;
            this.LogGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.LogGrid.ShowCellErrors = false;
            this.LogGrid.ShowEditingIcon = false;
            this.LogGrid.ShowRowErrors = false;
            this.LogGrid.StandardTab = true;
            this.LogGrid.VirtualMode = true;
            this.LogGrid.GetFilterContents += new System.EventHandler<AppBase.FilterContentEventArgs>(this.viewDataGrid_GetFilterContents);
            this.LogGrid.FilterUpdate += new System.EventHandler(this.viewDataGrid_FilterUpdate);
            this.LogGrid.ColumnHeadersHeightChanged += new System.EventHandler(this.viewDataGrid_ColumnHeadersHeightChanged);
            this.LogGrid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.viewDataGrid_CellPainting);
            this.LogGrid.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.viewDataGrid_CellToolTipTextNeeded);
            this.senderColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.senderColumn, "senderColumn");
            this.senderColumn.Name = "senderColumn";
            this.senderColumn.ReadOnly = true;
            this.senderColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.senderColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.levelColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.levelColumn, "levelColumn");
            this.levelColumn.Name = "levelColumn";
            this.levelColumn.ReadOnly = true;
            this.levelColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.levelColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.timestampColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.timestampColumn, "timestampColumn");
            this.timestampColumn.Name = "timestampColumn";
            this.timestampColumn.ReadOnly = true;
            this.timestampColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.timestampColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.loggerColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.loggerColumn, "loggerColumn");
            this.loggerColumn.Name = "loggerColumn";
            this.loggerColumn.ReadOnly = true;
            this.loggerColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.loggerColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            dataGridViewCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.threadColumn.DefaultCellStyle = dataGridViewCellStyle;
            this.threadColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.threadColumn, "threadColumn");
            this.threadColumn.Name = "threadColumn";
            this.threadColumn.ReadOnly = true;
            this.threadColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.threadColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.messageColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.messageColumn, "messageColumn");
            this.messageColumn.Name = "messageColumn";
            this.messageColumn.ReadOnly = true;
            this.messageColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.messageColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.locationColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.locationColumn, "locationColumn");
            this.locationColumn.Name = "locationColumn";
            this.locationColumn.ReadOnly = true;
            this.locationColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.locationColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.throwableColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.throwableColumn, "throwableColumn");
            this.throwableColumn.Name = "throwableColumn";
            this.throwableColumn.ReadOnly = true;
            this.throwableColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.throwableColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.ndcColumn.DefaultHeaderCellType = typeof(AppBase.FilteredHeaderCell);
            componentResourceManager.ApplyResources(this.ndcColumn, "ndcColumn");
            this.ndcColumn.Name = "ndcColumn";
            this.ndcColumn.ReadOnly = true;
            this.ndcColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ndcColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.LogGrid);
            base.Name = "LoggerTabPage";
            contextMenuStrip.ResumeLayout(false);
            this.LogGrid.EndInit();
            base.ResumeLayout(false);
        }

    /// <summary>
    /// Static, so it is shared by every LogViewer; FindNext sets it when a search has hits and
    /// Escape clears it.
    /// </summary>
    private static bool _highlightMatches;

    /// <summary>
    /// Static, so it holds the most recent regex built by any viewer.
    /// </summary>
    private static System.Text.RegularExpressions.Regex _findRegex;

    /// <summary>
    /// Source of all entries, and the lock object for every lock and Monitor call in this class.
    /// </summary>
    private bravelia.TraceListener.LoggingEventList _loggingEvents;

    /// <summary>
    /// Display list: row i of the grid shows element i. It is owned by the caller of LoadEntries
    /// and refilled by RefreshRows.
    /// </summary>
    private System.Collections.Generic.List<LogEntry> _logEntries;

    /// <summary>
    /// Changed only through the compare-and-swap loops; it is invoked with a boxed row index as the
    /// sender.
    /// </summary>
    private System.EventHandler _rowActivated;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.ToolStripMenuItem viewLogFontToolStripMenuItem;

    /// <summary>
    /// Ticks every 400 ms once LoadEntries starts it for a listening source.
    /// </summary>
    private System.Windows.Forms.Timer timer1;

    private System.Windows.Forms.ToolStripMenuItem openLogFileInNPPToolStripMenuItem;

    private System.Windows.Forms.ToolStripMenuItem copyContentsToolStripMenuItem;

    private System.Windows.Forms.ToolStripMenuItem copyEntriesToClipboardToolStripMenuItem;

    internal AppBase.VirtualDataGridView LogGrid;

    private AppBase.FilteredTextBoxColumn senderColumn;

    private AppBase.FilteredTextBoxColumn levelColumn;

    private AppBase.FilteredTextBoxColumn timestampColumn;

    private AppBase.FilteredTextBoxColumn loggerColumn;

    private AppBase.FilteredTextBoxColumn threadColumn;

    private AppBase.FilteredTextBoxColumn messageColumn;

    private AppBase.FilteredTextBoxColumn locationColumn;

    private AppBase.FilteredTextBoxColumn throwableColumn;

    private AppBase.FilteredTextBoxColumn ndcColumn;

    /// <summary>
    /// Used for both drawing and measuring the cell text, so measured hit offsets line up with the
    /// drawn text.
    /// </summary>
    internal static System.Windows.Forms.TextFormatFlags TextFlags  =
        System.Windows.Forms.TextFormatFlags.EndEllipsis | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.NoPadding;

    /// <summary>
    /// Position within _hitRows of the selected hit; -1 means no current hit.
    /// </summary>
    private int _findIndex = -1;

    /// <summary>
    /// Display-list row indexes of entries with matches, in ascending order. A full refresh clears
    /// it because the indexes change.
    /// </summary>
    private readonly System.Collections.Generic.List<int> _hitRows = new System.Collections.Generic.List<int>();

    /// <summary>
    /// Total regex matches of the last search, or -1 before any search since LoadEntries.
    /// </summary>
    private int _matchCount = -1;

}
