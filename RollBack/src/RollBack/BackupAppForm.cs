/*
 * Main window of a backup application: it builds the menus, toolbar, status bar and tray icon, and
 * passes every job command to the ExplorerAndBackupJobs panel it hosts. The constructor applies
 * the command-line flag and the saved window size. The backup-set file is loaded only later, in
 * the Shown handler. Closing is gated twice: a plain user close hides the window to the tray, and
 * a real shutdown is refused while BackupRestoreRunner.BackupRunning is set or while the panel's
 * threads won't stop. The two exit commands and FormClosing share the m_exitApplication flag.
 * "Start When Windows Starts" is tracked only by whether a shortcut file exists in the Startup
 * folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using System.IO;
using RollBack.src;
using RollBack.src.ui;
using RollBackUI;
using RollBackLib.src.core;
using RollBackLib.src.ui.Dialogs;
using RollBackUI.src.ui.Dialogs.Preferences;

namespace RollBack
{
    public class BackupAppForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// One AboutBox is created with the form and reused by both the Help menu and the tray
        /// menu.
        /// </summary>
        private readonly AboutBox m_aboutBox = new AboutBox();

		public BackupAppForm()
		{
            // Runs before any control exists, and so before the settings read in
            // setStartupProperties and the project load on Shown.
            AppUI.relocateAppFiles();

		    InitializeComponent();

		    // Loading the last backup set waits until the form is first shown, after
		    // setStartupProperties has already sized the window.
		    Shown += BackupAppForm_Shown;

            setStartupProperties();
		}

        private void BackupAppForm_Shown(object sender, EventArgs e)
        {
            // Layout stays suspended across the load and restore. ResumeLayout(false) then resumes
            // it without forcing an immediate layout pass.
            SuspendLayout();
            loadLastProject();
            m_driveAndBackupsetPanel.afterShown();
            // Despite the size having been applied in setStartupProperties, this call sets the
            // title bar and restores the panel's UI settings.
            setSavedApplicationSize();
            
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, false);
            ResumeLayout(false);
        }

        private void setStartupProperties()
        {
            // The whole argument is compared ignoring case, so "/minimized" matches but
            // "-Minimized" does not. Element 0, the executable path, never matches.
            string minimizedString = "/Minimized";
            bool bShowWindow = false;

            foreach (string programArg in Environment.GetCommandLineArgs())
            {
                if (programArg.Equals(minimizedString,
                                    StringComparison.CurrentCultureIgnoreCase))
                {
                    bShowWindow = true;
                }

            }
            // When the flag is present, the form goes to the tray from inside the constructor.
            // This is how a launch from the startup shortcut, which passes this flag, starts
            // hidden.
            if(bShowWindow) hideApplication();

            string startupFileShortcut = getStartupFileShortcut();
            // The check only reflects whether the shortcut file exists, overriding the Checked =
            // true set in InitializeComponent.
            startWhenWindowsStartsToolStripMenuItem.Checked = false;
            if (File.Exists(startupFileShortcut)) startWhenWindowsStartsToolStripMenuItem.Checked = true;

            Size currentSize = RollbackUI.Default.ApplicationSize;
            log.Debug("Got application size as "+ currentSize.ToString());

            m_driveAndBackupsetPanel.Dock = DockStyle.Fill;
            Dock = DockStyle.Fill;
            // Each dimension is raised to a minimum of 800x640 on its own. For example, a saved
            // 600x900 becomes 800x900, and 1024x500 becomes 1024x640.
            if (currentSize.Width < 800) currentSize.Width = 800;
            if (currentSize.Height < 640) currentSize.Height = 640;
            
            log.Debug("Changing application size to " + currentSize.ToString());
            Size = currentSize;
        }

		private void setSavedApplicationSize()
		{
		    try
		    {
                // The title combines the assembly version with SVNVersionInfo.Revision. A failure
                // here or in restoreUISettings is only logged, and startup carries on.
                string version = "Version -  " + AppUI.AssemblyVersion + " Build "+SVNVersionInfo.Revision;
                Text = "Rollback - " + version;

                m_driveAndBackupsetPanel.restoreUISettings();
		    }
            catch(Exception ex)
            {
                log.Warn("Could not load startup configuration", ex);
            }
		}


        /// <summary>
        /// Any COM or file error is logged and shown to the user; the caller's menu check then
        /// follows whether the shortcut file exists.
        /// </summary>
        private void saveExecutablePathAsShortcut(string fileName)
        {
            IWshRuntimeLibrary.WshShellClass wshshell=null;
            try
            {
                // The shortcut is made through the Windows Script Host COM object. It points at
                // this executable with " /Minimized" so a login launch starts in the tray. Save
                // writes the .lnk file at fileName.
                wshshell =new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)wshshell.CreateShortcut(
                    fileName);
                link.TargetPath = Application.ExecutablePath;
                link.Arguments = " /Minimized";
                link.Description = "Run Rollback";
                link.Save();
            }
            catch (System.Exception e)
            {
                log.Warn("Error creating shortcut", e);
                AppUI.ShowException("Error creating shortcut", e);
            }
        }

        #region eventhandlers

        /// <summary>
        /// The user closing the window only hides it to the tray unless m_exitApplication was set
        /// first by an exit command; then the close is cancelled and the form stays alive. Any other
        /// close, such as Windows shutting down, shuts the application down.
        /// </summary>
        private void BackupAppForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The tray Exit item calls Close(), which arrives as UserClosing, so it gets past this
            // branch only because it sets the flag first. The File Exit item uses
            // Application.Exit, whose close reason is ApplicationExitCall, so it always skips this
            // branch.
            if(!this.m_exitApplication && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                hideApplication();
                return;
            }

            bool ok = shutdownApplication();

            if (!ok)
            {
                // A refused shutdown cancels the close, so the form and process keep running.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true only when no backup is running and the panel reports its threads safe to
        /// stop. Only then are the panel shut down and the window size saved.
        /// </summary>
        private bool shutdownApplication()
        {
            bool bCloseReturnValue = true;

            if (BackupRestoreRunner.BackupRunning)
            {
                // Clearing the flag means the next window close hides to the tray again instead of
                // retrying the shutdown.
                m_exitApplication = false;
                bCloseReturnValue = false;
                AppUI.ShowMessage("Cannot shutdown, a backup operation is in progress.");
            }
            else
            {
                // shutdownThreads must succeed before shutdown() and the settings save run. If it
                // returns false, nothing is torn down, and the refusal is only logged, not shown.
                bool bSchedulerThreadSafetyToShutdown = m_driveAndBackupsetPanel.shutdownThreads();
                if (bSchedulerThreadSafetyToShutdown)
                {
                    log.Info("Form is closing.");
                    try
                    {
                        // An error from the panel's shutdown is shown to the user, but it does not
                        // stop the close. The size is still saved, and true is still returned.
                        m_driveAndBackupsetPanel.shutdown();
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Caught an exception while shutting down", ex);
                        AppUI.ShowException(ex.Message, ex);
                    }


                    try
                    {
                        // A minimized window keeps its own size in RestoreBounds.
                        RollbackUI.Default.ApplicationSize = (WindowState == FormWindowState.Minimized) ? RestoreBounds.Size : Size;
                        RollbackUI.Default.Save();
                    }
                    catch(Exception ex)
                    {
                        // A failed settings save is only logged, so the next start uses the
                        // previous size or the 800x640 minimum.
                        log.Warn("Could not save application configuration",ex);
                    }

                    // Mono's form Dispose leaves a shown tray icon to NotifyIcon's finalizer, which
                    // runs after the X11 driver is closed and hangs or crashes the exit; hidden here,
                    // the icon is taken down on the UI thread.
                    m_systemTrayNotifyIcon.Visible = false;
                }
                else
                {
                    bCloseReturnValue = false;
                    log.Warn("Cannot shutdown, scheduler thread is still running ");
                }
            }
            return bCloseReturnValue;
        }

        #endregion

        internal void setStatusText(string s)
        {
            // Callers set the status bar text here, and getStatusMessage reads it back.
            m_toolStripStatusLabel.Text = s;
        }


        internal void loadLastProject()
        {
            // The same settings path from AppUI is used for the backup set loaded at startup and
            // for the file opened by "Open current Backup profile".
            string fileName = AppUI.getSettingsFile();

            loadProjectFile(fileName);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(BackupAppForm));

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            log.Info("Waiting for shutdown signal");
            // Only the components container is disposed here, and only when disposing is true.
            // That container owns the tray NotifyIcon.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (BackupAppForm));
            statusStrip1 = new StatusStrip();
            m_toolStripStatusLabel = new ToolStripStatusLabel();
            m_mainMenuStrip = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            openToolStripMenuItem = new ToolStripMenuItem();
            m_openConfigFileMenuItem = new ToolStripMenuItem();
            saveToolStripMenuItem = new ToolStripMenuItem();
            preferencesToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            exitToolStripMenuItem = new ToolStripMenuItem();
            settingsToolStripMenuItem = new ToolStripMenuItem();
            startWhenWindowsStartsToolStripMenuItem = new ToolStripMenuItem();
            optionsToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            m_systemTrayNotifyIcon = new NotifyIcon(components);
            m_trayIconContextMenu = new ContextMenu();
            m_aboutTrayMenuItem = new MenuItem();
            m_hideShowMenuItem = new MenuItem();
            m_traySeparatorMenuItem = new MenuItem();
            m_exitSysTrayMenuItem = new MenuItem();
            m_mainToolStrip = new ToolStrip();
            newToolStripButton = new ToolStripButton();
            openToolStripButton = new ToolStripSplitButton();
            openBackupJobSetToolStripMenuItem = new ToolStripMenuItem();
            openCurrentXMLConfigurationFileToolStripMenuItem = new ToolStripMenuItem();
            saveToolStripButton = new ToolStripButton();
            printToolStripButton = new ToolStripButton();
            toolStripSeparator = new ToolStripSeparator();
            deleteJobToolStripButton = new ToolStripButton();
            copyToolStripButton = new ToolStripButton();
            pasteToolStripButton = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            helpToolStripButton = new ToolStripButton();
            toolStripSeparator3 = new ToolStripSeparator();
            m_clearMessagesToolbarButton = new ToolStripButton();
            m_mainToolStripContainer = new ToolStripContainer();
            m_driveAndBackupsetPanel = new ExplorerAndBackupJobs();
            statusStrip1.SuspendLayout();
            m_mainMenuStrip.SuspendLayout();
            m_mainToolStrip.SuspendLayout();
            m_mainToolStripContainer.BottomToolStripPanel.SuspendLayout();
            m_mainToolStripContainer.ContentPanel.SuspendLayout();
            m_mainToolStripContainer.TopToolStripPanel.SuspendLayout();
            m_mainToolStripContainer.SuspendLayout();
            SuspendLayout();
            // 
            // statusStrip1
            // 
            statusStrip1.Dock = DockStyle.None;
            statusStrip1.Items.AddRange(new ToolStripItem[] {
            m_toolStripStatusLabel});
            statusStrip1.Location = new Point(0, 0);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new Padding(1, 0, 19, 0);
            statusStrip1.Size = new Size(1187, 22);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // 
            // m_toolStripStatusLabel
            // 
            m_toolStripStatusLabel.Name = "m_toolStripStatusLabel";
            m_toolStripStatusLabel.Size = new Size(118, 17);
            m_toolStripStatusLabel.Text = "toolStripStatusLabel1";
            // 
            // m_mainMenuStrip
            // 
            m_mainMenuStrip.Dock = DockStyle.Top;
            m_mainMenuStrip.GripStyle = ToolStripGripStyle.Visible;
            m_mainMenuStrip.Items.AddRange(new ToolStripItem[] {
            fileToolStripMenuItem,
            settingsToolStripMenuItem,
            helpToolStripMenuItem});
            m_mainMenuStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            m_mainMenuStrip.Location = new Point(0, 0);
            m_mainMenuStrip.Name = "m_mainMenuStrip";
            m_mainMenuStrip.Padding = new Padding(8, 2, 0, 2);
            m_mainMenuStrip.ShowItemToolTips = true;
            m_mainMenuStrip.Size = new Size(1187, 23);
            m_mainMenuStrip.TabIndex = 4;
            m_mainMenuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            openToolStripMenuItem,
            m_openConfigFileMenuItem,
            saveToolStripMenuItem,
            preferencesToolStripMenuItem,
            toolStripSeparator1,
            exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(37, 19);
            fileToolStripMenuItem.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            openToolStripMenuItem.Name = "openToolStripMenuItem";
            openToolStripMenuItem.Size = new Size(223, 22);
            openToolStripMenuItem.Text = "&Open";
            openToolStripMenuItem.Click += new EventHandler(openToolStripMenuItem_Click);
            // 
            // m_openConfigFileMenuItem
            // 
            m_openConfigFileMenuItem.Name = "m_openConfigFileMenuItem";
            m_openConfigFileMenuItem.Size = new Size(223, 22);
            m_openConfigFileMenuItem.Text = "Open current Backup profile";
            m_openConfigFileMenuItem.Click += new EventHandler(m_openConfigFileMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new Size(223, 22);
            saveToolStripMenuItem.Text = "&Save";
            saveToolStripMenuItem.Click += new EventHandler(saveToolStripButton_Click);
            // 
            // preferencesToolStripMenuItem
            // 
            preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            preferencesToolStripMenuItem.Size = new Size(223, 22);
            preferencesToolStripMenuItem.Text = "&Preferences";
            preferencesToolStripMenuItem.Click += new EventHandler(optionsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(220, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new Size(223, 22);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            settingsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            startWhenWindowsStartsToolStripMenuItem,
            optionsToolStripMenuItem});
            settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            settingsToolStripMenuItem.Size = new Size(61, 19);
            settingsToolStripMenuItem.Text = "&Settings";
            // 
            // startWhenWindowsStartsToolStripMenuItem
            // 
            startWhenWindowsStartsToolStripMenuItem.Checked = true;
            startWhenWindowsStartsToolStripMenuItem.CheckState = CheckState.Checked;
            startWhenWindowsStartsToolStripMenuItem.Name = "startWhenWindowsStartsToolStripMenuItem";
            startWhenWindowsStartsToolStripMenuItem.Size = new Size(216, 22);
            startWhenWindowsStartsToolStripMenuItem.Text = "Start When Windows Starts";
            startWhenWindowsStartsToolStripMenuItem.Click += new EventHandler(startWhenWindowsStartsToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            optionsToolStripMenuItem.Size = new Size(216, 22);
            optionsToolStripMenuItem.Text = "&Options";
            optionsToolStripMenuItem.Click += new EventHandler(optionsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            aboutToolStripMenuItem});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new Size(44, 19);
            helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(107, 22);
            aboutToolStripMenuItem.Text = "&About";
            aboutToolStripMenuItem.Click += new EventHandler(aboutToolStripMenuItem_Click);
            // 
            // m_systemTrayNotifyIcon
            // 
            m_systemTrayNotifyIcon.BalloonTipText = "Test tip";
            m_systemTrayNotifyIcon.BalloonTipTitle = "Rollback";
            m_systemTrayNotifyIcon.ContextMenu = m_trayIconContextMenu;
            m_systemTrayNotifyIcon.Icon = ((Icon)(resources.GetObject("m_systemTrayNotifyIcon.Icon")));
            m_systemTrayNotifyIcon.Text = "Rollback running";
            m_systemTrayNotifyIcon.Visible = true;
            m_systemTrayNotifyIcon.DoubleClick += new EventHandler(m_systemTrayNotifyIcon_DoubleClick);
            m_systemTrayNotifyIcon.MouseMove += new MouseEventHandler(m_systemTrayNotifyIcon_MouseMove);
            // 
            // m_trayIconContextMenu
            // 
            m_trayIconContextMenu.MenuItems.AddRange(new MenuItem[] {
            m_aboutTrayMenuItem,
            m_hideShowMenuItem,
            m_traySeparatorMenuItem,
            m_exitSysTrayMenuItem});
            // 
            // m_aboutTrayMenuItem
            // 
            m_aboutTrayMenuItem.Index = 0;
            m_aboutTrayMenuItem.Text = "About";
            m_aboutTrayMenuItem.Click += new EventHandler(aboutTrayMenuItem_Click);
            // 
            // m_hideShowMenuItem
            // 
            m_hideShowMenuItem.Index = 1;
            m_hideShowMenuItem.Text = "Minimize to System Tray";
            m_hideShowMenuItem.Click += new EventHandler(m_hideShowMenuItem_Click);
            // 
            // m_traySeparatorMenuItem
            // 
            m_traySeparatorMenuItem.Index = 2;
            m_traySeparatorMenuItem.Text = "-";
            // 
            // m_exitSysTrayMenuItem
            // 
            m_exitSysTrayMenuItem.Index = 3;
            m_exitSysTrayMenuItem.Text = "Exit";
            m_exitSysTrayMenuItem.Click += new EventHandler(m_exitSysTrayMenuItem_Click);
            // 
            // m_mainToolStrip
            // 
            m_mainToolStrip.Dock = DockStyle.None;
            m_mainToolStrip.Items.AddRange(new ToolStripItem[] {
            newToolStripButton,
            openToolStripButton,
            saveToolStripButton,
            printToolStripButton,
            toolStripSeparator,
            deleteJobToolStripButton,
            copyToolStripButton,
            pasteToolStripButton,
            toolStripSeparator2,
            helpToolStripButton,
            toolStripSeparator3,
            m_clearMessagesToolbarButton});
            // The first row of the panel, now that the menu docks on the form. Wide enough for
            // Mono's grip and padding too: Mono moves items that don't fit in the first layout to
            // the overflow for good, where they can't be clicked.
            m_mainToolStrip.Location = new Point(3, 0);
            m_mainToolStrip.Name = "m_mainToolStrip";
            m_mainToolStrip.Size = new Size(260, 25);
            m_mainToolStrip.TabIndex = 5;
            m_mainToolStrip.Text = "Main toolbar";
            // 
            // newToolStripButton
            // 
            newToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            newToolStripButton.Image = ((Image)(resources.GetObject("newToolStripButton.Image")));
            newToolStripButton.ImageTransparentColor = Color.Magenta;
            newToolStripButton.Name = "newToolStripButton";
            newToolStripButton.Size = new Size(23, 22);
            newToolStripButton.Text = "Create a &New Backup Job.";
            newToolStripButton.Click += new EventHandler(newToolStripButton_Click);
            // 
            // openToolStripButton
            // 
            openToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            openToolStripButton.DropDownItems.AddRange(new ToolStripItem[] {
            openBackupJobSetToolStripMenuItem,
            openCurrentXMLConfigurationFileToolStripMenuItem});
            openToolStripButton.Image = ((Image)(resources.GetObject("openToolStripButton.Image")));
            openToolStripButton.ImageTransparentColor = Color.Magenta;
            openToolStripButton.Name = "openToolStripButton";
            openToolStripButton.Size = new Size(32, 22);
            openToolStripButton.Text = "&Open";
            openToolStripButton.ButtonClick += new EventHandler(openToolStripButton_ButtonClick);
            // 
            // openBackupJobSetToolStripMenuItem
            // 
            openBackupJobSetToolStripMenuItem.Name = "openBackupJobSetToolStripMenuItem";
            openBackupJobSetToolStripMenuItem.Size = new Size(226, 22);
            openBackupJobSetToolStripMenuItem.Text = "Open Backup Job Set";
            openBackupJobSetToolStripMenuItem.Click += new EventHandler(openBackupJobSetToolStripMenuItem_Click);
            // 
            // openCurrentXMLConfigurationFileToolStripMenuItem
            // 
            openCurrentXMLConfigurationFileToolStripMenuItem.Name = "openCurrentXMLConfigurationFileToolStripMenuItem";
            openCurrentXMLConfigurationFileToolStripMenuItem.Size = new Size(226, 22);
            openCurrentXMLConfigurationFileToolStripMenuItem.Text = "Open current Backup profile.";
            openCurrentXMLConfigurationFileToolStripMenuItem.Click += new EventHandler(openCurrentXMLConfigurationFileToolStripMenuItem_Click);
            // 
            // saveToolStripButton
            // 
            saveToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            saveToolStripButton.Image = ((Image)(resources.GetObject("saveToolStripButton.Image")));
            saveToolStripButton.ImageTransparentColor = Color.Magenta;
            saveToolStripButton.Name = "saveToolStripButton";
            saveToolStripButton.Size = new Size(23, 22);
            saveToolStripButton.Text = "&Save";
            saveToolStripButton.Click += new EventHandler(saveToolStripButton_Click);
            // 
            // printToolStripButton
            // 
            printToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            printToolStripButton.Image = ((Image)(resources.GetObject("printToolStripButton.Image")));
            printToolStripButton.ImageTransparentColor = Color.Magenta;
            printToolStripButton.Name = "printToolStripButton";
            printToolStripButton.Size = new Size(23, 22);
            printToolStripButton.Text = "&Print";
            // 
            // toolStripSeparator
            // 
            toolStripSeparator.Name = "toolStripSeparator";
            toolStripSeparator.Size = new Size(6, 25);
            // 
            // deleteJobToolStripButton
            // 
            deleteJobToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            deleteJobToolStripButton.Image = ((Image)(resources.GetObject("deleteJobToolStripButton.Image")));
            deleteJobToolStripButton.ImageTransparentColor = Color.Magenta;
            deleteJobToolStripButton.Name = "deleteJobToolStripButton";
            deleteJobToolStripButton.Size = new Size(23, 22);
            deleteJobToolStripButton.Text = "&Delete Job";
            deleteJobToolStripButton.Click += new EventHandler(deleteJobToolStripButton_Click);
            // 
            // copyToolStripButton
            // 
            copyToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            copyToolStripButton.Image = ((Image)(resources.GetObject("copyToolStripButton.Image")));
            copyToolStripButton.ImageTransparentColor = Color.Magenta;
            copyToolStripButton.Name = "copyToolStripButton";
            copyToolStripButton.Size = new Size(23, 22);
            copyToolStripButton.Text = "&Copy";
            // 
            // pasteToolStripButton
            // 
            pasteToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            pasteToolStripButton.Image = ((Image)(resources.GetObject("pasteToolStripButton.Image")));
            pasteToolStripButton.ImageTransparentColor = Color.Magenta;
            pasteToolStripButton.Name = "pasteToolStripButton";
            pasteToolStripButton.Size = new Size(23, 22);
            pasteToolStripButton.Text = "&Paste";
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 25);
            // 
            // helpToolStripButton
            // 
            helpToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            helpToolStripButton.Image = ((Image)(resources.GetObject("helpToolStripButton.Image")));
            helpToolStripButton.ImageTransparentColor = Color.Magenta;
            helpToolStripButton.Name = "helpToolStripButton";
            helpToolStripButton.Size = new Size(23, 22);
            helpToolStripButton.Text = "He&lp";
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(6, 25);
            // 
            // m_clearMessagesToolbarButton
            // 
            m_clearMessagesToolbarButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_clearMessagesToolbarButton.Image = RollBackUI.Properties.Resources.ClearMessages;
            m_clearMessagesToolbarButton.ImageTransparentColor = Color.Magenta;
            m_clearMessagesToolbarButton.Name = "m_clearMessagesToolbarButton";
            m_clearMessagesToolbarButton.Size = new Size(23, 22);
            m_clearMessagesToolbarButton.Text = "Clear Messages";
            m_clearMessagesToolbarButton.ToolTipText = "Clear Message Viewer / Backup History";
            m_clearMessagesToolbarButton.Click += new EventHandler(m_clearMessagesToolbarButton_Click);
            // 
            // m_mainToolStripContainer
            // 
            // 
            // m_mainToolStripContainer.BottomToolStripPanel
            // 
            m_mainToolStripContainer.BottomToolStripPanel.Controls.Add(statusStrip1);
            // 
            // m_mainToolStripContainer.ContentPanel
            // 
            m_mainToolStripContainer.ContentPanel.AutoScroll = true;
            m_mainToolStripContainer.ContentPanel.Controls.Add(m_driveAndBackupsetPanel);
            m_mainToolStripContainer.ContentPanel.Margin = new Padding(2, 2, 2, 2);
            m_mainToolStripContainer.ContentPanel.Size = new Size(1187, 561);
            m_mainToolStripContainer.Dock = DockStyle.Fill;
            m_mainToolStripContainer.Location = new Point(0, 0);
            m_mainToolStripContainer.Margin = new Padding(2, 2, 2, 2);
            m_mainToolStripContainer.Name = "m_mainToolStripContainer";
            m_mainToolStripContainer.Size = new Size(1187, 631);
            m_mainToolStripContainer.TabIndex = 6;
            m_mainToolStripContainer.Text = "toolStripContainer1";
            // 
            // m_mainToolStripContainer.TopToolStripPanel
            // 
            m_mainToolStripContainer.TopToolStripPanel.Controls.Add(m_mainToolStrip);
            // 
            // m_driveAndBackupsetPanel
            // 
            m_driveAndBackupsetPanel.Dock = DockStyle.Fill;
            m_driveAndBackupsetPanel.Location = new Point(0, 0);
            m_driveAndBackupsetPanel.Margin = new Padding(4, 4, 4, 4);
            m_driveAndBackupsetPanel.Name = "m_driveAndBackupsetPanel";
            m_driveAndBackupsetPanel.Size = new Size(1187, 561);
            m_driveAndBackupsetPanel.TabIndex = 2;
            // 
            // BackupAppForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1187, 631);
            Controls.Add(m_mainToolStripContainer);
            // The menu docks on the form itself: Mono sizes a ToolStripPanel for one row only, which
            // would hide the toolbar below the menu.
            Controls.Add(m_mainMenuStrip);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MainMenuStrip = m_mainMenuStrip;
            Name = "BackupAppForm";
            Text = "Rollback";
            FormClosing += new FormClosingEventHandler(BackupAppForm_FormClosing);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            m_mainMenuStrip.ResumeLayout(false);
            m_mainMenuStrip.PerformLayout();
            m_mainToolStrip.ResumeLayout(false);
            m_mainToolStrip.PerformLayout();
            m_mainToolStripContainer.BottomToolStripPanel.ResumeLayout(false);
            m_mainToolStripContainer.BottomToolStripPanel.PerformLayout();
            m_mainToolStripContainer.ContentPanel.ResumeLayout(false);
            m_mainToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            m_mainToolStripContainer.TopToolStripPanel.PerformLayout();
            m_mainToolStripContainer.ResumeLayout(false);
            m_mainToolStripContainer.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private void m_hideShowMenuItem_Click(object sender, EventArgs e)
        {
            // Restores if the window is minimized or out of the taskbar, otherwise hides it, so
            // the one tray item toggles both ways.
            if( (WindowState == FormWindowState.Minimized) || !ShowInTaskbar)
                restoreApplication();
            else
                hideApplication();
        }

        /// <summary>
        /// Minimizes the window, removes it from the taskbar and hides it, then relabels the tray
        /// item so that item restores it next. DoEvents handles the queued window messages before
        /// returning.
        /// </summary>
        private void hideApplication()
        {
            log.Info("Sending application to minimized mode");
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;
            Hide();
            
            m_hideShowMenuItem.Text = "Open Rollback";
            Hide();
            Application.DoEvents();

        }
        /// <summary>
        /// Reverses hideApplication: relabels the tray item, returns to the normal state, puts the
        /// window back in the taskbar and shows it.
        /// </summary>
        private void restoreApplication()
        {
            m_hideShowMenuItem.Text = "Minimize to System tray";
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
            Show();
        }

        private void m_systemTrayNotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Shows and un-minimizes the form directly, without going through restoreApplication.
            Show();
            WindowState = FormWindowState.Normal;
        }

        private void m_systemTrayNotifyIcon_MouseMove(object sender, MouseEventArgs e)
        {
            // The tray tooltip is rebuilt on every mouse move, so it shows the BackupRunning state
            // at the moment of hovering.
            string backupRunning = BackupRestoreRunner.BackupRunning
                                       ? "Backups are currently running"
                                       : "No backup is currently running";

            m_systemTrayNotifyIcon.Text = backupRunning + "\r\n\r\n";
        }

        private void aboutTrayMenuItem_Click(object sender, EventArgs e)
        {
            //show call to about form
            m_aboutBox.ShowDialog(this);
        }



        /// <summary>
        /// Both exit commands set this to true. shutdownApplication resets it when a running backup
        /// blocks the exit. FormClosing reads it to tell an exit from a hide.
        /// </summary>
        private volatile bool m_exitApplication;
        private IContainer components;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel m_toolStripStatusLabel;
        private NotifyIcon m_systemTrayNotifyIcon;
        private ExplorerAndBackupJobs m_driveAndBackupsetPanel;
        private MenuStrip m_mainMenuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem preferencesToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ContextMenu m_trayIconContextMenu;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private MenuItem m_aboutTrayMenuItem;
        private MenuItem m_hideShowMenuItem;
        private ToolStripMenuItem m_openConfigFileMenuItem;
        private ToolStrip m_mainToolStrip;
        private ToolStripButton newToolStripButton;
        private ToolStripButton saveToolStripButton;
        private ToolStripButton printToolStripButton;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripButton deleteJobToolStripButton;
        private ToolStripButton copyToolStripButton;
        private ToolStripButton pasteToolStripButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton helpToolStripButton;
        private ToolStripContainer m_mainToolStripContainer;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton m_clearMessagesToolbarButton;
        private ToolStripSplitButton openToolStripButton;
        private ToolStripMenuItem openBackupJobSetToolStripMenuItem;
        private ToolStripMenuItem openCurrentXMLConfigurationFileToolStripMenuItem;
        private MenuItem m_traySeparatorMenuItem;
        private MenuItem m_exitSysTrayMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem startWhenWindowsStartsToolStripMenuItem;
        /// <summary>
        /// A new dialog is created for each Options or Preferences click and disposed afterwards.
        /// </summary>
        private PreferencesDialog m_preferencesDialog;
        private ToolStripMenuItem optionsToolStripMenuItem;


        private void loadProjectFile(string file)
        {
            // Once the sets are loaded, both "open current profile" menu items show the panel's
            // current profile path as their tooltip.
            m_driveAndBackupsetPanel.LoadSavedBackupSets(file);
            m_openConfigFileMenuItem.ToolTipText = m_driveAndBackupsetPanel.getCurrentBackupProfile();
            openCurrentXMLConfigurationFileToolStripMenuItem.ToolTipText = m_driveAndBackupsetPanel.getCurrentBackupProfile();

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_aboutBox.ShowDialog();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openAndLoadBackupXMLFile();
        }

        private void openAndLoadBackupXMLFile()
        {
            // A different backup set can't be opened while any backup runs; the user is told, and
            // nothing changes.
            if (BackupRestoreRunner.BackupRunning)
            {
                AppUI.ShowMessage("Backups are currently running.\nClose all backup jobs before opening a new Backup set");
                return;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.AutoUpgradeEnabled = true;
            // The dialog starts in the application data folder and lists only .xml files. If the
            // user cancels, the current set stays loaded.
            openFileDialog.InitialDirectory = AppUI.getAppDataPath();
            openFileDialog.Filter = "BackupSet Files (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() == DialogResult.OK && openFileDialog.FileName != null)
            {
                loadProjectFile(openFileDialog.FileName);    
            }

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Exit is refused while a backup runs. Otherwise the flag is set, and Application.Exit
            // raises FormClosing, which goes on to shutdownApplication.
            if (BackupRestoreRunner.BackupRunning)
            {
                AppUI.ShowMessage("Backups are currently running\r\nStop all backups before exiting.");
                return;
            }
            m_exitApplication = true;
            Application.Exit();
        }

        internal string getCurrentBackupProfile()
        {
            return m_driveAndBackupsetPanel.getCurrentBackupProfile();
        }

        internal string getStatusMessage()
        {
            return m_toolStripStatusLabel.Text;
        }

        private void m_openConfigFileMenuItem_Click(object sender, EventArgs e)
        {
            openSettingsFile();
        }

        private static void openSettingsFile()
        {
            
            string settingsFile = AppUI.getSettingsFile();

            Process process = new Process();
            // The settings path itself is started, so the file association chosen by the system
            // decides which program opens it.
            process.StartInfo.FileName = settingsFile;
            // Mono runs a document like a program, so there the desktop's opener gets it.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                process.StartInfo.FileName = "xdg-open";
                // The path is wrapped in quotes so a path with spaces reaches xdg-open as one
                // argument.
                process.StartInfo.Arguments = "\"" + settingsFile + "\"";
            }

            process.Start();
        }

        private void newToolStripButton_Click(object sender, EventArgs e)
        {
            m_driveAndBackupsetPanel.createNewBackupJob();
        }

        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            openAndLoadBackupXMLFile();
        }

        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            // Saves every backup job at once through the panel's backup set composite, not only
            // the selected job.
            m_driveAndBackupsetPanel.m_backupSetComposite.updateAndSaveAllBackupJobs();
        }

        private void deleteJobToolStripButton_Click(object sender, EventArgs e)
        {
            m_driveAndBackupsetPanel.closeBackupJob();
        }

        private void m_clearMessagesToolbarButton_Click(object sender, EventArgs e)
        {
            m_driveAndBackupsetPanel.processClearButton();
        }

        private void openToolStripButton_ButtonClick(object sender, EventArgs e)
        {
            openAndLoadBackupXMLFile();
        }

        private void openBackupJobSetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openAndLoadBackupXMLFile();
        }

        private void openCurrentXMLConfigurationFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openSettingsFile();
        }

        private void m_exitSysTrayMenuItem_Click(object sender, EventArgs e)
        {
            // The flag must be set before Close(), or FormClosing would treat this as a user close
            // and only hide the window.
            m_exitApplication = true;
            Close();
        }

        /// <summary>
        /// The check state is read first: checked means a shortcut exists and is removed, unchecked
        /// means one is created. The check then shows whether the shortcut file exists.
        /// </summary>
        private void startWhenWindowsStartsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string fileName = getStartupFileShortcut();

            if (startWhenWindowsStartsToolStripMenuItem.Checked)
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                    log.Info("Removing program <" + fileName + "> from startup.");
                }
            }
            else
            {
                // If creating the shortcut fails, the error is shown and this log line still runs;
                // the check set below then stays off because no file exists.
                saveExecutablePathAsShortcut(fileName);
                log.Info("Adding program <" + fileName + "> to startup.");
            }

            startWhenWindowsStartsToolStripMenuItem.Checked = File.Exists(fileName);

        }

        private string getStartupFileShortcut()
        {
            string startupfolder =
                Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            // The fixed name "Run Rollback.lnk" is joined to the Startup folder with a backslash.
            // This one path is used for the startup check, for creation and for deletion.
            string fileName = startupfolder + @"\Run Rollback.lnk";
            return fileName;
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_preferencesDialog = new PreferencesDialog();

            // The email and SMTP table is loaded fresh on every open. The Mail page is filled from
            // it, and the table is written back only when the dialog returns OK, so Cancel
            // discards the edits.
            EmailAndSmtpTable emailAndSmtpTable = EmailAndSmtpTable.load();

            StandardEmailDetail standardEmailDetail = new StandardEmailDetail();
            standardEmailDetail.populateEmailDetails(emailAndSmtpTable);
            
            m_preferencesDialog.addPreference("Mail", null, standardEmailDetail);
            DialogResult rtnValue = m_preferencesDialog.ShowDialog();
            if (rtnValue == DialogResult.OK)
            {
                EmailAndSmtpTable.save(standardEmailDetail.getEmailAndSmtpData());
            }
            m_preferencesDialog.Dispose();
        }
    }
}
