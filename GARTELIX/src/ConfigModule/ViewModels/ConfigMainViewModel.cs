/*
 * Backs the task list page: Configs holds one ConfigItemModel per cached task, and the commands
 * turn clicks into cache and BackupExecuteService calls. Adding and editing go through the
 * BackupAddView dialog and write to the cache before Configs changes. Backup, restore and delete
 * run their service calls on a thread-pool thread inside RunAsync, which turns a
 * BackupExecuteException into an error message. The busy flags around that work are cleared
 * afterwards, whether the work succeeded or that exception was shown.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARTELIX.BackupConfigModule.Navigation;
using GARTELIX.ConfigModule.Models;
using GARTELIX.ConfigModule.Services;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using LayUI.Wpf.Enum;
using LayUI.Wpf.Global;
using Prism.Commands;
using Prism.Mvvm;

namespace GARTELIX.ConfigModule.ViewModels
{
    /// <summary>
    /// 备份任务列表页
    /// </summary>
    public class ConfigMainViewModel : BindableBase
    {
        private readonly ConfigCacheService _configCacheService;
        private readonly BackupExecuteService _backupExecuteService;

        /// <summary>
        /// 备份任务列表
        /// </summary>
        public ObservableCollection<ConfigItemModel> Configs { get; }

        public DelegateCommand AddCommand { get; }
        public DelegateCommand<ConfigItemModel> EditCommand { get; }
        public DelegateCommand<ConfigItemModel> BackupCommand { get; }
        public DelegateCommand BackupCheckedCommand { get; }
        public DelegateCommand<ConfigItemModel> RestoreCommand { get; }
        public DelegateCommand<ConfigItemModel> DeleteCommand { get; }

        public ConfigMainViewModel(ConfigCacheService configCacheService, BackupExecuteService backupExecuteService)
        {
            _configCacheService = configCacheService;
            _backupExecuteService = backupExecuteService;
            // Built once from a snapshot of the cache; afterwards AddTask, the dialog callback and
            // delete keep Configs in step by hand.
            Configs = new ObservableCollection<ConfigItemModel>(
                _configCacheService.GetAllTasks().Select(x => new ConfigItemModel { AppConfig = x }));
            // A null item tells ShowBackupAddView to add a new task rather than replace an
            // existing one.
            AddCommand = new DelegateCommand(() => ShowBackupAddView("添加备份任务", null));
            EditCommand = new DelegateCommand<ConfigItemModel>(item => ShowBackupAddView("编辑备份任务", item));
            BackupCommand = new DelegateCommand<ConfigItemModel>(ExecuteBackupCommand);
            BackupCheckedCommand = new DelegateCommand(ExecuteBackupCheckedCommand);
            RestoreCommand = new DelegateCommand<ConfigItemModel>(ExecuteRestoreCommand);
            DeleteCommand = new DelegateCommand<ConfigItemModel>(ExecuteDeleteCommand);
        }

        /// <summary>
        /// 拖入的文件和文件夹新建为一个备份任务
        /// </summary>
        public void AddBackupTask(string[] files)
        {
            // Each dropped path becomes one source: an existing directory is a Directory source,
            // and anything else, including a path that does not exist, is a File source. The enum
            // is cast to int because the constructor takes an int.
            var sourceInfos = files.Select(x => new BackupSourceInfo(x,
                (int)(Directory.Exists(x) ? BackupSourceType.Directory : BackupSourceType.File))).ToList();
            // All dropped paths go into one enabled task with a default name, saved at once.
            AddTask(new BackupTask("新备份任务", true, sourceInfos));
        }

        private void AddTask(BackupTask task)
        {
            // Saved through the cache before the row is added, so the row appears only after the
            // write returns.
            _configCacheService.AddTask(task);
            Configs.Add(new ConfigItemModel { AppConfig = task });
        }

        private void ShowBackupAddView(string title, ConfigItemModel item)
        {
            var parameters = new LayDialogParameter();
            parameters.Add("Title", title);
            // Null when adding; when editing, the cached task instance itself is passed, not a
            // copy.
            parameters.Add("BackupTask", item?.AppConfig);
            LayDialog.ShowDialog(BackupNavigationConstants.BackupAddView, parameters, result =>
            {
                // Any result but Yes leaves both the cache and the list untouched.
                if (result.Result != ButtonResult.Yes)
                    return;
                var task = result.Parameters.GetValue<BackupTask>("BackupTask");
                if (item == null)
                {
                    AddTask(task);
                    return;
                }
                // UpdateTask matches on TaskId, so the returned task has to keep the edited task's
                // id. The row is then replaced at the same index with a new model, which the bound
                // list sees as a replacement.
                _configCacheService.UpdateTask(task);
                Configs[Configs.IndexOf(item)] = new ConfigItemModel { AppConfig = task };
            });
        }

        private async void ExecuteBackupCommand(ConfigItemModel item)
        {
            // Set on the UI thread before the work starts, so the row shows as busy at once.
            item.IsBackupBusy = true;
            // The service reports a percentage, and 40 becomes busy text ending in 40%. The
            // callback runs on whatever thread the service reports from.
            await RunAsync(() => _backupExecuteService.ExecuteBackupAsync(item.AppConfig.TaskId,
                p => item.BackupBusyTips = $"备份中 {p}%"));
            // Reached whether the backup succeeded or RunAsync showed an error.
            item.IsBackupBusy = false;
            item.RaisePropertyChanged();
        }

        private async void ExecuteBackupCheckedCommand()
        {
            // The checked rows are fixed before the work, so rows checked or unchecked during the
            // backup do not join or leave this batch.
            var items = Configs.Where(x => x.IsChecked).ToList();
            items.ForEach(x => x.IsBackupBusy = true);
            // All ids go to one service call, and each progress report writes the same percentage
            // into every checked row. With nothing checked, the call still runs with an empty
            // list.
            await RunAsync(() => _backupExecuteService.ExecuteBackupsAsync(items.Select(x => x.AppConfig.TaskId).ToList(),
                p => items.ForEach(x => x.BackupBusyTips = $"备份中 {p}%")));
            items.ForEach(x =>
            {
                x.IsBackupBusy = false;
                x.RaisePropertyChanged();
            });
        }

        private async void ExecuteRestoreCommand(ConfigItemModel item)
        {
            item.IsRestoreBusy = true;
            // Restores the version the row holds in LastBackupVersion, not one chosen here.
            await RunAsync(() => _backupExecuteService.RestoreBackupAsync(item.AppConfig.TaskId, item.LastBackupVersion,
                p => item.RestoreBusyTips = $"恢复中 {p}%"));
            item.IsRestoreBusy = false;
        }

        private async void ExecuteDeleteCommand(ConfigItemModel item)
        {
            // DeleteBackupFiles is synchronous. Task.Run moves it off the UI thread, and
            // Task.FromResult wraps its result so the lambda fits Func<Task>.
            await RunAsync(() => Task.FromResult(_backupExecuteService.DeleteBackupFiles(item.AppConfig.TaskId)));
            // Runs even when the deletion threw a BackupExecuteException, because RunAsync catches
            // it and returns normally.
            Configs.Remove(item);
        }

        /// <summary>
        /// 在后台线程执行（备份服务在调用线程上完成整个备份），失败时提示
        /// </summary>
        private static async Task RunAsync(Func<Task> action)
        {
            try
            {
                // Task.Run with a Func<Task> also waits for the inner task, and the await resumes
                // on the UI thread, so callers update rows there.
                await Task.Run(action);
            }
            catch (BackupExecuteException ex)
            {
                // Only this exception type is caught and shown; any other propagates to the
                // calling command handler.
                LayMessage.Error(ex.Message);
            }
        }
    }
}
