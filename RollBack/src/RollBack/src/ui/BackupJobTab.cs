/*
 * Shows one backup job as a tab. The left pane is a file list that accepts drops but not drags,
 * and it holds the job's backup and restore paths. The right pane shows destination and status.
 * setJob binds a single job and fills both panes. The context menu and the Delete key edit the
 * list and mark the job modified. statusUpdateHandler takes each progress report, logs it, sets or
 * animates the tab image and caption, refreshes the tooltip and forwards the message to the
 * destination panel. The edit handlers and status updates read m_backupJob, so setJob must run
 * before any of them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using RollBackLib.src.core;
using log4net;

namespace RollBack.src.ui
{
    //   C L A S S    B A C K U P J O B T A B
    //
    //*****************************************************************************
    //*****************************************************************************
    public class BackupJobTab : TabPage
    {
        public BackupJobTabEventHandlers m_eventHandlers { get; set; }
        public ExplorerRightPanel m_FileList { get; set; }
        public BackupDestinationPanel m_BackupDestPanel { get; set; }
        private SplitContainer m_splitContainer;
        private BackupJob m_backupJob;
        /// <summary>
        /// Holds the m_inProgress value at which the last file-move progress line was logged. It is
        /// reset to 0 when a file move starts or ends, so progress logging restarts for each file.
        /// </summary>
        private long m_lastProgressReported;

        // animations
        private DateTime m_lastJobTabAnimated;
        /// <summary>
        /// Position 0 to 2 in the three-entry image arrays used by animateTabImage.
        /// </summary>
        private int m_animateImageIndex;

        public static int m_ImageIdle = 0;
        public static int m_ImageRunning = 1;
        public static int m_ImagePaused = 2;

        private static readonly ILog log = LogManager.GetLogger(typeof(BackupJobTab));

        /// <summary>
        /// Builds the split layout with the file list in Panel1 and the destination panel in
        /// Panel2. Layout is suspended while the properties are set and resumed at the end, so the
        /// controls are not laid out again for each change.
        /// </summary>
        public BackupJobTab()
        {
            m_splitContainer = new SplitContainer();
            m_FileList = new ExplorerRightPanel();
            ExplorerView.ExplorerData explorerData = new ExplorerView.ExplorerData();
            // Items cannot be dragged out of the job list, but paths can be dropped into it to add
            // them.
            explorerData.m_rightData.m_allowDrag = false;
            explorerData.m_rightData.m_allowDrop = true;
            m_FileList.setExplorerData(explorerData);
            m_BackupDestPanel = new BackupDestinationPanel();
            this.SuspendLayout();

            this.m_splitContainer.SuspendLayout();
            // 
            // fileList1
            // 
            this.m_FileList.SuspendLayout();
            this.m_FileList.AllowDrop = true;
            this.m_FileList.Dock = DockStyle.Fill;
            this.m_FileList.Location = new Point(0, 0);
            this.m_FileList.Name = "fileList1";
            this.m_FileList.TabIndex = 0;
            // Delete removes the selected entries, and any check-state change marks the job as
            // modified.
            this.m_FileList.m_fileListView.KeyUp += new KeyEventHandler(m_fileListView_KeyUp);
            this.m_FileList.m_fileListView.ItemCheck += new ItemCheckEventHandler(m_fileListView_ItemCheck);
            this.addContextMenuItems();

            // 
            // pathStatsPanel1
            // 
            this.m_BackupDestPanel.SuspendLayout();
            this.m_BackupDestPanel.BorderStyle = BorderStyle.FixedSingle;
            this.m_BackupDestPanel.Dock = DockStyle.Fill;
            this.m_BackupDestPanel.Location = new Point(0, 0);
            this.m_BackupDestPanel.Name = "backupDestinationPanel1";
            this.m_BackupDestPanel.Size = new Size(276, 125);
            this.m_BackupDestPanel.TabIndex = 0;
            // 
            // BackupJobTab2
            // 
            this.Location = new Point(4, 22);
            this.Name = "New Job";
            this.Padding = new Padding(3);
            this.Size = new Size(801, 131);
            this.TabIndex = 0;
            this.Text = "BackupSet2";
            this.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.m_splitContainer.Dock = DockStyle.Fill;
            this.m_splitContainer.Location = new Point(3, 3);
            this.m_splitContainer.Name = "splitContainer1";
            this.m_splitContainer.Panel1.Controls.Add(this.m_FileList);
            this.m_FileList.Dock = DockStyle.Fill;
            this.m_splitContainer.Panel2.Controls.Add(this.m_BackupDestPanel);
            this.m_splitContainer.Size = new Size(795, 125);
            // Puts the divider at 400 of the container's 795-pixel width, so the file list takes
            // about half.
            this.m_splitContainer.SplitterDistance = 400;
            this.m_splitContainer.TabIndex = 0;
            this.Controls.Add(this.m_splitContainer);

            this.m_FileList.ResumeLayout(false);
            this.m_BackupDestPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            // The disabled play image is the idle state; statusUpdateHandler returns to it on
            // eOP_DONE.
            this.ImageIndex = ImageResources.Indexes.m_playButtonDisabledImage;
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
        }

        /// <summary>
        /// Any check toggle counts as an unsaved change to the bound job.
        /// </summary>
        private void m_fileListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            m_backupJob.m_Modified = true;
        }

        /// <summary>
        /// The four items are added in the order they are created, which is presumably the order
        /// they appear in the list's context menu.
        /// </summary>
        private void addContextMenuItems()
        {
            MenuItem menuItemRemoveFromList =
                new MenuItem("Remove from Backup/Restore", new EventHandler(this.removeFromBackupRestore));

            MenuItem menuItemToggleEnableDisable =
                new MenuItem("Toggle Enable/Disable", new EventHandler(this.toggleEnableDisableItem));
            MenuItem menuItemEnable = new MenuItem("Enable", new EventHandler(this.enableItem));
            MenuItem menuItemDisable = new MenuItem("Disable", new EventHandler(this.disableItem));

            m_FileList.addContextMenuItem(menuItemRemoveFromList);
            m_FileList.addContextMenuItem(menuItemToggleEnableDisable);
            m_FileList.addContextMenuItem(menuItemEnable);
            m_FileList.addContextMenuItem(menuItemDisable);
        }

        /// <summary>
        /// Marks the job modified even when nothing is selected, then enables each selected entry.
        /// </summary>
        public void enableItem(object data, EventArgs e)
        {
            m_backupJob.m_Modified = true;
            foreach (ListViewItem lvItem in m_FileList.m_fileListView.SelectedItems)
            {
                enableItem(lvItem);
            }
        }

        /// <summary>
        /// An enabled entry is checked and drawn in black. disableItem is its counterpart:
        /// unchecked and gray.
        /// </summary>
        static private void enableItem(ListViewItem item)
        {
            item.Checked = true;
            item.ForeColor = Color.Black;
        }

        public void disableItem(object data, EventArgs e)
        {
            m_backupJob.m_Modified = true;
            foreach (ListViewItem lvItem in m_FileList.m_fileListView.SelectedItems)
            {
                disableItem(lvItem);
            }
        }

        static private void disableItem(ListViewItem item)
        {
            item.Checked = false;
            item.ForeColor = Color.Gray;
        }

        public void removeFromBackupRestore(object data, EventArgs e)
        {
            removeSelectedItems();
        }

        /// <summary>
        /// Acts on every item in the list, not just the selection, and flips each one on its own
        /// state. It does not set m_Modified directly; that happens only through the ItemCheck
        /// handler when a check state changes.
        /// </summary>
        public void toggleEnableDisableItem(object data, EventArgs e)
        {
            foreach (ListViewItem lvItem in m_FileList.m_fileListView.Items)
            {
                if (lvItem.Checked)
                {
                    disableItem(lvItem);
                }
                else
                {
                    enableItem(lvItem);
                }
            }
        }

        void m_fileListView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.removeSelectedItems();
            }
        }

        /// <summary>
        /// Removes the selected entries and then selects a neighbour so keyboard editing can
        /// continue.
        /// </summary>
        void removeSelectedItems()
        {
            var fileListView = m_FileList.m_fileListView;
            ListView.SelectedIndexCollection selectedIndexList = fileListView.SelectedIndices;
            // The focused index is captured before removal because removal shifts indices.
            // Example: with 5 items and focus on index 4, removing it leaves 4 items, so index is
            // clamped to 3 and that item is selected. If the list becomes empty, index is -1 and
            // nothing is selected.
            int index = fileListView.Items.IndexOf(fileListView.FocusedItem);
            m_FileList.removeItems(selectedIndexList);

            m_backupJob.m_Modified = true;

            // Move selection to item just before deleted item
            if (index >= fileListView.Items.Count)
            {
                index = fileListView.Items.Count - 1;
            }
            if (index >= 0)
            {
                m_FileList.m_fileListView.EnsureVisible(index);
                m_FileList.m_fileListView.Items[index].Selected = true;
            }
        }
        //*********************************
        internal void setJob(BackupJob job)
        {
            // A tab binds to one job for its lifetime. Passing the same job again is allowed and
            // refreshes the controls; a different job throws with the bound job's key.
            if (m_backupJob != null && m_backupJob != job)
            {
                throw new BackupException("This tab is already associated with the job <" + m_backupJob.GetKey() + ">");
            }

            // Transfer data
            m_backupJob = job;
            this.Text = job.m_Id.m_Name;
            // Update controls
            m_FileList.setListOfItems(job.m_BackupPathList);
            m_FileList.setRestoreList(job.m_RestorePathList);
            String lastRunString = "Last Run: " + this.getLastRunStatus(job);
            // Only the last-run text is shown here, since there is no progress info before a run.
            m_BackupDestPanel.updateStatus(lastRunString, null, -1, true);
        }

        /// <summary>
        /// The result comes from the bound m_backupJob, while the timestamp comes from the job
        /// argument; both callers pass the bound job. Example: FAILED gives "&lt;time&gt; ( Failed
        /// )". A result with no case leaves resultText empty, giving "&lt;time&gt; ()".
        /// </summary>
        private String getLastRunStatus(BackupJob job)
        {
            String lastRunResultString = "";
            if (m_backupJob.m_lastRunSuccess == BackupInfo.LastRunResult.NEVER_RUN)
            {
                lastRunResultString = "Backup job was never run.";
            }
            else
            {
                string resultText = "";
                switch (m_backupJob.m_lastRunSuccess)
                {
                    case BackupInfo.LastRunResult.FAILED:
                        resultText = " Failed ";
                        break;
                    case BackupInfo.LastRunResult.FINISHED:
                        resultText = " Success ";
                        break;
                    case BackupInfo.LastRunResult.ABORTED:
                        resultText = " Aborted by user";
                        break;
                }
                lastRunResultString = job.m_lastRunAttempted.ToString() + " (" + resultText + ")";
            }
            return lastRunResultString;
        }

        public string getScheduleString()
        {
            // The formatting is delegated to the job's schedule object.
            string schedule = m_backupJob.m_JobSchedule.getScheduleString();
            return schedule;
        }

        /// <summary>
        /// Logs first, then animates, then the switch may overwrite the image. So the animation
        /// stays visible only for operations the switch does not handle, such as eOP_MOVING_FILES.
        /// Scanning, transfer, pausing and done set a fixed image and a caption and refresh the
        /// tooltip. The message always goes to the destination panel, with updateToolTip passed
        /// along.
        /// </summary>
        public void statusUpdateHandler(BackupInfo bInfo)
        {
            BackupStatistics bStats = bInfo.m_Statistics;
            CurrentOperation currentOperation = bStats.m_operation;
            String rightPaneMsg = bStats.m_operationMsg;

            this.logStatusUpdate(bInfo);
            this.animateTabImage(currentOperation);

            bool updateToolTip = false;
            String runningStatus = "";
            switch (currentOperation)
            {
                case CurrentOperation.eOP_SCANNING:
                case CurrentOperation.eOP_TRANSFER_FILES:
                    ImageIndex = ImageResources.Indexes.m_playButtonImage;
                    Text = m_backupJob.m_Id.m_Name + " ( " + "Running" +" ) ";
                    runningStatus = "Running\r\n";
                    updateToolTip = true;
                    break;

                case CurrentOperation.eOP_PAUSING:
                    ImageIndex = ImageResources.Indexes.m_pauseButtonImage;
                    Text = m_backupJob.m_Id.m_Name + " ( " + "Paused" + " ) ";
                    runningStatus = "Paused\r\n";
                    updateToolTip = true;
                    break;

                case CurrentOperation.eOP_DONE:
                    ImageIndex = ImageResources.Indexes.m_playButtonDisabledImage;
                    Text = m_backupJob.m_Id.m_Name;
                    runningStatus = "Not Running\r\n";
                    updateToolTip = true;
                    break;

                case CurrentOperation.eOP_FILE_MOVE_START:
                case CurrentOperation.eOP_FILE_MOVE_END:
                    // Resets the progress baseline so the next file's move-progress logging is
                    // measured from zero.
                    this.m_lastProgressReported = 0;
                    updateToolTip = false;
                    break;

                default:
                    updateToolTip = false;
                    break;
            }
            if (updateToolTip)
            {
                this.updateToolTip(runningStatus);
            }

            m_BackupDestPanel.updateStatus(rightPaneMsg, bInfo, 1, updateToolTip);
        }

        public void updateToolTip(String runningStatus)
        {
            // Each label is left-aligned and padded to 20 characters so the values line up in
            // columns, and blank lines split the text into three groups.
            String toolTip = String.Format("{0,-20}{1}\r\n{2,-20}{3}\r\n\r\n{4,-20}{5}\r\n{6,-20}{7}\r\n\r\n{8,-20}{9}\r\n{10,-20}{11}\r\n{12,-20}{13}",
                    "Name:", m_backupJob.m_Id.m_Name,
                    "Last Run:", this.getLastRunStatus(m_backupJob),
                    "Guid:", m_backupJob.m_Id.m_Guid,
                    "Destination:", m_backupJob.m_DestDir,
                    "Schedule:", this.getScheduleString(),
                    "Status:", runningStatus,
                    "Created:", m_backupJob.m_createDate.ToLongDateString() + " " + m_backupJob.m_createDate.ToLongTimeString());
            this.ToolTipText = toolTip;
        }

        /// <summary>
        /// Throttled frame stepper. The image advances only when more than 450 ms have passed since
        /// the last change, however often status updates arrive. On the first call,
        /// m_lastJobTabAnimated is DateTime's default, so the image advances at once and the index
        /// goes 0 to 1, then 2, then 0. The paused operation cycles the set that starts with the
        /// pause image; all others cycle the set that starts with the play image.
        /// </summary>
        void animateTabImage(CurrentOperation operation)
        {
            TimeSpan diff = DateTime.Now.Subtract(m_lastJobTabAnimated);
            long diffMilliseconds = diff.Ticks / TimeSpan.TicksPerMillisecond;
            int[] savingImages = { ImageResources.Indexes.m_pauseButtonImage, ImageResources.Indexes.m_saveButtonImage, ImageResources.Indexes.m_saveMultipleButtonImage };
            int[] loadingImages = { ImageResources.Indexes.m_playButtonImage, ImageResources.Indexes.m_saveButtonImage, ImageResources.Indexes.m_saveMultipleButtonImage };
            if (diffMilliseconds > 450)
            {
                m_lastJobTabAnimated = DateTime.Now;
                m_animateImageIndex = (m_animateImageIndex + 1) % 3;
                ImageIndex = (operation == CurrentOperation.eOP_PAUSED) ? savingImages[m_animateImageIndex] : loadingImages[m_animateImageIndex];
            }
        }

        /// <summary>
        /// Chooses a log level per operation. Paused reports are never logged. Any report carrying
        /// an exception is a warning with that exception. Routine phase changes are Info, and
        /// failed or no-disk moves are Warn. Operations not named here are Info when the job has
        /// extra logging, else Debug.
        /// </summary>
        void logStatusUpdate(BackupInfo bInfo)
        {
            BackupStatistics bStats = bInfo.m_Statistics;
            CurrentOperation currentOperation = bStats.m_operation;
            BackupJob job = bInfo.m_Job;
            String rightPaneMsg = bStats.m_operationMsg;
            // CR/LF pairs are replaced so a multi-line status message becomes a single log line.
            string status = "Job <" + job.m_Id.m_Name + ">  " + rightPaneMsg.Replace("\r\n", ",   ");

            if (currentOperation == CurrentOperation.eOP_PAUSED)
            {
                return;
            }

            if (bInfo.m_LastException != null)
            {
                log.Warn(status, bInfo.m_LastException);
            }
            else if (currentOperation == CurrentOperation.eOP_DONE ||
                    currentOperation == CurrentOperation.eOP_SCANNING ||
                    currentOperation == CurrentOperation.eOP_PAUSING ||
                    currentOperation == CurrentOperation.eOP_TRANSFER_FILES ||
                    currentOperation == CurrentOperation.eOP_FILE_MOVE_COMPLETE)
            {
                log.Info(status);
            }
            else if (currentOperation == CurrentOperation.eOP_FILE_MOVE_COMPLETE_EXCEPTION ||
                     currentOperation == CurrentOperation.eOP_FILE_MOVE_COMPLETE_NODISK ||
                     currentOperation == CurrentOperation.eOP_FILE_MOVE_FAILED)
            {
                log.Warn(status);
            }
            else if (currentOperation == CurrentOperation.eOP_MOVING_FILES)
            {
                // Logs move progress at most about once per tenth of the current file size.
                // Example: size 1000 gives period 100. Progress 250 with a baseline of 0 gives
                // 250/100 = 2, so it logs and stores 250. Progress 320 then gives 70/100 = 0, so
                // it skips. Files smaller than 10 give a period of 0 and are never logged here.
                long period = bInfo.m_Statistics.m_fileStats.m_currentSize / 10;
                if (period != 0)
                {
                    long diff = bInfo.m_Statistics.m_fileStats.m_inProgress - this.m_lastProgressReported;
                    if(diff / period > 0)
                    { 
                        this.m_lastProgressReported = bInfo.m_Statistics.m_fileStats.m_inProgress;
                        if (job.m_extraLoggingEnabled)
                        {
                            log.Info(status);
                        }
                        else
                        {
                            log.Debug(status);
                        }
                    }
                }
            }
            else if (job.m_extraLoggingEnabled)
            {
                log.Info(status);
            }
            else
            {
                log.Debug(status);
            }
        }

        /// <summary>
        /// Returns the job bound by setJob, or null if none has been bound yet.
        /// </summary>
        public BackupJob getBackupJob()
        {
            return m_backupJob;
        }
    }
}
