/*
 * Holds the counters for one backup run: file and directory tallies, a count of files by extension
 * category, the current operation with its source and destination, and up to ten sample
 * directories that were created or pruned. collectStatistics is given each file, or null with the
 * current operation already set, and resetCounters clears most of this before a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using log4net;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace RollBackLib.src.core {
    [Serializable]
    public class BackupStatistics {
        /// <summary>
        /// One category of files; its regex is tested against a file's extension, and m_count and
        /// m_totalSize add up the matches.
        /// </summary>
        public class FileType {
            public long m_count = 0;
            public long m_totalSize = 0;
            public Regex m_filePattern = new Regex("");
            public bool m_matchUsingRegexp = true;
            public String m_name = "";
            public FileType() { }
            public FileType(String name, String regexp, bool matchUsingRegexp) { 
                // The pattern is unanchored and ignores case, so "(doc)" also matches ".DOCX", and
                // any extension containing one of the alternatives falls into this category.
                this.m_filePattern = new Regex(regexp, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                this.m_name = name;
                this.m_matchUsingRegexp = matchUsingRegexp;
            }
            public void reset() {
                m_count = 0; 
                m_totalSize = 0;
            }
        }

        public class FileTypeCount {
            public FileType m_images;
            public FileType m_videos;
            public FileType m_documents;
            public FileType m_zipFiles;
            public FileType m_audioFiles;
            public FileType m_exeFiles;
            public FileType m_others;
            public List<FileType> m_typeList = new List<FileType>();
            public FileTypeCount() {
                m_videos = new FileType("Videos", "(asf)|(divx)|(m2t)|(m2t.)|(mov)|(mp4)|(avi)|(divx)|(flv)|(mpeg.)|(mpg)|(ogg)|(ogm)|(ogv)|(ogx)|(vob)|(wmv)|(iso)", true); 
                m_documents = new FileType("Documents", "(doc)|(txt)|(xml)|(xls)|(pdf)|(htm)|(html)", true);
                m_images = new FileType("Images", "(jpg)|(jpeg)|(gif)|(bmp)|(png)|(tif)|(tiff)|(dib)", true);
                m_zipFiles = new FileType("ZipFiles", "(cab)|(zip)", true);
                m_audioFiles = new FileType("Audio", "(aac)|(ac3)|(wav)|(m4p)|(mp3)|(wma)|(au)|(m4a)|(rm)|(m3u)", true);
                m_exeFiles = new FileType("Binaries", "(exe)|(dll)|(db)|(ini)|(thm)|(ifo)", true);
                // Setting m_matchUsingRegexp to false keeps this entry out of regex matching;
                // collectStatistics adds to it when no other category matched.
                m_others = new FileType("Others", "", false);
                // This list order, not the order of construction, is the match order: an extension
                // is counted in the first category whose pattern matches, with Others last.
                m_typeList.Add(m_images);
                m_typeList.Add(m_videos);
                m_typeList.Add(m_documents);
                m_typeList.Add(m_zipFiles);
                m_typeList.Add(m_audioFiles);
                m_typeList.Add(m_exeFiles);
                m_typeList.Add(m_others);
            }
            public void reset() {
                foreach(FileType ft in m_typeList) {
                    ft.reset();
                }
            }
        }

        public class FileStats {
            public long m_deleted;
            public long m_copied;
            public long m_created;
            public long m_skipped;
            public long m_totalBytesScanned;
            public long m_totalBytesCopied;
            public long m_inProgress;
            public long m_currentSize;
            public long m_numErrors;

            /// <summary>
            /// Sets all nine counters to zero.
            /// </summary>
            public void Reset() {
                m_deleted = 0;
                m_copied = 0;
                m_created = 0;
                m_skipped = 0;
                m_totalBytesCopied = 0;
                m_totalBytesScanned = 0;
                m_currentSize = 0;
                m_inProgress = 0;
                m_numErrors = 0;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(BackupStatistics));
        public FileStats m_dirStats = new FileStats();
        public FileStats m_fileStats = new FileStats();
        public FileTypeCount m_typeCount = new FileTypeCount();
        public BackupInfo.BackupType m_BackupType { get; set; }
        public JobId m_Id;
        public CurrentOperation m_operation;
        public String m_operationMsg;
        public bool m_backupWasStopped;
        public bool m_earlyExitNotified;
        public int m_systemError;
        public String m_currentSource;
        public String m_currentDestination;
        public List<String> m_dirsCreated = new List<String>();
        public List<String> m_dirsPruned = new List<String>();
        public DateTime m_started;
        public DateTime m_stopped;
        public BackupInfo.LastRunResult m_lastRunSuccess;

        /// <summary>
        /// Leaves the type counts, start and stop times, last-run result, backup type and id as
        /// they are; m_typeCount has its own reset.
        /// </summary>
        public void resetCounters() {
            m_dirStats.Reset();
            m_operation = CurrentOperation.Finished;
            m_fileStats.Reset();
            m_operationMsg = "";
            m_backupWasStopped = false;
            m_earlyExitNotified = false;
            m_systemError = 0;
            m_currentSource = "";
            m_currentDestination = "";
            m_dirsCreated.Clear();
            m_dirsPruned.Clear();
        }
        internal void collectStatistics(System.IO.FileInfo file) {
            if (file != null) {
                bool found = false;
                foreach (FileType ft in m_typeCount.m_typeList) {
                    // file.Extension includes the dot, as in ".jpg", and is empty for a file
                    // without one; an empty extension matches no pattern and is counted under
                    // Others.
                    if (ft.m_matchUsingRegexp && ft.m_filePattern.IsMatch(file.Extension)) {
                            ft.m_count++;
                            ft.m_totalSize += file.Length;
                            found = true;
                            break;
                    }
                }
                if (!found) {
                    m_typeCount.m_others.m_count++;
                    m_typeCount.m_others.m_totalSize += file.Length;
                    log.Info("Other file type is <" + file.DirectoryName + "/" + file.Name + ">");
                }
            } else if(m_operation == CurrentOperation.CreatingDirectory) {
                // With a null file, the directory being created is taken from m_currentSource, and
                // only the first 10 are kept.
                if (m_dirsCreated.Count < 10 && this.m_currentSource != null) {
                    m_dirsCreated.Add(this.m_currentSource);
                }
            } else if (m_operation == CurrentOperation.PruningDirectoryItem) {
                // While pruning, m_currentDestination is recorded instead, with the same cap of
                // 10.
                if (m_dirsPruned.Count < 10 && this.m_currentDestination != null) {
                    m_dirsPruned.Add(this.m_currentDestination);
                }
            }
        }
    }
}
