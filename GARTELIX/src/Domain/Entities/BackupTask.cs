/*
 * A backup task: its name, its sources, whether it is enabled, and the versions taken so far. A
 * new task gets a GUID id, and the constructor turns a null source list into an empty one, so
 * IsTaskValid can always enumerate it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份任务
    /// </summary>
    public class BackupTask
    {
        public BackupTask(string taskName, bool isEnabled, List<BackupSourceInfo> sourceInfos)
        {
            TaskName = taskName;
            IsEnabled = isEnabled;
            SourceInfos = sourceInfos ?? new List<BackupSourceInfo>();
        }

        /// <summary>
        /// 任务标识，也是任务备份目录名
        /// </summary>
        public string TaskId { get; set; } = Guid.NewGuid().ToString();

        public string TaskName { get; set; }

        public bool IsEnabled { get; set; }

        public List<BackupSourceInfo> SourceInfos { get; set; }

        /// <summary>
        /// 备份版本
        /// </summary>
        public List<BackupInfo> Backups { get; set; } = new List<BackupInfo>();

        /// <summary>
        /// 至少有一个路径有效的备份源
        /// </summary>
        public bool IsTaskValid()
        {
            // False for a task with no sources; otherwise it checks sources in order and stops at
            // the first whose path exists as the right kind.
            return SourceInfos.Any(x => x.IsPathValid());
        }

        public void AddBackupVersion(BackupInfo backupInfo)
        {
            Backups.Add(backupInfo);
        }

        public void RemoveBackupVersion(BackupInfo backupInfo)
        {
            // Removes by reference, since BackupInfo does not override Equals: the same instance
            // must be passed, and an equal-looking copy is not removed.
            Backups.Remove(backupInfo);
        }
    }
}
