/*
 * One backup source: a file or folder path that may hold environment variables, together with its
 * type. JSON deserialization uses the private parameterless constructor and then sets the
 * properties from the file. Code builds sources through the public constructor, which takes the
 * type as an int.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份源（文件或文件夹）
    /// </summary>
    public class BackupSourceInfo
    {
        /// <summary>
        /// 反序列化用（构造参数 sourceType 为 int，属性为枚举）
        /// </summary>
        [JsonConstructor]
        private BackupSourceInfo()
        {
        }

        public BackupSourceInfo(string sourcePath, int sourceType)
        {
            SourcePath = sourcePath;
            // No range check: any int is cast, and IsPathValid treats every value but File as a
            // folder.
            SourceType = (BackupSourceType)sourceType;
        }

        /// <summary>
        /// 源路径（可含环境变量）
        /// </summary>
        public string SourcePath { get; set; }

        public BackupSourceType SourceType { get; set; }

        /// <summary>
        /// 文件或文件夹（按类型）是否存在
        /// </summary>
        public bool IsPathValid()
        {
            string fullPath = GetFullSourcePath();
            // A path of the wrong kind counts as invalid: a folder recorded as File gives false.
            return SourceType == BackupSourceType.File ? File.Exists(fullPath) : Directory.Exists(fullPath);
        }

        /// <summary>
        /// 展开环境变量后的绝对路径
        /// </summary>
        public string GetFullSourcePath()
        {
            // Same expansion as BackupFile: environment variables first, then a relative path
            // against the current directory.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(SourcePath));
        }
    }
}
