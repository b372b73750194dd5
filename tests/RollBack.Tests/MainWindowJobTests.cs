/*
 * Tests how the main window handles jobs: tabs built from a profile, new jobs, the job settings
 * dialog, drag-and-drop into a job's lists, and the list's menu and keys. It also tests the
 * restore view, saving and reloading profiles, the toolbar layout and deleting jobs. Most tests
 * open a MainPanel on a profile written by MainPanel.saveProfile, pick a tab with select, and act
 * through composite or m_panel, with each dialog's answer set before the call that opens it.
 * Several tests end with updateAndSaveAllBackupJobs or a reload, so the checks look at the job as
 * stored and not only at the controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RollbackLib.src.utils;
using RollBack.src.ui;
using RollBack.src.ui.Dialogs;
using RollBackLib.src.core;
using RollBackLib.src.utils;
using Xunit;

namespace RollBack.Tests
{
    /// <summary>
    /// The jobs as the main window shows and changes them.
    /// </summary>
    public class MainWindowJobTests : FolderTest
    {
        [Fact]
        public void MainPanel_OnAProfileOfTwoJobs_ShowsTheirTwoJobTabs()
        {
            string profile = MainPanel.saveProfile(Jobs.create(m_dest, "Documents"), Jobs.create(m_dest, "Pictures"));

            using (MainPanel main = new MainPanel(profile))
            {
                // Tabs appear in the profile's job order.
                Assert.Equal(new[] { "Documents", "Pictures" }, main.tabCaptions());
            }
        }

        [Fact]
        public void NewJob_RefusesAnEmptyNameAndATakenOne_AndAddsATabForANewName()
        {
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(Jobs.create(m_dest, "Music"))))
            {
                // Two refused names: the empty one, and music, which differs from the existing
                // Music only in case. Each expects the dialog and then a message answered OK,
                // unlike Photos below.
                foreach (string name in new[] { "", "music" })
                {
                    Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> refused = Ui.answer(
                        Ui.on<AdvancedDialogForm>(f => { Ui.get<TextBox>(f, "m_nameText").Text = name; Ui.call(f, "okButtonClick", null, EventArgs.Empty); }),
                        Ui.onMessage(DialogResult.OK));
                    main.m_panel.createNewBackupJob();
                    Assert.Empty(refused);
                }

                // Photos is accepted with no message, so only the dialog's answer is set.
                Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = Ui.answer(
                    Ui.on<AdvancedDialogForm>(f => { Ui.get<TextBox>(f, "m_nameText").Text = "Photos"; Ui.call(f, "okButtonClick", null, EventArgs.Empty); }));
                main.m_panel.createNewBackupJob();
                Assert.Empty(steps);

                Assert.Equal(new[] { "Music", "Photos" }, main.tabCaptions());
                BackupJob added = main.select("Photos").getBackupJob();
                Assert.Contains(added, main.m_panel.m_backupRestoreRunner.m_JobManager.m_BackupJobList);
                // The new job gets the default backup location and an empty email list.
                Assert.Equal(AppUtils.getDefaultBackupLocation(Application.UserAppDataRegistry), added.m_DestDir);
                Assert.Empty(added.m_EmailList);
            }
        }

        [Fact]
        public void JobSettings_OkChangesTheJob_CancelLeavesIt()
        {
            // Saving an account first gives the dialog's email list an entry at index 0.
            EmailTables.saveAccount("me@example.org", "pw", 2525);
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(Jobs.create(m_dest, "Docs"))))
            {
                BackupJob job = main.select("Docs").getBackupJob();
                Ui.answer(Ui.on<AdvancedDialogForm>(f =>
                {
                    Ui.get<CheckBox>(f, "m_scheduleEnabledCheck").Checked = true;
                    // Index 1 gives a weekly schedule, 22 the hour 10 PM, and 5 Friday, counting
                    // from Sunday as 0, as the schedule string confirms.
                    Ui.get<ComboBox>(f, "m_howOftenCombo").SelectedIndex = 1;
                    Ui.get<ComboBox>(f, "m_timeOfDayCombo").SelectedIndex = 22;
                    Ui.get<ComboBox>(f, "m_dayOfWeekCombo").SelectedIndex = 5;
                    // Patterns are entered one per line, so the CRLF splits them into two
                    // expressions.
                    Ui.get<TextBox>(f, "m_includeFilesText").Text = "*.doc\r\n*.txt";
                    Ui.get<TextBox>(f, "m_excludeFoldersText").Text = "tmp";
                    Ui.get<CheckedListBox>(f, "m_emailList").SetItemChecked(0, true);
                    Ui.get<CheckBox>(f, "m_synchronizeCheck").Checked = true;
                    Ui.get<CheckBox>(f, "m_enabledCheck").Checked = false;
                    Ui.call(f, "okButtonClick", null, EventArgs.Empty);
                }));
                // OK applies every field; the Cancel below leaves the destination and the enabled
                // schedule as they were.
                main.composite.advancedButtonClick(null, EventArgs.Empty);

                Assert.Equal("Weekly at 10 PM on Friday", job.m_JobSchedule.getScheduleString());
                Assert.Equal(new[] { "*.doc", "*.txt" }, job.m_includeFilePattern.m_Expressions);
                Assert.Equal(new[] { "tmp" }, job.m_excludeFolderPattern.m_Expressions);
                Assert.Equal(new[] { "me@example.org" }, job.m_EmailList);
                Assert.True(job.m_SynchronizeBackups);
                Assert.False(job.m_Enabled);

                Ui.answer(Ui.on<AdvancedDialogForm>(f =>
                {
                    Ui.get<TextBox>(f, "m_destinationText").Text = "/elsewhere";
                    Ui.get<CheckBox>(f, "m_scheduleEnabledCheck").Checked = false;
                    f.DialogResult = DialogResult.Cancel;
                }));
                main.composite.advancedButtonClick(null, EventArgs.Empty);

                Assert.Equal(m_dest, job.m_DestDir);
                Assert.True(job.m_JobSchedule.m_Enabled);
            }
        }

        /// <summary>
        /// A drop as the explorer panes make it: the source's hash, then the dropped paths.
        /// </summary>
        private static void drop(BackupJobTab tab, params string[] paths)
        {
            // Paths are joined with |, so a path holding a comma stays whole.
            Ui.call(tab.m_FileList.m_fileListView, "OnDragDrop", dragOf("1|" + string.Join("|", paths)));
        }

        private static DragEventArgs dragOf(string text)
        {
            // Wraps text in a drag that allows Copy, at point 0,0 with no keys held.
            return new DragEventArgs(new DataObject(DataFormats.Text, text), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
        }

        [Fact]
        public void DropsOntoAJobsList_AddItemsChecked_AndTheListMenuAndDeleteKeyActOnThem()
        {
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(Jobs.create(m_dest, "Docs"))))
            {
                BackupJobTab tab = main.select("Docs");
                ListView list = tab.m_FileList.m_fileListView;

                DragEventArgs plainText = dragOf("a note, from another program");
                Ui.call(list, "OnDragEnter", plainText);
                // Text not in the panes' hash|path form is refused on entry.
                Assert.Equal(DragDropEffects.None, plainText.Effect);
                drop(tab, "/home/u/a", "/home/u/b, c", "/home/u/c");

                // Dropped paths join the backup list in order, each ticked, with the comma path
                // intact.
                Assert.Equal(new[] { "/home/u/a", "/home/u/b, c", "/home/u/c" }, tab.getBackupJob().m_BackupPathList.Select(i => i.m_path));
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
                list.Items[1].Selected = true;
                tab.disableItem(null, EventArgs.Empty);
                Assert.False(list.Items[1].Checked);
                Assert.Equal(System.Drawing.Color.Gray, list.Items[1].ForeColor);
                // The toggle flips every item, not only the selected one: checked, unchecked,
                // checked becomes unchecked, checked, unchecked.
                tab.toggleEnableDisableItem(null, EventArgs.Empty);
                Assert.Equal(new[] { false, true, false }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));
                tab.enableItem(null, EventArgs.Empty);
                // Enable and remove act on the still-selected second item, and Delete then removes
                // the first, so only /home/u/c is left, still unticked from the toggle.
                tab.removeFromBackupRestore(null, EventArgs.Empty);
                list.Items[0].Selected = true;
                Ui.call(list, "OnKeyUp", new KeyEventArgs(Keys.Delete));

                // Saving pushes the list state into the job before it is read.
                main.composite.updateAndSaveAllBackupJobs();
                BackupItem left = Assert.Single(tab.getBackupJob().m_BackupPathList);
                Assert.Equal("/home/u/c", left.m_path);
                Assert.False(left.m_enabled);
            }
        }

        [Fact]
        public void RestoreTab_ShowsTheJobsBackup_AndItsDropsFillTheRestoreList()
        {
            BackupJob job = Jobs.create(m_dest, "Docs", "/home/u/docs");
            // An empty copy of the source folder in the job's backup gives the restore view a tree
            // to show.
            Directory.CreateDirectory(Jobs.backedUp(job, "/home/u/docs"));
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(job)))
            {
                BackupJobTab tab = main.select("Docs");
                main.selectView("m_restoreViewTab");
                Explorer2PaneView restoreView = Ui.get<Explorer2PaneView>(main.m_panel, "m_restoreViewPanel");
                // The tree under the job's node mirrors the source path: home, then u, then docs.
                TreeNode root = restoreView.m_leftPanel.getCDriveNode("Docs");
                Assert.Equal("home", root.Nodes[0].Text);
                // Two folders one after the other: the list holds only the second's items.
                for (TreeNode folder = root.Nodes[0]; folder.Text != "docs"; folder = folder.Nodes[0])
                {
                    Ui.call(restoreView, "treeNodeClickEventHandler", null, new TreeNodeMouseClickEventArgs(folder, MouseButtons.Left, 1, 0, 0));
                }
                Assert.Equal(new[] { "docs" }, restoreView.m_rightPanel.m_backupList.Select(i => i.Text));

                drop(tab, restoreView.m_rightPanel.m_explorerViewData.m_rightData.getPathOnDisk(restoreView.m_rightPanel.m_explorerViewData) + "home\\u");
                main.composite.updateAndSaveAllBackupJobs();

                string restoreItem = Assert.Single(tab.getBackupJob().m_RestorePathList).m_path;
                Assert.Equal(job.getFinalDestinationDir() + "\\home\\u", restoreItem);
                Assert.Equal("/home/u/docs", Assert.Single(tab.getBackupJob().m_BackupPathList).m_path);
                main.selectView("m_backupViewTab");
                // Going back to the backup view shows the backup list again.
                Assert.Equal("/home/u/docs", tab.m_FileList.m_fileListView.Items[0].Text);
            }
        }

        [Fact]
        public void SavedJobs_AreBackAfterARestart_WithTheirItemsRestoreListsAndSettings()
        {
            string profile = MainPanel.saveProfile(Jobs.create(m_dest, "Docs"));
            using (BackupAppForm form = new BackupAppForm())
            {
                form.Show();
                ExplorerAndBackupJobs panel = Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel");
                TabControl.TabPageCollection tabs = panel.m_backupSetComposite.m_backupSetTabs.TabPages;
                // Jobs load after the form is shown, so the test waits until the tab exists.
                Ui.pumpUntil(() => tabs.Count == 1);
                BackupJobTab tab = (BackupJobTab)tabs[0];
                drop(tab, "/home/u/a");
                // After the switch, a drop goes to the restore list and not the backup list.
                tab.m_FileList.switchToRestoreList();
                drop(tab, m_dest + "\\Docs\\home\\u\\a");
                tab.getBackupJob().m_JobSchedule.m_Enabled = true;
                // Save writes the items, the restore list and the enabled schedule to the profile,
                // which a new MainPanel then reads back.
                Ui.get<ToolStripMenuItem>(form, "saveToolStripMenuItem").PerformClick();
                panel.shutdownThreads();
            }

            using (MainPanel main = new MainPanel(profile))
            {
                BackupJob job = main.select("Docs").getBackupJob();
                Assert.Equal("/home/u/a", Assert.Single(job.m_BackupPathList).m_path);
                Assert.Equal(m_dest + "\\Docs\\home\\u\\a", Assert.Single(job.m_RestorePathList).m_path);
                Assert.True(job.m_JobSchedule.m_Enabled);
            }
        }

        [Fact]
        public void OpeningAnotherProfile_ShowsOnlyItsJobs_AndALaterSaveWritesToIt()
        {
            string other = Path.Combine(m_temp.m_path, "other.xml");
            XMLUtils.SaveObjectToXML(other, new List<BackupJob> { Jobs.create(m_dest, "Other") });
            string profile = MainPanel.saveProfile(Jobs.create(m_dest, "Docs"), Jobs.create(m_dest, "Music"));
            using (MainPanel main = new MainPanel(profile))
            {
                // Loading another profile replaces the shown jobs and makes that profile the
                // current one.
                main.m_panel.LoadSavedBackupSets(other);
                Assert.Equal(new[] { "Other" }, main.tabCaptions());
                Assert.Equal(other, main.m_panel.getCurrentBackupProfile());

                drop(main.select("Other"), "/home/u/other");
                main.composite.updateAndSaveAllBackupJobs();
            }

            // The save went to other.xml, and the first profile still holds its two jobs.
            Assert.Equal("/home/u/other", Assert.Single(BackupJob.LoadBackupSets(other)).m_BackupPathList[0].m_path);
            Assert.Equal(2, BackupJob.LoadBackupSets(profile).Count);
        }

        [Fact]
        public void SettingsFile_AfterAnotherProfileIsLoaded_IsThatProfile()
        {
            string other = Path.Combine(m_temp.m_path, "other.xml");
            XMLUtils.SaveObjectToXML(other, new List<BackupJob> { Jobs.create(m_dest, "Other") });
            using (BackupAppForm form = new BackupAppForm())
            {
                // The form is set as the app's main form for AppUI.getSettingsFile to read from.
                // It is cleared in finally because the field is static and would outlast the test.
                AppUI.m_MainApp = form;
                try
                {
                    form.Show();
                    // Waits until the form has a profile before loading another one.
                    Ui.pumpUntil(() => form.getCurrentBackupProfile() != null);
                    Ui.call(form, "loadProjectFile", other);

                    Assert.Equal(other, AppUI.getSettingsFile());
                    Assert.Equal(other, Ui.get<ToolStripMenuItem>(form, "openCurrentXMLConfigurationFileToolStripMenuItem").ToolTipText);
                }
                finally
                {
                    AppUI.m_MainApp = null;
                    Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel").shutdownThreads();
                }
            }
        }

        [Fact]
        public void Toolbar_OnceShown_HasDeleteJobAndClearMessagesOnTheStrip()
        {
            using (BackupAppForm form = new BackupAppForm())
            {
                form.Show();
                Application.DoEvents();
                ToolStrip strip = Ui.get<ToolStrip>(form, "m_mainToolStrip");
                Func<string, System.Drawing.Rectangle> bounds = name => Ui.get<ToolStripItem>(form, name).Bounds;

                // After one message loop pass, the strip lies inside its parent's client area.
                Assert.True(strip.Parent.ClientRectangle.Contains(strip.Bounds), strip.Bounds.ToString());

                // The delete-job button sits between the first two separators, and clear-messages
                // sits after the third, within the strip's width.
                Assert.InRange(bounds("deleteJobToolStripButton").X, bounds("toolStripSeparator").Right, bounds("toolStripSeparator2").X);
                Assert.InRange(bounds("m_clearMessagesToolbarButton").X, bounds("toolStripSeparator3").Right, strip.Width);
                Ui.get<ExplorerAndBackupJobs>(form, "m_driveAndBackupsetPanel").shutdownThreads();
            }
        }

        [Fact]
        public void DeleteJob_KeepsTheBackedUpData_UnlessAskedToDeleteIt()
        {
            string source = m_temp.file("data/a.txt", "a");
            BackupJob kept = Jobs.create(m_dest, "Kept", source);
            BackupJob removed = Jobs.create(m_dest, "Removed", source);
            using (MainPanel main = new MainPanel(MainPanel.saveProfile(kept, removed)))
            {
                foreach (BackupJob job in main.m_panel.m_backupRestoreRunner.m_JobManager.m_BackupJobList)
                {
                    // Both jobs back up the same source, each to its own folder, before either is
                    // deleted.
                    Jobs.run(job, BackupInfo.BackupType.BACKUP, new RunRecorder());
                }

                main.select("Kept");
                Ui.answer(Ui.on<DeleteJobDialog>(f => f.DialogResult = DialogResult.OK));
                // With the box left unticked, the tab goes but the backup stays.
                main.m_panel.closeBackupJob();
                Assert.Equal(new[] { "Removed" }, main.tabCaptions());
                Assert.True(File.Exists(Jobs.backedUp(kept, source)));

                main.select("Removed");
                Ui.answer(Ui.on<DeleteJobDialog>(f => { f.m_deleteBackedUpDataCheckbox.Checked = true; f.DialogResult = DialogResult.OK; }));
                main.m_panel.closeBackupJob();
                // With the box ticked, the tab goes only after the message loop runs, and both the
                // job's backup folder and its place in the job list are gone.
                Ui.pumpUntil(() => main.tabCaptions().Count == 0);

                Assert.False(Directory.Exists(Jobs.backedUp(removed, "/")));
                Assert.Empty(main.m_panel.m_backupRestoreRunner.m_JobManager.m_BackupJobList);
            }
        }
    }
}
