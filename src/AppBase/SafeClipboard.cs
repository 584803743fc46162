using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace AppBase
{
    public static class SafeClipboard
    {
        private const int Attempts = 5;

        /// <summary>
        /// Clipboard.SetData, tried again after a short pause while another program holds the
        /// clipboard.
        /// </summary>
        public static void SetData(string format, object data)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Clipboard.SetData(format, data);
                    return;
                }
                catch (ExternalException) when (attempt < Attempts)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
