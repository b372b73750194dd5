using System;
using System.Drawing;
using System.Windows.Forms;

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
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
            Controls.Add(m_pagePanel);
            Controls.Add(m_pageList);
            Controls.Add(buttons);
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
            if (m_pageList.SelectedIndex < 0)
            {
                m_pageList.SelectedIndex = 0;
            }
        }

        private void pageListSelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (Control page in m_pagePanel.Controls)
            {
                page.Visible = page.Tag.Equals(m_pageList.SelectedItem);
            }
        }
    }
}
