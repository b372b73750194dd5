using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RollbackLib.src.utils;
using RollBack.src.ui;
using RollBackLib.src.core;
using Xunit;

namespace RollBack.Tests
{
    /// <summary>
    /// Drives the windows as a user would, from the test's own thread.
    /// </summary>
    public static class Ui
    {
        private static readonly BindingFlags m_any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, m_any).GetValue(owner);
        }

        public static object call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, m_any).Invoke(owner, args);
        }

        /// <summary>
        /// Runs the message loop until done is true; fails after ten seconds.
        /// </summary>
        public static void pumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(done(), "timed out");
        }

        public static bool isMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        /// <summary>
        /// Answers the modal dialogs as they open: each step waits for a dialog that its test
        /// accepts, and runs after the dialog has come up. Returns the steps still waiting.
        /// </summary>
        public static Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> answer(params KeyValuePair<Func<Form, bool>, Action<Form>>[] steps)
        {
            Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> queue = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>(steps);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (queue.Count == 0)
                {
                    timer.Stop();
                }
                else if (top != null && queue.Peek().Key(top))
                {
                    Action<Form> step = queue.Dequeue().Value;
                    top.BeginInvoke((MethodInvoker)delegate { step(top); });
                }
            };
            timer.Start();
            return queue;
        }

        public static KeyValuePair<Func<Form, bool>, Action<Form>> on<TForm>(Action<TForm> step) where TForm : Form
        {
            return new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is TForm, f => step((TForm)f));
        }

        /// <summary>
        /// A message box, answered with result.
        /// </summary>
        public static KeyValuePair<Func<Form, bool>, Action<Form>> onMessage(DialogResult result)
        {
            return new KeyValuePair<Func<Form, bool>, Action<Form>>(isMessageBox, f => f.DialogResult = result);
        }
    }

    /// <summary>
    /// The main panel on a form, loaded and shown the way the main window does it.
    /// </summary>
    public class MainPanel : IDisposable
    {
        public readonly Form m_form = new Form();
        public readonly ExplorerAndBackupJobs m_panel;

        public MainPanel(string profile)
        {
            m_panel = new ExplorerAndBackupJobs();
            m_panel.Dock = DockStyle.Fill;
            m_form.Size = new System.Drawing.Size(900, 640);
            m_form.Controls.Add(m_panel);
            m_form.Show();
            m_panel.LoadSavedBackupSets(profile);
            m_panel.afterShown();
            // As a user who has left the welcome page: the job pane shows.
            selectView("m_backupViewTab");
        }

        public BackupSetComposite composite
        {
            get { return m_panel.m_backupSetComposite; }
        }

        public List<string> tabCaptions()
        {
            return composite.m_backupSetTabs.TabPages.Cast<TabPage>().Select(t => t.Text).ToList();
        }

        public BackupJobTab select(string jobName)
        {
            BackupJobTab tab = composite.m_backupSetTabs.TabPages.Cast<BackupJobTab>().First(t => t.getBackupJob().m_Id.m_Name == jobName);
            composite.m_backupSetTabs.SelectedTab = tab;
            return tab;
        }

        public void selectView(string field)
        {
            TabControl views = Ui.get<TabControl>(m_panel, "m_explorerTabControl");
            views.SelectedTab = Ui.get<TabPage>(m_panel, field);
        }

        public void start(BackupJobTab tab)
        {
            tab.m_BackupDestPanel.m_startButton.PerformClick();
        }

        public void Dispose()
        {
            m_panel.shutdownThreads();
            m_form.Dispose();
        }

        /// <summary>
        /// Writes jobs as the profile that the program loads at start.
        /// </summary>
        public static string saveProfile(params BackupJob[] jobs)
        {
            string profile = AppUI.getSettingsFile();
            XMLUtils.SaveObjectToXML(profile, jobs.ToList());
            return profile;
        }
    }
}
