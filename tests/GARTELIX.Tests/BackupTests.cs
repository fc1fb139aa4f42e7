/*
 * Exercises backup and restore end to end on real files. A cache of tasks feeds an execute service
 * that copies sources into versioned folders under the shared backup root, records the versions
 * back into the tasks and restores from them. The two view models that create tasks are tested as
 * well. Each test gets its own temp folder for source files, and the constructor wipes the backup
 * root first, so versions from earlier tests never show up in counts. Tasks are read back through
 * fresh cache instances to check what was stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARTELIX.ConfigModule.Services;
using GARTELIX.ConfigModule.ViewModels;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using LayUI.Wpf.Enum;
using LayUI.Wpf.Global;
using Xunit;

// All tests share the backup root (BackupConst.BackupRootPath).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARTELIX.Tests
{
    public class BackupTests : IDisposable
    {
        /// <summary>
        /// Per-test source folder, deleted again in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "GARTELIX.Tests", Guid.NewGuid().ToString("N"));
        private readonly ConfigCacheService _cache;
        private readonly BackupExecuteService _service;

        public BackupTests()
        {
            // Starting from an empty root keeps version counts and folder checks independent of
            // earlier tests.
            if (Directory.Exists(BackupConst.BackupRootPath))
                Directory.Delete(BackupConst.BackupRootPath, true);
            Directory.CreateDirectory(_dir);
            // The service and the view models below share this one cache instance, so tasks added
            // here are the ones they see.
            _cache = new ConfigCacheService();
            _service = new BackupExecuteService(_cache);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The source type is decided per path when the task is built: existing folders become
        /// Directory, and everything else, including missing paths, becomes File.
        /// </summary>
        private BackupTask AddTask(bool isEnabled, params string[] files)
        {
            var task = new BackupTask("任务", isEnabled, files.Select(x => new BackupSourceInfo(x,
                (int)(Directory.Exists(x) ? BackupSourceType.Directory : BackupSourceType.File))).ToList());
            // Registering the task in the cache matters because the service looks tasks up by id.
            _cache.AddTask(task);
            return task;
        }

        [Fact]
        public async Task Backup_CopiesFilesAndFolderWithChecksum_SkipsMissingSource()
        {
            string file = WriteFile("a.txt", "A");
            WriteFile("folder/b.txt", "B");
            WriteFile("folder/sub/c.txt", "C");
            // Three sources: a file, a folder with a nested subfolder, and a path that does not
            // exist.
            var task = AddTask(true, file, Path.Combine(_dir, "folder"), Path.Combine(_dir, "missing.txt"));

            // Returns the folder the new version was written to.
            string versionDir = await _service.ExecuteBackupAsync(task.TaskId);

            var version = Assert.Single(_cache.GetTaskById(task.TaskId).Backups);
            // a.txt, b.txt and the nested c.txt give three files; the missing source adds none and
            // does not fail the run.
            Assert.Equal(3, version.BackupFiles.Count);
            Assert.All(version.BackupFiles, x => Assert.True(File.Exists(Path.Combine(versionDir, x.BackupFileName))));
            // task.checksum in the version folder lists the UUID of every backed-up file.
            string checksum = File.ReadAllText(Path.Combine(versionDir, "task.checksum"));
            Assert.All(version.BackupFiles, x => Assert.Contains(x.UUID, checksum));
        }

        [Fact]
        public async Task Restore_BringsBackChangedFile_RefusesTamperedBackup()
        {
            string file = WriteFile("a.txt", "original");
            var task = AddTask(true, file);
            string versionDir = await _service.ExecuteBackupAsync(task.TaskId);
            // The source is changed after the backup so the restore has something to undo.
            File.WriteAllText(file, "changed");

            await _service.RestoreBackupAsync(task.TaskId, task.Backups[0]);
            Assert.Equal("original", File.ReadAllText(file));

            // Overwriting the stored copy makes the next restore of this version throw instead of
            // writing it back.
            File.WriteAllText(Path.Combine(versionDir, task.Backups[0].BackupFiles[0].BackupFileName), "tampered");
            await Assert.ThrowsAsync<BackupExecuteException>(() => _service.RestoreBackupAsync(task.TaskId, task.Backups[0]));
        }

        [Fact]
        public async Task Backups_ReportOverallProgress_RefuseEmptyList_FullBackupLeavesOutDisabled()
        {
            var first = AddTask(true, WriteFile("a.txt", "A"));
            var second = AddTask(true, WriteFile("b.txt", "B"));
            var disabled = AddTask(false, WriteFile("c.txt", "C"));
            var progress = new List<int>();

            // Progress is reported for the batch as a whole, as percentages passed to the
            // callback.
            await _service.ExecuteBackupsAsync(new List<string> { first.TaskId, second.TaskId }, progress.Add);

            Assert.Equal(100, progress.Last());
            // Comparing with a sorted copy checks that the reported values never go down.
            Assert.Equal(progress.OrderBy(x => x), progress);
            Assert.Single(second.Backups);
            // An empty task list is rejected with an exception rather than treated as done.
            await Assert.ThrowsAsync<BackupExecuteException>(() => _service.ExecuteBackupsAsync(new List<string>()));

            // A full backup covers the enabled tasks only: first now has two versions, while the
            // disabled task still has none.
            await _service.ExecuteFullBackupAsync();
            Assert.Equal(2, first.Backups.Count);
            Assert.Empty(disabled.Backups);
        }

        [Fact]
        public async Task DeleteBackupFiles_RemovesTaskWithItsBackups()
        {
            var task = AddTask(true, WriteFile("a.txt", "A"));
            await _service.ExecuteBackupAsync(task.TaskId);
            await _service.ExecuteBackupAsync(task.TaskId);

            // The test expects 0 from a delete that succeeds.
            Assert.Equal(0, _service.DeleteBackupFiles(task.TaskId));

            // The task's folder under the backup root goes away with all its versions.
            Assert.False(Directory.Exists(Path.Combine(BackupConst.BackupRootPath, task.TaskId)));
            // A fresh cache no longer finds the task, so the removal was stored and not only kept
            // in memory.
            Assert.Null(new ConfigCacheService().GetTaskById(task.TaskId));
        }

        [Fact]
        public async Task ReloadedStore_RestoresBackup()
        {
            string file = WriteFile("folder/a.txt", "original");
            var task = AddTask(true, Path.Combine(_dir, "folder"));
            await _service.ExecuteBackupAsync(task.TaskId);
            File.WriteAllText(file, "changed");

            // A new cache reads the stored tasks back, as after a restart.
            var reloaded = new ConfigCacheService();
            var reloadedTask = reloaded.GetTaskById(task.TaskId);
            Assert.Equal(BackupSourceType.Directory, reloadedTask.SourceInfos[0].SourceType);
            // A service built on the reloaded cache restores from the reloaded version record
            // alone.
            await new BackupExecuteService(reloaded).RestoreBackupAsync(task.TaskId, reloadedTask.Backups[0]);

            Assert.Equal("original", File.ReadAllText(file));
        }

        [Fact]
        public void BackupAddDialog_AddsFoldersFirst_DeletesSelection_ReturnsTaskOnYes()
        {
            string file = WriteFile("a.txt", "A");
            string folder = Path.GetDirectoryName(WriteFile("folder/b.txt", "B"));
            var viewModel = new BackupAddViewModel();
            // Set by RequestClose when the dialog closes.
            ILayDialogResult result = null;
            viewModel.RequestClose += x => result = x;
            viewModel.OnDialogOpened(new LayDialogParameter());

            // The missing path is dropped, and the folder is listed before the file even though it
            // was passed second.
            viewModel.AddFiles(new[] { file, folder, Path.Combine(_dir, "missing.txt") });
            Assert.Equal(new[] { folder, file }, viewModel.BackupSourceFiles.Select(x => x.SourcePath));

            // Deletes the folder, which sits first in the list.
            viewModel.DeleteFilesCommand.Execute(new List<BackupSourceInfo> { viewModel.BackupSourceFiles[0] });
            viewModel.BackupApp.TaskName = "文档";
            // Yes closes the dialog and passes the task under the BackupTask key.
            viewModel.YesCommand.Execute();

            Assert.Equal(ButtonResult.Yes, result.Result);
            var task = result.Parameters.GetValue<BackupTask>("BackupTask");
            Assert.Equal("文档", task.TaskName);
            Assert.Equal(file, Assert.Single(task.SourceInfos).SourcePath);
        }

        [Fact]
        public void ConfigMain_AddBackupTaskFromDrop_BackupCommandBacksUpRow()
        {
            string file = WriteFile("a.txt", "A");
            string folder = Path.GetDirectoryName(WriteFile("folder/b.txt", "B"));
            // Built on the same cache and service, so a task added through the view model is
            // visible through both.
            var viewModel = new ConfigMainViewModel(_cache, _service);

            // Sources arrive as dropped paths, and the new task gets the default name.
            viewModel.AddBackupTask(new[] { file, folder });

            var item = Assert.Single(viewModel.Configs);
            Assert.Equal("新备份任务", item.Name);
            // Unlike the add dialog, the dropped paths keep their input order here, each typed by
            // what exists on disk.
            Assert.Equal(new[] { BackupSourceType.File, BackupSourceType.Directory }, item.AppConfig.SourceInfos.Select(x => x.SourceType));
            // The row wraps the very task object held in the cache, not a copy.
            Assert.Same(item.AppConfig, _cache.GetTaskById(item.AppConfig.TaskId));

            // The command returns before the backup ends and clears the row's busy flag when it
            // does, hence the wait with a 10 second limit.
            viewModel.BackupCommand.Execute(item);
            Assert.True(SpinWait.SpinUntil(() => !item.IsBackupBusy, TimeSpan.FromSeconds(10)));
            Assert.True(item.HasBackup);
            // One version holds the file and the folder's single file.
            Assert.Equal(2, item.LastBackupVersion.BackupFiles.Count);
        }
    }
}
