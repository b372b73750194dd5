/*
 * Shows the folder tree of an explorer view and serves as a drag source and drop target. Its nodes
 * come from the m_leftData part of the ExplorerData held in m_explorerViewData. RefreshRootNode
 * rebuilds everything from one root node, and expandNode fills one node's children; both pass each
 * filled node through updateParentAndChildren. Dragging a node below the root sends its on-disk
 * path as text. Drops are accepted only when m_allowDrop is set and the text was written by
 * another control's ItemDrag handler.
 */
using System;
using System.Text;
using System.Windows.Forms;
using log4net;
using RollBackLib.src.sys;
using System.ComponentModel;

namespace RollBack.src.ui
{
    /// <summary>
    /// Folder tree pane. Drags carry text of the form "&lt;hash&gt;|&lt;path&gt;", where
    /// &lt;hash&gt; is this tree's GetHashCode(), so a drop target can tell which control the drag
    /// started in.
    /// </summary>
    public class ExplorerLeftPanel : UserControl
    {
        /// <summary>
        /// The constructor's RefreshRootNode call runs while m_explorerViewData is still null, so
        /// it only sets item height and tooltips and returns null. Content appears once a caller
        /// sets the data and calls RefreshRootNode again.
        /// </summary>
        public ExplorerLeftPanel()
        {
            sysutils = new Sysutils();
            InitializeComponent();
            m_leftTreeView.ImageList = ImageResources.m_resources.m_imageList;
            RefreshRootNode(1);
        }

        /// <summary>
        /// Acts only on a left click on a node's state image, the checkbox area, and only when the
        /// tree is a ThreeStateTreeView.
        /// </summary>
        public void onMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TreeViewHitTestInfo info = m_leftTreeView.HitTest(e.Location);
                if (info.Node != null && info.Location == TreeViewHitTestLocations.StateImage)
                {
                    if (m_leftTreeView is ThreeStateTreeView) //Only restore list will show checkboxes.
                    {
                        ThreeStateTreeView tstree = (ThreeStateTreeView)m_leftTreeView;
                        tstree.checkNodesParentAndChildren(info.Node);
                    }
                }
            }
        }

        /// <summary>
        /// Find searches node keys at every level and returns the first match, or null when there
        /// is none. RefreshRootNode adds the root with RootDisplayNode as its key, which is how it
        /// finds it again.
        /// </summary>
        public TreeNode getCDriveNode(string name)
        {
            TreeNode[] tnodes = m_leftTreeView.Nodes.Find(name, true);
            if (tnodes.Length > 0)
                return tnodes[0];
            else
                return null;
        }

        /// <summary>
        /// Selecting the node first lets callers read it back through getSelectedNode. With force,
        /// the existing children are dropped so the data source builds them afresh. The data source
        /// is told whether this node is the root display node, compared case-insensitively. With no
        /// data or no RootDisplayNode, the node is not filled.
        /// </summary>
        public void expandNode(TreeNode curr, bool force)
        {
            m_leftTreeView.SelectedNode = curr;
            if (force)
            {
                curr.Nodes.Clear();
            }
            updateParentAndChildren(curr);

            if (m_explorerViewData != null && m_explorerViewData.RootDisplayNode != null)
            {
                bool isTopLevelDir = curr.FullPath.Equals(m_explorerViewData.RootDisplayNode, StringComparison.InvariantCultureIgnoreCase);
                m_explorerViewData.m_leftData.expandNode(curr, isTopLevelDir, m_explorerViewData);
            }

            curr.ImageIndex = ImageResources.Indexes.m_folderIconClosed;
        }

        /// <summary>
        /// Clears the tree and rebuilds it from one root whose key and text are both
        /// RootDisplayNode, filled at once as a top-level directory. The loop then walks down first
        /// children levelsToExpand - 1 times, expanding and selecting each one. A value of 1
        /// returns the root, 2 its first child, and 3 that child's first child. A value of 0 or
        /// less returns null, as does running out of children before the count is used up.
        /// </summary>
        public TreeNode RefreshRootNode(int levelsToExpand)
        {
            TreeNode rootTreeNode = null;
            if (m_explorerViewData != null)
            {
                m_leftTreeView.Nodes.Clear();
                TreeNode n = m_leftTreeView.Nodes.Add(m_explorerViewData.RootDisplayNode, m_explorerViewData.RootDisplayNode);
                n.ImageIndex = ImageResources.Indexes.m_folderIconClosed;
                m_explorerViewData.m_leftData.expandNode(n, true, m_explorerViewData);
                updateParentAndChildren(n);

                if (levelsToExpand > 0)
                {
                    rootTreeNode = getCDriveNode(m_explorerViewData.RootDisplayNode);
                    while ((--levelsToExpand) > 0 && rootTreeNode != null)
                    {
                        rootTreeNode = rootTreeNode.FirstNode;
                        if (rootTreeNode != null)
                        {
                            expandNode(rootTreeNode, false);
                            rootTreeNode.Expand();
                            m_leftTreeView.Select();
                            m_leftTreeView.SelectedNode = rootTreeNode;
                            m_leftTreeView.SelectedNode.ImageIndex = ImageResources.Indexes.m_folderIconClosed;
                        }
                    }
                }
            }

            m_leftTreeView.ItemHeight = 20;
            m_leftTreeView.ShowNodeToolTips = true;

            return rootTreeNode;
        }

        private void updateParentAndChildren(TreeNode tn)
        {
            tn.ImageIndex = ImageResources.Indexes.m_folderIconClosed;

            if (m_leftTreeView is ThreeStateTreeView)
            {
                ThreeStateTreeView tstree = (ThreeStateTreeView)m_leftTreeView;
                tstree.UpdateChildren(tn);
                tstree.UpdateParent(tn);
            }
        }

        public void AddTreeViewDelegate(TreeViewEventHandler target)
        {
            m_leftTreeView.AfterSelect += new TreeViewEventHandler(target);
        }

        public TreeNode getSelectedNode()
        {
            return m_leftTreeView.SelectedNode;
        }

        /// <summary>
        /// Only nodes deeper than the root can be dragged, because removeRootPath needs a path
        /// longer than RootDisplayNodePath. The text is the data source's on-disk folder followed
        /// by the node's path below the root. With hash 1234, folder "D:\store" and "\Docs" below
        /// the root, the text is "1234|D:\store\Docs". The hash is inserted last, at the front.
        /// </summary>
        private void m_leftTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Set the drag data to the drag text.
            if (m_explorerViewData.m_leftData.m_allowDrag)
            {
                log.Debug("Dragging " + e.Item);

                StringBuilder buffer = new StringBuilder();
                TreeNode node = null;
                if (e.Item is TreeNode)
                {
                    node = (TreeNode)e.Item;
                    m_leftTreeView.SelectedNode = node;
                }
                else
                {
                    node = m_leftTreeView.SelectedNode;
                }

                if (node != null)
                {
                    if (node.FullPath.Length > m_explorerViewData.RootDisplayNodePath.Length)
                    {
                        string fullpath = m_explorerViewData.m_rightData.getPathOnDisk(m_explorerViewData) + removeRootPath(node.FullPath);
                        buffer.Append("|" + fullpath);

                        buffer.Insert(0, this.m_leftTreeView.GetHashCode());
                        string data = buffer.ToString();
                        DoDragDrop(data, DragDropEffects.Copy);
                    }
                }
                else
                {
                    log.Debug("Drag and Drop has no selection.");
                }
            }
        }

        /// <summary>
        /// The path must be at least as long as RootDisplayNodePath, or Substring throws.
        /// </summary>
        private string removeRootPath(string fullpath)
        {
            string result = fullpath.Substring(m_explorerViewData.RootDisplayNodePath.Length);
            return result;
        }

        /// <summary>
        /// base.OnDragEnter raises this control's own DragEnter event for outside subscribers. A
        /// copy effect is granted only when GetDragData accepts the text. When drops are
        /// disallowed, the effect is left untouched.
        /// </summary>
        private void m_leftTreeView_DragEnter(object sender, DragEventArgs e)
        {
            if (m_explorerViewData.m_leftData.m_allowDrop)
            {
                base.OnDragEnter(e);
                string[] data = GetDragData(sender, e);
                if (data != null)
                {
                    // return the drag data with the text format
                    string dataString = (string)e.Data.GetData(DataFormats.Text);
                    log.Info("Getting " + dataString + " from drag enter");

                    // Enable a copy drop effect
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Returns the split fields, or null. Text from this same tree, or with a non-numeric field
        /// 0, also sets the effect to None.
        /// </summary>
        private string[] GetDragData(object sender, DragEventArgs e)
        {
            // extract drag data
            string[] data = ParseDragData(e);
            // Needs the hash plus at least one path. Text with no '|' yields a single field and
            // is rejected.
            if (data == null || data.Length <= 1)
            {
                log.Info("Data length too short");
                return null;
            }

            // Check whether the drag data is compatible
            bool isThisMyListView = IsMyListView(data[0]);
            if (!e.Data.GetDataPresent(DataFormats.Text) || isThisMyListView)
            {
                // Reject if not text data or its the same listview instance
                if (!isThisMyListView)
                {
                    log.Info("Drag data not in text format");
                }
                // Disable the drag and drop effect
                e.Effect = DragDropEffects.None;
                return null;
            }
            log.Info("this=" + this.m_leftTreeView.GetHashCode()
               + " sender=" + sender.GetHashCode());
            return data;
        }

        /// <summary>
        /// Splits the drag text on '|', so "1234|D:\a|D:\b" gives three fields. Returns null when
        /// the drag carries no text.
        /// </summary>
        private string[] ParseDragData(DragEventArgs e)
        {
            string[] data = null;

            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                log.Info("No data present");
                return null;
            }

            string dataString = (string)e.Data.GetData(DataFormats.Text);
            data = dataString.Split('|');
            return data;
        }

        private bool IsMyListView(String me)
        {
            // data[0] is an integer string when written by the ItemDrag handlers. Other text is
            // refused as a drop back onto its source is.
            int hash;
            // The hash is compared with this tree's GetHashCode, the same value its ItemDrag
            // handler writes.
            if (!int.TryParse(me, out hash) || hash == this.m_leftTreeView.GetHashCode())
            {
                //this is the source, and it is the same instance
                return true;
            }
            else
            {
                return false;
            }
        }

        private void m_leftTreeView_DragLeave(object sender, EventArgs e)
        {
            base.OnDragLeave(e);
        }

        /// <summary>
        /// A drop runs the same checks and grants a copy effect, but adds nothing to the tree.
        /// </summary>
        private void m_leftTreeView_DragDrop(object sender, DragEventArgs e)
        {
            string[] data = GetDragData(sender, e);
            if (data != null)
            {
                // return the drag data with the text format
                string dataString = (string)e.Data.GetData(DataFormats.Text);
                log.Info("Getting " + dataString + " from drag enter");

                // Enable a copy drop effect
                e.Effect = DragDropEffects.Copy;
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
            m_leftTreeView = new TreeView();
            SuspendLayout();
            // 
            // treeView1
            // 
            m_leftTreeView.Dock = DockStyle.Fill;
            m_leftTreeView.Location = new System.Drawing.Point(0, 0);
            m_leftTreeView.Name = "treeView1";
            m_leftTreeView.Size = new System.Drawing.Size(277, 333);
            m_leftTreeView.TabIndex = 1;
            m_leftTreeView.DragDrop += new DragEventHandler(m_leftTreeView_DragDrop);
            m_leftTreeView.DragEnter += new DragEventHandler(m_leftTreeView_DragEnter);
            m_leftTreeView.DragLeave += new EventHandler(m_leftTreeView_DragLeave);
            m_leftTreeView.ItemDrag += new ItemDragEventHandler(m_leftTreeView_ItemDrag);
            // 
            // DriveLister
            // 
            Controls.Add(m_leftTreeView);
            Name = "DriveLister";
            Size = new System.Drawing.Size(277, 333);
            ResumeLayout(false);
        }

        /// <summary>
        /// Handlers are attached to KeyUp, so they see the selection after an arrow key has moved
        /// it.
        /// </summary>
        public void addKeyEventHandler(KeyEventHandler handler)
        {
            m_leftTreeView.KeyUp += new KeyEventHandler(handler);
        }

        /// <summary>
        /// The handler is attached to NodeMouseClick, which is raised for a click on a node.
        /// </summary>
        public void addMouseDownHandler(TreeNodeMouseClickEventHandler handler)
        {
            m_leftTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(handler);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(ExplorerLeftPanel));
        private TreeView m_leftTreeView;
        /// <summary>
        /// Shared ExplorerData. The drag handlers read it without a check, so it has to be set
        /// before the tree takes part in dragging or dropping.
        /// </summary>
        public ExplorerView.ExplorerData m_explorerViewData { get; set; }
        private IContainer components;
        private Sysutils sysutils;
    }
}
