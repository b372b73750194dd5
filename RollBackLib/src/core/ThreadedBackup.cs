using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;

namespace RollBackLib.src.core
{
	/// <summary>
	/// The backup engine: runs one backup, restore or delete at a time on its own thread and
	/// reports each step through the run's update handler.
	/// </summary>
	public class ThreadedBackup
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ThreadedBackup));
		private static DateTime m_lastThrottledNotification;
		private const int m_copyBufferSize = 64 * 1024;
		private static readonly TimeSpan m_sameTime = TimeSpan.FromSeconds(2);

		private readonly ManualResetEvent m_finishedEvent = new ManualResetEvent(true);
		private readonly ManualResetEvent m_resumeEvent = new ManualResetEvent(true);
		private volatile bool m_stop;
		private volatile bool m_paused;

		public void startBackupJob(BackupInfo binfo)
		{
			lock (this)
			{
				if (IsRunning())
				{
					throw new BackupException("Backup is already running");
				}
				m_stop = false;
				m_paused = false;
				m_resumeEvent.Set();
				m_finishedEvent.Reset();
				Thread thread = new Thread(delegate() { run(binfo); });
				thread.Name = "Backup_thread_" + binfo.m_Job.m_Id.m_Name;
				thread.IsBackground = true;
				thread.Start();
			}
		}

		public bool IsRunning()
		{
			return !m_finishedEvent.WaitOne(0);
		}

		public bool IsPaused()
		{
			return m_paused;
		}

		public void Pause()
		{
			if (IsRunning())
			{
				m_paused = true;
				m_resumeEvent.Reset();
			}
		}

		public void Resume()
		{
			m_paused = false;
			m_resumeEvent.Set();
		}

		/// <summary>
		/// The run ends at its next check; a paused run is released to see the stop.
		/// </summary>
		public void Stop()
		{
			m_stop = true;
			Resume();
		}

		public void waitForJobToFinish()
		{
			m_finishedEvent.WaitOne();
		}

		/// <summary>
		/// Records the step in the run's statistics and calls its update handler. A throttled
		/// notification is dropped when the last one was under 100 ms ago.
		/// </summary>
		public static void notifyOperation(BackupInfo binfo, CurrentOperation op, Exception error, string msg, long inProgress, bool throttled)
		{
			BackupStatistics stats = binfo.m_Statistics;
			stats.m_operation = op;
			stats.m_operationMsg = msg;
			stats.m_fileStats.m_inProgress = inProgress;
			if (throttled)
			{
				if (DateTime.Now.Subtract(m_lastThrottledNotification).TotalMilliseconds < 100)
				{
					return;
				}
				m_lastThrottledNotification = DateTime.Now;
			}
			if (error != null)
			{
				binfo.m_LastException = error;
			}
			binfo.callUpdateHandler();
		}

		private void run(BackupInfo binfo)
		{
			BackupStatistics stats = binfo.m_Statistics;
			BackupJob job = binfo.m_Job;
			bool failed = false;
			stats.resetCounters();
			stats.m_started = DateTime.Now;
			try
			{
				notifyOperation(binfo, CurrentOperation.eOP_SCANNING, null, "Scanning " + binfo.m_Items.Count + " items", 0, false);
				if (binfo.isDeleteOperation())
				{
					deleteBackup(binfo);
				}
				else
				{
					bool restore = stats.m_BackupType == BackupInfo.BackupType.RESTORE;
					foreach (BackupItem item in binfo.m_Items)
					{
						if (shouldStop(binfo))
						{
							break;
						}
						if (item.m_enabled)
						{
							copyItem(binfo, item.m_path, restore);
						}
					}
				}
			}
			catch (Exception e)
			{
				failed = true;
				log.Warn(stats.m_BackupType + " of job <" + job.m_Id.m_Name + "> failed", e);
				notifyOperation(binfo, CurrentOperation.Failure, e, stats.m_BackupType + " failed: " + e.Message, 0, false);
			}
			stats.m_backupWasStopped = m_stop;
			stats.m_stopped = DateTime.Now;
			string result;
			if (failed)
			{
				// The job keeps the FAILED result that registerRunStart gave it.
				job.resetJobSettings();
				result = "failed";
			}
			else if (stats.m_backupWasStopped)
			{
				job.registerRunAbort();
				result = "aborted";
			}
			else
			{
				job.registerRunStop();
				result = "finished";
			}
			binfo.m_lastRunSuccess = job.m_lastRunSuccess;
			string msg = stats.m_BackupType + " " + result + ". Files copied: " + stats.m_fileStats.m_copied
				+ ", skipped: " + stats.m_fileStats.m_skipped + ", deleted: " + stats.m_fileStats.m_deleted
				+ ", errors: " + stats.m_fileStats.m_numErrors;
			try
			{
				notifyOperation(binfo, CurrentOperation.BackupFinished, null, msg, 0, false);
			}
			finally
			{
				m_finishedEvent.Set();
			}
		}

		/// <summary>
		/// Holds the run while it is paused; true when it is to stop.
		/// </summary>
		private bool shouldStop(BackupInfo binfo)
		{
			if (m_paused && !m_stop)
			{
				binfo.m_Job.registerRunPause();
				notifyOperation(binfo, CurrentOperation.eOP_PAUSING, null, "Paused", binfo.m_Statistics.m_fileStats.m_inProgress, false);
				m_resumeEvent.WaitOne();
				binfo.m_Job.registerRunResume();
				notifyOperation(binfo, CurrentOperation.eOP_TRANSFER_FILES, null, "Resumed", binfo.m_Statistics.m_fileStats.m_inProgress, false);
			}
			return m_stop;
		}

		/// <summary>
		/// A backup copies the item to its place under the destination; a restore copies an item
		/// inside the backup back to its original place.
		/// </summary>
		private void copyItem(BackupInfo binfo, string path, bool restore)
		{
			string source = toNativePath(path);
			string destination;
			try
			{
				destination = restore ? toOriginalPath(binfo.m_DestDir, source) : toBackupPath(binfo.m_DestDir, source);
			}
			catch (BackupException e)
			{
				reportFileError(binfo, e);
				return;
			}
			notifyOperation(binfo, CurrentOperation.eOP_TRANSFER_FILES, null, (restore ? "Restoring <" : "Backing up <") + source + ">", 0, false);
			if (Directory.Exists(source))
			{
				copyDirectory(binfo, source, destination, !restore && binfo.m_Job.m_SynchronizeBackups);
			}
			else if (File.Exists(source))
			{
				if (isIncluded(Path.GetFileName(source), binfo.m_includeFileFilter, binfo.m_excludeFileFilter))
				{
					copyFileReportingErrors(binfo, source, destination);
				}
			}
			else
			{
				reportFileError(binfo, new FileNotFoundException("<" + source + "> does not exist", source));
			}
		}

		private void copyDirectory(BackupInfo binfo, string sourceDir, string destinationDir, bool synchronize)
		{
			BackupStatistics stats = binfo.m_Statistics;
			stats.m_currentSource = sourceDir;
			stats.m_currentDestination = destinationDir;
			try
			{
				if (!Directory.Exists(destinationDir))
				{
					Directory.CreateDirectory(destinationDir);
					stats.m_dirStats.m_created++;
					notifyOperation(binfo, CurrentOperation.CreatingDirectory, null, "Created <" + destinationDir + ">", 0, false);
					stats.collectStatistics(null);
				}
				stats.m_dirStats.m_copied++;
				foreach (string file in Directory.GetFiles(sourceDir))
				{
					string name = Path.GetFileName(file);
					if (shouldStop(binfo))
					{
						return;
					}
					if (isIncluded(name, binfo.m_includeFileFilter, binfo.m_excludeFileFilter))
					{
						copyFileReportingErrors(binfo, file, Path.Combine(destinationDir, name));
					}
				}
				foreach (string dir in Directory.GetDirectories(sourceDir))
				{
					string name = Path.GetFileName(dir);
					if (shouldStop(binfo))
					{
						return;
					}
					if (isIncluded(name, binfo.m_includeFolderFilter, binfo.m_excludeFolderFilter))
					{
						copyDirectory(binfo, dir, Path.Combine(destinationDir, name), synchronize);
					}
					else
					{
						stats.m_dirStats.m_skipped++;
					}
				}
				if (synchronize)
				{
					pruneDirectory(binfo, sourceDir, destinationDir);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				reportFileError(binfo, e);
			}
		}

		/// <summary>
		/// Removes the copies in destinationDir whose source is gone.
		/// </summary>
		private void pruneDirectory(BackupInfo binfo, string sourceDir, string destinationDir)
		{
			BackupStatistics stats = binfo.m_Statistics;
			foreach (string file in Directory.GetFiles(destinationDir))
			{
				if (!File.Exists(Path.Combine(sourceDir, Path.GetFileName(file))))
				{
					File.Delete(file);
					stats.m_fileStats.m_deleted++;
				}
			}
			foreach (string dir in Directory.GetDirectories(destinationDir))
			{
				if (!Directory.Exists(Path.Combine(sourceDir, Path.GetFileName(dir))))
				{
					stats.m_currentDestination = dir;
					notifyOperation(binfo, CurrentOperation.PruningDirectoryItem, null, "Removing <" + dir + ">", 0, false);
					stats.collectStatistics(null);
					deleteTree(binfo, dir);
				}
			}
		}

		private void copyFileReportingErrors(BackupInfo binfo, string source, string destination)
		{
			try
			{
				copyFile(binfo, source, destination);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				reportFileError(binfo, e);
			}
		}

		/// <summary>
		/// Copies when the copy is missing or differs; a newer copy is kept unless the job
		/// overwrites newer files.
		/// </summary>
		private void copyFile(BackupInfo binfo, string source, string destination)
		{
			BackupStatistics stats = binfo.m_Statistics;
			FileInfo sourceInfo = new FileInfo(source);
			FileInfo destinationInfo = new FileInfo(destination);
			stats.m_currentSource = source;
			stats.m_currentDestination = destination;
			if (destinationInfo.Exists)
			{
				// Times within two seconds are the same: a copy's time is stored less precisely
				// than the source's, and FAT drives keep only even seconds.
				TimeSpan difference = destinationInfo.LastWriteTimeUtc - sourceInfo.LastWriteTimeUtc;
				bool unchanged = difference.Duration() < m_sameTime && destinationInfo.Length == sourceInfo.Length;
				bool newer = difference >= m_sameTime;
				if (unchanged || (newer && !binfo.m_Job.m_OverwriteNewerFiles))
				{
					stats.m_fileStats.m_skipped++;
					stats.m_fileStats.m_totalBytesScanned += sourceInfo.Length;
					return;
				}
			}
			else
			{
				stats.m_fileStats.m_created++;
			}
			stats.m_fileStats.m_currentSize = sourceInfo.Length;
			notifyOperation(binfo, CurrentOperation.eOP_FILE_MOVE_START, null, "Copying <" + source + ">", 0, false);
			Directory.CreateDirectory(Path.GetDirectoryName(destination));
			long copied = 0;
			using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (FileStream output = new FileStream(destination, FileMode.Create, FileAccess.Write))
			{
				byte[] buffer = new byte[m_copyBufferSize];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					copied += read;
					notifyOperation(binfo, CurrentOperation.eOP_MOVING_FILES, null, "Copying <" + source + ">", copied, true);
					// A stop waits for the end of the file, so no half-written copy is left.
					if (m_paused)
					{
						shouldStop(binfo);
					}
				}
			}
			File.SetLastWriteTimeUtc(destination, sourceInfo.LastWriteTimeUtc);
			stats.m_fileStats.m_copied++;
			stats.m_fileStats.m_totalBytesCopied += copied;
			stats.m_fileStats.m_totalBytesScanned += sourceInfo.Length;
			stats.collectStatistics(sourceInfo);
			notifyOperation(binfo, CurrentOperation.eOP_FILE_MOVE_COMPLETE, null, "Copied <" + source + ">", 0, false);
		}

		private void deleteBackup(BackupInfo binfo)
		{
			string destination = toNativePath(binfo.m_DestDir);
			if (Directory.Exists(destination))
			{
				deleteTree(binfo, destination);
			}
		}

		private void deleteTree(BackupInfo binfo, string dir)
		{
			BackupStatistics stats = binfo.m_Statistics;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (shouldStop(binfo))
				{
					return;
				}
				File.Delete(file);
				stats.m_fileStats.m_deleted++;
			}
			foreach (string subDir in Directory.GetDirectories(dir))
			{
				deleteTree(binfo, subDir);
			}
			if (!m_stop)
			{
				Directory.Delete(dir);
				stats.m_dirStats.m_deleted++;
			}
		}

		/// <summary>
		/// The file's failure is reported with the exception, and the run goes on.
		/// </summary>
		private static void reportFileError(BackupInfo binfo, Exception e)
		{
			binfo.m_Statistics.m_fileStats.m_numErrors++;
			notifyOperation(binfo, CurrentOperation.FileError, e, e.Message, 0, false);
			binfo.m_LastException = null;
		}

		/// <summary>
		/// An empty include list takes every name; an exclude match leaves the name out.
		/// </summary>
		private static bool isIncluded(string name, List<Regex> include, List<Regex> exclude)
		{
			bool included = include.Count == 0 || include.Exists(r => r.IsMatch(name));
			return included && !exclude.Exists(r => r.IsMatch(name));
		}

		private static string toNativePath(string path)
		{
			return path.Trim().Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Where a source is kept under the destination: its full path, drive colon dropped.
		/// C:\Data\a.txt goes to dest\C\Data\a.txt, /home/u/a.txt to dest/home/u/a.txt.
		/// </summary>
		internal static string toBackupPath(string destDir, string source)
		{
			string path = toNativePath(source);
			if (path.Length > 1 && path[1] == ':')
			{
				path = path.Substring(0, 1) + path.Substring(2);
			}
			return Path.Combine(toNativePath(destDir), path.TrimStart(Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// The inverse of toBackupPath for a path inside the backup.
		/// </summary>
		internal static string toOriginalPath(string destDir, string backupPath)
		{
			string root = toNativePath(destDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string path = toNativePath(backupPath);
			if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				throw new BackupException("<" + backupPath + "> is not inside the backup <" + destDir + ">");
			}
			string relative = path.Substring(root.Length);
			if (Path.DirectorySeparatorChar == '\\')
			{
				return relative.Substring(0, 1) + ":" + relative.Substring(1);
			}
			return Path.DirectorySeparatorChar + relative;
		}
	}
}
