using System;
using System.IO;
using System.Windows.Forms;
using log4net;
using RollBackLib.src.utils;

namespace RollBack.src.ui
{
    /// <summary>
    /// The application's message boxes, status bar and per-user data folder.
    /// </summary>
    public static class AppUI
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppUI));
        private const string m_caption = "Rollback";

        public static BackupAppForm m_MainApp;

        public static string AssemblyVersion
        {
            get { return AppUtils.getApplicationVersion(); }
        }

        public static void ShowException(string msg, Exception e)
        {
            ShowMessage(msg + "\r\n\r\n" + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows nothing while show is false; the user's No sets it false for the pop-ups that
        /// follow.
        /// </summary>
        public static void ShowException(string msg, Exception e, ref bool show)
        {
            if (show)
            {
                DialogResult dr = ShowMessage(msg + "\r\n\r\n" + e.Message + "\r\n\r\nShow further errors?", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                show = (dr == DialogResult.Yes);
            }
        }

        public static DialogResult ShowMessage(string msg)
        {
            return ShowMessage(msg, MessageBoxButtons.OK);
        }

        public static DialogResult ShowMessage(string msg, MessageBoxButtons buttons)
        {
            return ShowMessage(msg, buttons, MessageBoxIcon.Information);
        }

        public static DialogResult ShowMessage(string msg, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(m_MainApp, msg, m_caption, buttons, icon);
        }

        public static void ShowErrorMessage(string msg)
        {
            ShowMessage(msg, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void LogAndShowException(string msg, Exception e)
        {
            log.Error(msg, e);
            ShowException(msg, e);
        }

        /// <summary>
        /// Makes sure the per-user data folder exists before anything is read from it.
        /// </summary>
        public static void relocateAppFiles()
        {
            Directory.CreateDirectory(getAppDataPath());
        }

        public static string getAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rollback");
        }

        /// <summary>
        /// The job profile that is loaded, or the default one before any is.
        /// </summary>
        public static string getSettingsFile()
        {
            string profile = (m_MainApp != null) ? m_MainApp.getCurrentBackupProfile() : null;
            return profile ?? Path.Combine(getAppDataPath(), "BackupJobs.xml");
        }

        /// <summary>
        /// A button that closes its dialog with result.
        /// </summary>
        public static Button createDialogButton(string text, DialogResult result)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            return button;
        }

        /// <summary>
        /// The row of buttons along a dialog's bottom edge.
        /// </summary>
        public static FlowLayoutPanel createButtonBar(FlowDirection direction, params Control[] controls)
        {
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Bottom;
            bar.AutoSize = true;
            bar.FlowDirection = direction;
            bar.Controls.AddRange(controls);
            return bar;
        }

        public static void showStatusMessage(string s)
        {
            if (m_MainApp != null)
            {
                m_MainApp.setStatusText(s);
            }
            else
            {
                log.Info(s);
            }
        }
    }
}
