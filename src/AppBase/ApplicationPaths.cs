using System;
using System.Windows.Forms;

namespace AppBase
{
    public static class ApplicationPaths
    {
        /// <summary>
        /// A new save dialog that starts in the user's documents folder.
        /// </summary>
        public static SaveFileDialog getSaveFileDlg()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return dialog;
        }
    }
}
