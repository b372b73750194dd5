using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RollBackLib.src.core;
using Xunit;

// The runner's engine and the e-mail table cache are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RollBack.Tests
{
    /// <summary>
    /// A folder of its own for each test, under which the program's per-user data goes too.
    /// </summary>
    public class TempFolder : IDisposable
    {
        public readonly string m_path = Path.Combine(Path.GetTempPath(), "rollback-tests", Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(m_path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_path, "config"));
        }

        public string file(string relative, string text)
        {
            string path = Path.Combine(m_path, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(m_path, true);
        }
    }

    /// <summary>
    /// A test with a folder of its own, a backup destination in it, and the e-mail tables too.
    /// </summary>
    public abstract class FolderTest : IDisposable
    {
        protected readonly TempFolder m_temp = new TempFolder();
        protected readonly RunRecorder m_recorder = new RunRecorder();
        protected readonly string m_dest;

        protected FolderTest()
        {
            m_dest = Path.Combine(m_temp.m_path, "backups");
            EmailTables.useFolder(m_temp.m_path);
        }

        public void Dispose()
        {
            m_temp.Dispose();
        }
    }

    /// <summary>
    /// Records each notification of a run as the update handler sees it.
    /// </summary>
    public class RunRecorder
    {
        public readonly List<CurrentOperation> m_operations = new List<CurrentOperation>();
        public readonly ManualResetEvent m_finished = new ManualResetEvent(false);
        public Action<BackupInfo> m_onUpdate = delegate { };

        public void handler(BackupInfo binfo)
        {
            lock (m_operations)
            {
                m_operations.Add(binfo.m_Statistics.m_operation);
            }
            m_onUpdate(binfo);
            if (binfo.m_Statistics.m_operation == CurrentOperation.BackupFinished)
            {
                m_finished.Set();
            }
        }

        public int count(CurrentOperation op)
        {
            lock (m_operations)
            {
                return m_operations.FindAll(o => o == op).Count;
            }
        }
    }

    public static class Jobs
    {
        public static BackupJob create(string destDir, string name, params string[] paths)
        {
            BackupJob job = new BackupJob();
            job.initialize(destDir, name);
            foreach (string path in paths)
            {
                job.addPath(path);
            }
            return job;
        }

        /// <summary>
        /// Runs the job's items as the main window starts a run, and waits for its end.
        /// </summary>
        public static BackupInfo run(BackupJob job, BackupInfo.BackupType type, RunRecorder recorder)
        {
            List<BackupItem> items = type == BackupInfo.BackupType.RESTORE ? job.m_RestorePathList : job.m_BackupPathList;
            BackupInfo binfo = new BackupInfo(items, job.getFinalDestinationDir(), type, job, recorder.handler);
            BackupRestoreRunner runner = new BackupRestoreRunner(recorder.handler);
            runner.startBackup(binfo);
            runner.waitForJobToFinish();
            return binfo;
        }

        /// <summary>
        /// Where the backup keeps a source path: its full path under the job's folder.
        /// </summary>
        public static string backedUp(BackupJob job, string source)
        {
            return Path.Combine(job.getFinalDestinationDir().Replace('\\', '/'), source.TrimStart('/'));
        }
    }
}

namespace RollBack.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 that takes one message and keeps what the client sent.
    /// </summary>
    public class SmtpListener
    {
        private System.Net.Sockets.TcpListener m_listener;
        private readonly System.Threading.Tasks.Task<string> m_received;

        /// <summary>
        /// Takes the first free port from 20025 on: the table reads ports as 16-bit numbers.
        /// </summary>
        public SmtpListener()
        {
            for (int port = 20025; m_listener == null; port++)
            {
                try
                {
                    m_listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
                    m_listener.Start();
                }
                catch (System.Net.Sockets.SocketException)
                {
                    m_listener = null;
                }
            }
            m_received = System.Threading.Tasks.Task.Run(() => receive());
        }

        public int m_port
        {
            get { return ((System.Net.IPEndPoint)m_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The whole conversation from the client's side, once it has quit; the windows go on
        /// working meanwhile.
        /// </summary>
        public string received()
        {
            Ui.pumpUntil(() => m_received.IsCompleted);
            return m_received.Result;
        }

        private string receive()
        {
            using (System.Net.Sockets.TcpClient client = m_listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()))
            {
                System.Text.StringBuilder conversation = new System.Text.StringBuilder();
                writer.AutoFlush = true;
                writer.Write("220 localhost ESMTP\r\n");
                bool inData = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    conversation.AppendLine(line);
                    if (inData)
                    {
                        if (line == ".")
                        {
                            inData = false;
                            writer.Write("250 OK\r\n");
                        }
                    }
                    else if (line.StartsWith("DATA"))
                    {
                        inData = true;
                        writer.Write("354 Go ahead\r\n");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.Write("221 Bye\r\n");
                        break;
                    }
                    else
                    {
                        writer.Write("250 OK\r\n");
                    }
                }
                m_listener.Stop();
                return conversation.ToString();
            }
        }
    }

    public static class EmailTables
    {
        /// <summary>
        /// Points the tables at files in folder and empties the cache that load keeps.
        /// </summary>
        public static void useFolder(string folder)
        {
            EmailAndSmtpTable.m_EmailTableFile = Path.Combine(folder, "EmailTable.xml");
            EmailAndSmtpTable.m_SmtpTableFile = Path.Combine(folder, "SmtpTable.xml");
            typeof(EmailAndSmtpTable).GetField("m_cachedEmailAndSmtpTable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Saves an account that sends through a server on 127.0.0.1.
        /// </summary>
        public static void saveAccount(string emailId, string password, int port)
        {
            EmailAndSmtpTable table = new EmailAndSmtpTable();
            table.addSMTPEntry(new SMTPEntry("127.0.0.1", "" + port, "false"));
            table.addEmailEntry(new EmailEntry(emailId, password, "127.0.0.1:" + port));
            EmailAndSmtpTable.save(table);
        }
    }
}
