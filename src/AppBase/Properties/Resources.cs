using System.Drawing;

namespace AppBase.Properties
{
    /// <summary>
    /// Images and texts of the base library. The images are blank placeholders.
    /// </summary>
    internal static class Resources
    {
        private static readonly Bitmap copy = new Bitmap(16, 16);
        private static readonly Bitmap colors = new Bitmap(16, 16);
        private static readonly Bitmap caseSensitive = new Bitmap(16, 16);
        private static readonly Bitmap message32Image = new Bitmap(32, 32);
        private static readonly Bitmap warning32Image = new Bitmap(32, 32);
        private static readonly Bitmap error32Image = new Bitmap(32, 32);

        internal static Bitmap Copy { get { return copy; } }

        internal static Bitmap Colors { get { return colors; } }

        internal static Bitmap CaseSensitive { get { return caseSensitive; } }

        internal static Bitmap message32 { get { return message32Image; } }

        internal static Bitmap warning32 { get { return warning32Image; } }

        internal static Bitmap error32 { get { return error32Image; } }

        internal static string strCopy { get { return "Copy"; } }

        internal static string strStatusReady { get { return "Ready"; } }

        /// <summary>
        /// Prefix of a link to a source file.
        /// </summary>
        internal static string strFileDoc { get { return "file://"; } }

        /// <summary>
        /// {0} is the product name.
        /// </summary>
        internal static string strQueryResetSettings { get { return "Reset all settings of {0} to their defaults?"; } }
    }
}
