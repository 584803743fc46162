/*
 * Starts the viewer, runs the main window until it closes, and then saves the settings of both the
 * viewer and the base library. Settings without a plain default are filled in before the first
 * window is built.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using bravelia.TraceListener;
using Properties = bravelia.TraceListener.Properties;

/// <summary>
/// Starts the viewer.
/// </summary>
internal static class AppLauncher
{
    [STAThread]
    private static void Main()
    {
        // Registered before any window is created, so later loads can be served from the
        // assemblies embedded as manifest resources.
        EmbeddedAssemblyResolver.RegisterResourceResolver();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        InitializeSettings();
        Application.Run(new MainForm());
        // These saves run only after Run returns, that is, once the main window has closed.
        Properties.Settings.Default.Save();
        AppBase.Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Fills the settings that have no plain default, and stamps the start.
    /// </summary>
    internal static void InitializeSettings()
    {
        // A null value would break code that reads these settings, so each is replaced. For
        // example, the font becomes the generic monospace family at 9 points.
        if (Properties.Settings.Default.Colors == null) { Properties.Settings.Default.Colors = new ForeBackColorArray(); }
        if (Properties.Settings.Default.FindWhatList == null) { Properties.Settings.Default.FindWhatList = new StringCollection(); }
        if (Properties.Settings.Default.ViewLogFont == null) { Properties.Settings.Default.ViewLogFont = new Font(FontFamily.GenericMonospace, 9f); }
        AppBase.Properties.Settings.Default.LastAppStart = DateTime.Now;
    }
}
