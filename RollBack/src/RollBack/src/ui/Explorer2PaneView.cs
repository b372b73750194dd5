/*
 * Hosts a folder tree and a file list side by side in a split container, and keeps the list in
 * step with the tree. setExplorerData hands one ExplorerData object to both panes and then
 * rebuilds the tree. Tree clicks and arrow or F5 key releases all end in refreshRightPanel. That
 * method turns the chosen node's tree path into a path relative to RootDisplayNodePath and asks
 * the right pane to list it, reading the shared data directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using System.IO;
using Drawing = System.Drawing;
using RollBack.src.log;

namespace RollBack.src.ui
{
    public class Explorer2PaneView : UserControl
    {
        /// <summary>
        /// Shared with both child panes; it stays null until setExplorerData receives a non-null
        /// value.
        /// </summary>
        private ExplorerView.ExplorerData m_explorerData;

        public Explorer2PaneView()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        /// <summary>
        /// A null argument is ignored. The right pane gets the data first so its checkbox mode is
        /// set. The left pane gets it before RefreshRootNode, which builds nothing while its data
        /// is null. A level of 2 opens and selects the root's first child, which is then listed on
        /// the right.
        /// </summary>
        public void setExplorerData(ExplorerView.ExplorerData data)
        {
            if (data != null)
            {
                m_explorerData = data;
                m_rightPanel.setExplorerData(m_explorerData);
                m_leftPanel.m_explorerViewData = m_explorerData;
                TreeNode rootTreeNode = m_leftPanel.RefreshRootNode(2);
                if (rootTreeNode != null)
                    refreshRightPanel(rootTreeNode, false);
            }
        }

        private void leftPanelKeyHandler(Object sender, KeyEventArgs e)
        {
            // Attached to KeyUp, so the tree has already moved its selection when the node is
            // read. Every reload from here is forced.
            if (e.KeyCode == Keys.F5 || e.KeyCode == Keys.Right || e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                TreeNode curr = m_leftPanel.getSelectedNode();
                if (curr != null)
                {
                    refreshNode(curr, true);
                }
            }
        }

        /// <summary>
        /// The right pane is emptied in every case, but refilled only when the node has no children
        /// yet or force is set. IO errors are only logged; any other failure is also shown to the
        /// user.
        /// </summary>
        private void refreshNode(TreeNode curr, bool force)
        {
            using (new BusyCursor(this))
            {
                // Emptied first, as expandNode also does before it fills the list again.
                m_rightPanel.ClearItems();
                string fullpath = curr.FullPath;
                try
                {
                    if (curr.Nodes.Count == 0 || force)
                    {
                        m_leftPanel.expandNode(curr, force);
                        refreshRightPanel(curr, force);
                    }
                }
                catch (IOException ioe)
                {
                    log.Warn("Error populating " + fullpath, ioe);
                }
                catch (Exception e)
                {
                    log.Warn("Error refreshing directory.", e);
                    AppUI.ShowException("Error reading dir <" + fullpath + ">", e);
                }
            }
        }

        /// <summary>
        /// The root display node itself is never listed. checkAll is true when the node's state
        /// image shows it checked. The root prefix is cut only from a longer path: with a
        /// RootDisplayNodePath of length 4, "Root\Docs" becomes "\Docs".
        /// </summary>
        private void refreshRightPanel(TreeNode curr, bool force)
        {
            if (curr != null && m_explorerData.RootDisplayNodePath != null
                && !curr.Text.Equals(m_explorerData.RootDisplayNode))
            {
                bool checkAll = (curr.StateImageIndex == (int)ThreeStateTreeView.CheckState.Checked);
                string fullpath = curr.FullPath;
                if (fullpath.Length > m_explorerData.RootDisplayNodePath.Length)
                {
                    fullpath = fullpath.Substring(m_explorerData.RootDisplayNodePath.Length);
                }
                m_rightPanel.expandNode(fullpath, checkAll, force);
            }
        }

        /// <summary>
        /// Expanding first also selects the clicked node, so getSelectedNode returns it.
        /// onMouseClick runs before the refresh, so a checkbox toggle is already seen in checkAll.
        /// </summary>
        private void treeNodeClickEventHandler(Object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                try
                {
                    bool force = false;
                    m_leftPanel.expandNode(e.Node, force);
                    m_leftPanel.onMouseClick(sender, e);
                    TreeNode curr = m_leftPanel.getSelectedNode();
                    refreshRightPanel(curr, force);
                }
                catch (IOException ioe)
                {
                    AppUI.ShowMessage(ioe.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree to the given depth and lists the node it ends on, if one was reached.
        /// </summary>
        internal void RefreshRootNode(int level)
        {
            TreeNode rootTreeNode = m_leftPanel.RefreshRootNode(level);
            if (rootTreeNode != null)
            {
                refreshRightPanel(rootTreeNode, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            topPanel = new Panel();
            splitContainer1 = new SplitContainer();
            m_leftPanel = new ExplorerLeftPanel();
            m_rightPanel = new ExplorerRightPanel();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel
            // 
            topPanel.BorderStyle = BorderStyle.FixedSingle;
            topPanel.Dock = DockStyle.Fill;
            topPanel.Location = new Drawing.Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Drawing.Size(200, 100);
            topPanel.TabIndex = 0;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Drawing.Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(m_leftPanel);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(m_rightPanel);
            splitContainer1.Size = new Drawing.Size(572, 429);
            splitContainer1.SplitterDistance = 190;
            splitContainer1.TabIndex = 0;
            // 
            // driveLister
            // 
            m_leftPanel.Dock = DockStyle.Fill;
            m_leftPanel.Location = new Drawing.Point(0, 0);
            m_leftPanel.Name = "driveLister";
            m_leftPanel.Size = new Drawing.Size(190, 429);
            m_leftPanel.TabIndex = 0;
            m_leftPanel.AddTreeViewDelegate(leftPanelAfterSelect);
            m_leftPanel.addKeyEventHandler(leftPanelKeyHandler);
            m_leftPanel.addMouseDownHandler(treeNodeClickEventHandler);
            // 
            // m_fileList
            // 
            m_rightPanel.AllowDrop = true;
            m_rightPanel.Dock = DockStyle.Fill;
            m_rightPanel.Location = new Drawing.Point(0, 0);
            m_rightPanel.Name = "m_fileList";
            m_rightPanel.Size = new Drawing.Size(378, 429);
            m_rightPanel.TabIndex = 0;
            // 
            // DriveAndFilePanel
            // 
            AutoScaleDimensions = new Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainer1);
            Name = "DriveAndFilePanel";
            Size = new Drawing.Size(572, 429);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Shows the selected path in the status bar, without the RootDisplayNodePath prefix when
        /// the path is longer than it.
        /// </summary>
        public void leftPanelAfterSelect(Object sender, TreeViewEventArgs e)
        {
            TreeNode curr = m_leftPanel.getSelectedNode();
            if (curr != null)
            {
                string fullpath = curr.FullPath;
                string rootNode = m_leftPanel.m_explorerViewData.RootDisplayNodePath;
                if (rootNode != null && fullpath.Length > rootNode.Length)
                {
                    fullpath = fullpath.Remove(0, m_leftPanel.m_explorerViewData.RootDisplayNodePath.Length);
                }
                AppUI.showStatusMessage(fullpath);
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(Explorer2PaneView));
        private IContainer components;
        private SplitContainer splitContainer1;
        private Panel topPanel;
        public ExplorerRightPanel m_rightPanel;
        public ExplorerLeftPanel m_leftPanel;
    }
}
