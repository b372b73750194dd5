/*
 * Asks the user to confirm removing a job. The box shows a caller-given message, OK and Cancel
 * buttons, and a check box for also deleting the backed-up data. The caller calls
 * showDeleteJobDialog and, after OK, reads the public check box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RollBack.src.ui.Dialogs
{
    /// <summary>
    /// Confirms the removal of a job, and asks whether its backed-up data goes too.
    /// </summary>
    public class DeleteJobDialog : Form
    {
        /// <summary>
        /// Public so the caller can read it after the dialog closes. Nothing here resets it between
        /// calls.
        /// </summary>
        public CheckBox m_deleteBackedUpDataCheckbox = new CheckBox();
        private Label m_message = new Label();

        public DeleteJobDialog()
        {
            Text = "Delete Backup Job";
            Size = new Size(480, 200);
            StartPosition = FormStartPosition.CenterParent;
            m_message.Dock = DockStyle.Fill;
            m_deleteBackedUpDataCheckbox.Text = "Also delete the backed-up data";
            m_deleteBackedUpDataCheckbox.AutoSize = true;
            Button okButton = AppUI.createDialogButton("OK", DialogResult.OK);
            Button cancelButton = AppUI.createDialogButton("Cancel", DialogResult.Cancel);
            Controls.Add(m_message);
            Controls.Add(AppUI.createButtonBar(FlowDirection.LeftToRight, okButton, cancelButton, m_deleteBackedUpDataCheckbox));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Sets the message, then shows the form modally. It returns OK or Cancel, and closing the
        /// window also gives Cancel.
        /// </summary>
        public DialogResult showDeleteJobDialog(string msg)
        {
            m_message.Text = msg;
            return ShowDialog();
        }
    }
}
