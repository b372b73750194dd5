using System.Windows.Forms;

namespace RollBack.src.ui
{
    /// <summary>
    /// The start page: usage text above a check box exposed as a public field.
    /// </summary>
    public class WelcomeUserControl : UserControl
    {
        public CheckBox m_showWelcomTabAtStartup = new CheckBox();

        public WelcomeUserControl()
        {
            Label welcome = new Label();
            welcome.Dock = DockStyle.Fill;
            welcome.Padding = new Padding(10);
            welcome.Text = "Welcome to Rollback.\r\n\r\n"
                + "Create a backup job with the New button of the toolbar, then drag folders and files from the "
                + "Backups - ExplorerView tab onto the job's list and press Start. A job's Settings set its "
                + "destination, schedule, filters and e-mail notification.\r\n\r\n"
                + "Restore Your Backup shows the backup of the selected job: drag items onto the job's list and "
                + "press Start to copy them back to their original places.";
            m_showWelcomTabAtStartup.Text = "Show this page at startup";
            m_showWelcomTabAtStartup.AutoSize = true;
            m_showWelcomTabAtStartup.Checked = true;
            m_showWelcomTabAtStartup.Dock = DockStyle.Bottom;
            // The control added last is docked first, so the check box takes the bottom edge and
            // the fill-docked label gets the rest.
            Controls.Add(welcome);
            Controls.Add(m_showWelcomTabAtStartup);
        }
    }
}
