using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AppBase
{
    public static class Extensions
    {
        /// <summary>
        /// Returns a pattern that matches text literally.
        /// </summary>
        public static string escapeRegExSearchString(string text)
        {
            return Regex.Escape(text);
        }

        /// <summary>
        /// Starts the program file or opens the file (or URL) with its associated program.
        /// </summary>
        public static void executeProcess(Control owner, string file)
        {
            executeProcess(owner, file, null, ProcessWindowStyle.Normal);
        }

        /// <summary>
        /// Starts file with arguments. file may be wrapped in double quotes. A failure is shown to
        /// the user.
        /// </summary>
        public static void executeProcess(Control owner, string file, string arguments, ProcessWindowStyle windowStyle)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(file.Trim().Trim('"'));
                startInfo.Arguments = arguments ?? string.Empty;
                startInfo.WindowStyle = windowStyle;
                startInfo.UseShellExecute = true;
                using (Process.Start(startInfo))
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, string.Format("{0}\n\n{1}", file, ex.Message), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of control that is a T, or null.
        /// </summary>
        public static T getParent<T>(Control control) where T : Control
        {
            for (Control parent = control == null ? null : control.Parent; parent != null; parent = parent.Parent)
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
