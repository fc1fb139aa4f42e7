/*
 * One backup version of a task: an id, when it was taken, and the files it holds. Files are added
 * either one source at a time or as a ready-made list for a folder.
 */
using System;
using System.Collections.Generic;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份版本
    /// </summary>
    public class BackupInfo
    {
        public BackupInfo(string backupId, List<BackupFile> backupFiles, DateTime backupDateTime)
        {
            BackupId = backupId;
            // A null list becomes empty, so both AddBackup overloads can append without checks.
            BackupFiles = backupFiles ?? new List<BackupFile>();
            BackupDateTime = backupDateTime;
        }

        /// <summary>
        /// 版本号，即版本目录名
        /// </summary>
        public string BackupId { get; set; }

        public DateTime BackupDateTime { get; set; }

        public List<BackupFile> BackupFiles { get; set; }

        /// <summary>
        /// 添加文件源
        /// </summary>
        public void AddBackup(BackupSourceInfo source)
        {
            // Each call makes a new BackupFile with a new UUID, so adding one source twice gives
            // two entries.
            BackupFiles.Add(new BackupFile(source.SourcePath));
        }

        /// <summary>
        /// 添加文件夹下的文件
        /// </summary>
        public void AddBackup(List<BackupFile> files)
        {
            // Appends the given instances as they are, keeping their UUIDs; a null list throws
            // ArgumentNullException.
            BackupFiles.AddRange(files);
        }
    }
}
