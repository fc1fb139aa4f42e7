using Prism.Ioc;
using Prism.Modularity;

namespace RalteRix.ConfigModule
{
    /// <summary>
    /// 配置 模块
    /// </summary>
    public partial class ConfigModuleBase : IModule
    {
        /// <inheritdoc/>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
