using Prism.Ioc;

namespace RalteRix.WPF.Global
{
    /// <summary>
    /// Prism 容器帮助类
    /// </summary>
    public static class PrismContainerHelper
    {
        /// <summary>
        /// 从容器获取服务
        /// </summary>
        public static T GetService<T>()
        {
            return ContainerLocator.Current.Resolve<T>();
        }
    }
}
