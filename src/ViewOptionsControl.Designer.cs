using System;
using System.ComponentModel;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener.Properties;

internal sealed partial class ViewOptionsControl
{
    private IContainer components = null;
    private System.Drawing.Font mFont = Settings.Default.ViewLogFont;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(ViewOptionsControl));
        System.Windows.Forms.Label labelViewFont = new System.Windows.Forms.Label();
        this.fontDialog = new System.Windows.Forms.FontDialog();
        this.labelFontDisplay = new System.Windows.Forms.Label();
        System.Windows.Forms.Button buttonSelectFont = new System.Windows.Forms.Button();
        this.checkBoxShowGridLines = new System.Windows.Forms.CheckBox();
        this.checkBoxMarkSearch = new System.Windows.Forms.CheckBox();
        this.numMaxEventsView = new AppBase.ExNumericUpDown();
        System.Windows.Forms.Label labelMaxEventsView = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.numMaxEventsView)).BeginInit();
        this.SuspendLayout();
        // 
        // labelViewFont
        // 
        resources.ApplyResources(labelViewFont, "labelViewFont");
        labelViewFont.Name = "labelViewFont";
        // 
        // buttonSelectFont
        // 
        resources.ApplyResources(buttonSelectFont, "buttonSelectFont");
        buttonSelectFont.Name = "buttonSelectFont";
        buttonSelectFont.UseVisualStyleBackColor = true;
        buttonSelectFont.Click += new System.EventHandler(this.buttonSelectFont_Click);
        // 
        // labelMaxEventsView
        // 
        resources.ApplyResources(labelMaxEventsView, "labelMaxEventsView");
        labelMaxEventsView.Name = "labelMaxEventsView";
        // 
        // fontDialog
        // 
        this.fontDialog.FontMustExist = true;
        this.fontDialog.MaxSize = 72;
        this.fontDialog.MinSize = 6;
        this.fontDialog.ShowEffects = false;
        // 
        // labelFontDisplay
        // 
        resources.ApplyResources(this.labelFontDisplay, "labelFontDisplay");
        this.labelFontDisplay.AutoEllipsis = true;
        this.labelFontDisplay.Name = "labelFontDisplay";
        // 
        // checkBoxShowGridLines
        // 
        resources.ApplyResources(this.checkBoxShowGridLines, "checkBoxShowGridLines");
        this.checkBoxShowGridLines.Name = "checkBoxShowGridLines";
        this.checkBoxShowGridLines.UseVisualStyleBackColor = true;
        // 
        // checkBoxMarkSearch
        // 
        resources.ApplyResources(this.checkBoxMarkSearch, "checkBoxMarkSearch");
        this.checkBoxMarkSearch.Checked = true;
        this.checkBoxMarkSearch.CheckState = System.Windows.Forms.CheckState.Checked;
        this.checkBoxMarkSearch.Name = "checkBoxMarkSearch";
        this.checkBoxMarkSearch.UseVisualStyleBackColor = true;
        // 
        // numMaxEventsView
        // 
        resources.ApplyResources(this.numMaxEventsView, "numMaxEventsView");
        this.numMaxEventsView.Maximum = new decimal(new int[] {
        1000000,
        0,
        0,
        0});
        this.numMaxEventsView.Name = "numMaxEventsView";
        this.numMaxEventsView.Value = new decimal(new int[] {
        500000,
        0,
        0,
        0});
        // 
        // ViewOptionsControl
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.numMaxEventsView);
        this.Controls.Add(labelMaxEventsView);
        this.Controls.Add(this.checkBoxMarkSearch);
        this.Controls.Add(this.checkBoxShowGridLines);
        this.Controls.Add(buttonSelectFont);
        this.Controls.Add(this.labelFontDisplay);
        this.Controls.Add(labelViewFont);
        this.Name = "GeneralView";
        ((System.ComponentModel.ISupportInitialize)(this.numMaxEventsView)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private FontDialog fontDialog;
    private Label labelFontDisplay;
    private CheckBox checkBoxShowGridLines;
    private CheckBox checkBoxMarkSearch;
    private ExNumericUpDown numMaxEventsView;
}
