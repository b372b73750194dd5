/*
 * Shows a fixed-border box with the program name, the version from AppUI.AssemblyVersion and the
 * build revision, with one OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;
using RollBack.src;
using RollBack.src.ui;

namespace RollBackLib.src.ui.Dialogs
{
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About Rollback";
            Size = new Size(360, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Label about = new Label();
            about.Dock = DockStyle.Fill;
            about.TextAlign = ContentAlignment.MiddleCenter;
            // Both the version and the revision are read each time a box is built.
            about.Text = "Rollback\r\nBackup and restore of your files\r\n\r\nVersion " + AppUI.AssemblyVersion + "\r\nBuild " + SVNVersionInfo.Revision;
            Button okButton = AppUI.createDialogButton("OK", DialogResult.OK);
            okButton.Dock = DockStyle.Bottom;
            Controls.Add(about);
            Controls.Add(okButton);
            AcceptButton = okButton;
        }
    }
}
