/*
 * Options page for the general settings. The constructor builds the controls and fills them from
 * Settings.Default, and apply() writes them back. Changing the theme also replaces the level
 * colour array, and reset() does nothing. Nothing is written to disk here, because the settings
 * are saved when the program exits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener;
using bravelia.TraceListener.Properties;

internal sealed class GeneralOptionsView : UserControl, IOptionView
{
    /// <summary>
    /// Enum values in the order GetValues returns them. Combo item i is added from
    /// mDateTimeForms[i], so the combo index maps straight back to the value in apply().
    /// </summary>
    private readonly DateTimeForm[] mDateTimeForms = (DateTimeForm[])Enum.GetValues(typeof(DateTimeForm));
    private readonly ComboBox comboBoxDateTimeForm = new ComboBox();
    private readonly CheckBox checkBoxDarkTheme = new CheckBox();
    private readonly TextBox textBoxPathToNPP = new TextBox();
    private readonly Button buttonBrowseNPP = new Button();
    private readonly CheckBox checkBoxAskSaving = new CheckBox();

    internal GeneralOptionsView()
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Size = new Size(400, 250);

        Label labelDateTimeForm = new Label();
        labelDateTimeForm.AutoSize = true;
        labelDateTimeForm.Location = new Point(3, 11);
        labelDateTimeForm.Text = "Date/time format:";

        comboBoxDateTimeForm.DropDownStyle = ComboBoxStyle.DropDownList;
        comboBoxDateTimeForm.Location = new Point(110, 8);
        comboBoxDateTimeForm.Size = new Size(200, 21);
        foreach (DateTimeForm form in mDateTimeForms)
        {
            // The item shows the DescriptionAttribute text when the enum field has one, and the
            // field name otherwise.
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(DateTimeForm).GetField(form.ToString()), typeof(DescriptionAttribute));
            comboBoxDateTimeForm.Items.Add(description != null ? description.Description : form.ToString());
        }
        // IndexOf gives -1 when the stored value is not in the array, and Math.Max then falls back
        // to the first entry.
        comboBoxDateTimeForm.SelectedIndex = Math.Max(0, Array.IndexOf(mDateTimeForms, Settings.Default.DateTimeForm));

        checkBoxDarkTheme.AutoSize = true;
        checkBoxDarkTheme.Location = new Point(6, 40);
        checkBoxDarkTheme.Text = "Dark theme";
        checkBoxDarkTheme.Checked = Settings.Default.DarkTheme;

        Label labelPathToNPP = new Label();
        labelPathToNPP.AutoSize = true;
        labelPathToNPP.Location = new Point(3, 74);
        labelPathToNPP.Text = "Notepad++ folder:";

        textBoxPathToNPP.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        textBoxPathToNPP.Location = new Point(110, 71);
        textBoxPathToNPP.Size = new Size(245, 20);
        textBoxPathToNPP.Text = Settings.Default.PathToNPP;

        buttonBrowseNPP.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        buttonBrowseNPP.Location = new Point(361, 69);
        buttonBrowseNPP.Size = new Size(30, 23);
        buttonBrowseNPP.Text = "...";
        buttonBrowseNPP.UseVisualStyleBackColor = true;
        buttonBrowseNPP.Click += new EventHandler(buttonBrowseNPP_Click);

        checkBoxAskSaving.AutoSize = true;
        checkBoxAskSaving.Location = new Point(6, 104);
        checkBoxAskSaving.Text = "Ask to save receiver logs on close";
        checkBoxAskSaving.Checked = Settings.Default.Ask4SavingReceiverLogs;

        Controls.Add(labelDateTimeForm);
        Controls.Add(comboBoxDateTimeForm);
        Controls.Add(checkBoxDarkTheme);
        Controls.Add(labelPathToNPP);
        Controls.Add(textBoxPathToNPP);
        Controls.Add(buttonBrowseNPP);
        Controls.Add(checkBoxAskSaving);
        Name = "GeneralOptionsView";
        ResumeLayout(false);
        PerformLayout();
    }

    // events --------------------------------

    private void buttonBrowseNPP_Click(object sender, EventArgs e)
    {
        using (FolderBrowserDialog dialog = new FolderBrowserDialog())
        {
            // The dialog starts at the folder now typed. Cancelling leaves the text box unchanged.
            dialog.SelectedPath = textBoxPathToNPP.Text;
            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                textBoxPathToNPP.Text = dialog.SelectedPath;
            }
        }
    }

    void IOptionView.apply()
    {
        // The constructor always sets an index of 0 or more, and the list style allows no free
        // text, so the index falls inside mDateTimeForms.
        Settings.Default.DateTimeForm = mDateTimeForms[comboBoxDateTimeForm.SelectedIndex];
        // Colors are replaced only when the theme flag actually changes. An apply with the theme
        // unchanged therefore keeps the colours edited on the colour page, which also writes
        // Colors only after its own edits.
        if (Settings.Default.DarkTheme != checkBoxDarkTheme.Checked)
        {
            Settings.Default.DarkTheme = checkBoxDarkTheme.Checked;
            Settings.Default.Colors = checkBoxDarkTheme.Checked
                ? new ForeBackColorArray(ForeBackColorArray.mDarkForeColors, ForeBackColorArray.mDarkBackColors)
                : new ForeBackColorArray();
        }
        // The path is stored as typed, without any check that the folder exists.
        Settings.Default.PathToNPP = textBoxPathToNPP.Text;
        Settings.Default.Ask4SavingReceiverLogs = checkBoxAskSaving.Checked;
    }

    void IOptionView.reset() { }
}
