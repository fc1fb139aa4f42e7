using System.Linq;

namespace RalteRix.Shared.Extensions
{
    /// <summary>
    /// 对象扩展
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 公共属性转为命令行参数：--属性名 "值"
        /// </summary>
        /// <param name="ignoreEmpty">为 true 时不输出 null 或空值</param>
        public static string ToCommandLineArgs(this object obj, bool ignoreEmpty)
        {
            var args = obj.GetType().GetProperties()
                .Select(p => (p.Name, Value: p.GetValue(obj)?.ToString()))
                .Where(x => !ignoreEmpty || !string.IsNullOrEmpty(x.Value))
                .Select(x => $"--{x.Name} \"{x.Value}\"");
            return string.Join(" ", args);
        }
    }
}
