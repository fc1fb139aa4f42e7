/*
 * Backs a dialog that creates or edits a BackupTask and its list of source paths. OnDialogOpened
 * takes the task from the dialog parameters or makes a new one, and copies its SourceInfos into
 * BackupSourceFiles. The file picker, drag-drop and delete commands then change only that copy.
 * ExecuteYesCommand writes the list back to the task once the name check passes, and returns the
 * same task to the caller under the "BackupTask" key.
 */
using GARTELIX.Domain.Entities;
using LayUI.Wpf.Global;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalteRix.Shared.Extensions;
using RalteRix.WPF.ViewModels;
using LayUI.Wpf.Enum;
using System.IO;
using System.Windows;

namespace GARTELIX.ConfigModule.ViewModels
{
    public class BackupAddViewModel : LayDialogViewModelBase
    {
        public BackupTask BackupApp { get; set; }

        /// <summary>
        /// Null until OnDialogOpened runs, so AddFiles and the delete commands depend on that call
        /// happening first.
        /// </summary>
        private ObservableCollection<BackupSourceInfo> _BackupSourceFiles;
        /// <summary>
        /// 备份文件
        /// </summary>
        public ObservableCollection<BackupSourceInfo> BackupSourceFiles
        {
            get { return _BackupSourceFiles; }
            set
            {
                SetProperty(ref _BackupSourceFiles, value);
            }
        }

        /// <summary>
        /// 选择备份源文件
        /// </summary>
        public DelegateCommand SelectedFileCommand { get; set; }

        /// <summary>
        /// 删除备份源文件
        /// </summary>
        public DelegateCommand<BackupSourceInfo> DeleteFileCommand { get; set; }

        /// <summary>
        /// 批量删除备份源文件
        /// </summary>
        public DelegateCommand<object> DeleteFilesCommand { get; set; }

        public BackupAddViewModel()
        {
            SelectedFileCommand = new DelegateCommand(ExecuteSelectedFileCommand);
            DeleteFileCommand = new DelegateCommand<BackupSourceInfo>(ExecuteDeleteFileCommand);
            DeleteFilesCommand = new DelegateCommand<object>(ExecuteDeleteFilesCommand);
        }

        private void ExecuteDeleteFilesCommand(object parameter)
        {
            IEnumerable<BackupSourceInfo> selectedItems = null;

            // 多选时 CommandParameter 是 IList
            if (parameter is System.Collections.IList list)
            {
                // Copying to a list first means removing items below cannot change the sequence
                // being looped over, even when the passed list tracks BackupSourceFiles.
                selectedItems = list.Cast<BackupSourceInfo>().ToList();
            }

            // If the parameter was not an IList, selectedItems is still null here and goes to the
            // same check as an empty selection.
            if (selectedItems.IsNullOrZero())
                return;

            // 批量移除
            foreach (var item in selectedItems)
            {
                BackupSourceFiles.Remove(item);
            }
        }

        private void ExecuteDeleteFileCommand(BackupSourceInfo file)
        {
            BackupSourceFiles.Remove(file);
        }

        private void ExecuteSelectedFileCommand()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "选择文件",
                Multiselect = true,
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true,

            };
            if (openFileDialog.ShowDialog() == true)
            {
                AddFiles(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// 添加文件或文件夹
        /// </summary>
        /// <param name="files"></param>
        public void AddFiles(string[] files)
        {
            // Each path is tested against the disk: an existing file or folder is added with its
            // type, and a path that is neither is skipped. Paths are not compared with entries
            // already present, so the same path added twice gives two rows. OrderByDescending is
            // stable, so within each type the entries keep the order in which they were added.
            foreach (var sourceFile in files)
            {
                //文件
                if (File.Exists(sourceFile))
                {
                    BackupSourceFiles.Add(new BackupSourceInfo(sourceFile, (int)BackupSourceType.File));
                }

                //文件夹
                if (Directory.Exists(sourceFile))
                {
                    BackupSourceFiles.Add(new BackupSourceInfo(sourceFile, (int)BackupSourceType.Directory));
                }
            }

            // 按 SourceType 降序排序（文件夹在前，文件在后）
            BackupSourceFiles = new ObservableCollection<BackupSourceInfo>(
                BackupSourceFiles.OrderByDescending(x => x.SourceType)
            );
        }

        public void Files_DragEnter()
        {
        }

        public void Files_DragLeave()
        {
        }

        public override void OnDialogOpened(ILayDialogParameter parameters)
        {
            base.OnDialogOpened(parameters);
            Title = parameters.GetValue<string>("Title");
            var app = parameters.GetValue<BackupTask>("BackupTask");
            // No task in the parameters means add mode and a fresh task is built; otherwise the
            // passed task is edited. The source list is then copied, so additions and deletions
            // stay off the task until Yes.
            if (app == null)
            {
                BackupApp = new BackupTask("新备份任务", true, null);
            }
            else
            {
                BackupApp = app;
            }
            // 转换为 ObservableCollection
            BackupSourceFiles = new ObservableCollection<BackupSourceInfo>(BackupApp.SourceInfos);
        }

        public override void ExecuteYesCommand()
        {

            // A blank or whitespace-only name shows an error and keeps the dialog open with
            // nothing written back.
            if (string.IsNullOrWhiteSpace(BackupApp.TaskName))
            {
                LayMessage.Error("请输入备份任务名称");
                return;
            }
            // Only here does the edited list replace SourceInfos; the caller reads the task back
            // under the same key used on open.
            BackupApp.SourceInfos = BackupSourceFiles.ToList();
            var par = new LayDialogParameter();
            par.Add("BackupTask", BackupApp);
            var result = new LayDialogResult()
            {
                Result = ButtonResult.Yes,
                Parameters = par,
            };
            Close(result);
        }
    }
}
