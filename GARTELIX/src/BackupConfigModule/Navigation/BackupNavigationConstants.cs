namespace GARTELIX.BackupConfigModule.Navigation
{
    /// <summary>
    /// 备份配置导航常量
    /// </summary>
    public static class BackupNavigationConstants
    {
        /// <summary>
        /// 备份配置列表页面
        /// </summary>
        public static string BackupConfigListPage { get; } = "BackupConfigListPage";

        /// <summary>
        /// 备份任务主容器页
        /// </summary>
        public static string ConfigMainView { get; } = "ConfigMainView";

        /// <summary>
        /// 备份应用编辑对话框
        /// </summary>
        public static string BackupAppEditDialog { get; } = "BackupAppEditDialog";

        /// <summary>
        /// 备份文件添加对话框
        /// </summary>
        public static string BackupFileAddDialog { get; } = "BackupFileAddDialog";

        /// <summary>
        /// 备份添加视图
        /// </summary>
        public static string BackupAddView { get; } = "BackupAddView";
    }
}
