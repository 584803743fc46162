using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Settings = bravelia.TraceListener.Properties.Settings;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs test code on one UI thread that holds the program's main window, as the program runs.
/// </summary>
internal static class Ui
{
    private static MainForm _mainForm;

    /// <summary>
    /// Starts the UI thread with the main window, once. (Not a static constructor: the UI thread
    /// sets this class's fields, which would wait for a running static constructor.)
    /// </summary>
    private static void Start()
    {
        if (_mainForm != null) { return; }
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread thread = new Thread(delegate ()
        {
            Settings.Default.Reset();
            AppLauncher.InitializeSettings();
            Settings.Default.Ask4SavingReceiverLogs = false;
            // An exception in an event handler fails the test instead of opening Mono's dialog.
            Application.ThreadException += delegate (object sender, ThreadExceptionEventArgs e) { _dialogError = e.Exception; };
            _mainForm = new MainForm();
            _mainForm.Show();
            ready.Set();
            Application.Run(_mainForm);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.WaitOne();
    }

    /// <summary>
    /// Runs test on the UI thread and closes the windows it left open.
    /// </summary>
    internal static void Run(Action<MainForm> test)
    {
        Start();
        Exception error = null;
        _mainForm.Invoke(new MethodInvoker(delegate
        {
            try { test(_mainForm); }
            catch (Exception e) { error = e; }
            foreach (Form child in _mainForm.MdiChildren) { child.Close(); }
        }));
        if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
        CheckDialogs();
    }

    /// <summary>
    /// Pumps the UI thread's messages until condition holds; fails after ten seconds.
    /// </summary>
    internal static void WaitFor(Func<bool> condition)
    {
        DateTime until = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.Now > until) { throw new TimeoutException(); }
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    internal static void Pump(int milliseconds)
    {
        DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
        WaitFor(delegate { return DateTime.Now > until; });
    }

    internal static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
    {
        foreach (Control child in root.Controls)
        {
            T found = child as T;
            if (found == null || (match != null && !match(found))) { found = Find<T>(child, match); }
            if (found != null) { return found; }
        }
        return null;
    }

    /// <summary>
    /// Runs act on the next modal dialog of type T once it shows; a failing act closes it and
    /// fails the test when the dialog has returned.
    /// </summary>
    internal static void OnDialog<T>(Action<T> act) where T : Form
    {
        _mainForm.BeginInvoke(new MethodInvoker(delegate
        {
            T dialog = null;
            WaitFor(delegate { dialog = Application.OpenForms.OfType<T>().LastOrDefault(f => f != _mainForm && f.Visible); return dialog != null; });
            try { act(dialog); }
            catch (Exception e)
            {
                _dialogError = e;
                if (dialog != null) { dialog.Close(); }
            }
        }));
    }

    private static Exception _dialogError;

    /// <summary>
    /// Fails with the error of a dialog's act, if any.
    /// </summary>
    internal static void CheckDialogs()
    {
        Exception error = _dialogError;
        _dialogError = null;
        if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
    }

    /// <summary>
    /// A new empty folder.
    /// </summary>
    internal static string TempDir()
    {
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        return dir;
    }

    internal static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    internal static void SendUdp(int port, string text)
    {
        using (UdpClient client = new UdpClient())
        {
            byte[] bytes = Encoding.Default.GetBytes(text);
            client.Send(bytes, bytes.Length, "127.0.0.1", port);
        }
    }

    /// <summary>
    /// One event in the program's XML schema.
    /// </summary>
    internal static string Event(string logger, string level, string message, long timestamp = 1765668612000, string inner = "")
    {
        return string.Format("<log4j:event loggertype=\"{0}\" timestamp=\"{1}\" loglevel=\"{2}\" processid=\"1234\"><log4j:message><![CDATA[{3}]]></log4j:message>{4}</log4j:event>",
            logger, timestamp, level, message, inner);
    }

    /// <summary>
    /// The entries the window's grid shows, row by row.
    /// </summary>
    internal static List<LogEntry> Shown(LogViewerForm form)
    {
        return (List<LogEntry>)typeof(LogViewerForm).GetField("_logEventList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
    }
}
