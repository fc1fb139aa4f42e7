/*
 * Prism module whose RegisterTypes sets up the backup mapping configuration, two singleton
 * services, two view models and the backup-add dialog; OnInitialized does nothing.
 */
using GARTELIX.BackupConfigModule.Navigation;
using GARTELIX.ConfigModule.Mappings;
using GARTELIX.ConfigModule.Services;
using GARTELIX.ConfigModule.ViewModels;
using GARTELIX.ConfigModule.Views;
using LayUI.Wpf.Global;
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

        /// <inheritdoc/>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            ConfigBackupMappingConfig.Register();
            // Registered as a singleton, so every resolve of this service shares one instance and
            // its cached state.
            containerRegistry.RegisterSingleton<ConfigCacheService>();
            containerRegistry.RegisterSingleton<BackupExecuteService>();
            // Plain Register returns a new view model instance on each resolve.
            containerRegistry.Register<ConfigMainViewModel>();
            containerRegistry.Register<BackupAddViewModel>();
            // The dialog is registered under this key, so code that opens it must use the same
            // constant.
            LayDialog.RegisterDialog<BackupAddView>(BackupNavigationConstants.BackupAddView);
        }
    }
}
