/*
 * Joins path segments into one path by passing them straight to Path.Combine.
 */
using System.IO;

namespace RalteRix.Shared.Helpers
{
    /// <summary>
    /// 路径帮助类
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// 合并路径
        /// </summary>
        public static string Combine(params string[] paths)
        {
            // A rooted later segment drops the earlier ones, and a null segment throws
            // ArgumentNullException.
            return Path.Combine(paths);
        }
    }
}
