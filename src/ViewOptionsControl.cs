/*
 * Options page for the log view. The constructor copies the grid line, search marking, maximum
 * event count and font settings into its controls, and IOptionView.apply writes them back to
 * Settings.Default. The chosen font is held in mFont, which starts as ViewLogFont, until apply
 * stores it. reset does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener.Properties;

internal sealed partial class ViewOptionsControl : UserControl, IOptionView
{
    internal ViewOptionsControl()
    {
        InitializeComponent();

        // view font
        updateLabelFont();

        checkBoxShowGridLines.Checked = Settings.Default.ShowGridLines;
        checkBoxMarkSearch.Checked = Settings.Default.MarkSearchResults;
        // The range is set before Value because NumericUpDown throws when Value falls outside
        // Minimum..Maximum; a stored MaxEventsPerView outside 1000..500000 would fail here.
        numMaxEventsView.Minimum = numMaxEventsView.Increment = 1000;
        numMaxEventsView.Maximum = 500000;
        numMaxEventsView.Value = Settings.Default.MaxEventsPerView;
    }

    // events --------------------------------

    private void buttonSelectFont_Click(object sender, EventArgs e)
    {
        fontDialog.Font = mFont;
        if (DialogResult.OK == fontDialog.ShowDialog(this))
        {
            mFont = fontDialog.Font;
            updateLabelFont();
        }
    }

    void IOptionView.apply()
    {
        Settings.Default.ShowGridLines = checkBoxShowGridLines.Checked;
        Settings.Default.MarkSearchResults = checkBoxMarkSearch.Checked;
        // The decimal is cast to uint; the range above keeps it positive.
        Settings.Default.MaxEventsPerView = (uint)numMaxEventsView.Value;
        Settings.Default.ViewLogFont = mFont;
    }

    void IOptionView.reset() { }

    // helpers --------------------------------

    private void updateLabelFont()
    {
        // The preview keeps the font's family and style at a fixed 8-point size so the label fits,
        // while the text reports the real size.
        labelFontDisplay.Font = new Font(mFont.FontFamily, 8f, mFont.Style);
        labelFontDisplay.Text = string.Format(StringDecoder.DecodeString(-449268442), mFont.FontFamily.Name, mFont.Style, mFont.Size);
    }
}
