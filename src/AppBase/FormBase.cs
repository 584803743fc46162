using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Base of all forms of the application.
    /// </summary>
    public class FormBase : Form
    {
        /// <summary>
        /// Set while an MDI child window is being created or disposed.
        /// </summary>
        public static bool CreatingOrDisposeMDIChild { get; set; }
    }

    /// <summary>
    /// Base of the MDI child windows.
    /// </summary>
    public class MDIChildForm : FormBase
    {
    }
}
