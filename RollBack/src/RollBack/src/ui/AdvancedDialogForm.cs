/*
 * Edits one backup job in a dialog. The constructor lays out a two-column grid of labelled
 * controls. updateForm has to run first: it keeps the tab, the job and whether the job is new, and
 * copies the job's fields into the controls. updateJob copies the controls back into that same job
 * object and resets the tab's tooltip. OK runs updateJob before closing with OK, while Cancel
 * closes without writing anything to the job.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RollBackLib.src.core;
using RollBackLib.src.utils;

namespace RollBack.src.ui
{
    /// <summary>
    /// The settings of one job: name and destination, schedule, filters, e-mail notification and
    /// run options. updateForm fills the controls from the job, updateJob writes them back.
    /// </summary>
    public class AdvancedDialogForm : Form
    {
        /// <summary>
        /// Set by updateForm and read by updateJob. Until updateForm has run, the tab and job are
        /// null and updateJob would fail on them.
        /// </summary>
        private BackupJobTab m_tab;
        private BackupJob m_job;
        private bool m_isNewJob;

        /// <summary>
        /// Labels size to their text and the second column takes the rest of the width. Each addRow
        /// call fills one row, so the order of the calls is the order on screen.
        /// </summary>
        private TableLayoutPanel m_layout = new TableLayoutPanel();
        private TextBox m_nameText = new TextBox();
        private TextBox m_destinationText = new TextBox();
        private CheckBox m_enabledCheck = new CheckBox();
        private CheckBox m_scheduleEnabledCheck = new CheckBox();
        private ComboBox m_howOftenCombo = new ComboBox();
        private ComboBox m_timeOfDayCombo = new ComboBox();
        private ComboBox m_dayOfWeekCombo = new ComboBox();
        private ComboBox m_dateCombo = new ComboBox();
        private TextBox m_includeFilesText = new TextBox();
        private TextBox m_excludeFilesText = new TextBox();
        private TextBox m_includeFoldersText = new TextBox();
        private TextBox m_excludeFoldersText = new TextBox();
        private CheckedListBox m_emailList = new CheckedListBox();
        private CheckBox m_extraLoggingCheck = new CheckBox();
        private CheckBox m_overwriteNewerCheck = new CheckBox();
        private CheckBox m_synchronizeCheck = new CheckBox();

        public AdvancedDialogForm()
        {
            Text = "Backup Job Settings";
            Size = new Size(560, 720);
            StartPosition = FormStartPosition.CenterParent;
            m_layout.Dock = DockStyle.Fill;
            m_layout.AutoScroll = true;
            m_layout.ColumnCount = 2;
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            Button browseButton = new Button();
            browseButton.Text = "Browse...";
            browseButton.Click += new EventHandler(browseButtonClick);
            // The text box and the Browse button share the second cell of one row.
            FlowLayoutPanel destination = new FlowLayoutPanel();
            destination.AutoSize = true;
            m_destinationText.Width = 300;
            destination.Controls.AddRange(new Control[] { m_destinationText, browseButton });

            addRow("Name", m_nameText);
            addRow("Destination folder", destination);
            // An empty label leaves the first column blank, so the check box lines up with the
            // inputs.
            addRow("", m_enabledCheck, "Job enabled");
            addRow("", m_scheduleEnabledCheck, "Run on a schedule");
            // The combos list the Scheduler's arrays. A selected index is a position in that
            // array, and it is stored as is in the job's schedule.
            addRow("How often", m_howOftenCombo, Scheduler.m_howOftenList);
            addRow("Time of day", m_timeOfDayCombo, Scheduler.m_whatTimeOfDayList);
            addRow("Day of week", m_dayOfWeekCombo, Scheduler.m_whatDayOfWeekList);
            addRow("Date of month", m_dateCombo, Scheduler.m_whatDateList);
            // One pattern a line.
            foreach (TextBox patterns in new TextBox[] { m_includeFilesText, m_excludeFilesText, m_includeFoldersText, m_excludeFoldersText })
            {
                patterns.Multiline = true;
                patterns.ScrollBars = ScrollBars.Vertical;
                patterns.Height = 50;
            }
            addRow("Include files", m_includeFilesText);
            addRow("Exclude files", m_excludeFilesText);
            addRow("Include folders", m_includeFoldersText);
            addRow("Exclude folders", m_excludeFoldersText);
            // CheckOnClick toggles an address on the first click instead of only selecting it.
            m_emailList.CheckOnClick = true;
            addRow("E-mail when done", m_emailList);
            addRow("", m_extraLoggingCheck, "Extra logging");
            addRow("", m_overwriteNewerCheck, "Overwrite newer files in the backup");
            addRow("", m_synchronizeCheck, "Synchronize: remove backed-up files whose source is gone");

            // DialogResult.None keeps OK from closing the form on its own. okButtonClick writes
            // the job and then sets the result, so an exception in updateJob leaves the dialog
            // open.
            Button okButton = AppUI.createDialogButton("OK", DialogResult.None);
            okButton.Click += new EventHandler(okButtonClick);
            // Cancel closes with DialogResult.Cancel, and none of the edits reach the job.
            Button cancelButton = AppUI.createDialogButton("Cancel", DialogResult.Cancel);
            Controls.Add(m_layout);
            Controls.Add(AppUI.createButtonBar(FlowDirection.RightToLeft, cancelButton, okButton));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The grid puts the label and the control into its next two free cells, left then right,
        /// and the control fills its cell.
        /// </summary>
        private void addRow(string label, Control control)
        {
            Label text = new Label();
            text.Text = label;
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Left;
            control.Dock = DockStyle.Fill;
            m_layout.Controls.Add(text);
            m_layout.Controls.Add(control);
        }

        private void addRow(string label, CheckBox check, string text)
        {
            check.Text = text;
            check.AutoSize = true;
            addRow(label, check);
        }

        /// <summary>
        /// DropDownList accepts only listed items, so SelectedIndex is either -1 or a valid
        /// position in items.
        /// </summary>
        private void addRow(string label, ComboBox combo, string[] items)
        {
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.Items.AddRange(items);
            addRow(label, combo);
        }

        /// <summary>
        /// The name can be set for a new job only, since it also names the backup folder.
        /// </summary>
        public void updateForm(BackupJobTab tab, BackupJob job, bool isNewJob)
        {
            m_tab = tab;
            m_job = job;
            m_isNewJob = isNewJob;
            m_nameText.Text = job.m_Id.m_Name;
            // Disabled for an existing job; updateJob then leaves both the name and the creation
            // date alone.
            m_nameText.Enabled = isNewJob;
            m_destinationText.Text = job.m_DestDir;
            m_enabledCheck.Checked = job.m_Enabled;
            JobSchedule schedule = job.m_JobSchedule;
            m_scheduleEnabledCheck.Checked = schedule.m_Enabled;
            // Setting SelectedIndex to -1 clears the selection, but any value below -1 or past the
            // last item throws ArgumentOutOfRangeException. So the stored indexes must fit the
            // Scheduler lists.
            m_howOftenCombo.SelectedIndex = schedule.m_HowOften;
            m_timeOfDayCombo.SelectedIndex = schedule.m_WhatTimeOfDay;
            // validateSchedule leaves -1 in the fields the frequency doesn't use.
            m_dayOfWeekCombo.SelectedIndex = Math.Max(0, schedule.m_WhatDayOfWeek);
            // For example, a stored m_WhatDate of -1 shows the first date. updateJob then writes
            // back 0 for that field, before validateSchedule runs.
            m_dateCombo.SelectedIndex = Math.Max(0, schedule.m_WhatDate);
            m_includeFilesText.Lines = job.m_includeFilePattern.m_Expressions.ToArray();
            m_excludeFilesText.Lines = job.m_excludeFilePattern.m_Expressions.ToArray();
            m_includeFoldersText.Lines = job.m_includeFolderPattern.m_Expressions.ToArray();
            m_excludeFoldersText.Lines = job.m_excludeFolderPattern.m_Expressions.ToArray();
            // Cleared first, so filling the same form again doesn't list addresses twice. An
            // address is checked when the job's list holds it; when that list is null, none are
            // checked.
            m_emailList.Items.Clear();
            foreach (EmailEntry entry in EmailAndSmtpTable.load().m_emailTable.m_EmailList)
            {
                m_emailList.Items.Add(entry.m_EmailId, job.m_EmailList != null && job.m_EmailList.Contains(entry.m_EmailId));
            }
            m_extraLoggingCheck.Checked = job.m_extraLoggingEnabled;
            m_overwriteNewerCheck.Checked = job.m_OverwriteNewerFiles;
            m_synchronizeCheck.Checked = job.m_SynchronizeBackups;
        }

        public void updateJob()
        {
            if (m_isNewJob)
            {
                // Only a new job takes the name, trimmed, and the current time as its creation
                // date.
                m_job.m_Id.m_Name = m_nameText.Text.Trim();
                m_job.m_createDate = DateTime.Now;
            }
            m_job.m_DestDir = m_destinationText.Text.Trim();
            m_job.m_Enabled = m_enabledCheck.Checked;
            JobSchedule schedule = m_job.m_JobSchedule;
            schedule.m_Enabled = m_scheduleEnabledCheck.Checked;
            schedule.m_HowOften = m_howOftenCombo.SelectedIndex;
            schedule.m_WhatTimeOfDay = m_timeOfDayCombo.SelectedIndex;
            // All four indexes are written as the form holds them, including fields the frequency
            // doesn't use. validateSchedule runs only after all of them are set.
            schedule.m_WhatDayOfWeek = m_dayOfWeekCombo.SelectedIndex;
            schedule.m_WhatDate = m_dateCombo.SelectedIndex;
            schedule.validateSchedule();
            // Each line becomes one expression, copied without filtering, so a blank line becomes
            // an empty string in the list.
            m_job.m_includeFilePattern.m_Expressions = new List<string>(m_includeFilesText.Lines);
            m_job.m_excludeFilePattern.m_Expressions = new List<string>(m_excludeFilesText.Lines);
            m_job.m_includeFolderPattern.m_Expressions = new List<string>(m_includeFoldersText.Lines);
            m_job.m_excludeFolderPattern.m_Expressions = new List<string>(m_excludeFoldersText.Lines);
            // Rebuilt from the checked items alone. An address in the job's list that is missing
            // from the loaded e-mail table is dropped here.
            List<string> emailList = new List<string>();
            foreach (object emailId in m_emailList.CheckedItems)
            {
                emailList.Add((string)emailId);
            }
            m_job.m_EmailList = emailList;
            m_job.m_extraLoggingEnabled = m_extraLoggingCheck.Checked;
            m_job.m_OverwriteNewerFiles = m_overwriteNewerCheck.Checked;
            m_job.m_SynchronizeBackups = m_synchronizeCheck.Checked;
            m_tab.updateToolTip("Not Running\r\n");
        }

        /// <summary>
        /// The job is written here, since a new job's caller does not call updateJob; the job
        /// manager refuses an empty name.
        /// </summary>
        private void okButtonClick(object sender, EventArgs e)
        {
            updateJob();
            DialogResult = DialogResult.OK;
        }

        private void browseButtonClick(object sender, EventArgs e)
        {
            // Opens at the current destination text. The text changes only when the user picks a
            // folder and presses OK.
            FolderBrowserDialog browser = new FolderBrowserDialog();
            browser.SelectedPath = m_destinationText.Text;
            if (browser.ShowDialog(this) == DialogResult.OK)
            {
                m_destinationText.Text = browser.SelectedPath;
            }
        }
    }
}
