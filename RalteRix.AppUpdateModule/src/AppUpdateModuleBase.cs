/*
 * Plugs the update feature into a Prism module: it registers one shared update service keyed by
 * the entry assembly's simple name, the dialog view model, and the update view as a dialog under
 * its own type name.
 */
using System.Reflection;
using LayUI.Wpf.Global;
using Prism.Ioc;
using Prism.Modularity;
using RalteRix.AppUpdateModule.Services;
using RalteRix.AppUpdateModule.ViewModels;
using RalteRix.AppUpdateModule.Views;

namespace RalteRix.AppUpdateModule
{
    public partial class AppUpdateModuleBase : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(new AppUpdateService(Assembly.GetEntryAssembly().GetName().Name));
            containerRegistry.Register<AppUpdateViewModel>();
            LayDialog.RegisterDialog<AppUpdateView>(nameof(AppUpdateView));
        }
    }
}
