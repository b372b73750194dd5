using System.Drawing;
using System.Windows.Forms;

namespace RollBack.src.ui
{
    /// <summary>
    /// Shows a file that a run could not copy and asks whether the run goes on.
    /// </summary>
    public class FileErrorsDialog : Form
    {
        private TextBox m_errorText = new TextBox();
        private CheckBox m_showNoMoreErrors = new CheckBox();

        public FileErrorsDialog()
        {
            Text = "File error";
            Size = new Size(520, 260);
            StartPosition = FormStartPosition.CenterParent;
            m_errorText.Multiline = true;
            m_errorText.ReadOnly = true;
            m_errorText.Dock = DockStyle.Fill;
            m_showNoMoreErrors.Text = "Show no more errors for this run";
            m_showNoMoreErrors.AutoSize = true;
            Button continueButton = AppUI.createDialogButton("Continue", DialogResult.Ignore);
            Controls.Add(m_errorText);
            Controls.Add(AppUI.createButtonBar(FlowDirection.LeftToRight, continueButton, AppUI.createDialogButton("Abort", DialogResult.Abort), m_showNoMoreErrors));
            AcceptButton = continueButton;
        }

        /// <summary>
        /// Shows nothing while show is false. Returns Abort when the user aborts the run; "show
        /// no more errors" sets show false.
        /// </summary>
        public DialogResult showFileError(string jobKey, string msg, ref bool show)
        {
            DialogResult result = DialogResult.Ignore;
            if (show)
            {
                m_errorText.Text = "Job: " + jobKey + "\r\n\r\n" + msg;
                m_showNoMoreErrors.Checked = false;
                result = ShowDialog();
                show = !m_showNoMoreErrors.Checked;
            }
            return result;
        }
    }
}
