/*
 * Runs backup jobs against real temporary folders and checks what lands under the destination and
 * what the run reports. Each test makes source files with m_temp.file and a job with Jobs.create,
 * then runs it through Jobs.run or straight through a BackupRestoreRunner. It compares the copies
 * found at Jobs.backedUp paths against the run's BackupStatistics and the job's last-run result.
 * m_recorder gathers the run's updates, and tests that must act mid-run hook its m_onUpdate, which
 * receives each update. m_dest is the destination root the jobs share.
 */
using System;
using System.IO;
using System.Threading;
using RollBackLib.src.core;
using Xunit;

namespace RollBack.Tests
{
    public class BackupRunTests : FolderTest
    {
        [Fact]
        public void Backup_CopiesEnabledItemsUnderTheirFullPaths_AndASecondRunSkipsThem()
        {
            // The nesting gives docs/sub/b.txt and docs/a.jpg: folder is sub and docs is its
            // parent, so the job backs up one folder tree and one lone file.
            string folder = Path.GetDirectoryName(m_temp.file("data/docs/sub/b.txt", "bbb"));
            m_temp.file("data/docs/a.jpg", "aaaa");
            string single = m_temp.file("data/single.txt", "s");
            string disabled = m_temp.file("data/disabled.txt", "d");
            string docs = Path.GetDirectoryName(folder);
            BackupJob job = Jobs.create(m_dest, "Job1", docs, single);
            // Added unticked (false), so the run passes it over and its copy must not exist.
            job.m_BackupPathList.Add(new BackupItem(disabled, false));

            BackupInfo first = Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            Assert.Equal("bbb", File.ReadAllText(Jobs.backedUp(job, Path.Combine(folder, "b.txt"))));
            Assert.Equal("aaaa", File.ReadAllText(Jobs.backedUp(job, Path.Combine(docs, "a.jpg"))));
            Assert.True(File.Exists(Jobs.backedUp(job, single)));
            Assert.False(File.Exists(Jobs.backedUp(job, disabled)));
            BackupStatistics stats = first.m_Statistics;
            // Three files are copied: b.txt (3 bytes), a.jpg (4) and single.txt (1), 8 bytes in
            // all; the jpg counts as the one image and the two .txt files as documents.
            Assert.Equal(3, stats.m_fileStats.m_copied);
            Assert.Equal(8, stats.m_fileStats.m_totalBytesCopied);
            Assert.Equal(2, stats.m_dirStats.m_created);
            Assert.Equal(1, stats.m_typeCount.m_images.m_count);
            Assert.Equal(2, stats.m_typeCount.m_documents.m_count);
            Assert.Equal(1, m_recorder.count(CurrentOperation.BackupFinished));
            Assert.Equal(BackupInfo.LastRunResult.FINISHED, job.m_lastRunSuccess);
            Assert.False(job.isRunning());

            // Nothing changed on the source, so all three files are skipped and none is copied.
            BackupInfo second = Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            Assert.Equal(0, second.m_Statistics.m_fileStats.m_copied);
            Assert.Equal(3, second.m_Statistics.m_fileStats.m_skipped);
        }

        [Fact]
        public void Backup_HonoursIncludeAndExcludeFiltersForFilesAndFolders()
        {
            // data is the folder holding keep.txt; the other files and subfolders sit in it beside
            // keep.txt.
            string data = Path.GetDirectoryName(m_temp.file("data/keep.txt", "k"));
            m_temp.file("data/skip.log", "l");
            m_temp.file("data/tmp.txt", "t");
            m_temp.file("data/cache/c.txt", "c");
            m_temp.file("data/photos/p.txt", "p");
            m_temp.file("data/music/m.txt", "m");
            BackupJob job = Jobs.create(m_dest, "Filtered", data);
            // Traced: keep.txt is copied though data matches no folder include, so the folder
            // patterns judge only folders below the item. skip.log fails the file include and
            // tmp.txt is caught by the file exclude. cache matches both folder lists and is left
            // out, so exclude beats include. music matches no include and is skipped with its
            // file.
            job.m_includeFilePattern.m_Expressions.Add("*.txt");
            job.m_excludeFilePattern.m_Expressions.Add("^tmp");
            job.m_includeFolderPattern.m_Expressions.Add("photos|cache");
            job.m_excludeFolderPattern.m_Expressions.Add("cache");

            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            Assert.True(File.Exists(Jobs.backedUp(job, Path.Combine(data, "keep.txt"))));
            Assert.True(File.Exists(Jobs.backedUp(job, Path.Combine(data, "photos/p.txt"))));
            Assert.False(File.Exists(Jobs.backedUp(job, Path.Combine(data, "skip.log"))));
            Assert.False(File.Exists(Jobs.backedUp(job, Path.Combine(data, "tmp.txt"))));
            Assert.False(Directory.Exists(Jobs.backedUp(job, Path.Combine(data, "cache"))));
            Assert.False(Directory.Exists(Jobs.backedUp(job, Path.Combine(data, "music"))));
        }

        [Fact]
        public void Backup_WithAPatternThatDoesNotCompile_IsRefused()
        {
            BackupJob job = Jobs.create(m_dest, "BadFilter", m_temp.file("data/a.txt", "a"));
            // An opening parenthesis and bracket never closed, so this pattern cannot be compiled
            // and the run must fail before it copies.
            job.m_excludeFolderPattern.m_Expressions.Add("([unclosed");

            BackupException e = Assert.Throws<BackupException>(() => Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder));

            // The message names the list that held the bad pattern; the run ends FAILED, with no
            // BackupFinished update and the job no longer marked running.
            Assert.Contains("Folder Exclude", e.Message);
            Assert.Equal(0, m_recorder.count(CurrentOperation.BackupFinished));
            Assert.False(job.isRunning());
            Assert.Equal(BackupInfo.LastRunResult.FAILED, job.m_lastRunSuccess);
        }

        [Fact]
        public void Backup_IntoASourceFolder_IsRefused_ButIntoOneBesideItWithALongerName_Runs()
        {
            string data = Path.GetDirectoryName(m_temp.file("data/a.txt", "a"));
            // The destination equals the source folder, so the copy would land inside what is
            // being backed up, and the run throws.
            BackupJob inside = Jobs.create(data, "Inside", data);
            Assert.Throws<BackupException>(() => Jobs.run(inside, BackupInfo.BackupType.BACKUP, m_recorder));

            // data + "2" begins with the same characters as data but is a sibling folder, so the
            // check must compare whole folders and not a bare string prefix.
            BackupJob beside = Jobs.create(data + "2", "Beside", data);
            Jobs.run(beside, BackupInfo.BackupType.BACKUP, m_recorder);

            Assert.True(File.Exists(Jobs.backedUp(beside, Path.Combine(data, "a.txt"))));
        }

        [Fact]
        public void Backup_Synchronized_PrunesCopiesWhoseSourceIsGone()
        {
            string gone = m_temp.file("data/gone.txt", "g");
            string goneFolder = Path.GetDirectoryName(m_temp.file("data/old/o.txt", "o"));
            string data = Path.GetDirectoryName(m_temp.file("data/stays.txt", "s"));
            BackupJob job = Jobs.create(m_dest, "Sync", data);
            // A first plain run copies gone.txt, old/o.txt and stays.txt; then the sources of the
            // first two are removed.
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);
            File.Delete(gone);
            Directory.Delete(goneFolder, true);

            // Only with m_SynchronizeBackups set does a run remove copies whose source is gone:
            // two files (gone.txt and o.txt) are deleted and the old folder's copy is listed as
            // pruned.
            job.m_SynchronizeBackups = true;
            BackupInfo binfo = Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            Assert.False(File.Exists(Jobs.backedUp(job, gone)));
            Assert.False(Directory.Exists(Jobs.backedUp(job, goneFolder)));
            Assert.True(File.Exists(Jobs.backedUp(job, Path.Combine(data, "stays.txt"))));
            Assert.Equal(2, binfo.m_Statistics.m_fileStats.m_deleted);
            Assert.Contains(Jobs.backedUp(job, goneFolder), binfo.m_Statistics.m_dirsPruned);
        }

        [Fact]
        public void Backup_KeepsANewerCopyUnlessOverwritingNewerFiles()
        {
            string source = m_temp.file("data/a.txt", "source");
            BackupJob job = Jobs.create(m_dest, "Newer", source);
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);
            string copy = Jobs.backedUp(job, source);
            // The copy is changed and dated an hour ahead of now, so it is newer than its source.
            File.WriteAllText(copy, "edited in the backup");
            File.SetLastWriteTimeUtc(copy, DateTime.UtcNow.AddHours(1));

            // With m_OverwriteNewerFiles off, the newer copy is left alone; once the flag is set,
            // the source overwrites it.
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);
            Assert.Equal("edited in the backup", File.ReadAllText(copy));

            job.m_OverwriteNewerFiles = true;
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);
            Assert.Equal("source", File.ReadAllText(copy));
        }

        [Fact]
        public void Backup_ReportsAFileThatCannotBeWrittenAndGoesOn()
        {
            string blocked = Path.GetDirectoryName(m_temp.file("data/blocked/x.txt", "x"));
            m_temp.file("data/fine.txt", "f");
            string dataRoot = Path.GetDirectoryName(blocked);
            // The second item names a file that was never made, which gives one error. The file
            // placed where blocked's copy must go gives the other, since x.txt cannot go into a
            // folder that is a file.
            BackupJob job = Jobs.create(m_dest, "Errors", dataRoot, Path.Combine(m_temp.m_path, "missing.txt"));
            // A file where the backup needs the folder "blocked".
            Directory.CreateDirectory(Path.GetDirectoryName(Jobs.backedUp(job, blocked)));
            File.WriteAllText(Jobs.backedUp(job, blocked), "in the way");
            int reported = 0;
            // Counts only FileError updates that carry an exception.
            m_recorder.m_onUpdate = b =>
            {
                if (b.m_Statistics.m_operation == CurrentOperation.FileError && b.m_LastException != null)
                {
                    reported++;
                }
            };

            BackupInfo binfo = Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            // Both failures are reported and counted, fine.txt is still copied, and the run still
            // ends FINISHED: a file error does not end the run.
            Assert.Equal(2, reported);
            Assert.Equal(2, binfo.m_Statistics.m_fileStats.m_numErrors);
            Assert.True(File.Exists(Jobs.backedUp(job, Path.Combine(dataRoot, "fine.txt"))));
            Assert.Equal(BackupInfo.LastRunResult.FINISHED, job.m_lastRunSuccess);
        }

        [Fact]
        public void Stop_EndsARunningBackupEarlyAsAborted()
        {
            // Twenty files, so stopping after the first leaves most of the work undone.
            for (int i = 0; i < 20; i++)
            {
                m_temp.file("data/f" + i + ".txt", "x");
            }
            BackupJob job = Jobs.create(m_dest, "Stopped", Path.Combine(m_temp.m_path, "data"));
            // Declared before the lambda and assigned before startBackup, so the callback sees the
            // runner by the time any update arrives.
            BackupRestoreRunner runner = null;
            m_recorder.m_onUpdate = b =>
            {
                if (b.m_Statistics.m_operation == CurrentOperation.eOP_FILE_MOVE_COMPLETE)
                {
                    // Stops at the first completed copy; the test expects exactly one file copied.
                    runner.stopCurrentBackup();
                }
            };
            // The info and runner are built by hand rather than through Jobs.run so that the test
            // holds the runner it must stop; waitForJobToFinish then blocks until the run ends.
            BackupInfo binfo = new BackupInfo(job.m_BackupPathList, job.getFinalDestinationDir(), BackupInfo.BackupType.BACKUP, job, m_recorder.handler);
            runner = new BackupRestoreRunner(m_recorder.handler);

            runner.startBackup(binfo);
            runner.waitForJobToFinish();

            // A stopped run ends ABORTED and still sends one BackupFinished update.
            Assert.True(binfo.m_Statistics.m_backupWasStopped);
            Assert.Equal(1, binfo.m_Statistics.m_fileStats.m_copied);
            Assert.Equal(BackupInfo.LastRunResult.ABORTED, job.m_lastRunSuccess);
            Assert.Equal(1, m_recorder.count(CurrentOperation.BackupFinished));
        }

        [Fact]
        public void Pause_HoldsTheCopyingUntilResume()
        {
            for (int i = 0; i < 5; i++)
            {
                m_temp.file("data/f" + i + ".txt", "x");
            }
            BackupJob job = Jobs.create(m_dest, "Paused", Path.Combine(m_temp.m_path, "data"));
            BackupRestoreRunner runner = new BackupRestoreRunner(m_recorder.handler);
            ManualResetEvent paused = new ManualResetEvent(false);
            m_recorder.m_onUpdate = b =>
            {
                // Pauses once, right after the first copy completes; the eOP_PAUSING update then
                // releases the waiting test thread.
                if (b.m_Statistics.m_operation == CurrentOperation.eOP_FILE_MOVE_COMPLETE && b.m_Statistics.m_fileStats.m_copied == 1)
                {
                    runner.pauseResume();
                }
                if (b.m_Statistics.m_operation == CurrentOperation.eOP_PAUSING)
                {
                    paused.Set();
                }
            };
            BackupInfo binfo = new BackupInfo(job.m_BackupPathList, job.getFinalDestinationDir(), BackupInfo.BackupType.BACKUP, job, m_recorder.handler);

            runner.startBackup(binfo);
            // Waits up to five seconds for the pause, then 300 ms more so the worker can settle
            // before its state is read.
            Assert.True(paused.WaitOne(5000));
            Thread.Sleep(300);

            // While paused, the job shows Paused and the count stays at 1. The second pauseResume
            // call resumes, and the other four files bring the count to 5.
            Assert.Equal(BackupInfo.RunStatus.Paused, job.m_RunningStatus);
            Assert.Equal(1, binfo.m_Statistics.m_fileStats.m_copied);
            runner.pauseResume();
            runner.waitForJobToFinish();
            Assert.Equal(5, binfo.m_Statistics.m_fileStats.m_copied);
            Assert.Equal(BackupInfo.LastRunResult.FINISHED, job.m_lastRunSuccess);
        }

        [Fact]
        public void Restore_CopiesItemsInsideTheBackupBackToTheirPlaces()
        {
            string source = m_temp.file("data/docs/a.txt", "original");
            string docs = Path.GetDirectoryName(source);
            BackupJob job = Jobs.create(m_dest, "Restored", docs);
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);
            // The source folder is removed, so the restore has to recreate it.
            Directory.Delete(docs, true);
            // As the restore view hands it on: the job's backup folder, then the path inside it.
            job.m_RestorePathList.Add(new BackupItem(job.getFinalDestinationDir() + "\\" + docs.TrimStart('/').Replace('/', '\\'), true));

            // With a source folder such as /t/data/docs, the restore item is the backup folder
            // followed by \t\data\docs; the run copies a.txt back to its first place.
            BackupInfo binfo = Jobs.run(job, BackupInfo.BackupType.RESTORE, m_recorder);

            Assert.Equal("original", File.ReadAllText(source));
            Assert.Equal(1, binfo.m_Statistics.m_fileStats.m_copied);
        }

        [Fact]
        public void DeleteBackup_RemovesTheJobsBackedUpData()
        {
            string source = m_temp.file("data/a.txt", "a");
            BackupJob job = Jobs.create(m_dest, "Deleted", Path.GetDirectoryName(source));
            Jobs.run(job, BackupInfo.BackupType.BACKUP, m_recorder);

            BackupInfo binfo = Jobs.run(job, BackupInfo.BackupType.DELETE_BACKUP, m_recorder);

            // Jobs.backedUp with "/" gives the top of the job's backup. That whole folder goes
            // while the source file stays, and one deleted file is counted.
            Assert.False(Directory.Exists(Jobs.backedUp(job, "/")));
            Assert.True(File.Exists(source));
            Assert.Equal(1, binfo.m_Statistics.m_fileStats.m_deleted);
        }
    }
}
