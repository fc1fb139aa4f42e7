using Prism.Ioc;
using Prism.Modularity;

namespace RalteRix.AppUpdateModule
{
    public partial class AppUpdateModuleBase : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
