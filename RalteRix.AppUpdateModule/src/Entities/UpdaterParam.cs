/*
 * Carries what the external updater process needs: the package path, the main program's location,
 * the target version, a checksum and flags. The view model fills it and turns it into command-line
 * arguments.
 */
namespace RalteRix.AppUpdateModule.Entities
{
    public class UpdaterParam
    {
        public string AppId { get; set; }            // 应用标识
        public string UpdatePackagePath { get; set; } // 更新包路径（需绝对路径）
        public string MainAppDir { get; set; }       // 主程序目录
        public string MainAppExe { get; set; }       // 主程序文件名
        public bool IsForceUpdate { get; set; }     // 是否强制更新
        public string PackageMd5 { get; set; }       // 更新包MD5校验
        public string TargetVersion { get; set; }    // 目标版本号
        public string LogSavePath { get; set; } 
    }
}
