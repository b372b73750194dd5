using System;
using System.Windows.Forms;
using RollBackLib.src.core;

namespace RollBackUI.src.ui.Dialogs.Preferences
{
    /// <summary>
    /// The Mail page: the SMTP servers and the e-mail accounts that send through them, one row
    /// each; rows are added, edited and removed in the grids.
    /// </summary>
    public class StandardEmailDetail : UserControl
    {
        private DataGridView m_smtpGrid = new DataGridView();
        private DataGridView m_emailGrid = new DataGridView();

        public StandardEmailDetail()
        {
            m_smtpGrid.Columns.Add("host", "SMTP server");
            m_smtpGrid.Columns.Add("port", "Port");
            m_smtpGrid.Columns.Add(new DataGridViewCheckBoxColumn());
            // The check-box column was added without a name, so its header is set through index 2.
            m_smtpGrid.Columns[2].HeaderText = "SSL";
            m_emailGrid.Columns.Add("address", "E-mail address");
            m_emailGrid.Columns.Add("password", "Password");
            m_emailGrid.Columns.Add("server", "SMTP server (host:port)");
            m_emailGrid.CellFormatting += new DataGridViewCellFormattingEventHandler(emailGridCellFormatting);
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            foreach (DataGridView grid in new DataGridView[] { m_smtpGrid, m_emailGrid })
            {
                grid.Dock = DockStyle.Fill;
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }
            split.Panel1.Controls.Add(m_smtpGrid);
            split.Panel2.Controls.Add(m_emailGrid);
            Controls.Add(split);
        }

        /// <summary>
        /// Passwords show as stars.
        /// </summary>
        private void emailGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Column 1 holds the password; only the displayed text is starred, and the cell's
            // value keeps the real password.
            if (e.ColumnIndex == 1 && e.Value != null)
            {
                e.Value = new string('*', e.Value.ToString().Length);
            }
        }

        /// <summary>
        /// Rows are added to those already present; nothing is cleared first, so a second call
        /// lists every entry twice.
        /// </summary>
        public void populateEmailDetails(EmailAndSmtpTable table)
        {
            foreach (SMTPEntry smtp in table.m_smtpTable.m_smtpList)
            {
                // m_useSSL is kept as text; only "true", in any case, gives a checked cell.
                m_smtpGrid.Rows.Add(smtp.m_ServerName, smtp.m_ServerPort, smtp.m_useSSL.Equals("true", StringComparison.CurrentCultureIgnoreCase));
            }
            foreach (EmailEntry email in table.m_emailTable.m_EmailList)
            {
                m_emailGrid.Rows.Add(email.m_EmailId, email.m_Password, email.m_keyOfSmtpServerList);
            }
        }

        /// <summary>
        /// A new table holding what the grids show.
        /// </summary>
        public EmailAndSmtpTable getEmailAndSmtpData()
        {
            EmailAndSmtpTable table = new EmailAndSmtpTable();
            foreach (DataGridViewRow row in m_smtpGrid.Rows)
            {
                // The empty row at the bottom of an editable grid holds no data and is skipped.
                if (!row.IsNewRow)
                {
                    // Empty cells become empty strings through Convert.ToString, and an empty SSL
                    // cell becomes "False".
                    table.addSMTPEntry(new SMTPEntry(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value), Convert.ToString(Convert.ToBoolean(row.Cells[2].Value))));
                }
            }
            foreach (DataGridViewRow row in m_emailGrid.Rows)
            {
                if (!row.IsNewRow)
                {
                    table.addEmailEntry(new EmailEntry(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value), Convert.ToString(row.Cells[2].Value)));
                }
            }
            return table;
        }
    }
}
