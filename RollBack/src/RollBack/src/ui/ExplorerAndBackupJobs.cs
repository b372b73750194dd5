/*
 * Hosts the main backup window as a WinForms control: an upper tab strip (welcome, backup
 * explorer, and later log messages, restore view and job history) above a lower panel holding the
 * backup job set. The constructor ties a BackupRestoreRunner to statusUpdateHandler and starts its
 * scheduler thread. afterShown must run once the window handle exists: it enables marshalling of
 * runner updates onto the UI thread and builds the remaining tabs. Each update is routed by its
 * CurrentOperation to the job's tab, the file error dialog, the history viewer, a queued e-mail
 * task or job removal. On exit, shutdownThreads and shutdown detach the log viewer, stop runner
 * threads, save jobs and history, and write UI settings back.
 */
using RollBack.src.ui.ExplorerView;
using RollBackLib.src.core;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RollBack.src.ui
{
    /// <summary>
    /// Shares one BackupRestoreRunner with BackupSetComposite and turns its button, tab and status
    /// events into start, pause, stop, restore and delete runs.
    /// </summary>
    public class ExplorerAndBackupJobs : UserControl
    {
        /// <summary>
        /// Public and also handed to m_backupSetComposite as m_backupRunner, so both controls drive
        /// the same runner and job manager.
        /// </summary>
        public BackupRestoreRunner m_backupRestoreRunner;
        /// <summary>
        /// False until afterShown sets it. While false, statusUpdateHandler drops updates instead
        /// of calling Invoke, because Invoke needs a created window handle.
        /// </summary>
        private bool m_handleCreated;
        private static readonly ILog log = LogManager.GetLogger(typeof(ExplorerAndBackupJobs));

        private IContainer components;
        private SplitContainer m_splitContainer;
        public BackupSetComposite m_backupSetComposite;
        private Explorer2PaneView m_explorerTopPanel;
        private TabControl m_explorerTabControl;
        private TabPage m_backupViewTab;
        private TabPage m_logMessageViewerTab;
        private LogMessageViewer m_logMessageViewer;
        private TabPage m_restoreViewTab;
        private Explorer2PaneView m_restoreViewPanel;
        private JobHistoryViewer m_jobHistoryViewer;
        private TabPage m_jobHistoryTab;
        private TabPage m_welcomeTab;
        private WelcomeUserControl m_welcomeUserControl1;

        public ExplorerAndBackupJobs()
        {
            // Set statically before any e-mail code runs, so every later SendEmail uses the tables
            // under the app data folder.
            EmailAndSmtpTable.m_EmailTableFile = AppUI.getAppDataPath() + @"/EmailTable.xml";
            EmailAndSmtpTable.m_SmtpTableFile = AppUI.getAppDataPath() + @"/SmtpTable.xml";

            InitializeComponent();
            // The job panel starts hidden while the Welcome tab is showing. restoreUISettings or
            // selecting a work tab expands it.
            m_splitContainer.Panel2Collapsed = true;

            m_explorerTabControl.ImageList = ImageResources.m_resources.m_imageList;
            // One dialog instance is reused for every file error. Together with m_showExceptions
            // passed by ref, this lets the user silence further error popups for the rest of a
            // run.
            m_fileErrorsDialog = new FileErrorsDialog();

            // The runner calls statusUpdateHandler from its own threads, so that handler marshals
            // each update onto the UI thread.
            m_backupRestoreRunner = new BackupRestoreRunner(statusUpdateHandler);
            m_backupSetComposite.m_backupRunner = m_backupRestoreRunner;

            // The start button doubles as pause (see startButtonClick), so no separate pause
            // handler is passed to the job tabs.
            BackupJobTabEventHandlers eventHandlers = new BackupJobTabEventHandlers(
                new EventHandler(startButtonClick),
                new EventHandler(stopButtonClick),
                new EventHandler(advancedButtonClick),
                new EventHandler(dragDropHandler));

            m_backupSetComposite.setJobTabSelectionHandler(new TabControlEventHandler(backupJobTabSelectionEventHandler));
            m_backupSetComposite.setEventHandler(eventHandlers);

            // Started last, after every handler is attached. Updates it sends before afterShown
            // are dropped, because m_handleCreated is still false.
            m_backupRestoreRunner.startSchedulerThread();
        }

        /// <summary>
        /// Called from afterShown. The log viewer tab is added first so the log4net appender is
        /// bound before the restore and history tabs log anything. History data is loaded only
        /// after its viewer exists.
        /// </summary>
        private void createOtherTabs()
        {
            addLogMessageViewerTab();
            addRestoreTab();
            addJobHistoryTab();

            if (m_jobHistoryViewer != null)
            {
                string historyDataFile = AppUI.getSettingsFile();
                m_jobHistoryViewer.loadHistoryData(historyDataFile);
            }

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs after settings load. When the Welcome tab is not the start tab, this selects the
        /// backup view, shows the job panel and applies the saved splitter position.
        /// </summary>
        public void restoreUISettings()
        {
            m_welcomeUserControl1.m_showWelcomTabAtStartup.Checked = RollBackUI.RollbackUI.Default.ShowWelcomeTabAsStartTab;

            if (!RollBackUI.RollbackUI.Default.ShowWelcomeTabAsStartTab)
            {
                m_explorerTabControl.SelectedTab = m_backupViewTab; // make explorer backup view the default

                m_splitContainer.Panel2Collapsed = false;
                int splitterDistance = RollBackUI.RollbackUI.Default.ExplorerAndBackupJobsSplitter2Height;
                // The saved distance is used only if it lies strictly between the two minimum
                // sizes. For example, with Height 473 and both minimums 40, only 41 to 432 is
                // accepted; 500 is logged and the designer value 270 stays.
                if (splitterDistance > m_splitContainer.Panel1MinSize && splitterDistance < m_splitContainer.Height - m_splitContainer.Panel2MinSize)
                {
                    m_splitContainer.SplitterDistance = RollBackUI.RollbackUI.Default.ExplorerAndBackupJobsSplitter2Height;
                }
                else
                {
                    log.Warn("Invalid splitter distance <" + splitterDistance + "> Panel1MinSize=" + m_splitContainer.Panel1MinSize + " Panel2MinSize=" + m_splitContainer.Panel2MinSize);
                }
            }
        }

        /// <summary>
        /// Built at runtime rather than in InitializeComponent. The viewer fills the tab, and the
        /// tab is appended after the restore tab.
        /// </summary>
        private void addJobHistoryTab()
        {
            m_jobHistoryViewer = new JobHistoryViewer();
            m_jobHistoryViewer.Dock = System.Windows.Forms.DockStyle.Fill;

            m_jobHistoryTab = new TabPage();
            m_jobHistoryTab.ToolTipText = "History of all the backup jobs";
            m_jobHistoryTab.Text = "Backup History";
            m_jobHistoryTab.Controls.Add(m_jobHistoryViewer);
            m_jobHistoryTab.ImageIndex = ImageResources.Indexes.m_historicalGraphImage;
            m_explorerTabControl.Controls.Add(m_jobHistoryTab);
        }

        /// <summary>
        /// The appender is disabled first, so log messages raised while threads wind down are no
        /// longer pushed to the viewer control. The runner's result is returned unchanged.
        /// </summary>
        internal bool shutdownThreads()
        {
            if (m_log4NetAppender != null)
            {
                m_log4NetAppender.m_disabled = true;
            }
            bool rv = m_backupRestoreRunner.stopAllThreads();
            return rv;
        }

        /// <summary>
        /// The composite saves job data first. History is then written to the runner's root save
        /// path, and the Welcome checkbox and splitter distance are copied into the settings
        /// object. Saving that object is left to the caller.
        /// </summary>
        internal void shutdown()
        {
            if (m_log4NetAppender != null)
            {
                m_log4NetAppender.m_disabled = true;
            }
            // make sure job data is saved
            m_backupSetComposite.shutdown();

            if (m_jobHistoryViewer != null)
            {
                string dataFile = m_backupRestoreRunner.getRootFileSavePath();
                m_jobHistoryViewer.saveHistoryData(dataFile);
            }

            RollBackUI.RollbackUI.Default.ShowWelcomeTabAsStartTab = m_welcomeUserControl1.m_showWelcomTabAtStartup.Checked;
            RollBackUI.RollbackUI.Default.ExplorerAndBackupJobsSplitter2Height = m_splitContainer.SplitterDistance;
        }

        /// <summary>
        /// Every selection first expands the job panel. The history, log and welcome tabs collapse
        /// it again because they do not act on a job. The restore and backup list switches happen
        /// only when a job is selected.
        /// </summary>
        void m_explorerTabControl_Selected(object sender, TabControlEventArgs e)
        {
            TabControl tc = (TabControl)sender;
            BackupJob job = m_backupSetComposite.getSelectedBackupJob();

            if (tc != null && tc.SelectedTab != null)
            {
                m_splitContainer.Panel2Collapsed = false;

                if (job != null)
                {
                    // m_restoreViewData stays null until addRestoreTab runs, so this guard covers
                    // tab changes made before afterShown.
                    if (tc.SelectedTab == m_restoreViewTab && m_restoreViewData != null)
                    {
                        log.Debug("Switching to RestoreViewTab for Job " + job.GetKey());
                        updateRestoreView();
                        m_backupSetComposite.switchToRestoreListView();
                    }
                    else if (tc.SelectedTab == m_backupViewTab)
                    {
                        log.Debug("Switching to BackupViewTab for Job " + job.GetKey());
                        m_backupSetComposite.switchtoBackupListView();
                    }
                }

                if (tc.SelectedTab == m_jobHistoryTab ||
                    tc.SelectedTab == m_logMessageViewerTab ||
                    tc.SelectedTab == m_welcomeTab)
                {
                    m_splitContainer.Panel2Collapsed = true;
                }
            }
        }

        /// <summary>
        /// Re-roots the restore explorer at the selected job, but only when the job name differs
        /// ignoring case. With root "Photos", selecting job "photos" does nothing. Selecting "Docs"
        /// sets root "Docs", path "Docs\", the job's final destination directory, and refreshes one
        /// level.
        /// </summary>
        private void updateRestoreView()
        {
            BackupJobTab jobTab = m_backupSetComposite.getSelectedBackupTab();
            if (jobTab == null)
            {
                return;
            }

            BackupJob job = jobTab.getBackupJob();
            string jobName = job.m_Id.m_Name;
            if (!jobName.Equals(m_restoreViewData.RootDisplayNode, StringComparison.InvariantCultureIgnoreCase))
            {
                m_restoreViewData.RootDisplayNode = jobName;
                m_restoreViewData.RootDisplayNodePath = jobName + @"\";
                m_restoreViewData.m_restoreDir = job.getFinalDestinationDir();
                m_restoreViewPanel.RefreshRootNode(1);   // only want to update root
            }
        }

        /// <summary>
        /// Fires when the selected backup job tab changes. TabPageIndex is -1 when no job tab
        /// remains, and the restore view is refreshed only while the restore tab is showing.
        /// </summary>
        void backupJobTabSelectionEventHandler(object sender, TabControlEventArgs e)
        {
            if (e.TabPageIndex >= 0)
            {
                TabPage selectedTab = m_explorerTabControl.SelectedTab;
                if(selectedTab == m_restoreViewTab)
                {
                    if (m_restoreViewData != null)
                    {
                        updateRestoreView();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the composite's return value through unchanged.
        /// </summary>
        internal int LoadSavedBackupSets(string file)
        {
            int rv = m_backupSetComposite.loadSavedBackupSets(file);
            return rv;
        }

        /// <summary>
        /// Called on runner threads. Invoke is synchronous, so the runner thread waits until the UI
        /// thread has handled the update. If the update throws, the error is logged and shown, and
        /// the current backup is stopped.
        /// </summary>
        public void statusUpdateHandler(BackupInfo bInfo)
        {
            MethodInvoker invoker = new MethodInvoker(delegate
                {
                    statusUpdateHandlerDelegated(bInfo);
                }
            );

            try
            {
                if (m_handleCreated)
                {
                    Invoke(invoker);
                }
            }
            catch (Exception e)
            {
                string msg = "Caught an exception while calling statusUpdateHandler.  Backup operation will be stopped";
                log.Error(msg, e);
                // will stop backup...
                AppUI.ShowException(msg, e);
                m_backupRestoreRunner.stopCurrentBackup();
            }
        }

        /// <summary>
        /// Runs on the UI thread. A job's getData holds its BackupJobTab; an update with no job or
        /// tab is either a SaveJob request or only logged.
        /// </summary>
        private void statusUpdateHandlerDelegated(BackupInfo bInfo)
        {
            BackupRestoreRunner.Task jobFinished = null;

            BackupStatistics stats = bInfo.m_Statistics;
            CurrentOperation co = stats.m_operation;

            BackupJob job = bInfo.m_Job;
            string smsg = stats.m_operationMsg;
            BackupJobTab jobTab = null;
            if(job != null)
            {
                jobTab = (BackupJobTab)bInfo.m_Job.getData();
            }
            if (jobTab != null)
            {
                string msg = "Job <" + job.m_Id.m_Name + ">  ";
                if(smsg != null)
                {
                    msg += smsg.Replace("\r\n", ",   ");
                }

                // The job tab always receives the update first, whatever operation it reports.
                jobTab.statusUpdateHandler(bInfo);
                // jobKey identifies the job in the file error dialog by name and Guid.
                string jobKey = job.m_Id.m_Name + "         Guid=" + job.m_Id.m_Guid;
                switch (co)
                {
                    case CurrentOperation.Failure:
                    case CurrentOperation.ErrorInScheduler:
                    case CurrentOperation.FileError:
                    {
                        // The dialog may clear m_showExceptions through the ref, which silences
                        // later error popups until the flag is reset at BackupFinished or at the
                        // next start.
                        showFileError(jobKey, smsg, ref m_showExceptions);
                        break;
                    }
                    case CurrentOperation.BackupFinished:
                    {
                        // Re-enabled here so the next run shows errors again, even if the user
                        // silenced them during this one.
                        m_showExceptions = true;  // prepare for new jobs
                        // add status to history.  successful or not
                        if (m_jobHistoryTab != null)
                        {
                            // The job's success flag is copied into the statistics before they are
                            // recorded, so the history entry shows whether the run succeeded.
                            bInfo.m_Statistics.m_lastRunSuccess = bInfo.m_Job.m_lastRunSuccess;
                            m_jobHistoryViewer.addJobToHistory(bInfo.m_Statistics);
                        }
                        
                        // defer email sending to back thread.  this makes ui more responsive
                        if (jobFinished == null)
                        {
                            jobFinished = new BackupRestoreRunner.Task(delegate() { sendJobFinishedEmail(bInfo); });
                        }
                        // The e-mail is queued on the runner's task thread so the UI thread does
                        // not wait on SMTP.
                        // defer user  notification to email thread
                        m_backupRestoreRunner.addTask(jobFinished);
                        if (bInfo.isInteractiveBackup())
                        {
                            // This dialog is modal. Because the update arrived through Invoke, the
                            // runner thread also waits until the user closes it.
                            JobFinishedDialog dialog = new JobFinishedDialog();
                            dialog.setStatus(smsg, bInfo);
                            dialog.ShowDialog();
                        }

                        // A delete run removes the job and its tab only if it was not stopped. A
                        // stopped delete keeps the job listed.
                        if (bInfo.isDeleteOperation())
                        {
                            // only safe way to check wether job was completed
                            if (bInfo.m_Statistics.m_backupWasStopped == false)
                            {
                                m_backupRestoreRunner.m_JobManager.removeBackupJob(jobTab.getBackupJob());

                                m_backupSetComposite.removeBackupJobTab(jobTab);
                            }
                        }
                        break;
                    }
                    default:
                    {
                        // m_LastExceptionDisplayed makes each exception pop up at most once, even
                        // though the same BackupInfo is reported many times.
                        if (bInfo.m_LastException != null && !bInfo.m_LastExceptionDisplayed)
                        {
                            bInfo.m_LastExceptionDisplayed = true;
                            AppUI.ShowException(bInfo.m_Statistics.m_operationMsg, bInfo.m_LastException, ref m_showExceptions);
                        }
                        break;
                    }
                }
            }
            else if (bInfo.m_Statistics.m_operation == CurrentOperation.SaveJob)
            {
                // SaveJob updates carry no job tab. They save all jobs only when the composite
                // reports changes, avoiding needless writes.
                if(m_backupSetComposite.haveBackupJobsChanged())
                {
                    m_backupSetComposite.updateAndSaveAllBackupJobs();
                }
            }
            else
            {
                log.Warn("There is not BackupJobTab associated with job <" + bInfo.m_Job.GetKey() + ">");
            }
        }

        /// <summary>
        /// Runs on the runner's task thread. The HTML body is made of the end status, item and new
        /// directory lists, a stats table and a file types table. Each recipient is sent
        /// separately, so one failed address does not stop the others. The failure popup appears
        /// only for interactive runs.
        /// </summary>
        private void sendJobFinishedEmail(BackupInfo bInfo)
        {
            BackupJob job = bInfo.m_Job;
            if (job.m_EmailList.Count > 0)
            {
                string subject = "Backup Job '" + job.m_Id.m_Name + "' Finished";
                string detailMsg = " ' for job '" + job.m_Id.m_Name + "'";
                string msg = bInfo.createJobEndStatus();
                string fileList = bInfo.createItemList();
                string dirList = bInfo.createRecentlyCreatedDirectoryList();
                string statsTable = bInfo.createStatsHtmlTable();
                string fileTypesTable = bInfo.createFileTypesHtmlTable();
                msg += "<BR><BR>" + fileList + dirList + statsTable + "<BR><BR>" + fileTypesTable;
                log.Info("Emailing: " + msg);
                foreach (string emailId in job.m_EmailList)
                {
                    try
                    {
                        EmailAndSmtpTable.SendEmail(subject, msg, detailMsg, emailId);
                    }
                    catch (System.Exception e)
                    {
                        log.Warn("Could not send email.", e);
                        if (bInfo.isInteractiveBackup())
                        {
                            AppUI.ShowException("Could not send email.", e);
                        }
                    }
                }
            }
            else
            {
                log.Info("No email id selected for end of job notification");
            }
        }

        // declare our own variables for dialogs.  this way backup and restore view can have its own settings if required
        FileErrorsDialog m_fileErrorsDialog;
        /// <summary>
        /// Reset at the start of each run and at BackupFinished. Cleared by dialogs through ref to
        /// stop repeated popups.
        /// </summary>
        bool m_showExceptions = true;
        /// <summary>
        /// If the user chooses Abort in the dialog, the current backup is stopped. Any other answer
        /// lets the run continue.
        /// </summary>
        private void showFileError(string jobKey, string msg, ref bool show)
        {
            DialogResult rv = m_fileErrorsDialog.showFileError(jobKey, msg, ref show);
            if (rv == DialogResult.Abort)
            {
                m_backupRestoreRunner.stopCurrentBackup();
            }
        }

        /// <summary>
        /// One button serves two purposes: it pauses a running job and starts a stopped one. It
        /// does nothing when no job is selected.
        /// </summary>
        void startButtonClick(object sender, EventArgs e)
        {      
            BackupJob job = m_backupSetComposite.getSelectedBackupJob();
            if (job != null)
            {
                if (job.isRunning())
                {
                    m_backupSetComposite.pauseButtonClick();
                }
                else
                {
                    startBackupJob(job);
                }
            }
        }

        /// <summary>
        /// All jobs are saved first. A save failure is reported but does not block the start. Only
        /// one run may be active at a time. A disabled job starts only if the user answers Yes; No
        /// or Cancel ends here.
        /// </summary>
        private void startBackupJob(BackupJob job)
        {
            m_showExceptions = true;    // reset before every new backup
            
            try
            {            
                m_backupSetComposite.updateAndSaveAllBackupJobs();
            }
            catch(System.Exception ex)
            {
                log.Warn("Could not save backup job", ex);
                AppUI.ShowException("Could not save current job", ex);
            }       
            
            try
            {    
                if (m_backupRestoreRunner.isRunning())
                {
                    log.Info("Backup is already running");
                    AppUI.ShowMessage("A Backup is already running");
                }
                else
                {
                    if (!job.m_Enabled)
                    {
                        DialogResult dr = AppUI.ShowMessage("This Backup job is currently disabled.  Do you want to enable it?", MessageBoxButtons.YesNoCancel);
                        if (dr == DialogResult.Yes)
                        {
                            job.m_Enabled = true;
                        }
                        else
                        {
                            log.Info("Jobs was cancelled by user action.  User did not want to re-enable this job.");
                            return;
                        }
                    }

                    BackupInfo.BackupType bt = BackupInfo.BackupType.BACKUP;
                    // The selected top tab decides the mode. Starting while the restore view is
                    // shown runs a RESTORE over m_RestorePathList instead of a backup.
                    if (m_explorerTabControl.SelectedTab == m_restoreViewTab)
                    {
                        bt = BackupInfo.BackupType.RESTORE;
                    }

                    List<BackupItem> backupList = null;
                    if (bt == BackupInfo.BackupType.RESTORE)
                    {
                        DialogResult dr = AppUI.ShowMessage("You have chosen to perform a resotre operation\r\nThis will copy files and folders from your backup to the original location\r\n\r\nDo you want to continue?",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dr == DialogResult.No)
                        {
                            log.Info("Jobs was cancelled by user action.  User did not want to run job in restore mode.");
                            return;
                        }
                        backupList = job.m_RestorePathList;
                    }
                    else
                    {
                        backupList = job.m_BackupPathList;
                    }

                    // Backup and restore both use the job's final destination directory; for a
                    // restore it is the source of the copied files.
                    string destDir = job.getFinalDestinationDir();
                    // information on the current backup
                    BackupInfo bInfo = new BackupInfo(backupList, destDir, bt, job, statusUpdateHandler);

                    m_backupSetComposite.startButtonClick(bInfo);

                }
            }
            catch (System.Exception ex)
            {
                log.Error("Caught an exception while starting backup", ex);
                AppUI.ShowException(ex.Message, ex, ref m_showExceptions);
            }
        }

        void stopButtonClick(object sender, EventArgs e)
        {
            m_backupSetComposite.stopButtonClick();
        }

        void pauseButtonClick(object sender, EventArgs e)
        {
            m_backupSetComposite.pauseButtonClick();
        }

        void advancedButtonClick(object sender, EventArgs e)
        {
            m_backupSetComposite.advancedButtonClick(sender, e);
        }

        /// <summary>
        /// Called after items are dropped onto a job tab, so dropped paths are saved at once.
        /// </summary>
        void dragDropHandler(object sender, EventArgs e)
        {
            m_backupSetComposite.updateAndSaveAllBackupJobs();
        }

        /// <summary>
        /// Null until afterShown builds the restore tab; the tab handlers check it before use.
        /// </summary>
        private RestoreData m_restoreViewData;
        private void addRestoreTab()
        {
            // The data object is created before the panel and handed to it. updateRestoreView
            // later re-roots it per job.
            m_restoreViewData = new RestoreData();
            m_restoreViewTab = new TabPage();
            m_restoreViewTab.ToolTipText = "Switch to Restore View to start restoring your backups";
            m_restoreViewTab.Text = "Restore Your Backup";
            
            m_restoreViewPanel = new Explorer2PaneView();
            m_restoreViewPanel.setExplorerData(m_restoreViewData);
            m_restoreViewPanel.Dock = DockStyle.Fill;
            m_restoreViewTab.Controls.Add(m_restoreViewPanel);
            m_restoreViewTab.ImageIndex = ImageResources.Indexes.m_restoreBackupImage;
            m_explorerTabControl.Controls.Add(m_restoreViewTab);
        }

        /// <summary>
        /// Found by name on the root logger. It stays null if that appender is missing or of
        /// another type; every use checks for null.
        /// </summary>
        private RollbackAppender m_log4NetAppender;
        private void addLogMessageViewerTab()
        {            
            this.SuspendLayout();
            m_logMessageViewerTab = new TabPage();
            m_logMessageViewerTab.ToolTipText = "View important log messages generated by the application.";
            m_logMessageViewerTab.Text = "Message Viewer";
            m_logMessageViewer = new LogMessageViewer();
            m_logMessageViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            m_logMessageViewerTab.Controls.Add(m_logMessageViewer);
            m_logMessageViewerTab.ImageIndex = ImageResources.Indexes.m_logMessageImage;
            m_explorerTabControl.Controls.Add(m_logMessageViewerTab);
            try
            {
                Hierarchy hierarchy = log4net.LogManager.GetRepository() as Hierarchy;
                // If the repository is not a Hierarchy, the cast gives null, the dereference
                // throws, and the catch below logs it. The tab is still added, but receives no
                // messages.
                m_log4NetAppender = hierarchy.Root.GetAppender("RollbackAppender") as RollbackAppender;
                if (m_log4NetAppender != null)
                {
                    m_log4NetAppender.m_LogMessageViewer = m_logMessageViewer;
                }
            }
            catch (Exception e)
            {
                log.Error("Error loading RollbackAppender.  LogMessageViewer will not work.", e);
            }
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds the backup explorer rooted at "MyComputer". Both panes allow dragging items out
        /// but not dropping in, and the right pane shows no checkboxes. Items are dragged from here
        /// onto job tabs.
        /// </summary>
        private void setExplorerViewData()
        {
            ExplorerData explorerData = new ExplorerData();
            explorerData.RootDisplayNode = "MyComputer";
            // The trailing backslash makes the root path usable as a prefix when the file browser
            // builds child paths.
            explorerData.RootDisplayNodePath = explorerData.RootDisplayNode + @"\";    // need root paths for fileBrowser

            explorerData.m_leftData.m_allowDrag = true;
            explorerData.m_leftData.m_allowDrop = false;

            explorerData.m_rightData.m_allowDrag = true;
            explorerData.m_rightData.m_allowDrop = false;
            explorerData.m_rightData.m_itemsChecked = false;
            explorerData.m_rightData.m_checkBoxes = false;

            m_explorerTopPanel.setExplorerData(explorerData);
        }

        /// <summary>
        /// Clears only the history or the log viewer, whichever tab is showing. On any other tab it
        /// does nothing.
        /// </summary>
        internal void processClearButton()
        {
            if (m_explorerTabControl.SelectedTab == m_jobHistoryTab)
            {
                m_jobHistoryViewer.clearHistory();
            }
            else if (m_explorerTabControl.SelectedTab == m_logMessageViewerTab)
            {
                m_logMessageViewer.clearLogMessages();
            }
        }

        internal void createNewBackupJob()
        {
            m_backupSetComposite.newBackupJob();
        }

        /// <summary>
        /// Returns the job manager's root path, or null when no runner exists.
        /// </summary>
        internal string getCurrentBackupProfile()
        {
            string profileName = null;
            if (m_backupRestoreRunner != null)
            {
                profileName = m_backupRestoreRunner.m_JobManager.m_RootPath;
            }
            return profileName;
        }

        /// <summary>
        /// Refuses while any run is active. If the user asks to delete backed-up data, a
        /// DELETE_BACKUP run starts, and the job is removed later at BackupFinished only if that
        /// run was not stopped. Otherwise the job and tab are removed at once.
        /// </summary>
        internal void closeBackupJob()
        {
            BackupJobTab backupJobTab = m_backupSetComposite.getSelectedBackupTab();
            if (backupJobTab != null)
            {
                if (m_backupRestoreRunner.isRunning())
                {
                    AppUI.ShowMessage("Backup Job is currently running.  Cannot remove any BackupJob set");
                    return;
                }

                BackupJob backupJob = backupJobTab.getBackupJob();
                Dialogs.DeleteJobDialog dialog = new Dialogs.DeleteJobDialog();
                string msg = "Are you sure you want to remove Backup Set '" + backupJob.m_Id.m_Name + "'\r\n"
                + "Backup Path is <" + backupJob.m_DestDir + ">";
                DialogResult dr = dialog.showDeleteJobDialog(msg);
                if (DialogResult.OK == dr)
                {
                    if(dialog.m_deleteBackedUpDataCheckbox.Checked)
                    {
                        List<BackupItem> backupPaths = backupJob.m_BackupPathList;
                        string destDir = backupJob.getFinalDestinationDir();

                        BackupInfo bInfo = new BackupInfo(backupPaths, destDir, BackupInfo.BackupType.DELETE_BACKUP, backupJob, this.statusUpdateHandler);
                        m_backupSetComposite.startButtonClick(bInfo);
                    }
                    else
                    {
                        m_backupRestoreRunner.m_JobManager.removeBackupJob(backupJobTab.getBackupJob());
                        m_backupSetComposite.removeBackupJobTab(backupJobTab);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is set before the tabs are built, so runner updates are marshalled from this
        /// point on. A failure is logged and shown rather than thrown.
        /// </summary>
        internal void afterShown()
        {
            try
            {
                m_handleCreated = true;
                log.Info("Window handle has been created");
                setExplorerViewData();
                createOtherTabs();
            }
            catch (System.Exception ex)
            {
                AppUI.LogAndShowException("Could not start scheduler thread", ex);
            }
        }

        /// <summary>
        /// Disposes the designer components container when disposing, then defers to the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout: a split container with panels stacked top and bottom. The top
        /// holds the tab control with the Welcome and backup explorer tabs; the bottom holds the
        /// job set composite. Both panel minimums are 40, the bounds restoreUISettings checks, and
        /// the default splitter distance is 270.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_explorerTabControl = new System.Windows.Forms.TabControl();
            this.m_welcomeTab = new System.Windows.Forms.TabPage();
            this.m_welcomeUserControl1 = new WelcomeUserControl();
            this.m_backupViewTab = new System.Windows.Forms.TabPage();
            this.m_explorerTopPanel = new Explorer2PaneView();
            this.m_backupSetComposite = new BackupSetComposite();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.m_explorerTabControl.SuspendLayout();
            this.m_welcomeTab.SuspendLayout();
            this.m_backupViewTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_splitContainer
            // 
            this.m_splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_splitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_splitContainer.Name = "m_splitContainer";
            this.m_splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_explorerTabControl);
            this.m_splitContainer.Panel1MinSize = 40;
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_backupSetComposite);
            this.m_splitContainer.Panel2MinSize = 40;
            this.m_splitContainer.Size = new System.Drawing.Size(891, 473);
            this.m_splitContainer.SplitterDistance = 270;
            this.m_splitContainer.TabIndex = 0;
            // 
            // m_explorerTabControl
            // 
            this.m_explorerTabControl.Controls.Add(this.m_welcomeTab);
            this.m_explorerTabControl.Controls.Add(this.m_backupViewTab);
            this.m_explorerTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_explorerTabControl.ItemSize = new System.Drawing.Size(80, 25);
            this.m_explorerTabControl.Location = new System.Drawing.Point(0, 0);
            this.m_explorerTabControl.Name = "m_explorerTabControl";
            this.m_explorerTabControl.SelectedIndex = 0;
            this.m_explorerTabControl.ShowToolTips = true;
            this.m_explorerTabControl.Size = new System.Drawing.Size(891, 270);
            this.m_explorerTabControl.TabIndex = 0;
            this.m_explorerTabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.m_explorerTabControl_Selected);
            // 
            // m_welcomeTab
            // 
            this.m_welcomeTab.Controls.Add(this.m_welcomeUserControl1);
            this.m_welcomeTab.Location = new System.Drawing.Point(4, 29);
            this.m_welcomeTab.Margin = new System.Windows.Forms.Padding(2);
            this.m_welcomeTab.Name = "m_welcomeTab";
            this.m_welcomeTab.Padding = new System.Windows.Forms.Padding(2);
            this.m_welcomeTab.Size = new System.Drawing.Size(883, 237);
            this.m_welcomeTab.TabIndex = 0;
            this.m_welcomeTab.Text = "Welcome";
            this.m_welcomeTab.UseVisualStyleBackColor = true;
            // 
            // m_welcomeUserControl1
            // 
            this.m_welcomeUserControl1.BackColor = System.Drawing.Color.White;
            this.m_welcomeUserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_welcomeUserControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_welcomeUserControl1.Location = new System.Drawing.Point(2, 2);
            this.m_welcomeUserControl1.Margin = new System.Windows.Forms.Padding(2);
            this.m_welcomeUserControl1.Name = "welcomeUserControl1";
            this.m_welcomeUserControl1.Size = new System.Drawing.Size(879, 233);
            this.m_welcomeUserControl1.TabIndex = 0;
            // 
            // m_backupViewTab
            // 
            this.m_backupViewTab.Controls.Add(this.m_explorerTopPanel);
            this.m_backupViewTab.ImageIndex = 1;
            this.m_backupViewTab.Location = new System.Drawing.Point(4, 29);
            this.m_backupViewTab.Name = "m_backupViewTab";
            this.m_backupViewTab.Padding = new System.Windows.Forms.Padding(3);
            this.m_backupViewTab.Size = new System.Drawing.Size(883, 237);
            this.m_backupViewTab.TabIndex = 0;
            this.m_backupViewTab.Text = "Backups - ExplorerView";
            this.m_backupViewTab.ToolTipText = "For Backups";
            this.m_backupViewTab.UseVisualStyleBackColor = true;
            // 
            // m_explorerTopPanel
            // 
            this.m_explorerTopPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_explorerTopPanel.Location = new System.Drawing.Point(3, 3);
            this.m_explorerTopPanel.Margin = new System.Windows.Forms.Padding(4);
            this.m_explorerTopPanel.Name = "m_explorerTopPanel";
            this.m_explorerTopPanel.Size = new System.Drawing.Size(877, 231);
            this.m_explorerTopPanel.TabIndex = 1;
            // 
            // m_backupSetComposite
            // 
            this.m_backupSetComposite.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_backupSetComposite.Location = new System.Drawing.Point(0, 0);
            this.m_backupSetComposite.Margin = new System.Windows.Forms.Padding(4);
            this.m_backupSetComposite.Name = "m_backupSetComposite";
            this.m_backupSetComposite.Size = new System.Drawing.Size(891, 199);
            this.m_backupSetComposite.TabIndex = 0;
            // 
            // ExplorerAndBackupJobs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_splitContainer);
            this.DoubleBuffered = true;
            this.Name = "ExplorerAndBackupJobs";
            this.Size = new System.Drawing.Size(891, 473);
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.m_explorerTabControl.ResumeLayout(false);
            this.m_welcomeTab.ResumeLayout(false);
            this.m_backupViewTab.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
