using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RollBackLib.src.utils;

namespace RollBack.src.ui.ExplorerView
{
    /// <summary>
    /// What an explorer view shows: the display root, the folder shown on the right, and how each
    /// pane fills itself from disk. The tree's paths are the paths on disk behind
    /// RootDisplayNodePath.
    /// </summary>
    public class ExplorerData
    {
        public string RootDisplayNode { get; set; }
        public string RootDisplayNodePath { get; set; }
        public string CurrentPath { get; set; }
        public LeftPanelData m_leftData;
        public RightPanelData m_rightData;

        public ExplorerData()
        {
            m_leftData = new LeftPanelData();
            m_rightData = new RightPanelData();
        }

        /// <summary>
        /// The tree joins its nodes with "\", so below the drive "/" a folder is "/\tmp", which
        /// is the folder /tmp.
        /// </summary>
        public static string toDiskPath(string treePath)
        {
            return treePath.Replace("/\\", "/");
        }

        public class LeftPanelData
        {
            public bool m_allowDrag;
            public bool m_allowDrop;

            public void expandNode(TreeNode node, bool isTopLevel, ExplorerData edata)
            {
                if (isTopLevel)
                {
                    expandRoot(node, edata);
                }
                else
                {
                    expandDir(node, edata, toDiskPath(node.FullPath.Substring(edata.RootDisplayNodePath.Length)));
                }
            }

            /// <summary>
            /// The machine's drives under the display root.
            /// </summary>
            protected virtual void expandRoot(object data, ExplorerData edata)
            {
                TreeNode node = (TreeNode)data;
                node.Nodes.Clear();
                foreach (string drive in Directory.GetLogicalDrives())
                {
                    node.Nodes.Add(drive);
                }
            }

            /// <summary>
            /// One child node a subfolder; a node that has children already keeps them.
            /// </summary>
            protected virtual void expandDir(TreeNode curr, ExplorerData edata, String startDir)
            {
                if (curr.Nodes.Count == 0)
                {
                    foreach (string dir in Directory.GetDirectories(startDir))
                    {
                        curr.Nodes.Add(Path.GetFileName(dir));
                    }
                }
            }
        }

        public class RightPanelData
        {
            public bool m_allowDrag;
            public bool m_allowDrop;
            public bool m_itemsChecked;
            public bool m_checkBoxes = true;

            /// <summary>
            /// One item per entry of dir, with the columns Name, Extn, Modified and Size.
            /// </summary>
            public virtual List<ListViewItem> expandNode(ExplorerData edata, string dir, bool checkAll)
            {
                List<ListViewItem> items = new List<ListViewItem>();
                foreach (FileSystemInfo entry in new DirectoryInfo(toDiskPath(dir)).GetFileSystemInfos())
                {
                    FileInfo file = entry as FileInfo;
                    ListViewItem item = new ListViewItem(new string[] {
                        entry.Name, entry.Extension, entry.LastWriteTime.ToString(),
                        file != null ? AppUtils.toHumanReadableSize(file.Length) : "" });
                    item.Checked = checkAll;
                    if (file == null)
                    {
                        item.ImageIndex = ImageResources.Indexes.m_folderIconClosed;
                    }
                    items.Add(item);
                }
                return items;
            }

            public virtual string getPathOnDisk(ExplorerData edata)
            {
                return "";
            }

            public ListViewItem createItem(string path, bool fullPath)
            {
                return new ListViewItem(toDiskPath(path.Trim()));
            }
        }
    }
}
