/*
 * Starts the program by hand: builds a Unity-backed container, makes it the global
 * ContainerLocator provider, has every module register its types before any module initializes,
 * then shows a window that hosts the task list view with a container-resolved view model, and only
 * after that opens the update dialog.
 */
using System.Windows;
using GARTELIX.ConfigModule.ViewModels;
using GARTELIX.ConfigModule.Views;
using LayUI.Wpf.Global;
using Prism.Ioc;
using Prism.Modularity;
using RalteRix.AppUpdateModule;
using RalteRix.AppUpdateModule.Views;
using RalteRix.ConfigModule;

namespace GARTELIX
{
    /// <summary>
    /// 程序入口：注册模块，显示备份任务列表，再检查更新
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainerExtension();
            // Set before the modules run, so code that resolves through ContainerLocator, such as
            // PrismContainerHelper, gets this same container.
            ContainerLocator.Current = container;
            IModule[] modules = { new ConfigModuleBase(), new AppUpdateModuleBase() };
            foreach (var module in modules)
                module.RegisterTypes(container);
            foreach (var module in modules)
                module.OnInitialized(container);

            MainWindow = new Window
            {
                Title = "GARTELIX",
                Width = 900,
                Height = 560,
                Content = new ConfigMainView { DataContext = container.Resolve<ConfigMainViewModel>() },
            };
            MainWindow.Show();
            // The null callback means the update dialog's result is not acted on here.
            LayDialog.ShowDialog(nameof(AppUpdateView), new LayDialogParameter(), null);
        }
    }
}
