/*
 * Maps the explorer's tree and list views onto a restore directory on disk. RestoreData holds that
 * directory in m_restoreDir and creates its own left and right panel data. Each panel override
 * casts the ExplorerData it receives to RestoreData, rewrites the path it is given so that it
 * falls under m_restoreDir, and passes the result to the base class. Set m_restoreDir before any
 * expansion: while it is null, root expansion does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

namespace RollBack.src.ui.ExplorerView
{
    class RestoreData : ExplorerData
    {
        /// <summary>
        /// Disk directory that every panel path is resolved against.
        /// </summary>
        public string m_restoreDir {get; set;}
        public RestoreData()
        {
            m_leftData = new LeftPanelData();
            m_rightData = new RightPanelData();
            m_rightData.m_itemsChecked = true; //default
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(RestoreData));
        public class LeftPanelData : ExplorerData.LeftPanelData
        {
            public LeftPanelData()
            {
                m_allowDrag = true;
                m_allowDrop = true;
            }

            /// <summary>
            /// Clears the root node's children before expanding it, so repeated expansion does not
            /// add duplicate nodes.
            /// </summary>
            protected override void expandRoot(object data, ExplorerData edata)
            {
                // A null argument passes this cast and is caught by the null check, but an
                // ExplorerData of any other type throws an InvalidCastException here.
                RestoreData restoreData = (RestoreData)edata;
                if (restoreData != null)
                {
                    string restoreDir = restoreData.m_restoreDir;
                    if (restoreDir != null)
                    {
                        TreeNode node = (TreeNode)data;
                        node.Nodes.Clear();

                        expandDir(node, restoreData, restoreDir);
                    }
                }                
            }

            protected override void expandDir(TreeNode curr, ExplorerData edata, String startDir)
            {
                RestoreData restoreData = (RestoreData)edata;

                if (restoreData != null)
                {
                    string restoreDir = restoreData.m_restoreDir;
                    // Only nodes whose path is at least as long as the displayed root path are
                    // mapped to a subfolder; shorter nodes expand the restore directory itself.
                    if (curr.FullPath.Length >= restoreData.RootDisplayNodePath.Length)
                    {
                        // Drops the root display prefix from the node path and puts the rest after
                        // m_restoreDir.
                        restoreDir = restoreData.m_restoreDir + "\\" + curr.FullPath.Substring(restoreData.RootDisplayNodePath.Length);
                    }
                    base.expandDir(curr, restoreData, restoreDir);
                }                
            }
        }

        public class RightPanelData : ExplorerData.RightPanelData
        {
            public RightPanelData()
            {
                m_allowDrag = true;
                m_allowDrop = false;
                m_itemsChecked = true;
                m_checkBoxes = true;
            }

            public override List<ListViewItem> expandNode(ExplorerData edata, string dir, bool checkAll)
            {
                List<ListViewItem> children = new List<ListViewItem>();
                RestoreData restoreData = (RestoreData)edata;
                // When edata is null, the empty list is returned.
                if (restoreData != null)
                {
                    string fullpath = restoreData.m_restoreDir + "\\" + dir;

                    children = base.expandNode(edata, fullpath, checkAll);                    
                }
                return children;
            }

            public override string getPathOnDisk(ExplorerData edata)
            {
                string startDir = "";

                RestoreData restoreData = (RestoreData)edata;
                if (restoreData != null)
                {
                    // Has a trailing separator so that callers can append a relative path
                    // directly; with no RestoreData the result is an empty string.
                    startDir = restoreData.m_restoreDir + "\\";                    
                }

                return startDir;
            }
        }
    }
}
