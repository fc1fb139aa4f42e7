using System.Linq;
using GARTELIX.Domain.Entities;
using Prism.Mvvm;

namespace GARTELIX.ConfigModule.Models
{
    /// <summary>
    /// 描述 -- 配置项模型
    /// </summary>
    public class ConfigItemModel : BindableBase
    {
        private bool _IsChecked;
        /// <summary>
        /// 描述 -- 选中
        /// </summary>
        public bool IsChecked
        {
            get { return _IsChecked; }
            // SetProperty raises PropertyChanged only when the value differs, so setting the same
            // state again does not notify the view.
            set { this.SetProperty(ref _IsChecked, value); }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name => AppConfig.TaskName;

        /// <summary>
        /// 配置信息
        /// </summary>
        public BackupTask AppConfig { get; set; }

        /// <summary>
        /// 描述 -- 是否正在备份
        /// </summary>
        private bool isBackupBusy;

        /// <summary>
        /// 描述 -- 是否正在备份
        /// </summary>
        public bool IsBackupBusy
        {
            get { return isBackupBusy; }
            // Backup and restore have separate busy flags and tips, so one operation's status does
            // not overwrite the other's.
            set { SetProperty(ref isBackupBusy, value); }
        }

        /// <summary>
        /// 描述 -- 备份中提示
        /// </summary>
        private string backupBusyTips;

        /// <summary>
        /// 描述 -- 备份中提示
        /// </summary>
        public string BackupBusyTips
        {
            get { return backupBusyTips; }
            set { SetProperty(ref backupBusyTips, value); }
        }

        /// <summary>
        /// 描述 -- 是否正在恢复
        /// </summary>
        private bool isRestoreBusy;

        /// <summary>
        /// 描述 -- 是否正在恢复
        /// </summary>
        public bool IsRestoreBusy
        {
            get { return isRestoreBusy; }
            set { SetProperty(ref isRestoreBusy, value); }
        }

        /// <summary>
        /// 描述 -- 恢复中提示
        /// </summary>
        private string restoreBusyTips;
        /// <summary>
        /// 描述 -- 恢复中提示
        /// </summary>
        public string RestoreBusyTips
        {
            get { return restoreBusyTips; }
            set { SetProperty(ref restoreBusyTips, value); }
        }

        /// <summary>
        /// 是否有备份
        /// </summary>
        public bool HasBackup => LastBackupVersion != null;
        /// <summary>
        /// 描述 -- 最后一次备份版本
        /// </summary>
        public BackupInfo LastBackupVersion => AppConfig.Backups.OrderByDescending(x => x.BackupDateTime).FirstOrDefault();
        /// <summary>
        /// 最后一次备份时间
        /// </summary>
        public string LastBackupTime => LastBackupVersion?.BackupDateTime.ToString("yyyy-MM-dd HH:mm:ss") ?? "未备份";
        /// <summary>
        /// 最后一次备份版本
        /// </summary>
        public string LastBackupVer => LastBackupVersion?.BackupId ?? "未备份";

        /// <summary>
        /// 强制刷新 依赖属性
        /// </summary>
        public void RaisePropertyChanged()
        {
            // HasBackup, LastBackupVer and LastBackupTime are computed from AppConfig.Backups and
            // have no setters, so bindings only refresh when this is called after the backup list
            // changes.
            this.RaisePropertyChanged(nameof(HasBackup));
            this.RaisePropertyChanged(nameof(LastBackupVer));
            this.RaisePropertyChanged(nameof(LastBackupTime));
        }
    }
}
