/*
 * Lists one folder's files in a details ListView and keeps two remembered item lists, one for
 * backup and one for restore. m_panelViewMode picks which of the two mirrors the view. Add and
 * ClearItems change the view and the current mode's list together. Switching mode reloads the view
 * from the other list, and updateInternalList copies the view back when the two drift apart.
 * Folder contents come from m_rightData through expandNode. Drag and drop move full paths as
 * '|'-separated text headed by the source control's hash, so a list refuses its own items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using log4net;
using RollBackLib.src.core;
using System.Drawing;
using System.ComponentModel;
using RollBackLib.src.sys;

namespace RollBack.src.ui
{
    public class ExplorerRightPanel : UserControl
    {
        /// <summary>
        /// Both lists must exist before any Add or ClearItems call uses them. The panel starts in
        /// backup mode with an empty context menu, which addContextMenuItem fills.
        /// </summary>
        public ExplorerRightPanel()
        {
            InitializeComponent();
            m_fileListView.LargeImageList = ImageResources.m_resources.m_imageList;
            m_fileListView.SmallImageList = ImageResources.m_resources.m_imageList;
            m_backupList = new List<ListViewItem>();
            m_restoreList = new List<ListViewItem>();
            m_panelViewMode = ViewMode.BACKUP_MODE;
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// Runs only when the data allows dragging; the text carries every selected item.
        /// </summary>
        private void m_fileListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Set the drag data to the drag text.
            if (m_explorerViewData.m_rightData.m_allowDrag)
            {
                log.Debug("Dragging " + e.Item);
                string data = getSelectedItemsInDragNDrop();
                DoDragDrop(data, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Each path is the on-disk folder, then CurrentPath, then the item's name. With hash 42,
        /// folder "D:\store", CurrentPath "\Docs" and items a.txt and b.txt, the text is
        /// "42|D:\store\Docs\a.txt|D:\store\Docs\b.txt". With nothing selected the text is just
        /// "42", which GetDragData rejects as a single field.
        /// </summary>
        private string getSelectedItemsInDragNDrop()
        {
            System.Windows.Forms.ListView.SelectedListViewItemCollection items = m_fileListView.SelectedItems;
            StringBuilder buffer = new StringBuilder();
            string fullpath;
            foreach (ListViewItem item in items)
            {
                // Builds "<hash>|<p1>|<p2>". A Windows path may hold a comma but never a '|', so
                // splitting on '|' gives the hash in field 0 and each whole path after it.
                buffer.Append("|");
                fullpath = m_explorerViewData.m_rightData.getPathOnDisk(m_explorerViewData) + m_explorerViewData.CurrentPath + @"\" + item.Text;
                buffer.Append(fullpath);
            }

            buffer.Insert(0, this.m_fileListView.GetHashCode());
            string data = buffer.ToString();
            return data;
        }

        /// <summary>
        /// When drops are disallowed, the effect is set to None at once. Otherwise a copy is
        /// granted only when GetDragData accepts the text.
        /// </summary>
        private void m_fileListView_DragEnter(object sender, DragEventArgs e)
        {
            if (m_explorerViewData.m_rightData.m_allowDrop)
            {
                base.OnDragEnter(e);
                string[] data = GetDragData(sender, e);
                if (data != null)
                {
                    // return the drag data with the text format
                    string dataString = (string)e.Data.GetData(DataFormats.Text);
                    log.Debug("Getting " + dataString + " from drag enter");

                    // Enable a copy drop effect
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Text with no field after the hash is refused without touching the effect. Text from this
        /// list, or with a non-numeric field 0, sets the effect to None.
        /// </summary>
        private string[] GetDragData(object sender, DragEventArgs e)
        {
            // extract drag data
            string[] data = ParseDragData(e);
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
            log.Debug("this=" + this.m_fileListView.GetHashCode() + " sender=" + sender.GetHashCode());
            return data;
        }

        /// <summary>
        /// Splits on '|', so field 0 is the hash and each later field is one path. Returns null
        /// when the drag carries no text.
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
            // Text whose field 0 is no hash comes from no ItemDrag handler, and is refused as a
            // drop back onto its source is.
            int hash;
            if (!int.TryParse(me, out hash) || hash == this.m_fileListView.GetHashCode())
            {
                //this is the source, and it is the same instance
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Field 0 is the hash, so the loop starts at 1. Every dropped path becomes a checked,
        /// black item in the view and in the current mode's list.
        /// </summary>
        private void m_fileListView_DragDrop(object sender, DragEventArgs e)
        {
            if (m_explorerViewData.m_rightData.m_allowDrop)
            {
                bool enabled = true;
                string[] data = GetDragData(sender, e);
                if (data != null)
                {
                    // return the drag data with the text format
                    string dataString = (string)e.Data.GetData(DataFormats.Text);
                    log.Info("Getting " + dataString + " from drag enter this=" + this);

                    // Enable a copy drop effect
                    e.Effect = DragDropEffects.Copy;

                    for (int i = 1; i < data.Length; ++i)
                    {
                        // data[i] is the full path of the original file,
                        // get its filename and copy it to the rightpane.
                        string path = data[i];
                        Add(path, true, enabled);
                    }
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// The data source's createItem builds the row from the path; with no ExplorerData set,
        /// nothing is added.
        /// </summary>
        private void Add(string d, bool fullPath, bool enabled)
        {
            if (m_explorerViewData != null)
            {
                ListViewItem item = m_explorerViewData.m_rightData.createItem(d, fullPath);
                Add(item, enabled);
            }
        }

        /// <summary>
        /// Records the listed folder, so expandNode can skip reloading it.
        /// </summary>
        internal void SetCurrentDir(string dir)
        {
            if (m_explorerViewData != null)
                m_explorerViewData.CurrentPath = dir;
        }

        /// <summary>
        /// Each item keeps its own enabled state, so disabled items appear unchecked and grey.
        /// </summary>
        public void setListOfItems(List<BackupItem> items)
        {
            foreach (BackupItem item in items)
            {
                Add(item.m_path, true, item.m_enabled);
            }
        }

        /// <summary>
        /// Fills only m_restoreList, not the view; the items show once restore mode is active and
        /// updateListView runs. The colour is set here because the items belong to no ListView yet,
        /// so the ItemChecked handler cannot colour them.
        /// </summary>
        public void setRestoreList(List<BackupItem> items)
        {
            ListViewItem m;
            foreach (BackupItem item in items)
            {
                m = m_explorerViewData.m_rightData.createItem(item.m_path, true);
                m_restoreList.Add(m);
                if (item.m_enabled)
                {
                    m.ForeColor = Color.Black;
                }
                else
                {
                    m.ForeColor = Color.Gray;
                }
                m.Checked = item.m_enabled;
            }
        }

        /// <summary>
        /// Reloads only when dir differs ordinally from CurrentPath or force is set. In that case
        /// the new items are fetched before the view and the current list are cleared, and then dir
        /// and the check state are recorded. For the same folder with a different checkAll, only
        /// the check boxes flip. For example, clicking a folder just checked in the tree checks
        /// every listed file without reading the folder again.
        /// </summary>
        internal void expandNode(string dir, bool checkAll, bool force)
        {
            if (m_explorerViewData != null)
            {
                ExplorerView.ExplorerData.RightPanelData dataRight = m_explorerViewData.m_rightData;
                if (String.CompareOrdinal(m_explorerViewData.CurrentPath, dir) != 0 || force)
                {
                    this.SuspendLayout();
                    List<ListViewItem> items = dataRight.expandNode(m_explorerViewData, dir, checkAll);
                    ClearItems();
                    Add(items);
                    this.ResumeLayout();
                    SetCurrentDir(dir);
                    dataRight.m_itemsChecked = checkAll;
                    log.Debug("Finished population of right panel with contents of <" + dir + ">");
                }
                else if (dataRight.m_itemsChecked != checkAll)
                {
                    ListView.ListViewItemCollection lvItems = m_fileListView.Items;
                    foreach (ListViewItem lvitem in lvItems)
                    {
                        lvitem.Checked = checkAll;
                    }
                    dataRight.m_itemsChecked = checkAll;
                }
            }
            else
            {
                log.Info("ExplorerViewData is null, skipped population of right panel with contents of <" + dir + ">");
            }
        }

        /// <summary>
        /// Does nothing when already in backup mode; otherwise reloads the view from m_backupList.
        /// </summary>
        internal void switchToBackupList()
        {
            if (m_panelViewMode != ViewMode.BACKUP_MODE)
            {
                m_panelViewMode = ViewMode.BACKUP_MODE;
                updateListView();
            }
        }

        internal void switchToRestoreList()
        {
            if (m_panelViewMode != ViewMode.RESTORE_MODE)
            {
                m_panelViewMode = ViewMode.RESTORE_MODE;
                updateListView();
            }
        }

        /// <summary>
        /// Replaces the current mode's list with the view's items in view order, restoring the
        /// index match that removeItems relies on.
        /// </summary>
        internal void updateInternalList()
        {
            if (m_panelViewMode == ViewMode.RESTORE_MODE)
            {
                m_restoreList.Clear();
                foreach (ListViewItem item in m_fileListView.Items)
                {
                    m_restoreList.Add(item);
                }
            }
            else if (m_panelViewMode == ViewMode.BACKUP_MODE)
            {
                m_backupList.Clear();
                foreach (ListViewItem item in m_fileListView.Items)
                {
                    m_backupList.Add(item);
                }
            }
        }

        /// <summary>
        /// The view is emptied first, because an item still held by a ListView cannot be added
        /// again. With an unknown mode, the view stays empty.
        /// </summary>
        internal void updateListView()
        {
            m_fileListView.Items.Clear();
            List<ListViewItem> dataList = new List<ListViewItem>();
            if (m_panelViewMode == ViewMode.RESTORE_MODE)
            {
                dataList = m_restoreList;
            }
            else if (m_panelViewMode == ViewMode.BACKUP_MODE)
            {
                dataList = m_backupList;
            }
            m_fileListView.Items.Clear();
            foreach (ListViewItem item in dataList)
            {
                m_fileListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Indexes are handled from the highest down, so a removal never shifts an index still to
        /// come: for {1, 3}, row 3 goes before row 1. An index past the end of the current list
        /// leaves that row in place and logs once. After the loop, the list is then rebuilt from
        /// the view.
        /// </summary>
        internal void removeItems(System.Windows.Forms.ListView.SelectedIndexCollection indexes)
        {
            bool printError = false;
            for (int i = indexes.Count - 1; i >= 0; --i)
            {
                int index = indexes[i];
                string filename = m_fileListView.Items[index].Text;
                if (m_panelViewMode == ViewMode.BACKUP_MODE)
                {
                    if (index < m_backupList.Count)
                    {
                        m_fileListView.Items.RemoveAt(indexes[i]);
                        m_backupList.RemoveAt(index);
                    }
                    else
                    {
                        if (!printError)
                        {
                            printError = true;
                            log.Warn("ListView items and internal m_backupList out of sync while removing item at index="
                                + index + ". Item=" + filename);
                        }
                    }
                }
                else if (m_panelViewMode == ViewMode.RESTORE_MODE)
                {
                    if (index < m_restoreList.Count)
                    {
                        m_fileListView.Items.RemoveAt(indexes[i]);
                        m_restoreList.RemoveAt(index);
                    }
                    else
                    {
                        if (!printError)
                        {
                            printError = true;
                            log.Warn("ListView items and internal m_backupList out of sync while removing item at index="
                                + index + ". Item=" + filename);
                        }
                    }
                }
            }
            if (printError)
            {
                updateInternalList();
            }
        }

        /// <summary>
        /// explorerData must not be null; its m_checkBoxes decides whether rows show check boxes.
        /// </summary>
        internal void setExplorerData(ExplorerView.ExplorerData explorerData)
        {
            m_explorerViewData = explorerData;
            m_fileListView.CheckBoxes = m_explorerViewData.m_rightData.m_checkBoxes;
        }

        internal void addContextMenuItem(MenuItem item)
        {
            ContextMenu.MenuItems.Add(item);
        }

        private static ILog log = LogManager.GetLogger(typeof(ExplorerRightPanel));
        public List<ListViewItem> m_backupList { get; set; }
        public List<ListViewItem> m_restoreList { get; set; }
        public System.Windows.Forms.ListView m_fileListView;
        public ExplorerView.ExplorerData m_explorerViewData { get; private set; }

        /// <summary>
        /// Chooses which of m_backupList and m_restoreList mirrors the view.
        /// </summary>
        public enum ViewMode
        {
            BACKUP_MODE,
            RESTORE_MODE
        }

        private ViewMode m_panelViewMode;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Modified has DisplayIndex 3 and FileSize 2, so columns appear as Name, Extn, Size,
        /// Modified. Their indexes stay Name 0, Extn 1, Modified 2, Size 3.
        /// </summary>
        private void InitializeComponent()
        {
            FileName = new ColumnHeader();
            Extension = new ColumnHeader();
            Modified = new ColumnHeader();
            FileSize = new ColumnHeader();
            m_fileListView = new System.Windows.Forms.ListView();
            SuspendLayout();
            // 
            // FileName
            // 
            FileName.Text = "Name";
            FileName.Width = 320;
            // 
            // Extension
            // 
            Extension.Text = "Extn";
            // 
            // Modified
            // 
            Modified.DisplayIndex = 3;
            Modified.Text = "Modified";
            Modified.Width = 160;
            // 
            // FileSize
            // 
            FileSize.DisplayIndex = 2;
            FileSize.Text = "Size";
            FileSize.Width = 80;
            // 
            // m_fileListView
            // 
            m_fileListView.AllowDrop = true;
            m_fileListView.Columns.AddRange(new ColumnHeader[] {
            FileName,
            Extension,
            Modified,
            FileSize});
            m_fileListView.Dock = DockStyle.Fill;
            m_fileListView.FullRowSelect = true;
            m_fileListView.GridLines = true;
            m_fileListView.Location = new System.Drawing.Point(0, 0);
            m_fileListView.Name = "m_fileListView";
            m_fileListView.Size = new System.Drawing.Size(440, 156);
            m_fileListView.TabIndex = 0;
            m_fileListView.UseCompatibleStateImageBehavior = false;
            m_fileListView.View = View.Details;
            m_fileListView.ItemChecked += m_fileListView_ItemChecked;
            m_fileListView.ItemDrag += new ItemDragEventHandler(m_fileListView_ItemDrag);
            m_fileListView.DragDrop += new DragEventHandler(m_fileListView_DragDrop);
            m_fileListView.DragEnter += new DragEventHandler(m_fileListView_DragEnter);
            // 
            // DriveAndFilePanel
            // 
            AllowDrop = true;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_fileListView);
            Name = "ExplorerRightPanel";
            Size = new System.Drawing.Size(440, 156);
            ResumeLayout(false);
        }

        /// <summary>
        /// Keeps the text colour in step with the check box: checked rows are black, unchecked rows
        /// grey.
        /// </summary>
        private void m_fileListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            e.Item.ForeColor = e.Item.Checked ? Color.Black : Color.Gray;
        }

        /// <summary>
        /// Only the current mode's list is cleared; the other list is kept for a later switch.
        /// </summary>
        public void ClearItems()
        {
            m_fileListView.Items.Clear();
            if (m_panelViewMode == ViewMode.BACKUP_MODE)
            {
                m_backupList.Clear();
            }
            else if (m_panelViewMode == ViewMode.RESTORE_MODE)
            {
                m_restoreList.Clear();
            }
        }

        /// <summary>
        /// The colour is also set directly, so it matches enabled whether or not ItemChecked fires
        /// for the new item.
        /// </summary>
        public void Add(ListViewItem item, bool enabled)
        {
            m_fileListView.Items.Add(item);
            item.Checked = enabled;
            item.ForeColor = enabled ? Color.Black : Color.Gray;
            if (m_panelViewMode == ViewMode.BACKUP_MODE)
            {
                m_backupList.Add(item);
            }
            else if (m_panelViewMode == ViewMode.RESTORE_MODE)
            {
                m_restoreList.Add(item);
            }
        }

        /// <summary>
        /// Unlike the single-item Add, this leaves each item's check state and colour as the data
        /// source built them.
        /// </summary>
        public void Add(List<ListViewItem> items)
        {
            m_fileListView.Items.AddRange(items.ToArray());
            if (m_panelViewMode == ViewMode.BACKUP_MODE)
            {
                foreach (ListViewItem item in items)
                {
                    m_backupList.Add(item);
                }
            }
            else if (m_panelViewMode == ViewMode.RESTORE_MODE)
            {
                foreach (ListViewItem item in items)
                {
                    m_restoreList.Add(item);
                }
            }
        }

        private IContainer components;
        private ColumnHeader FileName;
        private ColumnHeader Extension;
        private ColumnHeader Modified;
        private ColumnHeader FileSize;
    }
}
