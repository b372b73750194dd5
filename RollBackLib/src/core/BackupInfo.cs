/*
 * Holds the state of one backup, restore or delete run and turns it into text and HTML for
 * reporting. That state is the source items, destination directory, owning job, statistics and the
 * last error. Every constructor funnels into internalInit, which creates fresh statistics tagged
 * with the run type and the job's id. Before copying, processIncludeExcludeFilters compiles the
 * job's four pattern filters into the public regex lists. During the run, callUpdateHandler passes
 * this object to the registered callback. At the end, createJobEndStatus stamps the stop time and
 * records the outcome on the job, and the HTML builders then summarise the run.
 */
using log4net;
using RollBackLib.src.utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RollBackLib.src.core
{
	/// <summary>
	/// BackupInfo contains information about a specific instance of a backup
	/// run.  It contains all the information about the location of the source
	/// files/directories and files to be backed up as well as the destination
	/// directory.  It also contains the type of operation (Backup, Scheduled Backup,
	/// Restore, Delete Backup), which tells the code which operations to complete.
	/// </summary>
	public class BackupInfo
	{
		public enum BackupType
		{
			BACKUP,
			SCHEDULED_BACKUP,
			RESTORE,
			DELETE_BACKUP
		};

		/// <summary>
		/// Kept on BackupJob.m_RunningStatus; BackupJob.isRunning treats both Running and Paused as
		/// running.
		/// </summary>
		public enum RunStatus
		{
			NotRunning,
			Running,
			Paused
		};

		/// <summary>
		/// Outcome kept on the job: registerRunStart sets FAILED, and only registerRunStop or
		/// registerRunAbort replace it with FINISHED or ABORTED.
		/// </summary>
		public enum LastRunResult
		{
			NEVER_RUN,
			FAILED,
			ABORTED,
			FINISHED
		};

		private static readonly ILog log = LogManager.GetLogger(typeof(BackupInfo));

		/// <summary>
		/// Callback used by callUpdateHandler; when it is null, updates are silently skipped.
		/// </summary>
		private BackupInfo.StatusUpdateHandler m_updateHandler;
		private Exception m_lastException = null;
		/// <summary>
		/// Filled by processIncludeExcludeFilters, which only appends to these lists and never
		/// clears them, so each call adds another copy of the job's patterns.
		/// </summary>
		public List<Regex> m_includeFileFilter = null;
		public List<Regex> m_excludeFileFilter = null;
		public List<Regex> m_includeFolderFilter = null;
		public List<Regex> m_excludeFolderFilter = null;

		/// <summary>
		/// Display text of the accepted patterns, each followed by "; ", rebuilt on each
		/// processIncludeExcludeFilters call; stays empty when no pattern compiled.
		/// </summary>
		public string m_includeFileFilterStr;
		public string m_excludeFileFilterStr;
		public string m_includeFolderFilterStr;
		public string m_excludeFolderFilterStr;
		/// <summary>
		/// Copied from the job by createJobEndStatus.
		/// </summary>
		public LastRunResult m_lastRunSuccess;

		public delegate void StatusUpdateHandler(BackupInfo backupInfo);   // event delegate

		// Backup constructor
		public BackupInfo(BackupType backupType, StatusUpdateHandler handler)
		{
			// No items, destination or job are set, so m_Job stays null and the filter and report
			// methods that read the job cannot run on this instance until it is assigned.
			internalInit(null, null, backupType, null, handler);
		}

		/// <summary>
		/// For backups created from a job
		/// </summary>
		/// <param name="job"></param>
		/// <param name="handler"></param>
		public BackupInfo(BackupType backupType, BackupJob job, StatusUpdateHandler handler)
		{
			if (job == null)
			{
				throw new BackupException("Job cannot be null");
			}
			internalInit(job.m_BackupPathList, job.m_DestDir, backupType, job, handler);
		}

		public BackupInfo(List<BackupItem> items, string destDir, BackupType backupType, BackupJob job, StatusUpdateHandler handler)
		{
			internalInit(items, destDir, backupType, job, handler);
		}

		private void internalInit(List<BackupItem> items, string destDir, BackupType backupType, BackupJob job, StatusUpdateHandler handler)
		{
			this.m_Items = items;
			this.m_DestDir = destDir;
			this.m_Job = job;
			this.m_updateHandler = handler;
			// Every run gets new statistics; when there is a job, they carry its id.
			this.m_Statistics = new BackupStatistics();
			if (job != null)
			{
				m_Statistics.m_Id = job.m_Id;
			}
			// Starts as displayed, so no error counts as pending until m_LastException is
			// assigned.
			m_LastExceptionDisplayed = true;
			m_includeFileFilter = new List<Regex>();
			m_excludeFileFilter = new List<Regex>();
			m_includeFolderFilter = new List<Regex>();
			m_excludeFolderFilter = new List<Regex>();
			m_includeFileFilterStr = "";
			m_excludeFileFilterStr = "";
			m_includeFolderFilterStr = "";
			m_excludeFolderFilterStr = "";
			m_Statistics.m_BackupType = backupType;
		}

		/// <summary>
		/// Requires m_Job to be set. Compiles the four job filters in a fixed order and returns the
		/// combined error report, which is empty when every pattern compiled; a bad pattern is
		/// skipped without stopping the others.
		/// </summary>
		public string processIncludeExcludeFilters()
		{
			string filterEx = "";
			m_includeFileFilterStr = compileRegex(m_Job.m_includeFilePattern, m_includeFileFilter, "File Include", ref filterEx);
			m_excludeFileFilterStr = compileRegex(m_Job.m_excludeFilePattern, m_excludeFileFilter, "File Exclude", ref filterEx);
			m_includeFolderFilterStr = compileRegex(m_Job.m_includeFolderPattern, m_includeFolderFilter, "Folder Include", ref filterEx);
			m_excludeFolderFilterStr = compileRegex(m_Job.m_excludeFolderPattern, m_excludeFolderFilter, "Folder Exclude", ref filterEx);
			return filterEx;
		}

		/// <summary>
		/// Blank entries are ignored after trimming, and matching ignores case. Each pattern that
		/// fails to compile is logged and written as a line under the comment heading in
		/// exceptionStr, while the valid ones still go into compiledRegexp.
		/// </summary>
		private string compileRegex(RegexFilter filter, List<Regex> compiledRegexp, string comment, ref string exceptionStr)
		{
			string filterStr = "";
			string errorStr = "";
			foreach (String pattern in filter.m_Expressions)
			{
				String trimmedPattern = pattern.Trim();
				try
				{
					String p = trimmedPattern;
					if (p.Length > 0)
					{
						// This prevents globbing from throwing a silly exception for using * as the first
						// char in the Regex string
						if (p.StartsWith("*"))
						{
							// For example "*.txt" becomes ".*.txt", which matches any characters,
							// then one more character, then "txt".
							p = "." + p;
						}

						Regex regEx = new Regex(p, RegexOptions.IgnoreCase | RegexOptions.Compiled);
						compiledRegexp.Add(regEx);
						filterStr += trimmedPattern.Trim() + "; ";
					}
				}
				catch (Exception ex)
				{
					log.Warn("Error compiling regular expression <" + trimmedPattern + ">", ex);
					errorStr += "Pattern=<" + trimmedPattern + ">       Exception=<" + ex.Message + ">\r\n";
				}
			}

			// The heading is added only when this filter had at least one failure, so a clean
			// filter leaves exceptionStr unchanged.
			if (errorStr.Length > 0)
			{
				exceptionStr +=
					"\r\n" +
					comment + "\r\n" +
					errorStr;
			}
			return filterStr;
		}

		public void callUpdateHandler()
		{
			if (m_updateHandler != null)
			{
				m_updateHandler(this);
			}
		}

		public List<BackupItem> m_Items { get; set; }
		public String m_DestDir { get; set; }
		public BackupJob m_Job { get; set; }

		/// <summary>
		/// Setting any value, including null, resets m_LastExceptionDisplayed to false.
		/// </summary>
		public Exception m_LastException
		{
			get
			{
				return m_lastException;
			}
			set
			{
				m_LastExceptionDisplayed = false;
				m_lastException = value;
			}
		}

		public bool m_LastExceptionDisplayed { get; set; }

		public BackupStatistics m_Statistics { get; set; }

		/// <summary>
		/// Interactive and scheduled backups both count here; restore and delete do not.
		/// </summary>
		public bool isBackup()
		{
			return m_Statistics.m_BackupType == BackupType.BACKUP || m_Statistics.m_BackupType == BackupType.SCHEDULED_BACKUP;
		}

		public bool isInteractiveBackup()
		{
			return m_Statistics.m_BackupType == BackupType.BACKUP;
		}

		public bool isDeleteOperation()
		{
			return m_Statistics.m_BackupType == BackupType.DELETE_BACKUP;
		}

		/// <summary>
		/// Requires m_Job and a set m_started. Stamps the stop time, marks the job aborted or
		/// finished according to m_backupWasStopped, and copies the job's result here. Example: a
		/// run of 1 day, 2 h, 3 min and 4 s shows as "1 days   2 h: 3 m: 4 s".
		/// </summary>
		public string createJobEndStatus()
		{
			m_Statistics.m_stopped = DateTime.Now;
			TimeSpan duration = m_Statistics.m_stopped.Subtract(m_Statistics.m_started);

			string time = string.Format("{0} days   {1} h: {2} m: {3} s", duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
			string title = m_Statistics.m_BackupType + " started: " + m_Statistics.m_started.ToLocalTime().ToString();
			string stopped = "";
			if (m_Statistics.m_backupWasStopped)
			{
				stopped = "Aborted: " + m_Statistics.m_stopped.ToLocalTime().ToString();
				m_Job.registerRunAbort();
			}
			else
			{
				stopped = "Finished: " + m_Statistics.m_stopped.ToLocalTime().ToString();
				m_Job.registerRunStop();
			}
			m_lastRunSuccess = m_Job.m_lastRunSuccess;
			String summary =
				title + "   " + stopped + "    \r\n" +
				"Took=" + time + ", Machine=" + AppUtils.getHostname() + "\r\n"
				;
			return summary;
		}

		/// <summary>
		/// Requires m_Job for the caption; the table has one row for file counts and one for
		/// directory counts.
		/// </summary>
		public string createStatsHtmlTable()
		{
			BackupJob job = m_Job;
			BackupStatistics stats = m_Statistics;
			string header_background = "LightBlue";
			string html = "<table border=\"1\">" +
				"<caption>Statistics for Job " + job.m_Id.m_Name + " </caption>" +
				"<tr>" +
					"<th bgcolor= " + header_background + ">Type</th>" +
					"<th bgcolor= " + header_background + ">Copied</th>" +
					"<th bgcolor= " + header_background + ">Skipped</th>" +
					"<th bgcolor= " + header_background + ">Deleted</th>" +
				"</tr>" +
				"<tr>" +
					"<td>File(s)</td>" +
					"<td>" + stats.m_fileStats.m_copied + "</td>" +
					"<td>" + stats.m_fileStats.m_skipped + "</td>" +
					"<td>" + stats.m_fileStats.m_deleted + "</td>" +
				"</tr>" +
				"<tr>" +
					"<td>Directory(s)</td>" +
					"<td>" + stats.m_dirStats.m_copied + "</td>" +
					"<td>" + stats.m_dirStats.m_skipped + "</td>" +
					"<td>" + stats.m_dirStats.m_deleted + "</td>" +
				"</tr>" +
			"</table>";
			return html;
		}

		public String createFileTypesHtmlTable()
		{
			BackupJob job = m_Job;
			string header_background = "LightBlue";
			String html = "<table border=\"1\">" +
				"<caption>File types for Job " + job.m_Id.m_Name + " </caption>" +
				"<tr>" +
					"<th bgcolor= " + header_background + ">Type</th>" +
					"<th bgcolor= " + header_background + ">Count</th>" +
					"<th bgcolor= " + header_background + ">Total Size</th>";

			// One row per recorded file type, with its size formatted by
			// AppUtils.toHumanReadableSize.
			foreach (BackupStatistics.FileType fileType in m_Statistics.m_typeCount.m_typeList)
			{
				string row = "<tr>" +
					"<td>" + fileType.m_name + "</td> <td>" + fileType.m_count + "</td> <td> " +
					AppUtils.toHumanReadableSize(fileType.m_totalSize) + "</td></tr>";
				html += row;
			}
			html += "</table>";
			return html;
		}

		/// <summary>
		/// Only enabled items are listed, at most 11. Once the 11th enabled path is written the
		/// counter is zero, so a "..." entry is added and the loop stops.
		/// </summary>
		public string createItemList()
		{
			string html = "<B>The following files/directories were backed up</B><BR>";
			html += "<ul>";
			int size = 10;
			foreach (BackupItem itemPath in m_Items)
			{
				if (itemPath.m_enabled)
				{
					html += "<li>" + itemPath.m_path + "</li>";
					if (size <= 0)
					{
						html += "<li>...</li>";
						break;
					}
					size--;
				}
			}
			html += "</ul>";
			return html;
		}

		/// <summary>
		/// Lists created and pruned directories, each capped at six entries and then "..." in the
		/// same way as createItemList. Returns an empty string when both lists are empty, and
		/// otherwise ends with a line break.
		/// </summary>
		public string createRecentlyCreatedDirectoryList()
		{
			string html = "";
			if (m_Statistics.m_dirsCreated.Count > 0)
			{
				int size = 5;
				html = "<BR>The following new directories were backed up<BR>";
				html += "<ul>";
				foreach (String itemPath in m_Statistics.m_dirsCreated)
				{
					html += "<li>" + itemPath + "</li>";
					if (size <= 0)
					{
						html += "<li>...</li>";
						break;
					}
					size--;
				}
				html += "</ul>";
			}
			if (m_Statistics.m_dirsPruned.Count > 0)
			{
				int size = 5;
				html += "<BR>The following directories were removed<BR>";
				html += "<ul>";
				foreach (String itemPath in m_Statistics.m_dirsPruned)
				{
					html += "<li>" + itemPath + "</li>";
					if (size <= 0)
					{
						html += "<li>...</li>";
						break;
					}
					size--;
				}
				html += "</ul>";

			}
			if (html.Length > 0)
			{
				html += "<BR>";
			}
			return html;
		}

	} //* class BackupInfo */
} //* namespace RollbackLib */
