/*
 * Lists finished backup runs and keeps them as HistoryRow objects that match the list view row for
 * row. addJobToHistory turns a run's statistics into a row. saveHistoryData writes the whole list
 * as XML next to the job profile, and loadHistoryData reads it back and adds each row.
 * clearHistory empties the list and the view together, so they stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RollbackLib.src.utils;
using RollBackLib.src.core;
using RollBackLib.src.utils;

namespace RollBack.src.ui
{
    /// <summary>
    /// One row per finished run, kept in an XML file beside the job profile.
    /// </summary>
    public class JobHistoryViewer : UserControl
    {
        /// <summary>
        /// A run's row; BackupStatistics itself holds Regex, which XmlSerializer can't write.
        /// </summary>
        public class HistoryRow
        {
            /// <summary>
            /// Public fields so that XmlSerializer writes and reads each one. Renaming a field
            /// means files already saved under the old name load it as its default value.
            /// </summary>
            public string m_jobName;
            public BackupInfo.BackupType m_type;
            public DateTime m_started;
            public DateTime m_stopped;
            public BackupInfo.LastRunResult m_result;
            public long m_filesCopied;
            public long m_filesSkipped;
            public long m_filesDeleted;
            public long m_bytesCopied;
        }

        /// <summary>
        /// Holds the same rows, in the same order, as the list view; this list is what gets saved.
        /// </summary>
        private List<HistoryRow> m_rows = new List<HistoryRow>();
        private ListView m_historyListView = new ListView();

        public JobHistoryViewer()
        {
            m_historyListView.View = View.Details;
            m_historyListView.FullRowSelect = true;
            m_historyListView.GridLines = true;
            m_historyListView.Dock = DockStyle.Fill;
            foreach (string column in new string[] { "Job", "Type", "Started", "Stopped", "Result", "Files Copied", "Files Skipped", "Files Deleted", "Copied" })
            {
                m_historyListView.Columns.Add(column, 110);
            }
            Controls.Add(m_historyListView);
        }

        /// <summary>
        /// Only the file counts are copied from fileStats; folder counts are not kept.
        /// </summary>
        public void addJobToHistory(BackupStatistics stats)
        {
            HistoryRow row = new HistoryRow();
            row.m_jobName = stats.m_Id.m_Name;
            row.m_type = stats.m_BackupType;
            row.m_started = stats.m_started;
            row.m_stopped = stats.m_stopped;
            row.m_result = stats.m_lastRunSuccess;
            row.m_filesCopied = stats.m_fileStats.m_copied;
            row.m_filesSkipped = stats.m_fileStats.m_skipped;
            row.m_filesDeleted = stats.m_fileStats.m_deleted;
            row.m_bytesCopied = stats.m_fileStats.m_totalBytesCopied;
            addRow(row);
        }

        /// <summary>
        /// The only place rows are added, which keeps the saved list and the view equal.
        /// </summary>
        private void addRow(HistoryRow row)
        {
            m_rows.Add(row);
            m_historyListView.Items.Add(new ListViewItem(new string[] {
                row.m_jobName, row.m_type.ToString(), row.m_started.ToString(), row.m_stopped.ToString(), row.m_result.ToString(),
                row.m_filesCopied.ToString(), row.m_filesSkipped.ToString(), row.m_filesDeleted.ToString(),
                AppUtils.toHumanReadableSize(row.m_bytesCopied) }));
        }

        /// <summary>
        /// The history file of a job profile: BackupJobs.xml keeps its history in
        /// BackupJobs.history.xml.
        /// </summary>
        private static string getHistoryFile(string profilePath)
        {
            // ChangeExtension replaces the last extension, so C:\Rollback\BackupJobs.xml becomes
            // C:\Rollback\BackupJobs.history.xml. A profile path without an extension just gets
            // the suffix added.
            return Path.ChangeExtension(profilePath, ".history.xml");
        }

        public void saveHistoryData(string profilePath)
        {
            // Overwrites the file with every row held, including rows loaded earlier.
            XMLUtils.SaveObjectToXML(getHistoryFile(profilePath), m_rows);
        }

        public void loadHistoryData(string profilePath)
        {
            string file = getHistoryFile(profilePath);
            // A missing file leaves the history unchanged. Rows that are read are appended to any
            // already held, so call clearHistory first to replace them.
            if (File.Exists(file))
            {
                foreach (HistoryRow row in (List<HistoryRow>)XMLUtils.DeSerializeFromXML(file, m_rows.GetType()))
                {
                    addRow(row);
                }
            }
        }

        public void clearHistory()
        {
            m_rows.Clear();
            m_historyListView.Items.Clear();
        }
    }
}
