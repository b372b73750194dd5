/*
 * Drives the main window and its panels as a user would, filling in and closing each dialog as it
 * opens and waiting on the message loop for results. The tests cover the mail page in Preferences
 * and the mail sent after a finished run. They also cover a scheduled run as its tab, history and
 * profile show it, closing to the tray versus closing at shutdown, and the startup shortcut. Each
 * form's background threads are shut down through its ExplorerAndBackupJobs panel before the form
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RollBack.src.ui;
using RollBackLib.src.core;
using RollBackUI.src.ui.Dialogs.Preferences;
using Xunit;

namespace RollBack.Tests
{
    public class MailScheduleStartupTests : FolderTest
    {
        [Fact]
        public void Preferences_OkSavesTheMailPage_CancelSavesNothing()
        {
            using (BackupAppForm form = new BackupAppForm())
            {
                ToolStripMenuItem preferences = Ui.get<ToolStripMenuItem>(form, "preferencesToolStripMenuItem");
                Ui.answer(Ui.on<PreferencesDialog>(f =>
                {
                    StandardEmailDetail page = Ui.get<Panel>(f, "m_pagePanel").Controls.OfType<StandardEmailDetail>().Single();
                    // An SMTP row of host, port and SSL off, then an account row that names that
                    // server as host:port.
                    Ui.get<DataGridView>(page, "m_smtpGrid").Rows.Add("127.0.0.1", "2525", false);
                    Ui.get<DataGridView>(page, "m_emailGrid").Rows.Add("me@example.org", "s3cret", "127.0.0.1:2525");
                    f.DialogResult = DialogResult.OK;
                }));
                preferences.PerformClick();

                // After OK, the table file is written without the password in plain text.
                Assert.DoesNotContain("s3cret", File.ReadAllText(EmailAndSmtpTable.m_EmailTableFile));
                Ui.answer(Ui.on<PreferencesDialog>(f =>
                {
                    StandardEmailDetail page = Ui.get<Panel>(f, "m_pagePanel").Controls.OfType<StandardEmailDetail>().Single();
                    // A second opening, through the Options menu, clears the accounts and cancels;
                    // the load below still finds the account, so Cancel wrote nothing.
                    Ui.get<DataGridView>(page, "m_emailGrid").Rows.Clear();
                    f.DialogResult = DialogResult.Cancel;
                }));
                Ui.get<ToolStripMenuItem>(form, "optionsToolStripMenuItem").PerformClick();
                Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel").shutdownThreads();
            }

            // Loads from the folder that holds the table file. The server's SSL flag comes back as
            // the text False, and a yahoo server entry is present.
            EmailTables.useFolder(Path.GetDirectoryName(EmailAndSmtpTable.m_EmailTableFile));
            EmailAndSmtpTable saved = EmailAndSmtpTable.load();
            Assert.Equal("s3cret", saved.m_emailTable.getById("me@example.org").m_Password);
            Assert.Equal("False", saved.m_smtpTable.getById("127.0.0.1:2525").m_useSSL);
            Assert.NotNull(saved.m_smtpTable.getById(EmailAndSmtpTable.yahooSmtpKey));
        }

        [Fact]
        public void AFinishedRun_MailsTheJobsAddressThroughItsServer()
        {
            SmtpListener listener = new SmtpListener();
            EmailTables.saveAccount("me@example.org", "pw", listener.m_port);
            BackupJob job = Jobs.create(m_dest, "Docs", m_temp.file("data/a.txt", "a"));
            job.m_EmailList = new List<string> { "me@example.org" };
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(job)))
            {
                // The finished-run dialog is answered OK when it appears, and start runs the
                // selected Docs job.
                Ui.answer(Ui.on<JobFinishedDialog>(f => f.DialogResult = DialogResult.OK));
                main.start(main.select("Docs"));

                string mail = listener.received();
                Assert.Contains("Subject: Backup Job 'Docs' Finished", mail);
                // The mail carries the job's statistics and file-type tables and the copied file's
                // path.
                Assert.Contains("Statistics for Job Docs", mail);
                Assert.Contains("File types for Job Docs", mail);
                Assert.Contains("data/a.txt", mail);
            }
        }

        [Fact]
        public void AJobDueNow_IsRunByTheScheduler_AndShowsInItsTabHistoryAndProfile()
        {
            BackupJob job = Jobs.create(m_dest, "Nightly", m_temp.file("data/a.txt", "a"));
            job.m_JobSchedule.m_Enabled = true;
            job.m_JobSchedule.m_WhatTimeOfDay = DateTime.Now.Hour;
            string profile = MainPanel.saveProfile(job);
            using (MainPanel main = new MainPanel(profile))
            {
                BackupJobTab tab = main.select("Nightly");
                ListView history = Ui.get<ListView>(Ui.get<JobHistoryViewer>(main.m_panel, "m_jobHistoryViewer"), "m_historyListView");

                // The profile is deleted, so reading it back later proves it was written again
                // after the scheduled run.
                File.Delete(profile);

                // An empty task is queued, and the test then waits for the run's single history
                // row; that row's second column names a scheduled backup.
                main.m_panel.m_backupRestoreRunner.addTask(delegate { });
                Ui.pumpUntil(() => history.Items.Count == 1);

                Assert.Equal("SCHEDULED_BACKUP", history.Items[0].SubItems[1].Text);
                Assert.Equal("Nightly", tab.Text);
                // The tab keeps its caption, and its tooltip reports success.
                Assert.Contains("( Success )", tab.ToolTipText);
                Assert.Equal("Nightly", Assert.Single(BackupJob.LoadBackupSets(profile)).m_Id.m_Name);
                Assert.True(File.Exists(Jobs.backedUp(job, Path.Combine(m_temp.m_path, "data", "a.txt"))));
            }
        }

        [Fact]
        public void ClosingTheWindow_HidesItToTheTray_ButWindowsShuttingDownSavesTheJobsAndCloses()
        {
            string profile = MainPanel.saveProfile(Jobs.create(m_dest, "Docs"));
            using (BackupAppForm form = new BackupAppForm())
            {
                form.Show();
                TabControl tabs = Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel").m_backupSetComposite.m_backupSetTabs;
                // Jobs appear only after the form is shown, so the test waits for the tab and then
                // removes the profile file.
                Ui.pumpUntil(() => tabs.TabCount == 1);
                File.Delete(profile);

                FormClosingEventArgs byUser = new FormClosingEventArgs(CloseReason.UserClosing, false);
                // A close by the user is cancelled and the window is hidden; a close at Windows
                // shutdown goes ahead and writes the jobs back to the profile.
                Ui.call(form, "OnFormClosing", byUser);
                Assert.True(byUser.Cancel);
                Assert.False(form.Visible);

                FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                Ui.call(form, "OnFormClosing", shutdown);
                Assert.False(shutdown.Cancel);
                Assert.Equal("Docs", Assert.Single(BackupJob.LoadBackupSets(profile)).m_Id.m_Name);
            }
        }

        [Fact]
        public void StartWithWindows_WritesTheStartupShortcut_AndRemovesIt()
        {
            string shortcut = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + @"\Run Rollback.lnk";
            foreach (bool tick in new[] { true, false })
            {
                using (BackupAppForm form = new BackupAppForm())
                {
                    ToolStripMenuItem startWithWindows = Ui.get<ToolStripMenuItem>(form, "startWhenWindowsStartsToolStripMenuItem");
                    // Each pass uses a new form whose menu tick shows whether the shortcut exists:
                    // unticked in the first pass, ticked in the second after the first pass wrote
                    // it. Each click writes the shortcut or removes it.
                    Assert.Equal(!tick, startWithWindows.Checked);
                    startWithWindows.PerformClick();
                    Assert.Equal(tick, File.Exists(shortcut));
                    if (tick)
                    {
                        // The shortcut's Save writes one Key=value line per property, so this
                        // checks that the arguments are " /Minimized".
                        Assert.Contains("Arguments= /Minimized", File.ReadAllText(shortcut));
                    }
                    Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel").shutdownThreads();
                }
            }
        }
    }
}
