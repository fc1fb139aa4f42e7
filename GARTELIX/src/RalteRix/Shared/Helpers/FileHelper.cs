/*
 * Thin static wrappers over System.IO plus an MD5 of a file's contents. All of them except TryCopy
 * let exceptions through.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace RalteRix.Shared.Helpers
{
    /// <summary>
    /// 文件帮助类
    /// </summary>
    public static class FileHelper
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            // With recursive false, a folder that still holds entries throws IOException.
            Directory.Delete(path, recursive);
        }

        public static bool Exists(string path)
        {
            // False for a folder path, even if that folder exists.
            return File.Exists(path);
        }

        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        /// <summary>
        /// 复制文件，目标目录不存在时创建；失败返回 false
        /// </summary>
        public static bool TryCopy(string sourcePath, string targetPath, bool overwrite)
        {
            try
            {
                // Creates the target's folder first; Directory.CreateDirectory leaves an existing
                // one alone.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                File.Copy(sourcePath, targetPath, overwrite);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a missing source, a locked file or an existing target with
                // overwrite false, gives false, and the exception itself is dropped.
                return false;
            }
        }

        /// <summary>
        /// 文件 MD5（32 位小写十六进制）
        /// </summary>
        public static string GetMd5Hash(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // Reads the whole stream; the 16 hash bytes become 32 lowercase hex characters.
                return Convert.ToHexStringLower(MD5.HashData(stream));
            }
        }
    }
}
