/*
 * File is 0 and Directory 1, the ints AddBackupTask passes to BackupSourceInfo.
 */
namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份源类型（文件夹大于文件，降序时文件夹在前）
    /// </summary>
    public enum BackupSourceType
    {
        File,
        Directory
    }
}
