using System;
using System.Drawing;
using System.Windows.Forms;
using RollBack.src.ui;

namespace RollBackUI.src.ui.Dialogs.Preferences
{
    /// <summary>
    /// Named preference pages beside the list of their names, with OK and Cancel.
    /// </summary>
    public class PreferencesDialog : Form
    {
        private ListBox m_pageList = new ListBox();
        private Panel m_pagePanel = new Panel();

        public PreferencesDialog()
        {
            Text = "Preferences";
            Size = new Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;
            m_pageList.Dock = DockStyle.Left;
            m_pageList.Width = 120;
            m_pageList.SelectedIndexChanged += new EventHandler(pageListSelectedIndexChanged);
            m_pagePanel.Dock = DockStyle.Fill;
            Button okButton = AppUI.createDialogButton("OK", DialogResult.OK);
            Button cancelButton = AppUI.createDialogButton("Cancel", DialogResult.Cancel);
            // The fill-docked panel is added first, so it is laid out last and takes only the
            // space left by the list and the button bar.
            Controls.Add(m_pagePanel);
            Controls.Add(m_pageList);
            Controls.Add(AppUI.createButtonBar(FlowDirection.RightToLeft, cancelButton, okButton));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Adds a page under its name; the first page added is shown first.
        /// </summary>
        public void addPreference(string name, Image icon, Control page)
        {
            page.Dock = DockStyle.Fill;
            page.Tag = name;
            m_pagePanel.Controls.Add(page);
            m_pageList.Items.Add(name);
            // Only the first page sets the selection here, which raises SelectedIndexChanged to
            // show it.
            if (m_pageList.SelectedIndex < 0)
            {
                m_pageList.SelectedIndex = 0;
            }
        }

        private void pageListSelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (Control page in m_pagePanel.Controls)
            {
                // Pages are matched by the name kept in Tag, so two pages added under the same
                // name are shown together.
                page.Visible = page.Tag.Equals(m_pageList.SelectedItem);
            }
        }
    }
}
