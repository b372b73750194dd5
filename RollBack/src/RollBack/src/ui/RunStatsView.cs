/*
 * Shows the current run's statistics as two list rows, Files and Folders. Both rows are rebuilt
 * from a BackupStatistics on each addToJobRunStats call.
 */
using System.Drawing;
using System.Windows.Forms;
using RollBackLib.src.core;
using RollBackLib.src.utils;

namespace RollBack.src.ui
{
    /// <summary>
    /// The counts of the current run, one row for files and one for folders.
    /// </summary>
    public class RunStatsView : UserControl
    {
        private ListView m_statsListView = new ListView();

        public RunStatsView()
        {
            m_statsListView.View = View.Details;
            m_statsListView.GridLines = true;
            m_statsListView.Dock = DockStyle.Fill;
            // The first, untitled column holds each row's label.
            foreach (string column in new string[] { "", "Copied", "Created", "Skipped", "Deleted", "Errors", "Bytes Copied" })
            {
                m_statsListView.Columns.Add(column, 75);
            }
            Controls.Add(m_statsListView);
        }

        public void reduceHeaderFontSize()
        {
            // Sets a font one point smaller on the whole list view, rows included, and each call
            // shrinks it again. The Font constructor throws once the size reaches zero.
            m_statsListView.Font = new Font(m_statsListView.Font.FontFamily, m_statsListView.Font.Size - 1);
        }

        public void addToJobRunStats(BackupStatistics stats)
        {
            // Cleared first, so the view holds exactly the two rows from the latest call.
            m_statsListView.Items.Clear();
            m_statsListView.Items.Add(createRow("Files", stats.m_fileStats));
            m_statsListView.Items.Add(createRow("Folders", stats.m_dirStats));
        }

        /// <summary>
        /// Both rows use the FileStats shape. The cells follow the column order set in the
        /// constructor.
        /// </summary>
        private static ListViewItem createRow(string name, BackupStatistics.FileStats counts)
        {
            return new ListViewItem(new string[] { name, counts.m_copied.ToString(), counts.m_created.ToString(), counts.m_skipped.ToString(),
                counts.m_deleted.ToString(), counts.m_numErrors.ToString(), AppUtils.toHumanReadableSize(counts.m_totalBytesCopied) });
        }
    }
}
