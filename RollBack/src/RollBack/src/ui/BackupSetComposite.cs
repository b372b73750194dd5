using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using RollBack.src.ui;
using RollbackLib.src.utils;
using RollBackLib.src.utils;
using RollBackLib.src.core;
using log4net;

namespace RollBack.src.ui
{
    /// <summary>
    /// This is the main UI composite class that contains 
    /// multiple tabs and a toolbar to perform backups and
    /// restore.
    /// </summary>
    public partial class BackupSetComposite : UserControl
    {      
        /// <summary>
        /// Get our own logger class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BackupSetComposite));
                
        /// <summary>
        /// Backup runner instance
        /// </summary>
        public BackupRestoreRunner m_backupRunner = null;

        /// <summary>
        /// Instance of Event handlers to access from BackupJobTab
        /// </summary>
        private BackupJobTabEventHandlers m_jobTabEventHandlers;

        /// <summary>
        /// Constructor that initializes UI components including
        /// the toolbar images.
        /// </summary>
        public BackupSetComposite()
        {
            InitializeComponent();
            m_backupSetTabs.ImageList = ImageResources.m_resources.m_imageList;            
        }

        public  void setEventHandler(BackupJobTabEventHandlers handlers)
        {
            m_jobTabEventHandlers = handlers;
        }

        /// <summary>
        /// Handler for drawing of each new backup job tab in the
        /// backup set.  We use this method because we can have 
        /// a horizontal tabs
        /// </summary>
        /// <param name="sender">Source of the Event.</param>
        /// <param name="e">Associated Event Information.</param>
        private void m_backupSetTab_DrawItem(object sender, DrawItemEventArgs e)
        {            
            TabPage tabPage = m_backupSetTabs.TabPages[e.Index];            
            //Get the area of the tab rectangle.
            Rectangle rect = m_backupSetTabs.GetTabRect(e.Index);
            SolidBrush FillBrush = new SolidBrush(SystemColors.MenuBar);
            SolidBrush TextBrush = new SolidBrush(SystemColors.ControlText);
            StringFormat strFormat = new StringFormat();
            Font font = new Font(e.Font, FontStyle.Regular);
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;
            bool backupInProgress = false;

            // If backup job is running on the tab, change the color to green
            BackupJobTab tab = (BackupJobTab)tabPage;
            if (tab != null)            
            {
                // The job is Running from the moment its run is registered, so the tab turns
                // green as soon as a backup thread is being started.
                BackupInfo.RunStatus status = tab.getBackupJob().m_RunningStatus;
                bool running = (status == BackupInfo.RunStatus.Running);
                if (running)
                {
                    backupInProgress = true; 
                    FillBrush.Color = Color.Green;
                    TextBrush.Color = Color.White;
                    font.Dispose();
                    font = new Font(e.Font, FontStyle.Bold);
                }                
            }
            
            //If we are currently painting the Selected TabItem we'll
            //change the brush colors and inflate the rectangle as well
            if (Convert.ToBoolean(e.State & DrawItemState.Selected) && !backupInProgress)
            {
                rect.Inflate(2, 2);
                FillBrush.Color = SystemColors.ActiveCaption;                
            }

            //Set up rotation for left and right aligned tabs
            if (m_backupSetTabs.Alignment == TabAlignment.Left || m_backupSetTabs.Alignment == TabAlignment.Right)
            {
                float RotateAngle = 90;
                if (m_backupSetTabs.Alignment == TabAlignment.Left)
                {
                    RotateAngle = 270;
                }
                // The centre uses integer halves, so an odd width or height drops half a pixel.
                PointF cp = new PointF(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
                e.Graphics.TranslateTransform(cp.X, cp.Y);
                e.Graphics.RotateTransform(RotateAngle);
                // After rotating, width and height swap and the rectangle is centred on the
                // origin. For example, an 80x27 tab at (10,5) has its centre at (50,18), and the
                // text is drawn in (-13,-40,27,80).
                rect = new Rectangle(-(rect.Height / 2), -(rect.Width / 2), rect.Height, rect.Width);
            }
            e.Graphics.FillRectangle(FillBrush, rect);
            e.Graphics.DrawString(tabPage.Text, font, TextBrush, rect, strFormat);
            // The transform is undone here so that later painting on this Graphics isn't
            // translated or rotated.
            e.Graphics.ResetTransform();
            // This disposes whichever font was last assigned, regular or bold.
            font.Dispose();
            FillBrush.Dispose();
            TextBrush.Dispose();
            strFormat.Dispose();
        }
         
        public void removeBackupJobTab(BackupJobTab tab)
        {
            // Only the tab control is changed here; the job manager's list is not touched.
            m_backupSetTabs.Controls.Remove(tab);            
        }

        public BackupJobTab addNewBackupJobTab(BackupJob job)
        {
            BackupJobTab tab = new BackupJobTab();                        
            addNewBackupJobTab(tab, job);  
            return tab;
        }      

        private void addNewBackupJobTab(BackupJobTab tab, BackupJob job)
        {            
            tab.setJob(job);
            //Set the handlers for the clickable buttons inside the tab.
            tab.m_BackupDestPanel.setButtonHandlers(
               new EventHandler(m_jobTabEventHandlers.m_startButtonClickHandler),
               new EventHandler(m_jobTabEventHandlers.m_pauseButtonClickHandler),
               new EventHandler(m_jobTabEventHandlers.m_advancedButtonClickHandler));
               
            // Drops are routed through this class so the drag-drop handler is looked up when the
            // drop happens, not when the tab is created.
            tab.m_FileList.m_fileListView.DragDrop +=
                new DragEventHandler(m_FileList_DragDrop);
            m_backupSetTabs.Controls.Add(tab);  
            // New tabs start with the idle tooltip until a run updates it.
            tab.updateToolTip("Not Running");
        }

        private void m_FileList_DragDrop(object sender, DragEventArgs e)
        {
            // With no drag-drop handler set, a drop on the file list is ignored.
            if (m_jobTabEventHandlers.m_dragDropHandler != null)
            {
                m_jobTabEventHandlers.m_dragDropHandler(sender, e);
            }
        }

        /// <summary>
        /// Get the selected tab from current backup set.  Returns null
        /// if tab  is not selected.
        /// </summary>        
        public BackupJobTab getSelectedBackupTab()
        {
            BackupJobTab selectedTab = null;
            // Could be 0 for only one tab present.
            if ((m_backupSetTabs.SelectedIndex >= 0) && (m_backupSetTabs.TabPages.Count > 0))
            {
                // Every page is assumed to be a BackupJobTab.
                selectedTab = (BackupJobTab)m_backupSetTabs.SelectedTab;
            }
            return selectedTab;
        }

        /// <summary>
        /// Returns the selected backup job of the selected tab.
        /// Returns null if a tab is not selected.
        /// </summary>        
        public BackupJob getSelectedBackupJob()
        {
            BackupJobTab tab = this.getSelectedBackupTab();
            BackupJob job =  tab != null ? tab.getBackupJob() : null;            
            return job;
        }

        /// <summary>
        /// Set an event function pointer to listen to event when 
        /// a tab is selected or un-selected.
        /// </summary>
        /// <param name="func"></param>
        internal void setJobTabSelectionHandler(TabControlEventHandler func)
        {
            // Each call adds another subscriber, so repeated calls fire the handler more than
            // once.
            m_backupSetTabs.Selected += new TabControlEventHandler(func);       
        }             

        /// <summary>
        /// Switch all of the FileList tab's view to show the 
        /// backup associated with them.
        /// </summary>
        internal void switchtoBackupListView()
        {
            log.Debug("Switching all tabs in BackupSetTabs to use the internal backup list.");
            foreach (TabPage tabPage in this.m_backupSetTabs.TabPages)
            {
                if (tabPage is  BackupJobTab)
                {
                    BackupJobTab t = (BackupJobTab)tabPage;                    
                    t.m_FileList.switchToBackupList();                    
                }
            }            
        }

        /// <summary>
        /// Switch all of the FileList tab views to show the 
        /// restore list
        /// </summary>
        internal void switchToRestoreListView()
        {
            log.Debug("Switching all tabs in BackupSetTabs to use the internal restore list.");
            foreach (TabPage tabPage in this.m_backupSetTabs.TabPages)
            {
                if (tabPage is BackupJobTab)
                {
                    BackupJobTab t = (BackupJobTab)tabPage;
                    t.m_FileList.switchToRestoreList();
                }
            }                        
        }                        
                        
        /// <summary>
        /// Event handler for multi-threaded version of startBackup
        /// which creates a new backup thread for the task.
        /// </summary>        
        public void startButtonClick(BackupInfo bInfo)
        {
            m_backupRunner.startBackup(bInfo);            
        }

        public void stopButtonClick()
        {
            m_backupRunner.stopCurrentBackup();            
        }

        public void pauseButtonClick()
        {
            BackupJobTab selectedTab = getSelectedBackupTab();
            if (selectedTab != null)
            {
                // pauseResume takes no job, so it acts on the runner's current backup, and it is
                // only called when some tab is selected.
                m_backupRunner.pauseResume();
            }           
        }        

        public void advancedButtonClick(Object sender, EventArgs e)
        {
            BackupJobTab selectedTab = getSelectedBackupTab();

            if (selectedTab != null)
            {
                AdvancedDialogForm form = new AdvancedDialogForm();
                form.updateForm(selectedTab, selectedTab.getBackupJob(), false);                
                // Display action copy/pop-up dialog                
                DialogResult res = form.ShowDialog();                
                // If the information in advanced dialog is ok update the current BackupJob                
                if (res  == DialogResult.OK)
                {                    
                    // The job is changed only on OK. Cancel leaves it as it was.
                    form.updateJob();                    
                }                                
                form.Dispose();
            }
        }

        /// <summary>
        /// Check if the user has modified the job information
        /// with respect to the last save file that was written
        /// or updated.
        /// </summary>
        /// <returns></returns>
        internal bool haveBackupJobsChanged()
        {
            bool changed = false;            
            // This takes the same lock as updateAndSaveAllBackupJobs, the job list object, while
            // the tabs are scanned.
            lock (m_backupRunner.m_JobManager.m_BackupJobList)
            {
                // A foreach cast throws InvalidCastException for any page that isn't a
                // BackupJobTab, unlike the "is" checks in the list-switching methods.
                foreach (BackupJobTab tab in this.m_backupSetTabs.TabPages)
                {
                    BackupJob job = tab.getBackupJob();
                    if (job != null)
                    {
                        
                        if (job.m_Modified)
                        {
                            changed = true;
                            // The first modified job is enough to report a change.
                            break;
                        }                            
                    }                    
                }
            }
            return changed;
        }

        /// <summary>
        /// Loop through the backup job tabs and update the jobs with
        /// information from UI.
        /// </summary>
        internal void updateAndSaveAllBackupJobs()
        {
            lock (m_backupRunner.m_JobManager.m_BackupJobList)
            {
                List<BackupJob> jobList;                               
                log.Info("Starting update of all backup jobs"); 
                jobList = new List<BackupJob>();                
                foreach (BackupJobTab tab in this.m_backupSetTabs.TabPages)
                {
                    BackupJob job = tab.getBackupJob();
                    if (job != null)
                    {
                        // Both path lists are rebuilt from the list views, so the UI state
                        // replaces whatever the job held before.
                        job.updateBackupPathList(toBackupItemList(tab.m_FileList.m_backupList));
                        job.m_RestorePathList = toBackupItemList(tab.m_FileList.m_restoreList);                        
                        // Jobs are saved in tab order, and tabs without a job are left out of the
                        // file.
                        jobList.Add(job);
                    }                    
                }

                // Save the jobs out so we can restore it
                if ((m_backupRunner != null) && (m_backupRunner.m_JobManager != null) && (m_backupRunner.m_JobManager.m_RootPath != null))
                {
                    XMLUtils.SaveObjectToXML(m_backupRunner.m_JobManager.m_RootPath, jobList);
                    // The flags are cleared only after SaveObjectToXML returns. If it throws, the
                    // jobs stay marked as modified.
                    foreach (BackupJob job in jobList)
                    {
                        job.m_Modified = false;
                    }
                    log.Info("Finished updating and saving " + jobList.Count + " backup jobs");
                }
                else
                {
                    log.Warn("Did not save backup jobs since RootPath is null");
                }                
            }
        }

        /// <summary>
        /// Converts a ListViewItem list to BackupItem list
        /// </summary>        
        private List<BackupItem> toBackupItemList(List<ListViewItem> inputList)
        {
            List<BackupItem> outputList = new List<BackupItem>();
            foreach (ListViewItem item in inputList)
            {
                BackupItem b = new BackupItem(item.Text, item.Checked);
                outputList.Add(b); 
            }
            return outputList;
        }

        /// <summary>
        /// Stop the backup thread and synchronously write the backup
        /// job list
        /// </summary>
        internal void shutdown()
        {
            // Threads are stopped before the lists are collected and written, so no backup is
            // still running during the final save.
            m_backupRunner.stopAllThreads();
            updateAndSaveAllBackupJobs();
        }

        /// <summary>
        /// Load the BackupSets from previous file, create the tabs and return the number of sets successfully created
        /// </summary>        
        internal int loadSavedBackupSets(String file)
        {
            int sets = 0;
            AppUI.showStatusMessage("Loading job file <" + file + ">");
            // The callback returns 1 for ERROR, when data holds the Exception, and 0 for INFO,
            // when data holds a message. Any other result also returns 0.
            JobManager.BackupDelegate callback = delegate(JobManager.DResult dresult, int param1, Object data)
            {
                int exitCode = 0;
                switch (dresult)
                {
                    case JobManager.DResult.GotException:
                        Exception e = (Exception)data;
                        log.Warn("Caught an exception when trying to load file <" + file + ">", e);
                        AppUI.ShowException("Application will continue without loading previous backup jobs.\r\n" +
                            "Caught an exception when trying to load file <" + file + ">", e);
                        exitCode = 1;
                        break;

                    case JobManager.DResult.LogMsg:
                        log.Info((String)data);                        
                        exitCode = 0;                        
                        break;

                }
                return exitCode;
            };

            // This locks the JobManager itself, not its job list.
            lock (m_backupRunner.m_JobManager)
            {
                JobManager jm = m_backupRunner.m_JobManager;
                // The tabs of the jobs loaded before go with them, so only this file's jobs show.
                m_backupSetTabs.TabPages.Clear();
                jm.LoadSavedBackupSets(file, callback);
                // One tab is created for each job in the manager's list after loading.
                foreach (BackupJob job in jm.m_BackupJobList)
                {
                    // Each job is caught on its own, so one tab that fails doesn't stop the rest,
                    // and sets counts only the tabs that were created.
                    try
                    {
                        BackupJobTab jobTab = addNewBackupJobTab(job);                        
                        // The job keeps a reference to its tab so it can update the tab later.
                        job.setData(jobTab);
                        sets++;
                    }
                    catch (Exception e)
                    {
                        log.Warn("Caught an exception when trying to load file <" + file + ">", e);
                        AppUI.ShowException("Caught an exception when trying to load file <" + file + ">", e);
                    }                    
                }
            }
            return sets;
        }

        internal void newBackupJob()
        {
            try
            {
                //Create a new empty backup job
                BackupJob job = new BackupJob();
                // The default destination is set before the dialog opens so the form can show it.
                job.m_DestDir = AppUtils.getDefaultBackupLocation(Application.UserAppDataRegistry);
                BackupJobTab newTab = new BackupJobTab();
                AdvancedDialogForm form = new AdvancedDialogForm();
                // This passes true for a new job, where advancedButtonClick passes false for an
                // existing one.
                form.updateForm(newTab, job, true);
                newTab.setJob(job);
                try
                {
                    // On Cancel nothing is registered, and the job and tab are dropped.
                    if (DialogResult.OK == form.ShowDialog())
                    {
                        // This is a new job that we are creating
                        m_backupRunner.m_JobManager.AddBackupJob(job, newTab);
                        addNewBackupJobTab(newTab, job);                       
                        // Store a reference to the tab that we created in the object to update it later
                        job.setData(newTab);
                        // The tab caption comes from the name entered in the dialog.
                        newTab.Text = job.m_Id.m_Name;
                        AppUI.showStatusMessage("Added new backup job <" + job.m_Id.m_Name + ">");
                    }                                        
                }
                catch (BackupException e)
                {
                    String msg = "Could not create BackupJob";
                    log.Warn(msg, e);
                    AppUI.ShowErrorMessage(msg + "\r\n" + e.Message);
                }
                form.Dispose();
            }
            catch (BackupException e)
            {
                String msg = "Cannot create new Backup job";
                log.Warn(msg, e);
                AppUI.ShowException(msg, e);                
            }
        }

    }
}
