using System.Collections.Generic;
using System.Linq;

namespace RalteRix.Shared.Extensions
{
    /// <summary>
    /// 集合扩展
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// 集合为 null 或没有元素
        /// </summary>
        public static bool IsNullOrZero<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
