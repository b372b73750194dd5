/*
 * Runs backup jobs on demand and on a schedule, handing the copying itself to one static
 * ThreadedBackup that every instance shares. startBackup checks a job in PrepareBackupJob and then
 * passes it to ThreadedBackup. A single scheduler thread at below-normal priority wakes about once
 * a minute, or sooner when signalled, runs any queued tasks, and then starts each due job of the
 * JobManager in turn, waiting for each one to finish. addTask and stopAllThreads wake that thread
 * through the same AutoResetEvent, and both the scheduler and JobManager lock the job list.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using log4net;
using RollbackLib.src.utils;
using System.Management;
namespace RollBackLib.src.core {
    public class BackupRestoreRunner {
        
        /// <summary>
        /// A parameterless callback queued by addTask; it runs later on the scheduler thread, and
        /// if it throws, the exception is logged and the other tasks still run.
        /// </summary>
        public delegate void Task();
        
        private static readonly ILog log = LogManager.GetLogger(typeof(BackupRestoreRunner));
        /// <summary>
        /// Signalled by addTask and stopAllThreads to cut the scheduler's one-minute wait short;
        /// because it auto-resets, each Set releases a single wait and then clears itself.
        /// </summary>
        private AutoResetEvent m_schedulerWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Cleared by stopAllThreads; it is volatile so the scheduler thread sees the change
        /// between its 100 ms waits.
        /// </summary>
        public volatile bool m_keepRunning = true;
        private Thread m_schedulerThread = null;
        /// <summary>
        /// Decides whether stopAllThreads aborts a scheduler thread that did not join within 50 ms.
        /// It is set true at the end of every stopAllThreads call and cleared when startBackup
        /// succeeds or after an abort, so an abort happens only on a repeated stop with no
        /// successful start in between.
        /// </summary>
        private bool m_forceThreadShutdown = false;
        /// <summary>
        /// Pending callbacks, guarded by locking the list itself; the scheduler runs them in
        /// insertion order and then empties the list.
        /// </summary>
        private List<Task> m_tasks = new List<Task>();
        public JobManager m_JobManager { get; set; }
        /// <summary>
        /// The status callback given to every BackupInfo the scheduler creates.
        /// </summary>
        private BackupInfo.StatusUpdateHandler m_SchedulerThreadUpdateHandler;

        public BackupRestoreRunner(BackupInfo.StatusUpdateHandler updateHandler) { 
            m_JobManager = new JobManager();
            m_SchedulerThreadUpdateHandler = updateHandler;
        }

        public void startSchedulerThread() {
            // The lock means repeated calls start only one thread; while m_schedulerThread is set,
            // a later call does nothing.
            lock (this) {
                if (m_schedulerThread == null) {
                    m_schedulerThread = new Thread(this.schedulerThread);
                    m_schedulerThread.Name = "" + m_schedulerThread.ManagedThreadId + "_Scheduler_thread";
                    m_schedulerThread.Priority = ThreadPriority.BelowNormal;
                    m_schedulerThread.Start();
                }
            }        
        }
        
        /** async call to start a backup job */
        public void startAsync(BackupInfo bInfo) {
            // A start while ThreadedBackup reports a running job is refused with a BackupException
            // rather than queued.
            if (this.isRunning()) {
                throw new BackupException("Backup is already running");
            }
            m_threadedBackup.startBackupJob(bInfo);
        }

        public void pauseResume() {
            // Toggles between pause and resume based on ThreadedBackup's current paused state.
            if(!m_threadedBackup.IsPaused())
                m_threadedBackup.Pause();
            else m_threadedBackup.Resume();
        }

        public bool isRunning() {
            return m_threadedBackup.IsRunning();
        }

        /* UI to call this method */
        public void startBackup(BackupInfo binfo) {
            try {
                binfo.m_Statistics.m_operationMsg = "Preparing " + "<" + binfo.m_Job.m_Id.m_Name + "> for " + binfo.m_Statistics.m_BackupType + " operation";
                // PrepareBackupJob may throw; the catch below resets the job settings, keeps the
                // exception on binfo and rethrows, so the caller still sees the failure.
                this.PrepareBackupJob(binfo);
                startAsync(binfo);
                // Reached only after the job has been handed to ThreadedBackup; clearing the flag
                // means the next stopAllThreads will not abort the scheduler thread.
                m_forceThreadShutdown = false;
            }
            catch (System.Exception ex) {
                // Not running any more, and the FAILED result from registerRunStart is kept.
                binfo.m_Job.resetJobSettings();
                binfo.m_LastException = ex;
                binfo.m_Statistics.m_operationMsg = "Error preparing " + "<" + binfo.m_Job.m_Id.m_Name + "> for " + binfo.m_Statistics.m_BackupType + " operation";
                throw;
            }
        }

        public bool stopAllThreads() {
            bool isStopped = true;
            // The order matters: the flag and the event keep the scheduler from starting another
            // job, then the running backup is stopped, and the 250 ms sleep gives the scheduler
            // time to notice before the join.
            m_keepRunning = false;
            m_schedulerWaitEvent.Set();
            this.stopCurrentBackup();
            Thread.Sleep(250);

            log.Info("Waiting for scheduler thread to join ");
            if (m_schedulerThread != null) {
                System.Threading.ThreadState ss = m_schedulerThread.ThreadState;
                // A join is tried only for a thread that is running or blocked in a wait; for a
                // thread that is unstarted or finished, isStopped stays true.
                if (ss == System.Threading.ThreadState.Running || ss == System.Threading.ThreadState.WaitSleepJoin) {
                    // Waits only 50 ms; false here means the thread is still alive, for example
                    // while it sits in waitForJobToFinish during a long backup.
                    isStopped = m_schedulerThread.Join(50);
                    if (m_forceThreadShutdown == true) {
                        m_schedulerThread.Abort();
                        m_forceThreadShutdown = false;
                    }
                }
            }
            log.Info("Finished waiting for scheduler thread Success=" + isStopped);
            m_forceThreadShutdown = true;
            return isStopped;
        }

        public void stopCurrentBackup() {
            m_threadedBackup.Stop(); 
        }

        private void PrepareBackupJob(BackupInfo binfo) {
           
            BackupJob job = binfo.m_Job;
            DateTime t = job.m_lastRunAttempted;
            // Called before any check, so a run that fails the checks below is already registered
            // as started; t holds the previous attempt time for the log line.
            job.registerRunStart();
            // A non-empty result is the text of the filter errors, which goes into the exception
            // message.
            String result = binfo.processIncludeExcludeFilters();
            if (result.Length > 0) {
                throw new BackupException("Cannot run " + binfo.m_Statistics.m_BackupType + " for Job   " + job.GetKey() +  "  because of errors in include/exclude filters:\r\n" + result);
            }

            String destDir = job.getFinalDestinationDir();
            if (destDir == null) {
                throw new BackupException("Bakcup destination directory is null.");
            }
            List<BackupItem> sourceList = binfo.m_Items;
            log.Info("Preparing job <" + job.m_Id.m_Name + ">  for " + binfo.m_Statistics.m_BackupType + " dest=<" + destDir +  "> for " + sourceList.Count + " items. LastRun=<" + t + ">");
            // Checked here and again in startAsync.
            if (this.isRunning()) {
                throw new  BackupException("Backup is already running");
            }
            String jobId = "Name=<" + binfo.m_Job.m_Id.m_Name + ">  Guid=<" + binfo.m_Job.m_Id.m_Guid.ToString() + ">";
            if (!job.m_Enabled) {
                throw new BackupException("Job " + jobId + " is disabled.");
            }
            if (job.m_Deleted) {
                throw new BackupException("Job <" + jobId + ">  has been deleted.");
            }
            // Catches a destination that is empty or only whitespace; null was already rejected
            // above.
            if (destDir == null || destDir.Trim().Length == 0) {
                throw new BackupException("Destination directory is not specified.\nSelect Settings and browse to the location where you want the files to be backed up");
            }

            try {
                // Also creates any missing parent folders, and does nothing if the folder already
                // exists.
                System.IO.Directory.CreateDirectory(destDir);
            }
            catch (System.Exception e) {
                throw new BackupException("Destination directory <" + destDir + ">, could not be created, please check the drive and path.", e);
            }

            FileInfo destInfo = new FileInfo(destDir);
            // The trailing separator makes the prefix test below match whole folder names only.
            String destPathName = destInfo.FullName + Path.DirectorySeparatorChar;
            foreach (BackupItem sourceItem in sourceList) {
                String sourcePathName = sourceItem.m_path;
                FileInfo sourceInfo = new FileInfo(sourcePathName);
                String sourceFileName = sourceInfo.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Both paths end in a separator, so a source is rejected only when it is the
                // destination or a folder above it: source C:\Data rejects destination
                // C:\Data\Backup but not C:\Data2.
                if ( destPathName.StartsWith(sourceFileName, StringComparison.OrdinalIgnoreCase) ) {
                    throw new BackupException("Destination directory <" + destInfo.FullName + "> cannot be part of backup file list ");
                }
            }
        }

        /// <summary>
        /// Each pass waits up to N ms, runs queued tasks, then runs the due jobs one at a time; the
        /// loop ends only when m_keepRunning is false.
        /// </summary>
        private void schedulerThread() {
            log.Info("Starting scheduler thread");
            int N = 60000;
            while (m_keepRunning == true) {
                // 60000 / 100 gives up to 600 waits of 100 ms, about one minute; a Set ends the
                // wait at once, and a cleared flag ends it within 100 ms.
                for (int i = 0; i < N; i += 100) {
                    if (m_schedulerWaitEvent.WaitOne(100) == true || m_keepRunning == false) {
                        break;
                    }
                }
                if (m_keepRunning == false) {
                    break;
                }
                // Tasks run while m_tasks is locked, so addTask called from another thread blocks
                // until they finish.
                lock (m_tasks) {
                    foreach (Task t in m_tasks) {
                        try {
                            t();
                        }
                        catch (Exception e) {
                            log.Warn("Error running task", e);
                        }

                    }
                    m_tasks.Clear();
                }

                if (m_JobManager != null && m_JobManager.m_BackupJobList != null) {
                    BackupInfo binfo = null;
                    try {
                        BackupInfo sbinfo = new BackupInfo(BackupInfo.BackupType.SCHEDULED_BACKUP, this.m_SchedulerThreadUpdateHandler);
                        // Reports the ScheduledSave operation through a throwaway BackupInfo on
                        // every wake-up, before the due jobs are checked.
                        ThreadedBackup.notifyOperation(sbinfo, CurrentOperation.ScheduledSave, null, "Scheduled save", 0, false);

                        // Due jobs are copied out under the lock, so the shared list is not held
                        // while backups run.
                        List<BackupJob> backupJobList = new List<BackupJob>();
                        lock (m_JobManager.m_BackupJobList) {
                            foreach (BackupJob job in m_JobManager.m_BackupJobList) {
                                if (job.timeToSchedule()) {
                                    backupJobList.Add(job);
                                }
                            }
                        }

                        if (backupJobList.Count > 0) {
                            log.Debug("Scheduler found " + backupJobList.Count + " Backup jobs which need to be run");
                            foreach (BackupJob job in backupJobList) {

                                // Rechecks isRunning under the job-list lock; if a UI-started
                                // backup is running, this due job is skipped for this pass rather
                                // than queued.
                                lock (m_JobManager.m_BackupJobList) {
                                    if (!this.isRunning()) {
                                        log.Info("Time to run scheduled backup job <" + job.m_Id.m_Name + ">, last run was on <" + job.m_lastRunAttempted + ">");
                                        String finalDestinationDir = job.getFinalDestinationDir();
                                        binfo = new BackupInfo(job.m_BackupPathList, finalDestinationDir, BackupInfo.BackupType.SCHEDULED_BACKUP, job, m_SchedulerThreadUpdateHandler);
                                        this.startBackup(binfo);
                                    }
                                }
                                // binfo is non-null only when this pass started the job, so the
                                // thread blocks until that backup ends before it moves to the next
                                // due job.
                                if (binfo != null) {
                                    m_threadedBackup.waitForJobToFinish();
                                    log.Debug("Finished scheduled operation");
                                }
                                binfo = null;
                            }
                        }
                    }
                    catch (System.Exception e) {
                        // One failure ends the whole pass, and the remaining due jobs wait for the
                        // next wake-up. When binfo is set, the failure came from starting that job
                        // and is reported through its update handler; otherwise it is only logged.
                        if (binfo != null) {
                            binfo.m_LastException = e;
                            String desc = "Scheduler could not run Backup Job " + (binfo.m_Job != null ? "<" + binfo.m_Job.m_Id.m_Name + ">" : "");
                            log.Warn(desc);
                            binfo.callUpdateHandler();
                        }
                        else {
                            log.Error("Error running scheduled backup job", e);
                        }
                    }
                }
            }
            log.Info("Finishing scheduler thread");
        }

        /// <summary>
        /// Async or sync calls to run a backup job
        /// </summary>
        private static ThreadedBackup m_threadedBackup = new ThreadedBackup();

        public String getRootFileSavePath() {
            return m_JobManager.m_RootPath;
        }

        public void waitForJobToFinish() {
            m_threadedBackup.waitForJobToFinish();
        }

        public void addTask(Task task) {
            lock (this.m_tasks) {
                this.m_tasks.Add(task);
                // Signalling the event wakes the scheduler so the task runs promptly rather than
                // after the rest of the one-minute wait.
                this.m_schedulerWaitEvent.Set();
            }
        }
        /// <summary>
        /// False when no ThreadedBackup exists; otherwise its IsRunning state.
        /// </summary>
        public static bool BackupRunning { get { bool running = false; if (m_threadedBackup != null) { running = m_threadedBackup.IsRunning(); } return running; } }
    } //End BackupRestoreRunner
}
