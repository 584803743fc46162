using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Options dialog: a tree of pages on the left, the selected page on the right. Each page is a
    /// UserControl kept in its node's Tag. Closing with OK applies all pages created and saves the
    /// settings.
    /// </summary>
    public class OptionsForm : DialogForm
    {
        protected internal ExTreeView treeView;
        protected internal SplitContainer splitContainerV;
        private bool shown;

        public OptionsForm()
        {
            treeView = new ExTreeView();
            splitContainerV = new SplitContainer();
            ((ISupportInitialize)splitContainerV).BeginInit();
            splitContainerV.Panel1.SuspendLayout();
            splitContainerV.SuspendLayout();
            SuspendLayout();
            // 
            // treeView
            // 
            treeView.Dock = DockStyle.Fill;
            treeView.HideSelection = false;
            treeView.Name = "treeView";
            treeView.TabIndex = 0;
            treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);
            // 
            // splitContainerV
            // 
            splitContainerV.Dock = DockStyle.Fill;
            splitContainerV.FixedPanel = FixedPanel.Panel1;
            splitContainerV.Name = "splitContainerV";
            splitContainerV.Panel1.Controls.Add(treeView);
            splitContainerV.Size = new Size(543, 279);
            splitContainerV.SplitterDistance = 125;
            splitContainerV.TabIndex = 0;
            // 
            // OptionsForm
            // 
            Controls.Add(splitContainerV);
            // docked last, so it fills the space the button panel leaves
            splitContainerV.BringToFront();
            splitContainerV.Panel1.ResumeLayout(false);
            ((ISupportInitialize)splitContainerV).EndInit();
            splitContainerV.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Shows the page of node. A non-null userControl is the node's new page: it is kept in
        /// node.Tag and added to the right panel. All other pages are hidden.
        /// </summary>
        protected void insertOrActivateView(TreeNode node, UserControl userControl)
        {
            if (node == null)
            {
                return;
            }
            if (userControl != null)
            {
                node.Tag = userControl;
                userControl.Dock = DockStyle.Fill;
                splitContainerV.Panel2.Controls.Add(userControl);
            }
            foreach (Control page in splitContainerV.Panel2.Controls)
            {
                page.Visible = ReferenceEquals(page, node.Tag);
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // raised after OnLoad, where the tree is built, has returned (.NET raises Shown only
            // later through the message queue)
            base.OnVisibleChanged(e);
            if (Visible)
            {
                shown = true;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (ClosedBy == ButtonsType.OKButton)
            {
                foreach (IOptionView page in getPages(treeView.Nodes))
                {
                    page.apply();
                }
            }
            else if (ClosedBy == ButtonsType.ResetButton)
            {
                // The settings are the defaults now. The pages are told, not applied: apply() would
                // write their old values back.
                foreach (IOptionView page in getPages(treeView.Nodes))
                {
                    page.reset();
                }
            }
            else
            {
                return;
            }
            bravelia.TraceListener.Properties.Settings.Default.Save();
            AppBase.Properties.Settings.Default.Save();
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selections made while the dialog builds its tree are not the user's choice and would
            // overwrite the node to reopen on before it is read.
            if (shown && e.Node != null)
            {
                AppBase.Properties.Settings.Default.OptionsActiveNode = e.Node.Name;
            }
        }

        private static IEnumerable<IOptionView> getPages(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                IOptionView page = node.Tag as IOptionView;
                if (page != null)
                {
                    yield return page;
                }
                foreach (IOptionView child in getPages(node.Nodes))
                {
                    yield return child;
                }
            }
        }
    }
}
