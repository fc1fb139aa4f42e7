/*
 * Backs up, restores and deletes versioned copies of a task's files under
 * BackupConst.BackupRootPath/taskId/versionFolder. A backup loads the task from ConfigCacheService
 * and expands its sources into a file list. It copies each file into a new version folder, writes
 * task.checksum with per-file MD5 hashes, then records the version on the task and saves it
 * through the cache. A restore checks that checksum file before copying files back to their source
 * paths. Backup and restore run under one lock, report progress as 0, then 5 to 99, then 100, and
 * append status lines to text logs in the backup root.
 */
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalteRix.Shared.Extensions;
using RalteRix.Shared.Helpers;

namespace GARTELIX.ConfigModule.Services
{
   /// <summary>
   /// 备份执行服务
   /// <remarks>
   /// <para>
   /// 独立执行模块：<para>负责备份功能的核心执行逻辑</para>
   /// </para>
   /// <para>
   /// 与业务模块解耦：<para>可以单独调用、独立测试</para>
   /// </para>
   /// <para>
   /// 复用备份核心算法：<para>这部分代码可复用到任何WPF备份工具中</para>
   /// </para>
   /// <para>
   /// 包含所有备份相关逻辑：<para>备份、还原、版本管理、统计等</para>
   /// </para>
   /// <para>
   /// 不涉及UI和具体业务逻辑：<para>只关注执行本身</para>
   /// </para>
   /// </remarks>
   /// </summary>
    public class BackupExecuteService : IDisposable
    {
        private readonly ConfigCacheService _configCacheService;
        private readonly ReaderWriterLockSlim _executeLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Backup and restore both run inside a lock on this object, so on one instance a backup
        /// and a restore never touch version folders at the same time.
        /// </summary>
        private readonly object _taskLock = new object();
        /// <summary>
        /// MinProc is reported once the version folder exists. 99 leaves 100 for after the
        /// checksum is written and the task is saved.
        /// </summary>
        private readonly int MinProc = 5;
        private readonly int MaxProc = 99;
        /// <summary>
        /// Set by Dispose(bool) so that a second call returns at once.
        /// </summary>
        private bool _disposed;


        public BackupExecuteService(ConfigCacheService configCacheService)
        {
            // A null cache service fails here, because every operation below reads and saves tasks
            // through it.
            _configCacheService = configCacheService ?? throw new ArgumentNullException(nameof(configCacheService), "配置缓存服务不能为空");
        }

        /// <summary>
        /// 执行全量任务备份
        /// </summary>
        public async Task ExecuteFullBackupAsync(Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            // Only tasks that are enabled and pass IsTaskValid are passed on. If none qualify,
            // ExecuteBackupsAsync throws instead of reporting success.
            List<string> validTasks = _configCacheService.GetAllTasks()
                .Where(t => t.IsEnabled && t.IsTaskValid())
                .Select(x => x.TaskId).ToList();
            await ExecuteBackupsAsync(validTasks, progressCallback, cancellationToken);
        }

        /// <summary>
        /// 从配置管理接收，执行无返回值任务
        /// </summary>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public async Task ExecuteBackupsAsync(List<string> validTasks, Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            // When IsNullOrZero holds for the list, nothing runs and no progress is reported
            // before the exception.
            if (validTasks.IsNullOrZero())
            {
                throw new BackupExecuteException("无有效备份任务（启用且配置合法）")
                {
                    ExecuteType = "Backup"
                };
            }

            progressCallback?.Invoke(0);
            int totalTasks = validTasks.Count;
            int completedTasks = 0;

            // Tasks run one after another. Each ExecuteBackupAsync call holds the task lock for
            // its whole run, so the next task starts only after the previous one has finished or
            // thrown.
            foreach (string taskId in validTasks) 
            {
                // Cancellation is checked between tasks, so versions that are already finished
                // stay saved.
                cancellationToken.ThrowIfCancellationRequested();
                await ExecuteBackupAsync(taskId, p =>
                {
                    // Maps a task's 0 to 100 progress into its share of the whole run. For
                    // example, with 4 tasks, 1 completed and the current one at 50, the result is
                    // (1*100 + 50) / 4 = 37.
                    int overallProgress = (completedTasks * 100 + p) / totalTasks;
                    progressCallback?.Invoke(overallProgress);
                }, cancellationToken);
                // The lambda captures this variable, so progress from the next task is offset by
                // the updated count.
                completedTasks++;
            }
            progressCallback?.Invoke(100);
        }

        /// <summary>
        /// 从配置管理接收，实际执行备份操作
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        /// <exception cref="BackupExecuteException"></exception>
        public async Task<string> ExecuteBackupAsync(string taskId, Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            // Progress is reset to 0 for this task before any validation. A task that fails
            // validation therefore leaves the callback at 0 and never reports -1.
            progressCallback?.Invoke(0);
            string backupRootDir = string.Empty;
            // The backup body has no await, so the whole backup runs synchronously on the caller's
            // thread while holding the lock, and the returned task is already complete.
            lock (_taskLock)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The returned value is the version folder path that was created. Validation
                // exceptions thrown inside propagate without being logged.
                return ExecuteBackupInternal(taskId, ref backupRootDir,progressCallback, cancellationToken);
            }
        }

        /// <summary>
        /// 从私有方法执行备份
        /// </summary>
        private string ExecuteBackupInternal(string taskId, ref string backupRootDir, Action<int> progressCallback, CancellationToken cancellationToken)
        {
            // 1. 校验任务合法性
            BackupTask backupTask = _configCacheService.GetTaskById(taskId);
            // These three checks run before the try block. Their exceptions therefore skip the
            // cleanup, logging and -1 progress done in the catch blocks below.
            if (backupTask == null)
            {
                throw new BackupExecuteException("任务不存在")
                {
                    ExecuteType = "Backup"
                };
            }
            if (!backupTask.IsEnabled)
            {
                throw new BackupExecuteException("任务已禁用，无法备份")
                {
                    ExecuteType = "Backup"
                };
            }
            if (!backupTask.IsTaskValid())
            {
                throw new BackupExecuteException("任务配置无效（文件列表为空或路径非法）")
                {
                    ExecuteType = "Backup"
                };
            }
            try
            {
                // 2. 创建版本目录（路径：BackupRootPath/任务名/时间戳/）
                DateTime nowTime = DateTime.Now;
                // Gives 14 digits of date and time followed by 5 digits of second fractions, so
                // folder names sort in time order as strings.
                string nowTimeDirName = nowTime.ToString("yyyyMMddHHmmssfffff");
                backupRootDir = Path.Combine(BackupConst.BackupRootPath,
                    backupTask.TaskId,
                    nowTimeDirName);
                FileHelper.CreateDirectory(backupRootDir);

                // 3. 生成备份并开始执行备份
                progressCallback?.Invoke(MinProc);
                // The folder name is the first argument here. Restore and delete find the folder
                // again through BackupId, so the two must stay equal.
                BackupInfo versionInfo = new BackupInfo(nowTimeDirName,null, nowTime);
                foreach (var source in backupTask.SourceInfos) // 开始复制必要信息
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // An invalid source is logged and skipped. It does not fail the backup.
                    if (!source.IsPathValid()) // 逐个排除不合法任务
                    {
                        LogBackupResult(taskId, backupRootDir, $"文件[{source.SourcePath}]无效，跳过");
                    }

                    else if (source.SourceType == BackupSourceType.File) // 文件直接复制
                    {
                        versionInfo.AddBackup(source); // 添加到备份
                    }
                    else if (source.SourceType == BackupSourceType.Directory) // 获取整个目录
                    {
                        List<BackupFile> filesToBackup = new List<BackupFile>();
                        // Depth 3 gathers files in the directory itself and in up to three levels
                        // of subdirectories below it.
                        GetBackupFile(source.GetFullSourcePath(),3, cancellationToken, ref filesToBackup);
                        versionInfo.AddBackup(filesToBackup); // 添加到备份
                    }
                }
                // This count includes entries that fail IsFilePathValid. Skipped entries still
                // advance progress, so the last file always reaches MaxProc.
                int totalFiles = versionInfo.BackupFiles.Count;
                int processedFiles = 0;

                foreach (var backfile in versionInfo.BackupFiles)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!backfile.IsFilePathValid()) // 逐个排除不合法任务
                    {
                        LogBackupResult(taskId, backupRootDir, $"文件[{backfile.SourcePath}]无效，跳过");
                        processedFiles++;
                        UpdateProgress(processedFiles, totalFiles, MinProc, MaxProc, progressCallback);
                        continue;
                    }

                    // Each file is stored in the version folder under its BackupFileName. Restore
                    // and checksum verification rebuild the same path.
                    string backFileFullPath = Path.Combine(backupRootDir, backfile.BackupFileName);

                    // 直接复制备份，这个方法就是文件夹不存在创建文件夹再复制
                    FileHelper.TryCopy(backfile.GetFullSourcePath(), backFileFullPath, true);

                    processedFiles++;
                    UpdateProgress(processedFiles, totalFiles, MinProc, MaxProc, progressCallback);
                }

                // Only files that exist in the version folder are written to the checksum. Entries
                // that were not copied are therefore left out and are not checked on restore.
                GenerateTaskChecksumFile(backupRootDir, backupTask, versionInfo); // 完成复制后生成校验文件，放到这里，确保所有信息全部更新完毕

                // The task and the saved configuration change only after the files and checksum
                // are in place. A failure earlier removes the folder and leaves the configuration
                // untouched.
                backupTask.AddBackupVersion(versionInfo); // 缓存中添加备份

                _configCacheService.UpdateTask(backupTask); // 保存配置文件

                progressCallback?.Invoke(100);

                LogBackupResult(taskId, backupRootDir, "备份成功");

                return backupRootDir;
            }
            catch (OperationCanceledException) // 备份取消，此代码块处理不是异常是取消
            {
                // A value of -2 tells the caller the backup was cancelled. The partly filled
                // version folder is not deleted on this path.
                progressCallback?.Invoke(-2);
                LogBackupResult(taskId, backupRootDir, "备份被取消");
                throw;
            }
            catch (Exception ex) // 出现异常，备份失败
            {
                // 失败则删除备份目录
                if (FileHelper.DirectoryExists(backupRootDir))
                    FileHelper.DeleteDirectory(backupRootDir, true);

                // Logging happens after the folder is removed. The path in the log line may
                // therefore no longer exist.
                LogBackupResult(taskId, backupRootDir, $"备份失败：{ex.Message}");
                // A value of -1 tells the caller the backup failed. The original exception is kept
                // as InnerException.
                progressCallback?.Invoke(-1);
                throw new BackupExecuteException($"任务[{taskId}]备份失败：{ex.Message}", ex)
                {
                    ExecuteType = "Backup"
                };
            }
        }

        //存储目录下文件的递归方法
        private void GetBackupFile(string dirPath, int deep, CancellationToken cancellationToken, ref List<BackupFile> backupFiles)
        {
            // Checked on every call, so cancellation stops a long directory walk between folders.
            cancellationToken.ThrowIfCancellationRequested();
            // A path that is not an existing directory adds no files and raises no error.
            if (Directory.Exists(dirPath))
            {
                //判断是否存在文件
                var files = Directory.GetFiles(dirPath);
                if (files.Length>0)
                {
                    foreach (var fileName in files)
                    {
                        backupFiles.Add(new BackupFile(fileName));
                    }
                }
                //判断是否存在文件夹
                if (deep==0)
                {
                    // When depth reaches 0, files at this level are still added, but subfolders
                    // are not searched.
                    return;
                }
                var dir = Directory.GetDirectories(dirPath);
                foreach (var dirName in dir)
                {
                    // The same list is filled at every level, so files appear in depth-first
                    // directory order.
                    GetBackupFile(dirName, deep - 1, cancellationToken, ref backupFiles);
                }
            }
        }

        /// <summary>
        /// 还原备份
        /// </summary>
        /// <exception cref="BackupExecuteException">还原失败时抛出</exception>
        public async Task RestoreBackupAsync(string taskId,BackupInfo backupVersion, Action<int> progressCallback = null, CancellationToken cancellationToken = default)
        {
            // A blank ID fails before the lock is taken and before any progress is reported.
            if (string.IsNullOrWhiteSpace(taskId))
            {
                throw new ArgumentNullException(nameof(taskId), "任务ID不能为空");
            }

            if (backupVersion == null)
            {
                throw new ArgumentNullException(nameof(backupVersion), "任务备份信息不能为空");
            }
            // Progress starts at 0 here. Restore never reports -1 or -2. Failure and cancellation
            // show up only as exceptions.
            progressCallback?.Invoke(0);
            lock (_taskLock)
            {
                cancellationToken.ThrowIfCancellationRequested();
                RestoreBackupInternal(taskId, backupVersion, progressCallback, cancellationToken);
            } 
        }

        /// <summary>
        /// 还原备份
        /// </summary>
        /// <exception cref="BackupExecuteException">还原失败时抛出</exception>
        private void RestoreBackupInternal(string taskId, BackupInfo backupVersion, Action<int> progressCallback, CancellationToken cancellationToken)
        {
            // The task must still exist, but the files restored come from the BackupInfo passed
            // in, not from the task's stored list.
            if (_configCacheService.GetTaskById(taskId) == null)
            {
                throw new BackupExecuteException($"任务[{taskId}]不存在")
                {
                    ExecuteType = "Restore"
                };
            }
            // 获取路径判断目录是否存在
            string backupDir = PathHelper.Combine(
                    BackupConst.BackupRootPath,
                    taskId,
                    backupVersion.BackupId
                );
            // The folder is rebuilt from BackupId. A version whose folder was deleted fails here
            // before any file is touched.
            if (!FileHelper.DirectoryExists(backupDir))
            {
                throw new BackupExecuteException($"备份版本[{backupVersion.BackupId}]不存在")
                {
                    ExecuteType = "Restore"
                };
            }
            // 校验校验文件完整性
            if (!VerifyTaskChecksumFile(backupDir, backupVersion))
            {
                throw new BackupExecuteException($"备份版本[{backupVersion.BackupId}]已损坏，校验失败")
                {
                    ExecuteType = "Restore"
                };
            }
            progressCallback?.Invoke(MinProc);

            try
            {
                int totalFiles = backupVersion.BackupFiles.Count;
                int processedFiles = 0;

                foreach (var file in backupVersion.BackupFiles)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string backupFile = PathHelper.Combine(backupDir, file.BackupFileName);
                    // Files return to their original source location and overwrite whatever is
                    // there now.
                    string targetPath = file.GetFullSourcePath();

                    // A file missing from the backup is logged and skipped. It still counts toward
                    // progress.
                    if (!FileHelper.Exists(backupFile))
                    {
                        LogRestoreResult(taskId, backupDir, $"文件[{file.SourcePath}]备份不存在，跳过");
                        processedFiles++;
                        UpdateProgress(processedFiles, totalFiles, MinProc, MaxProc, progressCallback);
                        continue;
                    }
                    FileHelper.TryCopy(backupFile, targetPath, true);

                    processedFiles++;
                    UpdateProgress(processedFiles, totalFiles, MinProc, MaxProc, progressCallback);
                }

                progressCallback?.Invoke(100);
                LogRestoreResult(taskId, backupDir, "还原成功");
            }
            catch (OperationCanceledException)
            {
                LogRestoreResult(taskId, backupDir, "还原被取消");
                throw;
            }
            catch (Exception ex)
            {
                // Files restored before the failure stay in place. Nothing is rolled back.
                LogRestoreResult(taskId, backupDir, $"还原失败：{ex.Message}");
                throw new BackupExecuteException($"任务[{taskId}]还原失败：{ex.Message}", ex)
                {
                    ExecuteType = "Restore"
                };
            }
        }

        /// <summary>
        /// 生成任务级校验文件（包含任意备份文件数量与备份时间点）
        /// </summary>
        /// <param name="backupDir">任务备份目录</param>
        /// <param name="backupTask">完整BackupTask对象</param>
        /// <param name="backupVersion">备份版本BackupInfo对象</param>
        private void GenerateTaskChecksumFile(string backupDir, BackupTask backupTask, BackupInfo backupVersion)
        {
            // 校验文件存储路径：任务备份目录/task.checksum
            string checksumPath = PathHelper.Combine(backupDir, "task.checksum");

            // 使用StringBuilder高效拼接校验文件内容（包含任务信息+所有文件的MD5）
            StringBuilder checksumContent = new StringBuilder();
            // 写入任务基本信息（校验备份任务是否匹配）
            checksumContent.AppendLine($"TaskId:{backupTask.TaskId}"); 
            // The header lines are written for reading only. Verification skips everything up to
            // the marker line.
            checksumContent.AppendLine($"TaskName:{backupTask.TaskName}");
            // This time is read at checksum time, so it can differ from the version folder's
            // timestamp.
            checksumContent.AppendLine($"BackupTime:{DateTime.Now:yyyy-MM-dd HH:mm:ss}"); // 备份时间（补充备份时间点）

            // 写入所有备份文件的校验信息（UUID+备份文件名+MD5）
            checksumContent.AppendLine("---FileChecksums---");
            foreach (var file in backupVersion.BackupFiles)
            {
                string backupFilePath = PathHelper.Combine(backupDir, file.BackupFileName);

                // 确保文件存在再计算MD5（避免复制失败的文件）
                if (FileHelper.Exists(backupFilePath))
                {
                    // Each line is UUID|BackupFileName|MD5. Verification splits on the bar and
                    // requires exactly three parts.
                    string fileMd5 = FileHelper.GetMd5Hash(backupFilePath);
                    // 文件校验信息格式：文件UUID|备份文件名|文件MD5（竖线分隔，避免和文件名冲突）
                    checksumContent.AppendLine($"{file.UUID}|{file.BackupFileName}|{fileMd5}");
                }
            }

            // 写入文件校验文件
            FileHelper.WriteAllText(checksumPath, checksumContent.ToString());
        }

        /// <summary>
        /// 校验任务级文件完整性（通过校验文件比对备份文件MD5）
        /// </summary>
        /// <param name="backupDir">任务备份目录</param>
        /// <param name="backupVersion">备份版本BackupInfo对象</param>
        /// <returns>完整返回true，损坏返回false</returns>
        private bool VerifyTaskChecksumFile(string backupDir, BackupInfo backupVersion)
        {
            // 校验文件路径：任务备份目录/task.checksum
            string checksumPath = PathHelper.Combine(backupDir, "task.checksum");

            // A version without task.checksum counts as damaged, so it cannot be restored.
            if (!FileHelper.Exists(checksumPath))
            {
                return false;
            }

            // 读取校验文件内容（跳过任务信息，只处理文件校验行）
            var checksumLines = File.ReadAllLines(checksumPath).ToList();
            // Skips every line before the marker and then the marker itself. If the marker is
            // absent, no line is checked and the method returns true.
            var fileChecksumLines = checksumLines.SkipWhile(l => !l.StartsWith("---FileChecksums---")).Skip(1);

            // 逐文件校验
            foreach (var checksumLine in fileChecksumLines)
            {
                // Blank lines, such as the trailing newline, are ignored rather than treated as
                // malformed.
                if (string.IsNullOrWhiteSpace(checksumLine))
                {
                    continue;
                }
                // 解析校验行：UUID|文件名|MD5
                string[] parts = checksumLine.Split('|');
                // A file name that contains a vertical bar splits into more than three parts. The
                // version then fails verification.
                if (parts.Length != 3)
                {
                    return false;
                }
                string backFileUUID = parts[0];
                string backFileName = parts[1];
                string expectedMd5 = parts[2];

                // 2. 校验备份文件是否存在
                if (backupVersion.BackupFiles.FirstOrDefault(f => f.UUID == backFileUUID) == null)
                {
                    return false;
                }
                string backupFilePath = PathHelper.Combine(backupDir, backFileName);
                if (!FileHelper.Exists(backupFilePath))
                {
                    return false;
                }
                // An expected value starting with DIR: is compared against a hash of the whole
                // directory. Any other value is compared against the single file's hash.
                string actualMd5 = expectedMd5.StartsWith("DIR:") ? GetDirectoryMd5(backupFilePath) : GetFileMd5(backupFilePath);
                // The comparison is an exact, case-sensitive string match against lowercase hex
                // without dashes.
                if (actualMd5 != expectedMd5.Replace("DIR:", ""))
                {
                    return false;
                }
            }
            return true;
        }
        private string GetFileMd5(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    var hash = md5.ComputeHash(stream);
                    // Turns the 16-byte hash into 32 lowercase hex characters, because
                    // BitConverter's dashes are removed.
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }
        private string GetDirectoryMd5(string dirPath)
        {
            // Files from all subfolders are sorted by full path, so the same folder content always
            // gives the same combined string.
            var allFiles = Directory.GetFiles(dirPath, "*.*", SearchOption.AllDirectories)
                                    .OrderBy(f => f); // 按文件名排序确保一致性
            var md5Builder = new StringBuilder();
            foreach (var file in allFiles)
            {
                // The per-file hex strings are joined in order, and that text is hashed again.
                // Renaming a file can change the sort order and therefore the result.
                md5Builder.Append(GetFileMd5(file));
            }
            using (var md5 = MD5.Create())
            {
                var combinedBytes = Encoding.UTF8.GetBytes(md5Builder.ToString());
                var hash = md5.ComputeHash(combinedBytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
        /// <summary>
        /// 更新进度值
        /// </summary>
        private void UpdateProgress(int processed, int total, int min, int max, Action<int> callback)
        {
            // With no files, nothing is reported here. Progress then jumps from MinProc straight
            // to 100.
            if (total == 0 || callback == null)
                return;

            int range = max - min;
            // For example, 3 of 10 files with min 5 and max 99 gives 5 + (int)(0.3 * 94) = 5 + 28
            // = 33.
            int progress = min + (int)((double)processed / total * range);
            // Clamped so the value never exceeds max. 100 is reported only by the caller once its
            // work is complete.
            callback(progress > max ? max : progress);
        }

        /// <summary>
        /// 执行开始删除某任务下全部备份文件（删除任务时使用）
        /// </summary>
        /// <returns>删除失败数量</returns>
        /// <exception cref="BackupExecuteException">执行失败时抛出</exception>
        public int DeleteBackupFiles(string taskId)
        {
            // This overload deletes every version, the task's folder and the task itself. It
            // returns a count of failures rather than throwing for them.
            BackupTask backTask = _configCacheService.GetTaskById(taskId);
            if (backTask == null)
            {
                throw new BackupExecuteException($"任务[{taskId}]不存在")
                {
                    ExecuteType = "删除备份文件"
                };
            }
            int errorNum = 0;
            try
            {
                // 逐个删除版本，删除后版本会从任务中移除
                while (backTask.Backups.Count > 0)
                {
                    // Each call removes Backups[0] from the task, which is what lets this loop
                    // end. A throw from that call, such as a missing version folder, leaves the
                    // loop through the catch.
                    errorNum += DeleteBackupFiles(taskId, backTask.Backups[0]);
                }
                string backupTaskDir = PathHelper.Combine(
                    BackupConst.BackupRootPath,
                    taskId
                );
                // 删除整个任务目录（包含所有版本）
                if (Directory.Exists(backupTaskDir))
                {
                    // Removes whatever is left, including checksum files and version folders that
                    // the per-file deletes do not touch.
                    Directory.Delete(backupTaskDir, true);
                }
            }
            catch (Exception)
            {
                // Any exception in the loop or the folder delete adds one to the count and stops
                // the remaining steps.
                errorNum++;
            }
            // The task is removed from the cache even when some deletions failed.
            _configCacheService.DeleteTask(taskId);
            return errorNum;
        }
        /// <summary>
        /// 执行删除单个备份文件（主要用于删除时使用）
        /// </summary>
        /// <returns>剩余备份文件数量</returns>
        public int DeleteBackupFiles(string taskId, BackupInfo backInfo)
        {
            // This overload deletes one version's files, removes that version from the task, saves
            // the task, and returns how many files could not be deleted.
            BackupTask backTask = _configCacheService.GetTaskById(taskId);
            if (backTask == null)
            {
                throw new BackupExecuteException($"任务[{taskId}]不存在")
                {
                    ExecuteType = "Restore"
                };
            }
            string backupDir = PathHelper.Combine(
                    BackupConst.BackupRootPath,
                    taskId,
                    backInfo.BackupId
                );
            if (!FileHelper.DirectoryExists(backupDir))
            {
                throw new BackupExecuteException($"备份版本[{backInfo.BackupId}]不存在")
                {
                    ExecuteType = "Restore"
                };
            }
            // Starts at the file count and goes down by one per successful delete. For example, 5
            // files with one failing delete return 1.
            int errorNum = backInfo.BackupFiles.Count;
            foreach (var backfile in backInfo.BackupFiles)
            {
                try
                {
                    // Only the listed backup files are deleted. task.checksum and the version
                    // folder itself stay on disk.
                    FileHelper.Delete(PathHelper.Combine(backupDir, backfile.BackupFileName));
                    errorNum--;
                }
                catch (Exception)
                {
                    //nothing
                }
            }
            // The version is dropped from the task even if some files could not be deleted.
            backTask.RemoveBackupVersion(backInfo);
            _configCacheService.UpdateTask(backTask);
            return errorNum;
        }

        #region 辅助方法
        /// <summary>
        /// 备份日志（本地文件）
        /// </summary>
        private void LogBackupResult(string taskId, string backupDir,string status)
        {
            // Both logs share this format: a timestamp with ten-thousandths of a second, the task
            // ID, the folder path, and the status text.
            WriteLog("BackupLogs.txt", $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff}][{taskId}]，目录[{backupDir}]，状态：{status}");
        }

        /// <summary>
        /// 还原日志
        /// </summary>
        private void LogRestoreResult(string taskId, string backupDir, string status)
        {
            WriteLog("RestoreLogs.txt", $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff}][{taskId}]，目录[{backupDir}]，状态：{status}");
        }

        /// <summary>
        /// 写入日志文件
        /// </summary>
        private void WriteLog(string fileName, string content)
        {
            string logPath = PathHelper.Combine(
                BackupConst.BackupRootPath,
                fileName
            );
            // Appends one line, creating the log file if needed. It throws if BackupRootPath does
            // not exist.
            File.AppendAllText(logPath, content + Environment.NewLine);
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            // Called by Dispose, so the finalizer does not run again for an object that has
            // already been cleaned up.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                // Managed resources are released only when called from Dispose, not from the
                // finalizer.
                _executeLock?.Dispose();
            }
            _disposed = true;
        }
        ~BackupExecuteService()
        {
            // From the finalizer, only the disposed flag is set.
            Dispose(false);
        }

    }
}
