using System;
using System.Windows.Forms;
using bravelia.TraceListener;

/// <summary>
/// The logger tree of a log window: a root that stands for all loggers, and one node per logger
/// name below it. Each logger node's FullPath is the tree's PathSeparator followed by the name.
/// </summary>
internal sealed class LoggerTreeView : UserControl
{
    internal TreeView treeView;
    internal CheckBox toggleButton;
    private LoggingEventList _loggingEvents;
    private TreeNode _root;

    internal LoggerTreeView()
    {
        toggleButton = new CheckBox();
        toggleButton.Dock = DockStyle.Top;
        toggleButton.Text = "Include loggers below";
        treeView = new TreeView();
        treeView.Dock = DockStyle.Fill;
        treeView.HideSelection = false;
        treeView.Sorted = true;
        treeView.PathSeparator = StringDecoder.DecodeString(-449272093);
        _root = treeView.Nodes.Add(string.Empty);
        Controls.Add(treeView);
        Controls.Add(toggleButton);
    }

    /// <summary>
    /// Raised when the toggle changes.
    /// </summary>
    internal void AddChangedHandler(EventHandler handler) { toggleButton.CheckedChanged += handler; }
    internal void RemoveChangedHandler(EventHandler handler) { toggleButton.CheckedChanged -= handler; }

    /// <summary>
    /// Lists the loggers of the list, and each new one as the list announces it.
    /// </summary>
    internal void LoadLoggers(LoggingEventList loggingEvents)
    {
        if (!IsHandleCreated) { CreateHandle(); }
        _loggingEvents = loggingEvents;
        _loggingEvents.AddHandler(OnNewLogger);
        treeView.BeginUpdate();
        foreach (string logger in _loggingEvents.GetContentDict())
        {
            AddLogger(logger);
        }
        _root.Expand();
        treeView.EndUpdate();
    }

    /// <summary>
    /// Selects the node whose FullPath is path.
    /// </summary>
    internal void SelectPath(string path)
    {
        if (_root.FullPath == path) { treeView.SelectedNode = _root; return; }
        foreach (TreeNode node in _root.Nodes)
        {
            if (node.FullPath == path) { treeView.SelectedNode = node; return; }
        }
    }

    private void AddLogger(string logger)
    {
        foreach (TreeNode node in _root.Nodes)
        {
            if (node.Text == logger) { return; }
        }
        _root.Nodes.Add(logger);
        _root.Expand();
    }

    // Called on a receiver thread.
    private void OnNewLogger(string logger)
    {
        if (IsHandleCreated && !IsDisposed)
        {
            BeginInvoke(new LogMessageHandler(AddLogger), logger);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _loggingEvents != null)
        {
            _loggingEvents.RemoveHandler(OnNewLogger);
        }
        base.Dispose(disposing);
    }
}
