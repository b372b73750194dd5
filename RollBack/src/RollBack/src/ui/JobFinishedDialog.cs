/*
 * Reports a finished run: the job name, a message from the caller and the run's counts, in a
 * read-only text box with one OK button. setStatus must be called before the dialog is shown.
 */
using System.Drawing;
using System.Windows.Forms;
using RollBackLib.src.core;
using RollBackLib.src.utils;

namespace RollBack.src.ui
{
    /// <summary>
    /// Tells the result of an interactive run and its counts.
    /// </summary>
    public class JobFinishedDialog : Form
    {
        private TextBox m_statusText = new TextBox();

        public JobFinishedDialog()
        {
            Text = "Backup job finished";
            Size = new Size(520, 280);
            StartPosition = FormStartPosition.CenterParent;
            m_statusText.Multiline = true;
            m_statusText.ReadOnly = true;
            m_statusText.Dock = DockStyle.Fill;
            Button okButton = AppUI.createDialogButton("OK", DialogResult.OK);
            okButton.Dock = DockStyle.Bottom;
            Controls.Add(m_statusText);
            Controls.Add(okButton);
            AcceptButton = okButton;
            // Focus starts on OK rather than on the text box.
            ActiveControl = okButton;
        }

        /// <summary>
        /// Every count comes from fileStats except folders created, which comes from dirStats. The
        /// byte total goes through AppUtils.toHumanReadableSize.
        /// </summary>
        public void setStatus(string msg, BackupInfo binfo)
        {
            BackupStatistics stats = binfo.m_Statistics;
            m_statusText.Text = "Job <" + binfo.m_Job.m_Id.m_Name + ">\r\n" + msg + "\r\n\r\n"
                + "Files copied: " + stats.m_fileStats.m_copied + "\r\n"
                + "Files skipped: " + stats.m_fileStats.m_skipped + "\r\n"
                + "Files deleted: " + stats.m_fileStats.m_deleted + "\r\n"
                + "Folders created: " + stats.m_dirStats.m_created + "\r\n"
                + "Errors: " + stats.m_fileStats.m_numErrors + "\r\n"
                + "Copied: " + AppUtils.toHumanReadableSize(stats.m_fileStats.m_totalBytesCopied);
        }
    }
}
