/*
 * Drives a main panel loaded from a saved profile through its start and stop buttons, much as a
 * user would, and checks captions, button texts, dialogs, run results and copied files. Each test
 * builds its job in the test's own folder with jobOfFiles or Jobs.create, saves it with
 * MainPanel.saveProfile, and opens it in a MainPanel. Modal dialogs are answered by a timer that
 * Ui.answer starts, so those answers are queued before main.start, which may open a dialog of its
 * own. Ui.pumpUntil runs the message loop until the run is over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RollBack.src.ui;
using RollBackLib.src.core;
using RollBackLib.src.utils;
using Xunit;

namespace RollBack.Tests
{
    /// <summary>
    /// Runs started from a job tab, as the main window shows them.
    /// </summary>
    public class MainWindowRunTests : FolderTest
    {
        /// <summary>
        /// Writes files f0.txt up to f(files-1).txt under the folder name and returns a job that
        /// backs up that one folder into m_dest; ("Docs", 2) gives f0.txt and f1.txt.
        /// </summary>
        private BackupJob jobOfFiles(string name, int files)
        {
            for (int i = 0; i < files; i++)
            {
                m_temp.file(name + "/f" + i + ".txt", "file " + i);
            }
            return Jobs.create(m_dest, name, Path.Combine(m_temp.m_path, name));
        }

        [Fact]
        public void Start_RunsTheBackup_ShowingItRunning_ThenTheFinishedDialog()
        {
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(jobOfFiles("Docs", 2))))
            {
                BackupJobTab tab = main.select("Docs");
                List<string> captions = new List<string>();
                // Every caption is kept, because the running caption is gone again by the time the
                // run ends.
                tab.TextChanged += delegate { captions.Add(tab.Text); };
                string finished = null;
                // Records the text of the dialog's first control, then closes the dialog with OK.
                Ui.answer(Ui.on<JobFinishedDialog>(f => { finished = f.Controls[0].Text; f.DialogResult = DialogResult.OK; }));

                main.start(tab);
                // Waits for both the dialog and the end of the job, so the caption and button
                // checked below are the ones left after the run.
                Ui.pumpUntil(() => finished != null && !tab.getBackupJob().isRunning());

                Assert.Contains("Docs ( Running ) ", captions);
                Assert.Equal("Docs", tab.Text);
                Assert.Contains("Files copied: 2", finished);
                Assert.Equal(" Start ", tab.m_BackupDestPanel.m_startButton.Text);
                Assert.True(File.Exists(Jobs.backedUp(tab.getBackupJob(), Path.Combine(m_temp.m_path, "Docs", "f1.txt"))));
            }
        }

        [Fact]
        public void StartAgain_PausesAndResumes_AndStopAbortsTheRun()
        {
            // Twenty files give the run time for the pause, resume and stop steps below.
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(jobOfFiles("Docs", 20))))
            {
                BackupJobTab tab = main.select("Docs");
                List<string> buttonTexts = new List<string>();
                tab.m_BackupDestPanel.m_startButton.TextChanged += delegate { buttonTexts.Add(tab.m_BackupDestPanel.m_startButton.Text); };
                int runningCaptions = 0;
                // The first Running caption clicks start again to pause the run, and a Paused
                // caption clicks it again to resume. A second Running caption then clicks stop.
                // Because of ||, runningCaptions is only counted for captions that are not Paused.
                tab.TextChanged += delegate
                {
                    if (tab.Text.Contains("( Paused )") || (tab.Text.Contains("( Running )") && ++runningCaptions == 1))
                    {
                        main.start(tab);
                    }
                    else if (tab.Text.Contains("( Running )"))
                    {
                        tab.m_BackupDestPanel.m_stopButton.PerformClick();
                    }
                };
                bool finished = false;
                Ui.answer(Ui.on<JobFinishedDialog>(f => { finished = true; f.DialogResult = DialogResult.OK; }));

                main.start(tab);
                Ui.pumpUntil(() => finished && !tab.getBackupJob().isRunning());

                // One text for each state: running, paused, running again, stopped.
                Assert.Equal(new[] { " Pause ", " Resume ", " Pause ", " Start " }, buttonTexts);
                Assert.Equal(BackupInfo.LastRunResult.ABORTED, tab.getBackupJob().m_lastRunSuccess);
                // The stop comes before the last file is copied, so f19.txt has no backup.
                Assert.False(File.Exists(Jobs.backedUp(tab.getBackupJob(), Path.Combine(m_temp.m_path, "Docs", "f19.txt"))));
            }
        }

        [Fact]
        public void FileErrors_AskToContinue_CanBeSilencedForTheRun_OrAbortIt()
        {
            string missing = Path.Combine(m_temp.m_path, "missing");
            // The two missing paths give file errors, and a.txt is the one real file to copy.
            BackupJob job = Jobs.create(m_dest, "Docs", missing + "1", missing + "2", m_temp.file("data/a.txt", "a"));
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(job)))
            {
                BackupJobTab tab = main.select("Docs");
                bool finished = false;
                // Checking m_showNoMoreErrors and answering Ignore keeps the second error from
                // opening a dialog. If one did open, it would sit above the finished dialog that
                // the next step waits for, and pumpUntil would time out.
                Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = Ui.answer(
                    Ui.on<FileErrorsDialog>(f => { Ui.get<CheckBox>(f, "m_showNoMoreErrors").Checked = true; f.DialogResult = DialogResult.Ignore; }),
                    Ui.on<JobFinishedDialog>(f => { finished = true; f.DialogResult = DialogResult.OK; }));

                main.start(tab);
                Ui.pumpUntil(() => finished && !tab.getBackupJob().isRunning());

                // An empty queue shows that both steps ran.
                Assert.Empty(steps);
                Assert.Equal(BackupInfo.LastRunResult.FINISHED, tab.getBackupJob().m_lastRunSuccess);
                Assert.True(File.Exists(Jobs.backedUp(tab.getBackupJob(), Path.Combine(m_temp.m_path, "data", "a.txt"))));

                // The silenced errors apply to that run only, so the second run opens the errors
                // dialog again, and Abort ends it as ABORTED.
                finished = false;
                Ui.answer(
                    Ui.on<FileErrorsDialog>(f => f.DialogResult = DialogResult.Abort),
                    Ui.on<JobFinishedDialog>(f => { finished = true; f.DialogResult = DialogResult.OK; }));
                main.start(tab);
                Ui.pumpUntil(() => finished && !tab.getBackupJob().isRunning());

                Assert.Equal(BackupInfo.LastRunResult.ABORTED, tab.getBackupJob().m_lastRunSuccess);
            }
        }

        [Fact]
        public void History_GetsARowPerRun_ThatIsBackAfterARestart()
        {
            // Both panels load the same profile file, as the program does when it starts again.
            string profile = MainPanel.saveProfile(jobOfFiles("Docs", 1));
            using (MainPanel main = new MainPanel(profile))
            {
                Ui.answer(Ui.on<JobFinishedDialog>(f => f.DialogResult = DialogResult.OK));
                BackupJobTab tab = main.select("Docs");
                main.start(tab);
                Ui.pumpUntil(() => tab.getBackupJob().m_lastRunSuccess == BackupInfo.LastRunResult.FINISHED && !tab.getBackupJob().isRunning());
                // The first panel is shut down, as at exit, before the second one loads.
                main.m_panel.shutdown();
            }

            using (MainPanel main = new MainPanel(profile))
            {
                ListView rows = Ui.get<ListView>(Ui.get<JobHistoryViewer>(main.m_panel, "m_jobHistoryViewer"), "m_historyListView");
                ListViewItem row = Assert.Single(rows.Items.Cast<ListViewItem>());
                // Column 0 holds the job name and column 1 the run type.
                Assert.Equal(new[] { "Docs", "BACKUP" }, new[] { row.SubItems[0].Text, row.SubItems[1].Text });
                // Column 4 holds the result, and column 5 reads 1 for this one-file job.
                Assert.Equal(new[] { "FINISHED", "1" }, new[] { row.SubItems[4].Text, row.SubItems[5].Text });
                Assert.Single(BackupJob.LoadBackupSets(profile));

                // The clear button acts on the view that is selected, so the history tab is chosen
                // first.
                main.selectView("m_jobHistoryTab");
                main.m_panel.processClearButton();
                Assert.Empty(rows.Items);
            }
        }

        [Fact]
        public void MessageViewer_ShowsTheLogLines_AndClearMessagesEmptiesIt()
        {
            // Loads the logger settings from the Resources folder, so that log lines reach the
            // viewer. The finally block resets them so that no other test inherits them.
            Logger.configureLogger(new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") });
            try
            {
                using (MainPanel main = new MainPanel(MainPanel.saveProfile(jobOfFiles("Docs", 1))))
                {
                    TextBox messages = Ui.get<TextBox>(Ui.get<LogMessageViewer>(main.m_panel, "m_logMessageViewer"), "m_messages");
                    Ui.answer(Ui.on<JobFinishedDialog>(f => f.DialogResult = DialogResult.OK));
                    BackupJobTab tab = main.select("Docs");
                    main.start(tab);
                    // Waits for the log line itself, since it can reach the viewer after the job
                    // has stopped.
                    Ui.pumpUntil(() => messages.Text.Contains("BACKUP finished"));

                    main.selectView("m_logMessageViewerTab");
                    main.m_panel.processClearButton();
                    // The clear button empties the log view because it is the view that is
                    // selected.
                    Assert.Equal("", messages.Text);
                }
            }
            finally
            {
                log4net.LogManager.ResetConfiguration();
            }
        }

        [Fact]
        public void ADisabledJob_AsksToBeEnabled_AndNoLeavesIt()
        {
            BackupJob job = jobOfFiles("Docs", 1);
            job.m_Enabled = false;
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(job)))
            {
                BackupJobTab tab = main.select("Docs");
                // The message box opens inside start, so this answer must be queued first; when
                // start returns, the question has already been answered.
                Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = Ui.answer(Ui.onMessage(DialogResult.No));

                main.start(tab);

                Assert.Empty(steps);
                Assert.False(tab.getBackupJob().m_Enabled);
                // Answering No leaves the job disabled and never starts a run.
                Assert.Equal(BackupInfo.LastRunResult.NEVER_RUN, tab.getBackupJob().m_lastRunSuccess);
            }
        }

        [Fact]
        public void StartOnTheRestoreTab_AsksAndRestoresTheRestoreList()
        {
            BackupJob job = jobOfFiles("Docs", 1);
            // Backs up the job directly, without the window, so that a copy exists to restore.
            Jobs.run(job, BackupInfo.BackupType.BACKUP, new RunRecorder());
            string original = Path.Combine(m_temp.m_path, "Docs", "f0.txt");
            File.Delete(original);
            // The backed-up copy of the deleted file becomes the only item on the restore list,
            // marked true.
            job.m_RestorePathList.Add(new BackupItem(Jobs.backedUp(job, original), true));
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(job)))
            {
                BackupJobTab tab = main.select("Docs");
                // Start runs a restore when the restore view is selected, after a message box that
                // is answered Yes.
                main.selectView("m_restoreViewTab");
                Ui.answer(Ui.onMessage(DialogResult.Yes));

                main.start(tab);
                Ui.pumpUntil(() => File.Exists(original) && !tab.getBackupJob().isRunning());

                // The restored file has the text it was backed up with.
                Assert.Equal("file 0", File.ReadAllText(original));
            }
        }
    }
}
