using System;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// RichTextBox that shows URLs as links and raises LinkClicked for them.
    /// </summary>
    public class ExRichTextbox : RichTextBox
    {
        private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        public ExRichTextbox()
        {
            DetectUrls = true;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Mono detects only www, http, https and ftp links; a click on a file link is
            // reported here instead.
            if (!isMono || e.Button != MouseButtons.Left || TextLength == 0)
            {
                return;
            }
            string text = Text;
            int start = Math.Min(GetCharIndexFromPosition(e.Location), text.Length - 1);
            if (start < 0 || char.IsWhiteSpace(text[start]))
            {
                return;
            }
            int end = start;
            while (start > 0 && !char.IsWhiteSpace(text[start - 1]))
            {
                start--;
            }
            while (end < text.Length && !char.IsWhiteSpace(text[end]))
            {
                end++;
            }
            string link = text.Substring(start, end - start);
            if (link.StartsWith(Properties.Resources.strFileDoc, StringComparison.OrdinalIgnoreCase))
            {
                OnLinkClicked(new LinkClickedEventArgs(link));
            }
        }
    }
}
