/*
 * Defines a persisted backup job: its identity, source and restore paths, destination, include and
 * exclude pattern filters, schedule and last-run state. Most setters raise a modified flag. The
 * job's m_Modified combines that flag with those of its id, schedule and filters, so one read
 * answers for all of them and one assignment of false clears them. LoadBackupSets reads a job list
 * from an XML file and keeps the jobs that pass validate. During a run, BackupInfo and the
 * register methods move m_RunningStatus and m_lastRunSuccess through their states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Xml.Serialization;
using RollBackLib.src.utils;
using log4net;
using RollbackLib.src.utils;
using System.IO;

namespace RollBackLib.src.core
{
	/// <summary>
	/// Identifies a backup job by its name and a unique id.
	/// </summary>
	[Serializable()]
	public class JobId
	{
		private string m_name;
		private Guid m_guid;
		private bool m_modified;

		/// <summary>
		/// Both assignments go through the setters, so a new JobId already reports itself as
		/// modified.
		/// </summary>
		public JobId()
		{
			m_Guid = Guid.NewGuid();
			m_Name = "";
		}

		public string m_Name {
			get
			{
				return m_name;
			}
			set
			{
				m_Modified = true;
				m_name = value;
			}
		}

		public Guid m_Guid {
			get
			{
				return m_guid;
			}
			set
			{
				m_Modified = true;
				m_guid = value;
			}
		}

		public bool m_Modified {
			get
			{
				return m_modified;
			}
			set
			{
				m_modified = value;
			}
		}
	}

	/// <summary>
	/// Pattern strings that BackupInfo compiles into regexes. Replacing the list or changing
	/// m_Enabled marks it modified; editing the list returned by m_Expressions in place does not.
	/// </summary>
	[Serializable()]
	public class RegexFilter
	{
		private bool m_modified = false;

		public bool m_Modified {
			get	{
				return m_modified;
			}
			set	{
				m_modified = value;
			}
		}

		private bool m_enabled = true;
		public bool m_Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_modified = true;
				m_enabled = value;
			}
		}

		private List<String> m_expressions = new List<String>();
		public List<String> m_Expressions {
			get {
				return m_expressions;
			}
			set {
				m_modified = true;
				m_expressions = value;
			}
		}
	}


	[Serializable()]
	public class BackupJob
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BackupJob));

		/// <summary>
		/// The setters used here leave a new job marked modified, and m_EmailList stays null until
		/// assigned.
		/// </summary>
		public BackupJob()
		{
			m_RunningStatus = BackupInfo.RunStatus.NotRunning;
			m_Id = new JobId();
			m_JobSchedule = new JobSchedule();
			m_DestDir = null;
			m_BackupPathList = new List<BackupItem>();
			m_RestorePathList = new List<BackupItem>();
			m_Enabled = true;
			m_Deleted = false;
			m_SynchronizeBackups = false;
		}

		//
		// Persistent Data
		//
		private JobId m_id;
		public JobId m_Id {
			get
			{
				return m_id;
			}
			set
			{
				m_Modified = true;
				m_id = value;
			}
		}

		public BackupInfo.RunStatus m_RunningStatus { get; set; }

		private string m_destDir;
		public string m_DestDir
		{
			get
			{
				return m_destDir;
			}
			set
			{
				m_destDir = value;
				m_Modified = true;
			}
		}

		private List<string> m_emailList;
		public List<string> m_EmailList {
			get {
				return m_emailList;
			}
			set
			{
				m_emailList = value;
			}
		}

		private List<BackupItem> m_backupPathList;
		public List<BackupItem> m_BackupPathList {
			get
			{
				return m_backupPathList;
			}
			set
			{
				m_Modified = true;
				m_backupPathList = value;
			} }

		private List<BackupItem> m_restorePathList;
		public List<BackupItem> m_RestorePathList {
			get
			{
				return m_restorePathList; }
			set
			{
				m_restorePathList = value;
				m_Modified = true;
			} }

		/// <summary>
		/// Like m_Deleted and m_EmailList, changing this does not mark the job modified.
		/// </summary>
		public bool m_Enabled { get; set; }

		public bool m_Deleted { get; set;	}

		//
		// filter info
		// 
		public RegexFilter m_includeFilePattern = new RegexFilter();
		public RegexFilter m_excludeFilePattern = new RegexFilter();
		public RegexFilter m_includeFolderPattern = new RegexFilter();
		public RegexFilter m_excludeFolderPattern = new RegexFilter();

		private bool m_modified;
		/// <summary>
		/// Modified when the job's own flag, the id, the schedule or any of the four filters is
		/// modified.
		/// </summary>
		public bool m_Modified {
			get { 
				bool value = m_modified ||
					m_includeFilePattern.m_Modified ||
					m_includeFolderPattern.m_Modified ||
					m_excludeFilePattern.m_Modified ||
					m_excludeFolderPattern.m_Modified ||
					m_JobSchedule.m_Modified;

				if (m_id != null) {
					value |= m_id.m_Modified;
				}
				if (m_JobSchedule != null) {
					value |= m_JobSchedule.m_Modified;
				}
				return value; 
			}
			// Setting true marks only the job itself; setting false also clears the id, the
			// schedule and every filter.
			set {
				m_modified = value;
				if (!value) {
					if (m_id != null) {
						m_id.m_Modified = value;
					}
					if (m_JobSchedule != null) {
						m_JobSchedule.m_Modified = value;
					}
					m_includeFilePattern.m_Modified = value;
					m_includeFolderPattern.m_Modified = value;
					m_excludeFilePattern.m_Modified = value;
					m_excludeFolderPattern.m_Modified = value;
				}
			}
		}

		public bool m_extraLoggingEnabled { get; set; }

		/// <summary>
		/// Set by registerRunStart and passed to the schedule to decide whether the next run is
		/// due.
		/// </summary>
		public DateTime m_lastRunAttempted;
		public BackupInfo.LastRunResult m_lastRunSuccess;
		public string m_runHowOften;
		public string m_runWhatDay;
		public string m_runWhatTime;
		public JobSchedule m_JobSchedule { get; set; }

		public DateTime m_createDate;

		private bool m_overwriteNewerFiles;
		public bool m_OverwriteNewerFiles {
			get {
				return m_overwriteNewerFiles;
			}
			set { 
				m_modified = true;
				m_overwriteNewerFiles = value;
			}
		}

		private bool m_synchronizeBackups;
		public bool m_SynchronizeBackups
		{
			get
			{
				return m_synchronizeBackups;
			}
			set
			{
				m_modified = true;
				m_synchronizeBackups = value;
			}
		}

		// arbitrary data attached to the job by the caller
		private object m_data;

		//
		// method to deserialize the collection
		//
		public static List<BackupJob> LoadBackupSets(string rootPath)
		{
			// Returns an empty list when the file is missing; jobs marked deleted are dropped with
			// a log entry.
			log.Info("Loading Backup Jobs from <" + rootPath + ">");
			List<BackupJob> jobList = new List<BackupJob>();
			List<BackupJob> backupSets = new List<BackupJob>();
			if (File.Exists(rootPath))
			{
				//create the object to hold our serialization
				jobList = (List<BackupJob>)XMLUtils.DeSerializeFromXML(rootPath, jobList.GetType());
				foreach (BackupJob job in jobList)
				{
					if (job.validate())
					{
						backupSets.Add(job);
					}
					else
					{
						log.Info("Ignoring job <" + job.GetKey() + ">, since it is not valid");
					}
				}
			}
			else
			{
				log.Info("Cannot deserialize.  File <" + rootPath + "> does not exist");
			}

			return backupSets;
		}

		/// <summary>
		/// Only m_Deleted makes a job invalid; for the other jobs validateSchedule is called, but
		/// its outcome does not change the return value.
		/// </summary>
		public bool validate()
		{
			bool retVal = true;
			if (m_Deleted)
			{
				retVal = false;
			}
			else
			{
				m_JobSchedule.validateSchedule();
			}
			return retVal;
		}


		public bool updateBackupPathList(List<BackupItem> list)
		{
			m_BackupPathList = list;
			m_Modified = true;
			return true; //externally commit is call.
		}

		public string GetKey()
		{
			string key = "Name=<" + m_Id.m_Name
							+ "> Guid=<" + m_Id.m_Guid
							+ "> Dest Dir=<" + m_DestDir + ">";
			return key;
		}

		/// <summary>
		/// If the item type is scheduled, then lets see if the current time falls within its
		/// execution window.
		/// </summary>
		internal bool timeToSchedule()
		{
			// A disabled job, a missing schedule or a disabled schedule is never due; otherwise
			// the schedule decides from the last attempted start.
			bool timeToSchedule = false;
			if (m_Enabled && m_JobSchedule != null && m_JobSchedule.m_Enabled)
			{
				timeToSchedule = m_JobSchedule.timeToSchedule(m_lastRunAttempted);
			}
			return timeToSchedule;
		}

		public bool isRunning()
		{
			return m_RunningStatus != BackupInfo.RunStatus.NotRunning;
		}

		internal void registerRunStart()
		{
			// The result is recorded as FAILED up front, so a run that never reaches
			// registerRunStop or registerRunAbort keeps it.
			m_lastRunAttempted = System.DateTime.Now;
			m_lastRunSuccess = BackupInfo.LastRunResult.FAILED;
			m_RunningStatus = BackupInfo.RunStatus.Running;
		}

		internal void registerRunAbort()
		{
			m_lastRunSuccess = BackupInfo.LastRunResult.ABORTED;
			m_RunningStatus = BackupInfo.RunStatus.NotRunning;
		}

		internal void registerRunStop()
		{
			m_lastRunSuccess = BackupInfo.LastRunResult.FINISHED;
			m_RunningStatus = BackupInfo.RunStatus.NotRunning;
		}

		internal void registerRunPause()
		{
			m_RunningStatus = BackupInfo.RunStatus.Paused;
		}

		internal void registerRunResume()
		{
			m_RunningStatus = BackupInfo.RunStatus.Running;
		}

		internal void resetJobSettings()
		{
			m_RunningStatus = BackupInfo.RunStatus.NotRunning;
		}

		/// <summary>
		/// Appends the job name with a backslash, so " D:\Bk " and "Docs" give "D:\Bk\Docs";
		/// returns null when no destination is set.
		/// </summary>
		public string getFinalDestinationDir()
		{
			string destinationDir = null;
			if (m_DestDir != null)
			{
				destinationDir = m_DestDir.Trim() + "\\" + m_Id.m_Name;
			}
			return destinationDir;
		}

		public object getData()
		{
			return m_data;
		}

		public void setData(object data)
		{
			m_data = data;
		}

		public void addPath(string p)
		{
			// Needed because adding to the list does not pass through the m_BackupPathList setter.
			m_Modified = true;
			BackupItem newItem = new BackupItem(p, true);
			this.m_BackupPathList.Add(newItem);
		}

		/// <summary>
		/// Both assignments use setters, so the job and its id become modified.
		/// </summary>
		public void initialize(String destDir, String jobName)
		{
			m_DestDir = destDir;
			m_Id.m_Name = jobName;
		}

	}
}
