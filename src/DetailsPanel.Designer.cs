using AppBase;

partial class DetailsPanel
{
    private System.ComponentModel.IContainer components = null;

    #region Component Designer generated code


    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.richTextBoxDetails = new AppBase.ExRichTextbox();
        this.SuspendLayout();
        // 
        // richTextBoxDetails
        // 
        this.richTextBoxDetails.BackColor = System.Drawing.SystemColors.Window;
        this.richTextBoxDetails.Dock = System.Windows.Forms.DockStyle.Fill;
        this.richTextBoxDetails.Location = new System.Drawing.Point(0, 0);
        this.richTextBoxDetails.Name = "richTextBoxDetails";
        this.richTextBoxDetails.ReadOnly = true;
        this.richTextBoxDetails.Size = new System.Drawing.Size(379, 211);
        this.richTextBoxDetails.TabIndex = 2;
        this.richTextBoxDetails.Text = "";
        this.richTextBoxDetails.WordWrap = false;
        this.richTextBoxDetails.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBoxDetails_LinkClicked);
        // 
        // DetailsPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.Control;
        this.Controls.Add(this.richTextBoxDetails);
        this.Name = "MessageView";
        this.Size = new System.Drawing.Size(379, 211);
        this.ResumeLayout(false);
    }
    #endregion

    private ExRichTextbox richTextBoxDetails;

}
