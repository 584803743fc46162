using System;
using System.Drawing;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Modal dialog with OK, Cancel and Reset buttons at the bottom. A click on a button raises
    /// ButtonClicked while the dialog is closing; a handler keeps the dialog open by setting
    /// DialogResult to DialogResult.None.
    /// </summary>
    public class DialogForm : FormBase
    {
        public enum ButtonsType { OKButton, CancelButton, ResetButton }

        /// <summary>
        /// Raised with the clicked Button as sender; the button's Tag is its ButtonsType.
        /// </summary>
        public event EventHandler ButtonClicked;

        private Panel panelButtons;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonReset;
        private Button clickedButton;

        public DialogForm()
        {
            panelButtons = new Panel();
            buttonOK = createButton(ButtonsType.OKButton, "OK", DialogResult.OK);
            buttonCancel = createButton(ButtonsType.CancelButton, "Cancel", DialogResult.Cancel);
            buttonReset = createButton(ButtonsType.ResetButton, "Reset", DialogResult.OK);
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // panelButtons
            // 
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(300, 38);
            panelButtons.TabIndex = 100;
            buttonReset.Location = new Point(12, 8);
            buttonReset.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            buttonReset.TabIndex = 2;
            buttonOK.Location = new Point(132, 8);
            buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonOK.TabIndex = 0;
            buttonCancel.Location = new Point(213, 8);
            buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonCancel.TabIndex = 1;
            panelButtons.Controls.Add(buttonOK);
            panelButtons.Controls.Add(buttonCancel);
            panelButtons.Controls.Add(buttonReset);
            // 
            // DialogForm
            // 
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(panelButtons);
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// The button that closed the dialog, null while open or when closed otherwise.
        /// </summary>
        protected ButtonsType? ClosedBy { get; private set; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A button sets the DialogResult before its click handlers run, and Mono closes the
            // dialog right away, so ButtonClicked is raised from here; a handler that sets
            // DialogResult.None keeps the dialog open.
            Button button = clickedButton;
            clickedButton = null;
            if (button != null)
            {
                ButtonClicked?.Invoke(button, EventArgs.Empty);
                if (DialogResult == DialogResult.None)
                {
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
            ClosedBy = (!e.Cancel && button != null) ? (ButtonsType?)button.Tag : null;
        }

        private Button createButton(ButtonsType type, string text, DialogResult result)
        {
            DialogButton button = new DialogButton();
            button.Name = "button" + type;
            button.Size = new Size(75, 23);
            button.Tag = type;
            button.Text = text;
            button.DialogResult = result;
            button.UseVisualStyleBackColor = true;
            return button;
        }

        private sealed class DialogButton : Button
        {
            protected override void OnClick(EventArgs e)
            {
                DialogForm form = FindForm() as DialogForm;
                if (form != null)
                {
                    form.clickedButton = this;
                }
                base.OnClick(e);
            }
        }
    }
}
