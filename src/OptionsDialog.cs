/*
 * Options dialog built on AppBase.OptionsForm with a three-node tree: General at the root, with
 * Colors and Filters beneath it. OnLoad fills the image list and the tree, then selects the node
 * named by the saved OptionsActiveNode. Each selection runs treeView_AfterSelect, which creates
 * the node's view only while its Tag is null and passes it to insertOrActivateView. The reset
 * button asks for confirmation, then resets both settings stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AppBase;
using bravelia.TraceListener.Properties;

internal sealed class OptionsDialog : AppBase.OptionsForm
{
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// OnLoad adds the images in the order the nodes' ImageIndex values expect: 0 tray icon, 1
    /// Colors, 2 CaseSensitive.
    /// </summary>
    private ImageList imageListTreeView;

    public OptionsDialog()
    {
        InitializeComponent();
        // This handler is subscribed before OnLoad runs, so the selections made there already
        // create the first view.
        treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // Redraw is suspended until EndUpdate while the nodes are added and expanded.
        treeView.BeginUpdate();

        // images
        imageListTreeView.Images.Add(UiText.getTrayIcon().ToBitmap());
        imageListTreeView.Images.Add(AppBase.Properties.Resources.Colors);
        imageListTreeView.Images.Add(AppBase.Properties.Resources.CaseSensitive);

        // create tree
        TreeNode nodeGen = new TreeNode(UiText.strGeneral());
        // Node names are the keys that treeView_AfterSelect switches on and that OptionsActiveNode
        // is matched against, so all three must stay in step.
        nodeGen.Name = "General";
        nodeGen.ImageIndex = nodeGen.SelectedImageIndex = 0;
        treeView.Nodes.Add(nodeGen);

        TreeNode nodeColors = new TreeNode(UiText.strColors());
        nodeColors.Name = "Colors";
        nodeColors.ImageIndex = nodeColors.SelectedImageIndex = 1;
        nodeGen.Nodes.Add(nodeColors);

        TreeNode nodeFilters = new TreeNode(UiText.strFilters());
        nodeFilters.Name = "Filters";
        nodeFilters.ImageIndex = nodeFilters.SelectedImageIndex = 2;
        nodeGen.Nodes.Add(nodeFilters);

        // initial selection
        treeView.SelectedNode = nodeGen; // set selected node deliberately, nodes not expanded

        // activate node
        if (!string.IsNullOrEmpty(AppBase.Properties.Settings.Default.OptionsActiveNode))
        {
            // The saved name is looked up under nodeGen with an ordinal, case-sensitive
            // comparison.
            treeView.SelectedNode = treeView.getNodeFromName(nodeGen, AppBase.Properties.Settings.Default.OptionsActiveNode, StringComparison.Ordinal);
        }
        else
        {
            treeView.SelectedNode = nodeGen;
        }

        // done
        treeView.ExpandAll();
        treeView.EndUpdate();
    }

    //-- events ------------------------------------------

    private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // Stays null for a node that already has a Tag or has an unknown name, and
        // insertOrActivateView then receives null.
        UserControl userControl = null;
        switch (e.Node.Name)
        {
            // general
            case "General":
                {
                    if (e.Node.Tag == null) // first time
                    {
                        userControl = new GeneralOptionsView();
                    }
                    break;
                }
            // appearance
            case "Colors":
                {
                    if (e.Node.Tag == null) // first time
                    {
                        userControl = new LogColorsView();
                    }
                    break;
                }
            // filters
            case "Filters":
                {
                    if (e.Node.Tag == null) // first time
                    {
                        userControl = new ViewOptionsControl();
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
        insertOrActivateView(e.Node, userControl);
    }

    private void buttonClicked(object sender, EventArgs e)
    {
        // Only the reset button does anything here; other buttons fall through.
        if ((AppBase.DialogForm.ButtonsType)((Button)sender).Tag == AppBase.DialogForm.ButtonsType.ResetButton)
        {
            if (System.Windows.Forms.DialogResult.Yes != MessageBox.Show(this, string.Format(AppBase.Properties.Resources.strQueryResetSettings, Application.ProductName), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                // DialogResult.None keeps the dialog open after the reset is declined.
                DialogResult = DialogResult.None;
                return;
            }

            // Both settings stores are reset and LastAppStart is set to a fixed value before
            // AppLauncher.InitializeSettings is called.
            AppBase.Properties.Settings.Default.Reset();
            Settings.Default.Reset();
            AppBase.Properties.Settings.Default.LastAppStart = new DateTime(2011, 1, 2);

            AppLauncher.InitializeSettings();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.imageListTreeView = new System.Windows.Forms.ImageList(this.components);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerV)).BeginInit();
        this.splitContainerV.Panel1.SuspendLayout();
        this.splitContainerV.SuspendLayout();
        this.SuspendLayout();
        // 
        // treeView
        // 
        this.treeView.ImageIndex = 0;
        this.treeView.ImageList = this.imageListTreeView;
        this.treeView.LineColor = System.Drawing.Color.Black;
        this.treeView.SelectedImageIndex = 0;
        this.treeView.Size = new System.Drawing.Size(122, 252);
        // 
        // splitContainerV
        // 
        this.splitContainerV.Size = new System.Drawing.Size(543, 279);
        // 
        // imageListTreeView
        // 
        this.imageListTreeView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListTreeView.ImageSize = new System.Drawing.Size(16, 16);
        this.imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // OptionsDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.ClientSize = new System.Drawing.Size(543, 332);
        this.MinimumSize = new System.Drawing.Size(559, 380);
        this.Name = StringDecoder.DecodeString(-449268411);
        this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 15);
        this.ButtonClicked += new System.EventHandler(this.buttonClicked);
        this.splitContainerV.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainerV)).EndInit();
        this.splitContainerV.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
