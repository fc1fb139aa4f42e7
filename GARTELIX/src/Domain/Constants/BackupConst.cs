using System;
using System.IO;

namespace GARTELIX.Domain.Constants
{
    /// <summary>
    /// 备份常量
    /// </summary>
    public static class BackupConst
    {
        /// <summary>
        /// 备份根目录：程序目录下的 Backups
        /// </summary>
        public static string BackupRootPath { get; } = Path.Combine(AppContext.BaseDirectory, "Backups");
    }
}
