/*
 * Covers job profiles saved as XML and loaded back by JobManager, the scheduler that starts due
 * jobs, the schedule's due-date test, and the email account table with mail sending. Profiles are
 * written with XMLUtils.SaveObjectToXML and read through LoadSavedBackupSets, whose callback
 * receives each result. Mail tests send to a local SmtpListener whose port is stored with
 * EmailTables.saveAccount, then read back the raw text it received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RollbackLib.src.utils;
using RollBackLib.src.core;
using Xunit;

namespace RollBack.Tests
{
    public class JobsScheduleAndMailTests : FolderTest
    {
        [Fact]
        public void SavedJobs_LoadBack_DroppingDeletedJobsAndReportingDuplicateNames()
        {
            BackupJob job = Jobs.create("/backups", "Docs", "/home/u/docs");
            job.m_RestorePathList.Add(new BackupItem("/backups\\Docs\\home\\u\\docs", false));
            job.m_excludeFilePattern.m_Expressions.Add("*.tmp");
            job.m_JobSchedule.m_HowOften = 1;
            job.m_JobSchedule.m_WhatDayOfWeek = 5;
            job.m_EmailList = new List<string> { "me@example.org" };
            // A deleted job and one whose name differs from Docs only in case; loading keeps
            // neither.
            BackupJob deleted = Jobs.create("/backups", "Old");
            deleted.m_Deleted = true;
            BackupJob sameName = Jobs.create("/elsewhere", "docs");
            string profile = Path.Combine(m_temp.m_path, "profiles", "jobs.xml");
            XMLUtils.SaveObjectToXML(profile, new List<BackupJob> { job, deleted, sameName });
            List<JobManager.DResult> results = new List<JobManager.DResult>();
            JobManager manager = new JobManager();

            // Only the first job is kept, and just two results come back, GotException and then
            // LogMsg, in that order.
            manager.LoadSavedBackupSets(profile, (result, param, data) => { results.Add(result); return 0; });

            BackupJob loaded = Assert.Single(manager.m_BackupJobList);
            Assert.Equal(job.m_Id.m_Guid, loaded.m_Id.m_Guid);
            // The round trip keeps the id, the paths, the unticked restore item, the patterns, the
            // weekday and the email list.
            Assert.Equal("/home/u/docs", loaded.m_BackupPathList[0].m_path);
            Assert.False(loaded.m_RestorePathList[0].m_enabled);
            Assert.Equal("*.tmp", loaded.m_excludeFilePattern.m_Expressions[0]);
            Assert.Equal(5, loaded.m_JobSchedule.m_WhatDayOfWeek);
            Assert.Equal("me@example.org", loaded.m_EmailList[0]);
            Assert.Equal(new[] { JobManager.DResult.GotException, JobManager.DResult.LogMsg }, results.ToArray());
            Assert.Equal(profile, manager.m_RootPath);
        }

        [Fact]
        public void Scheduler_StartsAJobThatIsDueAndSavesPeriodically()
        {
            string source = m_temp.file("data/a.txt", "a");
            BackupJob job = Jobs.create(m_dest, "Nightly", source);
            job.m_JobSchedule.m_Enabled = true;
            // Enabled for the current hour, so the scheduler finds the job due at once.
            job.m_JobSchedule.m_WhatTimeOfDay = DateTime.Now.Hour;
            BackupRestoreRunner runner = new BackupRestoreRunner(m_recorder.handler);
            runner.m_JobManager.AddBackupJob(job, null);

            runner.startSchedulerThread();
            // An empty task is queued, and the test then waits up to ten seconds for the run to
            // finish.
            runner.addTask(delegate { });

            Assert.True(m_recorder.m_finished.WaitOne(10000));
            runner.stopAllThreads();
            Assert.True(File.Exists(Jobs.backedUp(job, source)));
            Assert.Equal(BackupInfo.LastRunResult.FINISHED, job.m_lastRunSuccess);
            // At least one SaveJob update shows that the jobs were saved as well.
            Assert.True(m_recorder.count(CurrentOperation.SaveJob) > 0);
        }

        [Fact]
        public void WeeklyAndMonthlySchedules_AreDueOncePerTurn()
        {
            DateTime now = DateTime.Now;
            JobSchedule weekly = new JobSchedule();
            weekly.m_HowOften = 1;
            weekly.m_WhatDayOfWeek = (int)now.DayOfWeek;
            // A weekly turn on today's weekday: a last run a week ago is due, and a last run at
            // today's midnight is not.
            Assert.True(weekly.timeToSchedule(now.AddDays(-7)));
            Assert.False(weekly.timeToSchedule(now.Date));
            // Run on yesterday's weekday, yesterday: nothing more is due this week.
            weekly.m_WhatDayOfWeek = (int)now.AddDays(-1).DayOfWeek;
            Assert.False(weekly.timeToSchedule(now.AddDays(-1)));

            JobSchedule monthly = new JobSchedule();
            monthly.m_HowOften = 2;
            monthly.m_WhatDate = 0;
            Assert.True(monthly.timeToSchedule(now.AddMonths(-1)));
            // Monthly on m_WhatDate 0: a run a month ago is due, but a run on the first of this
            // month is not. now.Date.AddDays(1 - now.Day) on the 17th steps back 16 days to the
            // 1st.
            Assert.False(monthly.timeToSchedule(now.Date.AddDays(1 - now.Day)));
        }

        [Fact]
        public void EmailTable_KeepsNoPlainPasswordAndLoadsItBack()
        {
            EmailAndSmtpTable table = new EmailAndSmtpTable();
            table.addEmailEntry(new EmailEntry("me@example.org", "s3cret password", "127.0.0.1:2525"));
            EmailAndSmtpTable.save(table);
            // The saved file holds no plain password, while the table in memory still does.
            Assert.DoesNotContain("s3cret", File.ReadAllText(EmailAndSmtpTable.m_EmailTableFile));
            Assert.Equal("s3cret password", table.m_emailTable.m_EmailList[0].m_Password);

            EmailTables.useFolder(m_temp.m_path);
            EmailAndSmtpTable loaded = EmailAndSmtpTable.load();

            // The lookup finds the entry by a differently cased address, and the loaded table has
            // a gmail server entry though the test added only its own.
            Assert.Equal("s3cret password", loaded.m_emailTable.getById("ME@example.org").m_Password);
            Assert.NotNull(loaded.m_smtpTable.getById(EmailAndSmtpTable.gmailSmtpKey));
        }

        [Fact]
        public void SendEmail_DeliversTheMessageThroughTheAccountsServer()
        {
            SmtpListener listener = new SmtpListener();
            EmailTables.saveAccount("me@example.org", "pw", listener.m_port);

            // Sent to the address whose account holds the listener's port. The received text must
            // hold the envelope recipient, the subject header and the HTML body.
            EmailAndSmtpTable.SendEmail("Backup Job 'Docs' Finished", "<b>All done</b>", " for job 'Docs'", "me@example.org");

            string mail = listener.received();
            Assert.Contains("RCPT TO:<me@example.org>", mail);
            Assert.Contains("Subject: Backup Job 'Docs' Finished", mail);
            Assert.Contains("<b>All done</b>", mail);
        }
    }
}
