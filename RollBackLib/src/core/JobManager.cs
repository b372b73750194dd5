/*
 * Holds the loaded backup jobs in a list that the scheduler also locks and reads, plus a map from
 * each job to caller data that rejects a job object already added. LoadSavedBackupSets replaces
 * the list with the jobs read from a file and reports per-job errors and progress through a
 * BackupDelegate callback.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace RollBackLib.src.core {
    public class JobManager {
        public enum DResult { GotException, LogMsg };
        /// <summary>
        /// Called with GotException and the exception, or with LogMsg and a message string; a
        /// non-zero return after a per-job exception stops loading the remaining jobs.
        /// </summary>
        public delegate int BackupDelegate(DResult dresult, int param2, Object data);
        private static readonly ILog log = LogManager.GetLogger(typeof(JobManager));

        private Dictionary<BackupJob, Object> m_BackupJobMap = new Dictionary<BackupJob, Object>();
        public List<BackupJob> m_BackupJobList { get; set; }
        public String m_RootPath { get; set; }
        public JobManager() {
            m_BackupJobList = new List<BackupJob>();
        }

        public void LoadSavedBackupSets(String file, BackupDelegate cb) {
            try {
                // The root path takes the file only if it is unset, and is always set to it after
                // the loop; a failure before then leaves any earlier root path in place.
                if (m_RootPath == null) {
                    m_RootPath = file;
                }
                clearPreviouslyLoadedJobs();
                
                List<BackupJob> backupJobList = BackupJob.LoadBackupSets(file);
                foreach (BackupJob job in backupJobList) {
                    if (job != null) {
                        job.resetJobSettings();
                        try {
                            AddBackupJob(job, null);
                        }
                        catch (BackupException e) {
                            // Without a callback, a rejected job is skipped silently and loading
                            // goes on.
                            if (cb != null) {
                                int ret = cb(DResult.GotException, 0, e);
                                if (ret != 0) {
                                    break;
                                }
                            }
                        }
                    }
                }
                m_RootPath = file;
                String s = "Finished loading " + file + " with " + backupJobList.Count + " jobs.";
                if (cb != null) {
                    cb(DResult.LogMsg, 0, s);
                }
            }
            catch (System.Exception e) {
                // Any other failure, such as reading the file, ends the load and goes to the
                // callback as GotException; without a callback it is dropped.
                if (cb != null) {
                    cb(DResult.GotException, 0, e);
                }
            }
        }
        private void clearPreviouslyLoadedJobs() {
            lock (m_BackupJobList) {
                log.Debug("Clearing " + m_BackupJobList.Count + " items from job list");
                m_BackupJobList.Clear();
            }
        }

        public void AddBackupJob(BackupJob job, Object data) {
            // A job is rejected when the map already holds it, when its name is empty, or when
            // another job has the same name ignoring case; data is stored against it in the map.
            lock (m_BackupJobList) {
                if (m_BackupJobMap.ContainsKey(job)) {
                    throw new BackupException("Job with key name <" + job.GetKey() + "> already exists");
                }
                if (job.m_Id.m_Name.Length <= 0) {
                    throw new BackupException("Job name cannot be empty");
                }
                foreach (BackupJob existingJob in m_BackupJobList) {
                    String name1 = existingJob.m_Id.m_Name;
                    String name2 = job.m_Id.m_Name;
                    if (name1.Equals(name2, StringComparison.CurrentCultureIgnoreCase)) {
                        throw new BackupException("Job with name <" + name1 + "> already exists");
                    }
                }
                log.Info("Adding backup job " + job.GetKey());
                m_BackupJobList.Add(job);
                m_BackupJobMap[job] = data;
            }
        }
        public void removeBackupJob(BackupJob job) {
            lock (m_BackupJobList) {
                log.Debug("Removing backup job <" + job.GetKey() + ">");
                // Marking the job deleted makes PrepareBackupJob refuse it even if a BackupInfo
                // still refers to it.
                job.m_Deleted = true;
                m_BackupJobList.Remove(job);
                m_BackupJobMap.Remove(job);
            }
        }
    } //End class JobManager
}
