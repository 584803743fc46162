/*
 * Options page for the text and background colours of the five log levels and of search results.
 * It edits a clone of Settings.Default.Colors and two local search colours. Each button opens a
 * ColorDialog, keeps the chosen colour and repaints that row's sample label. apply() copies the
 * edits back into Settings.Default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener;
using bravelia.TraceListener.Properties;

internal sealed class LogColorsView : UserControl, IOptionView
{
    /// <summary>
    /// Rows 0..4 are the levels debug..fatal; the last row is the search result.
    /// </summary>
    private static readonly string[] RowNames = { "Debug", "Info", "Warning", "Error", "Fatal", "Search result" };
    /// <summary>
    /// Index of the last row. Its colours live in the two search fields rather than in mColors.
    /// </summary>
    private const int SearchRow = 5;

    /// <summary>
    /// A clone, so edits stay local until apply() writes them.
    /// </summary>
    private readonly ForeBackColorArray mColors = (ForeBackColorArray)Settings.Default.Colors.Clone();
    private Color mSearchForeColor = Settings.Default.SearchResultForeColor;
    private Color mSearchBackColor = Settings.Default.SearchResultBackColor;
    private readonly Label[] mSamples = new Label[RowNames.Length];

    /// <summary>
    /// The level colours are written back only when edited here, so an unchanged copy does not
    /// overwrite the colours the dark theme option sets.
    /// </summary>
    private bool mColorsChanged;

    internal LogColorsView()
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Size = new Size(400, 250);

        for (int i = 0; i < RowNames.Length; i++)
        {
            // The closures below capture this copy. A C# for-loop variable is shared across
            // iterations, so capturing i would give every button the final value 6, which is out
            // of range.
            int row = i;
            // Rows are 29 px apart, with a 12 px gap before the search row. Row 2 gets y = 3 + 58
            // = 61, and row 5 gets 3 + 145 + 12 = 160.
            int y = 3 + row * 29 + (row == SearchRow ? 12 : 0);

            Label sample = new Label();
            sample.BorderStyle = BorderStyle.FixedSingle;
            sample.Location = new Point(3, y);
            sample.Size = new Size(120, 23);
            sample.Text = RowNames[row];
            sample.TextAlign = ContentAlignment.MiddleCenter;
            mSamples[row] = sample;

            Button buttonFore = new Button();
            buttonFore.Location = new Point(132, y);
            buttonFore.Size = new Size(100, 23);
            buttonFore.Text = "Text colour...";
            buttonFore.UseVisualStyleBackColor = true;
            buttonFore.Click += delegate { pickColor(row, true); };

            Button buttonBack = new Button();
            buttonBack.Location = new Point(238, y);
            buttonBack.Size = new Size(100, 23);
            buttonBack.Text = "Background...";
            buttonBack.UseVisualStyleBackColor = true;
            buttonBack.Click += delegate { pickColor(row, false); };

            Controls.Add(sample);
            Controls.Add(buttonFore);
            Controls.Add(buttonBack);
            // The sample starts with the current colours, and pickColor later reads its start
            // colour from here.
            updateSample(row);
        }
        Name = "LogColorsView";
        ResumeLayout(false);
    }

    void IOptionView.apply()
    {
        if (mColorsChanged)
        {
            // The copy is cloned again, so edits made on this page after apply do not reach the
            // stored object. Clearing the flag makes a later apply without edits leave Colors
            // alone.
            Settings.Default.Colors = (ForeBackColorArray)mColors.Clone();
            mColorsChanged = false;
        }
        // Both search colours are written on every apply, edited or not.
        Settings.Default.SearchResultForeColor = mSearchForeColor;
        Settings.Default.SearchResultBackColor = mSearchBackColor;
    }

    void IOptionView.reset() { }

    // helpers --------------------------------

    private void pickColor(int row, bool foreColor)
    {
        using (ColorDialog dialog = new ColorDialog())
        {
            // The dialog opens on the colour the sample now shows, which updateSample keeps in
            // line with the stored value.
            dialog.Color = foreColor ? mSamples[row].ForeColor : mSamples[row].BackColor;
            if (DialogResult.OK != dialog.ShowDialog(this))
            {
                // A cancelled dialog changes nothing and leaves mColorsChanged as it was.
                return;
            }
            if (row == SearchRow)
            {
                if (foreColor) { mSearchForeColor = dialog.Color; } else { mSearchBackColor = dialog.Color; }
            }
            else
            {
                // Rows 0 to 4 are passed straight through as the level index of the colour array.
                if (foreColor) { mColors.setForeColor(row, dialog.Color); } else { mColors.setBackColor(row, dialog.Color); }
                mColorsChanged = true;
            }
            updateSample(row);
        }
    }

    private void updateSample(int row)
    {
        // The search row reads the local fields and all other rows read the cloned array.
        mSamples[row].ForeColor = row == SearchRow ? mSearchForeColor : mColors.getForeColor(row);
        mSamples[row].BackColor = row == SearchRow ? mSearchBackColor : mColors.getBackColor(row);
    }
}
