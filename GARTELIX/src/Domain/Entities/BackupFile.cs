/*
 * One file inside a backup version. A new instance gets a fresh hyphen-free GUID as its UUID,
 * which prefixes the stored name so two sources with the same file name can share a version
 * folder: C:\a\x.ini is stored as that GUID, an underscore and x.ini. SourcePath may hold
 * environment variables, which are expanded on each check.
 */
using System;
using System.IO;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份文件
    /// </summary>
    public class BackupFile
    {
        public BackupFile(string sourcePath)
        {
            SourcePath = sourcePath;
        }

        /// <summary>
        /// 文件标识，校验文件与还原按它匹配
        /// </summary>
        public string UUID { get; set; } = Guid.NewGuid().ToString("N");

        public string SourcePath { get; set; }

        /// <summary>
        /// 版本目录内的备份文件名
        /// </summary>
        public string BackupFileName => $"{UUID}_{Path.GetFileName(SourcePath)}";

        /// <summary>
        /// 源文件是否存在
        /// </summary>
        public bool IsFilePathValid()
        {
            // False for a directory, since only File.Exists is asked.
            return File.Exists(GetFullSourcePath());
        }

        /// <summary>
        /// 展开环境变量后的绝对路径
        /// </summary>
        public string GetFullSourcePath()
        {
            // Expands variables such as %APPDATA% first, then resolves a relative path against the
            // current directory.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(SourcePath));
        }
    }
}
